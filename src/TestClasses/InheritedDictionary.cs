using System.Collections.Generic;

namespace Ninja_Database_Pro_Tests.TestClasses
{
    /// <summary>
    /// A class derived from a dictionary, held by Config.
    /// </summary>
    public class InheritedDictionary : Dictionary<string, string>
    {
    }
}
