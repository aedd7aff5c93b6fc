/*
 * Models an overnight-index leg with a spread on every flow. SetFixings compounds published daily
 * fixings plus spread from each running flow's accrual start to the given date, and stores the
 * result as an annualised accrued rate. CalculateAccrued turns that rate into accrued interest for
 * unpaid flows. TimeCashFlows decides which flows count as paid at settlement, and
 * GenerateCashFlows builds the flows from a schedule.
 */
using TalriTia.Market.Quotes;
using TalriTia.Valuation;
using System;
using System.Linq;
using System.Xml.Serialization;

namespace TalriTia.Trades
{
    public class OILeg : Leg, IHasCashFlows
    {
        public double Spread { get; set; }

        public OISpreadCashFlow[] CashFlowList { get; set; }
 
        [XmlIgnore]
        public CashFlow[] CashFlowTable
        {
            get { return CashFlowList; }
            // Throws InvalidCastException if any element is not an OISpreadCashFlow.
            set { CashFlowList = value.Cast<OISpreadCashFlow>().ToArray(); }
        }
      
        public override void SetFixings(Date date, DataBase db)
        {
            // Only the first index is used, and it must be an OvernightIndex.
            if (!(indexes[0] is OvernightIndex))
            {
                throw new Exception("Wrong index type in overnight index leg: " + indexes[0].Type);
            }

            int nFlows = cashFlows.Length;

            for (int iFlow = 0; iFlow < nFlows; iFlow++)
            {
                OISpreadCashFlow cashFlow = (OISpreadCashFlow)(cashFlows[iFlow]);
                double spread = cashFlow.NumericalSpread();
                // Flags are reset on every call, so an accrual from an earlier date does not
                // survive.
                cashFlow.SetIsFixed(false);
                cashFlow.SetIsAccrued(false);

                Date payment = cashFlow.Pay;
                Date fixingDate = cashFlow.AccStart;
                
                // Only flows in progress are accrued: a flow starting on the date itself, or
                // paying on or before it, is left unaccrued.
                if (fixingDate < date && payment > date)
                {
                    OvernightIndex index = (OvernightIndex)indexes[0];
                    CashRate quote = index.Quote();
                    DayCounter myDayCount = quote.DayCount();
                    Calendar myCalendar = quote.GetCalendar();
                    BusinessDayConvention myConvention = quote.BSD();
                    Period oneDay = new Period("1D");
                    string indexID = index.QuoteID;
                    string quoteType = quote.Type;

                    double growthFactor = 1.0;

                    // Takes one step per business day under the quote's calendar. The year
                    // fraction spans the whole gap, so a fixing before a holiday covers several
                    // days. Two steps at fixing 0.02, spread 0.001 and 1/360 each give growth
                    // about 1.00011667 and a rate about 0.0210006.
                    while (fixingDate < date)
                    {
                        double fixing;
                        try
                        {
                            // A missing quote is rethrown with the fixing date added.
                            fixing = QuoteConverter.Convert(quoteType, db.GetQuote(indexID, fixingDate), true);
                        }
                        catch (Exception ex)
                        {
                            throw new Exception("Could not calculate fixing on " + fixingDate + "\n" + ex.Message);
                        }

                        Date next = myCalendar.Advance(fixingDate, oneDay, myConvention, false);
                        double myYearFraction = myDayCount.YearFraction(fixingDate, next);
                        growthFactor *= (1.0 + (fixing + spread) * myYearFraction);
                        fixingDate = next;
                    }
                    double accYearFraction = myDayCount.YearFraction(cashFlow.AccStart, date);
                    // Simple annualised rate over AccStart to date, matching the span
                    // CalculateAccrued later multiplies it by.
                    double fullRate = (growthFactor - 1.0) / accYearFraction;
                    cashFlow.SetAccruedRate(fullRate);
                    cashFlow.SetIsAccrued(true);
                }
            }
        }

        /// <summary>
        /// Reads the accrued rates SetFixings stored, so SetFixings for the same date must run
        /// first; flows marked paid by TimeCashFlows are skipped.
        /// </summary>
        public override void CalculateAccrued(Date date)
        {
            int nFlows = cashFlows.Length;
            accrued = 0.0;
            double sign = Sign();
            CashRate quote = ((OvernightIndex)indexes[0]).Quote();
            DayCounter myDayCount = quote.DayCount();
            Calendar myCalendar = quote.GetCalendar();
            BusinessDayConvention myConvention = quote.BSD();

            for (int iFlow = 0; iFlow < nFlows; iFlow++)
            {
                OISpreadCashFlow cashFlow = (OISpreadCashFlow)cashFlows[iFlow];

                if (cashFlow.IsPaid() == false && cashFlow.IsAccrued())
                {
                    accrued += sign * cashFlow.AccruedRate() * myDayCount.YearFraction(cashFlow.AccStart, date) * cashFlow.Notional;
                }
            }
        }

        public override void TimeCashFlows(Date pricingDate, Date settlDate)
        {
            if (settlDate < pricingDate)
                throw new Exception("Valuation date cannot be before market date");

            int nFlows = cashFlows.Length;

            for (int iFlow = 0; iFlow < nFlows; iFlow++)
            {
                CashFlow cashFlow = cashFlows[iFlow];
                Date payment = cashFlow.Pay;
                Date fixingDate = cashFlow.AccStart;

                if (payment < fixingDate)
                    throw new Exception("Incorrect cash-flow: fixing cannot be later than payment");
 
                // A flow paying on the settlement date itself counts as paid.
                if (payment <= settlDate)
                    cashFlow.SetIsPaid(true);
                else
                    cashFlow.SetIsPaid(false);
            }
        }

        /// <summary>
        /// Always throws; overnight accrual comes from SetFixings instead.
        /// </summary>
        protected override double HistoricalFixings (int idx, DataBase db, out double[] indexValues)
        {
            throw new Exception("Historical fixing calculation not supported for overnight index legs");
        }
   
        protected override CashFlow[] SetCashFlows()
        {
            return CashFlowList;
        }

        public override object[] StructureDefault()
        {
            return new object[] { Spread };
        }

        /// <summary>
        /// Each flow gets the leg's notional and spread, and the schedule then sets its dates. The
        /// array is kept in CashFlowList so SetCashFlows returns it.
        /// </summary>
        public override CashFlow[] GenerateCashFlows(LegSchedule schedule)
        {
            int nFlows = schedule.Length();
            OISpreadCashFlow[] cashFlows = new OISpreadCashFlow[nFlows];

            for (int iFlow = 0; iFlow < nFlows; iFlow++)
            {
                OISpreadCashFlow cashFlow = new OISpreadCashFlow();
                cashFlow.Notional = Notional;
                cashFlow.Type = "Index";
                cashFlow.Spread = Spread;
                cashFlows[iFlow] = cashFlow;
            }
            schedule.ScheduleCashFlows(cashFlows);
            CashFlowList = cashFlows;
            return cashFlows;
        }
    }
}
