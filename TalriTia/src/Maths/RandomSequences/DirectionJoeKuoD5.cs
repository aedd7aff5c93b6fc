/*
 * Declares one part of a partial class with an empty public parameterless constructor.
 */
namespace TalriTia.Maths.RandomSequences
{
    public partial class DirectionJoeKuoD5
    {
        public DirectionJoeKuoD5()
        {
        }
    }
}
