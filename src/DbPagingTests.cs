/*
 * NUnit tests of NinjaDbPro paging, by storage order with LoadPage and by a unique DateCreated
 * index with LoadPageByIndex, plus a timing run over 10,000 records. Each paging test saves two
 * Persons whose DateCreated values are one millisecond apart. It then reads pages of size 1 in
 * both directions and compares each page's single item with CompareObjects. Initialize opens the
 * database before each test, and Cleanup closes and deletes it, discarding any exception.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using TortaliaSoftware.CompareNetObjects;
using TortaliaSoftware.NinjaDatabasePro;
using Ninja_Database_Pro_Tests.TestClasses;
using NUnit.Framework;

namespace Ninja_Database_Pro_Tests
{
    [TestFixture]
    public class DbPagingTests
    {
        /// <summary>
        /// Recreated and opened in Initialize for every test; the tests use it without opening it
        /// again.
        /// </summary>
        private NinjaDbPro _ninjaDbPro;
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

            _ninjaDbPro = new NinjaDbPro("PagingDir", "PagingDb");
            _ninjaDbPro.OpenDatabase();
            // Caps the differences collected into DifferencesString at 10, so a failed comparison
            // reports several mismatched members.
            _compareObjects.MaxDifferences = 10;

        }

        [TearDown]
        public void Cleanup()
        {

            // Exceptions from closing or deleting are swallowed so teardown itself never reports a
            // failure.
            try
            {
                if (_ninjaDbPro.IsDatabaseOpen)
                    _ninjaDbPro.CloseDatabase();

                _ninjaDbPro.DeleteEntireDatabase();
            }
            catch (Exception)
            {
            }
        }


        [Test]
        public void TestPagingAscending()
        {
            var list = new List<Person>();

            var person1 = new Person();
            // person1 is saved first and is also 1 ms earlier, so save order and date order agree
            // here.
            person1.DateCreated = DateTime.Today.AddMilliseconds(-1);
            person1.Name = "Sam1";
            list.Add(person1);

            var person2 = new Person();
            person2.DateCreated = DateTime.Today;
            person2.Name = "Sam2";
            list.Add(person2);

            _ninjaDbPro.Save(list);

            // As used here the arguments are page number starting at 1, page size and an ascending
            // flag: page 1 of size 1 holds the first saved Person and page 2 the second.
            var result1 = _ninjaDbPro.LoadPage<Person>(1, 1, true);

            Assert.AreEqual(1, result1.Count);

            if (!_compareObjects.Compare(result1[0], person1))
                Assert.Fail(_compareObjects.DifferencesString);

            var result2 = _ninjaDbPro.LoadPage<Person>(2, 1, true);

            Assert.AreEqual(1, result2.Count);

            if (!_compareObjects.Compare(result2[0], person2))
                Assert.Fail(_compareObjects.DifferencesString);

            _ninjaDbPro.CloseDatabase();
        }


        [Test]
        public void TestPagingDescending()
        {
            var list = new List<Person>();

            var person1 = new Person();
            person1.DateCreated = DateTime.Today.AddMilliseconds(-1);
            person1.Name = "Sam1";
            list.Add(person1);

            var person2 = new Person();
            person2.DateCreated = DateTime.Today;
            person2.Name = "Sam2";
            list.Add(person2);

            _ninjaDbPro.Save(list);

            // With the flag false the order reverses, so page 1 holds person2 and page 2 holds
            // person1.
            var result1 = _ninjaDbPro.LoadPage<Person>(1, 1, false);

            Assert.AreEqual(1, result1.Count);

            if (!_compareObjects.Compare(result1[0], person2))
                Assert.Fail(_compareObjects.DifferencesString);


            var result2 = _ninjaDbPro.LoadPage<Person>(2, 1, false);

            Assert.AreEqual(1, result2.Count);

            if (!_compareObjects.Compare(result2[0], person1))
                Assert.Fail(_compareObjects.DifferencesString);

            _ninjaDbPro.CloseDatabase();
        }



        [Test]
        public void TestIndexPagingAscending()
        {
            // A unique index named "DateCreated" over the DateCreated member, added before the
            // Saves below; the 1 ms gap between the two dates keeps the values distinct.
            _ninjaDbPro.AddIndex<Person, DateTime>("DateCreated", "DateCreated", IndexStyle.Unique);

            var list = new List<Person>();

            // Here person1 is saved first but dated 1 ms later, so index order (person2, then
            // person1) differs from save order, and the checks below can only pass if the index
            // decides the order.
            var person1 = new Person();
            person1.DateCreated = DateTime.Today;
            person1.Name = "Sam1";
            list.Add(person1);

            var person2 = new Person();
            person2.DateCreated = DateTime.Today.AddMilliseconds(-1);
            person2.Name = "Sam2";
            list.Add(person2);

            _ninjaDbPro.Save(list);

            // Pages by the index name rather than by storage order; ascending puts the earlier
            // date, person2, on page 1.
            var result1 = _ninjaDbPro.LoadPageByIndex<Person>("DateCreated", 1, 1, true);

            Assert.AreEqual(1, result1.Count);

            if (!_compareObjects.Compare(result1[0], person2))
                Assert.Fail(_compareObjects.DifferencesString);

            var result2 = _ninjaDbPro.LoadPageByIndex<Person>("DateCreated", 2, 1, true);

            Assert.AreEqual(1, result2.Count);

            if (!_compareObjects.Compare(result2[0], person1))
                Assert.Fail(_compareObjects.DifferencesString);

            _ninjaDbPro.CloseDatabase();
        }



        [Test]
        public void TestIndexPagingDescending()
        {
            _ninjaDbPro.AddIndex<Person, DateTime>("DateCreated", "DateCreated", IndexStyle.Unique);

            var list = new List<Person>();

            var person1 = new Person();
            person1.DateCreated = DateTime.Today;
            person1.Name = "Sam1";
            list.Add(person1);

            var person2 = new Person();
            person2.DateCreated = DateTime.Today.AddMilliseconds(-1);
            person2.Name = "Sam2";
            list.Add(person2);

            _ninjaDbPro.Save(list);

            // Descending index order puts the later date, person1, on page 1 and person2 on page
            // 2.
            var result1 = _ninjaDbPro.LoadPageByIndex<Person>("DateCreated", 1, 1, false);

            Assert.AreEqual(1, result1.Count);

            if (!_compareObjects.Compare(result1[0], person1))
                Assert.Fail(_compareObjects.DifferencesString);

            var result2 = _ninjaDbPro.LoadPageByIndex<Person>("DateCreated", 2, 1, false);

            Assert.AreEqual(1, result2.Count);

            if (!_compareObjects.Compare(result2[0], person2))
                Assert.Fail(_compareObjects.DifferencesString);


            _ninjaDbPro.CloseDatabase();
        }


        [Test]
        public void CreateTenThousandAndPage25()
        {
            // Each Person is saved with its own call; DateTime.Now can repeat between iterations,
            // and no index exists in this test, so repeated dates do no harm.
            for (var i = 1; i <= 10000; i++)
            {
                var person = new Person();
                person.DateCreated = DateTime.Now;
                person.Name = "Sam" + i;
                _ninjaDbPro.Save(person);
            }

            var st = new Stopwatch();
            st.Start();
            // Timed so the full load can be compared with the single page below; neither result is
            // asserted.
            var allPeople = _ninjaDbPro.LoadAll<Person>();
            st.Stop();

            Console.WriteLine("Load All {0}ms", st.ElapsedMilliseconds);

            st.Restart();
            // Page 200 of size 25 covers records 4,976 to 5,000 (200 × 25 = 5,000), a page in the
            // middle of the 10,000 saved.
            var page = _ninjaDbPro.LoadPage<Person>(200, 25, true);
            st.Stop();
            Console.WriteLine("Load Page {0}ms", st.ElapsedMilliseconds);

            _ninjaDbPro.CloseDatabase();
        }
    }
}
