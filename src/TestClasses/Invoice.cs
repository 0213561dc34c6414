namespace Ninja_Database_Pro_Tests.TestClasses
{
    /// <summary>
    /// An invoice indexed by its decimal amount.
    /// </summary>
    public class Invoice
    {
        public long InvoiceId { get; set; }

        public decimal InvoiceAmount { get; set; }
    }
}
