/*
 * Tests indexes on a MemoryDatabase instance made per test; only the last test uses the file
 * database, whose files setup and teardown delete. Several tests save rows before adding an index,
 * showing that adding one builds it from existing rows. They then save more rows to show whether
 * the index style keeps it current. Search results are compared as sorted key lists, so keys 1, 2
 * and 3 stand for the rows in the order they were saved.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using Ninja_Database_Pro_Tests.TestClasses;
using NUnit.Framework;
using TortaliaSoftware.NinjaDatabasePro;

namespace Ninja_Database_Pro_Tests
{
    /// <summary>
    /// Tests index styles, composite, full-text and regex searches, a caller's own index, index order,
    /// lazily loaded index records and index definitions kept in the schema file.
    /// </summary>
    [TestFixture]
    public class DbIndexTests
    {
        private const string DirectoryName = "DbIndexTestsDir";
        private const string DatabaseName = "DbIndexTestsDb";
        private NinjaDbPro _db;

        [SetUp]
        public void Initialize()
        {
            new NinjaDbPro(DirectoryName, DatabaseName).DeleteEntireDatabase();
            _db = new NinjaDbPro("IndexDir", "IndexDb") { Storage = new MemoryDatabase() };
            _db.OpenDatabase();
        }

        [TearDown]
        public void Cleanup()
        {
            _db.Dispose();
            new NinjaDbPro(DirectoryName, DatabaseName).DeleteEntireDatabase();
        }

        [Test]
        public void UniqueIndexRefusesDuplicateAndKeepsNoRow()
        {
            _db.AddIndex<Customer, string>("Name", "Name", IndexStyle.Unique);
            _db.Save(new Customer { Name = "Ann" });

            Assert.Throws<NinjaDbProException>(() => _db.Save(new Customer { Name = "Ann" }));

            // The refused save leaves the table with one row, so the duplicate is not written.
            Assert.AreEqual(1, _db.RowCount<Customer>());
        }

        [Test]
        public void ManualIndexChangesOnlyOnReIndex()
        {
            _db.Save(new Customer { Name = "Ann" });
            // Adding a Manual index indexes the one existing row, and the next save is not added
            // until ReIndex.
            _db.AddIndex<Customer, string>("Name", "Name", IndexStyle.Manual);
            _db.Save(new Customer { Name = "Bob" });

            Assert.AreEqual(1, _db.CreateIndexQuery<Customer, string>("Name").Count);
            _db.ReIndex<Customer>();
            Assert.AreEqual(2, _db.CreateIndexQuery<Customer, string>("Name").Count);
        }

        [Test]
        public void CompositeIndexQueryFindsRowByValues()
        {
            _db.AddCompositeIndex<Movie>("NameVersion", new List<string> { "Name", "Version" }, IndexStyle.Dynamic);
            _db.Save(new Movie { Name = "Alien", Version = 1 });
            Movie wanted = _db.Save(new Movie { Name = "Alien", Version = 2 });
            _db.Save(new Movie { Name = "Brazil", Version = 2 });

            // Values go in the order of the property list: name, then version.
            List<CompositeIndexRecord<Movie>> found = _db.CreateCompositeIndexQuery<Movie>("NameVersion", new List<object> { "Alien", 2 });

            Assert.AreEqual(1, found.Count);
            Assert.AreEqual(wanted.Id, found[0].LazyValue.Id);
        }

        [Test]
        public void PhraseSearchMatchesWordsInOrderAndCase()
        {
            SaveCustomers("red apple pie", "Red wine", "apple juice");
            // The index is added after the rows exist and still covers them.
            _db.AddFullTextIndex<Customer>("Text", "Name");

            // Words must appear together and in order. With false only the lowercase red in row 1
            // is found, so false matches case exactly, while true below also finds Red in row 2.
            Assert.AreEqual("1", Keys(_db.SearchPhrase<Customer>("Text", "apple pie", false)));
            Assert.AreEqual("", Keys(_db.SearchPhrase<Customer>("Text", "pie apple", false)));
            Assert.AreEqual("1", Keys(_db.SearchPhrase<Customer>("Text", "red", false)));
            Assert.AreEqual("1,2", Keys(_db.SearchPhrase<Customer>("Text", "red", true)));
        }

        [Test]
        public void KeywordSearchesMatchAllOrAnyWord()
        {
            SaveCustomers("red apple pie", "Red wine", "apple juice");
            _db.AddFullTextIndex<Customer>("Text", "Name");

            // All words must appear, in any order.
            Assert.AreEqual("1", Keys(_db.SearchAllKeywords<Customer>("Text", "pie apple", false)));
            // Case-sensitive, RED matches no row; with true, row 2 matches both words.
            Assert.AreEqual("", Keys(_db.SearchAllKeywords<Customer>("Text", "RED wine", false)));
            Assert.AreEqual("2", Keys(_db.SearchAllKeywords<Customer>("Text", "RED wine", true)));
            // Any one word is enough: pie gives row 1 and juice gives row 3.
            Assert.AreEqual("1,3", Keys(_db.SearchAnyKeywords<Customer>("Text", "pie juice", false)));
            Assert.AreEqual("", Keys(_db.SearchAnyKeywords<Customer>("Text", "RED", false)));
            Assert.AreEqual("1,2", Keys(_db.SearchAnyKeywords<Customer>("Text", "RED", true)));
        }

        [Test]
        public void RegexSearchMatchesIndexedText()
        {
            SaveCustomers("Ann", "Bob", "Alan");
            _db.AddIndex<Customer, string>("Name", "Name", IndexStyle.Dynamic);

            // ^A.*n$ takes names that start with A and end with n, which are rows 1 and 3 but not
            // row 2.
            Assert.AreEqual("1,3", Keys(_db.SearchByRegex<Customer>("Name", new Regex("^A.*n$"))));
        }

        [Test]
        public void CallersIndexIsBuiltFollowedAndQueried()
        {
            _db.Save(new Person { Name = "Ann" });
            _db.Save(new Person { Name = "Alice" });
            // Added after two rows and before the third, the index covers both existing rows and
            // then follows the later save.
            _db.AddIndex(new NameLengthIndex());
            _db.Save(new Person { Name = "Bob" });

            List<SingleIndexRecord<Person, int>> found = _db.CreateIndexQuery<Person, int>("NameLength", 3);

            // The names of length 3 are in the first and third rows; the five-letter name is left
            // out.
            CollectionAssert.AreEqual(new[] { "Ann", "Bob" }, found.Select(o => o.LazyValue.Name));
        }

        [Test]
        public void RemovedIndexNoLongerExists()
        {
            _db.AddIndex<Customer, string>("Name", "Name", IndexStyle.Dynamic);
            Assert.IsTrue(_db.IndexExists<Customer>("Name"));

            _db.RemoveIndex<Customer>("Name");

            Assert.IsFalse(_db.IndexExists<Customer>("Name"));
            // GetIndex gives null for a removed index instead of throwing.
            Assert.IsNull(_db.GetIndex<Customer>("Name"));
        }

        [Test]
        public void LoadAllByIndexDescendingFollowsIndexNotKeys()
        {
            _db.Save(new Invoice { InvoiceAmount = 10M });
            _db.Save(new Invoice { InvoiceAmount = 20M });
            _db.Save(new Invoice { InvoiceAmount = 5M });
            _db.AddIndex<Invoice, decimal>("Amount", "InvoiceAmount", IndexStyle.Dynamic);

            // False gives descending index order, 20, 10, 5, unlike the key order 10, 20, 5.
            List<Invoice> invoices = _db.LoadAllByIndex<Invoice>("Amount", false);

            CollectionAssert.AreEqual(new[] { 20M, 10M, 5M }, invoices.Select(o => o.InvoiceAmount));
        }

        [Test]
        public void ClearLazyLoadedValuesMakesRecordLoadRowAgain()
        {
            _db.AddIndex<Customer, string>("Name", "Name", IndexStyle.Dynamic);
            Customer customer = _db.Save(new Customer { Name = "Ann" });
            SingleIndexRecord<Customer, string> record = _db.CreateIndexQuery<Customer, string>("Name").Single();
            Assert.AreEqual("Ann", record.LazyValue.Name);

            _db.Save(new Customer { CustomerId = customer.CustomerId, Name = "Anna" });
            // The record keeps the row it loaded first, so the update is not seen yet.
            Assert.AreEqual("Ann", record.LazyValue.Name);

            _db.ClearLazyLoadedValues();
            // After clearing, LazyValue reads the updated row.
            Assert.AreEqual("Anna", record.LazyValue.Name);
        }

        [Test]
        public void IndexDefinitionsSurviveReopenAndDynamicIndexFollowsDelete()
        {
            using (NinjaDbPro db = new NinjaDbPro(DirectoryName, DatabaseName))
            {
                db.OpenDatabase();
                db.AddIndex<Customer, string>("Name", "Name", IndexStyle.Dynamic);
                db.AddIndex<Customer, DateTime>("Created", "DateCreated", IndexStyle.Dynamic);
                // The index is removed before closing, so the reopened database is expected not to
                // have it.
                db.RemoveIndex<Customer>("Created");
                db.Save(new Customer { Name = "Bob" });
                db.Save(new Customer { Name = "Ann" });
            }

            using (NinjaDbPro db = new NinjaDbPro(DirectoryName, DatabaseName))
            {
                db.OpenDatabase();
                Assert.IsFalse(db.IndexExists<Customer>("Created"));
                // Entries come sorted by name, so the second saved name comes first, even though
                // the first saved row has key 1.
                CollectionAssert.AreEqual(new[] { "Ann", "Bob" }, db.CreateIndexQuery<Customer, string>("Name").Select(o => o.Index));

                // Key 1 is the first saved row, and the Dynamic index drops its entry.
                db.Delete<Customer>(1);

                CollectionAssert.AreEqual(new[] { "Ann" }, db.CreateIndexQuery<Customer, string>("Name").Select(o => o.Index));
            }
        }

        private void SaveCustomers(params string[] names)
        {
            foreach (string name in names)
            {
                _db.Save(new Customer { Name = name });
            }
        }

        /// <summary>
        /// The sorted primary keys of the records, joined by commas.
        /// </summary>
        private static string Keys(List<SingleIndexRecord<Customer, string>> records)
        {
            // Sorting makes the result independent of index order, and an empty list gives an
            // empty string.
            return string.Join(",", records.Select(o => o.PrimaryKey).OrderBy(o => o));
        }
    }

    /// <summary>
    /// A caller's index of people by the length of their name.
    /// </summary>
    public class NameLengthIndex : BaseSingleIndex<Person, int>
    {
        /// <summary>
        /// The Dynamic style means saves after AddIndex update this index, as the test expects.
        /// </summary>
        public NameLengthIndex()
            : base("NameLength", IndexStyle.Dynamic)
        {
        }

        public override int GetIndexValue(Person row)
        {
            // The index value is the name's character count, so the query for 3 matches
            // three-letter names.
            return row.Name.Length;
        }
    }
}
