namespace TortaliaSoftware.NinjaDatabasePro
{
    /// <summary>
    /// When an index follows the rows of its table.
    /// </summary>
    public enum IndexStyle
    {
        /// <summary>
        /// Refuses a duplicate value and follows every save and delete.
        /// </summary>
        Unique,
        /// <summary>
        /// Allows duplicates and follows every save and delete.
        /// </summary>
        Dynamic,
        /// <summary>
        /// Allows duplicates and changes only when built: when added, at its first use after open, and by ReIndex.
        /// </summary>
        Manual
    }
}
