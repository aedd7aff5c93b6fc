/*
 * Adds the condition 2·theta·x0 > c² to the box bounds on the CIR parameters and rejects any point
 * where it fails.
 */
using System;
using TalriTia.ClosedForms;
using TalriTia.Maths.Optimization;
using TalriTia.Market;

namespace TalriTia.Valuation
{
 class CIRConstraint:RangeConstraint
 {
  bool checkCurve;
  double[] tCurve;
  double[] fCurve;
  int nCurve;

  public CIRConstraint(double[] xMin,double[] xMax,bool checkCurve_):base(xMin,xMax,true)
  {
   checkCurve=checkCurve_;
   tCurve=fCurve=null;
   nCurve=0;

   if(checkCurve)
    throw new System.Exception("Enforcement of positivity of curve not supported");
  }

  public override bool Satisfied(double[] x)
  {
   bool satisfied=base.Satisfied(x);
   if(satisfied)
   {
    double theta=x[0];
    double x0=x[1];
    double c=x[2];
    double gamma=c*c;
    // With theta 0.1 and x0 0.05 the left side is 0.01, so c must stay below 0.1; the initial c of
    // 0.0005 passes.
    if(2.0*theta*x0<=gamma)
     satisfied=false;

    if(satisfied && checkCurve)
    {
     double freq0=x[3];
     double h=Math.Sqrt(theta*theta+2.0*gamma);
     for(int i=0;i<nCurve;++i)
     {
      double fModel=f(tCurve[i],theta,x0,h,freq0);
      if(fCurve[i]<fModel)
      {
       satisfied=false;
       break;
      }
     }
    }
   }
   return satisfied;
  }

  double f(double t,double a,double theta,double h,double x0)
  {
   double e2at=Math.Exp(h*t);
   double den=2.0*h+(a+h)*(e2at-1.0);
   double f=2.0*(a*theta*(e2at-1.0)+x0*2.0*h*h*e2at/den)/den;
   return f;
  }
 }
}
