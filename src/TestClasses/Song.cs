namespace Ninja_Database_Pro_Tests.TestClasses
{
    /// <summary>
    /// A song whose artist is embedded in its row, so songs can be saved in another database than
    /// their artist.
    /// </summary>
    public class Song
    {
        public Song()
        {
        }

        public Song(string name)
        {
            Name = name;
        }

        public long SongId { get; set; }

        public string Name { get; set; }

        public Artist Artist { get; set; }
    }
}
