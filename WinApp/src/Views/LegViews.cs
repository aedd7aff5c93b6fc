using System.Windows.Controls;
using TalriTia.Trades;

namespace WinApp.Views
{
    /// <summary>
    /// Fields of a FixLeg; the DataContext is the LegView's LegWrapper.
    /// </summary>
    public partial class FixedLegView : UserControl
    {
        public FixedLegView()
        {
            InitializeComponent();
        }
    }

    /// <summary>
    /// Cash flow grid view for FixLeg
    /// </summary>
    public partial class FixedLegGridView : UserControl, ISpecificLegView
    {
        public FixedLegGridView()
        {
            InitializeComponent();
        }

        public void RefreshSchedule(CashFlow[] cfs)
        {
            cfGrid.ItemsSource = cfs;
        }
    }

    /// <summary>
    /// Fields of a FundingLeg or an OILeg; the DataContext is the LegView's LegWrapper.
    /// </summary>
    public partial class FloatLegView : UserControl
    {
        public FloatLegView()
        {
            InitializeComponent();
        }
    }

    /// <summary>
    /// Cash flow grid view for FundingLeg and OILeg
    /// </summary>
    public partial class FloatLegGridView : UserControl, ISpecificLegView
    {
        public FloatLegGridView()
        {
            InitializeComponent();
        }

        public void RefreshSchedule(CashFlow[] cfs)
        {
            cfGrid.ItemsSource = cfs;
        }
    }

    /// <summary>
    /// Fields of a DigitalLeg; the DataContext is the LegView's LegWrapper.
    /// </summary>
    public partial class DigitalLegView : UserControl
    {
        public DigitalLegView()
        {
            InitializeComponent();
        }
    }

    /// <summary>
    /// Cash flow grid view for DigitalLeg
    /// </summary>
    public partial class DigitalLegGridView : UserControl, ISpecificLegView
    {
        public DigitalLegGridView()
        {
            InitializeComponent();
        }

        public void RefreshSchedule(CashFlow[] cfs)
        {
            cfGrid.ItemsSource = cfs;
        }
    }

    /// <summary>
    /// Fields of a CapFloorLeg; the DataContext is the LegView's LegWrapper.
    /// </summary>
    public partial class CapFloorLegView : UserControl
    {
        public CapFloorLegView()
        {
            InitializeComponent();
        }
    }

    /// <summary>
    /// Cash flow grid view for CapFloorLeg
    /// </summary>
    public partial class CapFloorLegGridView : UserControl, ISpecificLegView
    {
        public CapFloorLegGridView()
        {
            InitializeComponent();
        }

        public void RefreshSchedule(CashFlow[] cfs)
        {
            cfGrid.ItemsSource = cfs;
        }
    }

    /// <summary>
    /// Fields of a ChooserLeg; the DataContext is the LegView's LegWrapper.
    /// </summary>
    public partial class ChooserLegView : UserControl
    {
        public ChooserLegView()
        {
            InitializeComponent();
        }
    }

    /// <summary>
    /// Cash flow grid view for ChooserLeg
    /// </summary>
    public partial class ChooserLegGridView : UserControl, ISpecificLegView
    {
        public ChooserLegGridView()
        {
            InitializeComponent();
        }

        public void RefreshSchedule(CashFlow[] cfs)
        {
            cfGrid.ItemsSource = cfs;
        }
    }
}
