/*
 * Abstract base for priced trades. Set resolves counterparty, model and method from the database
 * and rejects a model the trade does not allow for that method. SetMarketData then feeds market
 * data, and Calculate calibrates the discount curve and model before the subclass's CalculateOnly
 * fills pricingReport. Subclasses must assign discCurve and tradeType and fill the allowed model
 * lists, since this class only reads them.
 */
using TalriTia.Maths;
using TalriTia.Market;
using TalriTia.Valuation;

namespace TalriTia.Trades
{
	public abstract class Trade : ObjectType
	{
		protected Model model;
		protected Method method;
		private bool calculateAll;

		protected Counterparty cpty;
		protected YieldCurve discCurve;

		protected PricingReport pricingReport;

		/// <summary>
		/// Allowed model types for each method. They are empty by default, so a method whose list a
		/// subclass leaves unfilled rejects every model.
		/// </summary>
		protected string[] MonteCarloModels = new string[0];
		protected string[] PDEModels = new string[0];
		protected string[] AnalyticModels = new string[0];
		protected string[] ReplicationModels = new string[0];

		protected string tradeType;
		protected abstract void SetAcceptableMethodsAndModels();

		public string Book { get; set; }
		public string CounterParty { get; set; }
		public string AccountingRule { get; set; }

		public string Currency { get; set; }
		public double Notional { get; set; }

		public Date TradeDate { get; set; }
		public Date Maturity { get; set; }

		public string ModelID { get; set; }
		public string MethodID { get; set; }

		protected abstract void CalculateOnly(Date pricingDate, Date settlDate);

		public override void Set(DataBase db, bool unique)
		{
			cpty = CounterpartyFactory.Get(CounterParty, db, unique);
			model = ModelFactory.Get(ModelID, db, unique);
			method = MethodFactory.Get(MethodID, db, unique);

			CheckMethodAndModel();
		}

		public virtual void SetMarketData(Date date, DataBase db)
		{
			discCurve.SetMarketData(date, db);
			model.SetMarketData(date, db);
		}

		protected virtual void Calibrate(Date date)
		{
			discCurve.Calibrate(date);
			model.Calibrate(date);
		}

		/// <summary>
		/// Uses the pricing date as settlement date and unboxes the report's PV, which must hold a
		/// double.
		/// </summary>
		public virtual double PV(Date pricingDate)
		{
			Calculate(pricingDate, pricingDate);
			return (double)pricingReport.PV;
		}

		public void Calculate(Date pricingDate, Date settlDate)
		{
			Calibrate(pricingDate);
			CalculateOnly(pricingDate, settlDate);
		}

		public void CalculateWithTimer(Date pricingDate, Date settlDate)
		{
			Timer.Start("Calibration");
			Calibrate(pricingDate);
			Timer.Stop("Calibration");

			Timer.Start("Pricing");
			CalculateOnly(pricingDate, settlDate);
			Timer.Stop("Pricing");
		}

		public Model Model()
		{
			return model;
		}

		public Method Method()
		{
			return method;
		}

		/// <summary>
		/// Lists are filled right before the check so they come from the subclass. Method type
		/// picks the list: MonteCarlo, PDE1F, Replication or Analytic. Any other method type
		/// throws, as does a model missing from the list.
		/// </summary>
		private void CheckMethodAndModel()
		{
			SetAcceptableMethodsAndModels();

			string modelType = model.Type;
			string methodType = method.Type;

			string methodMessage = methodType + " not supported for " + tradeType;
			string modelMessage = modelType + " model  in " + methodMessage;

			bool modelSupported = false;

			switch (methodType)
			{
				case "MonteCarlo":
					modelSupported = ModelIsSupported(modelType, MonteCarloModels);
					break;
				case "PDE1F":
					modelSupported = ModelIsSupported(modelType, PDEModels);
					break;
				case "Replication":
					modelSupported = ModelIsSupported(modelType, ReplicationModels);
					break;
				case "Analytic":
					modelSupported = ModelIsSupported(modelType, AnalyticModels);
					break;
				default:
					throw new System.Exception(methodMessage);
			}

			if (!modelSupported)
			{
				throw new System.Exception(modelMessage);
			}
		}

		protected bool ModelIsSupported(string modelType, string[] modelList)
		{
			bool modelSupported = false;

			foreach (var type in modelList)
			{
				if (type == modelType)
				{
					modelSupported = true;
					break;
				}
			}

			return modelSupported;
		}

		/// <summary>
		/// Forwards to the model, so Set must have run first.
		/// </summary>
		public void SetCalculateAll(bool calculateAll_)
		{
			calculateAll = calculateAll_;
			model.SetCalculateAll(calculateAll);
		}

		public bool GetCalculateAll()
		{
			return calculateAll;
		}

		public YieldCurve DiscountCurve()
		{
			return discCurve;
		}

		public PricingReport PricingReport()
		{
			return pricingReport;
		}
	}
}
