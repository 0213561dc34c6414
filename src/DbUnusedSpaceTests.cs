/*
 * Exercises how a NinjaDbPro database reuses space freed by deletes and truncates. Each test gets
 * a fresh instance from Initialize, opens it, and saves Person records. It then deletes or resizes
 * some of them and compares DataFileSize or IndexFileSize with a figure captured earlier. Reloaded
 * records are checked field by field with CompareObjects, to show that reusing space did not
 * damage neighbouring records. Cleanup closes and deletes the database after every test, so each
 * test measures sizes from the same empty starting point.
 */
using System;
using TortaliaSoftware.CompareNetObjects;
using TortaliaSoftware.NinjaDatabasePro;
using NUnit.Framework;
using Ninja_Database_Pro_Tests.TestClasses;

namespace Ninja_Database_Pro_Tests
{
    [TestFixture]
    public class DbUnusedSpaceTests
    {
        /// <summary>
        /// Replaced by Initialize before every test and removed by Cleanup afterwards, so no test
        /// sees another test's records or file sizes.
        /// </summary>
        private NinjaDbPro _ninjaDbPro;
        /// <summary>
        /// Shared comparer: after a failed Compare, DifferencesString holds the text that the tests
        /// pass to Assert.Fail.
        /// </summary>
        private readonly CompareObjects _compareObjects = new CompareObjects();

        #region SetupAndTearDown
        [TestFixtureSetUp]
        public void TestFixtureSetup()
        {
            //****** Runs once at the start of the unit tests *****
        }

        [TestFixtureTearDown]
        public void TestFixtureTearDown()
        {
            //****** Runs once after the unit tests *****
        }

        [SetUp]
        public void Initialize()
        {
            //Runs before every unit test   
            _ninjaDbPro = new NinjaDbPro("unuseddir", "unused");
        }

        [TearDown]
        public void Cleanup()
        {
            //Runs at the end of each unit test
            try
            {
                // The database is closed only if a test left it open, and then deleted entirely.
                // Any exception is swallowed, so a cleanup error cannot turn a finished test into
                // a failure.
                if (_ninjaDbPro.IsDatabaseOpen) _ninjaDbPro.CloseDatabase();
                _ninjaDbPro.DeleteEntireDatabase();
            }
            catch (Exception)
            {
            }
        }
        #endregion
        #region Test Code
        #region Pack
        [Test]
        public void TestPackUnusedSpace()
        {
            //Prime the pump
            _ninjaDbPro.OpenDatabase();
            // Opening and closing once first means the baseline read below is taken from an
            // already created, empty database.
            _ninjaDbPro.CloseDatabase();

            //Then the index file should be empty
            _ninjaDbPro.OpenDatabase();
            // This baseline has no records saved, so it is the size the index should return to
            // after Truncate and Pack.
            long indexSize = _ninjaDbPro.IndexFileSize;

            Person p = new Person();
            p.Name = "Han";
            _ninjaDbPro.Save(p);
            // Truncate removes every Person and Pack compacts the freed space; the test expects
            // the index size after a close and reopen to equal the empty baseline.
            _ninjaDbPro.Truncate<Person>();
            _ninjaDbPro.Pack();
            _ninjaDbPro.CloseDatabase();
            _ninjaDbPro.OpenDatabase();

            Assert.AreEqual(indexSize, _ninjaDbPro.IndexFileSize);
        }

        #endregion

        #region DataFileSize
        /// <summary>
        /// Saves a short, a long and a short record, deletes the long middle one, then inserts two
        /// short records. Both inserts must fit into that freed middle gap.
        /// </summary>
        [Test]
        public void DataFileShouldNotIncreaseForAnInsertWhenThereIsDeletedSpaceInTheMiddle()
        {
            Person p = new Person();
            p.Name = "Han";

            Person p2 = new Person();
            // PadRight gives a 1024-character name, so the freed middle record is large enough for
            // several short records to fit.
            p2.Name = "Malcom".PadRight(1024, 'm');

            Person p3 = new Person();
            p3.Name = "Leia";



            _ninjaDbPro.OpenDatabase();
            _ninjaDbPro.Save(p);
            _ninjaDbPro.Save(p2);
            _ninjaDbPro.Save(p3);
            // Captured after all three saves and before the delete; the file must never exceed
            // this size in the rest of the test.
            long dataFileSize = _ninjaDbPro.DataFileSize;
            _ninjaDbPro.Delete<Person>(p2.PersonId);

            Person p4 = new Person();
            p4.Name = "Jabba";
            _ninjaDbPro.Save(p4);

            Assert.AreEqual(_ninjaDbPro.DataFileSize, dataFileSize);

            // Reloading the record stored after the gap checks that writing into the gap did not
            // overwrite it.
            Person p5 = _ninjaDbPro.Load<Person>(p3.PersonId);
            if (!_compareObjects.Compare(p3, p5)) Assert.Fail(_compareObjects.DifferencesString);

            Person p6 = _ninjaDbPro.Load<Person>(p4.PersonId);
            if (!_compareObjects.Compare(p4, p6)) Assert.Fail(_compareObjects.DifferencesString);

            //Add again
            Person p7 = new Person();
            p7.Name = "R2D2";
            // This second insert must fit into whatever part of the gap the previous insert left
            // unused.
            _ninjaDbPro.Save(p7);

            Assert.AreEqual(_ninjaDbPro.DataFileSize, dataFileSize);

            Person p8 = _ninjaDbPro.Load<Person>(p3.PersonId);
            if (!_compareObjects.Compare(p3, p8)) Assert.Fail(_compareObjects.DifferencesString);

            Person p9 = _ninjaDbPro.Load<Person>(p7.PersonId);
            if (!_compareObjects.Compare(p7, p9)) Assert.Fail(_compareObjects.DifferencesString);
        }

        /// <summary>
        /// Same layout as the insert test, but an existing record grows through an update instead
        /// of a new insert.
        /// </summary>
        [Test]
        public void DataFileShouldNotIncreaseForAnUpdateWhenThereIsDeletedSpaceInTheMiddle()
        {
            Person p = new Person();
            p.Name = "Han";

            Person p2 = new Person();
            p2.Name = "Malcom".PadRight(1024,'m');

            Person p3 = new Person();
            p3.Name = "Leia";



            _ninjaDbPro.OpenDatabase();
            _ninjaDbPro.Save(p);
            _ninjaDbPro.Save(p2);
            _ninjaDbPro.Save(p3);
            long dataFileSize = _ninjaDbPro.DataFileSize;
            _ninjaDbPro.Delete<Person>(p2.PersonId);

            // Eight characters instead of three, so the record no longer fits in its old size, yet
            // the file must not grow.
            p.Name = "Han Solo";
            _ninjaDbPro.Save(p);

            Assert.AreEqual(_ninjaDbPro.DataFileSize, dataFileSize);

            Person p4 = _ninjaDbPro.Load<Person>(p.PersonId);
            if (!_compareObjects.Compare(p, p4)) Assert.Fail(_compareObjects.DifferencesString);

            Person p5 = new Person();
            p5.Name = "Jabba";
            _ninjaDbPro.Save(p5);

            Assert.AreEqual(_ninjaDbPro.DataFileSize, dataFileSize);

            Person p6 = _ninjaDbPro.Load<Person>(p3.PersonId);
            if (!_compareObjects.Compare(p3, p6)) Assert.Fail(_compareObjects.DifferencesString);

            Person p7 = _ninjaDbPro.Load<Person>(p5.PersonId);
            if (!_compareObjects.Compare(p5, p7)) Assert.Fail(_compareObjects.DifferencesString);
        }

        /// <summary>
        /// With the last record deleted, the freed space lies after the first record; the test
        /// expects the longer update to be stored within the existing file size.
        /// </summary>
        [Test]
        public void DataFileShouldNotIncreaseForAnUpdateWhenThereIsCombinedSpaceAtEnd()
        {
            Person p = new Person();
            p.Name = "Han";

            Person p2 = new Person();
            p2.Name = "Leia";

            _ninjaDbPro.OpenDatabase();
            _ninjaDbPro.Save(p);
            _ninjaDbPro.Save(p2);
            long dataFileSize = _ninjaDbPro.DataFileSize;
            _ninjaDbPro.Delete<Person>(p2.PersonId);

            p.Name = "Han Solo";
            _ninjaDbPro.Save(p);

            Assert.AreEqual(_ninjaDbPro.DataFileSize, dataFileSize);

            Person p3 = _ninjaDbPro.Load<Person>(p.PersonId);
            if (!_compareObjects.Compare(p, p3)) Assert.Fail(_compareObjects.DifferencesString);
        }

        /// <summary>
        /// "Luke SkyWalker" is 14 characters and "Luke" is 4. Shrinking the record and then
        /// restoring the name needs exactly the space first written, so the size must never change.
        /// </summary>
        [Test]
        public void DataFileSizeShouldNotIncreaseWhenSavingBackToSameSize()
        {
            Person p = new Person();
            p.Name = "Luke SkyWalker";

            _ninjaDbPro.OpenDatabase();
            _ninjaDbPro.Save(p);
            long currentFilesize = _ninjaDbPro.DataFileSize;

            p.Name = "Luke";
            _ninjaDbPro.Save(p);
            Assert.AreEqual(currentFilesize, _ninjaDbPro.DataFileSize);

            p.Name = "Luke SkyWalker";
            _ninjaDbPro.Save(p);
            Assert.AreEqual(currentFilesize, _ninjaDbPro.DataFileSize);

            Person p2 = _ninjaDbPro.Load<Person>(p.PersonId);
            if (!_compareObjects.Compare(p, p2)) Assert.Fail(_compareObjects.DifferencesString);
        }

        [Test]
        public void DataFileShouldNotIncreaseForAnInsertWhenThereIsSpaceFromADelete()
        {
            Person p = new Person();
            p.Name = "Luke SkyWalker";

            _ninjaDbPro.OpenDatabase();
            _ninjaDbPro.Save(p);
            long currentFilesize = _ninjaDbPro.DataFileSize;

            _ninjaDbPro.Delete<Person>(p.PersonId);

            // Setting PersonId to 0 makes Save store the object as a new record; it has the same
            // 14-character name as the deleted one.
            p.PersonId = 0;
            _ninjaDbPro.Save(p);
            Assert.AreEqual(currentFilesize, _ninjaDbPro.DataFileSize);

            Person p2 = _ninjaDbPro.Load<Person>(p.PersonId);
            if (!_compareObjects.Compare(p, p2)) Assert.Fail(_compareObjects.DifferencesString);
        }

        [Test]
        public void DataFileShouldNotIncreaseForAnUpdateWhenThereIsSpaceFromADelete()
        {
            Person p = new Person();
            p.Name = "Han";

            Person p2 = new Person();
            p2.Name = "Luke Skywalker";

            _ninjaDbPro.OpenDatabase();
            _ninjaDbPro.Save(p);
            _ninjaDbPro.Save(p2);
            long currentFilesize = _ninjaDbPro.DataFileSize;

            _ninjaDbPro.Delete<Person>(p2.PersonId);

            // "Han Solo" (8 characters) is longer than "Han" but shorter than the deleted
            // 14-character name, so the grown record can fit in the freed space.
            p.Name = "Han Solo";           
            _ninjaDbPro.Save(p);
            Assert.AreEqual(currentFilesize, _ninjaDbPro.DataFileSize);

            Person p3 = _ninjaDbPro.Load<Person>(p.PersonId);
            if (!_compareObjects.Compare(p, p3)) Assert.Fail(_compareObjects.DifferencesString);
        }

        [Test]
        public void DataFileShouldIncreaseForAnUpdateWhenThereIsNotEnoughSpaceFromADelete()
        {
            Person p = new Person();
            p.Name = "Han";

            Person p2 = new Person();
            p2.Name = "Leia";

            _ninjaDbPro.OpenDatabase();
            _ninjaDbPro.Save(p);
            _ninjaDbPro.Save(p2);
            long currentFilesize = _ninjaDbPro.DataFileSize;

            _ninjaDbPro.Delete<Person>(p2.PersonId);

            // PadRight makes a 200-character name, far beyond the 3 + 4 characters of existing
            // records, so the file has to grow.
            p.Name = "Han Solo".PadRight(200,'x');
            _ninjaDbPro.Save(p);
            Assert.Greater(_ninjaDbPro.DataFileSize, currentFilesize);

            Person p3 = _ninjaDbPro.Load<Person>(p.PersonId);

            if (!_compareObjects.Compare(p, p3)) Assert.Fail(_compareObjects.DifferencesString);
        }

        [Test]
        public void DataFileShouldIncreaseForAnInsertWhenThereIsNotEnoughSpaceFromADelete()
        {
            Person p = new Person();
            p.Name = "Han Solo";

            Person p2 = new Person();
            p2.Name = "Luke Skywalker";

            _ninjaDbPro.OpenDatabase();
            _ninjaDbPro.Save(p);

            long currentFilesize = _ninjaDbPro.DataFileSize;

            _ninjaDbPro.Delete<Person>(p.PersonId);

            // A 14-character name cannot fit where an 8-character record was freed, so this insert
            // must extend the file.
            _ninjaDbPro.Save(p2);
            Assert.Greater(_ninjaDbPro.DataFileSize, currentFilesize);

            Person p3 = _ninjaDbPro.Load<Person>(p2.PersonId);

            if (!_compareObjects.Compare(p2, p3)) Assert.Fail(_compareObjects.DifferencesString);
        }

        [Test]
        public void DataFileShouldNotIncreaseForAnInsertWhenThereIsSpaceFromADeleteAtTheBeginning()
        {
            Person p = new Person();
            p.Name = "Luke SkyWalker";

            Person p2 = new Person();
            p2.Name = "C3PO";

            _ninjaDbPro.OpenDatabase();
            _ninjaDbPro.Save(p);
            _ninjaDbPro.Save(p2);
            long currentFilesize = _ninjaDbPro.DataFileSize;

            // The freed space is now at the start of the file, ahead of the record that remains.
            _ninjaDbPro.Delete<Person>(p.PersonId);

            p.PersonId = 0;
            _ninjaDbPro.Save(p);
            Assert.AreEqual(currentFilesize, _ninjaDbPro.DataFileSize);

            Person p3 = _ninjaDbPro.Load<Person>(p.PersonId);
            if (!_compareObjects.Compare(p, p3)) Assert.Fail(_compareObjects.DifferencesString);
        }

        [Test]
        public void DataFileShouldNotIncreaseForAnUpdateWhenThereIsSpaceFromADeleteInTheMiddle()
        {
            Person p = new Person();
            p.Name = "Han";

            Person p2 = new Person();
            p2.Name = "Luke Skywalker";

            Person p3 = new Person();
            p3.Name = "C3PO";

            _ninjaDbPro.OpenDatabase();
            _ninjaDbPro.Save(p);
            _ninjaDbPro.Save(p2);
            _ninjaDbPro.Save(p3);
            long currentFilesize = _ninjaDbPro.DataFileSize;

            _ninjaDbPro.Delete<Person>(p2.PersonId);

            // The name grows from 3 to 8 characters, with the 14-character gap just after it; the
            // file size must stay unchanged.
            p.Name = "Han Solo";
            _ninjaDbPro.Save(p);
            Assert.AreEqual(currentFilesize, _ninjaDbPro.DataFileSize);

            Person p4 = _ninjaDbPro.Load<Person>(p.PersonId);
            if (!_compareObjects.Compare(p, p4)) Assert.Fail(_compareObjects.DifferencesString);
        }
        /// <summary>
        /// Deletes both records in save order and reinserts the smaller one first. Each record must
        /// land in a freed slot, so the total size stays the same.
        /// </summary>
        [Test]
        public void PerfectFitSmallerFirst()
        {
            Person p = new Person();
            p.Name = "Han Solo";

            Person p2 = new Person();
            p2.Name = "Luke Skywalker";

            _ninjaDbPro.OpenDatabase();
            _ninjaDbPro.Save(p);
            _ninjaDbPro.Save(p2);
            long currentFilesize = _ninjaDbPro.DataFileSize;

            _ninjaDbPro.Delete<Person>(p.PersonId);
            _ninjaDbPro.Delete<Person>(p2.PersonId);

            p.PersonId = 0;
            p2.PersonId = 0;

            _ninjaDbPro.Save(p);
            _ninjaDbPro.Save(p2);
            Assert.AreEqual(currentFilesize, _ninjaDbPro.DataFileSize);

            Person p3 = _ninjaDbPro.Load<Person>(p.PersonId);
            if (!_compareObjects.Compare(p, p3)) Assert.Fail(_compareObjects.DifferencesString);

            Person p4 = _ninjaDbPro.Load<Person>(p2.PersonId);
            if (!_compareObjects.Compare(p2, p4)) Assert.Fail(_compareObjects.DifferencesString);
        }
        /// <summary>
        /// Same as the previous test, but the records are deleted in reverse order, so the freed
        /// space is released larger record first.
        /// </summary>
        [Test]
        public void PerfectFitSmallerSecond()
        {
            Person p = new Person();
            p.Name = "Han Solo";

            Person p2 = new Person();
            p2.Name = "Luke Skywalker";

            _ninjaDbPro.OpenDatabase();
            _ninjaDbPro.Save(p);
            _ninjaDbPro.Save(p2);
            long currentFilesize = _ninjaDbPro.DataFileSize;

            _ninjaDbPro.Delete<Person>(p2.PersonId);
            _ninjaDbPro.Delete<Person>(p.PersonId);
            

            p.PersonId = 0;
            p2.PersonId = 0;

            _ninjaDbPro.Save(p);
            _ninjaDbPro.Save(p2);
            Assert.AreEqual(currentFilesize, _ninjaDbPro.DataFileSize);

            Person p3 = _ninjaDbPro.Load<Person>(p.PersonId);
            if (!_compareObjects.Compare(p, p3)) Assert.Fail(_compareObjects.DifferencesString);

            Person p4 = _ninjaDbPro.Load<Person>(p2.PersonId);
            if (!_compareObjects.Compare(p2, p4)) Assert.Fail(_compareObjects.DifferencesString);
        }

        #endregion

        #endregion
    }
}
