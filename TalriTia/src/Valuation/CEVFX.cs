/*
 * Reuses DDFX's setup and calibration but wraps the same three grids in a CEV volatility built
 * with Threshold.
 */
namespace TalriTia.Valuation
{
    public class CEVFX : DDFX
    {
        protected override void SetModelVolatility()
        {
            CEV lv = new CEV(Threshold);
            lv.SetParameters(tGrid, sGrid, bGrid);
            modelVol = lv;
        }
    }
}
