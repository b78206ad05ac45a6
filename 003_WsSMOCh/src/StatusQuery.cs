using System;
using Microsoft.SqlServer.Management.Common;
using Microsoft.SqlServer.Management.Smo;

namespace WsSMOCh
{
    /// <summary>
    /// Queries the status of a given database.
    /// </summary>
    class StatusQuery : ParamQueryBase
    {
        private static readonly string name = "Status";

        public StatusQuery(SmoConnection _connection)
            : base(_connection) { }

        /// <summary>
        /// Overrides the base PerformQuery function, using 
        /// the DatabaseStatus enumeration.
        /// </summary>
        /// <param name="dbName">Database name to query.</param>
        /// <param name="result"></param>
        protected override void PerformQuery(string dbName, Result result)
        {
            // open a server connection
            ServerConnection connServer = connection.SvcConnection;
            Server svr = new Server(connServer);

            // open the database
            Database db = svr.Databases[dbName];
            // return error if the database does not exist
            if (db == null)
            {
                // A missing database yields Success false with a message rather than an exception,
                // and ResultString is left unset.
                result.Success = false;
                result.ErrorMessage = String.Format("Database {0} was not found", dbName);
                return;
            }

            // "F" formats the flags enum as comma-separated names, for example "Normal,
            // AutoClosed", instead of a number.
            string tmpStat = db.Status.ToString("F");
            // Multi-user access is the normal case and adds nothing; single or restricted access
            // is appended, for example "Normal, Single".
            if (db.UserAccess != DatabaseUserAccess.Multiple)
            {
                tmpStat += ", " + db.UserAccess.ToString("G");
            }

            // output the database status to the result
            result.Success = true;
            result.ResultString = tmpStat;
        }

        public override string Name { get { return name; } }
    }
}
