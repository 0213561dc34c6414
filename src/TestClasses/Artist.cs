namespace Ninja_Database_Pro_Tests.TestClasses
{
    /// <summary>
    /// A base class that holds the key, so classes derived from it inherit their primary key.
    /// </summary>
    public abstract class Entity
    {
        public int Id { get; set; }
    }

    /// <summary>
    /// An artist whose key comes from Entity.
    /// </summary>
    public class Artist : Entity
    {
        public Artist()
        {
        }

        public Artist(string name)
        {
            Name = name;
        }

        public string Name { get; set; }
    }
}
