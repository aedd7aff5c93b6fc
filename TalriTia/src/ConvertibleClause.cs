/*
 * Plain data holders for a convertible's conversion, put and call terms, each with a schedule of
 * dated windows. They carry no logic; flags such as ReceiveCoupon are strings that consumers
 * convert, as CallHandler does with ToBool.
 */
using System;

namespace TalriTia
{
   namespace Trades
   {
       public class ConvertibleClause
       {
           public ConversionClause Conversion { get; set; }
           public PutClause Put { get; set; }
           public CallClause Call { get; set; }
      }
      public class ConversionClause
      {
          public double InitialRatio { get; set; }
          public double CurrentRatio { get; set; }
          public string ReceiveCoupon { get; set; }
          public string LastConversionType { get; set; }
          public ConversionWindow[] Schedule { get; set; }
      }
      public class ConversionWindow
      {
          public Date Start { get; set; }
          public Date End { get; set; }
          public double Level { get; set; }
      }
      public class PutClause
      {
          public String ReceiveCoupon { get; set; }
          public PutWindow[] Schedule { get; set; }
      }
      public class PutWindow
      {
          public Date Start { get; set; }
          public Date End { get; set; }
          public double Price { get; set; }
      }
      public class CallClause
      {
          public string CallNotified { get; set; }
          public Date NoticeDate { get; set; }
          /// <summary>
          /// CallHandler reads GraceN and GraceOutOfM as an N-out-of-M day count, and NoticePeriod
          /// as days that it converts to years over 365.25.
          /// </summary>
          public int GraceN { get; set; }
          public int GraceOutOfM { get; set; }
          public int NoticePeriod { get; set; }
          public string ReceiveCoupon { get; set; }
          public CallWindow[] Schedule { get; set; }
      }
      /// <summary>
      /// CallHandler scales Price by face value; Type "Hard" skips the trigger test, and other
      /// types compare spot with Trigger.
      /// </summary>
      public class CallWindow
      {
          public Date Start { get; set; }
          public Date End { get; set; }
          public double Price { get; set; }
          public string Type { get; set; }
          public double Trigger { get; set; }
      }
   }
}
