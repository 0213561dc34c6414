/*
 * Exercises NinjaDbPro's transaction behaviour through NUnit tests, each run against a freshly
 * deleted database in the MyTranDir directory. Most tests follow one shape. They open the database
 * and may begin an explicit transaction. They save, update or delete Person, Employer, Employee or
 * Order objects, then commit, roll back, or close and reopen. Finally they check
 * IsTransactionOpen, the loaded objects or DataFileSize. Failure cases catch NinjaDbProException
 * and assert on its message, and CompareObjects checks that saved and loaded graphs are deeply
 * equal.
 */
using System;
using System.Collections.Generic;
using TortaliaSoftware.NinjaDatabasePro;

using System.Data;
using NUnit.Framework;
using Ninja_Database_Pro_Tests.TestClasses;
using TortaliaSoftware.CompareNetObjects;

namespace Ninja_Database_Pro_Tests
{
    [TestFixture]
    public class DbTransactionTests
    {
        #region Variables - Protected

        private const int BASE_DATA_FILE_SIZE = 8;
        private const int BASE_INDEX_FILE_SIZE = 22;
        /// <summary>
        /// Deep comparer used after loads; when Compare returns false, DifferencesString is handed
        /// to Assert.Fail so the failure message lists which members differ.
        /// </summary>
        private readonly CompareObjects _compareObjects = new CompareObjects();
        /// <summary>
        /// Fixed birth date given to every Employee that is meant to save successfully; the failure
        /// tests leave BirthDate or CreditScore unset on one employee instead.
        /// </summary>
        private DateTime _birthDate = new DateTime(1950, 1, 1);

        /// <summary>
        /// Handle for the current test, replaced in Initialize before every test; only the two Pack
        /// tests near the end build their own instance with a different directory.
        /// </summary>
        private NinjaDbPro _ninjaDbPro;

        #endregion

        #region Setup/Teardown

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
            // Initialize never opens the database; tests that need it call OpenDatabase
            // themselves, which is what lets the first three tests reach the closed-database
            // checks.
            _ninjaDbPro = new NinjaDbPro("MyTranDir", "MyTranDb");

            // Removes anything an earlier run or a failed teardown left behind, so file sizes and
            // LoadAll counts start from an empty database.
            _ninjaDbPro.DeleteEntireDatabase();
        }

        [TearDown]
        public void Cleanup()
        {
            // Exceptions are swallowed so a cleanup problem cannot replace the real test result;
            // tests that already closed the database, or left a transaction open, still end here.
            try
            {
                // The check skips CloseDatabase for tests that never opened the database or
                // already closed it themselves.
                if (_ninjaDbPro.IsDatabaseOpen)
                    _ninjaDbPro.CloseDatabase();

                _ninjaDbPro.DeleteEntireDatabase();
            }
            catch (Exception)
            {
                // Don't care       
            }
        }

        #endregion
        
        /// <summary>
        /// Calls BeginTransaction on a closed database; the catch accepts only NinjaDbProException,
        /// so any other exception type escapes and fails the test outright.
        /// </summary>
        [Test]
        public void Beginning_A_Transaction_While_Closed_Should_Fail()
        {
            bool gotException = false;
            try
            {
                _ninjaDbPro.BeginTransaction();
            }
            catch (NinjaDbProException ex)
            {
                gotException = true;
                // The exact message text is the contract checked here and in the two tests that
                // follow; rewording it in the library breaks all three.
                Assert.AreEqual("You should open database before performing this operation.", ex.Message);
            }
            Assert.IsTrue(gotException, "Exception should have been thrown");
        }

        /// <summary>
        /// No transaction exists either, yet the closed-database message is expected, so the open
        /// check must take precedence over the transaction check for commit.
        /// </summary>
        [Test]
        public void Committing_A_Transaction_While_Closed_Should_Fail()
        {
            bool gotException = false;
            try
            {
                _ninjaDbPro.CommitTransaction();
            }
            catch (NinjaDbProException ex)
            {
                gotException = true;
                Assert.AreEqual("You should open database before performing this operation.", ex.Message);
            }
            Assert.IsTrue(gotException, "Exception should have been thrown");
        }

        /// <summary>
        /// Same precedence for rollback: with the database closed and no transaction, the
        /// closed-database message is expected rather than "No open transaction."
        /// </summary>
        [Test]
        public void Rolling_Back_A_Transaction_While_Closed_Should_Fail()
        {
            bool gotException = false;
            try
            {
                _ninjaDbPro.RollbackTransaction();
            }
            catch (NinjaDbProException ex)
            {
                gotException = true;
                Assert.AreEqual("You should open database before performing this operation.", ex.Message);
            }
            Assert.IsTrue(gotException, "Exception should have been thrown");
        }
        
        /// <summary>
        /// Transactions do not nest: the first BeginTransaction must succeed and the second is
        /// rejected rather than counted; the expected message tells a second-call failure apart
        /// from any first-call error.
        /// </summary>
        [Test]
        public void Beginning_A_Transaction_Twice_Should_Fail()
        {
            _ninjaDbPro.OpenDatabase();
            bool gotException = false;
            try
            {
                _ninjaDbPro.BeginTransaction();
                _ninjaDbPro.BeginTransaction();
            }
            catch (NinjaDbProException ex)
            {
                gotException = true;
                Assert.AreEqual("Transaction already open.", ex.Message);
            }
            Assert.IsTrue(gotException, "Exception should have been thrown");
        }

        /// <summary>
        /// With the database open but nothing begun, commit here and rollback in the next test both
        /// report the missing transaction.
        /// </summary>
        [Test]
        public void Commiting_No_Transaction_Should_Fail()
        {
            _ninjaDbPro.OpenDatabase();
            bool gotException = false;
            try
            {
                _ninjaDbPro.CommitTransaction();
            }
            catch (NinjaDbProException ex)
            {
                gotException = true;
                Assert.AreEqual("No open transaction.", ex.Message);
            }
            Assert.IsTrue(gotException, "Exception should have been thrown");
        }

        [Test]
        public void Rolling_Back_No_Transaction_Should_Fail()
        {
            _ninjaDbPro.OpenDatabase();
            bool gotException = false;
            try
            {
                _ninjaDbPro.RollbackTransaction();
            }
            catch (NinjaDbProException ex)
            {
                gotException = true;
                Assert.AreEqual("No open transaction.", ex.Message);
            }
            Assert.IsTrue(gotException, "Exception should have been thrown");
        }

        [Test]
        public void Default_Is_Transaction_Open_Should_Be_False()
        {
            _ninjaDbPro.OpenDatabase();
            // Opening the database alone must not start a transaction.
            Assert.IsFalse(_ninjaDbPro.IsTransactionOpen);
        }

        [Test]
        public void Begin_Transaction_Is_Transaction_Open_Should_Be_True()
        {
            _ninjaDbPro.OpenDatabase();
            _ninjaDbPro.BeginTransaction(); 
            Assert.IsTrue(_ninjaDbPro.IsTransactionOpen);
        }

        [Test]
        public void Commit_Transaction_Is_Transaction_Open_Should_Be_False()
        {
            _ninjaDbPro.OpenDatabase();
            _ninjaDbPro.BeginTransaction();
            Assert.IsTrue(_ninjaDbPro.IsTransactionOpen);
            _ninjaDbPro.CommitTransaction();
            Assert.IsFalse(_ninjaDbPro.IsTransactionOpen);
        }

        [Test]
        public void Rollback_Transaction_Is_Transaction_Open_Should_Be_False()
        {
            _ninjaDbPro.OpenDatabase();
            _ninjaDbPro.BeginTransaction();
            Assert.IsTrue(_ninjaDbPro.IsTransactionOpen);
            // Rollback clears the flag just as commit does, even though nothing was changed inside
            // the transaction.
            _ninjaDbPro.RollbackTransaction();
            Assert.IsFalse(_ninjaDbPro.IsTransactionOpen);
        }

        [Test]
        public void Packing_In_Transaction_Should_Fail()
        {
            bool gotException = false;
            _ninjaDbPro.OpenDatabase();
            _ninjaDbPro.BeginTransaction();
            try
            {
                // Pack is refused while a transaction is open, with a message distinct from the
                // closed-database and no-transaction messages above.
                _ninjaDbPro.Pack();
            }
            catch (NinjaDbProException ex)
            {
                gotException = true;
                Assert.AreEqual("Cannot pack with an open transaction.", ex.Message);
            }
            Assert.IsTrue(gotException, "Exception should have been thrown");
        }

        /// <summary>
        /// Saving an object graph with no explicit transaction wraps it in an implicit one that is
        /// committed before Save returns, so the flag is false afterwards and the employer loads
        /// back with its Employees list intact.
        /// </summary>
        [Test]
        public void A_Tree_Should_Have_An_Implicit_Commit()
        {
            Employer employer = new Employer();
            employer.Employees = new List<Employee>();

            Employee employee = new Employee();
            employee.BirthDate = _birthDate;
            // Both CreditScore and BirthDate are set, unlike the failure tests below, where
            // leaving one of them unset makes Save throw a constraint error.
            employee.CreditScore = 777;
            employer.Employees.Add(employee);

            _ninjaDbPro.OpenDatabase();
            _ninjaDbPro.Save(employer);

            Assert.IsFalse(_ninjaDbPro.IsTransactionOpen);

            Employer savedRoot;
            savedRoot = _ninjaDbPro.Load<Employer>(employer.EmployerId);

            if (!_compareObjects.Compare(employer, savedRoot))
                Assert.Fail(_compareObjects.DifferencesString);
        }

        /// <summary>
        /// The employee has no CreditScore, so saving the graph fails partway. As the nested tests
        /// below show, the Employer is written before the child fails, so the implicit transaction
        /// must roll back to leave no Employer stored and no transaction open.
        /// </summary>
        [Test]
        public void When_Saving_A_Tree_The_Implicit_Transaction_Should_Roll_Back_On_Failure()
        {
            bool gotException = false;
            Employer employer = new Employer();
            employer.Employees = new List<Employee>();

            Employee employee = new Employee();
            employee.BirthDate = _birthDate;            
            employer.Employees.Add(employee);

            _ninjaDbPro.OpenDatabase();

            try
            {
                _ninjaDbPro.Save(employer);
            }
            catch (NinjaDbProException ex)
            {
                gotException = true;
                // Only the word "constraint" is checked, so the wording around it can change
                // without breaking these tests.
                Assert.IsTrue(ex.Message.Contains("constraint"));
            }

            Assert.IsTrue(gotException, "Constraint Exception should have been thrown");
            Assert.IsFalse(_ninjaDbPro.IsTransactionOpen);
            // Loading an id with no stored record returns null rather than throwing; every
            // rollback check in this fixture depends on that.
            Assert.IsNull(_ninjaDbPro.Load<Employer>(employer.EmployerId));
        }

        /// <summary>
        /// Inside an explicit transaction, a tree save joins the caller's transaction instead of
        /// committing on its own, so the flag stays true after Save.
        /// </summary>
        [Test]
        public void Allow_Explicit_Commit_When_Saving_A_Tree_In_A_Nested_Transaction()
        {
            Employer employer = new Employer();
            employer.Employees = new List<Employee>();

            Employee employee = new Employee();
            employee.BirthDate = _birthDate;
            employee.CreditScore = 777;
            employer.Employees.Add(employee);

            _ninjaDbPro.OpenDatabase();
            _ninjaDbPro.BeginTransaction();
            _ninjaDbPro.Save(employer);

            Assert.IsTrue(_ninjaDbPro.IsTransactionOpen);
            Employer savedRoot;
            // The same handle already sees the uncommitted graph, so code inside a transaction can
            // load what it just saved.
            savedRoot = _ninjaDbPro.Load<Employer>(employer.EmployerId);

            if (!_compareObjects.Compare(employer, savedRoot))
                Assert.Fail(_compareObjects.DifferencesString);

            // The graph loaded after commit must match the one seen before commit, so committing
            // neither drops nor alters records.
            _ninjaDbPro.CommitTransaction();

            savedRoot = _ninjaDbPro.Load<Employer>(employer.EmployerId);

            if (!_compareObjects.Compare(employer, savedRoot))
                Assert.Fail(_compareObjects.DifferencesString);
        }

        /// <summary>
        /// Rolling back after a tree save removes every object the save added, not only the root:
        /// both the employer and its one employee load as null.
        /// </summary>
        [Test]
        public void Allow_Rollback_When_Saving_A_Tree_In_A_Nested_Transaction()
        {
            Employer employer = new Employer();
            employer.Employees = new List<Employee>();

            Employee employee = new Employee();
            employee.BirthDate = _birthDate;
            employee.CreditScore = 777;
            employer.Employees.Add(employee);

            _ninjaDbPro.OpenDatabase();
            _ninjaDbPro.BeginTransaction();
            _ninjaDbPro.Save(employer);

            Assert.IsTrue(_ninjaDbPro.IsTransactionOpen);
            Employer savedRoot;
            savedRoot = _ninjaDbPro.Load<Employer>(employer.EmployerId);

            if (!_compareObjects.Compare(employer, savedRoot))
                Assert.Fail(_compareObjects.DifferencesString);

            _ninjaDbPro.RollbackTransaction();

            Assert.IsNull(_ninjaDbPro.Load<Employer>(employer.EmployerId));
            Assert.IsNull(_ninjaDbPro.Load<Employee>(employer.Employees[0].EmployeeId));
        }

        /// <summary>
        /// Inside an explicit transaction a failing tree save rolls nothing back. The exception
        /// reaches the caller, the transaction stays open, and the Employer written before the
        /// Employee failed can still be loaded. The next two tests show the caller then choosing
        /// rollback or commit.
        /// </summary>
        [Test]
        public void Nested_Tree_Transaction_Should_Not_Roll_Back_On_Failure()
        {
            bool gotException = false;
            Employer employer = new Employer();
            employer.Employees = new List<Employee>();

            Employee employee = new Employee();
            employee.BirthDate = _birthDate;
            employer.Employees.Add(employee);

            _ninjaDbPro.OpenDatabase();            
            _ninjaDbPro.BeginTransaction();

            try
            {
                _ninjaDbPro.Save(employer);
            }
            catch (NinjaDbProException ex)
            {
                gotException = true;
                Assert.IsTrue(ex.Message.Contains("constraint"));
            }

            Assert.IsTrue(gotException, "Constraint Exception should have been thrown");
            Assert.IsTrue(_ninjaDbPro.IsTransactionOpen, "Transaction should still be open");
            Assert.IsNotNull(_ninjaDbPro.Load<Employer>(employer.EmployerId));
        }

        [Test]
        public void Allow_Rollback_Of_Nested_Failed_Tree_Transaction()
        {
            bool gotException = false;
            Employer employer = new Employer();
            employer.Employees = new List<Employee>();

            Employee employee = new Employee();
            employee.BirthDate = _birthDate;
            employer.Employees.Add(employee);

            _ninjaDbPro.OpenDatabase();            
            _ninjaDbPro.BeginTransaction();

            try
            {
                _ninjaDbPro.Save(employer);
            }
            catch (NinjaDbProException ex)
            {
                gotException = true;
                Assert.IsTrue(ex.Message.Contains("constraint"));
            }

            Assert.IsTrue(gotException, "Constraint Exception should have been thrown");
            Assert.IsTrue(_ninjaDbPro.IsTransactionOpen, "Transaction should still be open");
            Assert.IsNotNull(_ninjaDbPro.Load<Employer>(employer.EmployerId));

            //Should roll back
            _ninjaDbPro.RollbackTransaction();
            // An explicit rollback after the failed save removes the partially written Employer as
            // well.
            Assert.IsNull(_ninjaDbPro.Load<Employer>(employer.EmployerId));
        }

        /// <summary>
        /// Committing after a failed nested save keeps whatever was written before the failure.
        /// </summary>
        [Test]
        public void Commit_A_Nested_Failed_Tree_Transaction()
        {
            bool gotException = false;
            Employer employer = new Employer();
            employer.Employees = new List<Employee>();

            Employee employee = new Employee();
            employee.BirthDate = _birthDate;
            employer.Employees.Add(employee);

            _ninjaDbPro.OpenDatabase();            
            _ninjaDbPro.BeginTransaction();

            try
            {
                _ninjaDbPro.Save(employer);
            }
            catch (NinjaDbProException ex)
            {
                gotException = true;
                Assert.IsTrue(ex.Message.Contains("constraint"));
            }

            Assert.IsTrue(gotException, "Constraint Exception should have been thrown");
            Assert.IsTrue(_ninjaDbPro.IsTransactionOpen, "Transaction should still be open");
            Assert.IsNotNull(_ninjaDbPro.Load<Employer>(employer.EmployerId));

            //Commit the parent tree
            //The child will not have been saved
            _ninjaDbPro.CommitTransaction();

            Employer emp = _ninjaDbPro.Load<Employer>(employer.EmployerId);
            Assert.IsNotNull(emp);
            // The committed Employer comes back with an empty Employees list, because its one
            // child was rejected, so a partially saved tree can be committed this way.
            Assert.AreEqual(0, emp.Employees.Count);
        }
            
        /// <summary>
        /// A List save inside an explicit transaction joins it the same way a tree save does:
        /// LoadAll sees both employees before rollback and none after.
        /// </summary>
        [Test]
        public void Allow_Rollback_Of_Nested_List_Transaction()
        {            
            List<Employee> employees = new List<Employee>();

            Employee employee = new Employee();
            employee.CreditScore = 777;         
            employee.BirthDate = _birthDate;            
            employees.Add(employee);

            Employee employee2 = new Employee();            
            employee2.CreditScore = 778;         
            employee2.BirthDate = _birthDate;
            employees.Add(employee2);

            _ninjaDbPro.OpenDatabase();
            _ninjaDbPro.BeginTransaction();
            _ninjaDbPro.Save(employees);

            var savedEmployees = _ninjaDbPro.LoadAll<Employee>();

            if (!_compareObjects.Compare(savedEmployees, employees))
                Assert.Fail(_compareObjects.DifferencesString);

            _ninjaDbPro.RollbackTransaction();
            Assert.AreEqual(0, _ninjaDbPro.LoadAll<Employee>().Count);
        }

        /// <summary>
        /// employee2 has no BirthDate, so the list save fails on the second element after the first
        /// was stored. With no explicit transaction, the implicit one rolls back, so even the valid
        /// first employee is gone.
        /// </summary>
        [Test]
        public void Implicit_List_Transaction_Should_Roll_Back_On_Failure()
        {
            bool gotException = false;
            List<Employee> employees = new List<Employee>();

            Employee employee = new Employee();
            employee.CreditScore = 777;         
            employee.BirthDate = _birthDate;            
            employees.Add(employee);

            Employee employee2 = new Employee();            
            employee2.CreditScore = 778;         
            employees.Add(employee2);

            _ninjaDbPro.OpenDatabase();

            try
            {
                _ninjaDbPro.Save(employees);
            }
            catch (NinjaDbProException ex)
            {
                gotException = true;
                Assert.IsTrue(ex.Message.Contains("constraint"));
            }

            Assert.IsTrue(gotException, "Constraint Exception should have been thrown");            

            Assert.IsFalse(_ninjaDbPro.IsTransactionOpen, "Transaction should be closed");            
            // The first employee is the one checked because it was stored before the failure, so
            // its absence is what proves the rollback.
            Assert.IsNull(_ninjaDbPro.Load<Employee>(employee.EmployeeId));
        }

        /// <summary>
        /// Same failing list inside an explicit transaction: the first employee stays stored and
        /// the transaction stays open for the caller to decide.
        /// </summary>
        [Test]
        public void Nested_List_Transaction_Should_Not_Roll_Back_On_Failure()
        {
            bool gotException = false;
            List<Employee> employees = new List<Employee>();

            Employee employee = new Employee();
            employee.CreditScore = 777;         
            employee.BirthDate = _birthDate;            
            employees.Add(employee);

            Employee employee2 = new Employee();            
            employee2.CreditScore = 778;         
            employees.Add(employee2);

            _ninjaDbPro.OpenDatabase();            
            _ninjaDbPro.BeginTransaction();

            try
            {
                _ninjaDbPro.Save(employees);
            }
            catch (NinjaDbProException ex)
            {
                gotException = true;
                Assert.IsTrue(ex.Message.Contains("constraint"));
            }

            Assert.IsTrue(gotException, "Constraint Exception should have been thrown");            

            Assert.IsTrue(_ninjaDbPro.IsTransactionOpen, "Transaction should be open");            
            Assert.IsNotNull(_ninjaDbPro.Load<Employee>(employee.EmployeeId));
        }

        [Test]
        public void Allow_Rollback_Of_Failed_Nested_List_Transaction()
        {
            bool gotException = false;
            List<Employee> employees = new List<Employee>();

            Employee employee = new Employee();
            employee.CreditScore = 777;         
            employee.BirthDate = _birthDate;            
            employees.Add(employee);

            Employee employee2 = new Employee();            
            employee2.CreditScore = 778;         
            employees.Add(employee2);

            _ninjaDbPro.OpenDatabase();            
            _ninjaDbPro.BeginTransaction();

            try
            {
                _ninjaDbPro.Save(employees);
            }
            catch (NinjaDbProException ex)
            {
                gotException = true;
                Assert.IsTrue(ex.Message.Contains("constraint"));
            }

            Assert.IsTrue(gotException, "Constraint Exception should have been thrown");            

            Assert.IsTrue(_ninjaDbPro.IsTransactionOpen, "Transaction should be open");            
            Assert.IsNotNull(_ninjaDbPro.Load<Employee>(employee.EmployeeId));

            //Should roll back
            _ninjaDbPro.RollbackTransaction();
            // Rolling back removes the first employee that the failed list save had already
            // stored.
            Assert.IsNull(_ninjaDbPro.Load<Employee>(employee.EmployeeId));
        }

        /// <summary>
        /// Shrinking "Tom Baxter" to "Tom" inside a transaction still grows the data file. The test
        /// expects the new version in fresh space rather than over the original, which has to
        /// survive until commit in case of rollback. After commit the file is not expected to
        /// shrink back.
        /// </summary>
        [Test]
        public void Size_Should_Grow_When_Update_Smaller_In_A_Transaction()
        {
            var data = new Person();
            data.Name = "Tom Baxter";

            _ninjaDbPro.OpenDatabase();
            _ninjaDbPro.Save(data);
            var origSize = _ninjaDbPro.DataFileSize;

            _ninjaDbPro.BeginTransaction();
            data.Name = "Tom";
            _ninjaDbPro.Save(data);
            _ninjaDbPro.CommitTransaction();

            Assert.IsFalse(_ninjaDbPro.IsTransactionOpen);            
            Assert.Greater(_ninjaDbPro.DataFileSize, origSize);
        }

        /// <summary>
        /// Rolling back the shorter update restores the longer original name, which relies on the
        /// update not overwriting the old record in place, as the previous test shows by size.
        /// </summary>
        [Test]
        public void Smaller_Update_Should_Roll_Back_When_Rolled_Back()
        {
            var data = new Person();
            data.Name = "Tom Baxter";

            _ninjaDbPro.OpenDatabase();
            _ninjaDbPro.Save(data);            

            _ninjaDbPro.BeginTransaction();
            data.Name = "Tom";
            _ninjaDbPro.Save(data);
            _ninjaDbPro.RollbackTransaction();

            Assert.IsFalse(_ninjaDbPro.IsTransactionOpen);

            var savedPerson = _ninjaDbPro.Load<Person>(data.PersonId);
            Assert.AreEqual("Tom Baxter", savedPerson.Name);
        }

        /// <summary>
        /// Mirror case: growing "Han" to "Han Solo" inside a transaction also rolls back to the
        /// shorter original.
        /// </summary>
        [Test]
        public void Larger_Update_Should_Roll_Back_When_Rolled_Back()
        {
            var data = new Person();
            data.Name = "Han";

            _ninjaDbPro.OpenDatabase();
            _ninjaDbPro.Save(data);            

            _ninjaDbPro.BeginTransaction();
            data.Name = "Han Solo";
            _ninjaDbPro.Save(data);
            _ninjaDbPro.RollbackTransaction();

            Assert.IsFalse(_ninjaDbPro.IsTransactionOpen);

            var savedPerson = _ninjaDbPro.Load<Person>(data.PersonId);
            Assert.AreEqual("Han", savedPerson.Name);
        }

        /// <summary>
        /// An insert made inside a transaction is kept on commit, and the loaded Person compares
        /// equal to the in-memory one.
        /// </summary>
        [Test]
        public void Insert_Should_Commit_When_Commited()
        {
            var data = new Person();
            data.Name = "Luke";

            _ninjaDbPro.OpenDatabase();            
            _ninjaDbPro.BeginTransaction();
            Assert.IsTrue(_ninjaDbPro.IsTransactionOpen);
            _ninjaDbPro.Save(data);
            _ninjaDbPro.CommitTransaction();
            Assert.IsFalse(_ninjaDbPro.IsTransactionOpen);

            var savedPerson = _ninjaDbPro.Load<Person>(data.PersonId);
            if (!_compareObjects.Compare(savedPerson, data))
                Assert.Fail(_compareObjects.DifferencesString);
        }

        /// <summary>
        /// An update, inside a transaction, to a record saved before that transaction is kept on
        /// commit.
        /// </summary>
        [Test]
        public void Update_Should_Commit_When_Commited()
        {
            var data = new Person();
            data.Name = "Luke";

            _ninjaDbPro.OpenDatabase();
            _ninjaDbPro.Save(data);
            
            _ninjaDbPro.BeginTransaction();
            Assert.IsTrue(_ninjaDbPro.IsTransactionOpen);
            data.Name = "Luke Skywalker";
            _ninjaDbPro.Save(data);
            _ninjaDbPro.CommitTransaction();
            Assert.IsFalse(_ninjaDbPro.IsTransactionOpen);

            var savedPerson = _ninjaDbPro.Load<Person>(data.PersonId);
            Assert.AreEqual("Luke Skywalker", savedPerson.Name);
        }

        [Test]
        public void Delete_Should_Commit_When_Commited()
        {
            var data = new Person();
            data.Name = "Luke";

            _ninjaDbPro.OpenDatabase();
            _ninjaDbPro.Save(data);

            _ninjaDbPro.BeginTransaction();
            Assert.IsTrue(_ninjaDbPro.IsTransactionOpen);
            _ninjaDbPro.Delete<Person>(data.PersonId);
            _ninjaDbPro.CommitTransaction();
            Assert.IsFalse(_ninjaDbPro.IsTransactionOpen);

            var savedPerson = _ninjaDbPro.Load<Person>(data.PersonId);
            Assert.IsNull(savedPerson);
        }

        /// <summary>
        /// Rolling back a delete restores the Person with all its members equal to the in-memory
        /// copy.
        /// </summary>
        [Test]
        public void Delete_Should_Roll_Back_When_Rolled_Back()
        {
            var data = new Person();
            data.Name = "Luke";

            _ninjaDbPro.OpenDatabase();
            _ninjaDbPro.Save(data);

            _ninjaDbPro.BeginTransaction();
            _ninjaDbPro.Delete<Person>(data.PersonId);
            _ninjaDbPro.RollbackTransaction();
            Assert.IsFalse(_ninjaDbPro.IsTransactionOpen);

            var savedPerson = _ninjaDbPro.Load<Person>(data.PersonId);
            if (!_compareObjects.Compare(savedPerson, data))
                Assert.Fail(_compareObjects.DifferencesString);
        }

        /// <summary>
        /// Han's record predates the transaction, so deleting it inside the transaction must not
        /// free its space for reuse. C3PO is shorter and would fit there, but the rollback below
        /// must still be able to bring Han back.
        /// </summary>
        [Test]
        public void Should_Not_Save_Over_Top_Deleted_Space_Outside_Transaction()
        {
            List<Person> data = new List<Person>();

            var data1 = new Person();
            data1.Name = "Luke Skywalker";
            data.Add(data1);

            var data2 = new Person();
            data2.Name = "Han Solo";
            data.Add(data2);

            var data3 = new Person();
            data3.Name = "Lando Calrissian";
            data.Add(data3);                       

            _ninjaDbPro.OpenDatabase();
            
            _ninjaDbPro.Save(data);
            
            _ninjaDbPro.BeginTransaction();
            _ninjaDbPro.Delete<Person>(data2.PersonId);
            
            //This should not save over top of Hans
            var data4 = new Person();
            data4.Name = "C3PO";
            _ninjaDbPro.Save(data4);

            var savedData4 = _ninjaDbPro.Load<Person>(data4.PersonId);
            if (!_compareObjects.Compare(savedData4, data4))
                Assert.Fail(_compareObjects.DifferencesString);
          
            // Rollback removes C3PO, which was inserted inside the transaction, and restores Han.
            _ninjaDbPro.RollbackTransaction();

            //Make sure data4 is gone
            Assert.IsNull(_ninjaDbPro.Load<Person>(data4.PersonId));

            var savedData2 = _ninjaDbPro.Load<Person>(data2.PersonId);
            if (!_compareObjects.Compare(savedData2, data2))
                Assert.Fail(_compareObjects.DifferencesString);

        }

        /// <summary>
        /// Same idea for an update: deleting the long Han record inside the transaction must not
        /// let Luke's longer new name move into Han's slot, since the rollback below restores both
        /// Luke's old name and Han.
        /// </summary>
        [Test]
        public void Should_Not_Save_Over_Top_Unused_Space_Outside_Transaction()
        {
            List<Person> data = new List<Person>();

            var data1 = new Person();
            data1.Name = "Luke";
            data.Add(data1);

            var data2 = new Person();
            data2.Name = "Han Solo The Swashbuckler";
            data.Add(data2);

            var data3 = new Person();
            data3.Name = "Lando Calrissian";
            data.Add(data3);

            _ninjaDbPro.OpenDatabase();
            
            _ninjaDbPro.Save(data);

            _ninjaDbPro.BeginTransaction();
            _ninjaDbPro.Delete<Person>(data2.PersonId);

            data1.Name = "Luke Skywalker";
            _ninjaDbPro.Save(data1);

            var savedData1 = _ninjaDbPro.Load<Person>(data1.PersonId);
            if (!_compareObjects.Compare(savedData1, data1))
                Assert.Fail(_compareObjects.DifferencesString);            

            _ninjaDbPro.RollbackTransaction();

            savedData1 = _ninjaDbPro.Load<Person>(data1.PersonId);
            Assert.AreEqual("Luke", savedData1.Name);

            var savedData2 = _ninjaDbPro.Load<Person>(data2.PersonId);
            if (!_compareObjects.Compare(savedData2, data2))
                Assert.Fail(_compareObjects.DifferencesString);
        }

        /// <summary>
        /// Here all three records are created inside the transaction, so deleting Han frees space
        /// that no committed state depends on, and C3PO is expected to reuse it without growing the
        /// file.
        /// </summary>
        [Test]
        public void Should_Save_Over_Top_Deleted_Space_Inside_Transaction()
        {
            List<Person> data = new List<Person>();

            var data1 = new Person();
            data1.Name = "Luke Skywalker";
            data.Add(data1);

            var data2 = new Person();
            data2.Name = "Han Solo";
            data.Add(data2);

            var data3 = new Person();
            data3.Name = "Lando Calrissian";
            data.Add(data3);

            _ninjaDbPro.OpenDatabase();            
            _ninjaDbPro.BeginTransaction();
            _ninjaDbPro.Save(data);
            _ninjaDbPro.Delete<Person>(data2.PersonId);

            // Size is captured after the delete, so any growth measured below comes only from the
            // C3PO save.
            var dataFileSize = _ninjaDbPro.DataFileSize;

            var data4 = new Person();
            data4.Name = "C3PO";
            _ninjaDbPro.Save(data4);

            Assert.AreEqual(dataFileSize, _ninjaDbPro.DataFileSize);

            _ninjaDbPro.RollbackTransaction();            
            // Rollback leaves nothing, since all three inserts and C3PO happened inside the
            // transaction.
            Assert.AreEqual(0, _ninjaDbPro.LoadAll<Person>().Count);
        }

        /// <summary>
        /// With every record inserted inside the transaction, the freed space of the long deleted
        /// Han record can take Luke's longer updated name without growing the file.
        /// </summary>
        [Test]
        public void Should_Save_Over_Top_Unused_Space_Inside_Transaction_For_A_Delete()
        {
            List<Person> data = new List<Person>();

            var data1 = new Person();
            data1.Name = "Luke";
            data.Add(data1);

            var data2 = new Person();
            data2.Name = "Han Solo The Swashbuckler";
            data.Add(data2);

            var data3 = new Person();
            data3.Name = "Lando Calrissian";
            data.Add(data3);

            _ninjaDbPro.OpenDatabase();            
            _ninjaDbPro.BeginTransaction();
            _ninjaDbPro.Save(data);
            _ninjaDbPro.Delete<Person>(data2.PersonId);

            var dataFileSize = _ninjaDbPro.DataFileSize;
            
            data1.Name = "Luke Skywalker";
            _ninjaDbPro.Save(data1);
            Assert.AreEqual(dataFileSize, _ninjaDbPro.DataFileSize);

            _ninjaDbPro.RollbackTransaction();            
            Assert.AreEqual(0, _ninjaDbPro.LoadAll<Person>().Count);
        }

        /// <summary>
        /// Growing Han's name inside the transaction moves his record and frees the old "Han Solo"
        /// space. That record was also written inside the transaction, so "Leia" is expected to
        /// reuse it and the file keeps its size.
        /// </summary>
        [Test]
        public void Should_Save_Over_Top_Unused_Space_Inside_Transaction_For_An_Update()
        {
            List<Person> data = new List<Person>();

            var data1 = new Person();
            data1.Name = "Luke";
            data.Add(data1);

            var data2 = new Person();
            data2.Name = "Han Solo";
            data.Add(data2);

            var data3 = new Person();
            data3.Name = "Lando Calrissian";
            data.Add(data3);

            _ninjaDbPro.OpenDatabase();            
            _ninjaDbPro.BeginTransaction();
            _ninjaDbPro.Save(data);

            data2.Name = "Han Solo the Swashbuckler";
            _ninjaDbPro.Save(data2);

            // Measured after the move, so only Leia's save is being checked for growth.
            var dataFileSize = _ninjaDbPro.DataFileSize;
            
            var data4 = new Person();
            data4.Name = "Leia";
            _ninjaDbPro.Save(data4);
            Assert.AreEqual(dataFileSize, _ninjaDbPro.DataFileSize);

            _ninjaDbPro.RollbackTransaction();            
            Assert.AreEqual(0, _ninjaDbPro.LoadAll<Person>().Count);
        }

        /// <summary>
        /// Once a delete is committed, its space can be reused outside any transaction. "Luke
        /// Skywalker" (14 characters) fits into the slot freed by "Han Solo The Swashbuckler" (25),
        /// so the file does not grow.
        /// </summary>
        [Test]
        public void Unused_Space_Should_Be_Available_After_Commit()
        {
            List<Person> data = new List<Person>();

            var data1 = new Person();
            data1.Name = "Luke";
            data.Add(data1);

            var data2 = new Person();
            data2.Name = "Han Solo The Swashbuckler";
            data.Add(data2);

            var data3 = new Person();
            data3.Name = "Lando Calrissian";
            data.Add(data3);

            _ninjaDbPro.OpenDatabase();            
            _ninjaDbPro.Save(data);
            
            _ninjaDbPro.BeginTransaction();
            _ninjaDbPro.Delete<Person>(data2.PersonId);
            _ninjaDbPro.CommitTransaction();

            var dataFileSize = _ninjaDbPro.DataFileSize;
            
            data1.Name = "Luke Skywalker";
            _ninjaDbPro.Save(data1);
            Assert.AreEqual(dataFileSize, _ninjaDbPro.DataFileSize);            
        }

        /// <summary>
        /// Closing with an open transaction does not commit it: on the next OpenDatabase the insert
        /// is gone and no transaction is reported open.
        /// </summary>
        [Test]
        public void Insert_Should_Roll_Back_On_Open()
        {
            _ninjaDbPro.OpenDatabase();
            _ninjaDbPro.BeginTransaction();

            var data = new Person();
            data.Name = "Tom";
            _ninjaDbPro.Save(data);
            // CloseDatabase is called while IsTransactionOpen is still true, with no commit or
            // rollback issued first.
            _ninjaDbPro.CloseDatabase();

            _ninjaDbPro.OpenDatabase();
            Assert.AreEqual(0, _ninjaDbPro.LoadAll<Person>().Count);
            Assert.IsFalse(_ninjaDbPro.IsTransactionOpen);            
        }

        /// <summary>
        /// A delete still pending at close is undone on reopen, so the one Person saved before the
        /// transaction is still there.
        /// </summary>
        [Test]
        public void Delete_Should_Roll_Back_On_Open()
        {
            _ninjaDbPro.OpenDatabase();            

            var data = new Person();
            data.Name = "Tom";
            _ninjaDbPro.Save(data);

            _ninjaDbPro.BeginTransaction();
            // This overload takes the object itself rather than a type and id.
            _ninjaDbPro.Delete(data);            
            _ninjaDbPro.CloseDatabase();

            _ninjaDbPro.OpenDatabase();
            Assert.AreEqual(1, _ninjaDbPro.LoadAll<Person>().Count);
            Assert.IsFalse(_ninjaDbPro.IsTransactionOpen);
        }

        /// <summary>
        /// An update still pending at close is undone on reopen, bringing back the longer original
        /// name.
        /// </summary>
        [Test]
        public void Update_Should_Roll_Back_On_Open()
        {
            _ninjaDbPro.OpenDatabase();
            
            var data = new Person();
            data.Name = "Tom Baxter";
            _ninjaDbPro.Save(data);

            _ninjaDbPro.BeginTransaction();
            data.Name = "Tom";
            _ninjaDbPro.Save(data);            
            _ninjaDbPro.CloseDatabase();

            _ninjaDbPro.OpenDatabase();

            var savedPerson = _ninjaDbPro.Load<Person>(data.PersonId);
            Assert.AreEqual("Tom Baxter", savedPerson.Name);
        }
                        
        [Test]
        public void Unused_Space_Should_Not_Save_On_Close_Database_When_Transaction_Is_Open()
        {
            List<Person> data = new List<Person>();

            var data1 = new Person();
            data1.Name = "Luke";
            data.Add(data1);

            var data2 = new Person();
            data2.Name = "Han Solo The Swashbuckler";
            data.Add(data2);

            var data3 = new Person();
            data3.Name = "Lando Calrissian";
            data.Add(data3);

            _ninjaDbPro.OpenDatabase();            
            _ninjaDbPro.Save(data);
            _ninjaDbPro.BeginTransaction();
            Assert.IsTrue(_ninjaDbPro.IsTransactionOpen);
            _ninjaDbPro.Delete<Person>(data2.PersonId);
            
            // Han's delete is still pending here, so the close drops that transaction without
            // committing it.
            _ninjaDbPro.CloseDatabase();
            _ninjaDbPro.OpenDatabase();
            Assert.IsFalse(_ninjaDbPro.IsTransactionOpen);
            
            var dataFileSize = _ninjaDbPro.DataFileSize;
            
            var data4 = new Person();
            data4.Name = "R2D2";
            _ninjaDbPro.Save(data4);
            // The file must grow, because the deleted record's space must not have been recorded as
            // free when the open transaction was dropped at close. If it had been, "R2D2" would fit
            // into that slot and the file would keep its size.
            Assert.Greater(_ninjaDbPro.DataFileSize, dataFileSize);
        }

        /// <summary>
        /// Luke is inserted inside a transaction that is dropped by closing. After reopening, that
        /// space counts as free, so "Han Solo" is written within the existing file length.
        /// </summary>
        [Test]
        public void Unused_Space_Should_Be_Available_After_Open_Rollback()
        {
            Person data1 = new Person();
            data1.Name = "Luke Skywalker";

            _ninjaDbPro.OpenDatabase();            
            _ninjaDbPro.BeginTransaction();
            _ninjaDbPro.Save(data1);

            // Size is taken while the uncommitted Luke record is in the file, and the final
            // assertion expects Han's save to leave it exactly here.
            var dataFileSize = _ninjaDbPro.DataFileSize;

            _ninjaDbPro.CloseDatabase();
            _ninjaDbPro.OpenDatabase();

            Person data2 = new Person();
            data2.Name = "Han Solo";
            _ninjaDbPro.Save(data2);

            Assert.AreEqual(dataFileSize, _ninjaDbPro.DataFileSize);
        }

        /// <summary>
        /// Leaves mid-transaction through Dispose instead of CloseDatabase, then reopens with a new
        /// instance, saves and packs. There is no assertion: the test passes as long as none of
        /// these calls throws.
        /// </summary>
        [Test]
        public void Pack_After_Save_And_Exiting_During_The_Middle_Of_A_Transaction()
        {
            Person data = new Person();
            data.Name = "Luke Skywalker";

            // Uses its own directory and database name, which Initialize and Cleanup do not touch,
            // so the test deletes them itself before and after.
            var db = new NinjaDbPro("PackAfterSaveDir", "PackAfterSaveDb");
            db.DeleteEntireDatabase();

            db.OpenDatabase();
            db.BeginTransaction();
            db.Save(data);
            db.Dispose();

            db = new NinjaDbPro("PackAfterSaveDir", "PackAfterSaveDb");
            db.OpenDatabase();

            Person data2 = new Person();
            data2.Name = "Han Solo";
            db.Save(data2);
            // Pack is allowed here because the reopened database reports no open transaction,
            // unlike the case in Packing_In_Transaction_Should_Fail.
            db.Pack();
            db.CloseDatabase();
            db.DeleteEntireDatabase();
        }

        /// <summary>
        /// Same as the previous test but packs straight after reopening, with only the abandoned
        /// Luke record in the files.
        /// </summary>
        [Test]
        public void Pack_After_Exiting_During_The_Middle_Of_A_Transaction()
        {
            Person data = new Person();
            data.Name = "Luke Skywalker";

            var db = new NinjaDbPro("PackMiddleDir", "PackMiddleDb");

            db.DeleteEntireDatabase();

            db.OpenDatabase();
            db.BeginTransaction();
            db.Save(data);
            db.Dispose();

            db = new NinjaDbPro("PackMiddleDir", "PackMiddleDb");
            db.OpenDatabase();
            db.Pack();
            db.CloseDatabase();
            db.DeleteEntireDatabase();
        }

        /// <summary>
        /// One explicit transaction covers three different saves: an Order graph with a buyer and a
        /// detail holding a product, a single Person and a list of Employees. After commit, each
        /// must load back equal.
        /// </summary>
        [Test]
        public void Tree_Single_And_List_Commit()
        {
            _ninjaDbPro.OpenDatabase();
            _ninjaDbPro.BeginTransaction();

            Order order = new Order();
            order.Notes = "This is a note";
            order.Buyer = new Person();
            order.Buyer.Name = "Eddy";
            order.OrderDetails = new List<OrderDetail>();

            OrderDetail orderDetail = new OrderDetail();
            orderDetail.Item = new Product();
            orderDetail.Item.Cost = 19.95m;
            orderDetail.Item.Name = "Super Widget";
            orderDetail.Quantity = 2;
            // The detail points back to its order, so the graph has a cycle that both Save and the
            // later Compare have to handle.
            orderDetail.Order = order;
            order.OrderDetails.Add(orderDetail);

            _ninjaDbPro.Save(order);

            Person person = new Person();
            person.Name = "Tom";
            _ninjaDbPro.Save(person);

            List<Employee> employees = new List<Employee>();
            Employee employee = new Employee();
            employee.CreditScore = 777;
            employee.BirthDate = _birthDate;
            employees.Add(employee);

            Employee employee2 = new Employee();
            employee2.CreditScore = 778;
            employee2.BirthDate = _birthDate;
            employees.Add(employee2);

            _ninjaDbPro.Save(employees);
            _ninjaDbPro.CommitTransaction();

            Order savedOrder = _ninjaDbPro.Load<Order>(order.OrderId);
            if (!_compareObjects.Compare(order, savedOrder))
                Assert.Fail(_compareObjects.DifferencesString);

            Person savedPerson = _ninjaDbPro.Load<Person>(person.PersonId);
            if (!_compareObjects.Compare(person, savedPerson))
                Assert.Fail(_compareObjects.DifferencesString);

            List<Employee> savedEmployees = _ninjaDbPro.LoadAll<Employee>();
            if (!_compareObjects.Compare(employees, savedEmployees))
                Assert.Fail(_compareObjects.DifferencesString);
        }

        /// <summary>
        /// The same three saves rolled back together leave nothing from any of them, so a rollback
        /// covers every save since BeginTransaction, not only the last one.
        /// </summary>
        [Test]
        public void Single_Tree_And_List_Rollback()
        {            
            _ninjaDbPro.OpenDatabase();
            _ninjaDbPro.BeginTransaction();

            Order order = new Order();
            order.Notes = "This is a note";
            order.Buyer = new Person();
            order.Buyer.Name = "Eddy";
            order.OrderDetails = new List<OrderDetail>();

            OrderDetail orderDetail = new OrderDetail();
            orderDetail.Item = new Product();
            orderDetail.Item.Cost = 19.95m;
            orderDetail.Item.Name = "Super Widget";
            orderDetail.Quantity = 2;
            orderDetail.Order = order;
            order.OrderDetails.Add(orderDetail);

            _ninjaDbPro.Save(order);

            Person person = new Person();
            person.Name = "Tom";
            _ninjaDbPro.Save(person);

            List<Employee> employees = new List<Employee>();
            Employee employee = new Employee();
            employee.CreditScore = 777;
            employee.BirthDate = _birthDate;
            employees.Add(employee);

            Employee employee2 = new Employee();
            employee2.CreditScore = 778;
            employee2.BirthDate = _birthDate;
            employees.Add(employee2);

            _ninjaDbPro.Save(employees);
            _ninjaDbPro.RollbackTransaction();

            Order savedOrder = _ninjaDbPro.Load<Order>(order.OrderId);
            Assert.IsNull(savedOrder);

            Person savedPerson = _ninjaDbPro.Load<Person>(person.PersonId);
            Assert.IsNull(savedPerson);

            List<Employee> savedEmployees = _ninjaDbPro.LoadAll<Employee>();
            Assert.AreEqual(0, savedEmployees.Count);
        }
    }
}
