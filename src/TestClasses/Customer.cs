using System;

namespace Ninja_Database_Pro_Tests.TestClasses
{
    /// <summary>
    /// A customer indexed by name in the index tests.
    /// </summary>
    public class Customer
    {
        public long CustomerId { get; set; }

        public string Name { get; set; }

        public DateTime DateCreated { get; set; }
    }
}
