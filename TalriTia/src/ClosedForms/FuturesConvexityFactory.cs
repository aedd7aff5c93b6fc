/*
 * Maps a model name to a FuturesConvexity. "None" gives the zero-adjustment model, "HullWhite"
 * gives the Hull-White model with a and sigma, and any other string throws.
 */
using System;

namespace TalriTia.ClosedForms
{
	public class FuturesConvexityFactory
	{
		public static FuturesConvexity Get(string type, double a, double sigma)
		{
			FuturesConvexity fc = null;
			if (type == "None")
			{
				fc = new FuturesConvexityNull();
			}
			else if (type == "HullWhite")
			{
				fc = new FuturesConvexityHullWhite(a, sigma);
			}
			else
			{
				throw new Exception("Undefined futures convexity model");
			}

			return fc;
		}
	}
}
