/*
 * Starts the tool by reading a server host, a login and a password from the command line and
 * logging into that server and into each remote server its database lists. The resulting nodes go
 * into GlobalItems.NetworkNodes, keyed by location object id, and then Page2_CheckNetworkHealth
 * opens as the main form. LoadNetworkNodes must succeed before any window exists. LoginNode
 * performs each login and turns a refused login or a failed read into null.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using Calranex.Unity.Connection;
using Calranex.Utility;

namespace Calranex.UnityConnection.NetworkMigrationTool
{
    internal static class Program
    {
        [STAThread]
        private static int Main(string[] args)
        {
            // Loading runs before any Windows Forms setup, so a bad command line or an unreachable
            // first server ends the process with exit code 1 and shows no window.
            var oError = LoadNetworkNodes(args);
            if (oError != null)
            {
                Logger.Log(oError, true, true, false, false, true, false, false);
                return 1;
            }

            Application.EnableVisualStyles();
            // Run blocks until the health page closes, and 0 is returned only after that.
            Application.Run(Page2_CheckNetworkHealth.Default);
            return 0;
        }

        /// <summary>
        /// Keeps the command line, logs into the server it names and then into every server that one lists, and puts
        /// their nodes into GlobalItems.NetworkNodes. A listed server that cannot be logged into is logged and left
        /// out. Returns null when the named server loaded, else what went wrong.
        /// </summary>
        internal static string LoadNetworkNodes(string[] pArgs)
        {
            // The whole array is kept, switches included, even though only the plain values are
            // used below.
            GlobalItems.CliArguments = pArgs;
            // Arguments starting with '/' are switches and are filtered out, so they may stand
            // anywhere: [host, /NoFailoverCheck, admin, secret] still gives host, admin, secret.
            // Values past the third are ignored.
            var oValues = pArgs.Where(o => !o.StartsWith("/")).ToList();
            if (oValues.Count < 3)
            {
                return "Usage: NetworkMigrationTool <server host> <login> <password> [/NoFailoverCheck]";
            }
            string oHost = oValues[0], oLogin = oValues[1], oPassword = oValues[2];

            // The usage error returns before this line and leaves any earlier dictionary in place.
            // A failed first login happens after it, so it leaves the dictionary empty.
            GlobalItems.NetworkNodes = new Dictionary<string, NetworkNode>();
            var oNode = LoginNode(oHost, oLogin, oPassword);
            if (oNode == null)
            {
                return "Could not log into the server " + oHost + " (see " + Logger.LogFilePath + ")";
            }
            GlobalItems.NetworkNodes[oNode.LocationObjectId] = oNode;

            // Only the first server's list is followed; servers listed by the listed servers are
            // not visited.
            foreach (var oRemote in oNode.RemoteNetworkNodes)
            {
                // Every listed server is tried with the named server's login and password.
                var oRemoteNode = LoginNode(oRemote.HostAddress, oLogin, oPassword);
                if (oRemoteNode == null)
                {
                    Logger.Log(string.Format("(warning) could not log into {0} [{1}], it is left out", oRemote.LocationName, oRemote.HostAddress), true, true, false, false, false, false, false);
                    continue;
                }
                // A listed server that reports a location id already loaded overwrites that entry.
                GlobalItems.NetworkNodes[oRemoteNode.LocationObjectId] = oRemoteNode;
            }
            return null;
        }

        private static NetworkNode LoginNode(string pHost, string pLogin, string pPassword)
        {
            var oConnectionServer = new ConnectionServer();
            if (!oConnectionServer.LoginDatabaseBlocking(pLogin, pPassword, pHost, "", "", ""))
            {
                return null;
            }
            try
            {
                // Building the node can throw, and that exception is logged with the host and
                // turned into null, so a server that connects but cannot be read is treated like
                // one that refused the login.
                return new NetworkNode(oConnectionServer);
            }
            catch (Exception oEx)
            {
                Logger.Log("(error) reading the server " + pHost + ": " + oEx.Message, true, true, false, false, false, false, false);
                return null;
            }
        }
    }
}
