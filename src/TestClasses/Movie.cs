using System;

namespace Ninja_Database_Pro_Tests.TestClasses
{
    /// <summary>
    /// A movie with an int key and non-nullable members.
    /// </summary>
    public class Movie
    {
        public int Id { get; set; }

        public string Name { get; set; }

        public int Version { get; set; }

        public DateTime ReleaseDate { get; set; }
    }
}

namespace Ninja_Database_Pro_Tests.TestClasses2
{
    /// <summary>
    /// The same movie with nullable members, read back from a TestClasses.Movie.
    /// </summary>
    public class Movie
    {
        public int Id { get; set; }

        public string Name { get; set; }

        public int? Version { get; set; }

        public DateTime? ReleaseDate { get; set; }
    }
}
