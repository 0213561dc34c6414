/*
 * A plain struct of two ints, used as test data.
 */
namespace Ninja_Database_Pro_Tests.TestClasses
{
    public struct Size
    {
        public int Width;
        public int Height;
    }
}
