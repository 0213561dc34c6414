using System;

namespace Ninja_Database_Pro_Tests.TestClasses
{
    /// <summary>
    /// A person with a long key; LoadSchemaTest expects exactly these three persisted members.
    /// </summary>
    public class Person
    {
        public long PersonId { get; set; }

        public string Name { get; set; }

        public DateTime DateCreated { get; set; }
    }
}
