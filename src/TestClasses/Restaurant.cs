using System.Collections.Generic;
using TortaliaSoftware.NinjaDatabasePro;

namespace Ninja_Database_Pro_Tests.TestClasses
{
    /// <summary>
    /// A restaurant sharing waiters with other restaurants.
    /// </summary>
    public class Restaurant
    {
        public long RestaurantId { get; set; }

        public string Name { get; set; }

        [ForeignKey(Relationship.ManyToMany)]
        public IList<Waiter> Waiters { get; set; }
    }

    /// <summary>
    /// A waiter who may work in several restaurants.
    /// </summary>
    public class Waiter
    {
        public long WaiterId { get; set; }

        public string Name { get; set; }
    }
}
