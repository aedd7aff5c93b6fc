/*
 * Picks a day-count convention from a text code and computes year fractions and day counts with
 * it. "Act/365.25" is computed here directly. Every other code builds a concrete counter in
 * dayCounter_, and calls are forwarded to it. The code is written to XML as plain element text and
 * rebuilt from it when read. Equality compares the names of the counters.
 */
using System;
using System.Xml.Serialization;

namespace TalriTia
{
	/* Defines a day-count convention, used to compute the year
	   fraction between two dates and day count.
	*/
	public class DayCounter : IXmlSerializable
	{
		private string type;
		/// <summary>
		/// Concrete convention that receives forwarded calls; while it is null, empty() is true and
		/// dayCount and the four-argument yearFraction throw.
		/// </summary>
		protected DayCounter dayCounter_;

		public string Text
		{
			get => type;
			set
			{
				type = value;
				// An unrecognised code throws from StringToDayCount after type has already been
				// set to it.
				SetDayCounter(value);
			}
		}

		public DayCounter(string type_)
		{
			SetDayCounter(type_);
		}

		private void SetDayCounter(string type_)
		{
			type = type_;
			// Act/365.25 has no concrete class, so dayCounter_ is left as it was and YearFraction
			// handles this code itself.
			if (type != "Act/365.25")
				dayCounter_ = StringToDayCount(type);
		}

		// Compute year fraction between d1 and d2
		public double YearFraction(Date d1, Date d2)
		{
			// Example: dates 365 serial days apart give 365 / 365.25 ≈ 0.9993.
			if (type == "Act/365.25")
				return ((d2.serialNumber() - d1.serialNumber()) / 365.25);
			else
				return dayCounter_.yearFraction(d1, d2);
		}

		private DayCounter StringToDayCount(string type)
		{
			// Matching is exact and case-sensitive, so only the listed spellings are accepted and
			// any other string throws.
			if (type == "Act/360" || type == "Actual/360")
				return new Actual360();
			else if (type == "Act/365" ||
			  type == "Actual/365(Fixed)" || type == "Actual/365 (Fixed)")
				return new Actual365Fixed();
			else if (type == "Act/Act" ||
			  type == "Actual/Actual(ISDA)" || type == "Actual/Actual (ISDA)")
				return new ActualActual(ActualActual.Convention.ISDA);
			else if (type == "30/360" ||
			  type == "30/360(BondBasis)" || type == "30/360 (Bond Basis)")
				return new Thirty360(Thirty360.Thirty360Convention.BondBasis);
			else if (type == "30E/360" ||
			  type == "30E/360(EurobondBasis)" || type == "30E/360 (Eurobond Basis)")
				return new Thirty360(Thirty360.Thirty360Convention.EurobondBasis);
			else if (type == "BRL:252")
				return new Business252(new Calendar("BR"));
			else
				throw new System.Exception("Invalid daycount type: " + type);
		}

		// IXmlSerializable methods
		public void WriteXml(System.Xml.XmlWriter writer)
		{
			// Only the code is written, which is all ReadXml needs to rebuild the counter.
			writer.WriteString(type);
		}

		public void ReadXml(System.Xml.XmlReader reader)
		{
			type = reader.ReadElementContentAsString();
			// ReadElementContentAsString also moves the reader past the element before the counter
			// is rebuilt.
			SetDayCounter(type);
		}

		public System.Xml.Schema.XmlSchema GetSchema()
		{
			return null;
		}


		// Getter
		public DayCounter dayCounter
		{
			get => dayCounter_;
			set => dayCounter_ = value;
		}

		public DayCounter() { }

		public DayCounter(DayCounter d)
		{
			dayCounter_ = d;
		}

		public static bool operator ==(DayCounter d1, DayCounter d2)
		{
			// Two non-null counters are equal when both are empty or both report the same name(),
			// so an empty counter never equals a filled one.
			if (!ReferenceEquals(d1, null) && !ReferenceEquals(d2, null))
				return (d1.empty() && d2.empty()) ||
						(!d1.empty() && !d2.empty() && d1.name() == d2.name());
			else if (ReferenceEquals(d1, null) && ReferenceEquals(d2, null))
				return true;
			else
				return false;
		}

		public static bool operator !=(DayCounter d1, DayCounter d2)
		{
			return !(d1 == d2);
		}

		public override bool Equals(Object o)
		{
			return this == (DayCounter)o;
		}

		public override int GetHashCode()
		{
			// Every instance hashes to 0, which stays consistent with the name-based equality.
			return default;
		}

		public bool empty()
		{
			return dayCounter_ == null;
		}

		public virtual string name()
		{
			if (empty())
				return "No implementation provided";
			return dayCounter_.name();
		}

		public override string ToString()
		{
			return name();
		}

		public virtual int dayCount(Date d1, Date d2)
		{
			if (empty())
				throw new System.Exception("Missing implementation in day-counter");
			return dayCounter_.dayCount(d1, d2);
		}

		private double yearFraction(Date d1, Date d2)
		{
			// The measured period also serves as its own reference period.
			return yearFraction(d1, d2, d1, d2);
		}

		protected virtual double yearFraction(Date d1, Date d2,
													Date refPeriodStart,
													Date refPeriodEnd)
		{
			if (empty())
				throw new System.Exception("Missing implementation in day-counter");
			return dayCounter_.yearFraction(d1, d2, refPeriodStart, refPeriodEnd);
		}

	}
}
