using System;

namespace TortaliaSoftware.NinjaDatabasePro.Constraint
{
    /// <summary>
    /// A member that may be neither null nor its type's default value when saved.
    /// </summary>
    [AttributeUsage(AttributeTargets.Property | AttributeTargets.Field)]
    public class RequiredAttribute : Attribute
    {
    }
}
