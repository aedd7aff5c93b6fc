/*
 * Calibrates a generic FX model maturity by maturity against a surface's calibration target of
 * times, forwards, strikes, vols and ATM indices. The constructor seeds a seven-slot parameter
 * vector, either from a GlobalSABR zero-surface calibration or from defaults. Calibrate builds one
 * Monte Carlo grid, Sobol Brownian-bridge increments and Poisson jump uniforms, and hands the same
 * draws to four objectives. For each maturity it runs either a Simplex over the model type's
 * parameter subset or bounded one-parameter Brent searches, then refits alpha. The working vector
 * carries from one maturity into the next.
 */
using System;
using System.Collections.Generic;
using TalriTia.Market;
using TalriTia.Maths.BrownianPaths;
using TalriTia.Maths.Distributions;
using TalriTia.Maths.RandomSequences;
using TalriTia.Maths.Functions;
using TalriTia.Maths.Optimization;

namespace TalriTia.Valuation
{
    /// <summary>
    /// Read by the GenericFXCalibration constructor and MakeTimeGrid; OptimizerDimension equal to
    /// "1D" selects one-parameter searches, and any other value selects the Simplex.
    /// </summary>
    public class GenericFXCalibrationConfig
    {
        public int NumberSimulations { get; set; }
        public int OptimizerIterations { get; set; }
        public double OptimizerTolerance { get; set; }
        public string OptimizerDimension { get; set; }
        public TermStepGrid TimeGrid { get; set; }
    }

    public class GenericFXCalibration
    {
        private GenericFXCalibrationConfig config;
        /// <summary>
        /// nFactors is fixed at 2 and sizes both the Brownian increments and each path's initial
        /// state; nJumpMties counts the leading market maturities whose Monte Carlo steps get jump
        /// uniforms.
        /// </summary>
        private int nMaturities, nFactors = 2, nJumpMties, nIter, nMC;
        private double tol;
        private int[] nLocalMC, atmIdx;
        private double[] mktTimes, fwds, startParameters;
        private double[][] strikes, mktVols;
        private bool is1D;
        private GenericModelType modelType;

        // bounds
        private double[] fullLwBounds, fullUpBounds;
        private RangeConstraint constraintAlpha, constraintBeta, constraintNu, constraintRho;
        private Fitness fitnessAlpha, fitnessBeta, fitnessNu, fitnessRho;
        private RangeConstraint constraintDiffusion, constraintJumps, constraintJumpDiff;
        private Fitness fitnessDiffusion, fitnessJumps, fitnessJumpDiff;

        // Default values - Jump starting point is SABR + zero jumps
        private readonly double dfltAlpha = 0.1, dfltPoisson = 0.1, dfltJ0 = -0.02, dfltJVol = 0.07;

        /// <summary>
        /// Each bound is a one-element array so it can go directly into a RangeConstraint or a
        /// Brent bound; SetFullBounds copies them into the seven slots in order.
        /// </summary>
        private readonly double[] lwBoundAlpha = new double[1].Set(0.0);
        private readonly double[] upBoundAlpha = new double[1].Set(2.0);
        private readonly double[] lwBoundBeta = new double[1].Set(0.0);
        private readonly double[] upBoundBeta = new double[1].Set(1.0);
        private readonly double[] lwBoundNu = new double[1].Set(0.0);
        private readonly double[] upBoundNu = new double[1].Set(4.0);
        private readonly double[] lwBoundRho = new double[1].Set(-0.5);
        private readonly double[] upBoundRho = new double[1].Set(0.5);
        private readonly double[] lwBoundPoisson = new double[1].Set(0.01);
        private readonly double[] upBoundPoisson = new double[1].Set(0.25);
        private readonly double[] lwBoundJ0 = new double[1].Set(-0.1);
        private readonly double[] upBoundJ0 = new double[1].Set(0.1);
        private readonly double[] lwBoundJVol = new double[1].Set(0.0);
        private readonly double[] upBoundJVol = new double[1].Set(0.5);

        public GenericFXCalibration(GenericFXCalibrationConfig config_, GenericModelType modelType_, FXSurface surface)
        {
            config = config_;
            modelType = modelType_;
            // Slot order matches SetFullBounds and the 1D Optimize indices: 0 alpha, 1 beta, 2 nu,
            // 3 rho, 4 Poisson, 5 J0, 6 JVol.
            startParameters = new double[7] { 0, 0, 0, 0, 0, 0, 0 };
            if (modelType == GenericModelType.Diffusion || modelType == GenericModelType.JumpSABR)
            {
                // Diffusion and JumpSABR copy the first four GlobalSABR parameters into slots 0–3
                // and both take the default Poisson value in slot 4.
                double[] sabrPar = ((GlobalSABRSurface)surface.CalibrateZeroSurface("GlobalSABR")).Parameters();
                for (int i = 0; i < 4; i++)
                    startParameters[i] = sabrPar[i];
                startParameters[4] = dfltPoisson;
                if (modelType == GenericModelType.Diffusion)
                {
                    startParameters[5] = 0.0;
                    startParameters[6] = 0.0;
                    nJumpMties = 0; // ensure that uniforms for zero jumps are not calculated
                }
                else if (modelType == GenericModelType.JumpSABR)
                {
                    startParameters[5] = dfltJ0;
                    startParameters[6] = dfltJVol;
                }
            }
            else if (modelType == GenericModelType.Jump)
            {
                // The Jump type starts from fixed values: alpha 0.1, beta 1, nu and rho 0, plus
                // the default Poisson, J0 and JVol.
                startParameters[0] = dfltAlpha;
                startParameters[1] = 1.0;
                startParameters[2] = 0.0;
                startParameters[3] = 0.0; 
                startParameters[4] = dfltPoisson;
                startParameters[5] = dfltJ0;
                startParameters[6] = dfltJVol;
            }
            else
                throw new Exception("Unknown model type in FX calibration");

            // Unknown model types have already thrown, so the target is read only for the three
            // supported types.
            surface.GetCalibrationTarget(out mktTimes, out fwds, out strikes, out mktVols, out atmIdx);
            nMaturities = mktTimes.Length;
            // Diffusion gets no jump maturities; the jump types use all of them, so JumpUniforms
            // covers every step up to the last market time.
            nJumpMties = modelType == GenericModelType.Diffusion ? 0 : nMaturities; // obtain all mcUniforms here
            nMC = config.NumberSimulations;
            // Every maturity is priced with the full simulation count.
            nLocalMC = new int[nMaturities].Set(nMC);
            tol = config.OptimizerTolerance;
            nIter = config.OptimizerIterations;
            // Any other value, including null, sends Calibrate down the multi-dimensional branch.
            is1D = config.OptimizerDimension == "1D";
        }

        public void Calibrate(out double[] modTimeGrid, out GenericParameters[] modParameters)
        {
            // The grid has nTimeSteps = nodes − 1 steps; all random draws are made once here and
            // reused for every maturity and every objective evaluation.
            double[] mcTimeGrid = MakeTimeGrid(mktTimes);
            int nTimeSteps = mcTimeGrid.Length - 1;
            double[][][] bm = BrownianMotion(nFactors, mcTimeGrid, nTimeSteps);
            // Jump counts are drawn with the starting Poisson value in slot 4, not with any value
            // calibrated later.
            double[][][] mcUniforms = JumpUniforms(nJumpMties, startParameters[4], mktTimes, nTimeSteps, mcTimeGrid);

            // Prepare objectives
            double[][] X = new double[nMC][].Set(new double[nFactors].Set(1.0));
            GenericFXObjective1D obj1D;
            GenericFXObjectiveMultiD objDiff, objJumps, objJumpDiff;
            // All objectives receive the same market data, X, Brownian increments and jump
            // uniforms, so whichever one is selected prices on identical paths; the fits are built
            // afterwards because each Fitness wraps an objective.
            SetObjectives(mktTimes, fwds, strikes, mktVols, atmIdx, nLocalMC, X, bm, mcTimeGrid, mcUniforms, out obj1D, out objDiff, out objJumps, out objJumpDiff);
            Set1DFit(obj1D);
            SetMultiDFit(objDiff, objJumps, objJumpDiff);

            // Optimize and obtain calibrated parameters
            modTimeGrid = new double[nMaturities];
            modParameters = new GenericParameters[nMaturities];
            // One working vector is copied from the start values and updated across the loop, so
            // each maturity's search starts from the previous maturity's optimum.
            double[] optParameters = startParameters.Copy();
            for (int i = 0; i < nMaturities; i++)
            {
                // Each model period starts at the previous market maturity; mktTimes {0.5, 1, 2}
                // gives {0, 0.5, 1}.
                modTimeGrid[i] = (i == 0) ? 0.0 : mktTimes[i - 1];

                // obj1D is set to maturity i in both branches because the closing alpha refit and
                // OptimumStateVariables use it.
                obj1D.SetMaturity(i);                
                if (!is1D)
                {
                    GenericFXObjectiveMultiD objMulti;
                    RangeConstraint constraint;
                    Fitness fitnessMulti;
                    // The model type picks which objective, constraint and fitness the Simplex
                    // uses; all three were built together in SetMultiDFit.
                    if (modelType == GenericModelType.Diffusion)
                    {
                        objMulti = objDiff;
                        constraint = constraintDiffusion;
                        fitnessMulti = fitnessDiffusion;
                    }
                    else if (modelType == GenericModelType.Jump)
                    {
                        objMulti = objJumps;
                        constraint = constraintJumps;
                        fitnessMulti = fitnessJumps;
                    }                        
                    else if (modelType == GenericModelType.JumpSABR)
                    {
                        objMulti = objJumpDiff;
                        constraint = constraintJumpDiff;
                        fitnessMulti = fitnessJumpDiff;
                    }
                    else
                        throw new Exception("Unknown FX model type in multi-dimensional optimization");
                    // This overload replaces optParameters with the merged vector, so slots
                    // outside the objective's subset keep their current values.
                    Optimize(objMulti, constraint, fitnessMulti, i, ref optParameters);
                }                    
                else
                {
                    //1) calibrate alpha, 2) calibrate other params, 3) re-calibrate alpha to reduce over/under-pricing
                    Optimize(obj1D, OptimizeOn.Alpha, ref optParameters);
                    // After alpha, only Diffusion continues with beta and nu; any other model type
                    // fails in 1D mode.
                    if (modelType == GenericModelType.Diffusion)
                    {
                        Optimize(obj1D, OptimizeOn.Beta, ref optParameters);
                        Optimize(obj1D, OptimizeOn.Nu, ref optParameters);                        
                    }                        
                    else
                        throw new Exception("Calibration combination not supported");
                }
                // Alpha is refit alone after either branch, so every maturity ends with a
                // one-dimensional alpha search.
                Optimize(obj1D, OptimizeOn.Alpha, ref optParameters);

                obj1D.OptimumStateVariables(nMC, optParameters); // force trajectories to optimum calibration
                modParameters[i] = new GenericParameters(optParameters);
            }            
        }

        /// <summary>
        /// Brent search on one slot of the full vector with the other slots held fixed; the
        /// OptimizeOn value picks the bounds, the matching Fitness from Set1DFit and the slot index
        /// 0–3, and other values throw.
        /// </summary>
        private void Optimize(GenericFXObjective1D obj1D, OptimizeOn var, ref double[] optParameters)
        {
            // Choose parameter to optimize and initialize constraints
            double[] lwBound, upBound;
            Fitness fitness;
            int idx;
            if (var == OptimizeOn.Alpha)
            {
                lwBound = lwBoundAlpha;
                upBound = upBoundAlpha;
                fitness = fitnessAlpha;
                idx = 0;
            }
            else if (var == OptimizeOn.Beta)
            {
                lwBound = lwBoundBeta;
                upBound = upBoundBeta;
                fitness = fitnessBeta;
                idx = 1;
            }
            else if (var == OptimizeOn.Nu)
            {
                lwBound = lwBoundNu;
                upBound = upBoundNu;
                fitness = fitnessNu;
                idx = 2;
            }
            else if (var == OptimizeOn.Rho)
            {
                lwBound = lwBoundRho;
                upBound = upBoundRho;
                fitness = fitnessRho;
                idx = 3;
            }
            else
                throw new Exception("Unknown parameter type in generic calibration");

            // Optimization
            Brent optimizer = new Brent(1000, nIter, lwBound[0], upBound[0], tol);
            // The search starts at the slot's current value and stays inside its single-element
            // bounds, e.g. alpha within [0, 2].
            optimizer.SetInitialPoint(new double[1].Set(optParameters[idx]));
            // The evaluation counter is reset, then the shared obj1D is told which variable moves
            // and what the other slots hold; the Fitness objects all wrap this one objective, so
            // this setup decides what they evaluate.
            fitness.ResetEvals();
            obj1D.SetOptimizationVariable(var);
            obj1D.SetParameters(optParameters);
            Point result = optimizer.Minimize(fitness);
            // Only slot idx is overwritten.
            optParameters[idx] = result.Coordinate[0];
        }

        /// <summary>
        /// Simplex search over the subset of slots that the given objective strips out of the full
        /// seven-slot vector, for maturity mtyIdx.
        /// </summary>
        private void Optimize(GenericFXObjectiveMultiD o, RangeConstraint c, Fitness f, int mtyIdx, ref double[] optParameters)
        {
            o.SetMaturity(mtyIdx);

            // Optimization
            double[] lwBound = c.LowBounds();
            double[] upBound = c.UpBounds();
            // The initial step is a tenth of each bound width: 0.2 for alpha in [0, 2] and 0.1 for
            // rho in [-0.5, 0.5].
            double[] step = new double[lwBound.Length];
            for (int k = 0; k < lwBound.Length; k++)            
                step[k] = (upBound[k] - lwBound[k]) / 10.0;
            Simplex optimizer = new Simplex(10000, nIter, step, tol);
            optimizer.SetInitializationRange(lwBound, upBound);
            // The Simplex works on the stripped coordinates and starts from a single point taken
            // from the current full vector.
            double[] strippedPar = o.StripFullParameters(optParameters);
            optimizer.SetInitialPopulation(new double[1][].Set(strippedPar));
            f.ResetEvals();
            o.SetParameters(optParameters);
            Point result = optimizer.Minimize(f);
            double[] strippedCoordinate = result.Coordinate.Copy();
            // The optimum is merged back into the full vector, leaving the other slots unchanged.
            optParameters = o.UpdateFullParameters(optParameters, strippedCoordinate);
        }

        /// <summary>
        /// Each objective strips the seven-slot bounds the same way it strips parameters, so the
        /// constraint dimensions match the Simplex coordinates; SetFullBounds runs first because
        /// the strips read its arrays.
        /// </summary>
        private void SetMultiDFit(GenericFXObjectiveMultiD objDiffusion, GenericFXObjectiveMultiD objJumps, GenericFXObjectiveMultiD objJumpDiff)
        {
            SetFullBounds();
            constraintDiffusion = new RangeConstraint(objDiffusion.StripFullParameters(fullLwBounds), objDiffusion.StripFullParameters(fullUpBounds), true);
            fitnessDiffusion = new Fitness(objDiffusion, constraintDiffusion, false);
            constraintJumps = new RangeConstraint(objJumps.StripFullParameters(fullLwBounds), objJumps.StripFullParameters(fullUpBounds), true);
            fitnessJumps = new Fitness(objJumps, constraintJumps, false);
            constraintJumpDiff = new RangeConstraint(objJumpDiff.StripFullParameters(fullLwBounds), objJumpDiff.StripFullParameters(fullUpBounds), true);
            fitnessJumpDiff = new Fitness(objJumpDiff, constraintJumpDiff, false);
        }

        /// <summary>
        /// All four Fitness objects wrap the same obj1D; which slot they move is set later by
        /// SetOptimizationVariable in Optimize.
        /// </summary>
        private void Set1DFit(GenericFXObjective1D obj1D)
        {
            constraintAlpha = new RangeConstraint(lwBoundAlpha, upBoundAlpha, true);
            constraintBeta = new RangeConstraint(lwBoundBeta, upBoundBeta, true);
            constraintNu = new RangeConstraint(lwBoundNu, upBoundNu, true);
            constraintRho = new RangeConstraint(lwBoundRho, upBoundRho, true);
            fitnessAlpha = new Fitness(obj1D, constraintAlpha, false);
            fitnessBeta = new Fitness(obj1D, constraintBeta, false);
            fitnessNu = new Fitness(obj1D, constraintNu, false);
            fitnessRho = new Fitness(obj1D, constraintRho, false);
        }

        /// <summary>
        /// This slot order defines the layout shared by startParameters, optParameters and the
        /// stripped vectors.
        /// </summary>
        private void SetFullBounds()
        {
            fullLwBounds = new double[7];
            fullUpBounds = new double[7];
            fullLwBounds[0] = lwBoundAlpha[0];
            fullUpBounds[0] = upBoundAlpha[0];
            fullLwBounds[1] = lwBoundBeta[0];
            fullUpBounds[1] = upBoundBeta[0];
            fullLwBounds[2] = lwBoundNu[0];
            fullUpBounds[2] = upBoundNu[0];
            fullLwBounds[3] = lwBoundRho[0];
            fullUpBounds[3] = upBoundRho[0];
            fullLwBounds[4] = lwBoundPoisson[0];
            fullUpBounds[4] = upBoundPoisson[0];
            fullLwBounds[5] = lwBoundJ0[0];
            fullUpBounds[5] = upBoundJ0[0];
            fullLwBounds[6] = lwBoundJVol[0];
            fullUpBounds[6] = upBoundJVol[0];
        }

        private void SetObjectives(double[] mktT, double[] f, double[][] k, double[][] mktV, int[] atm, int[] nMC, double[][] X, 
            double[][][] bm, double[] mcT, double[][][] j, out GenericFXObjective1D obj1D, out GenericFXObjectiveMultiD objDiff, out GenericFXObjectiveMultiD objJumps, out GenericFXObjectiveMultiD objJumpDiff)
        {
            obj1D = new GenericFXObjective1D();
            obj1D.Set(mktT, f, k, mktV, atm, nMC, X, bm, mcT);
            objDiff = new GenericFXObjectiveDiffusion();
            objDiff.Set(mktT, f, k, mktV, atm, nMC, X, bm, mcT);
            objJumps = new GenericFXObjectiveJumps();
            objJumps.Set(mktT, f, k, mktV, atm, nMC, X, bm, mcT);
            objJumpDiff = new GenericFXObjectiveJumpDiffusion();
            objJumpDiff.Set(mktT, f, k, mktV, atm, nMC, X, bm, mcT);

            obj1D.SetJumpUniforms(j);
            objDiff.SetJumpUniforms(j);
            objJumps.SetJumpUniforms(j);
            objJumpDiff.SetJumpUniforms(j);
        }

        /// <summary>
        /// Returns a ragged table for each path, with one row per Monte Carlo step that ends no
        /// later than the horizon, holding one uniform per jump drawn in that step.
        /// </summary>
        private double[][][] JumpUniforms(int nJumpMties, double poissonMean, double[] mktTimeGrid, int nTimeSteps, double[] mcTimeGrid)
        {
            // Calibrate jumps at chosen expiries
            double jumpHorizon = nJumpMties == 0 ? -44.44 : mktTimeGrid[nJumpMties - 1];
            // The horizon is the nJumpMties-th market time; when nJumpMties is zero it is a
            // negative constant, so no step ending at a non-negative time qualifies and each
            // path's table is empty.
            MersenneTwister mt = new MersenneTwister(1, 1, 10000);

            // Generate Poisson distribution for each grid slot that needs jumps
            List<PoissonDistribution> jumpDist = new List<PoissonDistribution>();
            for (int i = 0; i < nTimeSteps; i++)
            {
                // A step qualifies when its end time is at or before the horizon within 1E-8; its
                // Poisson mean is intensity times step length, e.g. 0.1 × 0.25 = 0.025.
                double tK = mcTimeGrid[i + 1];
                if (tK < jumpHorizon + 1E-8)
                {
                    double dtK = tK - mcTimeGrid[i];
                    jumpDist.Add(new PoissonDistribution(poissonMean * dtK));
                }
            }
            int nDists = jumpDist.Count;

            // Generate number of jumps per time step and the uniforms
            double[][][] mcUniforms = new double[nMC][][];
            for (int i = 0; i < nMC; i++)
            {
                double[][] table = new double[nDists][];
                for (int iDist = 0; iDist < nDists; iDist++)
                {
                    // For each step the first draw sets the jump count through the inverse Poisson
                    // CDF and that many draws follow, so later positions in the stream depend on
                    // earlier counts.
                    double u = mt.NextReal(); // uniform for number of jumps
                    int nJumps = jumpDist[iDist].CumulativeInverse(u);
                    double[] uniformsK = new double[nJumps];
                    for (int j = 0; j < nJumps; j++)
                        uniformsK[j] = mt.NextReal();
                    table[iDist] = uniformsK;
                }
                mcUniforms[i] = table;
            }

            return mcUniforms;
        }

        /// <summary>
        /// Produces increments shaped [path][step][factor]: each path consumes one Sobol point of
        /// dimension nFactors × nTimeSteps, and the Brownian bridge on mcTimeGrid turns it into
        /// increments.
        /// </summary>
        private double[][][] BrownianMotion(int nFactors, double[] mcTimeGrid, int nTimeSteps)
        {
            MultipleBrownianPath bb = new MultipleBrownianPath("BrownianBridge", nFactors);
            bb.SetTimeGrid(mcTimeGrid);
            RandomSequence seq = new Sobol(nFactors * nTimeSteps, "JoeKuoD5", false);
            double[][][] outBBridge = new double[nMC][][].SetSize(nTimeSteps, nFactors);
            double[] uniforms;
            for (int i = 0; i < nMC; i++)
            {
                seq.NextSequenceReal(out uniforms);
                bb.BuildPath(uniforms);                
                for (int j = 0; j < nTimeSteps; j++)
                    for (int k = 0; k < nFactors; k++)
                        outBBridge[i][j][k] = bb.GetIncrement(j, k);
            }

            return outBBridge;
        }

        // Build MC grid by: base MC grid filling + expiries + extend with longer dates
        private double[] MakeTimeGrid(double[] mktTimeGrid)
        {
            GenericTimeGridBuilder timeGridBuilder = new GenericTimeGridBuilder();
            timeGridBuilder.FineGridType = "SplitTerm"; // relevent for MC
            timeGridBuilder.TermStepGrid = config.TimeGrid;
            timeGridBuilder.SetEpsilon(1E-8);

            timeGridBuilder.AddGrid(mktTimeGrid);
            timeGridBuilder.Extend();
            timeGridBuilder.Clean();
            return timeGridBuilder.TimeGrid();
        }
    }
}
