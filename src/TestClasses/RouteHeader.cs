using System.Collections.ObjectModel;

namespace Ninja_Database_Pro_Tests.TestClasses
{
    /// <summary>
    /// A route whose stops collection has a private setter.
    /// </summary>
    public class RouteHeader
    {
        public RouteHeader()
        {
            Stops = new ObservableCollection<string>();
        }

        public long RouteHeaderId { get; set; }

        public ObservableCollection<string> Stops { get; private set; }
    }
}
