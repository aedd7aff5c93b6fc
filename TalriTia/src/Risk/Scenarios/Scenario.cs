/*
 * Base for scenarios whose Generate applies Shift and whose Reset undoes it.
 */
using System;

namespace TalriTia.Risk.Scenarios {
	public abstract class Scenario : ObjectType {
		public abstract void Generate();
		public abstract void Reset();
		public Double Shift { get; set; }
	}
}
