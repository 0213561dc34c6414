using System.Collections.Generic;
using TortaliaSoftware.NinjaDatabasePro;

namespace Ninja_Database_Pro_Tests.TestClasses
{
    /// <summary>
    /// A category that owns its translations.
    /// </summary>
    public class Category
    {
        public long CategoryId { get; set; }

        public string Code { get; set; }

        [ForeignKey(Relationship.OneToMany)]
        public List<CategoryLanguage> CategoryLanguages { get; set; }
    }

    /// <summary>
    /// A translation of a category, pointing back at it.
    /// </summary>
    public class CategoryLanguage
    {
        public long CategoryLanguageId { get; set; }

        public string Name { get; set; }

        public string Language { get; set; }

        [ForeignKey(Relationship.Parent)]
        public Category Category { get; set; }
    }
}
