using System.Runtime.Serialization;

namespace TalriTia.Valuation
{
 /// <summary>
 /// List of parameters for the HestonIR class
 /// </summary>
 [DataContract(IsReference =true)]
 public class HestonIRParameters
 {
  /// <summary>
  /// Constructor with default (zero) parameters
  /// </summary>
  public HestonIRParameters()
  {
   // All six parameters start at zero and must be set before use. Keep the entry order unchanged.
   double v=0.0;
   Parameters=new ModelParameter[6]
   {
    new ModelParameter(){ID="A",Description="Rate mean reversion",Value=v},
    new ModelParameter(){ID="Eta",Description="Rate vol coefficient",Value=v},
    new ModelParameter(){ID="Theta",Description="Vol shift",Value=v},
    new ModelParameter(){ID="Kappa",Description="Vol mean reversion",Value=v},
    new ModelParameter(){ID="Gamma",Description="Volvol",Value=v},
    new ModelParameter(){ID="Rho",Description="Correlation",Value=v},
   };
  }

  /// <summary>
  /// Parameters of this volatility. Their order is in strict conformance
  /// with the documentation
  /// </summary>
  [DataMember]
  public ModelParameter[] Parameters{get;set;}
 }
}
