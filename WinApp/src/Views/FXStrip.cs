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
		/// Sets the quote: Put5, Put10, Put25, ATM, Call25, Call10, Call5 in order;
		/// the 5D quotes are optional.
		/// </summary>
		public void SetStrip(double[] values, bool areVols)
		{
			// Five values omit the 5-delta wings; in that case Put5 and Call5 keep whatever they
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
				this.Put5 = values[0] * VolScaler;
				this.Call5 = values[6] * VolScaler;
			}

			// Skips the Put5 slot so Put10 reads values[1] when seven values are given.
			int i = (has5D ? 1 : 0);
			this.Put10 = values[i + 0] * VolScaler;
			this.Put25 = values[i + 1] * VolScaler;
			this.ATM = values[i + 2] * VolScaler;
			this.Call25 = values[i + 3] * VolScaler;
			this.Call10 = values[i + 4] * VolScaler;
		}

		#endregion // Interface

		#region Properties

		public string Term { get; set; }
		public Date Expiry { get; set; }
		public double Forward { get; set; }
		public double Put5 { get; set; }
		public double Put10 { get; set; }
		public double Put25 { get; set; }
		public double ATM { get; set; }
		public double Call25 { get; set; }
		public double Call10 { get; set; }
		public double Call5 { get; set; }

		#endregion // Properties
		#endregion // Public
	}
}
