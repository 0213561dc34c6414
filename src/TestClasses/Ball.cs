namespace Ninja_Database_Pro_Tests.TestClasses
{
    /// <summary>
    /// Its key has no setter, so the database cannot assign one and refuses to save it.
    /// </summary>
    public class Ball
    {
        public int BallId { get; }

        public string Color { get; set; }
    }
}
