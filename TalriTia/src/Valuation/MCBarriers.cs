/*
 * Decides, for one simulated Monte Carlo path, whether a cash flow paid at a given year fraction
 * is alive under discretely monitored knock-in or knock-out barriers. SingleBarrier scans its
 * monitoring dates once per path, records the redemption time of the first breach, and answers
 * CashFlowIsIn from that cached result. DoubleBarrier and MultipleBarrier combine the answers of
 * several SingleBarrier objects and pass CalculateBarrier and Reset on to them. Reset has to be
 * called between paths, since the cached scan otherwise carries over to the next path.
 */
using System;
using System.Linq;
using System.Collections.Generic;

namespace TalriTia.Valuation
{
    public class SingleBarrier : MCBarrier
    {
        /// <summary>
        /// Parallel arrays with one entry per kept monitoring, in schedule order; they stay null
        /// when nothing is kept, a case IsEmpty reports through nMonitorings being zero.
        /// </summary>
        readonly ModelIndex[] indexes;
        readonly double[] monitorT;
        readonly double[] redeemT;
        readonly double[] level;
        readonly bool isUp;
        readonly bool isIn;
        readonly int nMonitorings;
        /// <summary>
        /// epsT lets a cash flow paid exactly at the trigger redemption time still count as before
        /// the trigger; epsX makes an index equal to the level within tolerance count as a breach.
        /// </summary>
        const double epsT = 1.0e-8;
        const double epsX = 1.0e-8;

        /// <summary>
        /// Per-path cache: once isScanned is set, isTriggered and tTriggered hold the result for
        /// the current path until Reset.
        /// </summary>
        bool isScanned;
        bool isTriggered;

        double tTriggered;
        /// <summary>
        /// Monitorings that are excluded or dated before valDate are dropped, so every kept year
        /// fraction is zero or more, and each kept monitoring registers its index with the model
        /// through SetIndex. Direction and knock type are matched case-insensitively against UP and
        /// IN, so any other text means down or out.
        /// </summary>
        public SingleBarrier(Trades.DiscreteBarrierClause clause, Model model, Date valDate)
        {
            Trades.DiscreteBarrierMonitoring[] barrierSchedule = clause.BarrierSchedule;
            int m = barrierSchedule.Length;

            var indexesList = new List<ModelIndex>();
            var monitorTlist = new List<double>();
            var redeemTlist = new List<double>();
            var levelList = new List<double>();
            var dayCounter = new ModelDayCounter();

            for (int i = 0; i < m; i++)
            {
                Trades.DiscreteBarrierMonitoring barrier = barrierSchedule[i];

                if (barrier.Include && barrier.Monitoring >= valDate) // if included and not seasoned
                {
                    indexesList.Add(model.SetIndex(clause.Index(), barrier.Monitoring, valDate, 0));
                    // The trigger time used later is the redemption time, so a redemption dated
                    // before its monitoring is rejected.
                    if (barrier.Monitoring > barrier.Redemption)
                    {
                        throw new Exception("Redemption cannot be before monitoring in barrier");
                    }
                    monitorTlist.Add(dayCounter.YearFraction(valDate, barrier.Monitoring));
                    redeemTlist.Add(dayCounter.YearFraction(valDate, barrier.Redemption));
                    levelList.Add(barrier.Level);
                }
            }

            if (indexesList.Count > 0)
            {
                indexes = indexesList.ToArray();
                monitorT = monitorTlist.ToArray();
                redeemT = redeemTlist.ToArray();
                level = levelList.ToArray();
                nMonitorings = monitorT.Length;
            }
            else
            {
                nMonitorings = 0;
            }

            isUp = clause.DirectionType.ToUpper() == "UP";
            isIn = clause.KnockType.ToUpper() == "IN";

            isScanned = false;
        }

        public bool IsEmpty()
        {
            return (nMonitorings == 0);
        }

        /// <summary>
        /// Scans monitorings in schedule order and stops at the first breach, taking that entry's
        /// redemption time, not its monitoring time, as the trigger time. With no breach tTriggered
        /// is double.MaxValue, so every time comparison treats the barrier as never hit. Later
        /// calls on the same path return at once.
        /// </summary>
        public void CalculateBarrier(Model model)
        {
            if (!isScanned)
            {
                isTriggered = false;
                double index, barrier;
                for (int i = 0; i < nMonitorings; i++)
                {
                    index = model.Index(indexes[i]);
                    barrier = level[i];
                    if (Triggers(index, barrier))
                    {
                        isTriggered = true;
                        tTriggered = redeemT[i];
                        break;
                    }
                } // i

                if (!isTriggered)
                {
                    tTriggered = double.MaxValue;
                }
                isScanned = true;
            }
        }

        /// <summary>
        /// Gives the untriggered state (true for knock-out, false for knock-in) when nothing was
        /// hit or t is at most the trigger time plus epsT, and the triggered state after that.
        /// Example, knock-out hit with redemption 1.0: t = 1.0 gives true, so the flow is still
        /// paid, while t = 1.5 gives false.
        /// </summary>
        public bool CashFlowIsIn(Model model, double t)
        {
            CalculateBarrier(model);
            if (!isTriggered || t < tTriggered + epsT)
            {
                return !isIn;
            }
            return isIn;
        }

        /// <summary>
        /// An up barrier is hit when the index is at or above the level, a down barrier when it is
        /// at or below, with equality tested within epsX.
        /// </summary>
        private bool Triggers(double I, double B)
        {
            bool triggers = false;
            if (isUp)
            {
                if (I > B || I.EqualTo(B, epsX))
                {
                    triggers = true;
                }
            }
            else
            {
                if (I < B || I.EqualTo(B, epsX))
                {
                    triggers = true;
                }
            }

            return triggers;
        }

        /// <summary>
        /// Without this call CalculateBarrier keeps returning the previous path's result.
        /// </summary>
        public void Reset()
        {
            isScanned = false;
        }

        public bool IsInBarrier()
        {
            return isIn;
        }

        public double TimeTriggered()
        {
            return tTriggered;
        }


    }



    public class DoubleBarrier : MCBarrier
    {
        readonly SingleBarrier upBarrier;
        readonly SingleBarrier dwBarrier;

        readonly bool upIsIn;
        readonly bool dwIsIn;

        readonly string type;
        public DoubleBarrier(SingleBarrier upBarrier_, SingleBarrier dwBarrier_, string type_)
        {
            upBarrier = upBarrier_;
            dwBarrier = dwBarrier_;
            type = type_;
            upIsIn = upBarrier.IsInBarrier();
            dwIsIn = dwBarrier.IsInBarrier();
        }

        public void CalculateBarrier(Model model)
        {
            upBarrier.CalculateBarrier(model);
            dwBarrier.CalculateBarrier(model);
        }

        /// <summary>
        /// With two knock-ins the flow is in once either has triggered, and with two knock-outs
        /// only while both survive. With one of each, type B needs the knock-in triggered and the
        /// knock-out not yet triggered at t. Type A needs the knock-in side triggered earlier than
        /// the other side, and an untriggered side counts as double.MaxValue: up-in at 1.0 and
        /// down-out at 2.0 gives in. Any other type throws, but only in the mixed case.
        /// </summary>
        public bool CashFlowIsIn(Model model, double t)
        {
            bool isIn = true;
            bool upBarrierIn = upBarrier.CashFlowIsIn(model, t);
            bool dwBarrierIn = dwBarrier.CashFlowIsIn(model, t);
            if (upIsIn && dwIsIn)
            {
                isIn = upBarrierIn || dwBarrierIn;
            }
            else if (!upIsIn && !dwIsIn)
            {
                isIn = upBarrierIn && dwBarrierIn;
            }
            else if (type == "B")
            {
                isIn = upBarrierIn && dwBarrierIn;
            }
            else if (type == "A")
            {
                double upExpirTime = upBarrier.TimeTriggered();
                double dwExpirTime = dwBarrier.TimeTriggered();
                if (upIsIn && upBarrierIn)
                {
                    isIn = upExpirTime < dwExpirTime;
                }
                else if (dwIsIn && dwBarrierIn)
                {
                    isIn = dwExpirTime < upExpirTime;
                }
                else
                {
                    isIn = false;
                }
            }
            else
            {
                throw new Exception("Unknown barrier type");
            }

            return isIn;
        }

        public void Reset()
        {
            upBarrier.Reset();
            dwBarrier.Reset();
        }

        /// <summary>
        /// A pair of barriers has no single trigger time, so this always throws.
        /// </summary>
        public double TimeTriggered()
        {
            throw new Exception("Trigger time not calculated");
        }


    }




    public class MultipleBarrier : MCBarrier
    {
        readonly SingleBarrier[] barriers;
        readonly int nBarriers;
        public MultipleBarrier(SingleBarrier[] barriers_)
        {
            barriers = barriers_;
            nBarriers = barriers.Length;
        }

        public void CalculateBarrier(Model model)
        {
            for (int i = 0; i < nBarriers; i++)
            {
                barriers[i].CalculateBarrier(model);
            }
        }

        /// <summary>
        /// A flow is in only if every barrier lets it in; the loop stops at the first barrier that
        /// does not, and an empty array gives true.
        /// </summary>
        public bool CashFlowIsIn(Model model, double t)
        {
            bool isIn = true;

            for (int i = 0; i < nBarriers; i++)
            {
                if (barriers[i].CashFlowIsIn(model, t))
                {
                    continue;
                }
                isIn = false;
                break;
            }

            return isIn;
        }

        public void Reset()
        {
            for (int i = 0; i < nBarriers; i++)
            {
                barriers[i].Reset();
            }
        }

        public double TimeTriggered()
        {
            throw new Exception("Trigger time not calculated");
        }
    }


}
