using System.Collections.Generic;
using TortaliaSoftware.NinjaDatabasePro;

namespace Ninja_Database_Pro_Tests.TestClasses
{
    /// <summary>
    /// An order with a shared buyer and the detail lines it owns.
    /// </summary>
    public class Order
    {
        public long OrderId { get; set; }

        public string Notes { get; set; }

        [ForeignKey(Relationship.OneToMany)]
        public Person Buyer { get; set; }

        [ForeignKey(Relationship.OneToMany)]
        public List<OrderDetail> OrderDetails { get; set; }
    }

    /// <summary>
    /// A line of an order: a back reference to its order and a shared product.
    /// </summary>
    public class OrderDetail
    {
        public long OrderDetailId { get; set; }

        public int Quantity { get; set; }

        [ForeignKey(Relationship.Parent)]
        public Order Order { get; set; }

        [ForeignKey(Relationship.OneToMany)]
        public Product Item { get; set; }
    }
}
