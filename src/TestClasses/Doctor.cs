/*
 * Test entity whose Hospital and Qualifications properties carry ForeignKey attributes, marking
 * one-to-many and many-to-many relationships.
 */
using System.Collections.Generic;
using TortaliaSoftware.NinjaDatabasePro; 

namespace Ninja_Database_Pro_Tests.TestClasses
{
    public class Doctor 
    {
        public long DoctorId { get; set; }
        
        [ForeignKey(Relationship.OneToMany)]
        public Hospital Hospital { get; set; }

        public string DoctorName { get; set; }
        
        [ForeignKey(Relationship.ManyToMany)]
        public List<Qualification> Qualifications { get; set; }

        public bool IsDirty { get; set; }
    }
}
