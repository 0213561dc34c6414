// DbMainTests names this class both as WpfApplication1.Entries and as plain Entries.
global using WpfApplication1;

using System;

namespace WpfApplication1
{
    /// <summary>
    /// A location sample; TestIndexSize saves a thousand of them.
    /// </summary>
    public class Entries
    {
        public long Id { get; set; }

        public double Altitude { get; set; }

        public double Latitude { get; set; }

        public double Longitude { get; set; }

        public bool IsDeleted { get; set; }

        public DateTime DateTime { get; set; }
    }
}
