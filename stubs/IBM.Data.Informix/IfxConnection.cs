// Stand-in for IBM's Informix provider (IBM.Data.Informix), which is not to be had here. Each database server is one
// SQLite file named after its host ("<host>.db") in the folder that the INFORMIX_STANDIN_DIR environment variable
// names; a host with no file cannot be connected to. The server's schema is standin-schema.sql beside this file.
using System;
using System.Data.Common;
using System.IO;
using Mono.Data.Sqlite;

namespace IBM.Data.Informix
{
    public class IfxConnection : IDisposable
    {
        internal readonly SqliteConnection SqliteConnection;

        public IfxConnection(string pConnectionString)
        {
            var oBuilder = new DbConnectionStringBuilder { ConnectionString = pConnectionString };
            var oFolder = Environment.GetEnvironmentVariable("INFORMIX_STANDIN_DIR") ?? ".";
            var oFile = Path.Combine(oFolder, oBuilder["Host"] + ".db");
            SqliteConnection = new SqliteConnection("Data Source=" + oFile + ";FailIfMissing=True");
        }

        public void Open()
        {
            SqliteConnection.Open();
        }

        public void Dispose()
        {
            SqliteConnection.Dispose();
        }
    }
}
