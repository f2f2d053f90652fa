/*
 * Creates per-server SQLite database files for the tests and runs SQL on them. The static
 * constructor makes a fresh temporary folder and points INFORMIX_STANDIN_DIR at it, which is where
 * IfxConnection looks for "<host>.db". Server recreates one host's file from standin-schema.sql
 * and seeds its own location and cluster rows, and Exec runs one statement per connection.
 * Parallel test runs are switched off because every test shares this folder and GlobalItems.
 */
using System;
using System.IO;
using Mono.Data.Sqlite;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Calranex.UnityConnection.NetworkMigrationTool.Tests
{
    /// <summary>
    /// Stand-in servers for the tests: server n is host 127.0.0.n with its own location "loc-n", made afresh from the
    /// stand-in schema in a folder of its own.
    /// </summary>
    internal static class StandIn
    {
        /// <summary>
        /// A new GUID for each test run keeps runs from reusing each other's files.
        /// </summary>
        private static readonly string Folder = Path.Combine(Path.GetTempPath(), "standin-" + Guid.NewGuid().ToString("N"));

        static StandIn()
        {
            Directory.CreateDirectory(Folder);
            Environment.SetEnvironmentVariable("INFORMIX_STANDIN_DIR", Folder);
        }

        public static string Host(int pServer)
        {
            return "127.0.0." + pServer;
        }

        /// <summary>
        /// A standalone primary in normal state that lists the locations of pListedServers.
        /// </summary>
        public static void Server(int pServer, params int[] pListedServers)
        {
            var oFile = Path.Combine(Folder, Host(pServer) + ".db");
            // File.Delete does nothing when the file is absent, so Server both creates a host and
            // resets one.
            File.Delete(oFile);
            SqliteConnection.CreateFile(oFile);
            // The schema file is read from the test output folder, so it must be copied there.
            Exec(pServer, File.ReadAllText(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "standin-schema.sql")));
            // Only the server's own location row carries IsLocal 1 and an SMTP domain; rows for
            // listed servers get neither.
            Exec(pServer, "INSERT INTO vw_LocationVms (ObjectId, DisplayName, DestinationType, HostAddress, SystemVersion, SmtpDomain, IsLocal) VALUES (?, ?, 1, ?, '8.6', ?, 1)",
                 "loc-" + pServer, "Location " + pServer, Host(pServer), "server" + pServer + ".example");
            // Tests change this row with UPDATE to make a secondary or a failed-over server.
            Exec(pServer, "INSERT INTO vw_VmsServer VALUES (?, ?, 2, 1)", Host(pServer), Host(pServer));
            foreach (var oListed in pListedServers)
            {
                Exec(pServer, "INSERT INTO vw_LocationVms (ObjectId, DisplayName, DestinationType, HostAddress, SystemVersion) VALUES (?, ?, 1, ?, '8.6')",
                     "loc-" + oListed, "Location " + oListed, Host(oListed));
            }
        }

        public static void Exec(int pServer, string pSql, params object[] pValues)
        {
            // Each call opens and closes its own connection, so no handle stays open between
            // seeding and the tool's reads.
            using (var oConnection = new SqliteConnection("Data Source=" + Path.Combine(Folder, Host(pServer) + ".db")))
            using (var oCommand = new SqliteCommand(pSql, oConnection))
            {
                oConnection.Open();
                foreach (var oValue in pValues)
                {
                    // Values bind by position to the ? markers, in the order given.
                    oCommand.Parameters.Add(new SqliteParameter { Value = oValue });
                }
                oCommand.ExecuteNonQuery();
            }
        }
    }
}
