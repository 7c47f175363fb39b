// STAND-IN part of the database: SQLite stands in for the site's SQL Server, and lacks the
// TruncateTime function that Entity Framework's EntityFunctions.TruncateTime writes into SQL
// (DashboardController). System.Data.SQLite registers this class by itself once it is loaded.
using System;
using System.Data.SQLite;

namespace EvriMex.Stubs
{
    [SQLiteFunction(Name = "TruncateTime", Arguments = 1, FuncType = FunctionType.Scalar)]
    public class TruncateTime : SQLiteFunction
    {
        /// <summary>
        /// The date part of a date and time, null for null.
        /// </summary>
        public override object Invoke(object[] args)
        {
            if (args[0] == null || args[0] is DBNull)
            {
                return null;
            }
            return Convert.ToDateTime(args[0]).Date;
        }
    }
}
