/*
 * Appearance settings view that creates its own AppearanceViewModel and binds to it. It exposes
 * the chosen accent name, theme display name and font size as strings for the caller to read.
 */
using System.Windows.Controls;

namespace WinApp.Views
{
    /// <summary>
    /// Interaction logic for AppearanceView.xaml
    /// </summary>
    public partial class AppearanceView : UserControl
    {
        public AppearanceView()
        {
            InitializeComponent();
            model = new AppearanceViewModel();
            DataContext = model;
        }


        /// <summary>
        /// The accent and theme getters dereference the model's current selection, so a selected
        /// item must exist when they are read.
        /// </summary>
        public string SelectedAccent
        {
            get
            {
                return model.SelectedAccentColor.Name;
            }
        }

        public string SelectedTheme
        {
            get
            {
                return model.SelectedTheme.DisplayName;
            }
        }

        public string SelectedFontSize
        {
            get
            {
                return model.SelectedFontSize;
            }
        }

        private AppearanceViewModel model;
    }
}
