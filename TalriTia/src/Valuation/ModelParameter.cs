/*
 * Holds one model parameter as an identifier, description and numeric value.
 */
namespace TalriTia.Valuation
{
    public class ModelParameter
    {
        public string ID { get; set; }

        public string Description { get; set; }

        public double Value { get; set; }
    }
}
