/*
 * Bootstraps one piecewise-constant caplet vol curve per strike from par cap vol quotes. For each
 * strike, the first term's quote is taken directly as the vol of the first segment. Each later
 * term solves with Brent for the vol of its own segment, so that the cap priced with the vols
 * already found matches the PV at its flat quoted vol. The curves are then sampled on the fixing
 * dates of the last term's cap, to give times, forwards, strikes and vols per fixing.
 */
using TalriTia.Maths.Solvers;
using TalriTia.Trades;
using System;

namespace TalriTia.Market
{
    public class CapletStripper
    {
        public CapletStripper() { }

        public static void Calibrate(Date calibDate, YieldCurve discCurve, LegScheduler scheduler, LiborIndex index,
                Period[] terms, double[] strikes, double[][] mktIVs, 
                out Date[] expiries, out double[] times, out double[] forwards, out double[][] calibStrikes, out double[][] calibVols)
        {
            int N = terms.Length;
            int K = strikes.Length;
            // Only the first row's length is checked against the strike count.
            if (mktIVs.Length != N || mktIVs[0].Length != K)
            {
                throw new Exception("Invalid cap market configuration");
            }

            CapFunction[] capFunc = new CapFunction[N];
            Date[] lasts = new Date[N];
            for (int i = 0; i < N; ++i)
            {
                capFunc[i] = new CapFunction(i, index, discCurve, calibDate, scheduler, terms[i]);
                // The last fixing of each term's cap becomes a node boundary of the vol curves, so
                // term i owns the segment ending at lasts[i].
                lasts[i] = capFunc[i].LastExpiry();                
            }

            LiborVolatilityCurve[] volCurves = new LiborVolatilityCurve[K];

            for (int k = 0; k < K; ++k)
            {
                volCurves[k] = new LiborVolatilityCurve(lasts);
                volCurves[k].Insert(0, mktIVs[0][k]);

                for (int i = 1; i < N; ++i)
                {
                    CapFunction funcX = capFunc[i];
                    // Strikes are quoted in percent, so a strike of 2.5 becomes 0.025.
                    funcX.SetMarket(strikes[k] / 100, mktIVs[i][k]);
                    funcX.SetVolatilityCurve(volCurves[k]);

                    // The vol is searched in [0, 10] with at most 100 iterations and a tolerance
                    // of 1e-8, for the root where the cap's model PV equals its market PV.
                    ZBrent solver = new ZBrent(0.0, 10.0, 100, 1.0e-8);
                    double vol = solver.Solve(funcX, 0.0);
                    volCurves[k].Insert(i, vol);
                }
            }

            // The last term is taken as the one whose fixings cover all the curve segments.
            CapFunction last = capFunc.Back();

            expiries = last.Fixings();
            int M = expiries.Length;
            times = new double[M];
            forwards = new double[M];
            calibStrikes = new double[M][].SetSize(K);
            calibVols = new double[M][].SetSize(K);
            DayCounter volDayCount = new ModelDayCounter();
            for (int i = 0; i < M; ++i)
            {
                times[i] = volDayCount.YearFraction(calibDate, expiries[i]);
                forwards[i] = index.Forward(expiries[i]);
                for (int k = 0; k < K; ++k)
                {
                    calibStrikes[i][k] = strikes[k] / 100;
                    calibVols[i][k] = volCurves[k].Interpolate(expiries[i]);
                }
            }
        }
    }
}
