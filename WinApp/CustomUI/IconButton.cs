using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Media;
using System.Windows.Shapes;

namespace CustomUI
{
    /// <summary>
    /// A small flat button showing a circular-arrow icon in the colour of the text around it,
    /// lightly shaded under the mouse; its ToolTip says what it does.
    /// </summary>
    public class IconButton : Button
    {
        private static readonly Geometry icon = Geometry.Parse("M20,12 A8,8 0 1 1 12,4 L12,1 L16,5 L12,9 L12,6 A6,6 0 1 0 18,12 Z");

        static IconButton()
        {
            // Its own key, so the button theme's colours and chrome do not apply.
            DefaultStyleKeyProperty.OverrideMetadata(typeof(IconButton), new FrameworkPropertyMetadata(typeof(IconButton)));
        }

        public IconButton()
        {
            Path path = new Path { Data = icon, Width = 16, Height = 16, Stretch = Stretch.Uniform };
            path.SetBinding(Shape.FillProperty, new Binding("Foreground") { Source = this });
            Content = path;
            Padding = new Thickness(4);
            Margin = new Thickness(2);
            Template = FlatTemplate();
        }

        private static ControlTemplate FlatTemplate()
        {
            FrameworkElementFactory border = new FrameworkElementFactory(typeof(Border), "border");
            border.SetValue(Border.BackgroundProperty, Brushes.Transparent);
            border.SetValue(Border.PaddingProperty, new TemplateBindingExtension(PaddingProperty));
            border.AppendChild(new FrameworkElementFactory(typeof(ContentPresenter)));

            ControlTemplate template = new ControlTemplate(typeof(IconButton)) { VisualTree = border };
            Trigger hover = new Trigger { Property = IsMouseOverProperty, Value = true };
            hover.Setters.Add(new Setter(Border.BackgroundProperty, new SolidColorBrush(Color.FromArgb(0x40, 0x80, 0x80, 0x80)), "border"));
            template.Triggers.Add(hover);
            return template;
        }
    }
}
