namespace Ninja_Database_Pro_Tests.TestClasses
{
    /// <summary>
    /// A product that order lines point at.
    /// </summary>
    public class Product
    {
        public long ProductId { get; set; }

        public string Name { get; set; }

        public decimal Cost { get; set; }
    }
}
