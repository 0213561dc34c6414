using System.Xml.Serialization;

namespace Ninja_Database_Pro_Tests.TestClasses
{
    /// <summary>
    /// A user whose password is never stored.
    /// </summary>
    public class User
    {
        public int ID { get; set; }

        public string Name { get; set; }

        [XmlIgnore]
        public string Password { get; set; }
    }
}
