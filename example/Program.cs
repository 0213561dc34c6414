/*
 * Runs a short session against a file database in the temp folder. It clears old files, opens the
 * database, adds a unique index on customer names, and saves customers whose orders go to a
 * separate table. It then looks one customer up through the index and runs one committed and one
 * rolled-back transaction. The database is closed and reopened before the final reads, so the
 * printed rows and order count come from storage, and the files are deleted at the end.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using TortaliaSoftware.NinjaDatabasePro;

namespace Example
{
    /// <summary>
    /// A customer whose orders are kept in their own table.
    /// </summary>
    public class Customer
    {
        public long CustomerId { get; set; }

        public string Name { get; set; }

        /// <summary>
        /// LoadAllWithChildren below is what fills this list on read, and the final
        /// RowCount&lt;Order&gt; counts the orders saved through it.
        /// </summary>
        [ForeignKey(Relationship.OneToMany)]
        public List<Order> Orders { get; set; }
    }

    /// <summary>
    /// An order of a customer.
    /// </summary>
    public class Order
    {
        public long OrderId { get; set; }

        public decimal Amount { get; set; }
    }

    /// <summary>
    /// Creates a database in a temporary folder, saves customers with their orders, finds one through
    /// an index, commits one transaction, rolls back another and prints what it reads back.
    /// </summary>
    public static class Program
    {
        public static void Main()
        {
            string directory = Path.Combine(Path.GetTempPath(), "NinjaDbProExample");
            using (NinjaDbPro database = new NinjaDbPro(directory, "Shop"))
            {
                // Deleting first lets each run start with no rows and no index left from an
                // earlier run.
                database.DeleteEntireDatabase();
                database.OpenDatabase();
                database.AddIndex<Customer, string>("CustomerName", "Name", IndexStyle.Unique);

                database.Save(new List<Customer>
                {
                    new Customer { Name = "Ada", Orders = new List<Order> { new Order { Amount = 12.50M }, new Order { Amount = 8M } } },
                    new Customer { Name = "Grace", Orders = new List<Order> { new Order { Amount = 99.95M } } }
                });

                // Single throws unless the index holds exactly one entry for the value, and
                // LazyValue then gives that customer's row.
                Customer grace = database.CreateIndexQuery<Customer, string>("CustomerName", "Grace").Single().LazyValue;
                Console.WriteLine("Found through the index: {0} (key {1}) with {2} order(s) of {3}", grace.Name, grace.CustomerId, grace.Orders.Count, grace.Orders.Sum(o => o.Amount));

                database.BeginTransaction();
                database.Save(new Customer { Name = "Linus", Orders = new List<Order>() });
                database.CommitTransaction();

                database.BeginTransaction();
                database.Save(new Customer { Name = "Rolled back", Orders = new List<Order>() });
                // The rolled-back customer is not expected among the customers printed below.
                database.RollbackTransaction();

                database.CloseDatabase();
                database.OpenDatabase();
                foreach (Customer customer in database.LoadAllWithChildren<Customer>())
                {
                    Console.WriteLine("Customer {0}: {1}, orders: {2}", customer.CustomerId, customer.Name, string.Join(", ", customer.Orders.Select(o => o.Amount)));
                }
                Console.WriteLine("Orders stored: {0}", database.RowCount<Order>());
                database.CloseDatabase();
                database.DeleteEntireDatabase();
            }
        }
    }
}
