/*
 * Collects the times, in years from a valuation date, at which a two-leg trade's unpaid cash flows
 * fix and pay, and keeps them per leg. It merges them with a fine grid supplied by a subclass into
 * one time grid. A typical order is Reset, AddCashFlows for each leg, Extend, then Clean. Extend
 * goes after the cash flows because a subclass's FineGrid may read the current grid, for example
 * through TMax.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using TalriTia.Maths;
using TalriTia.Trades;

namespace TalriTia.Valuation
{
    public abstract class TimeGridBuilder
    {
        // Time grid: Contains all the time steps from model initial time until max maturity, in years from current date.
        protected double[] timeGrid = new double[] { 0.0 }.Set(0.0);
        // Days from pricing date.
        private ModelDayCounter dayCount = new ModelDayCounter();
        // Epsilon used to determine if two differences are close to zero.
        private double timeEpsilon;
        /// <summary>
        /// Per-leg times, paired by index with the unpaid cash flows; they stay null until
        /// AddCashFlows runs for that leg.
        /// </summary>
        private double[] leg1TFix, leg2TFix, leg1TPay, leg2TPay;

        protected abstract double[] FineGrid();


        public void AddCashFlows(CashFlow[] cashFlows, Date valDate, int legIdx)
        {
            int num = cashFlows.Length;
            List<double> fixDates = new List<double>();
            List<double> payDates = new List<double>();
            for (int i = 0; i < num; i++)
            {
                CashFlow cFlow = cashFlows[i];
                if (!cFlow.IsPaid())
                {
                    fixDates.Add(dayCount.YearFraction(valDate, cFlow.Fixing));
                    payDates.Add(dayCount.YearFraction(valDate, cFlow.Pay));
                }
            }
            double[] tFix = fixDates.ToArray();
            double[] tPay = payDates.ToArray();
            // The grid is merged before the leg index is checked, so an invalid index still
            // changes timeGrid before throwing.
            timeGrid = timeGrid.MergeVectors(fixDates.ToArray());
            timeGrid = timeGrid.MergeVectors(tPay);

            if (legIdx == 0)
            {
                leg1TFix = tFix;
                leg1TPay = tPay;
            }
            else if (legIdx == 1)
            {
                leg2TFix = tFix;
                leg2TPay = tPay;
            }
            else
                throw new Exception("Invalid leg index in time grid builder");
        }

        // Set base grid to 0.0 (reset time grid)
        public void Reset()
        {
            timeGrid = new double[] { 0.0 }.Set(0.0);
        }
        // Add the fine grid to the cashflow times
        public void Extend() 
        {
            timeGrid = timeGrid.MergeVectors(FineGrid());
        }
        // Sort the time grid and remove duplicates.
        public void Clean() 
        {
            // timeEpsilon is zero until SetEpsilon is called.
            timeGrid = TimeGridTools.RemoveNegative(timeGrid, timeEpsilon);
            timeGrid = timeGrid.RemoveDuplicates(timeEpsilon);
            Array.Sort(timeGrid);
        }
        public void AddGrid(double[] t)
        {
            timeGrid = timeGrid.MergeVectors(t);
        }
        /// <summary>
        /// Returns the internal array itself, so changes made by a caller alter the builder's grid.
        /// </summary>
        public double[] TimeGrid()
        {
            return timeGrid;
        }
        public double TMax()
        {
            // Max does not rely on the grid being sorted, so this works before Clean.
            return timeGrid.Max();
        }
        public void SetEpsilon(double eps)
        {
            timeEpsilon = eps;
        }
        public double[] TFix(int legIdx)
        {
            if (legIdx == 0)
                return leg1TFix;
            else if (legIdx == 1)
                return leg2TFix;
            else
                throw new Exception("Invalid leg index");
        }
        public double[] TPay(int legIdx)
        {
            if (legIdx == 0)
                return leg1TPay;
            else if (legIdx == 1)
                return leg2TPay;
            else
                throw new Exception("Invalid leg index");
        }
    }
}
