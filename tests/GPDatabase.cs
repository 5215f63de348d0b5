/*
 * Gives each test class its own PostgreSQL database, copied from gp_template and loaded with one
 * data file, and runs plug-in requests against it through GPServer. The constructor drops any
 * database left under the same name, copies the template and runs the data file. Process then
 * builds a full request around the ConnectionSettings fragment, so the plug-in reaches this
 * database by name through the GPServer port. Query and Open read the result directly from
 * PostgreSQL. UnderACommaCulture wraps a call so the tests can check that the plug-in parses
 * numbers the same way under a non-invariant culture.
 */
using System.Globalization;
using System.Xml;
using Npgsql;
using Obdalia.Int.Platform.BSPDynamicsGP;

namespace DynamicsGP.Tests
{
    /// <summary>
    /// A fresh GP company database for one test class: a copy of gp_template (gp.sql, loaded by
    /// stubs/gp-start) with the class's data file, reached through the running GPServer.
    /// </summary>
    public class GPDatabase : IDisposable
    {
        /// <summary>
        /// Both values can be overridden from the environment. The PostgreSQL string has no
        /// Database part, so each use appends one.
        /// </summary>
        private static readonly string PgConnectionString = Environment.GetEnvironmentVariable("GPSERVER_PG") ?? "Host=127.0.0.1;Port=5432;Username=postgres;Password=gp";
        private static readonly string GPServerPort = Environment.GetEnvironmentVariable("GPSERVER_PORT") ?? "14330";

        public string Name { get; }

        public GPDatabase(string dataFile)
        {
            // The data file name gives the database name; for example "inventory.sql" becomes
            // "gptest_inventory". Two fixtures built from the same file share one database name.
            Name = "gptest_" + Path.GetFileNameWithoutExtension(dataFile).ToLowerInvariant();
            // Dropping and creating a database must be done from another database, so this
            // connection targets the postgres maintenance database.
            using (var conn = new NpgsqlConnection(PgConnectionString + ";Database=postgres"))
            {
                conn.Open();
                // WITH (FORCE) ends any sessions still open on a database left by an earlier run,
                // so the drop does not fail on them.
                Execute(conn, $"DROP DATABASE IF EXISTS \"{Name}\" WITH (FORCE)");
                Execute(conn, $"CREATE DATABASE \"{Name}\" TEMPLATE gp_template");
            }
            using (var conn = Open())
            {
                // The whole data file goes through as one command text, so it may hold several
                // statements.
                Execute(conn, File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "data", dataFile)));
            }
        }

        /// <summary>
        /// The caller owns the returned open connection and must dispose it.
        /// </summary>
        public NpgsqlConnection Open()
        {
            var conn = new NpgsqlConnection(PgConnectionString + ";Database=" + Name);
            conn.Open();
            return conn;
        }

        /// <summary>The settings that point the plug-in at this database through GPServer.</summary>
        public string ConnectionSettings =>
            $"<SQLSERVER.SERVERNAME>127.0.0.1,{GPServerPort}</SQLSERVER.SERVERNAME><SQLSERVER.USERNAME>sa</SQLSERVER.USERNAME>" +
            $"<SQLSERVER.PASSWORD>secret</SQLSERVER.PASSWORD><DYNAMICSGPDATABASE>{Name}</DYNAMICSGPDATABASE>";

        /// <summary>Runs a request through the plug-in as the host does.</summary>
        public XmlDocument Process(string settingsAndDocuments, params (string acctId, string document, string settings)[] partnerSettings)
        {
            // A new plug-in is created for each call, so partner configurations set for one
            // request do not carry over to the next.
            var plugin = new Obdalia.Int.Platform.BSPDynamicsGP.DynamicsGP();
            foreach (var (acctId, document, settings) in partnerSettings)
            {
                plugin.SetTransactionConfiguration(acctId, document, settings);
            }
            var request = new XmlDocument();
            // The caller's fragment is placed after the connection settings inside the root
            // element. It must therefore be well-formed XML, or LoadXml throws before the plug-in
            // runs.
            request.LoadXml("<TcBspFrameworkRequest>" + ConnectionSettings + settingsAndDocuments + "</TcBspFrameworkRequest>");
            return plugin.ProcessRequest(request);
        }

        /// <summary>Runs a call with a comma as the current culture's decimal separator.</summary>
        public static T UnderACommaCulture<T>(Func<T> call)
        {
            var culture = CultureInfo.CurrentCulture;
            // InvariantCulture is read-only, so a clone is changed instead. With "." as the group
            // separator, a culture-sensitive decimal.Parse of "7.5" would give 75, not 7.5.
            var comma = (CultureInfo)CultureInfo.InvariantCulture.Clone();
            comma.NumberFormat.NumberDecimalSeparator = ",";
            comma.NumberFormat.NumberGroupSeparator = ".";
            CultureInfo.CurrentCulture = comma;
            try
            {
                return call();
            }
            finally
            {
                // The previous culture is restored even when the call throws, so later tests on
                // this thread see the original culture.
                CultureInfo.CurrentCulture = culture;
            }
        }

        /// <summary>The first column of each row of a query.</summary>
        public List<string> Query(string sql)
        {
            using var conn = Open();
            using var cmd = new NpgsqlCommand(sql, conn);
            using var reader = cmd.ExecuteReader();
            var values = new List<string>();
            while (reader.Read())
            {
                // Database NULLs come back as null, not as an empty string. Every other value is
                // the text of the first column.
                values.Add(reader.IsDBNull(0) ? null : reader.GetValue(0).ToString());
            }
            return values;
        }

        private static void Execute(NpgsqlConnection conn, string sql)
        {
            using var cmd = new NpgsqlCommand(sql, conn);
            cmd.ExecuteNonQuery();
        }

        public void Dispose()
        {
            // Clears every Npgsql pool, not only this database's. The database itself is kept; the
            // next fixture with the same data file drops it.
            NpgsqlConnection.ClearAllPools();
        }
    }
}
