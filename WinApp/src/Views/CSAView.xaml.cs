/*
 * Single-CSA editor built on ObjectView. The constructor gives the base class its factory, the
 * "Standard" tag and its category labels. The overrides supply CSA-specific loading, saving and
 * removal through CSAFactory and the config database.
 */
using TalriTia.Market;
using TalriTia;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;

namespace WinApp.Views
{
    /// <summary>
    /// Interaction logic for CSAView.xaml
    /// </summary>
    public partial class CSAView : ObjectView
    {
        /// <summary>
        /// Typed copy of the base model, set in OpenObject. SaveObject reads it, so an object must
        /// be opened before it can be saved.
        /// </summary>
        CSA thisModel;

        public CSAView()
        {
            InitializeComponent();

            this.factory = new CSAViewFactory();
            this.tag = "Standard";
            this.modelType = "CSA";
            this.objectCategory = ObjectCategory.CSAs;
            this.title = "CSA";
            this.displayType = "CSA";
        }

        protected override void SaveObject(string id)
        {
            // Writes the CSA to the config database before the id is removed from
            // ObjectFactory<CSA>.
            CSAFactory.Create(this.thisModel, WinDb.ConfigDb);
            ObjectFactory<CSA>.Remove(id);
        }

        protected override void OpenObject(string id)
        {
            model = CSAFactory.Get(id, WinDb.ConfigDb, true);
            // The cast succeeds only if CSAFactory.Get returns a CSA. An invalid cast exception
            // would leave thisModel unchanged.
            thisModel = (CSA)model;
            this.definitionLayout.DataContext = this.model;
        }

        protected override void RemoveObject(string id)
        {
            ObjectFactory<CSA>.Remove(id);
        }
    }
}
