namespace TalriTia.Market
{
    /// <summary>Solver framework based on discount factors as the single unknown.</summary>
    public abstract class QuoteSolver
    {
        /// <summary>
        /// The market value each derived solver inverts. Derived constructors may overwrite it with
        /// a converted value.
        /// </summary>
        protected double quote;

        /// <summary>Core solver interface to be handled by the derived classes.</summary>
        /// <param name="pillarDF">Vector of discount factors for pillars</param>
        public abstract double Solve(double[] pillarDF);

        /// <summary>Captures the trial curve so it can be passed to Solve interface.</summary>
        public abstract void SetTrialCurve(PillarZeroCurve trialcurve);

        public QuoteSolver(double q)
        {
            this.quote = q;
        }

        /// <summary>It captures whether it's a pillar and at what index.</summary>
        public virtual void SetCurvePillars(Date[] pillarDate)
        {
        }

        /// <summary>Maturity as the location of the pillars, also the maturity of the underlying instruments.</summary>
        public Date Pillar { get; protected set; }
    }
}
