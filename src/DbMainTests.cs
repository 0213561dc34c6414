/*
 * NUnit fixture that drives the NinjaDbPro object database end to end: opening and closing, saving
 * object graphs with generated primary keys, loading, deleting, truncating and packing, indexes,
 * LINQ queries, storage formats, backups and schema export. Before each test Initialize puts a
 * fresh, unopened instance on MyDirectory/MyDatabase into the shared _ninjaDbPro field. After each
 * test Cleanup closes that instance if it is open and deletes its database and the
 * InvoiceDirectory one, ignoring any exception. Most tests open the field, save objects, read them
 * back and compare them member by member with the shared CompareObjects instance. Other tests
 * build their own NinjaDbPro on a separate directory or on MemoryDatabase storage, and Cleanup
 * does not reach those. Expected failures are checked either with ExpectedException or with a
 * try/catch that sets a flag which is asserted afterwards.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using TortaliaSoftware.CompareNetObjects;
using TortaliaSoftware.NinjaDatabasePro;
using Ninja_Database_Pro_Tests.TestClasses;
using NUnit.Framework;
using TortaliaSoftware.Serialization;
using System.Collections.ObjectModel;

namespace Ninja_Database_Pro_Tests
{
    /// <summary>
    /// Test case for the Silverlight library.
    /// Be sure this test still passes after you add/modify/remove functionality.  It also provides sample code.
    /// </summary>
    [TestFixture(Description = "Tests for ninjaDbPro")]
    public class DbMainTests
    {
        #region Members

        /// <summary>
        /// Data file size of an empty, newly opened database. DataFileSizeTest asserts it right
        /// after opening, and DeleteEntireDatabaseTest asserts that deleting the database and
        /// reopening it brings the file back to this size.
        /// </summary>
        const int BASE_DATA_FILE_SIZE = 8;
        /// <summary>
        /// Index file size of an empty, newly opened database. IndexFileSizeTest checks it after
        /// opening, and DeleteEntireDatabaseTest checks it again after the database is deleted and
        /// reopened.
        /// </summary>
        const int BASE_INDEX_FILE_SIZE = 22;

        /// <summary>
        /// Deep comparer shared by the round-trip tests. When Compare returns false, its
        /// DifferencesString goes into Assert.Fail or an exception, so the failure message names
        /// the members that differ rather than just reporting a mismatch.
        /// </summary>
        private readonly CompareObjects _compareObjects = new CompareObjects();
        /// <summary>
        /// The database most tests use. Initialize replaces it before every test and Cleanup works
        /// on whatever instance it holds afterwards. A test that assigns a new instance to it
        /// therefore hands that instance to Cleanup, and the replaced one is not touched again.
        /// </summary>
        private NinjaDbPro _ninjaDbPro;

        #endregion

        #region Initialize & Cleanup Tests

        /// <summary>
        /// Called once before the fixture tests
        /// </summary>
        [TestFixtureSetUp]
        public void TestFixtureSetup()
        {
        }

        /// <summary>
        /// Called once after all the fixture tests complete
        /// </summary>
        [TestFixtureTearDown]
        public void TestFixtureTearDown()
        {
        }

        /// <summary>
        /// Runs before every test. It gives each test its own unopened instance, so the test
        /// decides when to open it and can change Storage first, since Storage cannot be set while
        /// the database is open.
        /// </summary>
        [SetUp]
        public void Initialize()
        {
            _ninjaDbPro = new NinjaDbPro("MyDirectory", "MyDatabase");
            // Caps the differences CompareObjects collects at ten, which keeps DifferencesString
            // readable when a loaded graph differs in many members.
            _compareObjects.MaxDifferences = 10;
        }

        /// <summary>
        /// Runs after every test, including failed ones, so the next test that uses MyDirectory
        /// starts from a database with no records.
        /// </summary>
        [TearDown]
        public void Cleanup()
        {
            // Everything here sits inside one catch-all. Any exception from closing or deleting,
            // for example on an instance a test has already disposed, is swallowed, so cleanup
            // cannot turn a passing test into a failure.
            try
            {
                // The database must be closed before it is deleted.
                // DeleteEntireDatabaseWhileOpenTest expects deleting an open database to throw
                // NinjaDbProException.
                if (_ninjaDbPro.IsDatabaseOpen)
                {
                    _ninjaDbPro.CloseDatabase();
                }

                _ninjaDbPro.DeleteEntireDatabase();

                // LinqExampleWithAmountField writes to InvoiceDirectory through its own local
                // instance, which the field never refers to. A temporary instance on the same
                // directory and name is built here only to delete those files, and the using block
                // disposes it afterwards.
                using (NinjaDbPro _ninjaDbPro2 = new NinjaDbPro("InvoiceDirectory", "InvoiceDatabase"))
                {
                    if (_ninjaDbPro2.IsDatabaseOpen)
                    {
                        _ninjaDbPro2.CloseDatabase();
                    }

                    _ninjaDbPro2.DeleteEntireDatabase();
                }
            }
            catch (Exception)
            {
                //No op
            }
        }

        #endregion

        #region Ninja DB Pro Test Functions

        /// <summary>
        /// Saves two invoices under a Dynamic decimal index on InvoiceAmount, then filters the
        /// index entries for amounts above 20. The amounts are 0.01 + 12.98 = 12.99 and 0.01 +
        /// 29.94 = 29.95, so only the second invoice passes the filter and 29.95 is printed. The
        /// test asserts nothing else.
        /// </summary>
        [Test()]
        public void LinqExampleWithAmountField()
        {
            // This local hides the field of the same name, so the field's instance stays unopened
            // for the whole test, and Cleanup reaches these files only through its
            // InvoiceDirectory step.
            NinjaDbPro _ninjaDbPro = new NinjaDbPro("InvoiceDirectory", "InvoiceDatabase");
            _ninjaDbPro.OpenDatabase();

            // The index is added before any Invoice exists, so both of the following saves are
            // made with the index already in place.
            _ninjaDbPro.AddIndex<Invoice, decimal>("AmountIndex", "InvoiceAmount", IndexStyle.Dynamic);

            Invoice invoice1 = new Invoice();
            invoice1.InvoiceAmount = .01M + 12.98M;

            _ninjaDbPro.Save(invoice1);

            Invoice invoice2 = new Invoice();
            invoice2.InvoiceAmount = .01M + 29.94M;

            _ninjaDbPro.Save(invoice2);

            // CreateIndexQuery returns a List of SingleIndexRecord entries, as
            // IndexOutOfMemoryErrorTest shows. The Where is therefore ordinary LINQ over those
            // entries, testing each entry's Index, which holds the indexed amount.
            IEnumerable<SingleIndexRecord<Invoice, decimal>> result = _ninjaDbPro.CreateIndexQuery<Invoice, decimal>("AmountIndex").Where(o => o.Index > 20M);

            foreach (SingleIndexRecord<Invoice, decimal> record in result)
            {
                // Each matching invoice is reached through the entry's LazyValue rather than
                // through a separate Load call.
                Console.WriteLine(record.LazyValue.InvoiceAmount);
            }

            _ninjaDbPro.CloseDatabase();
        }

        /// <summary>
        /// Saves 1000 customers named "Customer 1" to "Customer 1000" under a Manual string index
        /// on Name, then closes. A second instance reopens the same files and reads the index back
        /// as a list. There is no assertion: the test passes if writing and reopening a 1000-entry
        /// index completes without an exception.
        /// </summary>
        [Test()]
        public void IndexOutOfMemoryErrorTest()
        {
            NinjaDbPro _ninjaDbPro = new NinjaDbPro("IndexOutOfMemory", "IndexOutOfMemoryDatabase");
            // Deleting before opening makes the loop's 1000 customers the only ones in the
            // database. Cleanup never deletes the IndexOutOfMemory directory, so without this step
            // earlier runs would add to the count.
            _ninjaDbPro.DeleteEntireDatabase();
            _ninjaDbPro.OpenDatabase();

            _ninjaDbPro.AddIndex<Customer, string>("CustomerNameIndex", "Name", IndexStyle.Manual);

            for (int i = 1; i <= 1000; i++)
            {
                Customer cust = new Customer();
                cust.Name = "Customer " + i;
                _ninjaDbPro.Save(cust);
            }

            _ninjaDbPro.CloseDatabase();

            // A separate instance, rather than reopening the first one, makes the index come only
            // from what the close wrote to the files.
            NinjaDbPro _ninjaDbPro2 = new NinjaDbPro("IndexOutOfMemory", "IndexOutOfMemoryDatabase");
            _ninjaDbPro2.OpenDatabase();
            List<SingleIndexRecord<Customer, string>> customerIndex = _ninjaDbPro2.CreateIndexQuery<Customer, string>("CustomerNameIndex");
            IEnumerable<Customer> customers = customerIndex.Select(i => i.LazyValue);
            _ninjaDbPro2.CloseDatabase();
        }

        /// <summary>
        /// See if Ninja DB Pro handles a corrupted encrypted file
        /// </summary>
        [Test]
        [Ignore("Needs a corrupted encrypted database file that is not shipped")]
        public void CorruptedEncryptedDatabaseTest()
        {
            const string directory = "TestDatabases";
            const string name = "Tagebuch";
            const string password = "YOUR_PASSWORD";
            const string salt = "YOUR_SALT";

            // All four settings go into the object initializer so they are in place before
            // OpenDatabase runs. Storage in particular cannot be changed once the database is
            // open, as CannotSetStorageWhileDatabaseIsOpen expects.
            NinjaDbPro ninjaDbPro = new NinjaDbPro(directory, name)
            {
                Storage = new FileDatabase(),
                DataFormat = EncodingFormat.CompressEncrypted,
                EncryptionPassword = password,
                EncryptionSalt = salt,
            };
            ninjaDbPro.OpenDatabase();
        }

        /// <summary>
        /// In other test you close early on
        /// Insert A and B.  A is disposed.  Pack called.  A has same primary key as B.  A load again and it's still B.
        /// </summary>
        [Test]
        public void TestPackAfterForgettingToCloseDatabase()
        {
            // The first instance is disposed without CloseDatabase, and a second instance on
            // PackDir reopens the same files and saves another person. Each person must end up
            // with its own primary key across that Dispose. Otherwise loading the first key after
            // Pack would return the second person, and the comparison would fail.
            NinjaDbPro _ninjaDbPro = new NinjaDbPro("PackDir", "PackDb");
            // Starting from an empty PackDir makes the first person receive the first key of the
            // Person table.
            _ninjaDbPro.DeleteEntireDatabase();
            _ninjaDbPro.OpenDatabase();

            Person obama = new Person();
            obama.Name = "Luke Skywalker";

            _ninjaDbPro.Save(obama);
            // Dispose stands in for the missing close here. The reopened instance is expected to
            // find both the first record and the key counter as Dispose left them.
            _ninjaDbPro.Dispose();


            _ninjaDbPro = new NinjaDbPro("PackDir", "PackDb");
            _ninjaDbPro.OpenDatabase();

            Person bush = new Person();
            bush.Name = "Han Solo";

            _ninjaDbPro.Save(bush);

            // Pack runs while both records are live, so it must move or keep them without mixing
            // them up. Both are loaded and compared right after it.
            _ninjaDbPro.Pack();


            Person obama2 = _ninjaDbPro.Load<Person>(obama.PersonId);
            if (!_compareObjects.Compare(obama2, obama)) Assert.Fail(_compareObjects.DifferencesString);

            Person bush2 = _ninjaDbPro.Load<Person>(bush.PersonId);
            if (!_compareObjects.Compare(bush2, bush)) Assert.Fail(_compareObjects.DifferencesString);
            _ninjaDbPro.CloseDatabase();

        }

        [Test()]
        public void ChildIList()
        {
            // Two restaurants share waiter w1, and the second restaurant also has w3. w3 has the
            // same name as w1 but is a separate object. The restaurants are saved, then the three
            // waiters are saved again as their own list. After reopening, the test expects three
            // waiters in total and two in each restaurant.
            NinjaDbPro _ninjaDbPro = new NinjaDbPro("SharedDir", "SharedDb");
            _ninjaDbPro.DeleteEntireDatabase();
            _ninjaDbPro.OpenDatabase();

            var restaurants = new List<Restaurant>();

            Restaurant r1 = new Restaurant();
            r1.Name = "McDonalds";
            r1.Waiters = new List<Waiter>();

            Waiter w1 = new Waiter();
            w1.Name = "Mike";

            Waiter w2 = new Waiter();
            w2.Name = "Bob";

            r1.Waiters.Add(w1);
            r1.Waiters.Add(w2);
            restaurants.Add(r1);

            Restaurant r2 = new Restaurant();
            r2.Name = "McDonalds";
            r2.Waiters = new List<Waiter>();

            Waiter w3 = new Waiter();
            w3.Name = "Mike";

            r2.Waiters.Add(w1);
            r2.Waiters.Add(w3);
            restaurants.Add(r2);

            // Saving the restaurant list reaches the waiters through each restaurant's Waiters
            // list, so w1, w2 and w3 can be stored here before they are ever saved directly.
            _ninjaDbPro.Save(restaurants);

            var waiters = new List<Waiter>();
            waiters.Add(w1);
            waiters.Add(w2);
            waiters.Add(w3);

            // By now these waiters have already been written as children of the restaurants. The
            // count of three asserted after reopening means this second save must not add extra
            // copies of them.
            _ninjaDbPro.Save(waiters);
            _ninjaDbPro.CloseDatabase();
            // Close followed by Dispose, then a brand-new instance, so the later checks read only
            // what reached the files.
            _ninjaDbPro.Dispose();

            _ninjaDbPro = new NinjaDbPro("SharedDir", "SharedDb");
            _ninjaDbPro.OpenDatabase();
            List<Waiter> allWaiters = _ninjaDbPro.LoadAll<Waiter>();
            Assert.AreEqual(3, allWaiters.Count);

            // LoadAllWithChildren is used so the Waiters lists are filled. w1 is shared, so each
            // restaurant is expected back with exactly two waiters.
            List<Restaurant> loadedRestaurants = _ninjaDbPro.LoadAllWithChildren<Restaurant>();
            Assert.AreEqual(2, loadedRestaurants.Count);
            Assert.AreEqual(2, loadedRestaurants[0].Waiters.Count);
            Assert.AreEqual(2, loadedRestaurants[1].Waiters.Count);

            _ninjaDbPro.CloseDatabase();
        }

        /// <summary>
        /// Saves one Artist built from a name and loads it back by its Id, checking that the name
        /// survives. Storage is set to FileDatabase before OpenDatabase, because it cannot be
        /// changed while the database is open.
        /// </summary>
        [Test]
        public void InheritedPrimaryKeyTest()
        {
            var ninjaDbPro = new NinjaDbPro("junk", "primaryKeyTest");
            ninjaDbPro.Storage = new FileDatabase();
            var priMaster = new Artist("Michael Jackson");

            ninjaDbPro.OpenDatabase();
            ninjaDbPro.Save(priMaster);

            var artist = ninjaDbPro.Load<Artist>(priMaster.Id);

            Assert.AreEqual(priMaster.Name, artist.Name);
            ninjaDbPro.CloseDatabase();
        }

        /// <summary>
        /// Writes a list holding one artist to one database, then writes a list holding one song,
        /// which refers to that artist, to a second database in another directory. There is no
        /// assertion: the test passes if both saves and closes complete. Neither database is
        /// deleted here or in Cleanup.
        /// </summary>
        [Test]
        public void DatabaseGrowingHugeTest()
        {
            var db = new NinjaDbPro("junk", "artist");
            db.Storage = new FileDatabase();
            var artist = new ObservableCollection<Artist>();
            var song = new ObservableCollection<Song>();
            artist.Add(new Artist("Michael Jackson"));
            song.Add(new Song("Billie Jean"));
            // The song holds a reference to the artist object. Only the song list is saved into
            // the second database.
            song[0].Artist = artist[0];

            db.OpenDatabase();
            // The ObservableCollection is copied into a List with ToList before it is saved, so
            // Save receives a List.
            db.Save(artist.ToList());
            db.CloseDatabase();

            // db is reassigned after the first database has been closed. The second instance uses
            // a different directory and name.
            db = new NinjaDbPro("junk2", "song");
            db.Storage = new FileDatabase();
            db.OpenDatabase();
            db.Save(song.ToList());
            db.CloseDatabase();
        }

        /// <summary>
        /// Times saving 100 categories, each with six CategoryLanguage children that point back to
        /// their category: 600 children and 700 objects in all, inside one transaction. The
        /// stopwatch spans BeginTransaction through CommitTransaction, so the commit's work counts
        /// toward the 1000 ms limit.
        /// </summary>
        [Test]
        public void BeldatraChildrenSavePerformance()
        {
            int numberOfParents = 100;
            NinjaDbPro _ninjaDbPro = new NinjaDbPro("BeldatraDir", "BeldatraDb");
            // BeldatraDir is not touched by Cleanup, so it is emptied here to make every run
            // insert into the same empty database.
            _ninjaDbPro.DeleteEntireDatabase();
            _ninjaDbPro.OpenDatabase();

            Stopwatch SW = new Stopwatch();
            SW.Start();
            _ninjaDbPro.BeginTransaction();

            for (int i = 1; i <= numberOfParents; i++)
            {
                Category cat = new Category();
                cat.Code = "enus" + i;
                cat.CategoryLanguages = new System.Collections.Generic.List<CategoryLanguage>();
                for (int j = 1; j <= 6; j++)
                {
                    CategoryLanguage catLang = new CategoryLanguage();
                    catLang.Name = "Name" + j;
                    catLang.Language = "en";
                    // The back reference makes a cycle from category to child and back to the
                    // category, and Save(cat) has to store this cycle.
                    catLang.Category = cat;
                    cat.CategoryLanguages.Add(catLang);
                }
                _ninjaDbPro.Save(cat);
            }

            _ninjaDbPro.CommitTransaction();
            SW.Stop();

            Console.WriteLine("Insert Time in ms: " + SW.ElapsedMilliseconds);

            // The database is closed before the timing assertion, so it is closed even when the
            // limit is exceeded and the assertion throws.
            _ninjaDbPro.CloseDatabase();

            Assert.LessOrEqual(SW.ElapsedMilliseconds, 1000, "Inserting 100 parents and children should be less than 1 second");

        }

        /// <summary>
        /// Can get all parents and all children back
        /// </summary>
        [Test]
        public void SingleParentWithLoadAll()
        {
            // MemoryDatabase is set through the initializer before opening. The tree is one order,
            // its buyer, and two details. Each detail points back to the order and holds a new
            // product, so one Save(order) must store six objects. LoadAllWithChildren must return
            // exactly one order that matches the original throughout.
            NinjaDbPro storage = new NinjaDbPro("myTestDir", "myTestDb") { Storage = new MemoryDatabase() };
            storage.OpenDatabase();

            //Create the order
            Order order = new Order();
            order.Buyer = new Person();
            order.Buyer.Name = "John Doe";
            order.Buyer.DateCreated = DateTime.Now;

            //Add Items
            order.OrderDetails = new List<OrderDetail>();

            OrderDetail orderDetail1 = new OrderDetail();
            orderDetail1.Item = new Product();
            orderDetail1.Item.Name = "Wizard";
            orderDetail1.Item.Cost = 29.98M;
            orderDetail1.Quantity = 2;
            // Back reference from the detail to its order. Compare later follows it, so the loaded
            // detail must point at an order that matches the original.
            orderDetail1.Order = order;
            order.OrderDetails.Add(orderDetail1);


            OrderDetail orderDetail2 = new OrderDetail();
            orderDetail2.Item = new Product();
            orderDetail2.Item.Name = ".NET Caching Library";
            orderDetail2.Item.Cost = 199.95M;
            orderDetail2.Quantity = 1;
            orderDetail2.Order = order;
            order.OrderDetails.Add(orderDetail2);


            //Save the whole tree
            storage.Save(order);

            //Get the parent and all children
            List<Order> orders1 = storage.LoadAllWithChildren<Order>();

            //Assert the original equals the loaded
            Assert.AreEqual(1, orders1.Count);
            // Compare walks the whole graph, so the buyer, both details, their products and the
            // back references must all match the objects in memory.
            if (!_compareObjects.Compare(order, orders1[0])) Assert.Fail(_compareObjects.DifferencesString);

            storage.CloseDatabase();
        }


        /// <summary>
        /// Can save two new parents with children.  The children should have correct foreign keys.
        /// </summary>
        [Test()]
        public void MultipleParentsBothParentsNew()
        {
            // Game holds two Person references, and here both players are new. One Save(game1)
            // must insert both persons and store their keys in the game, and loading the game must
            // bring both players back equal to the originals.
            NinjaDbPro storage = new NinjaDbPro("TestDir", "Test") { Storage = new MemoryDatabase() };
            storage.OpenDatabase();

            Game game1 = new Game();
            game1.Name = "Clue";
            game1.Player1 = new Person();
            game1.Player1.Name = "Colonel Mustard";

            game1.Player2 = new Person();
            game1.Player2.Name = "Mr. Green";

            storage.Save(game1);

            Game game2 = storage.Load<Game>(game1.Id);
            if (!_compareObjects.Compare(game2, game1)) Assert.Fail(_compareObjects.DifferencesString);

            storage.CloseDatabase();
        }

        /// <summary>
        /// Can save two new parents with children.  The children should have correct foreign keys. Only one parent is new.Checks Load all.
        /// </summary>
        [Test()]
        public void MultipleParentsOneParentNew()
        {
            // Variant in which Player1 already has a key from its own save and only Player2 is
            // new. The game save must keep the existing key and insert the new player.
            NinjaDbPro storage = new NinjaDbPro("TestDir", "Test") { Storage = new MemoryDatabase() };
            storage.OpenDatabase();

            Person p1 = new Person();
            p1.Name = "Colonel Mustard";
            storage.Save(p1);

            Game game1 = new Game();
            game1.Name = "Clue";
            game1.Player1 = p1;

            game1.Player2 = new Person();
            game1.Player2.Name = "Mr. Green";

            storage.Save(game1);

            Game game2 = storage.Load<Game>(game1.Id);
            if (!_compareObjects.Compare(game2, game1)) Assert.Fail(_compareObjects.DifferencesString);

            storage.CloseDatabase();
        }

        /// <summary>
        /// Can save two new parents with children.  The children should have correct foreign keys. This case both parents are already saved.
        /// </summary>
        [Test()]
        public void MultipleParentsBothAlreadyExist()
        {
            // Variant in which both players are saved first, so the game only refers to existing
            // keys and no person is inserted with it.
            NinjaDbPro storage = new NinjaDbPro("TestDir", "Test") { Storage = new MemoryDatabase() };
            storage.OpenDatabase();

            Person p1 = new Person();
            p1.Name = "Colonel Mustard";
            storage.Save(p1);

            Person p2 = new Person();
            p2.Name = "Mr. Green";
            storage.Save(p2);

            Game game1 = new Game();
            game1.Name = "Clue";
            game1.Player1 = p1;
            game1.Player2 = p2;

            storage.Save(game1);

            Game game2 = storage.Load<Game>(game1.Id);
            if (!_compareObjects.Compare(game2, game1)) Assert.Fail(_compareObjects.DifferencesString);

            storage.CloseDatabase();
        }

        /// <summary>
        /// The same Task instance appears twice in Tasks. Load&lt;Goal&gt;(1) relies on the goal
        /// receiving key 1 in the database Cleanup emptied after the previous test. The comparison
        /// expects two equal tasks back.
        /// </summary>
        [Test()]
        public void TestDuplicateItemsInAList()
        {
            _ninjaDbPro.OpenDatabase();

            Goal goal1 = new Goal();
            goal1.Name = "Lose Weight";
            goal1.Tasks = new ObservableCollection<global::Ninja_Database_Pro_Tests.TestClasses.Task>();
            goal1.Tasks.Add(new Ninja_Database_Pro_Tests.TestClasses.Task() { Step = "Eat Vegetables 3 Times a Day" });
            // Adds the object at index 0 a second time, not a copy, so the list holds one task
            // twice.
            goal1.Tasks.Add(goal1.Tasks[0]);

            _ninjaDbPro.Save(goal1);

            Goal goal2 = _ninjaDbPro.Load<Goal>(1);
            if (!_compareObjects.Compare(goal1, goal2)) Assert.Fail(_compareObjects.DifferencesString);

            _ninjaDbPro.CloseDatabase();
        }

        /// <summary>
        /// The house is saved with two new persons. Then Appraiser is replaced by another new,
        /// unsaved person and the house is saved again. Loading must show the replacement, so the
        /// second save has to insert that person and point the house at its key.
        /// </summary>
        [Test()]
        public void TestChangeNewChildWithForeignKey()
        {
            NinjaDbPro storage = new NinjaDbPro("myTestDir", "myTestDb") { Storage = new MemoryDatabase() };
            storage.OpenDatabase();

            House house1 = new House();
            house1.Address = "123 Main Street";
            house1.Owner = new Person();
            house1.Owner.Name = "Han Solo";

            house1.Appraiser = new Person();
            house1.Appraiser.Name = "Greedo";

            storage.Save(house1);

            house1.Appraiser = new Person();
            house1.Appraiser.Name = "Jabba";

            storage.Save(house1);

            House house2 = storage.Load<House>(house1.HouseId);
            if (!_compareObjects.Compare(house1, house2)) Assert.Fail(_compareObjects.DifferencesString);

            storage.CloseDatabase();
        }

        /// <summary>
        /// Same as the test above, except that the replacement person is saved on its own first.
        /// The second house save then only swaps the reference to an existing key.
        /// </summary>
        [Test()]
        public void TestChangeExistingChildWithForeignKey()
        {
            NinjaDbPro storage = new NinjaDbPro("myTestDir", "myTestDb") { Storage = new MemoryDatabase() };
            storage.OpenDatabase();

            House house1 = new House();
            house1.Address = "123 Main Street";
            house1.Owner = new Person();
            house1.Owner.Name = "Han Solo";

            house1.Appraiser = new Person();
            house1.Appraiser.Name = "Greedo";

            storage.Save(house1);


            Person newPerson = new Person();
            newPerson.Name = "Jabba";

            storage.Save(newPerson);

            house1.Appraiser = newPerson;

            storage.Save(house1);

            House house2 = storage.Load<House>(house1.HouseId);
            if (!_compareObjects.Compare(house1, house2)) Assert.Fail(_compareObjects.DifferencesString);

            storage.CloseDatabase();
        }

        /// <summary>
        /// Same replacement pattern on the order's own Buyer reference. The order has an empty
        /// detail list, and the new buyer must be inserted by the second Save(order).
        /// </summary>
        [Test()]
        public void TestChangeNewParentWithForeignKeyLeftSide()
        {
            NinjaDbPro storage = new NinjaDbPro("myTestDir", "myTestDb") { Storage = new MemoryDatabase() };
            storage.OpenDatabase();

            //Create the order
            Order order = new Order();
            order.Buyer = new Person();
            order.Buyer.Name = "John Doe";
            order.Buyer.DateCreated = DateTime.Now;

            //Add Items
            order.OrderDetails = new List<OrderDetail>();

            //Save it with an empty buyer
            storage.Save(order);

            order.Buyer = new Person();
            order.Buyer.Name = "Jane Doe";

            storage.Save(order);

            //Load it back
            Order order2 = storage.Load<Order>(order.OrderId);

            if (!_compareObjects.Compare(order, order2)) Assert.Fail(_compareObjects.DifferencesString);

            storage.CloseDatabase();
        }

        /// <summary>
        /// Variant in which the replacement buyer is saved first, so the second Save(order) changes
        /// only the reference.
        /// </summary>
        [Test()]
        public void TestChangeExistingParentWithForeignKeyLeftSide()
        {
            NinjaDbPro storage = new NinjaDbPro("myTestDir", "myTestDb") { Storage = new MemoryDatabase() };
            storage.OpenDatabase();

            //Create the order
            Order order = new Order();
            order.Buyer = new Person();
            order.Buyer.Name = "John Doe";
            order.Buyer.DateCreated = DateTime.Now;

            //Add Items
            order.OrderDetails = new List<OrderDetail>();


            //Save it with an empty buyer
            storage.Save(order);

            Person anotherPerson = new Person();
            anotherPerson.Name = "Jane Doe";
            storage.Save(anotherPerson);

            order.Buyer = anotherPerson;
            storage.Save(order);

            //Load it back
            Order order2 = storage.Load<Order>(order.OrderId);

            if (!_compareObjects.Compare(order, order2)) Assert.Fail(_compareObjects.DifferencesString);

            storage.CloseDatabase();
        }

        /// <summary>
        /// Here the replaced reference sits on the child OrderDetail.Item, which is reached from
        /// the order. The second Save(order) has to go through the detail list to insert the new
        /// product and update the detail.
        /// </summary>
        [Test()]
        public void TestChangeNewParentWithForeignKeyRightSide()
        {
            NinjaDbPro storage = new NinjaDbPro("myTestDir", "myTestDb") { Storage = new MemoryDatabase() };
            storage.OpenDatabase();

            //Create the order
            Order order = new Order();
            order.Buyer = new Person();
            order.Buyer.Name = "John Doe";
            order.Buyer.DateCreated = DateTime.Now;

            //Add Items
            order.OrderDetails = new List<OrderDetail>();

            //Create first item
            OrderDetail odf = new OrderDetail();
            odf.Item = new Product();
            odf.Item.Name = "Wizard";
            odf.Item.Cost = 29.98M;
            odf.Quantity = 2;
            odf.Order = order;
            order.OrderDetails.Add(odf);

            //Save it with an empty product
            storage.Save(order);

            //Now set the product
            odf.Item = new Product();
            odf.Item.Name = ".NET Caching Library";
            odf.Item.Cost = 199.95M;

            storage.Save(order);

            //Load it back
            Order order2 = storage.Load<Order>(order.OrderId);

            if (!_compareObjects.Compare(order, order2)) Assert.Fail(_compareObjects.DifferencesString);

            storage.CloseDatabase();
        }

        /// <summary>
        /// Variant in which the replacement product is saved on its own first and the detail only
        /// switches to its key.
        /// </summary>
        [Test()]
        public void TestChangeExistingParentWithForeignKeyRightSide()
        {
            NinjaDbPro storage = new NinjaDbPro("myTestDir", "myTestDb") { Storage = new MemoryDatabase() };
            storage.OpenDatabase();

            //Create the order
            Order order = new Order();
            order.Buyer = new Person();
            order.Buyer.Name = "John Doe";
            order.Buyer.DateCreated = DateTime.Now;

            //Add Items
            order.OrderDetails = new List<OrderDetail>();

            //Create first item
            OrderDetail odf = new OrderDetail();
            odf.Item = new Product();
            odf.Item.Name = "Wizard";
            odf.Item.Cost = 29.98M;
            odf.Quantity = 2;
            odf.Order = order;
            order.OrderDetails.Add(odf);

            //Save it with an empty product
            storage.Save(order);

            //Now set the product
            Product anotherProduct = new Product();
            anotherProduct.Name = ".NET Caching Library";
            anotherProduct.Cost = 199.95M;
            storage.Save(anotherProduct);
            odf.Item = anotherProduct;

            storage.Save(order);

            //Load it back
            Order order2 = storage.Load<Order>(order.OrderId);

            if (!_compareObjects.Compare(order, order2)) Assert.Fail(_compareObjects.DifferencesString);

            storage.CloseDatabase();
        }

        /// <summary>
        /// CustomerId is set to 1 in an empty database, so Save treats the object as an existing
        /// record and fails to find it. The assert inside the catch checks the exact message. The
        /// flag asserted afterwards fails the test when no exception occurs at all, which the catch
        /// alone cannot detect.
        /// </summary>
        [Test()]
        public void TestUpdateAfterDeleteDatabase()
        {
            bool result = false;
            _ninjaDbPro.OpenDatabase();

            Customer customer = new Customer();
            // A nonzero key marks the object as already stored. The deletion tests set the key
            // back to 0 to make Save insert instead.
            customer.CustomerId = 1;
            customer.Name = "Paul";
            customer.DateCreated = DateTime.Now;

            try
            {
                _ninjaDbPro.Save(customer);
            }
            catch (NinjaDbProException er)
            {
                result = true;
                Assert.AreEqual("Cannot find record of type Customer with primary key 1.", er.Message);

            }

            Assert.IsTrue(result);
            _ninjaDbPro.CloseDatabase();
        }

        /// <summary>
        /// Adds a Dynamic string index on Name while no Customer has ever been saved, then saves
        /// one customer. The test passes if adding the index to an empty table and then saving
        /// through it does not throw.
        /// </summary>
        [Test()]
        public void AddIndexBeforeSavingAnObject()
        {
            NinjaDbPro _ninjaDbPro = new NinjaDbPro("TestIndexDir", "TestIndex");
            // TestIndexDir is not covered by Cleanup, so the database is removed before opening to
            // start each run empty.
            _ninjaDbPro.DeleteEntireDatabase();
            _ninjaDbPro.OpenDatabase();

            _ninjaDbPro.AddIndex<Customer, string>("Name", "Name", IndexStyle.Dynamic);

            Customer customer = new Customer();
            customer.Name = "Paul";
            customer.DateCreated = DateTime.Now;

            _ninjaDbPro.Save(customer);

            _ninjaDbPro.CloseDatabase();
        }

        /// <summary>
        /// Saves a default RouteHeader to a freshly deleted RouteDir database and closes it. There
        /// is no assertion: the test passes when the save does not throw.
        /// </summary>
        [Test()]
        public void ObservableCollectionWithPrivateSetter()
        {
            NinjaDbPro _ninjaDbPro = new NinjaDbPro("RouteDir", "RouteDb");
            _ninjaDbPro.DeleteEntireDatabase();
            RouteHeader route = new RouteHeader();

            _ninjaDbPro.OpenDatabase();
            _ninjaDbPro.Save(route);
            _ninjaDbPro.CloseDatabase();
        }

        /// <summary>
        /// Touches no database. It prints the assembly name, assembly-qualified name and full name
        /// of WpfApplication1.Entries.
        /// </summary>
        [Test()]
        public void EntriesTest()
        {
            Type entriesType = typeof(WpfApplication1.Entries);
            Console.WriteLine("Assembly.FullName: {0}", entriesType.Assembly.FullName);
            Console.WriteLine("AssemblyQualifiedName: {0}", entriesType.AssemblyQualifiedName);
            Console.WriteLine("FullName: {0}", entriesType.FullName);
        }

        /// <summary>
        /// Saves two goals with two and seven tasks into a new MemoryDatabase, then loads keys 1
        /// and 2, relying on keys being assigned in save order starting from 1. Only the Tasks
        /// collections are compared, and in the original order. A mismatch throws an Exception,
        /// which NUnit also reports as a failed test.
        /// </summary>
        [Test()]
        public void NestedObservableCollectionTest()
        {
            NinjaDbPro storage = new NinjaDbPro("NestedDir", "NestedDb") { Storage = new MemoryDatabase() };
            storage.OpenDatabase();

            Goal goal1 = new Goal();
            goal1.Name = "Lose Weight";
            goal1.Tasks = new ObservableCollection<global::Ninja_Database_Pro_Tests.TestClasses.Task>();
            goal1.Tasks.Add(new Ninja_Database_Pro_Tests.TestClasses.Task() { Step = "Eat Vegetables 3 Times a Day" });
            goal1.Tasks.Add(new Ninja_Database_Pro_Tests.TestClasses.Task() { Step = "Exercise 6 Days a Week" });
            storage.Save(goal1);


            Goal goal2 = new Goal();
            goal2.Name = "Dave Ramsey Baby Steps";
            goal2.Tasks = new ObservableCollection<Ninja_Database_Pro_Tests.TestClasses.Task>();
            goal2.Tasks.Add(new Ninja_Database_Pro_Tests.TestClasses.Task() { Step = "$1000 Emergency Fund" });
            goal2.Tasks.Add(new Ninja_Database_Pro_Tests.TestClasses.Task() { Step = "Get out of debt except for the morgage" });
            goal2.Tasks.Add(new Ninja_Database_Pro_Tests.TestClasses.Task() { Step = "Emergency fund 3 to 6 months of expenses" });
            goal2.Tasks.Add(new Ninja_Database_Pro_Tests.TestClasses.Task() { Step = "15% Into Retirement" });
            goal2.Tasks.Add(new Ninja_Database_Pro_Tests.TestClasses.Task() { Step = "College education for kids" });
            goal2.Tasks.Add(new Ninja_Database_Pro_Tests.TestClasses.Task() { Step = "Pay off house early" });
            goal2.Tasks.Add(new Ninja_Database_Pro_Tests.TestClasses.Task() { Step = "Invest and Give" });
            storage.Save(goal2);

            Goal newGoal = storage.Load<Goal>(1);
            if (!_compareObjects.Compare(goal1.Tasks, newGoal.Tasks)) throw new Exception(_compareObjects.DifferencesString);

            Goal newGoal2 = storage.Load<Goal>(2);
            if (!_compareObjects.Compare(goal2.Tasks, newGoal2.Tasks)) throw new Exception(_compareObjects.DifferencesString);

            storage.CloseDatabase();
        }

        /// <summary>
        /// Saves the same order tree as SingleParentWithLoadAll, then composes a LINQ query over
        /// CreateObjectQuery that filters on the name of the referenced buyer. The query is not
        /// enumerated and nothing is asserted, so the test checks that the tree saves and the query
        /// can be built.
        /// </summary>
        [Test()]
        public void TestMemoryLinqQuery()
        {
            NinjaDbPro storage = new NinjaDbPro("myTestDir", "myTestDb") { Storage = new MemoryDatabase() };
            storage.OpenDatabase();

            //Create the order
            Order order = new Order();
            order.Buyer = new Person();
            order.Buyer.Name = "John Doe";
            order.Buyer.DateCreated = DateTime.Now;

            //Add Items
            order.OrderDetails = new List<OrderDetail>();

            OrderDetail orderDetail1 = new OrderDetail();
            orderDetail1.Item = new Product();
            orderDetail1.Item.Name = "Wizard";
            orderDetail1.Item.Cost = 29.98M;
            orderDetail1.Quantity = 2;
            orderDetail1.Order = order;
            order.OrderDetails.Add(orderDetail1);

            OrderDetail orderDetail2 = new OrderDetail();
            orderDetail2.Item = new Product();
            orderDetail2.Item.Name = ".NET Caching Library";
            orderDetail2.Item.Cost = 199.95M;
            orderDetail2.Quantity = 1;
            orderDetail2.Order = order;
            order.OrderDetails.Add(orderDetail2);

            //Save the whole tree
            storage.Save(order);

            //Linq query
            ObjectQuery<Order> orders = storage.CreateObjectQuery<Order>();
            IEnumerable<Order> query = from o in orders
                                       where o.Buyer.Name == "John Doe"
                                       select o;

            storage.CloseDatabase();
        }

        /// <summary>
        /// Makes sure the index uses fixed sizes and doesn't suddenly grow in size
        /// </summary>
        [Test]
        public void TestIndexSize()
        {
            // Measures index overhead on 1000 entries. Adding a Manual DateTime index may grow the
            // data file to at most 1.5 times its size; for example, a 200,000 byte baseline allows
            // up to 300,000. Removing the index and packing must restore the baseline exactly, and
            // two more add, remove and pack cycles after a backup must each end at the same size.
            DateTime date = DateTime.Now;
            NinjaDbPro _ninjaDbPro = new NinjaDbPro("EntriesDir", "EntriesDb");
            _ninjaDbPro.IndexPadding = 0;
            _ninjaDbPro.DeleteEntireDatabase();
            // This local instance hides the field and EntriesDir is not covered by Cleanup, hence
            // the delete before opening.
            _ninjaDbPro.OpenDatabase();

            const int total = 1000;
            //Insert a lot of Entries with no indexes
            for (int i = 0; i < total; i++)
            {
                Entries entries = new Entries();
                entries.Altitude = i;
                entries.Latitude = i + 1;
                entries.Longitude = i + 2;
                entries.IsDeleted = false;
                // date.Date is today at midnight, so entry i is stamped i seconds after midnight.
                // That gives 1000 distinct values from 00:00:00 to 00:16:39 for the index to sort.
                entries.DateTime = date.Date.AddSeconds(i);
                _ninjaDbPro.Save(entries);
            }

            // sizeBeforeIndex is the baseline for every later check in this test.
            long sizeBeforeIndex = _ninjaDbPro.DataFileSize;
            Console.WriteLine("Before index size: {0}", sizeBeforeIndex);

            //Add an index.  It should not increase the file size that much
            _ninjaDbPro.AddIndex<Entries, DateTime>("DateTime", "DateTime", IndexStyle.Manual);
            long sizeAfterIndex = _ninjaDbPro.DataFileSize;
            Console.WriteLine("After index size: {0}", sizeAfterIndex);
            Assert.LessOrEqual(sizeAfterIndex, sizeBeforeIndex * 1.50, "Data file should not increase that much");

            //Remove the index and pack. It should now be back to the original size
            _ninjaDbPro.RemoveIndex<Entries>("DateTime");
            // Pack must reclaim all the space the removed index used, because the next assertion
            // demands the baseline to the byte.
            _ninjaDbPro.Pack();
            long afterPack = _ninjaDbPro.DataFileSize;
            Console.WriteLine("After pack: {0}", afterPack);
            Assert.AreEqual(sizeBeforeIndex, afterPack, "Data file should be the same after the pack");

            // The database has to be closed before Backup; CloseTheDatabaseBeforeDoingABackup
            // expects Backup on an open database to throw.
            _ninjaDbPro.CloseDatabase();

            //Do it several more times to make sure it doesn't grow
            _ninjaDbPro.Backup(1);
            // Each further cycle starts from a packed file at the baseline size. If space from one
            // cycle were left behind, the second equality check would catch it.
            _ninjaDbPro.OpenDatabase();

            _ninjaDbPro.AddIndex<Entries, DateTime>("DateTime", "DateTime", IndexStyle.Manual);
            _ninjaDbPro.RemoveIndex<Entries>("DateTime");
            _ninjaDbPro.Pack();
            Console.WriteLine("Add and remove 1st: {0}", _ninjaDbPro.DataFileSize);
            Assert.AreEqual(sizeBeforeIndex, _ninjaDbPro.DataFileSize, "Size should not grow.  1st Try");

            _ninjaDbPro.AddIndex<Entries, DateTime>("DateTime", "DateTime", IndexStyle.Manual);
            _ninjaDbPro.RemoveIndex<Entries>("DateTime");
            _ninjaDbPro.Pack();
            Console.WriteLine("Add and remove 2nd: {0}", _ninjaDbPro.DataFileSize);
            Assert.AreEqual(sizeBeforeIndex, _ninjaDbPro.DataFileSize, "Size should not grow.  2nd Try");
            _ninjaDbPro.CloseDatabase();
            // Removes backup number 1 so it does not stay next to EntriesDir after the test.
            _ninjaDbPro.DeleteBackup(1);
        }

        /// <summary>
        /// Writes a schema while the schema password is null, closes, then exports the schema, sets
        /// a schema password, saves the exported classes back and exports again. The test expects
        /// the second export to be non-empty. The export and save calls all run while the database
        /// is closed.
        /// </summary>
        [Test()]
        public void SchemaEncryptionPasswordTest()
        {
            NinjaDbPro _ninjaDbPro = new NinjaDbPro("SchemaDir", "SchemaDb") { Storage = new FileDatabase() };
            _ninjaDbPro.DeleteEntireDatabase();
            // The password is cleared before opening, so the schema written by the first save is
            // stored without one.
            _ninjaDbPro.SchemaEncryptionPassword = null;
            _ninjaDbPro.OpenDatabase();
            Person person = new Person();
            person.Name = "John";
            _ninjaDbPro.Save(person);

            _ninjaDbPro.CloseDatabase();

            // ExportSchema runs after CloseDatabase, so it works on the closed database's files.
            List<SchemaClass> schema1 = _ninjaDbPro.ExportSchema();
            _ninjaDbPro.SchemaEncryptionPassword = "password";
            _ninjaDbPro.SaveSchema(schema1);
            var schema2 = _ninjaDbPro.ExportSchema();

            Assert.IsTrue(schema2.Any());
        }

        /// <summary>
        /// Opens the database and compares DatabaseAssemblyVersion with the decimal 2.5.
        /// </summary>
        [Test]
        [Ignore("Expects version 2.5, which is not the library's version constant")]
        public void DatabaseAssemblyVersionTest()
        {
            _ninjaDbPro.OpenDatabase();
            Assert.AreEqual(2.5M, _ninjaDbPro.DatabaseAssemblyVersion, "SilverlightDb.ninjaDbPro.DatabaseAssemblyVersion property test failed");
        }

        /// <summary>
        /// Opens the database and compares DatabaseFileVersion with the decimal 2.5.
        /// </summary>
        [Test]
        [Ignore("Expects file version 2.5, which is not the library's file version constant")]
        public void DatabaseFileVersionTest()
        {
            _ninjaDbPro.OpenDatabase();
            Assert.AreEqual(2.5M, _ninjaDbPro.DatabaseFileVersion, "SilverlightDb.ninjaDbPro.DatabaseFileVersion property test failed");
        }

        /// <summary>
        /// Right after opening, with no records, the data file must be exactly BASE_DATA_FILE_SIZE
        /// bytes.
        /// </summary>
        [Test()]
        public void DataFileSizeTest()
        {
            _ninjaDbPro.OpenDatabase();
            Assert.AreEqual(BASE_DATA_FILE_SIZE, _ninjaDbPro.DataFileSize, "SilverlightDb.ninjaDbPro.DataFileSize property test failed");
        }

        /// <summary>
        /// EncryptionPassword may be set while the database is open and reads back unchanged.
        /// Storage, by contrast, throws when set while open.
        /// </summary>
        [Test()]
        public void EncryptionPasswordTest()
        {
            _ninjaDbPro.OpenDatabase();
            _ninjaDbPro.EncryptionPassword = "test";
            Assert.AreEqual("test", _ninjaDbPro.EncryptionPassword, "SilverlightDb.ninjaDbPro.EncryptionPassword property test failed");
        }

        /// <summary>
        /// Same round trip for EncryptionSalt on an open database.
        /// </summary>
        [Test()]
        public void EncryptionSaltTest()
        {
            _ninjaDbPro.OpenDatabase();
            _ninjaDbPro.EncryptionSalt = "test";
            Assert.AreEqual("test", _ninjaDbPro.EncryptionSalt, "SilverlightDb.ninjaDbPro.EncryptionSalt property test failed");
        }

        /// <summary>
        /// DataFormat can also be switched on an open database. The switching tests further down
        /// rely on this when they change the format between a save and a load.
        /// </summary>
        [Test()]
        public void FormatTest()
        {
            _ninjaDbPro.OpenDatabase();
            _ninjaDbPro.DataFormat = EncodingFormat.CompressEncrypted;
            Assert.AreEqual(EncodingFormat.CompressEncrypted, _ninjaDbPro.DataFormat, "SilverlightDb.ninjaDbPro.DataFormat property test failed");
        }

        /// <summary>
        /// Right after opening, the index file must be exactly BASE_INDEX_FILE_SIZE bytes.
        /// </summary>
        [Test()]
        public void IndexFileSizeTest()
        {
            _ninjaDbPro.OpenDatabase();
            Assert.AreEqual(BASE_INDEX_FILE_SIZE, _ninjaDbPro.IndexFileSize, "SilverlightDb.ninjaDbPro.IndexFileSize property test failed");
        }

        /// <summary>
        /// Saves two persons as one list and checks that LoadAll returns them equal and in the same
        /// order. It then queries for the second name, renames each match and saves it inside the
        /// loop. Loading the second person's key must show the new name, so the object returned by
        /// the query carries that person's key.
        /// </summary>
        [Test()]
        public void Linq1Test()
        {
            _ninjaDbPro.OpenDatabase();

            List<Person> people = new List<Person>();

            Person person = new Person();
            person.DateCreated = DateTime.Now;
            person.Name = "Paul1";
            people.Add(person);

            Person person2 = new Person();
            person2.DateCreated = DateTime.Now;
            person2.Name = "Paul2";
            people.Add(person2);

            // Save on a list returns a list, and people is replaced by it so the comparison below
            // uses the objects Save handed back.
            people = _ninjaDbPro.Save(people);
            Assert.AreEqual(2, people.Count);

            List<Person> people2 = _ninjaDbPro.LoadAll<Person>();
            Assert.IsTrue(_compareObjects.Compare(people, people2));


            ObjectQuery<Person> products = _ninjaDbPro.CreateObjectQuery<Person>();
            IEnumerable<Person> query1 = from p in products
                                         where p.Name == "Paul2"
                                         select p;

            // Each matching object is changed and saved while the query is being enumerated, so
            // the update happens during the iteration rather than after it.
            foreach (Person p in query1)
            {
                p.Name = "Nora";
                _ninjaDbPro.Save(p);
            }

            Person p2 = _ninjaDbPro.Load<Person>(person2.PersonId);
            Assert.AreEqual("Nora", p2.Name);
        }

        /// <summary>
        /// Repeats the save and reload checks, then composes a self-join of two Person queries on
        /// PersonId with an anonymous projection. The joined query is not enumerated and nothing is
        /// asserted after it.
        /// </summary>
        [Test()]
        public void Linq2Test()
        {
            _ninjaDbPro.OpenDatabase();

            List<Person> people = new List<Person>();

            Person person = new Person();
            person.DateCreated = DateTime.Now;
            person.Name = "Paul1";
            people.Add(person);

            Person person2 = new Person();
            person2.DateCreated = DateTime.Now;
            person2.Name = "Paul2";
            people.Add(person2);

            people = _ninjaDbPro.Save(people);
            Assert.AreEqual(2, people.Count);

            List<Person> people2 = _ninjaDbPro.LoadAll<Person>();
            Assert.IsTrue(_compareObjects.Compare(people, people2));


            ObjectQuery<Person> products = _ninjaDbPro.CreateObjectQuery<Person>();
            ObjectQuery<Person> products2 = _ninjaDbPro.CreateObjectQuery<Person>();
            var query1 = (from p in products.Cast<Person>()
                          where p.Name == "Paul2"
                          join p2 in products2.Cast<Person>() on p.PersonId equals p2.PersonId
                          select new { p.Name });
        }

        /// <summary>
        /// The database was emptied by the previous test's Cleanup, so enumerating a query for a
        /// name must produce zero rows. Counting through foreach makes the query actually execute.
        /// </summary>
        [Test()]
        public void Linq3Test()
        {
            _ninjaDbPro.OpenDatabase();

            ObjectQuery<Person> products = _ninjaDbPro.CreateObjectQuery<Person>();
            var productsQuery = (from p in products.Cast<Person>()
                                 where p.Name == "Paul2"
                                 select new { p.Name });

            int i = 0;
            foreach (var k in productsQuery)
            {
                i++;
            }

            Assert.AreEqual(0, i);
        }

        /// <summary>
        /// After one Person is saved into an emptied database, the next key offered for Person must
        /// be 2.
        /// </summary>
        [Test()]
        public void GetNextPrimaryKeyValueNextTest()
        {
            _ninjaDbPro.DeleteEntireDatabase();
            _ninjaDbPro.OpenDatabase();

            Person person = new Person();
            person.Name = "John";
            _ninjaDbPro.Save(person);

            Assert.AreEqual(2, _ninjaDbPro.GetNextPrimaryKeyValue<Person>());
        }


        /// <summary>
        /// With no Person saved, the first key offered is 1. Together with the test above, this
        /// shows keys start at 1 and advance by one per insert.
        /// </summary>
        [Test()]
        public void GetNextPrimaryKeyValueFirstTest()
        {
            _ninjaDbPro.DeleteEntireDatabase();
            _ninjaDbPro.OpenDatabase();

            Assert.AreEqual(1, _ninjaDbPro.GetNextPrimaryKeyValue<Person>());
        }

        /// <summary>
        /// A key of -1 is rejected with the exact message below. Zero passes the check and is the
        /// value the deletion tests use to make Save insert a new record.
        /// </summary>
        [Test()]
        public void PrimaryKeyShouldBeZeroOrPositive()
        {
            _ninjaDbPro.OpenDatabase();
            Person person = new Person();
            person.Name = "John";
            person.PersonId = -1;

            bool result = false;
            try
            {
                _ninjaDbPro.Save(person);
            }
            catch (NinjaDbProException er)
            {
                result = true;
                Assert.AreEqual("Primary key should be positive or zero.", er.Message);
            }

            Assert.IsTrue(result);
            _ninjaDbPro.CloseDatabase();
        }

        /// <summary>
        /// Assigning Storage on an open database must throw NinjaDbProException with this message.
        /// The flag catches the case where nothing is thrown.
        /// </summary>
        [Test()]
        public void CannotSetStorageWhileDatabaseIsOpen()
        {
            _ninjaDbPro.OpenDatabase();

            bool result = false;
            try
            {
                _ninjaDbPro.Storage = new FileDatabase();
            }
            catch (NinjaDbProException er)
            {
                result = true;
                Assert.AreEqual("Cannot set the storage while the database is open.", er.Message);
            }

            Assert.IsTrue(result);
            _ninjaDbPro.CloseDatabase();
        }

        /// <summary>
        /// Backup on an open database must throw with this message. BackupAndRestoreTest closes
        /// first for that reason.
        /// </summary>
        [Test()]
        public void CloseTheDatabaseBeforeDoingABackup()
        {
            _ninjaDbPro.OpenDatabase();

            bool result = false;
            try
            {
                _ninjaDbPro.Backup(1);
            }
            catch (NinjaDbProException er)
            {
                result = true;
                Assert.AreEqual("Close the database before doing a backup.", er.Message);
            }

            Assert.IsTrue(result);
            _ninjaDbPro.CloseDatabase();
        }

        /// <summary>
        /// Restore on an open database must throw with this message.
        /// </summary>
        [Test()]
        public void CloseTheDatabaseBeforeDoingARestore()
        {
            _ninjaDbPro.OpenDatabase();

            bool result = false;
            try
            {
                _ninjaDbPro.Restore(1);
            }
            catch (NinjaDbProException er)
            {
                result = true;
                Assert.AreEqual("Close the database before doing a restore.", er.Message);
            }

            Assert.IsTrue(result);
            _ninjaDbPro.CloseDatabase();
        }


        /// <summary>
        /// Delete returns how many records it removed. Only key 1 exists, so deleting key 2 returns
        /// 0 instead of throwing.
        /// </summary>
        [Test()]
        public void DeleteARecordThatDoesNotExist()
        {
            _ninjaDbPro.OpenDatabase();

            Person person = new Person();
            person.Name = "John";
            _ninjaDbPro.Save(person);
            Assert.AreEqual(0, _ninjaDbPro.Delete<Person>(2));

            _ninjaDbPro.CloseDatabase();
        }


        /// <summary>
        /// Uses the non-generic Load(Type, key), which returns an object that is then cast to
        /// Person. Its own _db instance works on the same MyDirectory files the field names, so
        /// Cleanup's delete also clears what this test writes.
        /// </summary>
        [Test()]
        public void LoadByType()
        {
            NinjaDbPro _db = new NinjaDbPro("MyDirectory", "MyDatabase");
            _db.DeleteEntireDatabase();
            _db.OpenDatabase();

            Person person = new Person();
            person.Name = "John";
            _db.Save(person);

            Person person2 = (Person)_db.Load(typeof(Person), 1);
            if (!_compareObjects.Compare(person, person2)) Assert.Fail(_compareObjects.DifferencesString);

            _db.CloseDatabase();
        }

        /// <summary>
        /// Same as LoadByType, but the database is closed and reopened between the save and the
        /// Load(Type, key), so the person is read back after a reopen.
        /// </summary>
        [Test()]
        public void LoadByTypeNonCached()
        {
            NinjaDbPro _db = new NinjaDbPro("MyDirectory", "MyDatabase");
            _db.DeleteEntireDatabase();
            _db.OpenDatabase();

            Person person = new Person();
            person.Name = "John";
            _db.Save(person);

            _db.CloseDatabase();
            _db.OpenDatabase();


            Person person2 = (Person)_db.Load(typeof(Person), 1);
            if (!_compareObjects.Compare(person, person2)) Assert.Fail(_compareObjects.DifferencesString);

            _db.CloseDatabase();
        }

        /// <summary>
        /// Only Person records exist, so loading Vendor key 1 through Load(Type, key) must return
        /// null rather than throw.
        /// </summary>
        [Test()]
        public void LoadByTypeThatDoesntExist()
        {
            NinjaDbPro _db = new NinjaDbPro("MyDirectory", "MyDatabase");
            _db.DeleteEntireDatabase();
            _db.OpenDatabase();

            Person person = new Person();
            person.Name = "John";
            _db.Save(person);
            _db.CloseDatabase();

            _db.OpenDatabase();
            Vendor vendor = (Vendor)_db.Load(typeof(Vendor), 1);

            Assert.IsNull(vendor);

            _db.CloseDatabase();
        }


        /// <summary>
        /// Traces space reuse. The person is saved, then updated to a name of ten characters
        /// instead of four. TestUpdatingInTheMiddleTooBig expects a larger update to grow the data
        /// file, so the old space is left unused. After Dispose and a reopen, saving a person with
        /// a three-character name must leave the data file size unchanged, so the new record is
        /// expected to go into that leftover space.
        /// </summary>
        [Test()]
        public void UnusedSpaceDisposeTest()
        {
            _ninjaDbPro.DeleteEntireDatabase();
            _ninjaDbPro.OpenDatabase();

            Person person = new Person();
            person.Name = "John";
            _ninjaDbPro.Save(person);

            person.Name = "John Smith";
            _ninjaDbPro.Save(person);

            // Dispose without CloseDatabase. The reopen below must still see the updated record.
            _ninjaDbPro.Dispose();


            // Assigning the new instance to the field lets Cleanup close and delete the reopened
            // database.
            _ninjaDbPro = new NinjaDbPro("MyDirectory", "MyDatabase");
            _ninjaDbPro.OpenDatabase();

            long fileSize1 = _ninjaDbPro.DataFileSize;


            Person person2 = new Person();
            person2.Name = "Han";
            _ninjaDbPro.Save(person2);

            Assert.AreEqual(fileSize1, _ninjaDbPro.DataFileSize);

        }

        /// <summary>
        /// Inserts, closes, reopens and updates, then disposes without closing. A new instance must
        /// load the updated name, so Dispose has to write the pending update to the files.
        /// </summary>
        [Test()]
        public void InsertCloseUpdateDisposeLoad()
        {
            _ninjaDbPro.DeleteEntireDatabase();
            _ninjaDbPro.OpenDatabase();

            Person person = new Person();
            person.Name = "John";
            _ninjaDbPro.Save(person);
            _ninjaDbPro.CloseDatabase();

            _ninjaDbPro.OpenDatabase();
            person.Name = "John Smith";
            _ninjaDbPro.Save(person);

            _ninjaDbPro.Dispose();

            _ninjaDbPro = new NinjaDbPro("MyDirectory", "MyDatabase");

            _ninjaDbPro.OpenDatabase();
            Person person2 = _ninjaDbPro.Load<Person>(person.PersonId);
            _ninjaDbPro.CloseDatabase();
            if (!_compareObjects.Compare(person, person2)) Assert.Fail(_compareObjects.DifferencesString);
        }

        /// <summary>
        /// Same sequence, but the update is followed by a close and reopen on the same instance
        /// before loading.
        /// </summary>
        [Test()]
        public void InsertCloseUpdateCloseLoad()
        {
            _ninjaDbPro.DeleteEntireDatabase();
            _ninjaDbPro.OpenDatabase();

            Person person = new Person();
            person.Name = "John";
            _ninjaDbPro.Save(person);
            _ninjaDbPro.CloseDatabase();

            _ninjaDbPro.OpenDatabase();
            person.Name = "John Smith";
            _ninjaDbPro.Save(person);

            _ninjaDbPro.CloseDatabase();
            _ninjaDbPro.OpenDatabase();
            Person person2 = _ninjaDbPro.Load<Person>(person.PersonId);
            _ninjaDbPro.CloseDatabase();

            if (!_compareObjects.Compare(person, person2)) Assert.Fail(_compareObjects.DifferencesString);
        }

        /// <summary>
        /// Insert, close, reopen on the same instance, then load and compare.
        /// </summary>
        [Test()]
        public void InsertCloseOpenLoad()
        {
            _ninjaDbPro.OpenDatabase();

            Person person = new Person();
            person.Name = "John";
            _ninjaDbPro.Save(person);
            _ninjaDbPro.CloseDatabase();

            _ninjaDbPro.OpenDatabase();
            Person person2 = _ninjaDbPro.Load<Person>(person.PersonId);
            if (!_compareObjects.Compare(person, person2)) Assert.Fail(_compareObjects.DifferencesString);
            _ninjaDbPro.CloseDatabase();
        }

        /// <summary>
        /// Deleting by passing the object returns 1. After a close and reopen, loading its key
        /// returns null, so the delete reached the files.
        /// </summary>
        [Test()]
        public void InsertCloseDelete()
        {
            _ninjaDbPro.OpenDatabase();

            Person person = new Person();
            person.Name = "John";
            _ninjaDbPro.Save(person);
            _ninjaDbPro.CloseDatabase();

            _ninjaDbPro.OpenDatabase();

            Assert.AreEqual(1, _ninjaDbPro.Delete(person));

            _ninjaDbPro.CloseDatabase();
            _ninjaDbPro.OpenDatabase();
            Assert.IsNull(_ninjaDbPro.Load<Person>(person.PersonId));
            _ninjaDbPro.CloseDatabase();
        }

        /// <summary>
        /// Backup is taken after closing, because it throws while the database is open. The
        /// database is then deleted, DoesDatabaseExist must turn false, Restore must bring it back,
        /// and backup number 1 is removed so it does not stay on disk after the test.
        /// </summary>
        [Test()]
        public void BackupAndRestoreTest()
        {
            _ninjaDbPro.OpenDatabase();

            Person person = new Person();
            person.Name = "John";
            _ninjaDbPro.Save(person);
            _ninjaDbPro.CloseDatabase();

            //Create a backup
            _ninjaDbPro.Backup(1);

            //Delete the database
            _ninjaDbPro.DeleteEntireDatabase();

            Assert.IsFalse(_ninjaDbPro.DoesDatabaseExist());

            //Now restore it
            _ninjaDbPro.Restore(1);

            Assert.IsTrue(_ninjaDbPro.DoesDatabaseExist());

            //Delete the backup
            _ninjaDbPro.DeleteBackup(1);
        }



        /// <summary>
        /// OpenDatabase on a deleted database creates it, so DoesDatabaseExist goes from false to
        /// true. The test closes and deletes again itself.
        /// </summary>
        [Test()]
        public void DoesDatabaseExistTest()
        {
            _ninjaDbPro.DeleteEntireDatabase();
            bool exists = _ninjaDbPro.DoesDatabaseExist();
            Assert.IsFalse(exists);

            _ninjaDbPro.OpenDatabase();
            exists = _ninjaDbPro.DoesDatabaseExist();
            Assert.IsTrue(exists);

            _ninjaDbPro.CloseDatabase();

            _ninjaDbPro.DeleteEntireDatabase();
        }

        /// <summary>
        /// Saves an order with one detail, adds a second detail and saves again. Keys are counted
        /// per type and start at 1, so the order and buyer are 1, the details 1 and 2, and the
        /// products 1 and 2. The second save must keep the existing keys and give only the new
        /// detail and product the next number.
        /// </summary>
        [Test()]
        public void TestAutoIncrementWithIndexCaching()
        {
            Order order = new Order();
            order.Buyer = new Person();
            order.Buyer.Name = "John Doe";
            order.Buyer.DateCreated = DateTime.Now;

            //Add Items
            order.OrderDetails = new List<OrderDetail>();

            OrderDetail orderDetail1 = new OrderDetail();
            orderDetail1.Item = new Product();
            orderDetail1.Item.Name = "Wizard";
            orderDetail1.Item.Cost = 29.98M;
            orderDetail1.Quantity = 2;
            orderDetail1.Order = order;
            order.OrderDetails.Add(orderDetail1);

            _ninjaDbPro.OpenDatabase();

            _ninjaDbPro.Save(order);

            OrderDetail orderDetail2 = new OrderDetail();
            orderDetail2.Item = new Product();
            orderDetail2.Item.Name = ".NET Caching Library";
            orderDetail2.Item.Cost = 199.95M;
            orderDetail2.Quantity = 1;
            orderDetail2.Order = order;
            order.OrderDetails.Add(orderDetail2);

            //Save the whole tree
            _ninjaDbPro.Save(order);

            Assert.AreEqual(1, order.OrderId);
            Assert.AreEqual(1, order.Buyer.PersonId);
            Assert.AreEqual(1, order.OrderDetails[0].OrderDetailId);
            Assert.AreEqual(2, order.OrderDetails[1].OrderDetailId);
            Assert.AreEqual(1, order.OrderDetails[0].Item.ProductId);
            Assert.AreEqual(2, order.OrderDetails[1].Item.ProductId);
        }

        /// <summary>
        /// Same sequence and expected keys as TestAutoIncrementWithIndexCaching, run through the
        /// same default instance.
        /// </summary>
        [Test()]
        public void TestAutoIncrementWithNOIndexCaching()
        {
            Order order = new Order();
            order.Buyer = new Person();
            order.Buyer.Name = "John Doe";
            order.Buyer.DateCreated = DateTime.Now;

            //Add Items
            order.OrderDetails = new List<OrderDetail>();

            OrderDetail orderDetail1 = new OrderDetail();
            orderDetail1.Item = new Product();
            orderDetail1.Item.Name = "Wizard";
            orderDetail1.Item.Cost = 29.98M;
            orderDetail1.Quantity = 2;
            orderDetail1.Order = order;
            order.OrderDetails.Add(orderDetail1);

            _ninjaDbPro.OpenDatabase();

            _ninjaDbPro.Save(order);

            OrderDetail orderDetail2 = new OrderDetail();
            orderDetail2.Item = new Product();
            orderDetail2.Item.Name = ".NET Caching Library";
            orderDetail2.Item.Cost = 199.95M;
            orderDetail2.Quantity = 1;
            orderDetail2.Order = order;
            order.OrderDetails.Add(orderDetail2);

            //Save the whole tree
            _ninjaDbPro.Save(order);

            Assert.AreEqual(1, order.OrderId);
            Assert.AreEqual(1, order.Buyer.PersonId);
            Assert.AreEqual(1, order.OrderDetails[0].OrderDetailId);
            Assert.AreEqual(2, order.OrderDetails[1].OrderDetailId);
            Assert.AreEqual(1, order.OrderDetails[0].Item.ProductId);
            Assert.AreEqual(2, order.OrderDetails[1].Item.ProductId);
        }

        /// <summary>
        /// After saving and closing, IsDatabaseOpen must be false. The elapsed time is only
        /// printed.
        /// </summary>
        [Test()]
        public void CloseDatabaseTest()
        {
            DateTime start = DateTime.Now;
            _ninjaDbPro.OpenDatabase();

            Person person = new Person();
            person.DateCreated = DateTime.Now;
            person.Name = "Paul";
            _ninjaDbPro.Save(person);


            _ninjaDbPro.CloseDatabase();
            Assert.IsFalse(_ninjaDbPro.IsDatabaseOpen);

            TimeSpan elapsed = DateTime.Now.Subtract(start);
            Console.WriteLine(string.Format("SilverlightDb.ninjaDbPro.CloseDatabase Time Elapsed: {0}", elapsed));
        }

        /// <summary>
        /// Assigns a new, unopened instance on TestDir to the field and checks that the constructor
        /// arguments come back from DatabaseDirectory and DatabaseName. Cleanup then deletes
        /// TestDir's database instead of MyDirectory's.
        /// </summary>
        [Test()]
        public void DbConstructorTest()
        {
            DateTime start = DateTime.Now;
            string directory = "TestDir";
            _ninjaDbPro = new NinjaDbPro(directory, "TestDatabaseName");
            Assert.AreEqual(directory, _ninjaDbPro.DatabaseDirectory);
            Assert.AreEqual("TestDatabaseName", _ninjaDbPro.DatabaseName);


            TimeSpan elapsed = DateTime.Now.Subtract(start);
            Console.WriteLine(string.Format("SilverlightDb.ninjaDbPro.DbConstructor Time Elapsed: {0}", elapsed));
        }

        /// <summary>
        /// Delete&lt;T&gt;(key) returns 1 for the one record removed, and loading the same key
        /// afterwards returns null.
        /// </summary>
        [Test()]
        public void DeleteTest()
        {
            DateTime start = DateTime.Now;
            int expected = 1;
            _ninjaDbPro.OpenDatabase();

            Person person = new Person();
            person.DateCreated = DateTime.Now;
            person.Name = "Paul";
            _ninjaDbPro.Save(person);

            int actual = _ninjaDbPro.Delete<Person>(person.PersonId);

            Assert.AreEqual(expected, actual, "SilverlightDb.ninjaDbPro.Delete<T> method test failed");
            Person personTest = _ninjaDbPro.Load<Person>(person.PersonId);

            Assert.IsNull(personTest);

            TimeSpan elapsed = DateTime.Now.Subtract(start);
            Console.WriteLine(string.Format("SilverlightDb.ninjaDbPro.Delete<T> Time Elapsed: {0}", elapsed));
        }

        /// <summary>
        /// Truncate&lt;Person&gt; removes every Person and returns how many it removed, 2 here. The
        /// Movie saved alongside is untouched, as the count of one afterwards shows.
        /// </summary>
        [Test()]
        public void DeleteAllTest()
        {
            DateTime start = DateTime.Now;
            int expected = 2;
            _ninjaDbPro.OpenDatabase();

            Person person = new Person();
            person.DateCreated = DateTime.Now;
            person.Name = "Paul1";
            _ninjaDbPro.Save(person);

            Person person2 = new Person();
            person2.DateCreated = DateTime.Now;
            person2.Name = "Paul2";
            _ninjaDbPro.Save(person2);

            Movie movie = new Movie();
            movie.Name = "Raiders of The Lost Ark";
            _ninjaDbPro.Save(movie);

            List<Person> people = _ninjaDbPro.LoadAll<Person>();
            Assert.AreEqual(2, people.Count);

            int actual = _ninjaDbPro.Truncate<Person>();

            Assert.AreEqual(expected, actual, "SilverlightDb.ninjaDbPro.Truncate<T> method test failed");
            people = _ninjaDbPro.LoadAll<Person>();
            Assert.AreEqual(0, people.Count);

            List<Movie> movies = _ninjaDbPro.LoadAll<Movie>();
            Assert.AreEqual(1, movies.Count);

            TimeSpan elapsed = DateTime.Now.Subtract(start);
            Console.WriteLine(string.Format("SilverlightDb.ninjaDbPro.Truncate<T> Time Elapsed: {0}", elapsed));
        }

        /// <summary>
        /// Saves and checks two persons and a movie, then calls DeleteEntireDatabase without
        /// closing. The ExpectedException attribute makes the test pass only if that call throws
        /// NinjaDbProException.
        /// </summary>
        [Test()]
        [ExpectedException(typeof(NinjaDbProException))]
        public void DeleteEntireDatabaseWhileOpenTest()
        {
            _ninjaDbPro.OpenDatabase();

            Person person = new Person();
            person.DateCreated = DateTime.Now;
            person.Name = "Paul1";
            _ninjaDbPro.Save(person);

            Person person2 = new Person();
            person2.DateCreated = DateTime.Now;
            person2.Name = "Paul2";
            _ninjaDbPro.Save(person2);

            Movie movie = new Movie();
            movie.Name = "Raiders of The Lost Ark";
            _ninjaDbPro.Save(movie);

            List<Person> people = _ninjaDbPro.LoadAll<Person>();
            Assert.AreEqual(2, people.Count);

            List<Movie> movies = _ninjaDbPro.LoadAll<Movie>();
            Assert.AreEqual(1, movies.Count);

            _ninjaDbPro.DeleteEntireDatabase();
        }

        /// <summary>
        /// Fills the database, then closes, deletes it and reopens. Both tables must be empty, and
        /// both files must be back to the sizes of a brand-new database.
        /// </summary>
        [Test()]
        public void DeleteEntireDatabaseTest()
        {
            DateTime start = DateTime.Now;
            _ninjaDbPro.OpenDatabase();

            Person person = new Person();
            person.DateCreated = DateTime.Now;
            person.Name = "Paul1";
            _ninjaDbPro.Save(person);

            Person person2 = new Person();
            person2.DateCreated = DateTime.Now;
            person2.Name = "Paul2";
            _ninjaDbPro.Save(person2);

            Movie movie = new Movie();
            movie.Name = "Raiders of The Lost Ark";
            _ninjaDbPro.Save(movie);

            List<Person> people2 = _ninjaDbPro.LoadAll<Person>();
            Assert.AreEqual(2, people2.Count);

            List<Movie> movies2 = _ninjaDbPro.LoadAll<Movie>();
            Assert.AreEqual(1, movies2.Count);

            _ninjaDbPro.CloseDatabase();
            _ninjaDbPro.DeleteEntireDatabase();

            _ninjaDbPro.OpenDatabase();
            people2 = _ninjaDbPro.LoadAll<Person>();
            Assert.AreEqual(0, people2.Count);

            movies2 = _ninjaDbPro.LoadAll<Movie>();
            Assert.AreEqual(0, movies2.Count);

            Assert.AreEqual(BASE_DATA_FILE_SIZE, _ninjaDbPro.DataFileSize);
            Assert.AreEqual(BASE_INDEX_FILE_SIZE, _ninjaDbPro.IndexFileSize);

            TimeSpan elapsed = DateTime.Now.Subtract(start);
            Console.WriteLine(string.Format("SilverlightDb.ninjaDbPro.DeleteEntireDatabase Time Elapsed: {0}", elapsed));
        }

        /// <summary>
        /// After Dispose, IsDatabaseOpen must be false and OpenDatabase must throw
        /// ObjectDisposedException. The assert sits inside the try, but an assertion failure is not
        /// an ObjectDisposedException, so it is not swallowed by the catch. Cleanup then meets a
        /// disposed instance, and its catch-all absorbs anything that throws.
        /// </summary>
        [Test()]
        public void DisposeTest()
        {
            DateTime start = DateTime.Now;
            _ninjaDbPro.OpenDatabase();

            Person person = new Person();
            person.DateCreated = DateTime.Now;
            person.Name = "Paul";
            _ninjaDbPro.Save(person);

            _ninjaDbPro.Dispose();

            Thread.Sleep(1000);

            bool result = false;

            try
            {
                Assert.IsFalse(_ninjaDbPro.IsDatabaseOpen);
                _ninjaDbPro.OpenDatabase();
            }
            catch (ObjectDisposedException)
            {
                result = true;
            }

            Assert.IsTrue(result);

            TimeSpan elapsed = DateTime.Now.Subtract(start);
            Console.WriteLine(string.Format("SilverlightDb.ninjaDbPro.Dispose Time Elapsed: {0}", elapsed));
        }

        /// <summary>
        /// Saves one person and loads it by the key Save assigned, expecting an equal object.
        /// </summary>
        [Test()]
        public void LoadTest()
        {
            DateTime start = DateTime.Now;
            _ninjaDbPro.OpenDatabase();

            Person person = new Person();
            person.DateCreated = DateTime.Now;
            person.Name = "Paul";
            _ninjaDbPro.Save(person);

            Person personTest = _ninjaDbPro.Load<Person>(person.PersonId);

            Assert.IsTrue(_compareObjects.Compare(person, personTest));

            TimeSpan elapsed = DateTime.Now.Subtract(start);
            Console.WriteLine(string.Format("SilverlightDb.ninjaDbPro.Load<T> Time Elapsed: {0}", elapsed));
        }

        /// <summary>
        /// LoadAll returns the persons in the order they were saved, which the index-based
        /// comparisons depend on.
        /// </summary>
        [Test()]
        public void LoadAllTest()
        {
            DateTime start = DateTime.Now;
            _ninjaDbPro.OpenDatabase();

            Person person = new Person();
            person.DateCreated = DateTime.Now;
            person.Name = "Paul1";
            _ninjaDbPro.Save(person);

            Person person2 = new Person();
            person2.DateCreated = DateTime.Now;
            person2.Name = "Paul2";
            _ninjaDbPro.Save(person2);

            List<Person> peopleTest = _ninjaDbPro.LoadAll<Person>();
            Assert.AreEqual(2, peopleTest.Count);
            Assert.IsTrue(_compareObjects.Compare(person, peopleTest[0]));
            Assert.IsTrue(_compareObjects.Compare(person2, peopleTest[1]));

            TimeSpan elapsed = DateTime.Now.Subtract(start);
            Console.WriteLine(string.Format("SilverlightDb.ninjaDbPro.LoadAll<T> Time Elapsed: {0}", elapsed));
        }

        /// <summary>
        /// After one Person is saved, LoadSchema reports a single table for Person with three
        /// fields: PersonId as long, Name as string and DateCreated as DateTime.
        /// </summary>
        [Test()]
        public void LoadSchemaTest()
        {
            DateTime start = DateTime.Now;
            _ninjaDbPro.OpenDatabase();

            Person person = new Person();
            person.DateCreated = DateTime.Now;
            person.Name = "Paul1";
            _ninjaDbPro.Save(person);

            List<Table> tables = _ninjaDbPro.LoadSchema();
            Assert.AreEqual(1, tables.Count);
            Assert.AreEqual(typeof(Person), tables[0].TableType);
            Assert.AreEqual(3, tables[0].Fields.Count);
            Assert.AreEqual(typeof(long), tables[0].Fields.Find(o => o.Name == "PersonId").FieldType);
            Assert.AreEqual(typeof(string), tables[0].Fields.Find(o => o.Name == "Name").FieldType);
            Assert.AreEqual(typeof(DateTime), tables[0].Fields.Find(o => o.Name == "DateCreated").FieldType);

            TimeSpan elapsed = DateTime.Now.Subtract(start);
            Console.WriteLine(string.Format("SilverlightDb.ninjaDbPro.LoadSchema Time Elapsed: {0}", elapsed));
        }

        /// <summary>
        /// Opening an already open database must throw NinjaDbProException.
        /// </summary>
        [Test()]
        [ExpectedException(typeof(NinjaDbProException))]
        public void OpenDatabaseTwiceTest()
        {
            _ninjaDbPro.OpenDatabase();
            _ninjaDbPro.OpenDatabase();

        }

        /// <summary>
        /// After OpenDatabase, IsDatabaseOpen must be true.
        /// </summary>
        [Test()]
        public void OpenDatabaseTest()
        {
            DateTime start = DateTime.Now;
            _ninjaDbPro.OpenDatabase();
            Assert.IsTrue(_ninjaDbPro.IsDatabaseOpen);

            TimeSpan elapsed = DateTime.Now.Subtract(start);
            Console.WriteLine(string.Format("SilverlightDb.ninjaDbPro.OpenDatabase Time Elapsed: {0}", elapsed));
        }

        /// <summary>
        /// Records the empty file size, saves two persons and deletes both. Deleting alone must
        /// leave the file size unchanged, and only Pack shrinks the file, reporting the bytes it
        /// reclaimed.
        /// </summary>
        [Test()]
        public void PackTest()
        {
            DateTime start = DateTime.Now;
            _ninjaDbPro.OpenDatabase();
            long basePackSize = _ninjaDbPro.DataFileSize;

            Person person = new Person();
            person.DateCreated = DateTime.Now;
            person.Name = "Paul1";
            _ninjaDbPro.Save(person);


            Person person2 = new Person();
            person2.DateCreated = DateTime.Now;
            person2.Name = "Paul2";
            _ninjaDbPro.Save(person2);
            long oldSize = _ninjaDbPro.DataFileSize;


            _ninjaDbPro.Delete<Person>(person.PersonId);
            _ninjaDbPro.Delete<Person>(person2.PersonId);

            Assert.AreEqual(oldSize, _ninjaDbPro.DataFileSize);

            long bytesReclaimed = _ninjaDbPro.Pack();

            // Pack returns the number of bytes it reclaimed. With a base of 8 and oldSize of 120, it
            // must return 112 and leave the file at 8.
            Assert.AreEqual(oldSize - basePackSize, bytesReclaimed);
            Assert.AreEqual(basePackSize, _ninjaDbPro.DataFileSize);

            TimeSpan elapsed = DateTime.Now.Subtract(start);
            Console.WriteLine(string.Format("SilverlightDb.ninjaDbPro.Pack Time Elapsed: {0}", elapsed));
        }

        /// <summary>
        /// RowCount&lt;Person&gt; counts stored Person records, two here.
        /// </summary>
        [Test()]
        public void RowCountTest()
        {
            DateTime start = DateTime.Now;
            int expected = 2;
            _ninjaDbPro.OpenDatabase();

            Person person = new Person();
            person.DateCreated = DateTime.Now;
            person.Name = "Paul1";
            _ninjaDbPro.Save(person);

            Person person2 = new Person();
            person2.DateCreated = DateTime.Now;
            person2.Name = "Paul2";
            _ninjaDbPro.Save(person2);

            int actual = _ninjaDbPro.RowCount<Person>();

            Assert.AreEqual(expected, actual, "SilverlightDb.ninjaDbPro.RowCount<T> method test failed");


            TimeSpan elapsed = DateTime.Now.Subtract(start);
            Console.WriteLine(string.Format("SilverlightDb.ninjaDbPro.RowCount<T> Time Elapsed: {0}", elapsed.ToString()));
        }

        /// <summary>
        /// Saves two persons as one list. The returned list must hold both, and LoadAll must give
        /// back matching objects in the same order.
        /// </summary>
        [Test()]
        public void Save1Test()
        {
            DateTime start = DateTime.Now;
            _ninjaDbPro.OpenDatabase();
            List<Person> people = new List<Person>();

            Person person = new Person();
            person.DateCreated = DateTime.Now;
            person.Name = "Paul1";
            people.Add(person);

            Person person2 = new Person();
            person2.DateCreated = DateTime.Now;
            person2.Name = "Paul2";
            people.Add(person2);

            people = _ninjaDbPro.Save(people);
            Assert.AreEqual(2, people.Count);

            List<Person> peopleTest = _ninjaDbPro.LoadAll<Person>();
            Assert.IsTrue(_compareObjects.Compare(people, peopleTest));

            TimeSpan elapsed = DateTime.Now.Subtract(start);
            Console.WriteLine(string.Format("SilverlightDb.ninjaDbPro.Save<T>1 Time Elapsed: {0}", elapsed));
        }

        /// <summary>
        /// Save on a single object returns it with a positive key assigned, and loading that key
        /// gives an equal object.
        /// </summary>
        [Test()]
        public void Save2Test()
        {
            DateTime start = DateTime.Now;
            _ninjaDbPro.OpenDatabase();
            List<Person> people = new List<Person>();

            Person person = new Person();
            person.DateCreated = DateTime.Now;
            person.Name = "Paul1";
            people.Add(person);

            person = _ninjaDbPro.Save(person);

            Assert.IsTrue(person.PersonId > 0);

            Person personTest = _ninjaDbPro.Load<Person>(person.PersonId);

            Assert.IsTrue(_compareObjects.Compare(person, personTest));

            TimeSpan elapsed = DateTime.Now.Subtract(start);
            Console.WriteLine(string.Format("SilverlightDb.ninjaDbPro.Save<T>2 Time Elapsed: {0}", elapsed));
        }

        /// <summary>
        /// Save, close, reopen on the same instance, then update the name. Loading must show the
        /// update.
        /// </summary>
        [Test()]
        public void UpdateRegistrationTest()
        {
            Person person = new Person();
            person.Name = "Paul";

            _ninjaDbPro.OpenDatabase();
            _ninjaDbPro.Save(person);
            _ninjaDbPro.CloseDatabase();

            _ninjaDbPro.OpenDatabase();
            person.Name = "Paul Carter";
            _ninjaDbPro.Save(person);

            Person person2 = _ninjaDbPro.Load<Person>(person.PersonId);
            if (!_compareObjects.Compare(person, person2)) Assert.Fail(_compareObjects.DifferencesString);
        }


        /// <summary>
        /// Save, close, reopen, then load and compare.
        /// </summary>
        [Test()]
        public void LoadRegistrationTest()
        {
            Person person = new Person();
            person.Name = "Paul";

            _ninjaDbPro.OpenDatabase();
            _ninjaDbPro.Save(person);
            _ninjaDbPro.CloseDatabase();

            _ninjaDbPro.OpenDatabase();
            Person person2 = _ninjaDbPro.Load<Person>(person.PersonId);
            if (!_compareObjects.Compare(person, person2)) Assert.Fail(_compareObjects.DifferencesString);

        }

        /// <summary>
        /// Save, close, reopen, then delete by key. Delete must report one removal and loading must
        /// return null.
        /// </summary>
        [Test()]
        public void DeleteRegistrationTest()
        {
            Person person = new Person();
            person.Name = "Paul";

            _ninjaDbPro.OpenDatabase();
            _ninjaDbPro.Save(person);
            _ninjaDbPro.CloseDatabase();

            _ninjaDbPro.OpenDatabase();

            Assert.AreEqual(1, _ninjaDbPro.Delete<Person>(person.PersonId));
            Person person2 = _ninjaDbPro.Load<Person>(person.PersonId);

            Assert.IsNull(person2);
        }

        /// <summary>
        /// The ExpectedException attribute requires Save to throw NinjaDbProException for a Ball,
        /// which has no key to generate.
        /// </summary>
        [Test()]
        [ExpectedException(typeof(NinjaDbProException))]
        public void MissingPrimaryKeyTest()
        {
            //Ball has an int primary key.  We don't have a set method so no auto-increment available.
            Ball ball = new Ball();
            ball.Color = "Red";

            _ninjaDbPro.OpenDatabase();
            _ninjaDbPro.Save(ball);
        }

        /// <summary>
        /// Saving the employer also reaches the employee in its list, so the employee's empty
        /// required fields must make Save throw NinjaDbProException.
        /// </summary>
        [Test()]
        [ExpectedException(typeof(NinjaDbProException))]
        public void ViolationOfChildConstraints()
        {
            Employer company = new Employer();
            company.Employees = new List<Employee>();
            Employee employee = new Employee();
            company.Employees.Add(employee);
            //NOT adding any values. This is a violation of the constraints

            _ninjaDbPro.OpenDatabase();
            _ninjaDbPro.Save(company);
        }

        /// <summary>
        /// Saving a list writes the generated key into the original object in that list, so
        /// people[0] has key 1 even though the returned list is not used.
        /// </summary>
        [Test()]
        public void InsertListVerifyPrimaryKeyTest()
        {
            _ninjaDbPro.OpenDatabase();
            List<Person> people = new List<Person>();
            Person p1 = new Person();
            p1.Name = "Paul";
            people.Add(p1);
            _ninjaDbPro.Save(people);

            List<Person> p = _ninjaDbPro.LoadAll<Person>();

            Assert.AreEqual(1, people[0].PersonId);

        }

        /// <summary>
        /// Key numbering survives a close and a new instance on the same files: the first person
        /// gets 1, and the next person saved through the new instance gets 2, not 1 again.
        /// </summary>
        [Test()]
        public void InsertSaveCloseThenInsertPrimaryKeyTest()
        {
            _ninjaDbPro.OpenDatabase();
            Person person = new Person();
            person.Name = "John";
            _ninjaDbPro.Save(person);

            Assert.AreEqual(1, person.PersonId);

            _ninjaDbPro.CloseDatabase();

            _ninjaDbPro = new NinjaDbPro("MyDirectory", "MyDatabase");
            _ninjaDbPro.OpenDatabase();

            Person person2 = new Person();
            person2.Name = "Sue";
            _ninjaDbPro.Save(person2);

            Assert.AreEqual(2, person2.PersonId);
        }

        /// <summary>
        /// Only PhoneNum is filled, so Save must fail the Employee constraints with
        /// NinjaDbProException.
        /// </summary>
        [Test]
        [ExpectedException(typeof(NinjaDbProException))]
        public void ConstraintIntegrationTest()
        {
            //Employee has two not null constraints on string fields
            _ninjaDbPro.OpenDatabase();
            Employee emp = new Employee();
            emp.PhoneNum = "012345678901";

            _ninjaDbPro.Save(emp);
        }

        /// <summary>
        /// A nonzero key on an empty table makes Save an update of a missing record, which must
        /// throw. TestUpdateAfterDeleteDatabase checks the exact message of the same case.
        /// </summary>
        [Test()]
        [ExpectedException(typeof(NinjaDbProException))]
        public void UpdateUnknownType()
        {
            _ninjaDbPro.OpenDatabase();
            Person person = new Person();
            person.Name = "Paul";
            person.PersonId = 1;

            //No records in the database
            _ninjaDbPro.Save(person);

        }

        /// <summary>
        /// The first close succeeds and the second must throw NinjaDbProException, which is why
        /// Cleanup checks IsDatabaseOpen before closing.
        /// </summary>
        [Test()]
        [ExpectedException(typeof(NinjaDbProException))]
        public void CloseTheDatabaseWhenItIsAlreadyClosed()
        {
            _ninjaDbPro.OpenDatabase();
            _ninjaDbPro.CloseDatabase();

            //This should throw an error because it is already closed
            _ninjaDbPro.CloseDatabase();
        }

        /// <summary>
        /// Save without OpenDatabase must throw NinjaDbProException.
        /// </summary>
        [Test()]
        [ExpectedException(typeof(NinjaDbProException))]
        public void CheckNotIsOpenedTest()
        {
            //Should throw error if the database is not open
            Person person = new Person();
            person.Name = "Paul";

            _ninjaDbPro.Save(person);
        }

        /// <summary>
        /// Deletes by key straight after saving. Loading that key must return null.
        /// </summary>
        [Test()]
        public void TestDeleteByPrimaryKey()
        {
            _ninjaDbPro.OpenDatabase();
            Person person = new Person();
            person.Name = "Paul";
            _ninjaDbPro.Save(person);
            _ninjaDbPro.Delete<Person>(person.PersonId);

            Assert.IsNull(_ninjaDbPro.Load<Person>(person.PersonId));
        }

        /// <summary>
        /// One Save(order) on a tree of order, buyer, two details and their products must give the
        /// order, both details and the buyer positive keys. The loaded order must match the whole
        /// tree. The buyer can also be loaded on its own as a Person with the same key, name and
        /// date.
        /// </summary>
        [Test()]
        public void TestSavingEntireTree()
        {
            Order order = new Order();
            order.Buyer = new Person();
            order.Buyer.Name = "John Doe";
            order.Buyer.DateCreated = DateTime.Now;

            //Add Items
            order.OrderDetails = new List<OrderDetail>();

            OrderDetail orderDetail1 = new OrderDetail();
            orderDetail1.Item = new Product();
            orderDetail1.Item.Name = "Wizard";
            orderDetail1.Item.Cost = 29.98M;
            orderDetail1.Quantity = 2;
            orderDetail1.Order = order;
            order.OrderDetails.Add(orderDetail1);

            OrderDetail orderDetail2 = new OrderDetail();
            orderDetail2.Item = new Product();
            orderDetail2.Item.Name = ".NET Caching Library";
            orderDetail2.Item.Cost = 199.95M;
            orderDetail2.Quantity = 1;
            orderDetail2.Order = order;
            order.OrderDetails.Add(orderDetail2);

            _ninjaDbPro.OpenDatabase();

            //Save the whole tree
            _ninjaDbPro.Save(order);

            Assert.IsTrue(order.OrderId > 0);
            Assert.IsTrue(order.OrderDetails[0].OrderDetailId > 0);
            Assert.IsTrue(order.OrderDetails[1].OrderDetailId > 0);
            Assert.IsTrue(order.Buyer.PersonId > 0);

            //Load it back
            Order orderTest = _ninjaDbPro.Load<Order>(order.OrderId);
            Assert.IsTrue(_compareObjects.Compare(order, orderTest));

            Person personTest = _ninjaDbPro.Load<Person>(order.Buyer.PersonId);
            Assert.AreEqual(order.Buyer.PersonId, personTest.PersonId);
            Assert.AreEqual(order.Buyer.Name, personTest.Name);
            Assert.AreEqual(order.Buyer.DateCreated, personTest.DateCreated);
        }

        /// <summary>
        /// Three persons are saved and the middle one is deleted and packed. The other two must
        /// load unchanged and both files must be smaller. Re-inserting the deleted person with key
        /// 0 must restore both sizes exactly to their values before the delete.
        /// </summary>
        [Test()]
        public void TestDeletingInTheMiddle()
        {
            _ninjaDbPro.OpenDatabase();
            Person person1 = new Person();
            person1.DateCreated = DateTime.Now.AddDays(-1);
            person1.Name = "Paul1";
            _ninjaDbPro.Save(person1);

            Person person2 = new Person();
            person2.DateCreated = DateTime.Now.AddDays(-2);
            person2.Name = "Paul2";
            _ninjaDbPro.Save(person2);

            Person person3 = new Person();
            person3.DateCreated = DateTime.Now.AddDays(-3);
            person3.Name = "Paul3";
            _ninjaDbPro.Save(person3);

            long dataSize = _ninjaDbPro.DataFileSize;
            long indexSize = _ninjaDbPro.IndexFileSize;

            _ninjaDbPro.Delete<Person>(person2.PersonId);         //In the middle
            _ninjaDbPro.Pack();
            Person loaded1 = _ninjaDbPro.Load<Person>(person1.PersonId);
            if (!_compareObjects.Compare(loaded1, person1)) Assert.Fail(_compareObjects.DifferencesString);
            Person loaded3 = _ninjaDbPro.Load<Person>(person3.PersonId);
            if (!_compareObjects.Compare(loaded3, person3)) Assert.Fail(_compareObjects.DifferencesString);
            Assert.Greater(dataSize, _ninjaDbPro.DataFileSize);
            Assert.Greater(indexSize, _ninjaDbPro.IndexFileSize);

            // A key of 0 makes Save insert a new record, while keeping the old key would fail as
            // an update of a deleted record, as TestUpdateWhenDoesNotExist expects.
            person2.PersonId = 0;               //This will be a new record because it was never saved AFTER the delete occurred
            _ninjaDbPro.Save(person2);

            Assert.AreEqual(dataSize, _ninjaDbPro.DataFileSize);
            Assert.AreEqual(indexSize, _ninjaDbPro.IndexFileSize);

        }

        /// <summary>
        /// Same as TestDeletingInTheMiddle with a close and reopen after Pack, so the packed layout
        /// must load correctly from the files.
        /// </summary>
        [Test()]
        public void TestDeletingInTheMiddleCloseOpen()
        {
            _ninjaDbPro.OpenDatabase();
            Person person1 = new Person();
            person1.DateCreated = DateTime.Now.AddDays(-1);
            person1.Name = "Paul1";
            _ninjaDbPro.Save(person1);

            Person person2 = new Person();
            person2.DateCreated = DateTime.Now.AddDays(-2);
            person2.Name = "Paul2";
            _ninjaDbPro.Save(person2);

            Person person3 = new Person();
            person3.DateCreated = DateTime.Now.AddDays(-3);
            person3.Name = "Paul3";
            _ninjaDbPro.Save(person3);

            long dataSize = _ninjaDbPro.DataFileSize;
            long indexSize = _ninjaDbPro.IndexFileSize;

            _ninjaDbPro.Delete<Person>(person2.PersonId);         //In the middle
            _ninjaDbPro.Pack();
            _ninjaDbPro.CloseDatabase();
            _ninjaDbPro.OpenDatabase();

            Person loaded1 = _ninjaDbPro.Load<Person>(person1.PersonId);
            if (!_compareObjects.Compare(loaded1, person1)) Assert.Fail(_compareObjects.DifferencesString);
            Person loaded3 = _ninjaDbPro.Load<Person>(person3.PersonId);
            if (!_compareObjects.Compare(loaded3, person3)) Assert.Fail(_compareObjects.DifferencesString);
            Assert.Greater(dataSize, _ninjaDbPro.DataFileSize);
            Assert.Greater(indexSize, _ninjaDbPro.IndexFileSize);

            person2.PersonId = 0;             //This will be a new record because it was never saved AFTER the delete occurred
            _ninjaDbPro.Save(person2);

            Assert.AreEqual(dataSize, _ninjaDbPro.DataFileSize);
            Assert.AreEqual(indexSize, _ninjaDbPro.IndexFileSize);

        }

        /// <summary>
        /// Deletes the last of three persons. Pack must shrink both files, and re-inserting with
        /// key 0 must return them exactly to their earlier sizes.
        /// </summary>
        [Test()]
        public void TestDeletingAtTheEnd()
        {
            _ninjaDbPro.OpenDatabase();
            Person person1 = new Person();
            person1.DateCreated = DateTime.Now.AddDays(-1);
            person1.Name = "Paul1";
            _ninjaDbPro.Save(person1);

            Person person2 = new Person();
            person2.DateCreated = DateTime.Now.AddDays(-2);
            person2.Name = "Paul2";
            _ninjaDbPro.Save(person2);

            Person person3 = new Person();
            person3.DateCreated = DateTime.Now.AddDays(-3);
            person3.Name = "Paul3";
            _ninjaDbPro.Save(person3);

            long dataSize = _ninjaDbPro.DataFileSize;
            long indexSize = _ninjaDbPro.IndexFileSize;

            _ninjaDbPro.Delete<Person>(person3.PersonId);         //Last entry
            _ninjaDbPro.Pack();
            Person loaded1 = _ninjaDbPro.Load<Person>(person1.PersonId);
            if (!_compareObjects.Compare(loaded1, person1)) Assert.Fail(_compareObjects.DifferencesString);
            Person loaded2 = _ninjaDbPro.Load<Person>(person2.PersonId);
            if (!_compareObjects.Compare(loaded2, person2)) Assert.Fail(_compareObjects.DifferencesString);
            Assert.Greater(dataSize, _ninjaDbPro.DataFileSize);
            Assert.Greater(indexSize, _ninjaDbPro.IndexFileSize);

            person3.PersonId = 0;             //This will be a new record because it was never saved AFTER the delete occurred
            _ninjaDbPro.Save(person3);

            Assert.AreEqual(dataSize, _ninjaDbPro.DataFileSize);
            Assert.AreEqual(indexSize, _ninjaDbPro.IndexFileSize);
        }

        /// <summary>
        /// Last-record deletion again, with a close and reopen after Pack before the checks.
        /// </summary>
        [Test()]
        public void TestDeletingAtTheEndCloseOpen()
        {
            _ninjaDbPro.OpenDatabase();
            Person person1 = new Person();
            person1.DateCreated = DateTime.Now.AddDays(-1);
            person1.Name = "Paul1";
            _ninjaDbPro.Save(person1);

            Person person2 = new Person();
            person2.DateCreated = DateTime.Now.AddDays(-2);
            person2.Name = "Paul2";
            _ninjaDbPro.Save(person2);

            Person person3 = new Person();
            person3.DateCreated = DateTime.Now.AddDays(-3);
            person3.Name = "Paul3";
            _ninjaDbPro.Save(person3);

            long dataSize = _ninjaDbPro.DataFileSize;
            long indexSize = _ninjaDbPro.IndexFileSize;

            _ninjaDbPro.Delete<Person>(person3.PersonId);         //Last item
            _ninjaDbPro.Pack();
            _ninjaDbPro.CloseDatabase();
            _ninjaDbPro.OpenDatabase();

            Person loaded1 = _ninjaDbPro.Load<Person>(person1.PersonId);
            if (!_compareObjects.Compare(loaded1, person1)) Assert.Fail(_compareObjects.DifferencesString);
            Person loaded2 = _ninjaDbPro.Load<Person>(person2.PersonId);
            if (!_compareObjects.Compare(loaded2, person2)) Assert.Fail(_compareObjects.DifferencesString);
            Assert.Greater(dataSize, _ninjaDbPro.DataFileSize);
            Assert.Greater(indexSize, _ninjaDbPro.IndexFileSize);

            person3.PersonId = 0;             //This will be a new record because it was never saved AFTER the delete occurred
            _ninjaDbPro.Save(person3);

            Assert.AreEqual(dataSize, _ninjaDbPro.DataFileSize);
            Assert.AreEqual(indexSize, _ninjaDbPro.IndexFileSize);
        }

        /// <summary>
        /// Deletes the first of three persons, so Pack has to move the two later records. Both must
        /// still load equal, and re-inserting with key 0 must restore both file sizes exactly.
        /// </summary>
        [Test()]
        public void TestDeletingAtTheBeginning()
        {
            _ninjaDbPro.OpenDatabase();
            Person person1 = new Person();
            person1.DateCreated = DateTime.Now.AddDays(-1);
            person1.Name = "Paul1";
            _ninjaDbPro.Save(person1);

            Person person2 = new Person();
            person2.DateCreated = DateTime.Now.AddDays(-2);
            person2.Name = "Paul2";
            _ninjaDbPro.Save(person2);

            Person person3 = new Person();
            person3.DateCreated = DateTime.Now.AddDays(-3);
            person3.Name = "Paul3";
            _ninjaDbPro.Save(person3);

            long dataSize = _ninjaDbPro.DataFileSize;
            long indexSize = _ninjaDbPro.IndexFileSize;

            _ninjaDbPro.Delete<Person>(person1.PersonId);  //First item
            _ninjaDbPro.Pack();
            Person loaded2 = _ninjaDbPro.Load<Person>(person2.PersonId);
            if (!_compareObjects.Compare(loaded2, person2)) Assert.Fail(_compareObjects.DifferencesString);
            Person loaded3 = _ninjaDbPro.Load<Person>(person3.PersonId);
            if (!_compareObjects.Compare(loaded3, person3)) Assert.Fail(_compareObjects.DifferencesString);
            Assert.Greater(dataSize, _ninjaDbPro.DataFileSize);
            Assert.Greater(indexSize, _ninjaDbPro.IndexFileSize);

            person1.PersonId = 0;                //This will be a new record because it was never saved AFTER the delete occurred
            _ninjaDbPro.Save(person1);

            Assert.AreEqual(dataSize, _ninjaDbPro.DataFileSize);
            Assert.AreEqual(indexSize, _ninjaDbPro.IndexFileSize);
        }

        /// <summary>
        /// First-record deletion with a close and reopen after Pack.
        /// </summary>
        [Test()]
        public void TestDeletingAtTheBeginningCloseOpen()
        {
            _ninjaDbPro.OpenDatabase();
            Person person1 = new Person();
            person1.DateCreated = DateTime.Now.AddDays(-1);
            person1.Name = "Paul1";
            _ninjaDbPro.Save(person1);

            Person person2 = new Person();
            person2.DateCreated = DateTime.Now.AddDays(-2);
            person2.Name = "Paul2";
            _ninjaDbPro.Save(person2);

            Person person3 = new Person();
            person3.DateCreated = DateTime.Now.AddDays(-3);
            person3.Name = "Paul3";
            _ninjaDbPro.Save(person3);

            long dataSize = _ninjaDbPro.DataFileSize;
            long indexSize = _ninjaDbPro.IndexFileSize;

            _ninjaDbPro.Delete<Person>(person1.PersonId);  //First item
            _ninjaDbPro.Pack();
            _ninjaDbPro.CloseDatabase();
            _ninjaDbPro.OpenDatabase();

            Person loaded2 = _ninjaDbPro.Load<Person>(person2.PersonId);
            if (!_compareObjects.Compare(loaded2, person2)) Assert.Fail(_compareObjects.DifferencesString);
            Person loaded3 = _ninjaDbPro.Load<Person>(person3.PersonId);
            if (!_compareObjects.Compare(loaded3, person3)) Assert.Fail(_compareObjects.DifferencesString);
            Assert.Greater(dataSize, _ninjaDbPro.DataFileSize);
            Assert.Greater(indexSize, _ninjaDbPro.IndexFileSize);

            person1.PersonId = 0;             //This will be a new record because it was never saved AFTER the delete occurred
            _ninjaDbPro.Save(person1);

            Assert.AreEqual(dataSize, _ninjaDbPro.DataFileSize);
            Assert.AreEqual(indexSize, _ninjaDbPro.IndexFileSize);
        }

        /// <summary>
        /// Renames the first of three persons to another five-character name. The record keeps its
        /// size, so the test expects both file sizes to stay exactly the same.
        /// </summary>
        [Test()]
        public void TestUpdatingAtTheBeginningFits()
        {
            _ninjaDbPro.OpenDatabase();
            Person person1 = new Person();
            person1.DateCreated = DateTime.Now.AddDays(-1);
            person1.Name = "Paul1";
            _ninjaDbPro.Save(person1);

            Person person2 = new Person();
            person2.DateCreated = DateTime.Now.AddDays(-2);
            person2.Name = "Paul2";
            _ninjaDbPro.Save(person2);

            Person person3 = new Person();
            person3.DateCreated = DateTime.Now.AddDays(-3);
            person3.Name = "Paul3";
            _ninjaDbPro.Save(person3);

            long dataSize = _ninjaDbPro.DataFileSize;
            long indexSize = _ninjaDbPro.IndexFileSize;

            person1.Name = "Anna1";
            _ninjaDbPro.Save(person1);

            Assert.AreEqual(dataSize, _ninjaDbPro.DataFileSize);
            Assert.AreEqual(indexSize, _ninjaDbPro.IndexFileSize);
        }

        /// <summary>
        /// Renames the first person from five to fifteen characters. The test expects the data file
        /// to grow while the index file keeps its size.
        /// </summary>
        [Test()]
        public void TestUpdatingAtTheBeginningTooBig()
        {
            _ninjaDbPro.OpenDatabase();
            Person person1 = new Person();
            person1.DateCreated = DateTime.Now.AddDays(-1);
            person1.Name = "Paul1";
            _ninjaDbPro.Save(person1);

            Person person2 = new Person();
            person2.DateCreated = DateTime.Now.AddDays(-2);
            person2.Name = "Paul2";
            _ninjaDbPro.Save(person2);

            Person person3 = new Person();
            person3.DateCreated = DateTime.Now.AddDays(-3);
            person3.Name = "Paul3";
            _ninjaDbPro.Save(person3);

            long dataSize = _ninjaDbPro.DataFileSize;
            long indexSize = _ninjaDbPro.IndexFileSize;

            person1.Name = "SomeLongString1";
            _ninjaDbPro.Save(person1);

            Assert.Greater(_ninjaDbPro.DataFileSize, dataSize);
            Assert.AreEqual(indexSize, _ninjaDbPro.IndexFileSize);
        }

        /// <summary>
        /// Same-length rename of the middle record, with both sizes expected unchanged.
        /// </summary>
        [Test()]
        public void TestUpdatingInTheMiddleFits()
        {
            _ninjaDbPro.OpenDatabase();
            Person person1 = new Person();
            person1.DateCreated = DateTime.Now.AddDays(-1);
            person1.Name = "Paul1";
            _ninjaDbPro.Save(person1);

            Person person2 = new Person();
            person2.DateCreated = DateTime.Now.AddDays(-2);
            person2.Name = "Paul2";
            _ninjaDbPro.Save(person2);

            Person person3 = new Person();
            person3.DateCreated = DateTime.Now.AddDays(-3);
            person3.Name = "Paul3";
            _ninjaDbPro.Save(person3);

            long dataSize = _ninjaDbPro.DataFileSize;
            long indexSize = _ninjaDbPro.IndexFileSize;

            person2.Name = "Anna2";
            _ninjaDbPro.Save(person2);

            Assert.AreEqual(dataSize, _ninjaDbPro.DataFileSize);
            Assert.AreEqual(indexSize, _ninjaDbPro.IndexFileSize);
        }

        /// <summary>
        /// Middle record renamed from five to fifteen characters: the data file must grow, the
        /// index file must not.
        /// </summary>
        [Test()]
        public void TestUpdatingInTheMiddleTooBig()
        {
            _ninjaDbPro.OpenDatabase();
            Person person1 = new Person();
            person1.DateCreated = DateTime.Now.AddDays(-1);
            person1.Name = "Paul1";
            _ninjaDbPro.Save(person1);

            Person person2 = new Person();
            person2.DateCreated = DateTime.Now.AddDays(-2);
            person2.Name = "Paul2";
            _ninjaDbPro.Save(person2);

            Person person3 = new Person();
            person3.DateCreated = DateTime.Now.AddDays(-3);
            person3.Name = "Paul3";
            _ninjaDbPro.Save(person3);

            long dataSize = _ninjaDbPro.DataFileSize;
            long indexSize = _ninjaDbPro.IndexFileSize;

            person2.Name = "Somelongstring2";
            _ninjaDbPro.Save(person2);

            Assert.Greater(_ninjaDbPro.DataFileSize, dataSize);
            Assert.AreEqual(indexSize, _ninjaDbPro.IndexFileSize);
        }

        /// <summary>
        /// Same-length rename of the last record, with both sizes expected unchanged.
        /// </summary>
        [Test()]
        public void TestUpdatingAtTheEndFits()
        {
            _ninjaDbPro.OpenDatabase();
            Person person1 = new Person();
            person1.DateCreated = DateTime.Now.AddDays(-1);
            person1.Name = "Paul1";
            _ninjaDbPro.Save(person1);

            Person person2 = new Person();
            person2.DateCreated = DateTime.Now.AddDays(-2);
            person2.Name = "Paul2";
            _ninjaDbPro.Save(person2);

            Person person3 = new Person();
            person3.DateCreated = DateTime.Now.AddDays(-3);
            person3.Name = "Paul3";
            _ninjaDbPro.Save(person3);

            long dataSize = _ninjaDbPro.DataFileSize;
            long indexSize = _ninjaDbPro.IndexFileSize;

            person3.Name = "Anna3";
            _ninjaDbPro.Save(person3);

            Assert.AreEqual(dataSize, _ninjaDbPro.DataFileSize);
            Assert.AreEqual(indexSize, _ninjaDbPro.IndexFileSize);
        }

        /// <summary>
        /// Last record renamed from five to fifteen characters: the data file must grow, the index
        /// file must not.
        /// </summary>
        [Test()]
        public void TestUpdatingAtTheEndTooBig()
        {
            _ninjaDbPro.OpenDatabase();
            Person person1 = new Person();
            person1.DateCreated = DateTime.Now.AddDays(-1);
            person1.Name = "Paul1";
            _ninjaDbPro.Save(person1);

            Person person2 = new Person();
            person2.DateCreated = DateTime.Now.AddDays(-2);
            person2.Name = "Paul2";
            _ninjaDbPro.Save(person2);

            Person person3 = new Person();
            person3.DateCreated = DateTime.Now.AddDays(-3);
            person3.Name = "Paul3";
            _ninjaDbPro.Save(person3);

            long dataSize = _ninjaDbPro.DataFileSize;
            long indexSize = _ninjaDbPro.IndexFileSize;

            person3.Name = "Somelongstring3";
            _ninjaDbPro.Save(person3);

            Assert.Greater(_ninjaDbPro.DataFileSize, dataSize);
            Assert.AreEqual(indexSize, _ninjaDbPro.IndexFileSize);
        }

        /// <summary>
        /// The person is saved with CompressText and loaded after DataFormat is switched back to
        /// Text. The test expects the record to come back equal, so a record stays readable after
        /// the current format setting changes.
        /// </summary>
        [Test()]
        public void CompressThenSwitchOffCompress()
        {
            _ninjaDbPro.OpenDatabase();
            _ninjaDbPro.DataFormat = EncodingFormat.CompressText;
            Person person1 = new Person();
            person1.DateCreated = DateTime.Now.AddDays(-1);
            person1.Name = "Paul1";
            _ninjaDbPro.Save(person1);

            _ninjaDbPro.DataFormat = EncodingFormat.Text;

            Person person2 = _ninjaDbPro.Load<Person>(person1.PersonId);
            Assert.IsTrue(_compareObjects.Compare(person1, person2));
        }

        /// <summary>
        /// Saved encrypted with a password, then loaded after switching to Text while the password
        /// is still set. The record must come back equal.
        /// </summary>
        [Test()]
        public void EncryptThenSwitchOffEncrypt()
        {
            _ninjaDbPro.OpenDatabase();
            _ninjaDbPro.EncryptionPassword = "TopSecret!";
            _ninjaDbPro.DataFormat = EncodingFormat.Encrypted;
            Person person1 = new Person();
            person1.DateCreated = DateTime.Now.AddDays(-1);
            person1.Name = "Paul1";
            _ninjaDbPro.Save(person1);

            _ninjaDbPro.DataFormat = EncodingFormat.Text;

            Person person2 = _ninjaDbPro.Load<Person>(person1.PersonId);
            Assert.IsTrue(_compareObjects.Compare(person1, person2));
        }

        /// <summary>
        /// Saved compressed and encrypted, then loaded after switching to Text. The record must
        /// come back equal.
        /// </summary>
        [Test()]
        public void CompressAndEncryptThenSwitchOffCompressAndEncrypt()
        {
            _ninjaDbPro.OpenDatabase();
            _ninjaDbPro.EncryptionPassword = "TopSecret!";
            _ninjaDbPro.DataFormat = EncodingFormat.CompressEncrypted;
            Person person1 = new Person();
            person1.DateCreated = DateTime.Now.AddDays(-1);
            person1.Name = "Paul1";
            _ninjaDbPro.Save(person1);

            _ninjaDbPro.DataFormat = EncodingFormat.Text;

            Person person2 = _ninjaDbPro.Load<Person>(person1.PersonId);
            Assert.IsTrue(_compareObjects.Compare(person1, person2));
        }

        /// <summary>
        /// The reverse case: saved as Text, then loaded after compression is switched on.
        /// </summary>
        [Test()]
        public void SwitchOnCompressRetrievePreviouslyUnCompressed()
        {
            _ninjaDbPro.OpenDatabase();
            _ninjaDbPro.DataFormat = EncodingFormat.Text;
            Person person1 = new Person();
            person1.DateCreated = DateTime.Now.AddDays(-1);
            person1.Name = "Paul1";
            _ninjaDbPro.Save(person1);

            _ninjaDbPro.DataFormat = EncodingFormat.CompressText;

            Person person2 = _ninjaDbPro.Load<Person>(person1.PersonId);
            Assert.IsTrue(_compareObjects.Compare(person1, person2));
        }

        /// <summary>
        /// Saved as Text with no password, then loaded after switching to Encrypted and setting a
        /// password. The record must still come back equal.
        /// </summary>
        [Test()]
        public void SwitchOnEncryptRetrievePreviouslyUnEncrypted()
        {
            _ninjaDbPro.OpenDatabase();
            _ninjaDbPro.DataFormat = EncodingFormat.Text;
            Person person1 = new Person();
            person1.DateCreated = DateTime.Now.AddDays(-1);
            person1.Name = "Paul1";
            _ninjaDbPro.Save(person1);

            _ninjaDbPro.DataFormat = EncodingFormat.Encrypted;
            _ninjaDbPro.EncryptionPassword = "Classified";

            Person person2 = _ninjaDbPro.Load<Person>(person1.PersonId);
            Assert.IsTrue(_compareObjects.Compare(person1, person2));
        }

        /// <summary>
        /// Truncate of three persons returns 3 but leaves the data file size unchanged. Pack must
        /// then return both files to the sizes recorded right after opening.
        /// </summary>
        [Test()]
        public void DeleteAllThenPack()
        {
            _ninjaDbPro.OpenDatabase();

            long basePackSize = _ninjaDbPro.DataFileSize;
            long baseIndexSize = _ninjaDbPro.IndexFileSize;


            Person person1 = new Person();
            person1.DateCreated = DateTime.Now.AddDays(-1);
            person1.Name = "Paul1";
            _ninjaDbPro.Save(person1);

            Person person2 = new Person();
            person2.DateCreated = DateTime.Now.AddDays(-2);
            person2.Name = "Paul2";
            _ninjaDbPro.Save(person2);

            Person person3 = new Person();
            person3.DateCreated = DateTime.Now.AddDays(-3);
            person3.Name = "Paul3";
            _ninjaDbPro.Save(person3);

            long oldSize = _ninjaDbPro.DataFileSize;
            long oldIndexSize = _ninjaDbPro.IndexFileSize;

            Assert.AreEqual(3, _ninjaDbPro.Truncate<Person>());
            Assert.AreEqual(oldSize, _ninjaDbPro.DataFileSize);

            _ninjaDbPro.Pack();

            Assert.AreEqual(basePackSize, _ninjaDbPro.DataFileSize);
            Assert.AreEqual(baseIndexSize, _ninjaDbPro.IndexFileSize);
        }

        /// <summary>
        /// The Password is set before saving but comes back null after loading, while Name and ID
        /// survive, so Password is not stored.
        /// </summary>
        [Test()]
        public void TestIgnoreAttribute()
        {
            _ninjaDbPro.OpenDatabase();

            User user = new User();
            user.Name = "Paul";
            user.Password = "Don'tSaveThisPassword";
            _ninjaDbPro.Save(user);

            User testUser = _ninjaDbPro.Load<User>(user.ID);

            Assert.AreEqual(user.Name, testUser.Name);
            Assert.AreEqual(user.ID, testUser.ID);
            Assert.IsNull(testUser.Password);
        }

        /// <summary>
        /// Person uses a long key, as LoadSchemaTest shows. Save must set it above zero and loading
        /// must give an equal object.
        /// </summary>
        [Test()]
        public void PrimaryKeyAsLong()
        {
            _ninjaDbPro.OpenDatabase();

            Person person = new Person();
            person.DateCreated = DateTime.Now;
            person.Name = "Paul";
            _ninjaDbPro.Save(person);
            Assert.Greater(person.PersonId, 0);

            Person personTest = _ninjaDbPro.Load<Person>(person.PersonId);

            Assert.IsTrue(_compareObjects.Compare(person, personTest));

        }

        /// <summary>
        /// Movie's key is read through Id. Save must set it above zero and loading must give an
        /// equal object.
        /// </summary>
        [Test()]
        public void PrimaryKeyAsInt()
        {
            _ninjaDbPro.OpenDatabase();

            Movie movie = new Movie();
            movie.Name = "Raiders of The Lost Ark";
            _ninjaDbPro.Save(movie);
            Assert.Greater(movie.Id, 0);

            Movie movieTest = _ninjaDbPro.Load<Movie>(movie.Id);

            Assert.IsTrue(_compareObjects.Compare(movie, movieTest));
        }

        /// <summary>
        /// Uses the Serializer directly with no database. A TestClasses Movie with Version 2 is
        /// serialized and read back as a TestClasses2 Movie, whose Version is nullable. The value
        /// must arrive as 2.
        /// </summary>
        [Test()]
        public void NonNullableToNullableField()
        {
            //https://ninjadbpro.codeplex.com/discussions/462048

            const int version = 2;

            var movie = new Movie();
            movie.Version = version;

            var ser = new Serializer();
            var bytes = ser.Serialize(movie);
            var nullableMovie = ser.Deserialize<Ninja_Database_Pro_Tests.TestClasses2.Movie>(bytes);

            Assert.IsNotNull(nullableMovie);
            Assert.IsNotNull(nullableMovie.Version);
            Assert.AreEqual(movie.Version, nullableMovie.Version.Value);
        }

        /// <summary>
        /// Same check for ReleaseDate: the DateTime must arrive unchanged in the nullable
        /// ReleaseDate of the second Movie type.
        /// </summary>
        [Test()]
        public void NonNullableToNullableProperty()
        {
            var movie = new Movie();
            movie.ReleaseDate = DateTime.Now;

            var ser = new Serializer();
            var bytes = ser.Serialize(movie);
            var nullableMovie = ser.Deserialize<Ninja_Database_Pro_Tests.TestClasses2.Movie>(bytes);

            Assert.IsNotNull(nullableMovie);
            Assert.IsNotNull(nullableMovie.ReleaseDate);
            Assert.AreEqual(movie.ReleaseDate, nullableMovie.ReleaseDate.Value);
        }

        /// <summary>
        /// After a delete, the object still carries its old key. Saving it again is therefore an
        /// update of a missing record and must throw.
        /// </summary>
        [Test(), ExpectedException(typeof(NinjaDbProException))]
        public void TestUpdateWhenDoesNotExist()
        {
            _ninjaDbPro.OpenDatabase();
            Person person = new Person();
            person.DateCreated = DateTime.Now;
            person.Name = "Paul";
            _ninjaDbPro.Save(person);

            _ninjaDbPro.Delete<Person>(person.PersonId);

            person.Name = "Paul Carter";
            _ninjaDbPro.Save(person);
        }

        /// <summary>
        /// Deleting the same key twice returns 1 and then 0, without throwing.
        /// </summary>
        [Test()]
        public void TestDeleteWhenDoesNotExist()
        {

            _ninjaDbPro.OpenDatabase();
            Person person = new Person();
            person.DateCreated = DateTime.Now;
            person.Name = "Paul2";
            _ninjaDbPro.Save(person);

            Person person2 = new Person();
            person2.DateCreated = DateTime.Now;
            person2.Name = "Paul2";
            _ninjaDbPro.Save(person2);

            Assert.AreEqual(1, _ninjaDbPro.Delete<Person>(person2.PersonId));
            Assert.AreEqual(0, _ninjaDbPro.Delete<Person>(person2.PersonId));
        }

        /// <summary>
        /// With an empty password and the Encrypted format, Save must throw. Any exception type is
        /// accepted, and the flag catches the case where none is thrown.
        /// </summary>
        [Test()]
        public void PasswordEmptyAndRequiredForEncryption()
        {
            _ninjaDbPro.OpenDatabase();

            //Password is required
            _ninjaDbPro.EncryptionPassword = string.Empty;


            _ninjaDbPro.DataFormat = EncodingFormat.Encrypted;
            Person person = new Person();
            person.DateCreated = DateTime.Now.AddDays(-1);
            person.Name = "Paul1";

            bool result = false;

            try
            {
                _ninjaDbPro.Save(person);
            }
            catch (Exception) //Don't know what kind of exception the C# encryption would throw
            {
                result = true;
            }

            Assert.IsTrue(result);
        }

        /// <summary>
        /// Same check with a null password.
        /// </summary>
        [Test()]
        public void PasswordNullAndRequiredForEncryption()
        {
            _ninjaDbPro.OpenDatabase();

            //Password is required
            _ninjaDbPro.EncryptionPassword = null;

            _ninjaDbPro.DataFormat = EncodingFormat.Encrypted;
            Person person = new Person();
            person.DateCreated = DateTime.Now.AddDays(-1);
            person.Name = "Paul1";

            bool result = false;

            try
            {
                _ninjaDbPro.Save(person);
            }
            catch (Exception)  //Don't know what kind of exception the C# encryption would throw
            {
                result = true;
            }

            Assert.IsTrue(result);
        }

        /// <summary>
        /// Save must fill in Vendor.CreateDate on insert. Only the date part is compared with
        /// today.
        /// </summary>
        [Test()]
        public void TestCreateDateForInsert()
        {
            _ninjaDbPro.OpenDatabase();
            Vendor vendor = new Vendor();
            vendor.Name = "Acme Rocket Motors Inc.";
            _ninjaDbPro.Save(vendor);

            Assert.IsNotNull(vendor.CreateDate);
            Assert.AreEqual(DateTime.Now.Date, vendor.CreateDate.Value.Date);
        }

        /// <summary>
        /// Once set on insert, CreateDate is cleared and the vendor is saved again. It must stay
        /// null, so an update does not fill it back in.
        /// </summary>
        [Test()]
        public void TestCreateDateForUpdate()
        {
            _ninjaDbPro.OpenDatabase();
            Vendor vendor = new Vendor();
            vendor.Name = "Acme Rocket Motors Inc.";
            _ninjaDbPro.Save(vendor);

            Assert.IsNotNull(vendor.CreateDate);
            Assert.AreEqual(DateTime.Now.Date, vendor.CreateDate.Value.Date);

            vendor.CreateDate = null;

            _ninjaDbPro.Save(vendor);

            Assert.IsNull(vendor.CreateDate);
        }

        /// <summary>
        /// Save must fill in UpdateDate on insert, with today's date.
        /// </summary>
        [Test()]
        public void TestUpdateDateForInsert()
        {
            _ninjaDbPro.OpenDatabase();
            Vendor vendor = new Vendor();
            vendor.Name = "Acme Rocket Motors Inc.";
            _ninjaDbPro.Save(vendor);

            Assert.IsNotNull(vendor.UpdateDate);
            Assert.AreEqual(DateTime.Now.Date, vendor.UpdateDate.Value.Date);
        }

        /// <summary>
        /// UpdateDate is cleared and the vendor is saved again. An update must fill it back in with
        /// today's date.
        /// </summary>
        [Test()]
        public void TestUpdateDateForUpdate()
        {
            _ninjaDbPro.OpenDatabase();
            Vendor vendor = new Vendor();
            vendor.Name = "Acme Rocket Motors Inc.";
            _ninjaDbPro.Save(vendor);

            vendor.UpdateDate = null;

            _ninjaDbPro.Save(vendor);

            Assert.IsNotNull(vendor.UpdateDate);
            Assert.AreEqual(DateTime.Now.Date, vendor.UpdateDate.Value.Date);
        }

        /// <summary>
        /// Both vendors are marked dirty and saved as a list. Then vendor2 is flagged IsDeleted and
        /// the list is saved again. That save must take vendor2 out of the list itself, leaving one
        /// entry, and out of the database, so loading its key returns null.
        /// </summary>
        [Test()]
        public void TestIsDeleted()
        {
            _ninjaDbPro.OpenDatabase();

            List<Vendor> vendors = new List<Vendor>();
            Vendor vendor1 = new Vendor();
            vendor1.Name = "Acme Rocket Motors Inc.";
            vendor1.IsDirty = true;
            vendors.Add(vendor1);

            Vendor vendor2 = new Vendor();
            vendor2.Name = "Acme Windshield Wipers Inc.";
            vendor2.IsDirty = true;
            vendors.Add(vendor2);

            _ninjaDbPro.Save(vendors);

            Vendor loadedVendor1 = _ninjaDbPro.Load<Vendor>(vendor1.VendorId);
            Assert.IsNotNull(loadedVendor1);

            Vendor loadedVendor2 = _ninjaDbPro.Load<Vendor>(vendor2.VendorId);
            Assert.IsNotNull(loadedVendor2);


            vendor2.IsDeleted = true;

            _ninjaDbPro.Save(vendors);

            Assert.AreEqual(1, vendors.Count);

            loadedVendor1 = _ninjaDbPro.Load<Vendor>(vendor1.VendorId);
            Assert.IsNotNull(loadedVendor1);

            loadedVendor2 = _ninjaDbPro.Load<Vendor>(vendor2.VendorId);
            Assert.IsNull(loadedVendor2);

        }

        /// <summary>
        /// Saving clears IsDirty on both vendors. When vendor2 is renamed but left with IsDirty
        /// false, saving the list skips it, so the loaded record keeps the old name.
        /// </summary>
        [Test()]
        public void TestIsDirty()
        {
            _ninjaDbPro.OpenDatabase();

            List<Vendor> vendors = new List<Vendor>();
            Vendor vendor1 = new Vendor();
            vendor1.Name = "Acme Rocket Motors Inc.";
            vendor1.IsDirty = true;
            vendors.Add(vendor1);

            Vendor vendor2 = new Vendor();
            vendor2.Name = "Acme Windshield Wipers Inc.";
            vendor2.IsDirty = true;
            vendors.Add(vendor2);

            _ninjaDbPro.Save(vendors);

            Assert.IsFalse(vendor1.IsDirty);
            Assert.IsFalse(vendor2.IsDirty);

            Vendor loadedVendor1 = _ninjaDbPro.Load<Vendor>(vendor1.VendorId);
            Assert.IsNotNull(loadedVendor1);

            Vendor loadedVendor2 = _ninjaDbPro.Load<Vendor>(vendor2.VendorId);
            Assert.IsNotNull(loadedVendor2);


            vendor2.Name = "Acme Baby Buggy Bumpers Inc.";
            vendor2.IsDirty = false;

            _ninjaDbPro.Save(vendors);

            loadedVendor2 = _ninjaDbPro.Load<Vendor>(vendor2.VendorId);
            Assert.AreEqual("Acme Windshield Wipers Inc.", loadedVendor2.Name);

        }

        #endregion

        #region Functions
        /// <summary>
        /// Gets the current directory
        /// </summary>
        /// <returns>Current directory</returns>
        private string CurrentDir()
        {
            // BaseDirectory is the base folder of the current application domain.
            return AppDomain.CurrentDomain.BaseDirectory;
        }
        #endregion
    }
}
