/*
 * Each test starts from deleted files on a closed instance and either opens it or begins a bulk
 * operation. Teardown closes the instance if it is open and deletes the files. Tests that need no
 * files switch Storage to MemoryDatabase before opening. Keys start at 1 in every test, which the
 * assertions on key values rely on.
 */
using System;
using NUnit.Framework;
using Ninja_Database_Pro_Tests.TestClasses;
using TortaliaSoftware.NinjaDatabasePro;

namespace Ninja_Database_Pro_Tests
{
    /// <summary>
    /// Bulk operations, Flush, ReCalculateUnusedSpace, deleting by several keys and MemoryDatabase
    /// storage. File-based tests start and end with the fixture's database files deleted.
    /// </summary>
    [TestFixture]
    public class DbStorageTests
    {
        private NinjaDbPro _ninjaDbPro;

        [SetUp]
        public void Initialize()
        {
            _ninjaDbPro = new NinjaDbPro("storagedir", "storage");
            _ninjaDbPro.DeleteEntireDatabase();
        }

        [TearDown]
        public void Cleanup()
        {
            try
            {
                // Any exception from closing or deleting is swallowed, so teardown never fails a
                // test.
                if (_ninjaDbPro.IsDatabaseOpen) _ninjaDbPro.CloseDatabase();
                _ninjaDbPro.DeleteEntireDatabase();
            }
            catch (Exception)
            {
            }
        }

        [Test]
        public void CommitBulkOperationKeepsTheRows()
        {
            // The bulk operation starts on a closed database, and after the commit the database is
            // closed again, so it is reopened before counting.
            _ninjaDbPro.BeginBulkOperation();
            _ninjaDbPro.Save(new Person { Name = "Han" });
            _ninjaDbPro.Save(new Person { Name = "Leia" });
            _ninjaDbPro.CommitBulkOperation();

            Assert.IsFalse(_ninjaDbPro.IsDatabaseOpen);
            _ninjaDbPro.OpenDatabase();
            Assert.AreEqual(2, _ninjaDbPro.RowCount<Person>());
        }

        [Test]
        public void RollbackBulkOperationDropsTheRowsAndKeys()
        {
            _ninjaDbPro.OpenDatabase();
            _ninjaDbPro.Save(new Person { Name = "Han" });
            _ninjaDbPro.BeginBulkOperation();
            _ninjaDbPro.Save(new Person { Name = "Leia" });
            _ninjaDbPro.RollbackBulkOperation();

            Assert.IsFalse(_ninjaDbPro.IsDatabaseOpen);
            _ninjaDbPro.OpenDatabase();
            Assert.AreEqual(1, _ninjaDbPro.RowCount<Person>());
            // The rolled-back save's key is not used up, so the next key is still 2.
            Assert.AreEqual(2, _ninjaDbPro.GetNextPrimaryKeyValue<Person>());
        }

        [Test]
        public void FlushInABulkOperationWritesWhatIsHeld()
        {
            _ninjaDbPro.BeginBulkOperation();
            _ninjaDbPro.Save(new Person { Name = "Han" });
            _ninjaDbPro.Flush();
            // What Flush wrote is no longer held, so the rollback has nothing of it to drop.
            _ninjaDbPro.RollbackBulkOperation();

            _ninjaDbPro.OpenDatabase();
            // The flushed row is still there after the rollback and reopen.
            Assert.AreEqual("Han", _ninjaDbPro.Load<Person>(1).Name);
        }

        [Test]
        public void ReCalculateUnusedSpaceFindsTheGapOfADeletedRow()
        {
            _ninjaDbPro.Storage = new MemoryDatabase();
            _ninjaDbPro.OpenDatabase();
            _ninjaDbPro.Save(new Person { Name = "Han" });
            // The long middle row leaves a gap big enough for the short row saved after the
            // recalculation.
            Person middle = _ninjaDbPro.Save(new Person { Name = "Malcom".PadRight(500, 'm') });
            _ninjaDbPro.Save(new Person { Name = "Leia" });
            // The size is read before the delete, with all three rows written.
            long size = _ninjaDbPro.DataFileSize;
            _ninjaDbPro.Delete<Person>(middle.PersonId);

            _ninjaDbPro.ReCalculateUnusedSpace();
            _ninjaDbPro.Save(new Person { Name = "Jabba" });

            // The new row went into the gap, so the data file did not grow.
            Assert.AreEqual(size, _ninjaDbPro.DataFileSize);
        }

        [Test]
        public void ReCalculateUnusedSpaceInATransactionKeepsTheSlotOfADeletedRow()
        {
            _ninjaDbPro.Storage = new MemoryDatabase();
            _ninjaDbPro.OpenDatabase();
            _ninjaDbPro.Save(new Person { Name = "Han" });
            Person middle = _ninjaDbPro.Save(new Person { Name = "Malcom".PadRight(500, 'm') });
            _ninjaDbPro.Save(new Person { Name = "Leia" });

            _ninjaDbPro.BeginTransaction();
            _ninjaDbPro.Delete<Person>(middle.PersonId);
            _ninjaDbPro.ReCalculateUnusedSpace();
            // Were the deleted row's slot counted free, this row would overwrite it.
            _ninjaDbPro.Save(new Person { Name = "Jabba" });
            _ninjaDbPro.RollbackTransaction();

            // After the rollback the deleted row is back with its full name, so nothing overwrote
            // its slot.
            Assert.AreEqual(middle.Name, _ninjaDbPro.Load<Person>(middle.PersonId).Name);
        }

        [Test]
        public void DeleteByKeysReturnsHowManyRowsWent()
        {
            _ninjaDbPro.Storage = new MemoryDatabase();
            _ninjaDbPro.OpenDatabase();
            _ninjaDbPro.Save(new Person { Name = "Han" });
            _ninjaDbPro.Save(new Person { Name = "Leia" });
            _ninjaDbPro.Save(new Person { Name = "Luke" });

            // Key 99 has no row and is not counted, so only 2 of the 3 keys delete a row.
            Assert.AreEqual(2, _ninjaDbPro.Delete<Person>(new long[] { 1, 3, 99 }));
            Assert.AreEqual(1, _ninjaDbPro.RowCount<Person>());
            Assert.AreEqual("Leia", _ninjaDbPro.Load<Person>(2).Name);
        }

        [Test]
        public void MemoryDatabaseKeepsRowsOnlyInItsOwnInstance()
        {
            _ninjaDbPro.Storage = new MemoryDatabase();
            _ninjaDbPro.OpenDatabase();
            _ninjaDbPro.Save(new Person { Name = "Han" });
            _ninjaDbPro.CloseDatabase();

            // This instance has the same directory and name but its own MemoryDatabase, so it sees
            // none of the first instance's rows.
            NinjaDbPro other = new NinjaDbPro("storagedir", "storage") { Storage = new MemoryDatabase() };
            other.OpenDatabase();
            Assert.AreEqual(0, other.RowCount<Person>());
            other.CloseDatabase();

            // The first instance's memory storage keeps its rows across close and open.
            _ninjaDbPro.OpenDatabase();
            Assert.AreEqual("Han", _ninjaDbPro.Load<Person>(1).Name);
        }
    }
}
