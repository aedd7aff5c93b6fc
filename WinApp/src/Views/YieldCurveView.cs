/*
 * Ties curve views to the Curves category and keeps zero-rate rows for editing.
 * ZeroRateCurveWrapper fills a bindable list from a report or from a single placeholder row, and
 * MarketRates turns that list back into rates keyed by the curve ID.
 */
using System.Collections.ObjectModel;

using TalriTia;
using TalriTia.Market;

namespace WinApp.Views
{
    public abstract class YieldCurveView : ObjectView
    {
        public YieldCurveView()
        {
            factory = new YieldCurveViewFactory();
            objectCategory = ObjectCategory.Curves;
        }

        protected override void RemoveObject(string id)
        {
            ObjectFactory<YieldCurve>.Remove(id);
        }

        protected override void SaveObject(string id)
        {
            // Runs before Create so a subclass can copy edited values into model; model must be a
            // YieldCurve or the cast throws.
            RefreshModel();

            YieldCurveFactory.Create((YieldCurve)model, WinDb.ConfigDb);
            ObjectFactory<YieldCurve>.Remove(id);
        }

        protected virtual void RefreshModel() { }
    }

    internal class ZeroRateCurveWrapper
    {
        ObservableCollection<ZeroRateCurveItem> items;

        public ZeroRateCurveWrapper(YieldCurve y)
        {
            Model = y;
        }

        public YieldCurve Model { get; set; }

        public void SetList(ZeroCurveReport[] report)
        {
            // A new collection replaces the old one, so anything bound to the previous RateList
            // keeps the old rows; an empty report gives an empty list.
            items = new ObservableCollection<ZeroRateCurveItem>();
            for (int i = 0; i < report.Length; i++)
            {
                items.Add(new ZeroRateCurveItem
                {
                    ID = report[i].ID,
                    Term = report[i].Term,
                    Value = report[i].QuoteValue,
                    Shift = report[i].Shift
                });
            }
        }

        public void SetDummy()
        {
            items = new ObservableCollection<ZeroRateCurveItem>();
            items.Add(new ZeroRateCurveItem
            {
                ID = "z",
                Term = App.SystemDate.ToString(),
                Value = 0.0,
                Shift = 0.0
            });
        }

        public MarketRate[] MarketRates()
        {
            // SetList, SetDummy or the RateList setter must have set items first, otherwise items
            // is null and this throws.
            int N = items.Count;
            MarketRate[] r = new MarketRate[N];

            string id = "z" + Model.ID;

            for (int i = 0; i < N; i++)
            {
                // Item IDs are overwritten, including those from the report: for curve ID "EUR"
                // the rows become "zEUR0", "zEUR1" and so on, and each MarketRate takes the same
                // ID. Only ID, Include and Shift are set, and Term and Value are not copied.
                items[i].ID = id + i.ToString();

                r[i] = new MarketRate
                {
                    ID = items[i].ID,
                    Include = true,
                    Shift = items[i].Shift
                };
            }

            return r;
        }

        public ObservableCollection<ZeroRateCurveItem> RateList
        {
            get { return items; }
            set { items = value; }
        }
    }

    internal class ZeroRateCurveItem
    {
        public string ID { get; set; }
        public string Term { get; set; }
        public object Value { get; set; }
        public double Shift { get; set; }
    }
}
