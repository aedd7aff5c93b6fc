/*
 * Keeps an array and an observable copy of it in step. The constructor copies the array into
 * items, and each change raised by that collection rebuilds the array from scratch at the
 * collection's new length.
 */
using System.Collections.ObjectModel;
using System.Collections.Specialized;

namespace WinApp.Utils
{
    public class CollectionWrapper<T> : ObservableCollection<T>
    {
        public CollectionWrapper(T[] array_)
        {
            array = array_;
            items = new ObservableCollection<T>(new System.Collections.Generic.List<T>(array));
            items.CollectionChanged += new NotifyCollectionChangedEventHandler(OnChange);
        }

        private void OnChange(object sender, NotifyCollectionChangedEventArgs e)
        {
            array = new T[items.Count];
            items.CopyTo(array, 0);
        }
        private ObservableCollection<T> items;
        private T[] array;

        public ObservableCollection<T> ListArray
        {
            get
            {
                return items;
            }
            set
            {
                items = value;
                // The current array must be at least as long as value, or CopyTo throws.
                value.CopyTo(array, 0);
            }
        }
    }
}
