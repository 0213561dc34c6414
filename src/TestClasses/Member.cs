namespace Ninja_Database_Pro_Tests.TestClasses
{
    /// <summary>
    /// The member who created a Company.
    /// </summary>
    public class Member
    {
        public long MemberId { get; set; }

        public string Name { get; set; }
    }
}
