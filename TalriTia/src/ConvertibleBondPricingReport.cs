/*
 * Bond pricing report extended with convertible results: straight values, bond floor, implied
 * volatility and sensitivities. Each is typed object, so it can hold a number or any other value,
 * and it stays null until assigned.
 */
namespace TalriTia
{
   namespace Trades
   {
      public class ConvertibleBondPricingReport : BondPricingReport
      {
         public ConvertibleBondPricingReport(
            string legName,
            Date pricingDate,
            Date settlDate) : base(legName, pricingDate, settlDate) { }
         public object StraightDirty { get; set; }
         public object StraightClean { get; set; }
         public object BondFloor { get; set; }
         public object ImpliedVolatility { get; set; }
         public object Delta { get; set; }
         public object Gamma { get; set; }
         public object Theta { get; set; }
         public object Vega { get; set; }
         public object Rho { get; set; }
         public object CS01 { get; set; }
      }
   }
}
