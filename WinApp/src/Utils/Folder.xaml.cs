/*
 * Folder picker control made of a text box and a button. Clicking the button opens a folder
 * browser and writes the chosen path into the box. The inner content uses this control as its
 * DataContext, so the XAML can bind to Text and to the control's other members.
 */
using System;
using CustomUI;
using System.Windows.Controls;
using System.Runtime.CompilerServices;
using System.ComponentModel;
using System.Windows;

namespace WinApp.Utils
{
    /// <summary>
    /// Interaction logic for Folder.xaml
    /// </summary>
    public partial class Folder : UserControl
    {
        public Folder()
        {
            InitializeComponent();
            (this.Content as FrameworkElement).DataContext = this;
        }

        private void Select_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                string path;

                // When isPicked is false, folderBox keeps its previous text.
                bool isPicked = FileBrowser.GetFolderPath(out path);

                if (isPicked)
                {
                    folderBox.Text = path;
                }
            }
            catch (Exception ex)
            {
                // A failure from the browser is shown to the user instead of propagating out of
                // the click handler.
                Prompt.Error("Could not select folder\n" + ex.Message);
            }
        }

        public static readonly DependencyProperty TextProperty =
            DependencyProperty.Register("Text", typeof(string), typeof(Folder), null);

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// p takes the caller's member name, so the Text setter raises PropertyChanged for "Text".
        /// WPF bindings set the dependency property directly and skip this wrapper, so they raise
        /// nothing here.
        /// </summary>
        private void SetValueDp(DependencyProperty property, object value, [CallerMemberName] string p = null)
        {
            SetValue(property, value);
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(p));
            }
        }

        public string Text
        {
            get
            {
                return (string)GetValue(TextProperty);
            }

            set
            {
                SetValueDp(TextProperty, value);
            }
        }

        public double TotalWidth
        {
            get
            {
                return folderBox.Width + button.Width;
            }
            // Example: with a button 80 wide, a value of 300 gives a box 220 wide. A value below
            // the button width throws, and a value equal to it leaves a zero-width box.
            set
            {
                if (value < button.Width)
                    throw new Exception("Invalid size for folder control");
                else
                    folderBox.Width = value - button.Width;
            }
        }
    }
}
