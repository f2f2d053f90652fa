using System.Collections.Generic;

namespace Calranex.UnityConnection.NetworkMigrationTool
{
    public static class GlobalItems
    {
        /// <summary>
        /// The command line the program was started with.
        /// </summary>
        public static string[] CliArguments = new string[0];

        /// <summary>
        /// Every server logged into at the start, keyed by its location object id.
        /// </summary>
        public static Dictionary<string, NetworkNode> NetworkNodes = new Dictionary<string, NetworkNode>();

        /// <summary>
        /// Null when no loaded server has that location.
        /// </summary>
        public static NetworkNode GetNodeByLocationId(string pLocationObjectId)
        {
            NetworkNode oNode;
            NetworkNodes.TryGetValue(pLocationObjectId, out oNode);
            return oNode;
        }
    }
}
