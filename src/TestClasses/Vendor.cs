using System;

namespace Ninja_Database_Pro_Tests.TestClasses
{
    /// <summary>
    /// A vendor with the members the database fills or honours by name: CreateDate, UpdateDate,
    /// IsDirty and IsDeleted.
    /// </summary>
    public class Vendor
    {
        public long VendorId { get; set; }

        public string Name { get; set; }

        public DateTime? CreateDate { get; set; }

        public DateTime? UpdateDate { get; set; }

        public bool IsDirty { get; set; }

        public bool IsDeleted { get; set; }
    }
}
