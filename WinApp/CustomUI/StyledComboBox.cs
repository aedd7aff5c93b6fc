using System.Windows.Controls;

namespace CustomUI
{
    /// <summary>
    /// Base of the application's fixed-choice drop-downs: each subclass adds its string items with
    /// AddChild. It starts 100 wide unless a subclass or the XAML sets another width.
    /// </summary>
    public class StyledComboBox : ComboBox
    {
        public StyledComboBox()
        {
            Width = 100;
        }
    }
}
