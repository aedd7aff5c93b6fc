using TalriTia.Maths.BrownianPaths;
using TalriTia.Processes;
using TalriTia.ClosedForms;
using TalriTia.Market;
using TalriTia.Trades;

namespace TalriTia.Valuation
{
 /// <summary>
 /// A stochastic volatility model
 /// </summary>
 [System.Runtime.Serialization.DataContract(IsReference =true)]
 public class HestonIR:ShortRateModel
 {
  /// <summary>
  /// Discretization method type
  /// </summary>
  public string DiscretizationMethod { get; set; }

  /// <summary>
  /// List of user parameters
  /// </summary>
  public HestonIRParameters UserParameters { get; set; }

  /// <summary>
  /// Sets parameters in the model
  /// </summary>
  /// <param name="db">Database</param>
  /// <param name="unique">Whether to use a deep copy of the database</param>
  public override void Set(DataBase db,bool unique)
  {
   base.Set(db,unique);
   // When calibrating, no process is built here and Calibrate throws, so only user parameters
   // work.
   if(!CalibrateModel)
    SetDiscretizer(this.UserParameters);
  }
  void SetDiscretizer(HestonIRParameters parameters)
  {
   // thisProcess and the base process field hold the same instance. The typed field gives access
   // to BuildMonteCarloPath and Increment.
   HestonSRProcess hProcess=new HestonSRProcess(this.DiscretizationMethod,parameters);
   thisProcess=hProcess;
   this.process=hProcess;
  }

  MultipleBrownianPath bm;
  HestonSRProcess thisProcess;

  /// <summary>
  /// Sets the time grid
  /// </summary>
  /// <param name="tGrid">Grid</param>
  /// <param name="isSubModel">True if this model is being used as a submodel of another larger model</param>
  public override void SetTimeGrid(double[] tGrid,bool isSubModel=false)
  {
   process.SetDiscretizationGrid(tGrid);
   // When not a submodel, SetMonteCarloSimulation must have run first so that bm exists. As a
   // submodel, the parent owns the driver's grid.
   if(!isSubModel)
    bm.SetTimeGrid(tGrid);
  }

  /// <summary>
  /// Calibration of the model
  /// </summary>
  /// <param name="mktDate">Calibration date</param>
  public override void Calibrate(Date mktDate)
  {
   if(CalibrateModel)
   {
    throw new System.Exception("Calibration not implemented for Heston IR");
   }
  }

  /// <summary>
  /// Number of independent random factors in the model
  /// </summary>
  /// <returns></returns>
  public override int NumberFactors()
  {
   // This must match the two factors given to the Brownian driver in SetMonteCarloSimulation.
   return 2;
  }

  /// <summary>
  /// Sets parameters in an index
  /// </summary>
  /// <param name="index">Index</param>
  /// <param name="fixing">Fixing date</param>
  /// <param name="valDate">Today date</param>
  /// <param name="stateRank">Number of (deterministic) state variables in the model</param>
  /// <returns></returns>
  public override ModelIndex SetIndex(Index index,Date fixing,Date valDate,int stateRank=0)
  {
   string type=index.Type;
   ModelIndex payer=null;
   if(type=="Libor")
   {
    payer=new ForwardLibor(index,fixing,valDate);
   }
   else
   {
    throw new System.Exception(type+" index not supported in chosen model: "+Type);
   }

   return payer;
  }

  /// <summary>
  /// Sets explanatory (state) variables that this model needs to tell the MCEngine
  /// to be used as control variables
  /// </summary>
  /// <param name="nCalls">Number of calls to the generator method</param>
  /// <param name="nLSMC">Number of explanatory variables</param>
  /// <returns></returns>
  public override double[][][] SetExplanatoryVariables(int nCalls,int nLSMC)
  {
   // Each call gets nLSMC rows of two entries.
   return new double[nCalls][][].SetSize(nLSMC,2);
  }

  /// <summary>
  /// Initializes the brownian driver
  /// </summary>
  /// <param name="simulation">Monte Carlo engine</param>
  public override void SetMonteCarloSimulation(MCEngine simulation)
  {
   bm=new MultipleBrownianPath(simulation.BrownianPathType,2);
  }

  /// <summary>
  /// Used by the Monte Carlo engine to build each single simulation
  /// </summary>
  /// <param name="uniforms">Random sample</param>
  public override void BuildMonteCarloPath(double[] uniforms)
  {
   thisProcess.BuildMonteCarloPath(uniforms,bm);
  }

  /// <summary>
  /// Increment of the model (xs in (tGrid[timeStep],tGrid[timeStep+1])) given driving brownian (dt,dW)
  /// </summary>
  /// <param name="dt">Elapsed time between grids</param>
  /// <param name="dW">Vector of brownian increments</param>
  /// <param name="xs">Starting variable</param>
  /// <param name="isQuanto">True if using a forward measure</param>
  /// <param name="volFX">Volatility of FX rate (Gaussian vol)</param>
  /// <param name="corr">Dot product between rate and fx driving browninas</param>
  /// <param name="timeStep">Index in the grid</param>
  /// <param name="xe">Next value xs+dx</param>
  /// <param name="incDrift">Drift incremement in the equation of x</param>
  public void Increment(double dt,double dW,
   double xs,bool isQuanto,
   double volFX,double corr,
   int timeStep,ref double xe,ref double incDrift)
  {
   // xe and incDrift are written by the process.
   thisProcess.Increment(dt,dW,xs,isQuanto,volFX,corr,timeStep,ref xe,ref incDrift);
  }
 }
}
