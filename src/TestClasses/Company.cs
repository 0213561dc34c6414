/*
 * Test types: a width-and-height value struct, and a Company with an Id and a required parent
 * foreign-key link to a Member.
 */
using TortaliaSoftware.NinjaDatabasePro;
using TortaliaSoftware.NinjaDatabasePro.Constraint;

namespace Ninja_Database_Pro_Tests.TestClasses
{
    /// <summary>
    /// As a struct, each assignment copies both dimensions.
    /// </summary>
    public struct SizeWithProperties
    {
        public int Width { get; set; }
        public int Height { get; set; }
    }

    public class Company
    {
        public int Id { get; set; }

        [ForeignKey(Relationship.Parent)]
        [Required]
        public Member CreatedByMember { get; set; }
    }
}
