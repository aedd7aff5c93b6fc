/*
 * Shows a bond quote in the shared ObjectView frame. OpenObject loads the quote by ID through
 * QuoteFactory, binds the definition panel to it and puts a CouponBond editor inside the coupon
 * bond layout. SetDisplayType turns the stored Type into readable text just before the base class
 * writes the entry.
 */
using TalriTia;
using TalriTia.Market.Quotes;
using System;
using System.Windows;

namespace WinApp.Views
{

    /// <summary>
    /// Interaction logic for BondQuoteView.xaml
    /// </summary>
    public partial class BondQuoteView : QuoteView
    {
        private BondQuote thisModel;

        public BondQuoteView()
        {
            InitializeComponent();

            // The tag is what Open_Handler passes to the factory to pick an ID, modelType fills
            // the prompt and error texts, and title goes into the PART_Title text block when the
            // template is applied.
            tag = "Bond";
            modelType = "bond quote";
            title = "Bond Quote";
        }

        protected override void OpenObject(string id)
        {
            this.model = QuoteFactory.Get(id, WinDb.ConfigDb, true);
            thisModel = (BondQuote)model;
            definitionLayout.DataContext = model;

            // Collapsing every layout first means only the one made visible below shows after an
            // open.
            HideAll();

            Visibility show = Visibility.Visible;
            string type = model.Type;
            if (model is BondQuote)
            {
                couponBondLayout.Content = new CouponBond((BondQuote)model);
                couponBondLayout.Visibility = show;
            }
            else
            {
                throw new Exception("Invalid " + modelType + " type: " + type);
            }
        }

        private void HideAll()
        {
            Visibility hide = Visibility.Collapsed;
            couponBondLayout.Visibility = hide;
        }

        /// <summary>
        /// Maps the stored Type to display text. Any type other than the bond quote types throws, which
        /// aborts Save or Save As before anything is written.
        /// </summary>
        protected override void SetDisplayType() 
        {
            string type = model.Type;
            if (type == "CouponBondPrice")
            {
                model.DisplayType = "Coupon Bond Price";
            }
            else if (type == "ZeroCouponBondPrice")
            {
                model.DisplayType = "Zero Coupon Bond Price";
            }
            else if (type == "ZeroCouponBondYield")
            {
                model.DisplayType = "Zero Coupon Bond Yield";
            }
            else
            {
                throw new Exception("Invalid " + modelType + " type: " + type);
            }
        }
    }
}
