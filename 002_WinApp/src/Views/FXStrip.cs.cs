using System;
using TalriTia;

namespace WinApp.Views
{
	internal class FXStrip
	{
		public FXStrip()
		{ }

		#region Public
		#region Interface

		/// <summary>
		/// Sets the quote: Put5D, Put10D, Put25D, ATM, Call25D, Call10D, Call5D in order;
		/// the 5D quotes are optional.
		/// </summary>
		public void SetStrip(double[] values, bool areVols)
		{
			// Five values omit the 5-delta wings; in that case Put5D and Call5D keep whatever they
			// held before.
			bool has5D;
			if (values.Length == 5)
				has5D = false;
			else if (values.Length == 7)
				has5D = true;
			else
				throw new Exception("Invalid quote sizes");

			// Vols are scaled to percent, e.g. 0.105 becomes 10.5; other values pass through
			// unchanged.
			double VolScaler = areVols ? 100.0 : 1.0;

			if (has5D)
			{
				this.Put5D = values[0] * VolScaler;
				this.Call5D = values[6] * VolScaler;
			}

			// Skips the Put5D slot so Put10D reads values[1] when seven values are given.
			int i = (has5D ? 1 : 0);
			this.Put10D = values[i + 0] * VolScaler;
			this.Put25D = values[i + 1] * VolScaler;
			this.ATM = values[i + 2] * VolScaler;
			this.Call25D = values[i + 3] * VolScaler;
			this.Call10D = values[i + 4] * VolScaler;
		}

		#endregion // Interface

		#region Properties

		public string Term { get; set; }
		public Date Expiry { get; set; }
		public double Forward { get; set; }
		public double Put5D { get; set; }
		public double Put10D { get; set; }
		public double Put25D { get; set; }
		public double ATM { get; set; }
		public double Call25D { get; set; }
		public double Call10D { get; set; }
		public double Call5D { get; set; }

		#endregion // Properties
		#endregion // Public
	}
}
