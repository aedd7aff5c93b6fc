/*
 * Pairs a strike with a label: setting Value to 5 also sets Name to "K5".
 */
namespace WinApp.Views
{
    public class CapStrike
    {
        double v;

        public string Name { get; set; }
        public double Value
        { 
            get
            {
                return v;
            }
            set
            {
                v = value;
                Name = "K" + v.ToString();
            }
            
        }
    }
}
