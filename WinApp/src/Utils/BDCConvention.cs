/*
 * Defines a set of fixed-choice drop-downs. Each class here is a StyledComboBox whose constructor
 * appends text entries through AddChild, one call per entry, so the on-screen order is the call
 * order. None of the classes keeps state or handles events; TimeGrid and SpotParameterType also
 * set a width. The entries are plain strings, so a selection reads back as one of these exact
 * spellings, including spaces, slashes, hyphens and parentheses. Adding a choice takes one more
 * AddChild line, and moving a line changes which entry sits at each index.
 */
using CustomUI;
using System;
using System.Runtime.CompilerServices;

namespace WinApp.Utils
{
    /// <summary>
    /// Five entries with ModifiedFollowing at index 0. This constructor sets no selection, so the
    /// first entry is not picked by this code.
    /// </summary>
    public class BDC : StyledComboBox
    {
        public BDC() : base()
        {
            this.AddChild("ModifiedFollowing");
            this.AddChild("Following");
            this.AddChild("ModifiedPreceding");
            this.AddChild("Preceding");
            this.AddChild("Unadjusted");
        }
    }


    /// <summary>
    /// Index 0 holds "-" rather than a code, followed by nineteen two-letter codes kept exactly as
    /// typed here.
    /// </summary>
    public class Calendar : StyledComboBox
    {
        public Calendar() : base()
        {
            this.AddChild("-");
            this.AddChild("AU");
            this.AddChild("BR");
            this.AddChild("CA");
            this.AddChild("CN");
            this.AddChild("DK");
            this.AddChild("GE");
            this.AddChild("HK");
            this.AddChild("IT");
            this.AddChild("JP");
            this.AddChild("MX");
            this.AddChild("NZ");
            this.AddChild("RU");
            this.AddChild("SW");
            this.AddChild("SI");
            this.AddChild("TE");
            this.AddChild("TK");
            this.AddChild("UK");
            this.AddChild("US");
            this.AddChild("ZA");
        }
    }

    public class AbsRel : StyledComboBox
    {
        public AbsRel() : base()
        {
            this.AddChild("Absolute");
            this.AddChild("Relative");
        }
    }

    public class CSAMethodType : StyledComboBox
    {
        public CSAMethodType() : base()
        {
            this.AddChild("Posted");
            this.AddChild("CTD");
        }
    }

    /// <summary>
    /// Sets an explicit Width, while most drop-downs in this file leave Width unset in their
    /// constructors.
    /// </summary>
    public class TimeGrid : StyledComboBox
    {
        public TimeGrid() : base()
        {
            this.Width = 120;
            this.AddChild("Homogeneous");
            this.AddChild("SplitTerm");
        }
    }

    public class CorrelationMethod : StyledComboBox
    {
        public CorrelationMethod() : base()
        {
            this.AddChild("Cholesky");
            this.AddChild("SVD");
        }
    }

    public class MinMax : StyledComboBox
    {
        public MinMax() : base()
        {
            this.AddChild("Min");
            this.AddChild("Max");
        }
    }

    public class ForwardFXQuote : StyledComboBox
    {
        public ForwardFXQuote() : base()
        {
            this.AddChild("SwapPoints");
            this.AddChild("Forward");
        }
    }

    /// <summary>
    /// Euler and Milstein also appear in SpotDiscretization, but each control builds its own list,
    /// so editing one list does not change the other.
    /// </summary>
    public class SquareRootDiscretization : StyledComboBox
    {
        public SquareRootDiscretization() : base()
        {
            this.AddChild("Euler");
            this.AddChild("Milstein");
            this.AddChild("ExactChiSquare");
            this.AddChild("QuadraticExponential");
        }
    }

    /// <summary>
    /// Sets its Width after adding the entries. The order does not matter, because adding items
    /// does not change the Width property.
    /// </summary>
    public class SpotParameterType : StyledComboBox
    {
        public SpotParameterType() : base()
        {
            this.AddChild("Instantaneous");
            this.AddChild("Implied");
            this.Width = 115;
        }
    }

    public class SpotDiscretization : StyledComboBox
    {
        public SpotDiscretization() : base()
        {
            this.AddChild("LogEuler");
            this.AddChild("Euler");
            this.AddChild("Milstein");
            // "Milstein1.5" is a separate entry from "Milstein", so matching by prefix would
            // confuse the two.
            this.AddChild("Milstein1.5");
            this.AddChild("LogRungeKutta");
        }
    }

    /// <summary>
    /// Holds a single entry, so it offers no real choice until more AddChild lines are added.
    /// DbType and RegressionFunction are the same.
    /// </summary>
    public class Optimizer : StyledComboBox
    {
        public Optimizer() : base()
        {
            this.AddChild("DE");
        }
    }

    public class DbType : StyledComboBox
    {
        public DbType() : base()
        {
            this.AddChild("XML");
        }
    }

    public class BrownianPath : StyledComboBox
    {
        public BrownianPath() : base()
        {
            this.AddChild("BrownianBridge");
            this.AddChild("Incremental");
        }
    }

    public class PDEScheme : StyledComboBox
    {
        public PDEScheme() : base()
        {
            // The hyphen in "Crank-Nicholson" is part of the entry text and must be matched as
            // written.
            this.AddChild("Crank-Nicholson");
            this.AddChild("Theta");
            this.AddChild("Implicit");
            this.AddChild("Explicit");
            this.AddChild("Rannacher");
        }
    }

    public class RegressionFunction : StyledComboBox
    {
        public RegressionFunction() : base()
        {
            this.AddChild("Polynomial");
        }
    }

    public class RegressionAlgorithm : StyledComboBox
    {
        public RegressionAlgorithm() : base()
        {
            this.AddChild("LU");
            this.AddChild("QR");
            this.AddChild("SVD");
            this.AddChild("GMRES");
        }
    }

    public class SobolDirection : StyledComboBox
    {
        public SobolDirection() : base()
        {
            this.AddChild("JoeKuoD5");
            this.AddChild("Unit");

        }
    }

    public class RNG : StyledComboBox
    {
        public RNG() : base()
        {
            this.AddChild("Sobol");
            this.AddChild("RandomizedSobol");
            this.AddChild("MersenneTwister");
            this.AddChild("JKiss");
            this.AddChild("Lecuyer");
        }
    }

    public class ParForward : StyledComboBox
    {
        public ParForward() : base()
        {
            this.AddChild("Par");
            this.AddChild("Forward");
        }
    }

    public class CSAOptionSide : StyledComboBox
    {
        public CSAOptionSide() : base()
        {
            this.AddChild("Poster");
            this.AddChild("Receiver");
        }
    }

    /// <summary>
    /// Inside WinApp.Utils this class hides System.DayOfWeek even though System is imported,
    /// because types in the enclosing namespace take precedence over using directives; code here
    /// that needs the enum must write System.DayOfWeek. Entries run Monday to Sunday, so index 0 is
    /// Monday, whereas the enum gives Sunday the value 0.
    /// </summary>
    public class DayOfWeek : StyledComboBox
    {
        public DayOfWeek() : base()
        {
            this.AddChild("Monday");
            this.AddChild("Tuesday");
            this.AddChild("Wednesday");
            this.AddChild("Thursday");
            this.AddChild("Friday");
            this.AddChild("Saturday");
            this.AddChild("Sunday");
        }
    }

    public class ThemeBrightness : StyledComboBox
    {
        public ThemeBrightness() : base()
        {
            this.AddChild("Light");
            this.AddChild("Dark");
        }
    }

    /// <summary>
    /// "Dark Blue" contains a space, the only entry in this file that does, so any lookup by text
    /// must keep it.
    /// </summary>
    public class ThemeAccent : StyledComboBox
    {
        public ThemeAccent() : base()
        {
            this.AddChild("Green");
            this.AddChild("Blue");
            this.AddChild("Dark Blue");
            this.AddChild("Red");

        }
    }

    public class BarrierDirection : StyledComboBox
    {
        public BarrierDirection() : base()
        {
            this.AddChild("Up");
            this.AddChild("Down");
        }
    }

    public class BondCallerSide : StyledComboBox
    {
        public BondCallerSide() : base()
        {
            this.AddChild("Issuer");
            this.AddChild("Holder");
        }
    }

    public class CashFlowSide : StyledComboBox
    {
        public CashFlowSide() : base()
        {
            this.AddChild("Receive");
            this.AddChild("Pay");
        }
    }

    public class CapFloorType : StyledComboBox
    {
        public CapFloorType() : base()
        {
            this.AddChild("Cap");
            this.AddChild("Floor");
        }
    }

    public class CDSPayment : StyledComboBox
    {
        public CDSPayment() : base()
        {
            this.AddChild("EndOfPeriod");
            this.AddChild("OnDefaultDate");
        }
    }

    /// <summary>
    /// Index 0 is "None", so choosing no leg is an entry of its own rather than an empty selection.
    /// </summary>
    public class ResettingLeg : StyledComboBox
    {
        public ResettingLeg() : base()
        {
            this.AddChild("None");
            this.AddChild("Leg1");
            this.AddChild("Leg2");
        }
    }

    public class KnockType : StyledComboBox
    {
        public KnockType() : base()
        {
            this.AddChild("In");
            this.AddChild("Out");

        }
    }

    public class OptionType : StyledComboBox
    {
        public OptionType() : base()
        {
            this.AddChild("Call");
            this.AddChild("Put");
        }
    }

    public class Side : StyledComboBox
    {
        public Side() : base()
        {
            this.AddChild("Buy");
            this.AddChild("Sell");
        }
    }


    /// <summary>
    /// SwapCallerSide and SwaptionType list the same two strings in the same order. They are
    /// distinct types, so XAML picks between them only by class name.
    /// </summary>
    public class SwapCallerSide : StyledComboBox
    {
        public SwapCallerSide() : base()
        {
            this.AddChild("Payer");
            this.AddChild("Receiver");
        }
    }

    public class SwaptionType : StyledComboBox
    {
        public SwaptionType() : base()
        {
            this.AddChild("Payer");
            this.AddChild("Receiver");
        }
    }

    /// <summary>
    /// The entries are the strings "1" to "4", not numbers, so a reader must parse the text to get
    /// an integer.
    /// </summary>
    public class WeekOfMonth : StyledComboBox
    {
        public WeekOfMonth() : base()
        {
            this.AddChild("1");
            this.AddChild("2");
            this.AddChild("3");
            this.AddChild("4");
        }
    }

    public class CurrencyPair : StyledComboBox
    {
        public CurrencyPair() : base()
        {
            // Each pair is a single string with a slash between the two codes; nothing here splits
            // it.
            this.AddChild("USD/JPY");
            this.AddChild("EUR/USD");
            this.AddChild("EUR/JPY");
            this.AddChild("AUD/USD");
            this.AddChild("AUD/JPY");
        }
    }

    /// <summary>
    /// Thirteen entries. SVITS1 and SVITS2, and the 2F and 3F names, are distinct choices that
    /// differ only in a trailing suffix.
    /// </summary>
    public class ZeroSurfaceType : StyledComboBox
    {
        public ZeroSurfaceType() : base()
        {
            this.AddChild("FlatLinear");
            this.AddChild("FlatSpline");
            this.AddChild("DD");
            this.AddChild("SABR");
            this.AddChild("FixedSABR");
            this.AddChild("SVI");
            this.AddChild("SVITS1");
            this.AddChild("SVITS2");
            this.AddChild("NormalMixture2F");
            this.AddChild("NormalMixture3F");
            this.AddChild("Bloch2F");
            this.AddChild("Bloch3F");
            this.AddChild("LogNormal");
        }
    }

    public class Settlement : StyledComboBox
    {
        public Settlement() : base()
        {
            this.AddChild("Physical");
            this.AddChild("Cash");
        }
    }

    public class Currency : StyledComboBox
    {
        public Currency() : base()
        {
            // As in Calendar, index 0 holds "-" ahead of eleven three-letter codes.
            this.AddChild("-");
            this.AddChild("USD");
            this.AddChild("EUR");
            this.AddChild("JPY");
            this.AddChild("GBP");
            this.AddChild("AUD");
            this.AddChild("BRL");
            this.AddChild("CHF");
            this.AddChild("CNH");
            this.AddChild("RUB");
            this.AddChild("TRY");
            this.AddChild("ZAR");
        }
    }

    public class DayCount : StyledComboBox
    {
        /// <summary>
        /// There is no ": base()" here, but C# calls the parameterless base constructor anyway, so
        /// this behaves like the others. "BRL:252" uses a colon where the other entries use a
        /// slash.
        /// </summary>
        public DayCount()
        {
            this.AddChild("Act/360");
            this.AddChild("Act/365");
            this.AddChild("Act/Act");
            this.AddChild("30/360");
            this.AddChild("30E/360");
            this.AddChild("BRL:252");
        }
    }

    public class PaymentConvention : StyledComboBox
    {
        public PaymentConvention()
        {
            this.AddChild("Arrear");
            this.AddChild("Advance");
        }
    }

    public class Roll : StyledComboBox
    {
        public Roll() : base()
        {
            // The "(EndOfMonth)" entries are separate strings from plain Backward and Forward,
            // with the parentheses part of the text.
            this.AddChild("Backward(EndOfMonth)");
            this.AddChild("Backward");
            this.AddChild("Forward(EndOfMonth)");
            this.AddChild("Forward");
        }
    }
}
