using System;

namespace TortaliaSoftware.NinjaDatabasePro
{
    /// <summary>
    /// Thrown for every error the database reports itself.
    /// </summary>
    public class NinjaDbProException : Exception
    {
        public NinjaDbProException(string message)
            : base(message)
        {
        }

        public NinjaDbProException(string message, Exception innerException)
            : base(message, innerException)
        {
        }
    }
}
