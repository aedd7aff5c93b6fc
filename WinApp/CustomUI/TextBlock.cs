namespace CustomUI
{
    /// <summary>
    /// The application's own text block, for figures shown in results.
    /// </summary>
    public class TextBlock : System.Windows.Controls.TextBlock
    {
    }
}
