namespace Ninja_Database_Pro_Tests.TestClasses
{
    /// <summary>
    /// The hospital a Doctor works at.
    /// </summary>
    public class Hospital
    {
        public long HospitalId { get; set; }

        public string Name { get; set; }
    }
}
