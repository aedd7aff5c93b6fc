using System;
using TalriTia.Market;
using TalriTia.Trades;

namespace TalriTia.Valuation
{
    /// <summary> 
    /// Constant payoff model details
    /// </summary>
    public class ConstantPayoff : ModelPayoff
    {
        /// <summary>
        /// Known coupon; it ignores every state and reports fixing time 0 regardless of
        /// SetTimeGrid.
        /// </summary>
        double coupon;

        /// <summary> 
        /// Constructor for a constant coupon, the coupon value is known.
        /// This is the coupon model used by FixCashFlow objects
        /// </summary>
        public ConstantPayoff(double coupon_)
        {
            this.coupon = coupon_;
        }

        /// <summary> 
        /// Coupon value doesn't depend on market input values, it's fixed
        /// </summary>
        public override double MCCoupon(double X)
        {
            return coupon;
        }

        /// <summary> 
        /// Coupon value doesn't depend on market input values, it's fixed
        /// </summary>
        public override double MCCoupon(double[] X)
        {
            return coupon;
        }

        /// <summary> 
        /// Fixing time is 0, the coupon is not related to any stochastic process
        /// </summary>
        public override double FixingTime() { return 0.0; }

    }

    /// <summary> 
    /// Abstract payoff model details
    /// </summary>
    public abstract class ModelPayoff
    {
        /// <summary>
        /// norm = sign * notional * accrual, set in SetCashFlow. For example, -1 * 1,000,000 * 0.5
        /// = -500,000, so a 2% coupon pays -10,000. It stays 0 until SetCashFlow is called.
        /// </summary>
        double norm;
        protected CashFlow cashFlow;
        bool isSnowBall;

        double fixingTime;
        int fixIdx;

        /// <summary> 
        /// Default constructor, will be used from derived classes
        /// </summary>
        protected ModelPayoff() { }

        /// <summary> 
        /// PDE payoff (for 1 factor PDE scheme)
        /// </summary>
        public virtual void AddInitialBoundary(ref double[] V, double[] X)
        {
            // Adds to V rather than overwriting it, so several payoffs can be layered on one grid;
            // X needs at least as many entries as V.
            int n = V.Length;
            for (int i = 0; i < n; i++)
                V[i] += PDE1FPayoff(X[i]);
        }

        /// <summary>
        /// Must be called before any payoff, IsSnowBall or SetTimeGrid call. The snowball check
        /// ignores letter case.
        /// </summary>
        public virtual void SetCashFlow(CashFlow cashFlow_)
        {
            this.cashFlow = cashFlow_;
            this.norm = cashFlow.Sign() * cashFlow.Notional * cashFlow.Acc;
            this.isSnowBall = cashFlow.Type.ToUpper() == "SNOWBALL";
        }

        public CashFlow CashFlow() { return cashFlow; }

        /// <summary> 
        /// PDE coupon amount using the first state variable in a 1F PDE algorithm
        /// </summary>
        public virtual double PDE1FPayoff(double X)
        {
            return norm * PDE1FCoupon(X);
        }

        /// <summary>
        /// PDE coupon amount using the first state variable in a 1F PDE algorithm
        /// </summary>
        public virtual double PDE1FCoupon(double X)
        {
            return MCCoupon(X);
        }

        /// <summary>
        /// Calculates a coupon value using a 1 stock MC model formula
        /// </summary>
        public virtual double MCPayoff(double X)
        {
            return norm * MCCoupon(X);
        }

        /// <summary>
        /// Calculates a coupon value using a 1 factor MC model formula
        /// </summary>
        public abstract double MCCoupon(double X);

        /// <summary>
        /// Snowball payoff definition
        /// </summary>
        public virtual double MCSnowball(double X, double previousRate)
        {
            // The previous rate is carried forward. For example, 1% plus a 0.5% coupon gives 1.5%.
            return previousRate + MCCoupon(X);
        }

        /// <summary> 
        /// Calculates a coupon value using a MC model formula. The coupon depends on a list of state variables
        /// </summary>
        public abstract double MCCoupon(double[] X);

        /// <summary> 
        /// Gives back fixing time (to be used within PDE models to separate the two values before/after fixing)
        /// </summary>
        public virtual double FixingTime() { return fixingTime; }

        public bool IsSnowBall() { return isSnowBall; }

        /// <summary> 
        /// Fixing time initialization
        /// </summary>
        public void SetTimeGrid(double[] timeGrid, Date valDate)
        {
            // Fixed cash flows keep fixing time 0 and index 0, and never consult the grid.
            if (!cashFlow.IsFixed())
            {
                var dayCount = new ModelDayCounter();
                this.fixingTime = dayCount.YearFraction(valDate, cashFlow.Fixing);

                // The fixing time must be a grid node, so the grid has to include every floating
                // fixing or this throws.
                if (!timeGrid.Contains(fixingTime, out fixIdx))
                    throw new Exception("Fixing time not included in time grid");

                // Passes the same grid index on to any dependent indexes.
                SetTimeGridIndexes(fixIdx);
            }
        }

        /// <summary> 
        /// If the payoff status is registered (some or all indexes are past), this method will set the time grid indexes 
        /// for which the market value is known
        /// </summary>
        protected virtual void SetTimeGridIndexes(int fixIdx) { }

        /// <summary> 
        /// Gives back the payoff fixing index within a valuation time grid
        /// </summary>
        public int FixingIdx() { return fixIdx; }
    }

    /// <summary> 
    /// On-construction define a coupon formula. This model action is to calculate a coupon amount
    /// with a defined structure involving indexes
    /// </summary>
    public class ModelStructuredPayoff : ModelPayoff
    {
        /// <summary> 
        /// Set of indexes that will be used to calculate coupon amount
        /// </summary>
        ModelIndex[] indexes;

        /// <summary> 
        /// Indexes number
        /// </summary>
        int nIndexes;

        /// <summary> 
        /// Indexes valuation to be used within coupon formula
        /// </summary>
        double[] calcIndexes;

        /// <summary> 
        /// Set indexes method
        /// </summary>
        public void SetIndexes(ModelIndex[] indexes_)
        {
            // The array is kept as given. calcIndexes is a scratch buffer reused on every call, so
            // one instance must not be evaluated from several threads at once.
            indexes = indexes_;
            nIndexes = indexes.Length;
            calcIndexes = new double[nIndexes];
        }

        /// <summary> 
        /// PDE coupon amount using the first state variable in a 1F PDE algorithm
        /// </summary>
        public override double PDE1FCoupon(double stateVariable)
        {
            for (int i = 0; i < nIndexes; i++)
                calcIndexes[i] = indexes[i].PDE1FValue(stateVariable);

            return Structure(calcIndexes);
        }

        /// <summary> 
        /// Calculates a coupon value using a 1 stock MC model formula
        /// </summary>
        public override double MCCoupon(double stateVariable)
        {
            for (int i = 0; i < nIndexes; i++)
                calcIndexes[i] = indexes[i].MCValue(stateVariable);

            return Structure(calcIndexes);
        }

        /// <summary> 
        /// Calculates a coupon value using a MC model formula. The coupon depends on a list of state variables
        /// </summary>
        public override double MCCoupon(double[] stateVariables)
        {
            for (int i = 0; i < nIndexes; i++)
                calcIndexes[i] = indexes[i].MCValue(stateVariables);

            return Structure(calcIndexes);
        }

        /// <summary> 
        /// The structure determines the coupon amount based on indexes values
        /// </summary>
        public virtual double Structure(double[] idx)
        {
            // Index values reach the cash flow in the same order as the array passed to
            // SetIndexes.
            return cashFlow.Payoff(idx);
        }

        /// <summary> 
        /// Set indexes fixing time index using a similar method as ModelPayoff
        /// </summary>
        protected override void SetTimeGridIndexes(int fixIdx)
        {
            for (int i = 0; i < nIndexes; i++)
                indexes[i].SetTimeGridIndex(fixIdx);
        }
    }

    /// <summary> 
    /// Simplified swaption model details. Used to represent the valuation
    /// of the underlying swap in a LocalVolModel calibration basket. 
    /// Doesn't allow for MC or PDE valuations.
    /// </summary>
    public class ModelSwaption : ModelPayoff
    {
        double notional;
        double strike;
        double w;

        /// <summary>
        /// Not assigned in this class; both payoff methods need it set first.
        /// </summary>
        protected ModelCMS cms;

        /// <summary> 
        /// Constructor based on a Bermudan Swaption and an option date
        /// </summary>
        public ModelSwaption(BermudanSwaption swaption, Date optionDate, Date valDate)
        {
            this.notional = swaption.Notional;
            // The strike is quoted in percent, so 2.5 becomes 0.025.
            this.strike = swaption.Strike / 100.0;
            // Only the exact string "Receiver" flips the sign; any other value is treated as
            // payer.
            this.w = (swaption.OptionType == "Receiver" ? -1 : 1);
        }

        /// <summary> 
        /// PDE coupon amount using the first state variable in a 1F PDE algorithm
        /// </summary>
        public override double PDE1FPayoff(double X)
        {
            double annuity, pvFlt;
            cms.PDE1FSwapParts(X, out annuity, out pvFlt);

            // notional * max(w * (pvFlt - K * annuity), 0). For a payer with annuity 4, swap rate
            // 3%, strike 2.5% and notional 1,000,000: 4 * 0.005 * 1,000,000 = 20,000.
            return notional * Math.Max(w * (pvFlt - strike * annuity), 0.0);
        }

        /// <summary> 
        /// Calculates a coupon value using a 1 stock MC model formula
        /// </summary>
        public override double MCPayoff(double X)
        {
            double annuity, pvFlt;
            cms.MCSwapParts(X, out annuity, out pvFlt);

            return notional * Math.Max(w * (pvFlt - strike * annuity), 0.0);
        }

        /// <summary> 
        /// Calculates a coupon value using a 1 factor MC model formula
        /// </summary>
        public override double MCCoupon(double X)
        {
            // Only the payoff methods are defined for a swaption; both coupon methods always
            // throw.
            throw new Exception("Coupon is not defined for swaption payoff");
        }

        /// <summary> 
        /// Calculates a coupon value using a MC model formula. 
        /// The coupon depends on a list of state variables
        /// </summary>
        public override double MCCoupon(double[] X)
        {
            throw new Exception("Coupon is not defined for swaption payoff");
        }
    }
}
