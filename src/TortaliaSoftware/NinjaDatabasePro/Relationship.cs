namespace TortaliaSoftware.NinjaDatabasePro
{
    /// <summary>
    /// How a foreign-key member relates to the object that holds it.
    /// </summary>
    public enum Relationship
    {
        /// <summary>
        /// A back reference to the owner; loading points it at the instance being loaded.
        /// </summary>
        Parent,
        /// <summary>
        /// A list owned by the holder (deleted with it), or a single shared reference.
        /// </summary>
        OneToMany,
        /// <summary>
        /// Shared children, never deleted with the holder.
        /// </summary>
        ManyToMany
    }
}
