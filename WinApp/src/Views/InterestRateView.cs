/*
 * Edits interest-rate-style quotes. Opening a quote loads it from the configuration database,
 * collapses every type-specific panel, and shows only the panel that matches the quote's runtime
 * class; each matching branch also rebuilds the standard term list for loop generation. The loop
 * generator reuses the open quote object as a template: it renames and re-expires the quote once
 * per listed term, saves each variant, and then restores the original id and expiry.
 * SetDisplayType maps the quote's type string to a label and rejects unknown types.
 */
using TalriTia;
using TalriTia.Market.Quotes;
using System;
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Controls;

namespace WinApp.Views
{
    public partial class InterestRateView : QuoteView
    {
        /// <summary>
        /// Set in OpenObject to the same object as model, cast to InterestRateQuote. Generate_Click
        /// saves through this field, so it is the object that irQuote renames on each iteration.
        /// </summary>
        InterestRateQuote thisModel = null;
        /// <summary>
        /// Holds the terms shown in loopGrid. ResetLoopGeneration replaces this collection with a
        /// new one, so any earlier list is discarded each time a quote opens.
        /// </summary>
        ObservableCollection<LoopItem> loopList = new ObservableCollection<LoopItem>();

        public InterestRateView() : base()
        {
            InitializeComponent();
            tag = "IR";
            modelType = "interest rate quote";
            title = "Interest Rate Quote";
            loopGrid.ItemsSource = loopList;
        }

        /// <summary>
        /// Creates one quote per term in loopList. For example, with root "EUR" and term "3M", the
        /// quote's ID becomes "EUR3M" and its expiry is set from "3M" before saving. If the model
        /// is not an InterestRateQuote, only an error is shown.
        /// </summary>
        void Generate_Click(object sender, RoutedEventArgs e)
        {
            InterestRateQuote irQuote = null;
            bool ok = false;

            if (model is InterestRateQuote)
            {
                irQuote = (InterestRateQuote)model;
                ok = true;
            }
            else
            {
                ok = false;
                Prompt.Error("Quote type does not support loop generation: " + model.Type);
            }

            if (ok)
            {
                
                // The original id and expiry are captured so the finally block can restore them
                // whether every save succeeds or one throws part-way. Saves from earlier
                // iterations are not undone.
                string currentID = model.ID;
                string currentExpiry = irQuote.Expiry();

                try
                {
                    string root = this.rootBox.Text;

                    // An empty loopList saves nothing but still reports success.
                    for (int i = 0; i < loopList.Count; i++)
                    {
                        string contract = loopList[i].Term;

                        model.ID = root + contract;
                        irQuote.SetExpiry(contract);

                        QuoteFactory.Create(thisModel, WinDb.ConfigDb);

                    }
                    Prompt.Success("Quotes successfully created!");
                }
                catch (Exception err)
                {
                    Prompt.Error(err);
                }
                finally
                {
                    model.ID = currentID;
                    irQuote.SetExpiry(currentExpiry);
                }
            }
        }

        /// <summary>
        /// The cast throws if the stored quote is not an InterestRateQuote. Otherwise HideAll runs
        /// first, so only the matched panel ends up visible.
        /// </summary>
        protected override void OpenObject(string id)
        {
            model = QuoteFactory.Get(id, WinDb.ConfigDb, true);
            thisModel = (InterestRateQuote)model;

            definitionLayout.DataContext = model;
            HideAll();
            Visibility commonVisibility = Visibility.Visible;

            // qType is used only in the error message for an unmatched class.
            string qType = model.Type;
            
            // These branches test runtime classes rather than the Type string, and the first match
            // wins.
            if (model is CashRate)
            {
                cashRateLayout.DataContext = model;
                cashRateLayout.Visibility = commonVisibility;
                this.ResetLoopGeneration();
                
            }
            else if (model is TalriTia.Market.Quotes.FRA)
            {
                fraLayout.DataContext = model;
                fraLayout.Visibility = commonVisibility;
                this.ResetLoopGeneration();
            }
            else if (model is TalriTia.Market.Quotes.Futures)
            {
                futuresLayout.DataContext = model;
                futuresLayout.Visibility = commonVisibility;
                this.ResetLoopGeneration();
            }
            else if (model is TalriTia.Market.Quotes.SwapRate)
            {
                swapRateLayout.DataContext = model;
                swapRateLayout.Visibility = commonVisibility;
                this.ResetLoopGeneration();
            }
            else if (model is TalriTia.Market.Quotes.CrossCurrencySwapRate)
            {
                xCcySwapRateLayout.DataContext = model;
                xCcySwapRateLayout.Visibility = commonVisibility;
                this.ResetLoopGeneration();
            }
            else if (model is TalriTia.Market.Quotes.TenorBasis)
            {
                tenorBasisLayout.DataContext = model;
                tenorBasisLayout.Visibility = commonVisibility;
                this.ResetLoopGeneration();
            }
            else if (model is TalriTia.Market.Quotes.CrossCurrencyBasis)
            {
                xCcyBasisLayout.DataContext = model;
                xCcyBasisLayout.Visibility = commonVisibility;
                this.ResetLoopGeneration();
            }
            else if (model is TalriTia.Market.Quotes.ForwardFX)
            {
                fwdFXLayout.DataContext = model;
                fwdFXLayout.Visibility = commonVisibility;
                this.ResetLoopGeneration();
            }
            else if (model is CreditQuote)
            {
                // Credit quotes get a newly built CreditView as the panel's content instead of a
                // DataContext binding.
                cdsLayout.Content = new CreditView((CreditQuote)model);
                cdsLayout.Visibility = commonVisibility;
                this.ResetLoopGeneration();
            }
            else if (model is TalriTia.Market.Quotes.SwapRateSpread)
            {
                swapRateSpreadLayout.DataContext = model;
                swapRateSpreadLayout.Visibility = commonVisibility;
                this.ResetLoopGeneration();
            }
            else
            {
                throw new Exception("Invalid " + modelType + " type: " + qType);
            }
        }

        /// <summary>
        /// Also collapses the loop generator; only ResetLoopGeneration makes it visible again.
        /// </summary>
        void HideAll()
        {
            Visibility commonVisibility = Visibility.Collapsed;

            loopGenerationLayout.Visibility = commonVisibility;

            cashRateLayout.Visibility = commonVisibility;
            fraLayout.Visibility = commonVisibility;
            futuresLayout.Visibility = commonVisibility;
            swapRateLayout.Visibility = commonVisibility;
            xCcySwapRateLayout.Visibility = commonVisibility;

            tenorBasisLayout.Visibility = commonVisibility;
            xCcyBasisLayout.Visibility = commonVisibility;
            fwdFXLayout.Visibility = commonVisibility;
            cdsLayout.Visibility = commonVisibility;

            swapRateSpreadLayout.Visibility = commonVisibility;
        }

        /// <summary>
        /// Builds 33 terms in this order: 1D, 1W, 2W, 3W, then 1M to 11M, then 1Y to 12Y, then 15Y,
        /// 20Y, 25Y, 30Y, 40Y and 50Y.
        /// </summary>
        void ResetLoopGeneration()
        {
            loopList = new ObservableCollection<LoopItem>();

            loopList.Add(new LoopItem("1D"));
            loopList.Add(new LoopItem("1W"));
            loopList.Add(new LoopItem("2W"));
            loopList.Add(new LoopItem("3W"));

            for (int t = 1; t <= 11; t++)
            {
                loopList.Add(new LoopItem(t + "M"));
            }

            for (int t = 1; t <= 12; t++)
            {
                loopList.Add(new LoopItem(t + "Y"));
            }

            loopList.Add(new LoopItem("15Y"));
            loopList.Add(new LoopItem("20Y"));
            loopList.Add(new LoopItem("25Y"));
            loopList.Add(new LoopItem("30Y"));
            loopList.Add(new LoopItem("40Y"));
            loopList.Add(new LoopItem("50Y"));

            // Rebinding is needed because loopList now refers to a new collection. Without it, the
            // grid would keep showing the collection bound in the constructor.
            this.loopGrid.ItemsSource = loopList;
            loopGenerationLayout.Visibility = Visibility.Visible;
        }

        /// <summary>
        /// Each type listed for the "IR" tag in QuoteViewFactory.AcceptableTypes has a case here;
        /// any other string throws.
        /// </summary>
        protected override void SetDisplayType()
        {
            string type = model.Type;
            switch (type)
            {
            case "CashRate":
                model.DisplayType = "Cash";
                break;
            case "FRA":
                model.DisplayType = "FRA";
                break;
            case "Futures":
                model.DisplayType = "Futures";
                break;
            case "SwapRate":
                model.DisplayType = "SwapRate";
                break;
            case "SwapRateSpread":
                model.DisplayType = "SwapRate Spread";
                break;
            case "CrossCurrencySwapRate":
                model.DisplayType = "XCcy Swap Rate";
                break;
            case "TenorBasis":
                model.DisplayType = "Basis";
                break;
            case "CrossCurrencyBasis":
                model.DisplayType = "XCcy Basis";
                break;
            case "ForwardFX":
                model.DisplayType = "Forward FX";
                break;
            case "Upfront":
                model.DisplayType = "CDS Upfront";
                break;
            case "CreditSpread":
                model.DisplayType = "CDS Spread";
                break;
            default:
                throw new Exception("Invalid " + modelType + " type: " + type);
            }
        }
    }

    /// <summary>
    /// Row object for loopGrid. Term is the value Generate_Click reads, and the parameterless
    /// constructor leaves it null.
    /// </summary>
    class LoopItem
    {
        public LoopItem()
        {
        }

        public LoopItem(String t)
        {
            this.Term = t;
        }

        public string Term
        { get; set; }
    }
}
