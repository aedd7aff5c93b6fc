using System;
using System.Windows;
using System.Windows.Controls;
using FirstFloor.ModernUI.Windows.Controls;
using WinApp.Utils;

namespace WinApp
{
    /// <summary>
    /// The application's modal dialogs: messages, confirmations and small inputs, each a
    /// ModernDialog. The bool ones return true when the user pressed OK.
    /// </summary>
    public static partial class Prompt
    {
        public static void Error(string message)
        {
            Show("Error", Message(message), false);
        }

        public static void Error(Exception ex)
        {
            Error(ex.Message);
        }

        public static void Success(string message)
        {
            Show("Success", Message(message), false);
        }

        public static bool OKCancel(string title, string message)
        {
            return Show(title, Message(message), true);
        }

        /// <summary>
        /// Shows a view; the caller reads what the user entered from it afterwards.
        /// </summary>
        public static bool OKCancel(string title, object content)
        {
            return Show(title, content, true);
        }

        public static void OK(string title, object content)
        {
            Show(title, content, false);
        }

        public static bool WriteToDb(string what)
        {
            return OKCancel("Save", "Do you want to write " + what + " to the database?");
        }

        public static bool DeleteFromDb(string type, string id)
        {
            return OKCancel("Delete", "Do you want to delete " + type + " " + id + " from the database?");
        }

        /// <summary>
        /// Asks for the ID to save a type under, starting from currentID.
        /// </summary>
        public static bool SaveAs(string type, out string newID, string currentID)
        {
            SaveAsView view = new SaveAsView(currentID);
            bool ok = OKCancel("Save " + type + " as", view);
            newID = ok ? view.ID : null;
            return ok;
        }

        /// <summary>
        /// Asks for one value, labelled field.
        /// </summary>
        public static bool Input(string title, string field, out string value)
        {
            InputView view = new InputView(field);
            bool ok = OKCancel(title, view);
            value = ok ? view.Text : null;
            return ok;
        }

        private static object Message(string text)
        {
            return new TextBlock { Text = text, TextWrapping = TextWrapping.Wrap };
        }

        private static bool Show(string title, object content, bool withCancel)
        {
            ModernDialog dialog = new ModernDialog { Title = title, Content = content };
            if (!withCancel)
            {
                dialog.Buttons = new Button[] { dialog.OkButton };
            }
            dialog.ShowDialog();
            return dialog.MessageBoxResult == MessageBoxResult.OK;
        }
    }
}
