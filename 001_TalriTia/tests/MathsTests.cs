using TalriTia.Maths;
using Xunit;

namespace TalriTia.Tests
{
    public class MathsTests
    {
        [Fact]
        public void SignOfNegativeIsMinusOne()
        {
            Assert.Equal(-1.0, MathTools.Sign(-3.0));
        }
    }
}
