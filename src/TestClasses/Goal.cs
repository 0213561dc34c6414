using System.Collections.ObjectModel;

namespace Ninja_Database_Pro_Tests.TestClasses
{
    /// <summary>
    /// A goal whose tasks are embedded in its row.
    /// </summary>
    public class Goal
    {
        public long GoalId { get; set; }

        public string Name { get; set; }

        public ObservableCollection<Task> Tasks { get; set; }
    }

    /// <summary>
    /// One step of a goal; embedded, so it needs no key.
    /// </summary>
    public class Task
    {
        public string Step { get; set; }
    }
}
