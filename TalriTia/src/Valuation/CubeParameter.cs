using System.Runtime.Serialization;

namespace TalriTia.Valuation
{
 /// <summary>
 /// Input parameters of a model across the swaption cube
 /// </summary>
 [DataContract(IsReference =true)]
 public class CubeParameter
 {
  /// <summary>
  /// Swaption maturity
  /// </summary>
  [DataMember]
  public Period Expiry{get;set;}

  /// <summary>
  /// Swap term
  /// </summary>
  [DataMember]
  public Period Tenor{get;set;}

  /// <summary>
  /// The first value of the parameter
  /// </summary>
  [DataMember]
  public double P1{get;set;}

  /// <summary>
  /// The second value of the parameter
  /// </summary>
  [DataMember]
  public double P2{get;set;}

  /// <summary>
  /// The third value of the parameter
  /// </summary>
  [DataMember]
  public double P3{get;set;}

  /// <summary>
  /// The fourth value of the parameter
  /// </summary>
  [DataMember]
  public double P4{get;set;}
 }
}
