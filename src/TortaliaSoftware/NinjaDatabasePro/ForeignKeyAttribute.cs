using System;

namespace TortaliaSoftware.NinjaDatabasePro
{
    /// <summary>
    /// Marks a member whose objects are kept in their own table; the row holds their key(s).
    /// </summary>
    [AttributeUsage(AttributeTargets.Property | AttributeTargets.Field)]
    public class ForeignKeyAttribute : Attribute
    {
        public ForeignKeyAttribute(Relationship relationship)
        {
            Relationship = relationship;
        }

        /// <summary>
        /// How the related objects belong to the holder.
        /// </summary>
        public Relationship Relationship { get; private set; }
    }
}
