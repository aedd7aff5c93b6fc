/*
 * Shared base for quote views. It wires in the quote view factory and the quotes category, and
 * saves by writing the model to the configuration database before calling
 * ObjectFactory<Quote>.Remove with the same id.
 */
using TalriTia;
using TalriTia.Market.Quotes;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;


namespace WinApp.Views
{
    public abstract class QuoteView : ObjectView
    {
        public QuoteView() : base()
        {
            factory = new QuoteViewFactory();
            objectCategory = ObjectCategory.Quotes;
        }

        protected override void RemoveObject(string id)
        {
            ObjectFactory<Quote>.Remove(id);
        }

        protected override void SaveObject(string id)
        {
            QuoteFactory.Create((Quote)model, WinDb.ConfigDb);
            ObjectFactory<Quote>.Remove(id);
        }
    }
}
