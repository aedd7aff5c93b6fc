/*
 * Declares the bond trades priced on a structured leg. Each names its trade type and the model
 * names it accepts for each pricing method, and SetLeg returns the leg held in its BondLeg
 * property. These overrides set only the lists assigned here; for example, the Bermudan and CMS
 * chooser bonds set no analytic models. CapFloor derives from Bond rather than ExoticBond.
 */
using TalriTia.Maths;

namespace TalriTia.Trades
{
    /// <summary>
    /// Digital FX bond
    /// </summary>
    public class DigitalFXBond : ExoticBond
    {
        /// <summary>
        /// Monte Carlo accepts models with an FX component, and analytic pricing accepts only
        /// "BlackSurface".
        /// </summary>
        protected override void SetAcceptableMethodsAndModels()
        {
            tradeType = "Digital FX bonds";

            MonteCarloModels = new string[]{
                "BlackFX", "DDFX", "CEVFX", "DupireFX", "HestonFX", "SABRFX", "MertonFX",
                "BlackHW", "DDHW", "CEVHW", "HybridDupire", "HybridHeston", "MertonHW"
            };

            AnalyticModels = new string[]{"BlackSurface"};
        }

        /// <summary>
        /// The property is returned as is, so SetLeg gives null if BondLeg was never assigned.
        /// </summary>
        protected override Leg SetLeg()
        {
            return BondLeg;
        }

        #region Properties

        public DigitalLeg BondLeg { get; set; }

        #endregion
    }

    /// <summary>
    /// PRDC Bond
    /// </summary>
    public class PRDCBond : ExoticBond
    {
        protected override void SetAcceptableMethodsAndModels()
        {
            tradeType = "PRDC bonds";

            // The lists match the digital FX bond, with "GenericFX" added to Monte Carlo.
            MonteCarloModels = new string[]{
                "BlackFX", "DDFX", "CEVFX", "DupireFX", "HestonFX", "SABRFX", "MertonFX", "GenericFX",
                "BlackHW", "DDHW", "CEVHW", "HybridDupire", "HybridHeston", "MertonHW"
            };

            AnalyticModels = new string[]{"BlackSurface"};
        }

        protected override Leg SetLeg()
        {
            return BondLeg;
        }

        public PRDCLeg BondLeg { get; set; }
    }


    /// <summary>
    /// Bermudan Bond
    /// </summary>
    public class BermudanBond : ExoticBond
    {
        protected override void SetAcceptableMethodsAndModels()
        {
            tradeType = "Bermudan bonds";

            // Only rate models are accepted, and PDE pricing is limited to "HullWhite".
            MonteCarloModels = new string[]{"HullWhite","CIR","BGM"};
            PDEModels = new string[]{"HullWhite"};
        }

        protected override Leg SetLeg()
        {
            return BondLeg;
        }

        #region Properties

        public FixLeg BondLeg { get; set; }

       #endregion
    }


    /// <summary>
    /// CapFloor
    /// </summary>
    public class CapFloor : Bond
    {
        protected override void SetAcceptableMethodsAndModels()
        {
            tradeType = "cap/floors";

            // Adds analytic "BlackSurface" pricing to the rate models that the Bermudan bond
            // accepts.
            MonteCarloModels = new string[]{"HullWhite","CIR","BGM"};
            PDEModels = new string[]{"HullWhite"};
            AnalyticModels = new string[]{"BlackSurface"};
        }

        protected override Leg SetLeg()
        {
            return BondLeg;
        }

        public CapFloorLeg BondLeg { get; set; }
    }


    /// <summary>
    /// CMS Chooser Bond
    /// </summary>
    public class CMSChooserBond : ExoticBond
    {
        protected override void SetAcceptableMethodsAndModels()
        {
            tradeType = "CMS Chooser bonds";

            // The Monte Carlo and PDE lists are the same as the Bermudan bond's.
            MonteCarloModels = new string[] { "HullWhite", "CIR", "BGM" };
            PDEModels = new string[] { "HullWhite" };
        }

        protected override Leg SetLeg()
        {
            return BondLeg;
        }

        public ChooserLeg BondLeg { get; set; }
    }


    /// <summary>
    /// Power CMS bond
    /// </summary>
    public class PowerCMSBond : ExoticBond
    {
        protected override void SetAcceptableMethodsAndModels()
        {
            tradeType = "Power CMS bonds";

            // This is the only product here with replication models; "HullWhite" and
            // "BlackSwaption" are accepted both analytically and by replication.
            AnalyticModels = new string[] { "HullWhite", "BlackSwaption" };
            MonteCarloModels = new string[] { "HullWhite", "CIR", "BGM" };
            PDEModels = new string[] { "HullWhite" };
            ReplicationModels = new string[] { "HullWhite", "BlackSwaption" };
        }

        protected override Leg SetLeg()
        {
            return BondLeg;
        }

        /// <summary>
        /// PowerLiborBond uses the same PowerLeg type but accepts a different set of models.
        /// </summary>
        public PowerLeg BondLeg { get; set; }
    }


	/// <summary>
    /// Power Libor bond
    /// </summary>
    public class PowerLiborBond : ExoticBond
    {
        protected override void SetAcceptableMethodsAndModels()
        {
            tradeType = "Power Libor bonds";

            // Unlike the CMS variant, Monte Carlo excludes "BGM" and analytic pricing uses
            // "BlackSurface".
            MonteCarloModels = new string[] { "HullWhite", "CIR" };
            PDEModels = new string[] { "HullWhite" };
            AnalyticModels = new string[] { "BlackSurface" };
        }

        protected override Leg SetLeg()
        {
            return BondLeg;
        }

        public PowerLeg BondLeg { get; set; }
    }
}
