using Microsoft.SqlServer.Management.Common;
using Microsoft.SqlServer.Management.Smo;
using System;
using System.Runtime.InteropServices;

namespace WsSMOCh
{
    /// <summary>
    /// This class holds the definition of Connection Properties.
    /// </summary>
    [Guid("42192245-B8B4-44CB-81D1-5B6FC3EC67B2")]
    [ComVisible(true)]
    [ClassInterface(ClassInterfaceType.None)]
    public class ConnectionProperties : IConnectionProperties
    {
        public ConnectionProperties()
        {
            // "." names the default SQL Server instance on the local machine, so a fresh object
            // connects locally with no further settings.
            Instance = ".";
            WindowsAuth = true;
        }

        /// <summary>
        /// Gets a new ServerConnection instance, with the given Instance, and determines 
        /// whether to use Windows authentication.
        /// </summary>
        /// <returns>A ServerConnection instance.</returns>
        public ServerConnection ToServerConnection()
        {
            ServerConnection serverConn = new ServerConnection(Instance);
            serverConn.LoginSecure = WindowsAuth;
            // Each ServerConnection gets its own physical connection outside the ADO.NET pool, so
            // closing it releases the session at the server.
            serverConn.NonPooledConnection = true;
            // Login and Password are only copied for SQL authentication; with Windows
            // authentication the stored Username and Password are ignored.
            if (!WindowsAuth)
            {
                serverConn.Login = Username;
                serverConn.Password = Password;
            }
            return serverConn;
        }

        #region Properties
        public string Instance { get; set; }
        public string Username { get; set; }
        public string Password { get; set; }
        public bool WindowsAuth { get; set; }
        #endregion

        #region Object Overrides
        //
        // Summary:
        //     Determines whether the specified System.Object is equal to the current System.Object.
        //
        // Parameters:
        //   obj:
        //     The System.Object to compare with the current System.Object.
        //
        // Returns:
        //     true if the specified System.Object is equal to the current System.Object;
        //     otherwise, false.
        public override bool Equals(object obj)
        {
            // Instance names compare case-insensitively while Username and Password compare
            // ordinally, so "SRV" and "srv" with the same credentials are equal.
            if (obj != null && obj is ConnectionProperties)
            {
                ConnectionProperties other = (ConnectionProperties) obj;
                // Throws when this object's Instance is null, since Equals is called on it
                // directly.
                if (!Instance.Equals(other.Instance, System.StringComparison.OrdinalIgnoreCase) ||
                    WindowsAuth != other.WindowsAuth ||
                    !string.Equals(Username, other.Username, System.StringComparison.Ordinal) ||
                    !string.Equals(Password, other.Password, System.StringComparison.Ordinal))
                {
                    return false;
                }
                return true;
            }
            return false;
        }

        //
        // Summary:
        //     Serves as a hash function for a particular type.
        //
        // Returns:
        //     A hash code for the current System.Object.
        public override int GetHashCode()
        {
            // Hashes only Instance, ignoring case as Equals does, so "SRV" and "srv" hash alike.
            return StringComparer.OrdinalIgnoreCase.GetHashCode(Instance);
        }
        #endregion
    }

    [Guid("01F9432D-1149-4A7D-B895-6A3C42024DFE")]
    [ComVisible(true)]
    [ClassInterface(ClassInterfaceType.None)]
    public class Result : IResult
    {
        public bool Success { get; set; }
        public string ErrorMessage { get; set; }
        public string DBName { get; set; }
        public string ResultString { get; set; }
        public long ActualTimeTaken { get; set; }
    }

    /// <summary>
    /// Holds the settings for a Query
    /// </summary>
    class Query
    {
        public string Instance;
        public string DbName;
        public string QueryString;
        public string QueryID;
        public int Timeout;
    }

    /// <summary>
    /// Holds the details of the connection, and when was the last time a query was performed on it.
    /// This class is used to clean up time-releases connections.
    /// </summary>
    class ConnectionRecord
    {
        /// <summary>
        /// The record's hash follows the connection's hash, so Connection must be set before the
        /// record goes into a hashed collection.
        /// </summary>
        public SmoConnection Connection { get; set; }
        /// <summary>
        /// Null means no query has run on this connection yet.
        /// </summary>
        public DateTime? LastQueryTime { get; set; }

        // defer to the connection's hash code
        public override int GetHashCode()
        {
            return Connection.GetHashCode();
        }
    }
}
