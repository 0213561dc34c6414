/*
 * Most tests run on a MemoryDatabase instance created per test. Only the shared-tree test uses the
 * file database, whose files setup and teardown delete through a throwaway instance. Each test
 * saves a small graph, acts on its root and then checks the related rows one by one.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Ninja_Database_Pro_Tests.TestClasses;
using NUnit.Framework;
using TortaliaSoftware.CompareNetObjects;
using TortaliaSoftware.NinjaDatabasePro;

namespace Ninja_Database_Pro_Tests
{
    /// <summary>
    /// Tests the object graph rules: which relationships a delete follows, the Required constraint on
    /// a Parent link, paging and LINQ with related objects, and a shared tree read back from files.
    /// </summary>
    [TestFixture]
    public class DbGraphTests
    {
        private const string DirectoryName = "DbGraphTestsDir";
        private const string DatabaseName = "DbGraphTestsDb";
        private NinjaDbPro _db;

        [SetUp]
        public void Initialize()
        {
            // Clears the files the shared-tree test writes, since _db itself keeps its rows in
            // memory.
            new NinjaDbPro(DirectoryName, DatabaseName).DeleteEntireDatabase();
            _db = new NinjaDbPro("GraphDir", "GraphDb") { Storage = new MemoryDatabase() };
            _db.OpenDatabase();
        }

        [TearDown]
        public void Cleanup()
        {
            _db.Dispose();
            new NinjaDbPro(DirectoryName, DatabaseName).DeleteEntireDatabase();
        }

        [Test]
        public void DeletingDoctorLeavesHospitalAndQualifications()
        {
            Doctor doctor = new Doctor { DoctorName = "Grey", Hospital = new Hospital { Name = "Seattle Grace" } };
            doctor.Qualifications = new List<Qualification> { new Qualification { Name = "Surgeon" } };
            _db.Save(doctor);

            // Delete returns 1 because only the doctor row goes, and its hospital and
            // qualification rows stay.
            Assert.AreEqual(1, _db.Delete(doctor));

            Assert.IsNull(_db.Load<Doctor>(doctor.DoctorId));
            Assert.AreEqual("Seattle Grace", _db.Load<Hospital>(doctor.Hospital.HospitalId).Name);
            Assert.AreEqual("Surgeon", _db.Load<Qualification>(doctor.Qualifications[0].QualificationId).Name);
        }

        [Test]
        public void SavingCompanyWithoutCreatorFailsOnConstraint()
        {
            // A company saved with no creator fails, and the message names the constraint and the
            // CreatedByMember link.
            NinjaDbProException exception = Assert.Throws<NinjaDbProException>(() => _db.Save(new Company()));

            StringAssert.Contains("constraint", exception.Message);
            StringAssert.Contains("CreatedByMember", exception.Message);
        }

        [Test]
        public void LoadPageWithChildrenReturnsPageWithBuyers()
        {
            SaveOrders("Ann", "Bob", "Cid");

            // With three orders, the results fit reading the arguments as page, page size and
            // ascending: page 2 of size 1 gives the second order, and page 1 with false below
            // gives the last.
            List<Order> page = _db.LoadPageWithChildren<Order>(2, 1, true);

            Assert.AreEqual(1, page.Count);
            Assert.AreEqual("Bob", page[0].Buyer.Name);
            Assert.AreEqual("Cid", _db.LoadPageWithChildren<Order>(1, 1, false).Single().Buyer.Name);
        }

        [Test]
        public void LinqQueryOverBuyerNameFindsOrder()
        {
            SaveOrders("Ann", "Bob");

            // The where clause reaches through to the related buyer's name.
            List<Order> found = (from o in _db.CreateObjectQuery<Order>() where o.Buyer.Name == "Bob" select o).ToList();

            Assert.AreEqual(1, found.Count);
            Assert.AreEqual("Order for Bob", found[0].Notes);
        }

        [Test]
        public void DeletingEmployerDeletesOnlyItsEmployees()
        {
            Employer employer = new Employer { Employees = new List<Employee> { NewEmployee(), NewEmployee() } };
            _db.Save(employer);
            Employee other = _db.Save(NewEmployee());

            // The delete follows the employer's Employees list, so its two employees go while the
            // one saved on its own stays.
            _db.Delete(employer);

            Assert.AreEqual(1, _db.RowCount<Employee>());
            Assert.IsNotNull(_db.Load<Employee>(other.EmployeeId));
        }

        [Test]
        public void SharedTreeSavedToFilesComesBackEqualWithBackReferences()
        {
            Product product = new Product { Name = "Wizard", Cost = 29.98M };
            Order order = new Order { Notes = "Gift", Buyer = new Person { Name = "Ann", DateCreated = DateTime.Now } };
            // Both details point back to the order and at one shared product, so the saved graph
            // has a cycle and a shared object.
            order.OrderDetails = new List<OrderDetail>
            {
                new OrderDetail { Quantity = 2, Order = order, Item = product },
                new OrderDetail { Quantity = 1, Order = order, Item = product }
            };
            using (NinjaDbPro db = new NinjaDbPro(DirectoryName, DatabaseName))
            {
                db.OpenDatabase();
                db.Save(order);
            }

            // A new instance reads from the files, not from the first instance's objects.
            using (NinjaDbPro db = new NinjaDbPro(DirectoryName, DatabaseName))
            {
                db.OpenDatabase();
                Order loaded = db.Load<Order>(order.OrderId);

                // Up to 10 differences go into DifferencesString, which serves as the assertion's
                // message.
                CompareObjects compareObjects = new CompareObjects { MaxDifferences = 10 };
                Assert.IsTrue(compareObjects.Compare(order, loaded), compareObjects.DifferencesString);
                // Back references come back as the same loaded order object, not as copies.
                Assert.AreSame(loaded, loaded.OrderDetails[0].Order);
                Assert.AreSame(loaded, loaded.OrderDetails[1].Order);
                // The product shared by both details is stored once.
                Assert.AreEqual(1, db.RowCount<Product>());
            }
        }

        private void SaveOrders(params string[] buyers)
        {
            foreach (string buyer in buyers)
            {
                _db.Save(new Order { Notes = "Order for " + buyer, Buyer = new Person { Name = buyer } });
            }
        }

        private static Employee NewEmployee()
        {
            return new Employee { BirthDate = new DateTime(1980, 5, 17), CreditScore = 700 };
        }
    }
}
