/*
 * NUnit tests of NinjaDbPro partial loads and partial saves, where a list of "Type.Member" strings
 * picks which members are read or written. Each test opens the database, saves an Order or Person
 * graph, then calls LoadPartial or SavePartial with a member list. It checks that listed members
 * round-trip and that unlisted members stay at defaults or keep their stored values. The
 * NinjaDbPro field is rebuilt and wiped before every test and closed and wiped after, so each test
 * starts with an empty store.
 */
using System;
using System.Collections.Generic;
using TortaliaSoftware.CompareNetObjects;
using TortaliaSoftware.NinjaDatabasePro;
using Ninja_Database_Pro_Tests.TestClasses;
using NUnit.Framework;

namespace Ninja_Database_Pro_Tests
{

    [TestFixture]
    public class DbLoadSavePartialTests
    {
        private readonly CompareObjects _compareObjects = new CompareObjects();
        /// <summary>
        /// Replaced in Initialize before every test, so no database state carries from one test to
        /// the next; Cleanup uses whatever instance the last Initialize created.
        /// </summary>
        private NinjaDbPro _ninjaDbPro;



        /// <summary>
        /// Nothing runs once per fixture; all setup happens per test in Initialize.
        /// </summary>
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
            // Deleting right after constructing removes data left by a run that stopped before
            // Cleanup, so keys start fresh; PartialInsertSimpleProperty relies on this when it
            // expects PersonId to be 1.
            _ninjaDbPro = new NinjaDbPro("PartialDir", "PartialDb");
            _ninjaDbPro.DeleteEntireDatabase();
        }

        [TearDown]
        public void Cleanup()
        {
            // Closing is guarded by IsDatabaseOpen so teardown does not close a database that is
            // already closed; the files are deleted either way.
            if (_ninjaDbPro.IsDatabaseOpen)
                _ninjaDbPro.CloseDatabase();

            _ninjaDbPro.DeleteEntireDatabase();
        }


        [Test]
        public void LoadPartialSimplePropertyTest()
        {
            _ninjaDbPro.OpenDatabase();

            var person = new Person();
            person.Name = "Sam";
            person.DateCreated = DateTime.Today;

            _ninjaDbPro.Save(person);

            // Entries are qualified as "Type.Member"; only DateCreated is listed, so Name and even
            // the PersonId key are expected back at their defaults, null and 0.
            var simpleFields = new List<string>();
            simpleFields.Add("Person.DateCreated");

            // The key was assigned to person during Save; the partial load uses it to find the
            // record, although the key member itself is not filled in the result.
            var result = _ninjaDbPro.LoadPartial<Person>(person.PersonId, simpleFields);

            Assert.AreEqual(null, result.Name, "Name should not be loaded");
            Assert.AreEqual(0, result.PersonId, "PersonId should not be loaded");
            Assert.AreEqual(person.DateCreated, result.DateCreated);
        }


        [Test]
        public void DontLoadParentTest()
        {
            _ninjaDbPro.OpenDatabase();

            // Builds an Order with a Buyer and two OrderDetails that each point back to the Order,
            // giving both parent and child references for the partial load to leave out.
            var order = new Order();
            order.Buyer = new Person();
            order.Buyer.Name = "John Doe";
            order.Buyer.DateCreated = DateTime.Now;

            order.OrderDetails = new List<OrderDetail>();

            var orderDetail = new OrderDetail();
            orderDetail.Item = new Product();
            orderDetail.Item.Name = "Wizard";
            orderDetail.Item.Cost = 29.98M;
            orderDetail.Quantity = 2;
            orderDetail.Order = order;
            order.OrderDetails.Add(orderDetail);

            var orderDetail2 = new OrderDetail();
            orderDetail2.Item = new Product();
            orderDetail2.Item.Name = ".NET Caching Library";
            orderDetail2.Item.Cost = 199.95M;
            orderDetail2.Quantity = 1;
            orderDetail2.Order = order;
            order.OrderDetails.Add(orderDetail2);

            _ninjaDbPro.Save(order);

            var list = new List<string>();
            // Only Quantity is listed, so neither the Order back-reference nor the Item reference
            // is followed and both are expected to be null.
            list.Add("OrderDetail.Quantity");

            var result = _ninjaDbPro.LoadPartial<OrderDetail>(orderDetail.OrderDetailId, list);

            Assert.AreEqual(null, result.Order);
            Assert.AreEqual(null, result.Item);

            Assert.AreEqual(orderDetail.Quantity, result.Quantity);
        }

        [Test]
        public void DoLoadParentTest()
        {
            _ninjaDbPro.OpenDatabase();

            var order = new Order();
            order.Buyer = new Person();
            order.Buyer.Name = "John Doe";
            order.Buyer.DateCreated = DateTime.Now;

            order.OrderDetails = new List<OrderDetail>();

            var orderDetail = new OrderDetail();
            orderDetail.Item = new Product();
            orderDetail.Item.Name = "Wizard";
            orderDetail.Item.Cost = 29.98M;
            orderDetail.Quantity = 2;
            orderDetail.Order = order;
            order.OrderDetails.Add(orderDetail);

            var orderDetail2 = new OrderDetail();
            orderDetail2.Item = new Product();
            orderDetail2.Item.Name = ".NET Caching Library";
            orderDetail2.Item.Cost = 199.95M;
            orderDetail2.Quantity = 1;
            orderDetail2.Order = order;
            order.OrderDetails.Add(orderDetail2);

            _ninjaDbPro.Save(order);

            var list = new List<string>();
            // Listing OrderDetail.Item lets the load follow the reference into Product, and
            // Product.Name then picks which Product members are read.
            list.Add("OrderDetail.Item");
            list.Add("Product.Name");

            var result = _ninjaDbPro.LoadPartial<OrderDetail>(orderDetail.OrderDetailId, list);

            Assert.IsNotNull(result.Item);
            Assert.AreEqual(orderDetail.Item.Name, result.Item.Name);

            // 0M is the decimal default, so it shows the unlisted Cost, saved as 29.98, was not
            // read.
            Assert.AreEqual(0M, result.Item.Cost);
        }

        [Test]
        public void DontLoadChildListTest()
        {
            _ninjaDbPro.OpenDatabase();

            var order = new Order();
            order.Notes = "This is a test";
            order.Buyer = new Person();
            order.Buyer.Name = "John Doe";
            order.Buyer.DateCreated = DateTime.Now;

            order.OrderDetails = new List<OrderDetail>();

            var orderDetail = new OrderDetail();
            orderDetail.Item = new Product();
            orderDetail.Item.Name = "Wizard";
            orderDetail.Item.Cost = 29.98M;
            orderDetail.Quantity = 2;
            orderDetail.Order = order;
            order.OrderDetails.Add(orderDetail);

            var orderDetail2 = new OrderDetail();
            orderDetail2.Item = new Product();
            orderDetail2.Item.Name = ".NET Caching Library";
            orderDetail2.Item.Cost = 199.95M;
            orderDetail2.Quantity = 1;
            orderDetail2.Order = order;
            order.OrderDetails.Add(orderDetail2);

            _ninjaDbPro.Save(order);

            var list = new List<string>();
            // Only Order.Notes is listed, so the child list and the Buyer reference are expected
            // to be null, not an empty list or an empty Person.
            list.Add("Order.Notes");

            var result = _ninjaDbPro.LoadPartial<Order>(order.OrderId, list);

            Assert.AreEqual(null, result.OrderDetails);
            Assert.IsNull(result.Buyer);

            Assert.AreEqual(order.Notes, result.Notes);
        }



        [Test]
        public void PartialInsertSimpleProperty()
        {
            _ninjaDbPro.OpenDatabase();

            var person = new Person();
            person.DateCreated = DateTime.Today;
            person.Name = "Sam";

            var list = new List<string>();
            // Name is left out, so "Sam" should never reach the store even though it is set on the
            // object.
            list.Add("Person.DateCreated");

            //Don't save Name
            _ninjaDbPro.SavePartial(person, list);

            // SavePartial still assigns the key on the passed object although PersonId is not
            // listed; 1 holds only because Initialize emptied the database first.
            Assert.AreEqual(1, person.PersonId);

            // A full Load reads every member back, so a null Name proves Name was never written.
            var personDb = _ninjaDbPro.Load<Person>(person.PersonId);

            Assert.AreEqual(person.DateCreated, personDb.DateCreated);
            Assert.IsNull(personDb.Name);
        }

        /// <summary>
        /// Save and load
        /// </summary>
        [Test]
        public void PartialSaveSimpleProperty()
        {
            _ninjaDbPro.OpenDatabase();

            var order = new Order();
            order.Notes = "This is a test";
            order.Buyer = new Person();
            order.Buyer.Name = "John Doe";
            order.Buyer.DateCreated = DateTime.Now;

            order.OrderDetails = new List<OrderDetail>();

            var orderDetail = new OrderDetail();
            orderDetail.Item = new Product();
            orderDetail.Item.Name = "Wizard";
            orderDetail.Item.Cost = 29.98M;
            orderDetail.Quantity = 2;
            orderDetail.Order = order;
            order.OrderDetails.Add(orderDetail);

            var orderDetail2 = new OrderDetail();
            orderDetail2.Item = new Product();
            orderDetail2.Item.Name = ".NET Caching Library";
            orderDetail2.Item.Cost = 199.95M;
            orderDetail2.Quantity = 1;
            orderDetail2.Order = order;
            order.OrderDetails.Add(orderDetail2);

            _ninjaDbPro.Save(order);

            var list = new List<string>();
            // Only Order.Notes is listed, so of the two changes below only the new Notes is
            // written.
            list.Add("Order.Notes");

            order.Notes = "This is test changed";
            // Quantity goes from 2 to 3 in memory; the child list is not listed, so the stored
            // value should stay 2.
            orderDetail.Quantity = 3;

            //Don't save Quantity though it's changed
            _ninjaDbPro.SavePartial(order, list);

            var orderDb = _ninjaDbPro.Load<Order>(order.OrderId);

            Assert.AreEqual(order.Notes, orderDb.Notes);
            // The check takes OrderDetails[0] to be the first detail added, the one whose Quantity
            // changed.
            Assert.AreEqual(2, orderDb.OrderDetails[0].Quantity, "The quantity should not have changed");
        }


        /// <summary>
        /// Save and load
        /// </summary>
        [Test]
        public void PartialSaveChildList()
        {
            _ninjaDbPro.OpenDatabase();

            var order = new Order();
            order.Notes = "This is a test";
            order.Buyer = new Person();
            order.Buyer.Name = "John Doe";
            order.Buyer.DateCreated = DateTime.Now;

            order.OrderDetails = new List<OrderDetail>();

            var orderDetail = new OrderDetail();
            orderDetail.Item = new Product();
            orderDetail.Item.Name = "Wizard";
            orderDetail.Item.Cost = 29.98M;
            orderDetail.Quantity = 2;
            orderDetail.Order = order;
            order.OrderDetails.Add(orderDetail);

            var orderDetail2 = new OrderDetail();
            orderDetail2.Item = new Product();
            orderDetail2.Item.Name = ".NET Caching Library";
            orderDetail2.Item.Cost = 199.95M;
            orderDetail2.Quantity = 1;
            orderDetail2.Order = order;
            order.OrderDetails.Add(orderDetail2);

            _ninjaDbPro.Save(order);

            var list = new List<string>();
            // Order.OrderDetails lets the save walk into the child list and OrderDetail.Quantity
            // writes the new 3; Order.Notes is not listed, so the stored Notes keeps "This is a
            // test".
            list.Add("Order.OrderDetails");
            list.Add("OrderDetail.Quantity");

            order.Notes = "This is test changed";
            orderDetail.Quantity = 3;

            //Save Quantity
            _ninjaDbPro.SavePartial(order, list);

            var orderDb = _ninjaDbPro.Load<Order>(order.OrderId);

            Assert.AreEqual("This is a test", orderDb.Notes);
            Assert.AreEqual(3, orderDb.OrderDetails[0].Quantity, "The quantity should have changed");
        }


        /// <summary>
        /// Save and load
        /// </summary>
        [Test]
        public void PartialSaveParent()
        {
            _ninjaDbPro.OpenDatabase();

            var order = new Order();
            order.Notes = "This is a test";
            order.Buyer = new Person();
            order.Buyer.Name = "John Doe";
            order.Buyer.DateCreated = DateTime.Now;

            order.OrderDetails = new List<OrderDetail>();

            var orderDetail = new OrderDetail();
            orderDetail.Item = new Product();
            orderDetail.Item.Name = "Wizard";
            orderDetail.Item.Cost = 29.98M;
            orderDetail.Quantity = 2;
            orderDetail.Order = order;
            order.OrderDetails.Add(orderDetail);

            var orderDetail2 = new OrderDetail();
            orderDetail2.Item = new Product();
            orderDetail2.Item.Name = ".NET Caching Library";
            orderDetail2.Item.Cost = 199.95M;
            orderDetail2.Quantity = 1;
            orderDetail2.Order = order;
            order.OrderDetails.Add(orderDetail2);

            _ninjaDbPro.Save(order);

            var list = new List<string>();
            // Each step of the path Order, OrderDetails, Item, Name is listed so the rename below
            // can reach the stored Product; with only Product.Name the save would have no route
            // from Order to the Product.
            list.Add("Order.OrderDetails");
            list.Add("OrderDetail.Item");
            list.Add("Product.Name");

            orderDetail.Item.Name = "Widget";

            _ninjaDbPro.SavePartial(order, list);

            var orderDb = _ninjaDbPro.Load<Order>(order.OrderId);

            // Compares against the in-memory name "Widget", so the check passes only if the
            // partial save wrote the new name.
            Assert.AreEqual(orderDetail.Item.Name, orderDb.OrderDetails[0].Item.Name);
        }
    }
}
