using System;
using TalriTia.Maths.BrownianPaths;
using TalriTia.Processes;

namespace TalriTia.Valuation
{
    /*!
     * \class ShortRate1FModel
     * 
     * One-factor shortrate models modeled under MFLD process
     * 
     */
    public abstract class ShortRate1FModel : ShortRateModel
    {
        /// <summary>
        /// Derived classes must assign thisProcess. Every method here delegates to it.
        /// </summary>
        protected ShortRate1FProcess thisProcess;                                      /*! The "reduced rate + drift-less" process */
        protected SingleBrownianPath bm;                                               /*! WienerProcess for the simulated dimension */

        /*!
         * \brief Sets the SRV interval grid at hand
         * 
         * \param tGrid Array of grid times
         * \param isSubModel Boolean stating if model rates are part of a subModel or not.
         */
        public override void SetTimeGrid(double[] tGrid, bool isSubModel = false)
        {
            // The process is always discretized on the grid. The Brownian path grid is set only
            // when isSubModel is false; otherwise it is left unchanged.
            thisProcess.SetDiscretizationGrid(tGrid);
            // bm comes from SetMonteCarloSimulation, so that call must precede this one.
            if (!isSubModel) bm.SetTimeGrid(tGrid);
        }

        /*!
         * \brief Returns the number of Monte-Carlo simulated dimensions of the model (integer 1)
         * 
         * \return Number of factors
         */
        public override int NumberFactors()
        {
            // One factor, so every explanatory array built below has an innermost length of 1.
            return 1;
        }

        /*!
         * \brief Sets the explanatory variable array for a given Monte-Carlo simulation
         * 
         * Returns a 3-d array of size [nCalls][nLSMC][NumberFactors()]
         * 
         * \param nCalls Number of stopping times
         * \param nLSMC Number of Monte-Carlo sets (for non-correlation)
         * 
         * \return The 3-d explanatory variables array
         */
        public override double[][][] SetExplanatoryVariables(int nCalls, int nLSMC)
        {
            // Allocates the [nCalls][nLSMC][1] array that the indexed ExplanatoryVariables
            // overload writes into.
            return new double[nCalls][][].SetSize(nLSMC, NumberFactors());
        }

        /*!
         * \brief Sets a 1-d array of explanatory variables for a 1-dimensional regression
         * 
         * \param t Simulation time
         * 
         * \return 1-d array of size NumberFactors()
         * 
         */
        public override double[] ExplanatoryVariables(double t)
        {
            // The single regressor is the process's DriftLess value at t.
            return (new double[1]).Set(thisProcess.DriftLess(t));
        }

        /*!
         * \brief Sets a 1-d array of explanatory variables for a given set and call (both indexed by 0).
         * 
         * \param monIdx Set id
         * \param mcIdx Call id
         * \param t Simulation time
         * \param expVar 3-d explanatory variables
         */
        public override void ExplanatoryVariables(int monIdx, int mcIdx, double t, double[][][] expVar)
        {
            // Writes only slot 0, which matches NumberFactors() == 1. expVar should come from
            // SetExplanatoryVariables.
            expVar[monIdx][mcIdx][0] = thisProcess.DriftLess(t);
        }

        /*!
         * \brief Sets the MCEngine for the short range variable simulation
         * 
         * \param simulation The Monte-Carlo engine
         * 
         */
        public override void SetMonteCarloSimulation(MCEngine simulation)
        {
            // Keeps the engine's path so that SetTimeGrid and BuildMonteCarloPath act on the same
            // Brownian path. Call this before either.
            bm = simulation.BrownianPath();
        }

        /*!
         * \brief Builds (simulates) the Monte-Carlo path at hand.
         * 
         * \param uniforms Uncorrelated uniform random numbers, or alternatively Brownian increments.
         */
        public override void BuildMonteCarloPath(double[] uniforms)
        {
            thisProcess.BuildMonteCarloPath(uniforms, bm);
        }

        /*!
         * \brief Simulates a single momento of a Monte-Carlo path process
         * 
         * Recommended for short-range models. Avoids storing extra simulated paths.
         * 
         * \param dt Step size
         * \param dW Brownian Motion increment
         * \param xs Previous state
         * \param isQuanto If true substracts the CorrVolFactor lag added to the 1-dimensional drift
         * \param volFX Volatility for quanto adjust
         * \param corr Correlation for quanto adjust
         * \param timeStep Grid indexation for the simulation time grid
         * \param xe Simulated state
         * \param incDrift Increment 1-d drift
         * 
         */
        public void Increment(double dt, double dW, double xs, bool isQuanto,
            double volFX, double corr, int timeStep, ref double xe, ref double incDrift)
        {
            // Step-by-step alternative to BuildMonteCarloPath. The caller carries state from xs to
            // xe, and timeStep indexes the grid given to SetTimeGrid.
            thisProcess.Increment(dt, dW, xs, isQuanto, volFX, corr, timeStep, ref xe, ref incDrift);
        }

        /*!
         * \brief Expected value of the "reduced rate + drift-less" at hand.
         *
         * Only valid for MFLD processes.
         * 
         * \param t Simulation time
         */
        public double DriftLess(double t)
        {
            return thisProcess.DriftLess(t);
        }
        /*!
         * \brief Default constructor
         * 
         */
        /// <summary>
        /// Default Constructor
        /// </summary>
        protected ShortRate1FModel() { }
    }
}
