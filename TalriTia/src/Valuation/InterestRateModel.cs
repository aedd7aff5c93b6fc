using TalriTia.Market;

namespace TalriTia.Valuation
{
 /// <summary>
 /// Abstract model class for interest rate models
 /// </summary>
 public abstract class InterestRateModel:Model
 {
  /// <summary>
  /// Name of the volatility structure implied by swaptions
  /// </summary>
  public string SwaptionCubeID { get; set; }

  /// <summary>
  /// Cube from database
  /// </summary>
  protected VolatilityCube swaptionCube;

  /// <summary>
  /// Sets parameters from the database
  /// </summary>
  /// <param name="db">Database</param>
  /// <param name="unique">Whether to use a deep copy of the database</param>
  public override void Set(DataBase db,bool unique)
  {
   base.Set(db,unique);
   // The cube is loaded only when calibrating. NeedsCalibration has no such guard, so it requires
   // the cube to be present.
   if(CalibrateModel)
   {
    swaptionCube=(VolatilityCube)ImpliedVolatilityFactory.Get(SwaptionCubeID,db,unique);
   }
  }

  /// <summary>
  /// Sets market date in the parameters
  /// </summary>
  /// <param name="date"></param>
  /// <param name="db"></param>
  public override void SetMarketData(Date date,DataBase db)
  {
   if(CalibrateModel)
    swaptionCube.SetMarketData(date,db);
  }

  /// <summary>
  /// Calibration index of the swaption cube last seen
  /// </summary>
  protected int swaptionCubeIdx=-1;

  /// <summary>
  /// Indicator if recalibration is necessary
  /// </summary>
  /// <param name="date">Calibration date</param>
  /// <returns></returns>
  protected override bool NeedsCalibration(Date date)
  {
   // The cube is calibrated, its index compared with the last one seen, and the current index
   // stored. The stored index starts at -1.
   swaptionCube.Calibrate(date);
   bool swaption=swaptionCube.IsRecalibrated(swaptionCubeIdx);
   swaptionCubeIdx=swaptionCube.CalibrationIdx();
   return swaption;
  }
 }
}
