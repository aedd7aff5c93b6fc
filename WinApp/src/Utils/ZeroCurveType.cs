/*
 * Drop-down whose constructor adds six fixed text entries in order, from LinearZeroRate to
 * PiecewiseConstantForward. A selection is one of these exact strings.
 */
using CustomUI;
using System.Runtime.CompilerServices;

namespace WinApp.Utils
{
    public class ZeroCurveType : StyledComboBox
    {
        public ZeroCurveType() : base()
        {
            this.AddChild("LinearZeroRate");
            this.AddChild("SplineZeroRate");
            this.AddChild("LinearBond");
            this.AddChild("SplineLogBond");
            this.AddChild("HermiteLogBond");
            this.AddChild("PiecewiseConstantForward");
        }
    }

}
