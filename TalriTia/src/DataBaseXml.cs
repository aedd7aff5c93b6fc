/*
 * Stores objects as XML files under RootPath, one file per ID in a subfolder for each category.
 * CategoryPath picks the subfolder, and XmlFile builds the path "<category folder>/<id>.xml". Read
 * paths let XmlFile check that the file exists; write and delete paths turn that check off. Quotes
 * for one market-data ID sit in a single file with a MarketData root: AddQuote rewrites that file,
 * and GetQuote and QuoteDataQuery read it. A single CSACurveMap.xml at the root maps a currency
 * and a CSA to a discount curve ID. Property readers treat the document's last child as the
 * object's root element, and most errors are rethrown with the file name added.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using System.Xml;
using System.Xml.Linq;
using System.Xml.Serialization;
using System.Windows.Forms;

namespace TalriTia
{
    public class DataBaseXml : DataBase
    {
        /// <summary>
        /// Only stores the root. Category folders are created later, on demand, by CategoryPath.
        /// </summary>
        public DataBaseXml(String rootPath_)
        {
            RootPath = rootPath_;
        }

        public override void DeleteEntry(String id, ObjectCategory c)
        {
            // CategoryPath ensures the folder exists, and File.Delete ignores a missing file, so
            // deleting an absent entry does nothing.
            FileManager.Delete(XmlFile(id, c, false));
        }

        public override bool EntryExists(String id, ObjectCategory c)
        {
            // The check also creates the category folder as a side effect.
            return FileManager.FileExists(XmlFile(id, c, false));
        }

        /// <summary>
        /// Reloads the CSA map from disk on every call. It takes the first entry for the currency,
        /// then the first curve entry for the CSA within it, and throws if either lookup finds
        /// nothing.
        /// </summary>
        public override String DiscountCurveID(String cashFlowCcy, String csa)
        {
            var ccyCSAMap = CSAMap().Map.ToList().Find(x => x.Currency == cashFlowCcy);
            if (ccyCSAMap == null) throw new Exception("Currency " + cashFlowCcy + " not defined in CSA map");
            var curveMap = ccyCSAMap.Map.ToList().Find(x => x.CSA == csa);
            if (curveMap == null) throw new Exception("CSA curve not set up for currency " + cashFlowCcy + " under CSA " + csa);
            return curveMap.CurveID;
        }

        public override void UploadCSAMap(Market.CSAMap map)
        {
            // Overwrites any existing map file.
            var file = FileManager.Combine(RootPath, "CSACurveMap.xml");
            try { XmlManager.Serialize(file, map); }
            catch (Exception e) { throw new Exception("Could not upload CSA map from file: " + file + "\n" + e.Message); }
        }

        public override Market.CSAMap CSAMap()
        {
            var file = FileManager.Combine(RootPath, "CSACurveMap.xml");
            // A missing map file is reported before deserialization is attempted.
            if (!FileManager.FileExists(file)) throw new Exception("Could not find CSA-Curve map");
            try { return XmlManager.Deserialize<Market.CSAMap>(file); }
            catch (Exception e) { throw new Exception("Error in CSA map file: " + file + "\n" + e.Message); }
        }

        /// <summary>
        /// Upserts a single dated value. The whole quote file is read, or started empty if absent,
        /// the value is added or replaced, and the full array is written back.
        /// </summary>
        public override void AddQuote(String id, Date d, double value)
        {
            try
            {
                var file = XmlFile(id, ObjectCategory.MarketData, false);
                var fileExists = FileManager.FileExists(file);
                // The root element is named MarketData and each array item is written as a Quote
                // element, which is the layout GetQuote and QuoteDataQuery read.
                var serializer = new XmlSerializer(typeof(Quote[]), new XmlRootAttribute("MarketData"));
                List<Quote> quotes = null;

                if (fileExists)
                {
                    TextReader reader = new StreamReader(file);
                    var quotesArray = (Quote[])serializer.Deserialize(reader);
                    reader.Close();
                    quotes = new List<Quote>(quotesArray);
                }
                else
                {
                    quotes = new List<Quote>();
                }
                // The first quote whose Date equals d, by Date's == operator, is updated in place,
                // so repeated calls for the same date do not add rows.
                var quote = quotes.Find(x => x.Date == d);
                if (quote == null) quotes.Add(new Quote { Date = d, Value = value});
                else quote.Value = value;
                TextWriter writer = new StreamWriter(file);
                serializer.Serialize(writer, quotes.ToArray());
                writer.Close();
            }
            catch(Exception e)
            {
                throw new Exception("Could not upload data to database: " + e.Message);
            }
        }

        /// <summary>
        /// Named by the object's ID, so creating an object with an existing ID overwrites that
        /// file.
        /// </summary>
        public override void Create<T>(T t, ObjectCategory c)
        {
            XmlManager.Serialize(XmlFile(t.ID, c, false), t);
        }

        public override T Get<T>(String id, ObjectCategory c)
        {
            // The existence check is on, so a missing ID throws "File not found" before
            // deserialization.
            return GetFromXmlFile<T>(XmlFile(id, c));
        }

        /// <summary>
        /// The XML root must match what XmlSerializer expects for T. Deserialization errors are
        /// rethrown with the file name.
        /// </summary>
        public T GetFromXmlFile<T>(String file)
        {
            TextReader reader = new StreamReader(file);
            var serializer = new XmlSerializer(typeof(T));
            T res;
            try { res = (T)serializer.Deserialize(reader); }
            catch(Exception e) { throw new Exception("XML error in: " + file + "\n" + e.Message); }
            reader.Close();
            return res;      
        }

        /// <summary>
        /// Loads the object, then by default calls Set with this database and true. Pass false to
        /// get the object as read.
        /// </summary>
        public T SetFromXmlFile<T>(String file, bool set = true) where T : ObjectType
        {
            T res = GetFromXmlFile<T>(file);
            if (set) res.Set(this, true);
            return res;
        }

        /// <summary>
        /// Reads the file with LINQ to XML rather than the serializer. Exactly one Quote whose Date
        /// element text equals the serial number of d must exist.
        /// </summary>
        public override double GetQuote(String id, Date d)
        {
            var file = XmlFile(id, ObjectCategory.MarketData);
            try
            {
                // Both fields of the anonymous row hold the same Quote element. One is used for
                // the Date lookup and the other for the Value.
                var rows = XElement.Load(file).Elements("Quote")
                                 .Select(q => new
                                 {
                                     date = q,
                                     price = q
                                 });

                var serialNumber = d.serialNumber().ToString();

                var selectedRows = rows.Where(q => q.date.Element("Date").Value == serialNumber);

                int count = selectedRows.Count();

                // The IOExceptions thrown here, and any raised by loading, are rethrown with their
                // message. Every other error becomes a generic parse error for the file.
                if (count == 0) throw new IOException("Data for " + id + " not found on " + d.ToString());
                if (count > 1) throw new IOException("Multiple entries found for " + id + " in database");

                // The explicit XElement-to-double conversion parses in invariant culture format.
                return (double)selectedRows.ToArray()[0].price.Element("Value");
            }
            catch (IOException e)
            {
                throw new IOException(e.Message);
            }
            catch (Exception)
            {
                throw new Exception("Error while parsing file " + file);
            }
        }

        /// <summary>
        /// The file is loaded twice: once to confirm that its ID element equals id, and once to
        /// read its Type.
        /// </summary>
        public override String ObjectType(String id, ObjectCategory c)
        {
            var file = XmlFile(id, c);
            CheckID(file, id);
            return ObjectTypeFromFile(file);
        }

        public string ObjectTypeFromFile(String file)
        {
            var doc = new XmlDocument();
            try { doc.Load(file); }
            catch (Exception e) { throw new Exception("File " + file + " not found in database. " + e.Message); }
            try
            {
                // LastChild of the document node is the root element, which comes after any XML
                // declaration. A root without a Type child fails and is wrapped.
                var xml = doc.SelectSingleNode("/");
                var root = xml.LastChild;
                return root["Type"].InnerText;
            }
            catch (Exception e) { throw new Exception("Error in file " + file + ". " + e.Message); }
        }

        public String ObjectPropertyFromFile(String file, String property)
        {
            var doc = new XmlDocument();
            try { doc.Load(file); }
            catch (Exception e) { throw new Exception("File " + file + " not found in database\n" + e.Message); }
            try
            {
                var xml = doc.SelectSingleNode("/");
                var root = xml.LastChild;
                // A missing property returns the text "<property> not provided" instead of
                // throwing.
                if (root[property] == null) return property + " not provided";
                return root[property].InnerText;
            }
            catch (Exception e) { throw new Exception("Error in file " + file + "\n" + e.Message); }
        }

        /// <summary>
        /// Reads several properties with a single load, returning them in the order requested. A
        /// missing property gives the same placeholder text as ObjectPropertyFromFile.
        /// </summary>
        public String[] ObjectPropertiesFromFile(String file, String[] properties)
        {
            var doc = new XmlDocument();
            try { doc.Load(file); }
            catch (Exception e) { throw new Exception("File " + file + " not found in database\n" + e.Message); }
            int n = properties.Length;
            var res = new String[n];
            var xml = doc.SelectSingleNode("/");
            var root = xml.LastChild;
            for (int i = 0; i < n; i++)
            {
                try
                {
                    var prop = properties[i];
                    if (root[prop] == null) res[i] = prop + " not provided";
                    else res[i] = root[prop].InnerText;
                }
                catch (Exception e) { throw new Exception("Error in file " + file + "\n" + e.Message); }

            }
            return res;
        }

        /// <summary>
        /// For example, id "X" in Curves gives "&lt;RootPath&gt;/Curves/X.xml". Pass false to get
        /// the path without requiring the file to exist.
        /// </summary>
        public override String XmlFile(String id, ObjectCategory c, bool checkExistence = true)
        {
            var file = FileManager.Combine(CategoryPath(c), id + ".xml");
            if (checkExistence && !FileManager.FileExists(file)) throw new Exception("File not found: " + file);
            return file;
        }

        private void CheckID(String file, String id)
        {
            var doc = new XmlDocument();
            try { doc.Load(file); }
            catch (Exception e) { throw new Exception("File " + file + " not found in database. " + e.Message); }
            try
            {
                var xml = doc.SelectSingleNode("/");
                var root = xml.LastChild;
                if (root["ID"].InnerText != id) throw new IOException("Wrong ID in XML file " + file);
            }
            catch (Exception e) { throw new Exception("Error in file " + file + ".\n" + e.Message); }
        }

        /// <summary>
        /// Each category maps to a fixed subfolder name. The folder is created if missing, so even
        /// read calls leave empty folders behind.
        /// </summary>
        private String CategoryPath(ObjectCategory c)
        {
            var path = RootPath;
            if (c == ObjectCategory.Quotes) path = FileManager.Combine(path, "Quotes");
            else if (c == ObjectCategory.MarketData) path = FileManager.Combine(path, "MarketData");
            else if (c == ObjectCategory.Curves) path = FileManager.Combine(path, "Curves");
            else if (c == ObjectCategory.Trades) path = FileManager.Combine(path, "Trades");
            else if (c == ObjectCategory.Portfolios) path = FileManager.Combine(path, "Portfolios");
            else if (c == ObjectCategory.Models) path = FileManager.Combine(path, "Models");
            else if (c == ObjectCategory.Methods) path = FileManager.Combine(path, "Methods");
            else if (c == ObjectCategory.Indexes) path = FileManager.Combine(path, "Indexes");
            else if (c == ObjectCategory.Schedulers) path = FileManager.Combine(path, "Schedulers");
            else if (c == ObjectCategory.Volatilities) path = FileManager.Combine(path, "Volatilities");
            else if (c == ObjectCategory.Scenarios) path = FileManager.Combine(path, "Scenarios");
            else if (c == ObjectCategory.Regressions) path = FileManager.Combine(path, "Regressions");
            else if (c == ObjectCategory.Counterparties) path = FileManager.Combine(path, "Counterparties");
            else if (c == ObjectCategory.CSAs) path = FileManager.Combine(path, "CSAs");
            else if (c == ObjectCategory.TimeScapeConverters) path = FileManager.Combine(path, "TimeScapeConverters");
            else throw new Exception("Unknown database category");
            FileManager.CheckDirectory(path);
            return path;
        }

        public override String GetFuturesID(String currency, Period tenor, Date threshDate)
        {
            try
            {
                var path = FileManager.Combine(RootPath, "Futures");
                // The file name joins the currency, "FUT" and the period's text, for example
                // "<ccy>FUT3M.xml" if the period prints as 3M.
                var file = FileManager.Combine(path, currency + "FUT" + tenor.ToString() + ".xml");
                if (!FileManager.FileExists(file)) throw new Exception("Futures list file not found: " + file);
                var serializer = new XmlSerializer(typeof(Market.Quotes.FuturesContract[]), new XmlRootAttribute("FuturesList"));

                TextReader reader = new StreamReader(file);
                var contracts = (Market.Quotes.FuturesContract[])serializer.Deserialize(reader);
                reader.Close();

                var threshDate_ = threshDate.serialNumber();
                // Keeps contracts whose Maturity is on or before the threshold's serial number.
                // Max then picks one of them using FuturesContract's own ordering.
                var selected = contracts.Where(contract => contract.Maturity <= threshDate_);
                
                if (selected.Count() == 0) throw new Exception("No contract founds after date " + threshDate.ToString());
                return selected.Max().ID;
            }
            catch (Exception e)
            {
                throw e;
            }
        }

        /// <summary>
        /// Lists every file in the category folder and reads its Type, Description and DisplayType
        /// in a single load. With acceptableTypes null, every file is listed; otherwise only files
        /// whose Type is in the list are kept.
        /// </summary>
        public override ObjectDescription[] ListObjects(ObjectCategory c, String[] acceptableTypes = null)
        {
            var files = FileManager.List(CategoryPath(c));
            var n = files.Length;
            var res = new List<ObjectDescription>();
            var properties2Check = new String[] { "Type", "Description", "DisplayType" };
            var hasTypes = acceptableTypes != null;
            for(int i=0; i<n; i++)
            {
                var file_i = FileManager.FileName(files[i]);
                // The ID is the file name shortened by four characters, the length of ".xml".
                var id_i = file_i.Truncate(0, file_i.Length - 4);

                var objDesc = new ObjectDescription();
                objDesc.ID = id_i;

                var properties = ObjectPropertiesFromFile(files[i], properties2Check);
                var objectType = properties[0];
                var objectDescription = properties[1];
                var objectDisplayType = properties[2];

                // A file without a Type reads as "Type not provided", so it passes only when no
                // filter is given.
                var isAcceptable = !hasTypes || acceptableTypes.Contains(objectType);
                if (isAcceptable) { objDesc.Type = objectType; objDesc.Description = objectDescription; objDesc.DisplayType = objectDisplayType; res.Add(objDesc); }
            }
            return res.ToArray();
        }

        /// <summary>
        /// Answers one summary query over a quote history: "FirstDate", "LastDate", "MinValue" or
        /// "MaxValue". Any other query type throws, as does an empty history.
        /// </summary>
        public override String QuoteDataQuery(String id, String queryType)
        {
            var file = XmlFile(id, ObjectCategory.MarketData);
            var serializer = new XmlSerializer(typeof(Quote[]), new XmlRootAttribute("MarketData"));

            TextReader reader = new StreamReader(file);
            var quotes = (Quote[])serializer.Deserialize(reader);
            reader.Close();

            var data = quotes.Select(quote => quote);
            if(data.Count() == 0) throw new Exception("No quotes in history");
            String res;

            if (queryType == "FirstDate") res = data.Min<Quote, Date>(p => p.Date).ToString();
            else if (queryType == "LastDate") res = data.Max<Quote, Date>(p => p.Date).ToString();
            else if (queryType == "MinValue") res = data.Min<Quote>(p => (double)p.Value).ToString();
            else if (queryType == "MaxValue") res = data.Max<Quote>(p => (double)p.Value).ToString();
            else throw new Exception("Invalid query type: " + queryType);
            return res;
        }

        public String RootPath { get; set; }
    }
}
