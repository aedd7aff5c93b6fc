using System.ComponentModel;
using System.Windows.Threading;
using TalriTia;

namespace WinApp.Views
{
    /// <summary>
    /// Collects the text a library job writes into Content, which a text box shows. Text may come
    /// from a worker thread; it is appended on the thread that created the displayer.
    /// </summary>
    public class TextBoxDisplayer : TextDisplayer, INotifyPropertyChanged
    {
        private readonly Dispatcher dispatcher = Dispatcher.CurrentDispatcher;
        private string content = "";

        public event PropertyChangedEventHandler PropertyChanged;

        public string Content
        {
            get { return content; }
            set
            {
                content = value;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("Content"));
            }
        }

        public void AppendText(string text)
        {
            dispatcher.Invoke(() => Content += text);
        }
    }
}
