using System;
using System.IO;
using System.Linq;

namespace TalriTia.Maths.RandomSequences
{
    public partial class DirectionJoeKuoD5
    {
        /// <summary>
        /// Joe and Kuo's D5 initial direction numbers, read from the embedded data file
        /// JoeKuoD5.txt: one row a line, row i-1 for dimension i (1 to 1999), as many numbers as
        /// the degree of that dimension's primitive polynomial, then a closing 0.
        /// </summary>
        public static uint[][] initializers = ReadInitializers();

        private static uint[][] ReadInitializers()
        {
            using (Stream stream = typeof(DirectionJoeKuoD5).Assembly.GetManifestResourceStream(
                "TalriTia.Maths.RandomSequences.JoeKuoD5.txt"))
            using (StreamReader reader = new StreamReader(stream))
            {
                return reader.ReadToEnd()
                    .Split(new[] { '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries)
                    .Select(line => line.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries)
                        .Select(uint.Parse).ToArray())
                    .ToArray();
            }
        }
    }
}
