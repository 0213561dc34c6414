/*
 * Test data type that pairs an id with a plain Dictionary and an InheritedDictionary of
 * configuration entries.
 */
using System.Collections.Generic;

namespace Ninja_Database_Pro_Tests.TestClasses
{
    public class Config
    {
        #region Properties

        public long Id { get; set; }

        public Dictionary<string, string> ConfigSet1 { get; set; }

        public InheritedDictionary ConfigSet2 { get; set; }

        #endregion
    }
}
