using TortaliaSoftware.NinjaDatabasePro;

namespace Ninja_Database_Pro_Tests.TestClasses
{
    /// <summary>
    /// A house pointing at two people kept in their own table.
    /// </summary>
    public class House
    {
        public long HouseId { get; set; }

        public string Address { get; set; }

        [ForeignKey(Relationship.OneToMany)]
        public Person Owner { get; set; }

        [ForeignKey(Relationship.OneToMany)]
        public Person Appraiser { get; set; }
    }
}
