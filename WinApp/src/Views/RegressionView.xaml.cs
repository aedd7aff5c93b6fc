/*
 * Runs regressions on click: clears the bound displayer, reads mode and id from the controls, then
 * runs all regressions or the one with that id on a background task that writes into the
 * displayer.
 */
using System;
using System.Windows;
using System.Windows.Controls;

using TalriTia;
using TalriTia.Regressions;

using static WinApp.WinDb;

namespace WinApp.Views
{
    public partial class RegressionView : UserControl
    {
        TextBoxDisplayer model = new TextBoxDisplayer();

        public RegressionView()
        {
            InitializeComponent();
            txtConsole.DataContext = model;
        }

        private void txtConsole_Click(object sender, EventArgs e)
        {
            try
            {
                model.Content = "";
                var config = ConfigDb;
                var market = MarketDb;
                // Controls are read before starting the task, which runs off the UI thread.
                bool isAll = radioModeAll.IsChecked.Value;
                string id = boxID.Text;
                if (!isAll)
                {
                    config.XmlFile(id, ObjectCategory.Regressions, true);
                }
                System.Threading.Tasks.Task.Factory.StartNew(() =>
                {
                    if (isAll)
                        ShowRegression.RunRegression(config, market, model);
                    else
                        ShowRegression.RunRegression(config, market, id, model);
                });
            }
            catch (Exception ex)
            {
                // Only errors thrown before the task starts reach here; exceptions inside the task
                // are not caught.
                Prompt.Error(ex.Message);
            }
        }
    }
}
