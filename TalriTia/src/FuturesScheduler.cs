using System;
using System.Linq;
using System.Xml.Serialization;

namespace TalriTia
{
    public class FuturesScheduler : Scheduler
    {
        Calendar calendar;
        /// <summary>
        /// Calendars must be populated before Set is called, because the calendar is built from it
        /// here.
        /// </summary>
        public override void Set(DataBase db, bool unique)
        {
            // base.Set runs before the calendar is built, matching FRAScheduler.
            base.Set(db, unique);
            calendar = new Calendar(this.Calendars.ToList());
        }

        /// <summary>
        /// Define tenor period
        /// </summary>
        public Period Tenor { get; set; }

        public Period EffShift { get; set; }

        /// <summary>
        /// Define day convention
        /// </summary>
        public DayCounter DayCount { get; set; }

        /// <summary>
        /// Define date rule
        /// </summary>
        public int WeekOfMonth { get; set; }

        public string DayOfWeek { get; set; }

        /// <summary>
        /// Define business day adjustment
        /// </summary>
        public BusinessDayConvention BSD { get; set; }

        public Calendars Calendars { get; set;}
    }
}
