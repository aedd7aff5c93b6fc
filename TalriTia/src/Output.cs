/*
 * Sends text to the console or to the Windows clipboard.
 */
using System;
using System.Text;
using System.Windows.Forms;

namespace TalriTia
{
    public class ConsoleDisplayer : TextDisplayer
    {
        public void AppendText(String text)
        {
            Console.Write(text);
        }
    }

    public class Output
    {
        /// <summary>
        /// Writes one line per element. An empty array gives empty text, which Clipboard.SetText
        /// rejects, and the call needs an STA thread.
        /// </summary>
        public static void ToClipboard<T>(T[] output)
        {
            var txt = new StringBuilder();
            foreach (var x in output) txt.AppendLine(x.ToString());
            Clipboard.SetText(txt.ToString());
        }

        /// <summary>
        /// Joins the cells of each row with tabs and puts each row on its own line, the layout a
        /// spreadsheet paste splits into cells.
        /// </summary>
        public static void MatrixToClipboard<T>(T[][] output)
        {
            var delim = "\t";
            var rows = output.Length;
            var strArray = new String[rows];
            for (int i = 0; i < rows; i++)
            {
                var row = "";
                var n = output[i].Length;
                for (int j = 0; j < n; j++)
                {
                    row += output[i][j].ToString();
                    if (j != n - 1) row += delim;
                }
                // Join over a single-element array returns that row unchanged.
                strArray[i] = string.Join(delim, new string[] { row });
            }
            ToClipboard(strArray);
        }
    }
}
