/*
 * Defines two public constant limits that this partial class exposes.
 */
using System;

namespace TalriTia.Maths.Algebra
{
    public partial class PrimitivePolyB2
    {
        public const Int64 PPMT_MAX_DIM = 21200;
        public const Int32 N_MAX_DEGREE = 18;


    }
}
