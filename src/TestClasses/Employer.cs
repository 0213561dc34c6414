using System;
using System.Collections.Generic;
using TortaliaSoftware.NinjaDatabasePro;
using TortaliaSoftware.NinjaDatabasePro.Constraint;

namespace Ninja_Database_Pro_Tests.TestClasses
{
    /// <summary>
    /// An employer that owns its employees.
    /// </summary>
    public class Employer
    {
        public long EmployerId { get; set; }

        [ForeignKey(Relationship.OneToMany)]
        public List<Employee> Employees { get; set; }
    }

    /// <summary>
    /// An employee with two required members; saving one without them fails.
    /// </summary>
    public class Employee
    {
        public long EmployeeId { get; set; }

        [Required]
        public DateTime BirthDate { get; set; }

        [Required]
        public int CreditScore { get; set; }

        public string PhoneNum { get; set; }

#if WINDOWS
        public System.Windows.Media.Imaging.WriteableBitmap Picture { get; set; }
#endif
    }
}
