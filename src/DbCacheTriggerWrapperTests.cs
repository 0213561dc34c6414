/*
 * Tests row caching, save and delete triggers, and the static wrapper against one file database
 * that setup deletes and reopens, so keys start from 1 in each test. The cache tests write through
 * a second instance on the same files, which leaves this instance's cached copy stale. A load that
 * still returns the old name proves the row came from the cache. Trigger tests attach a
 * LoggingTrigger and compare its ordered log, and the wrapper test runs on MemoryDatabase storage.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Ninja_Database_Pro_Tests.TestClasses;
using NUnit.Framework;
using TortaliaSoftware.NinjaDatabasePro;
using TortaliaSoftware.NinjaDatabasePro.Static;

namespace Ninja_Database_Pro_Tests
{
    /// <summary>
    /// The row cache, triggers and the static wrapper.
    /// </summary>
    [TestFixture]
    public class DbCacheTriggerWrapperTests
    {
        private const string DirectoryName = "CacheTriggerDir";
        private const string DatabaseName = "CacheTriggerDb";

        private NinjaDbPro _ninjaDbPro;

        [SetUp]
        public void Initialize()
        {
            _ninjaDbPro = new NinjaDbPro(DirectoryName, DatabaseName);
            _ninjaDbPro.DeleteEntireDatabase();
            _ninjaDbPro.OpenDatabase();
        }

        [TearDown]
        public void Cleanup()
        {
            _ninjaDbPro.Dispose();
            _ninjaDbPro.DeleteEntireDatabase();
        }

        [Test]
        public void CachedRowIsServedUntilItExpiresAndDroppedOnSave()
        {
            _ninjaDbPro.MaxCacheSize = 1000000;
            // A 500 ms expiry with a large cache means the only thing that should make later loads
            // miss is time, which the 600 ms sleep below goes past.
            _ninjaDbPro.CacheExpirationTime = TimeSpan.FromMilliseconds(500);
            long key = SaveAndFlush("Old1");
            Assert.AreEqual("Old1", _ninjaDbPro.Load<Person>(key).Name);

            // New2 has the same length as Old1, as RenameOnDisk needs.
            RenameOnDisk(key, "New2");
            Assert.AreEqual("Old1", _ninjaDbPro.Load<Person>(key).Name, "served from the cache");
            Thread.Sleep(600);
            Assert.AreEqual("New2", _ninjaDbPro.Load<Person>(key).Name, "expired");

            // Saving with the key set replaces the row through this instance and is expected to
            // drop the cached copy, so the next load sees Own3 at once.
            _ninjaDbPro.Save(new Person { PersonId = key, Name = "Own3" });
            Assert.AreEqual("Own3", _ninjaDbPro.Load<Person>(key).Name, "dropped on save");
        }

        [Test]
        public void CacheDropsOldestRowBeyondMaxCacheSize()
        {
            string padding = new string('x', 1000);
            // Each name is over 1000 characters, and the test expects a 1500 limit to hold only
            // one of the two rows, so loading the second drops the first.
            _ninjaDbPro.MaxCacheSize = 1500;
            long first = SaveAndFlush("Old1" + padding);
            long second = SaveAndFlush("Old2" + padding);
            _ninjaDbPro.Load<Person>(first);
            _ninjaDbPro.Load<Person>(second);

            RenameOnDisk(first, "New1" + padding);
            RenameOnDisk(second, "New2" + padding);

            // The second row is still cached and shows its old name, while the dropped first row
            // is read from disk with its new one.
            Assert.AreEqual("Old2" + padding, _ninjaDbPro.Load<Person>(second).Name);
            Assert.AreEqual("New1" + padding, _ninjaDbPro.Load<Person>(first).Name);
        }

        [Test]
        public void ZeroMaxCacheSizeKeepsNothing()
        {
            _ninjaDbPro.MaxCacheSize = 0;
            long key = SaveAndFlush("Old1");
            _ninjaDbPro.Load<Person>(key);

            RenameOnDisk(key, "New2");

            // With a zero limit the earlier load cached nothing, so this load reads the renamed
            // row.
            Assert.AreEqual("New2", _ninjaDbPro.Load<Person>(key).Name);
        }

        [Test]
        public void ThrowingBeforeSaveCancelsTheSave()
        {
            _ninjaDbPro.Triggers.Add(new LoggingTrigger { ThrowOn = "BeforeSave" });

            Assert.Throws<InvalidOperationException>(() => _ninjaDbPro.Save(new Person { Name = "No" }));
            // The exception from BeforeSave reaches the caller and no row is written.
            Assert.AreEqual(0, _ninjaDbPro.RowCount<Person>());
        }

        [Test]
        public void SaveTriggersSeeTheRowAndAfterSaveSeesItsKey()
        {
            LoggingTrigger trigger = new LoggingTrigger();
            _ninjaDbPro.Triggers.Add(trigger);

            _ninjaDbPro.Save(new Person { Name = "Ann" });

            // BeforeSave sees key 0 because no key is set yet, and AfterSave sees 1, the first key
            // of the emptied database.
            CollectionAssert.AreEqual(new[] { "BeforeSave Ann 0", "AfterSave Ann 1" }, trigger.Log);
        }

        [Test]
        public void DeleteByKeyCallsDeleteTriggersWithTheRow()
        {
            // The trigger is added after the save, so only the delete calls are logged.
            long key = _ninjaDbPro.Save(new Person { Name = "Ann" }).PersonId;
            LoggingTrigger trigger = new LoggingTrigger();
            _ninjaDbPro.Triggers.Add(trigger);

            _ninjaDbPro.Delete<Person>(key);

            // Deleting by key alone still hands the triggers the full row, name included.
            CollectionAssert.AreEqual(new[] { "BeforeDelete Ann 1", "AfterDelete Ann 1" }, trigger.Log);
        }

        [Test]
        public void ThrowingBeforeDeleteCancelsTheDelete()
        {
            Person person = _ninjaDbPro.Save(new Person { Name = "Ann" });
            _ninjaDbPro.Triggers.Add(new LoggingTrigger { ThrowOn = "BeforeDelete" });

            Assert.Throws<InvalidOperationException>(() => _ninjaDbPro.Delete(person));
            Assert.AreEqual("Ann", _ninjaDbPro.Load<Person>(person.PersonId).Name);
        }

        [Test]
        public void StaticWrapperSavesLoadsAndQueries()
        {
            NinjaDbProStaticWrapper.Setup("WrapperDir", "WrapperDb");
            try
            {
                // Storage is set after Setup and before OpenDatabase, so the wrapper runs on
                // memory storage in this test.
                NinjaDbProStaticWrapper.Storage = new MemoryDatabase();
                NinjaDbProStaticWrapper.OpenDatabase();
                long key = NinjaDbProStaticWrapper.Save(new Person { Name = "Ann" }).PersonId;
                NinjaDbProStaticWrapper.Save(new Person { Name = "Bob" });

                Assert.AreEqual("Ann", NinjaDbProStaticWrapper.Load<Person>(key).Name);
                // Keys rise with each save, so the only row with a key above the first is the
                // second one.
                CollectionAssert.AreEqual(new[] { "Bob" }, NinjaDbProStaticWrapper.CreateObjectQuery<Person>().Where(o => o.PersonId > key).Select(o => o.Name));
                NinjaDbProStaticWrapper.CloseDatabase();
                Assert.IsFalse(NinjaDbProStaticWrapper.IsDatabaseOpen);
            }
            finally
            {
                // The wrapper is static, so it is disposed in finally even when an assertion
                // fails.
                NinjaDbProStaticWrapper.Dispose();
            }
        }

        /// <summary>
        /// Inserts a person and flushes, so that a second instance on the same files sees it.
        /// </summary>
        private long SaveAndFlush(string name)
        {
            long key = _ninjaDbPro.Save(new Person { Name = name }).PersonId;
            _ninjaDbPro.Flush();
            return key;
        }

        /// <summary>
        /// Renames a person through a second instance on the same files. The new name has the old
        /// one's length, so the row is rewritten in its own slot.
        /// </summary>
        private static void RenameOnDisk(long key, string name)
        {
            using (NinjaDbPro other = new NinjaDbPro(DirectoryName, DatabaseName))
            {
                other.OpenDatabase();
                // Saving with an existing key replaces that row's name in the shared files.
                other.Save(new Person { PersonId = key, Name = name });
            }
        }

        /// <summary>
        /// Logs each call with the person's name and key, and throws from the call named ThrowOn.
        /// </summary>
        private class LoggingTrigger : ITrigger
        {
            public readonly List<string> Log = new List<string>();

            public string ThrowOn { get; set; }

            public void BeforeSave(object row)
            {
                Call("BeforeSave", row);
            }

            public void AfterSave(object row)
            {
                Call("AfterSave", row);
            }

            public void BeforeDelete(object row)
            {
                Call("BeforeDelete", row);
            }

            public void AfterDelete(object row)
            {
                Call("AfterDelete", row);
            }

            private void Call(string name, object row)
            {
                // The throw comes before logging, so a call that throws leaves no entry.
                if (name == ThrowOn)
                {
                    throw new InvalidOperationException(name);
                }
                // The cast to Person means this trigger works only for tables of that type.
                Log.Add(name + " " + ((Person)row).Name + " " + ((Person)row).PersonId);
            }
        }
    }
}
