// Stands in for SQL Server Management Objects (SMO: ServerConnection, Server, Database) and for
// the SQL Server instances they talk to, whose instances, SQL logins and databases are kept in
// memory and filled through SmoStandIn.SqlInstances.
using System;
using System.Collections.Concurrent;
using Microsoft.SqlServer.Management.Smo;

namespace Microsoft.SqlServer.Management.Common
{
    /// <summary>
    /// What connecting throws for an unknown instance or a refused login.
    /// </summary>
    public class ConnectionFailureException : Exception
    {
        internal ConnectionFailureException(string message, Exception innerException)
            : base(message, innerException) { }
    }

    public class ServerConnection
    {
        private readonly string serverInstance;
        private SmoStandIn.SqlInstance instance;

        public ServerConnection(string serverInstance)
        {
            this.serverInstance = serverInstance;
        }

        public bool LoginSecure { get; set; } = true;
        public bool NonPooledConnection { get; set; }
        public string Login { get; set; }
        public string Password { get; set; }
        /// <summary>
        /// Seconds.
        /// </summary>
        public int StatementTimeout { get; set; }

        /// <summary>
        /// Connects on first use, as SMO does; Windows logins are trusted, SQL logins must match.
        /// </summary>
        internal SmoStandIn.SqlInstance Connect()
        {
            if (instance != null) return instance;
            if (!SmoStandIn.SqlInstances.All.TryGetValue(serverInstance ?? "", out var found))
                throw Failure("The server was not found or was not accessible.");
            if (!LoginSecure && (Login == null || !found.Logins.TryGetValue(Login, out var password) || password != Password))
                throw Failure($"Login failed for user '{Login}'.");
            return instance = found;
        }

        public void Disconnect()
        {
            instance = null;
        }

        private ConnectionFailureException Failure(string reason)
        {
            return new ConnectionFailureException($"Failed to connect to server {serverInstance}.", new Exception(reason));
        }
    }
}

namespace Microsoft.SqlServer.Management.Smo
{
    using Microsoft.SqlServer.Management.Common;

    [Flags]
    public enum DatabaseStatus
    {
        Normal = 1,
        Offline = 32,
        AutoClosed = 512
    }

    public enum DatabaseUserAccess
    {
        Multiple = 0,
        Single = 1
    }

    public class Database
    {
        public DatabaseStatus Status { get; internal set; }
        public DatabaseUserAccess UserAccess { get; internal set; }
    }

    public class DatabaseCollection
    {
        private readonly ServerConnection connection;

        internal DatabaseCollection(ServerConnection connection)
        {
            this.connection = connection;
        }

        /// <summary>
        /// Null for a database the instance does not have.
        /// </summary>
        public Database this[string name]
        {
            get
            {
                connection.Connect().Databases.TryGetValue(name, out var database);
                return database;
            }
        }
    }

    public class Server
    {
        public Server(ServerConnection serverConnection)
        {
            Databases = new DatabaseCollection(serverConnection);
        }

        public DatabaseCollection Databases { get; }
    }
}

namespace SmoStandIn
{
    /// <summary>
    /// Setup API: the SQL Server instances that connections reach, by name without regard to case.
    /// </summary>
    public static class SqlInstances
    {
        internal static readonly ConcurrentDictionary<string, SqlInstance> All =
            new ConcurrentDictionary<string, SqlInstance>(StringComparer.OrdinalIgnoreCase);

        /// <summary>
        /// Adds an empty instance, replacing one of the same name.
        /// </summary>
        public static SqlInstance Add(string name)
        {
            return All[name] = new SqlInstance();
        }
    }

    public class SqlInstance
    {
        internal readonly ConcurrentDictionary<string, string> Logins =
            new ConcurrentDictionary<string, string>(StringComparer.OrdinalIgnoreCase);
        internal readonly ConcurrentDictionary<string, Database> Databases =
            new ConcurrentDictionary<string, Database>(StringComparer.OrdinalIgnoreCase);

        public SqlInstance AddLogin(string login, string password)
        {
            Logins[login] = password;
            return this;
        }

        public SqlInstance AddDatabase(string name, DatabaseStatus status = DatabaseStatus.Normal,
            DatabaseUserAccess userAccess = DatabaseUserAccess.Multiple)
        {
            Databases[name] = new Database { Status = status, UserAccess = userAccess };
            return this;
        }
    }
}
