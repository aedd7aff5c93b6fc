/*
 * Keeps named stopwatches in one static dictionary. A timer is created on the first Start or Stop
 * for its name and adds up time over repeated Start/Stop pairs. Reports list names in dictionary
 * enumeration order with totals in seconds; GetTimes(object[,]) also puts a grand total in row 0.
 */
using System;
using System.Collections.Generic;

namespace TalriTia
{
    public class Timer
    {
        private static Dictionary<String, SingleTimer> dic = new Dictionary<string, SingleTimer>();

        public static object[,] GetTimes()
        {
            List<String> ids; List<double> times;
            GetTimes(out ids, out times);
            var n = ids.Count;
            // One extra row holds the total. For example, timers at 1.5 s and 0.5 s give rows
            // Total 2.0, then each name.
            var res = new Object[n + 1, 2];
            // other than returning times (what we wanted to do
            //  we also return total elapsed time
            double totalElapsed = 0;
            for (int i = 0; i < n; i++)
            {
                res[i + 1, 0] = ids[i];
                res[i + 1, 1] = times[i];
                totalElapsed += times[i];
            }
            res[0, 0] = "Total";
            res[0, 1] = totalElapsed;
            return res;
        }

        public static void GetTimes(out List<String> ids, out List<double> times)
        {
            ids = new List<string>();
            times = new List<double>();
            foreach (var item in dic)
            {
                ids.Add(item.Key);
                times.Add(item.Value.TimeSeconds());
            }
        }

        public static TimerRecord[] Records()
        {
            List<String> ids; List<double> times;
            GetTimes(out ids, out times);
            var n = ids.Count;
            var res = new TimerRecord[n];
            for (int i = 0; i < n; i++) res[i] = new TimerRecord { ID = ids[i], Time = times[i] };

            return res;
        }

        public static void Start(String id)
        {
            var t = Get(id);
            t.Start();
        }

        public static void Stop(String id)
        {
            var t = Get(id);
            t.Stop();
        }

        /// <summary>
        /// Unknown names get a new timer, so calling Stop for a name never started records a timer
        /// with zero time.
        /// </summary>
        static SingleTimer Get(String id)
        {
            SingleTimer t;
            if (!dic.TryGetValue(id, out t))
            {
                t = new SingleTimer();
                dic.Add(id, t);
            }
            return t;
        }

        public static void Remove(String id)
        {
            dic.Remove(id);
        }

        public static void Clear()
        {
            dic.Clear();
        }
    }

    class SingleTimer
    {
        private System.Diagnostics.Stopwatch stopWatch;
        private Int64 elapsedMilliseconds;

        public SingleTimer()
        {
            this.elapsedMilliseconds = 0;
            this.stopWatch = new System.Diagnostics.Stopwatch();
        }

        public void Start()
        {
            this.stopWatch.Start();
        }

        /// <summary>
        /// Adds this run's whole milliseconds to the total and resets the stopwatch. For example,
        /// runs of 1200 ms and 800 ms give TimeSeconds 2.0.
        /// </summary>
        public void Stop()
        {
            this.stopWatch.Stop();
            this.elapsedMilliseconds += stopWatch.ElapsedMilliseconds;
            this.stopWatch.Reset();
        }

        public double TimeSeconds()
        {
            return this.elapsedMilliseconds / 1000.0;
        }
    }

    public class TimerRecord
    {
        public string ID { get; set; }
        public double Time { get; set; }
    }
}
