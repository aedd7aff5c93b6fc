namespace TalriTia.Market
{
    using System;
    using System.Linq;

    public class Bootstrapper
    {
        /// <summary>Iterative bootstrap algorithm as a means of avoiding multiple
        /// curves, for instance projection and discounting curves.  It solves for
        /// the discount factors as pillars of a new zero curve based on the initial
        /// seed values, within the given interpolation and tolerance constraints.</summary>
        public static void IterativeBootstrap(
                Date[] quoteDate,
                QuoteSolver[] instrument,
                Date curveDate,
                string zeroCurveType,
                int maxIter,
                double accuracy,
                ref double[] df,     // initially seeded
                out int iter)
        {
            // Zero curve to process the more recent iterations, starting from the seeded data
            var oldZeroCurve = PillarZeroCurveFactory.Get(quoteDate,
                                        df,
                                        curveDate,
                                        zeroCurveType);

            int nQuote = quoteDate.Length;

            // Pointer to the new data
            var newDF = df.Copy();

            // Discount factor diff levels
            var diff = new double[nQuote];

            // Let's do it
            iter = 0;
            // If maxIter is zero or less the loop never runs. iter stays 0, df keeps its seed and
            // nothing is thrown.
            for (int x = 1; x <= maxIter; ++x)
            {
                ++iter;
                for (int i = 0; i < nQuote; ++i)
                {
                    instrument[i].SetTrialCurve(oldZeroCurve);
                    // Each solver sees the discount factors already updated earlier in this same
                    // pass.
                    newDF[i] = instrument[i].Solve(newDF);
                    // The change is measured in units of 1e-4 of a discount factor. An accuracy of
                    // 0.01 therefore means every pillar moved by less than 1e-6.
                    diff[i] = Math.Abs(newDF[i] - df[i]) * 1.0e4;
                    df[i] = newDF[i];
                    // The trial curve is refreshed after every pillar, so later solvers in the
                    // pass interpolate from the newest values.
                    oldZeroCurve.SetPillars(quoteDate, df);
                }

                // Convergence check
                if (diff.Max() < accuracy)
                {
                    break;
                }

                // Check for number of iterations
                if (x >= maxIter)
                    throw new Exception("Iterative bootstrap did not converge");
            }
        }

        /// <summary>Selects the proper value for the discount factor.</summary>
        public static double PickDiscountFactor(Date d, PillarZeroCurve trialCurve,
             double[] pillarDF, bool isPillar, int idxPillar)
        {
            if (isPillar)
            {
                // Pillar dates read the vector directly and so pick up values updated within the
                // current pass. Other dates interpolate on the trial curve.
                return pillarDF[idxPillar];
            }
            else
            {
                return trialCurve.P(d);
            }
        }

        /// <summary>Orders the instruments by maturity for bootstrapping</summary>
        public static void OrderQuotes(
                    out Date[] quoteDate,   // ordered maturity of the quote
                    ref QuoteSolver[] instrument) // ordered bootstrapping instruments
        {
            int nQuote = instrument.Length;

            var quoteTuple = new System.Collections.Generic.List<System.Tuple<Date, QuoteSolver>>();

            for (int i = 0; i < nQuote; ++i)
            {
                quoteTuple.Add(new Tuple<Date, QuoteSolver>(instrument[i].Pillar, instrument[i]));
            }

            // Sort
            var orderedItem = quoteTuple.OrderBy(item => item.Item1).ToList();

            // Output as simple arrays
            quoteDate = orderedItem.Select(item=>item.Item1).ToArray();
            // Dates and solvers are reordered together. OrderBy is a stable sort, so equal
            // maturities keep their input order and duplicate dates stay as separate pillars.
            instrument = orderedItem.Select(item=>item.Item2).ToArray();
        }
    }
}
