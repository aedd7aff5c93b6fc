/*
 * Swaption quote with expiry, swap tenor and strike; Set resolves its swap scheduler from
 * GeneratorID, and the cast throws for other scheduler types.
 */
namespace TalriTia.Market.Quotes {
    public class Swaption : Quote {
        public Swaption() { }
        public Period OptionExpiry { get; set; }
        public Period SwapTenor { get; set; }
        public string GeneratorID { get; set; }
        public string StrikeType { get; set; }
        public double StrikeValue { get; set; }
        SwapScheduler swapGenerator;
        public override void Set(DataBase db, bool unique) {
            base.Set(db, unique);
            swapGenerator = (SwapScheduler)SchedulerFactory.Get(GeneratorID, db, unique);
        }
    }
}
