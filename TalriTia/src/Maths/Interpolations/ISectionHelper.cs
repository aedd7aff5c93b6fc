/*
 * Section of an interpolation: Value and Primitive at a point, plus FNext.
 */
namespace TalriTia.Maths.Interpolations
{
    interface ISectionHelper
    {
        double Value( double x );
        double Primitive( double x );
        double FNext();
    }
}
