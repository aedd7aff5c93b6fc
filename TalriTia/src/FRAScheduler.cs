using System.Linq;
using System.Xml.Serialization;

namespace TalriTia
{
    public class FRAScheduler : Scheduler
    {
        Calendar calendar;
        /// <summary>
        /// Calendars must be populated before Set is called, because the calendar is built from it
        /// here.
        /// </summary>
        public override void Set(DataBase db, bool unique)
        {
            // base.Set runs before the calendar is built, matching the order used by the other
            // schedulers.
            base.Set(db, unique);
            calendar = new Calendar(this.Calendars.ToList());
        }

        /// <summary>
        /// Define tenor period
        /// </summary>
        public Period Tenor { get; set; }

        /// <summary>
        /// Define effective shift
        /// </summary>
        public Period EffShift { get; set; }

        /// <summary>
        /// Define libor convention
        /// </summary>
        public DayCounter DayCount { get; set; }

        /// <summary>
        /// Define business day adjustment
        /// </summary>
        public BusinessDayConvention BSD { get; set; }

        /// <summary>
        /// Defines calendars to be used
        /// </summary>
        public Calendars Calendars { get; set;}
    }
}
