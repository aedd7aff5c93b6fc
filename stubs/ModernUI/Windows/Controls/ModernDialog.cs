// Stand-in for FirstFloor.ModernUI's ModernDialog: a modal window that shows its Content above a
// row of buttons (OK, Cancel) and records which one closed it in MessageBoxResult.
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;

namespace FirstFloor.ModernUI.Windows.Controls
{
    public class ModernDialog : Window
    {
        public static readonly DependencyProperty ButtonsProperty =
            DependencyProperty.Register("Buttons", typeof(IEnumerable<Button>), typeof(ModernDialog));

        static ModernDialog()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(ModernDialog), new FrameworkPropertyMetadata(typeof(ModernDialog)));
        }

        public ModernDialog()
        {
            MessageBoxResult = MessageBoxResult.None;
            SizeToContent = SizeToContent.WidthAndHeight;
            ResizeMode = ResizeMode.NoResize;
            ShowInTaskbar = false;
            MinWidth = 320;
            MaxWidth = 800;

            Window owner = Application.Current != null ? Application.Current.MainWindow : null;
            if (owner != null && owner != this && owner.IsVisible)
            {
                Owner = owner;
                WindowStartupLocation = WindowStartupLocation.CenterOwner;
            }
            else
            {
                WindowStartupLocation = WindowStartupLocation.CenterScreen;
            }

            OkButton = NewButton("OK", MessageBoxResult.OK, true);
            OkButton.IsDefault = true;
            Button cancelButton = NewButton("Cancel", MessageBoxResult.Cancel, false);
            cancelButton.IsCancel = true;
            Buttons = new Button[] { OkButton, cancelButton };
        }

        public Button OkButton { get; private set; }

        /// <summary>
        /// The buttons shown under the content, in this order.
        /// </summary>
        public IEnumerable<Button> Buttons
        {
            get { return (IEnumerable<Button>)GetValue(ButtonsProperty); }
            set { SetValue(ButtonsProperty, value); }
        }

        /// <summary>
        /// The button that closed the dialog; None when it was closed otherwise.
        /// </summary>
        public MessageBoxResult MessageBoxResult { get; private set; }

        public void SetMessageBoxResult(MessageBoxResult result)
        {
            MessageBoxResult = result;
        }

        private Button NewButton(string text, MessageBoxResult result, bool dialogResult)
        {
            Button button = new Button { Content = text, MinWidth = 80, Margin = new Thickness(8, 0, 0, 0) };
            button.Click += (sender, e) =>
            {
                SetMessageBoxResult(result);
                DialogResult = dialogResult;
            };
            return button;
        }
    }
}
