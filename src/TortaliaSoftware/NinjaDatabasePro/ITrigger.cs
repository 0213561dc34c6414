namespace TortaliaSoftware.NinjaDatabasePro
{
    /// <summary>
    /// Called for every row written or deleted. An exception from a Before call cancels that write or
    /// delete and reaches the caller.
    /// </summary>
    public interface ITrigger
    {
        void BeforeSave(object row);

        void AfterSave(object row);

        void BeforeDelete(object row);

        void AfterDelete(object row);
    }
}
