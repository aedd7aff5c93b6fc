/*
 * Total variance of one component: the volatility a e^(-ct) + d f(t, b), squared and multiplied by
 * t.
 */
using System;
using TalriTia.Maths.Functions;

namespace TalriTia.Market
{

		public class BlochVar : NormalMixtureParameter
		{

			
			private double a;
			private double b;
			private double c;
			private double d;
			
			public BlochVar(double a_, double b_, double c_, double d_)
			{
				a = a_;
				b = b_;
				c = c_;
				d = d_;
			}
			
			public override double Value(double t)
			{
				double num = a*Math.Exp(-c*t) + d*BlochFormula.f(t, b);
				return num*num*t;
				}

			public override double Diff(double t)
			{
				double num1 = a*Math.Exp(-c*t);
				double num2 = num1 + d*BlochFormula.f(t, b);
				double num3 = -c*num1 + d*BlochFormula.df(t, b);
				// With g the volatility and g' = num3, the product rule gives d(g^2 t)/dt = g(2 g'
				// t + g).
				return num2*(2.0*num3*t + num2);
				}
		
		}
}
