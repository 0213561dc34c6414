/*
 * NUnit fixture for database schema tests: before each test, Initialize builds a new NinjaDbPro
 * from the SchemaDir and SchemaDb names; the fixture-level hooks and the per-test teardown do
 * nothing.
 */
using TortaliaSoftware.CompareNetObjects;
using TortaliaSoftware.NinjaDatabasePro;
using Ninja_Database_Pro_Tests.TestClasses;
using NUnit.Framework;

namespace Ninja_Database_Pro_Tests
{
    [TestFixture]
    public class DbSchemaTests
    {
        private NinjaDbPro _ninjaDbPro;
        private const int BASE_DATA_FILE_SIZE = 8;
        private const int BASE_INDEX_FILE_SIZE = 16;
        private readonly CompareObjects _compareObjects = new CompareObjects();

        [TestFixtureSetUp]
        public void TestFixtureSetup()
        {
        }

        [TestFixtureTearDown]
        public void TestFixtureTearDown()
        {
        }

        [SetUp]
        public void Initialize()
        {
            // This runs before every test, so each test gets its own instance rather than one left
            // by an earlier test.
            _ninjaDbPro = new NinjaDbPro("SchemaDir", "SchemaDb");
        }

        [TearDown]
        public void Cleanup()
        {
        }
    }
}
