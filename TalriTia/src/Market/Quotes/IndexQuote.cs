
/*
 * Builds a quote value from other quotes: subclasses fill the sub-quote arrays in SetSubQuotes and
 * combine the sub-quotes' database values in Structure.
 */
namespace TalriTia.Market.Quotes
{
    public abstract class IndexQuote : Quote
    {
        protected Quote[] subQuotes;
        protected string[] subQuoteIDs;
        private int nSubQuotes;

        /// <summary>
        /// subQuoteIDs must hold at least as many entries as subQuotes, since both market methods
        /// index it up to nSubQuotes.
        /// </summary>
        public override void Set(DataBase db, bool unique)
        {
            SetSubQuotes(db, unique);
            nSubQuotes = subQuotes.Length;
        }
        
        public override void SetMarketData(Date d, DataBase db)
        {
            // Reloads only when d differs from the date last set, so repeated calls for one date
            // reuse the stored value.
            if (d != dateSet)
            {
                double[] subValues = new double[nSubQuotes];
                for(int i = 0; i < nSubQuotes; i++)
                {
                    subValues[i] = db.GetQuote(subQuoteIDs[i], d);
                }
                InitializeFromDbValue(Structure(subValues));
                dateSet = d.Clone(); //date-to-date
            }
        }

        /// <summary>
        /// Computes the same combined value without storing it or touching dateSet.
        /// </summary>
        public override double GetMarketValue(Date d, DataBase db)
        {
            double[] subValues = new double[nSubQuotes];
            for (int i = 0; i < nSubQuotes; i++)
            {
                subValues[i] = db.GetQuote(subQuoteIDs[i], d);
            }
            return Structure(subValues);
        }

        protected abstract void SetSubQuotes(DataBase db, bool unique);
        protected abstract double Structure(double[] subValues);


    }
}
