/*
 * Test fixture that creates a NinjaDbPro instance before each test and, after each test, closes it
 * if it is open and then deletes the entire database. Any exception during that cleanup is
 * swallowed, so cleanup cannot fail a test.
 */
using System;
using TortaliaSoftware.CompareNetObjects;
using TortaliaSoftware.NinjaDatabasePro;
using NUnit.Framework;

namespace Ninja_Database_Pro_Tests
{
    [TestFixture]
    public class DbExportSchemaTests
    {
        private readonly CompareObjects _compareObjects = new CompareObjects();

        private NinjaDbPro _ninjaDbPro;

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
            _ninjaDbPro = new NinjaDbPro("SchemaDir", "Schema");
        }

        [TearDown]
        public void Cleanup()
        {
            try
            {
                // The database is closed before the delete call, so the delete always runs on a
                // closed database.
                if (_ninjaDbPro.IsDatabaseOpen) _ninjaDbPro.CloseDatabase();
                _ninjaDbPro.DeleteEntireDatabase();
            }
            catch (Exception)
            {
            }
        }

        [Test]
        public void GetSchemaTest()
        {
        }
    }
}
