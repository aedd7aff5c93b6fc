/*
 * Holds the common state and lifecycle of a cash-flow leg; concrete legs supply cash-flow creation
 * and past-fixing payoffs. Set must run first: it wires FX converters, the scheduler, the signed
 * cash flows and the indexes. SetMarketData then records historical fixings up to a date.
 * TimeCashFlows copies those fixings onto flows that are fixed but unpaid. CalculateAccrued works
 * on the paid and fixed flags set by TimeCashFlows. Calibrate forwards to the converters and
 * indexes.
 */
using System;

namespace TalriTia.Trades
{
    public abstract class Leg
    {
        public string           Currency                    { get; set; }
        public double           Notional                    { get; set; }
        public string           Side                        { get; set; }
        public bool             IncludePrincipal            { get; set; }
        public PrincipalPayment PrincipalPayment            { get; set; }
        public string           SchedulerID                 { get; set; }
        public string[]         IndexIDs                    { get; set; }

        /// <summary>
        /// Result of the last CalculateAccrued, read through Accrued().
        /// </summary>
        protected double        accrued;
        /// <summary>
        /// Both arrays are indexed by cash-flow position and filled by SetFixings; TimeCashFlows
        /// reads them by the same position.
        /// </summary>
        double[]                historicalFixings;
        double[][]              historicalIndexes;

        FXConverter             cashFlowConverter;
        FXConverter             principalConverter;
        FXConverter             resetCashFlowConverter;
        bool                    calculatePastFixings = false;   // by default do not calculate past fixings. Such information may not be available

        protected CashFlow[]    cashFlows;
        protected LegScheduler  scheduler;

        protected Index[]       indexes;
        protected int           nIndexes;

        /// <summary>
        /// Set by SetResettingNotional. When true, SetFixings rewrites each newly fixed flow's
        /// notional from otherNotional and the spot rate on its fixing date.
        /// </summary>
        bool                    resetNotional = false;
        double                  otherNotional;

        // cash-flow generator from a leg with only outer perimeter
        public abstract CashFlow[] GenerateCashFlows(LegSchedule schedule);
        // Specific to cash-flow type when fixing are historical still needed. Swap Leg not in this group.
        protected abstract CashFlow[] SetCashFlows();
        protected abstract double HistoricalFixings(int idx, DataBase db, out double[] indexValue);
        // Default Fair prices. A null element = no structure
        public abstract object[] StructureDefault();

        /// <summary>
        /// Order matters: the cash flows must exist before signs are applied and the past-fixing
        /// check runs, and indexes must be resolved before SetMarketData calls SetFixings. Calling
        /// Set turns notional resetting off again.
        /// </summary>
        public virtual void Set(string tradeCcy, DataBase db, bool unique)
        {
            resetNotional = false;
            cashFlowConverter = IndexFactory.GetFXConverter(Currency, tradeCcy, db, unique);
            cashFlowConverter.SetConversionDirection(Currency, tradeCcy);
            if (IncludePrincipal)
            {
                principalConverter = IndexFactory.GetFXConverter(PrincipalPayment.Currency, tradeCcy, db, unique);
                principalConverter.SetConversionDirection(PrincipalPayment.Currency, tradeCcy);
            }
            Scheduler schd = SchedulerFactory.Get(SchedulerID, db, unique);
            // Any scheduler that is not a LegScheduler throws here, before cash flows or indexes
            // are touched.
            if (schd is LegScheduler)
                scheduler = (LegScheduler)schd;
            else
                throw new Exception("Wrong scheduler type in cash-flow leg: " + schd.Type);

            cashFlows = SetCashFlows();
            // Sign() is +1 only for Side "Receive"; any other value, including null, gives -1.
            double sign = Sign();
            for (int i = 0; i < cashFlows.Length; ++i)
            {
                cashFlows[i].SetSign(sign);
            }
            CheckNeedForPastFixings();

            // A null IndexIDs gives zero indexes, so the loops over indexes do nothing.
            nIndexes = IndexIDs == null ? 0 : IndexIDs.Length;
            indexes = new Index[nIndexes];
            for (int i = 0; i < nIndexes; ++i)
                indexes[i] = IndexFactory.Get(IndexIDs[i], db, unique);
        }

        /// <summary>
        /// A lighter setup that uses the given converter in the leg's own currency in both
        /// directions. It does not resolve indexes, the scheduler or a principal converter, so
        /// nIndexes keeps whatever value it had.
        /// </summary>
        public void SetForCalibration(FXConverter fxConv)
        {
            this.cashFlowConverter = fxConv;
            cashFlowConverter.SetConversionDirection(Currency, Currency);
            cashFlows = SetCashFlows();
            double sign = Sign();
            for (int i = 0; i < cashFlows.Length; ++i)
            {
                cashFlows[i].SetSign(sign);
            }
            CheckNeedForPastFixings();
        }

        /// <summary>
        /// SetFixings needs cashFlows and nIndexes from Set or SetForCalibration.
        /// </summary>
        public virtual void SetMarketData(Date date, DataBase db)
        {
            cashFlowConverter.SetMarketData(date, db);
            if (IncludePrincipal)
                principalConverter.SetMarketData(date, db);

            SetFixings(date, db);

            for (int i = 0; i < nIndexes; ++i)
            {
                indexes[i].SetMarketData(date, db);
            }
        }

        public virtual void Calibrate(Date date)
        {
            cashFlowConverter.Calibrate(date);
            if (IncludePrincipal)
                principalConverter.Calibrate(date);
            for (int i = 0; i < nIndexes; ++i)
                indexes[i].Calibrate(date);
        }

        public virtual Index[] Indexes()
        {
            return indexes;
        }

        /// <summary>
        /// Assumes SetFixings has already run for pricingDate, because fixed flows copy
        /// historicalFixings[i] and historicalIndexes[i].
        /// </summary>
        public virtual void TimeCashFlows(Date pricingDate, Date settlDate)
        {
            if (settlDate < pricingDate)
                throw new Exception("Valuation date cannot be before market date");
            int n = cashFlows.Length;
            for (int i = 0; i < n; ++i)
            {
                CashFlow cf = cashFlows[i];
                Date pay = cf.Pay;
                Date fixing = cf.Fixing;
                if (pay < fixing)
                    throw new Exception("Incorrect cash-flow: fixing cannot be later than payment");
                // A flow is paid when its payment falls on or before the settlement date, even
                // when that date is later than the pricing date.
                if (pay <= settlDate)
                    cf.SetIsPaid(true);                             // cash-flows are already paid and time seems to be not needed but this is to reuse TP objects
                else
                {
                    cf.SetIsPaid(false);
                    // Flows with fixing on or before the pricing date are marked fixed; later
                    // fixings stay unfixed, even if an earlier call had fixed them.
                    if (fixing <= pricingDate)
                    {
                        cf.SetFixing(historicalFixings[i]);
                        cf.SetIndexes(historicalIndexes[i]);
                        cf.SetIsFixed(true);
                    }
                    else
                    {
                        cf.SetIsFixed(false);                       // cf was unpaid but must be fixed again when equal to a past date
                    }
                }
            }
        }

        /// <summary>
        /// Only unpaid, fixed flows accrue. Example: sign +1, fixing 0.02, notional 1,000,000 and a
        /// quarter-year accrual fraction give 0.02 × 1,000,000 × 0.25 = 5,000.
        /// </summary>
        public virtual void CalculateAccrued(Date date)
        {
            int n = cashFlows.Length;
            accrued = 0.0;
            double sign = Sign();
            for (int i = 0; i < n; ++i)
            {
                CashFlow cf = cashFlows[i];
                if (!cf.IsPaid() && cf.IsFixed())
                {
                    double cpn = sign * cf.FixingValue() * cf.Notional;
                    double tau = 0.0;
                    // If the date is on or before AccStart, tau stays 0 and the flow adds nothing.
                    if (date > cf.AccStart)
                        tau = scheduler.DayCount.YearFraction(cf.AccStart, date);
                    accrued += cpn * tau;
                }
            }
        }

        // Virtual function because if adding indexes in CSCO some other function is called
        public virtual void SetFixings(Date date, DataBase db) 
        {
            // Arrays are rebuilt on every call. Entries for flows that are not fixed here keep
            // their defaults.
            int n = cashFlows.Length;
            historicalFixings = new double[n];
            historicalIndexes = new double[n][].SetSize(nIndexes);
            for (int i = 0; i < n; ++i)
            {
                CashFlow cf = cashFlows[i];
                Date pay = cf.Pay;
                Date fixing = cf.Fixing;
                if (fixing <= date)
                {
                    // Past flows already paid by this date are skipped unless calculatePastFixings
                    // is on.
                    if (calculatePastFixings || pay > date)
                    {
                        double[]    index;
                        double      value;
                        try
                        {
                            value = HistoricalFixings(i, db, out index);
                        }
                        catch(Exception ex)
                        {
                            // The wrapper adds the fixing date to the message; the original
                            // exception is not kept as the inner exception.
                            throw new Exception("Could not calculate fixing on " + fixing.ToString() + "\n" + ex.Message);
                        }
                        historicalIndexes[i] = index;
                        historicalFixings[i] = value;
                        cf.SetIsFixed(true);
                        cf.SetFixing(value);

                        if (resetNotional)
                        {
                            // Example: otherNotional 1,000,000 and a spot of 1.10 on the fixing
                            // date give a notional of 1,100,000.
                            cf.Notional = otherNotional * resetCashFlowConverter.Spot(cf.Fixing, db);
                        }
                    }
                }
            }
        }

        public void SetCalculatePastFixings(bool calculateOrNot)
        {
            calculatePastFixings = calculateOrNot;
        }

        /// <summary>
        /// Turns on past fixings when any flow is a snowball. It only ever turns the flag on; it
        /// never turns it off.
        /// </summary>
        void CheckNeedForPastFixings()
        {
            foreach(var cf in cashFlows)
            {
                bool needsPastFixings = false;
                //// add here whatever needs past fixings in a trade
                if (cf.IsSnowBall())
                    needsPastFixings = true;
                if (needsPastFixings)
                {
                    SetCalculatePastFixings(true);
                    return;
                }
            }
            return;
        }
        public double Accrued()
        {
            return accrued;
        }

        public double Sign()
        {
            return Side == "Receive" ? 1.0 : -1.0;
        }

        public CashFlow[] CashFlows()
        {
            return cashFlows;
        }

        public LegScheduler Scheduler()
        {
            return scheduler;
        }

        public FXConverter CashFlowFXConverter()
        {
            return cashFlowConverter;
        }

        public FXConverter PrincipalFXConverter()
        {
            return principalConverter;
        }

        /// <summary>
        /// Replaces cashFlows without reapplying signs or running the past-fixing check that Set
        /// performs.
        /// </summary>
        public CashFlow[] ScheduleCashFlows(Date tradeDate, Date maturity)
        {
            LegSchedule schedule = scheduler.Schedule(tradeDate, maturity);
            cashFlows = GenerateCashFlows(schedule);
            return cashFlows;
        }

        // Used only for swap leg
        public void SetResettingNotional(double otherNotional_, FXConverter resetCashFlowConverter_)
        {
            resetNotional = true;
            otherNotional = otherNotional_;
            resetCashFlowConverter = resetCashFlowConverter_;
        }

        /// <summary>
        /// Returns whether resetting is active and hands back the stored settings through the out
        /// parameters.
        /// </summary>
        public bool ResetSettings(out double otherNotional_, out FXConverter resetCashFlowConverter_)
        {
            otherNotional_ = otherNotional;
            resetCashFlowConverter_ = resetCashFlowConverter;
            return resetNotional;
        }
    }
}
