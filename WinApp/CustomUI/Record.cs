using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace CustomUI
{
    /// <summary>
    /// One named cell of a Record; grids bind its Value as "Properties[i].Value".
    /// </summary>
    public class Property
    {
        public string Name { get; set; }
        public object Value { get; set; }
    }

    /// <summary>
    /// One grid row of named cells, for tables whose columns are known only at run time.
    /// </summary>
    public class Record
    {
        private readonly List<Property> properties = new List<Property>();

        public List<Property> Properties
        {
            get { return properties; }
        }
    }

    public static class RecordHelper
    {
        /// <summary>
        /// One record per row of values, its cells named after names in column order.
        /// </summary>
        public static ObservableCollection<Record> Records(string[] names, object[][] values)
        {
            ObservableCollection<Record> records = new ObservableCollection<Record>();
            foreach (object[] row in values)
            {
                Record record = new Record();
                for (int i = 0; i < names.Length; i++)
                {
                    record.Properties.Add(new Property { Name = names[i], Value = row[i] });
                }
                records.Add(record);
            }
            return records;
        }
    }
}
