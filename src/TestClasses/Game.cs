using TortaliaSoftware.NinjaDatabasePro;

namespace Ninja_Database_Pro_Tests.TestClasses
{
    /// <summary>
    /// A game pointing at two people kept in their own table.
    /// </summary>
    public class Game
    {
        public int Id { get; set; }

        public string Name { get; set; }

        [ForeignKey(Relationship.OneToMany)]
        public Person Player1 { get; set; }

        [ForeignKey(Relationship.OneToMany)]
        public Person Player2 { get; set; }
    }
}
