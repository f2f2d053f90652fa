using System;
using System.Data;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using Calranex.Utility;

namespace Calranex.Unity.Connection
{
    /// <summary>
    /// One server's directory database: the login, and the server's own location as the database names it.
    /// </summary>
    public class ConnectionServer
    {
        public string DatabaseServerName { get; private set; }

        public string DatabaseServerIpAddress { get; private set; }

        public string DatabaseLoginName { get; private set; }

        public string DatabaseLoginPassword { get; private set; }

        public string PrimaryLocationObjectId { get; private set; }

        public string PrimaryLocationDisplayName { get; private set; }

        public string PrimaryLocationDomainName { get; private set; }

        public string UnityVersionString { get; private set; }

        /// <summary>
        /// Null until a login succeeds.
        /// </summary>
        public DatabaseFunctions DatabaseFunctions { get; private set; }

        public ConnectionServer()
        {
        }

        /// <summary>
        /// A server known only by its location; it has no database handle until it is logged into.
        /// </summary>
        public ConnectionServer(string pPrimaryLocationObjectId)
        {
            PrimaryLocationObjectId = pPrimaryLocationObjectId;
        }

        /// <summary>
        /// Connects to the database on pServerName and reads the server's own location. Empty database, instance and
        /// service names are left out of the connection string, so the server's defaults apply. Returns false, and
        /// logs why, when the host cannot be resolved or reached or holds no location of its own.
        /// </summary>
        public bool LoginDatabaseBlocking(string pLoginName, string pPassword, string pServerName, string pDatabaseName,
                                          string pInstanceName, string pServiceName)
        {
            string oIpAddress;
            try
            {
                oIpAddress = Dns.GetHostAddresses(pServerName).First(o => o.AddressFamily == AddressFamily.InterNetwork).ToString();
            }
            catch (Exception oEx)
            {
                Logger.Log("(error) could not resolve the address of " + pServerName + ": " + oEx.Message, true, true, false, false, false, false, false);
                return false;
            }

            var oConnectionString = "Host=" + pServerName;
            if (pServiceName.Length > 0) oConnectionString += ";Service=" + pServiceName;
            if (pInstanceName.Length > 0) oConnectionString += ";Server=" + pInstanceName;
            if (pDatabaseName.Length > 0) oConnectionString += ";Database=" + pDatabaseName;
            oConnectionString += ";User ID=" + pLoginName + ";Password=" + pPassword;
            var oDatabaseFunctions = new DatabaseFunctions(oConnectionString);

            DataTable oLocationTable;
            var oFetchResult = oDatabaseFunctions.FillDataTableBlocking(
                "SELECT ObjectId, DisplayName, SmtpDomain, SystemVersion FROM vw_LocationVms WHERE IsLocal=?", out oLocationTable, false, 1);
            if (!oFetchResult.Successful || oLocationTable.Rows.Count == 0)
            {
                Logger.Log("(error) could not log into " + pServerName + ", reading its location: " + oFetchResult, true, true, false, false, false, false, false);
                return false;
            }

            var oRow = oLocationTable.Rows[0];
            DatabaseServerName = pServerName;
            DatabaseServerIpAddress = oIpAddress;
            DatabaseLoginName = pLoginName;
            DatabaseLoginPassword = pPassword;
            PrimaryLocationObjectId = oRow["ObjectId"].ToString();
            PrimaryLocationDisplayName = oRow["DisplayName"].ToString();
            PrimaryLocationDomainName = oRow["SmtpDomain"].ToString();
            UnityVersionString = oRow["SystemVersion"].ToString();
            DatabaseFunctions = oDatabaseFunctions;
            return true;
        }

        public override string ToString()
        {
            return DatabaseServerName;
        }
    }
}
