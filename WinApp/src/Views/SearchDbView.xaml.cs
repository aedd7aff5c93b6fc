using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace WinApp.Views
{
    /// <summary>
    /// Lists the objects of one category of the static database: ID, type, description and display
    /// type. A type in the box keeps only objects of that exact type.
    /// </summary>
    public partial class SearchDbView : UserControl
    {
        public SearchDbView()
        {
            InitializeComponent();
        }

        private void Search_Handler(object sender, RoutedEventArgs e)
        {
            Mouse.OverrideCursor = Cursors.Wait;
            try
            {
                string category = (string)categoryBox.SelectedValue;
                string[] types = typeBox.Text == "" ? null : new string[] { typeBox.Text };
                resultGrid.ItemsSource = WinDb.ConfigDb.ListObjects(category, types);
            }
            catch (Exception ex)
            {
                Prompt.Error(ex);
            }
            finally
            {
                Mouse.OverrideCursor = null;
            }
        }
    }
}
