namespace Ninja_Database_Pro_Tests.TestClasses
{
    /// <summary>
    /// A qualification shared by many doctors.
    /// </summary>
    public class Qualification
    {
        public long QualificationId { get; set; }

        public string Name { get; set; }
    }
}
