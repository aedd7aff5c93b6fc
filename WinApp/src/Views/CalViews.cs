using System.Windows.Controls;

namespace WinApp.Views
{
    /// <summary>
    /// Calibration setting of the DD/CEV hybrid models (DDHW, CEVHW): the Piterbarg correction.
    /// The DataContext is the model, inherited from FXModelView.
    /// </summary>
    public partial class DDHWCalView : UserControl
    {
        public DDHWCalView()
        {
            InitializeComponent();
        }
    }

    /// <summary>
    /// Calibration configuration of the Dupire models (DupireFX, HybridDupire).
    /// </summary>
    public partial class DupireCalView : UserControl
    {
        public DupireCalView()
        {
            InitializeComponent();
        }
    }

    /// <summary>
    /// Calibration configuration of GenericFX.
    /// </summary>
    public partial class GenericCalView : UserControl
    {
        public GenericCalView()
        {
            InitializeComponent();
        }
    }
}
