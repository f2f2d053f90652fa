/*
 * Builds one server's view of a replicated directory and compares it with other servers. On
 * construction it loads the server's remote locations, its cluster role, state and partner, and
 * its VPIM gateway targets. BuildObjectLists then takes snapshots of six kinds of directory object
 * into hash sets. CompareNodes checks those sets against another node's and appends missing,
 * out-of-date and orphaned entries to NodeDirectoryErrors. Every database access goes through the
 * ConnectionServer property: under a shared lock it pings the publisher's database address, and
 * after a failed ping or a failed-over state it switches to a handle logged into the cluster
 * partner. Both nodes' sets must be built before comparing, and results build up across calls
 * until ClearNodeDirectoryErrors runs.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Diagnostics;
using System.Data.Common;
using System.Linq;
using System.Net.NetworkInformation;
using System.Threading;
using Calranex.UnityConnectionSetup;
using Calranex.Utility;
using Calranex.Unity.Connection;
using IBM.Data.Informix;

namespace Calranex.UnityConnection.NetworkMigrationTool
{
    /// <summary>
    /// Node equality rests on LocationObjectId alone, so two NetworkNode objects for the same
    /// location are equal through IEquatable even when their server names or handles differ.
    /// </summary>
    public class NetworkNode : IEquatable<NetworkNode>
    {
        /// <summary>
        /// Set by UpdateClusterStatus from the haveprimarytoken column of this server's own row: a
        /// true value gives Primary and anything else Secondary. Primary is also the default when
        /// no row matches ServerIpAddress.
        /// </summary>
        public enum ClusterRoleEnum
        {
            Primary = 0,
            Secondary = 1
        }

        /// <summary>
        /// UpdateClusterStatus casts the integer clusterstate column straight to this enum, so
        /// these numbers must match that column. Undefined is the default until that method runs.
        /// FailedOver is the value that makes the ConnectionServer getter stop pinging the
        /// publisher and use the partner.
        /// </summary>
        public enum ClusterStatusEnum
        {
            Undefined = 0,
            None = 1,
            Normal = 2,
            FailedOver = 3
        }

        /// <summary>
        /// Both counts stay 0 until UpdateNodeObjectCounts runs with a usable handle. They come
        /// from COUNT(*) queries over whole views, not from the hash sets.
        /// </summary>
        public int PublicDistributionListMembershipCount { get; private set; }
        public int LocationCount { get; private set; }

        /// <summary>
        /// Get count of subscribers currently homed on this node
        /// </summary>
        public int SubscriberCountLocal
        {
            // Counts only set entries whose LocationObjectId equals this node's, by ordinal string
            // equality; before BuildObjectLists the set is empty and the result is 0. Example: 3
            // entries homed here and 2 homed elsewhere give 3.
            get { return Subscribers.Count(oSubscriber => oSubscriber.LocationObjectId == LocationObjectId); }
        }

        /// <summary>
        /// Publisher handle passed in at construction; it is never replaced, and the getter falls
        /// back to it whenever no partner is known.
        /// </summary>
        private readonly ConnectionServer _connectionServerPub;
        /// <summary>
        /// Partner handle, created lazily by the getter on the first failover read and kept for all
        /// later reads.
        /// </summary>
        private ConnectionServer _connectionServerSub;
        /// <summary>
        /// The getter waits up to 20000 ms, that is 20 s, for the lock before it gives up and
        /// returns null.
        /// </summary>
        private const int LockWaitTimeMs = 20000; 

        /// <summary>
        /// returns the connection server object associated with this node, across database failovers
        /// each time this property is accessed it requires the other database to check for failover
        /// </summary>
        public ConnectionServer ConnectionServer
        {
            // Every read of this property runs the whole check again. An expression such as null
            // == ConnectionServer || null == ConnectionServer.DatabaseFunctions therefore takes
            // the lock twice and may ping twice, for up to 5 s each, and the two reads can return
            // different handles if the state changes in between. The result is null when the lock
            // times out, the partner login fails or anything throws, so every caller needs a null
            // check.
            get
            {
                // The command-line switch skips the lock, the ping and the cluster state, and
                // hands back the publisher handle.
                if (GlobalItems.CliArguments.Contains("/NoFailoverCheck"))
                {
                    Logger.Log("(debug) command line option for disabling failover check active, skipping check in NetworkNode", true, true, false, true, false, false, false);
                    return _connectionServerPub;
                }

                // The lock serialises the ping, the writes to ClusterStatus and the lazy partner
                // login across threads. A thread that cannot get it in time receives null instead
                // of blocking without limit.
                if (!Monitor.TryEnter(_lockCommandObject, LockWaitTimeMs))
                {
                    Logger.Log("(error) Could not get lock to db access in CallStoredProc", true, true, false, false, false, false, false);
                    return null;
                }

                try
                {
                    Logger.Log("(debug) Fetching active Connection server in pub/sub pair for NetworkNode", true, true, false, true, false, false, false);
                    // Once ClusterStatus is FailedOver the publisher is not pinged again.
                    // UpdateClusterStatus is the method here that writes Normal back, so a
                    // publisher that has recovered is used again only after it runs.
                    if (ClusterStatus != ClusterStatusEnum.FailedOver)
                    {
                        // try the primary first
                        if (string.IsNullOrEmpty(_connectionServerPub.DatabaseServerIpAddress))
                        {
                            // With no database address there is nothing to ping, so the publisher
                            // handle is returned and ClusterStatus is left unchanged.
                            return _connectionServerPub;
                        }

                        Logger.Log("(debug) pinging pub address:" + _connectionServerPub.DatabaseServerIpAddress, true, true, false, true, false, false, false);
                        // Synchronous echo request with a 5000 ms timeout. A host that cannot be
                        // resolved makes Send throw; the catch below turns that into a null result
                        // rather than a failover.
                        var oPingReply = _ping.Send(_connectionServerPub.DatabaseServerIpAddress, 5000);

                        // A null reply is treated the same as any non-success status, such as a
                        // timeout.
                        if (oPingReply == null || oPingReply.Status != IPStatus.Success)
                        {
                            Logger.Log("(debug) Pub server failed ping, assuming failover status", true, true, false, true, false, false, false);
                            // The failed ping marks the node as failed over for all later reads,
                            // and control falls through to the partner logic below.
                            ClusterStatus = ClusterStatusEnum.FailedOver;
                        }
                        else
                        {
                            Logger.Log("(debug) Pub server ping success, returning pub handle", true, true, false, true, false, false, false);
                            // A successful ping returns the publisher without touching the partner
                            // handle, so no partner login happens while the publisher answers.
                            return _connectionServerPub;
                        }
                    }
                    // here if we're in a failover state. 
                    if (string.IsNullOrEmpty(ClusterPartnerHostName) || ClusterPartnerHostName == "{none}")
                    {
                        // no subscriber to fail to, return the pub with whatever status it has
                        Logger.Log("(warning) * Pub does not respond to ping request but no cluster host detected to fail over to *", true, true, false, false, false, false, false);
	                    // {none} is the sentinel UpdateClusterStatus stores when vw_VmsServer
	                    // lists no other server. The caller still gets the publisher handle,
	                    // non-null, even though it just failed the ping.
	                    return _connectionServerPub;
                    }

                    // create a handle to the sub if we haven't already and return the sub ConnectionServer object
                    if (_connectionServerSub == null)
                    {
                        Logger.Log("(debug) Creating new sub Connection server instance", true, true, false, true, false, false, false);
                        // The partner handle is created once and then reused; it is logged in
                        // below, not here.
                        _connectionServerSub = new ConnectionServer();
                    }

					// The login is attempted only while the partner handle has no database
					// functions. After one successful login, the block is skipped, and every later
					// read returns the partner handle.
					if (_connectionServerSub.DatabaseFunctions == null && ClusterPartnerHostName.Length > 0 && ClusterPartnerHostName != "{none}")
	                {
						Logger.Log("(debug) Logging into sub:" + ClusterPartnerHostName, true, true, false, true, false, false, false);
	                    // The partner is logged into with this node's LoginName and Password and
	                    // the partner host name, so both cluster members must accept the same
	                    // credentials. The three empty strings are passed exactly as given.
	                    if (!_connectionServerSub.LoginDatabaseBlocking(LoginName,Password,ClusterPartnerHostName,"","",""))
	                    {
		                    Logger.Log("(error) failed logging into sub server via ODBC:"+ClusterPartnerHostName, true, true, false, false, false, false, false);
							// Returning null here keeps ClusterStatus at FailedOver, so the next
							// read goes straight back to the partner path instead of pinging the
							// publisher.
							return null;
	                    }
	                }

					return _connectionServerSub;

                }
                catch (Exception oException)
                {
                    // When a debugger is attached, execution stops here before the error is
                    // logged; otherwise the exception is only logged.
                    if (Debugger.IsAttached)
                    {
                        Debugger.Break();
                    }
                    Logger.Log("(error) in ConnectionServer property get:" + oException, true, true, false, false, false, false, false);
                }
                finally
                {
                    // Releasing in finally keeps the lock balanced on every return inside the try,
                    // including the early publisher returns. The /NoFailoverCheck path never took
                    // the lock and so never reaches here.
                    Monitor.Exit(_lockCommandObject);
                } 
                // Reached only after the catch has logged an exception, so any exception in the
                // getter becomes a null result.
                return null;
            }
        }

        public string ServerName { get; private set; }

        /// <summary>
        /// Copied from the publisher handle at construction. The getter never logs the publisher in
        /// again, so changing these values affects only later partner logins.
        /// </summary>
        public string LoginName { get; set; }

        public string Password { get; set; }

        /// <summary>
        /// UpdateClusterStatus compares this, as an exact string, with vw_VmsServer.ipAddress to
        /// pick this server's own row.
        /// </summary>
        public string ServerIpAddress { get; private set; }

        public string SmtpDomain { get; private set; }

        /// <summary>
        /// Null until UpdateClusterStatus runs, then either a partner server name or the literal
        /// {none}. The getter treats null, empty and {none} all as having no partner.
        /// </summary>
        public string ClusterPartnerHostName { get; private set; }

        public ClusterRoleEnum ClusterRole { get; private set; }

        public ClusterStatusEnum ClusterStatus { get; private set; }

        /// <summary>
        /// Filled together with VpimBridgeheadTarget by UpdateGatewayStatus: true when at least one
        /// VPIM row is configured for this location.
        /// </summary>
        public bool VpimBridgehead { get; private set; }

        /// <summary>
        /// Comma-joined "Name [ip]" entries, or {none} when there are none; null before
        /// UpdateGatewayStatus runs.
        /// </summary>
        public string VpimBridgeheadTarget { get; private set; }

        /// <summary>
        /// Holds the last value read by UpdateRetryQueueCount; 0 until then.
        /// </summary>
        public int RetryQueueSize { get; private set; }

        public string ConnectionVersion
        {
            get
            {
                // The null check and the value read are two separate getter calls, each with its
                // own lock and ping, so they can reach different handles. The empty string stands
                // for "no handle available".
                if (ConnectionServer != null)
                {
                    return ConnectionServer.UnityVersionString;
                }
                return "";
            }
        }

        public string LocationName
        {
            get
            {
                // Same two-read pattern as ConnectionVersion; an empty string means the getter
                // returned null.
                if (ConnectionServer != null)
                {
                    return ConnectionServer.PrimaryLocationDisplayName;
                }
                return "";
            }
        }

        /// <summary>
        /// Location key of this node. It scopes the remote-node, VPIM-gateway and retry-queue
        /// queries, decides which directory objects count as local in comparisons, and is the sole
        /// basis of Equals.
        /// </summary>
        public string LocationObjectId { get; private set; }

        /// <summary>
        /// Filled by ConstructNetworkNodeList, which only the first constructor calls; it holds
        /// every location row except this node's own.
        /// </summary>
        public List<RemoteNetworkNode> RemoteNetworkNodes { get; private set; }

        /// <summary>
        /// One Ping instance, used only inside the getter's lock, so sends on it never overlap.
        /// </summary>
        private readonly Ping _ping = new Ping();
        /// <summary>
        /// Lock object shared by every read of the ConnectionServer getter on this instance.
        /// </summary>
        private volatile object _lockCommandObject = new object();

        #region public database object information collections
        /// <summary>
        /// These sets are public fields that BuildObjectLists replaces with new sets, so references
        /// taken before a rebuild keep the old contents. Membership and intersection depend on each
        /// item type's own Equals and GetHashCode.
        /// </summary>
        public HashSet<Subscriber> Subscribers = new HashSet<Subscriber>();
        public HashSet<PublicDistributionList> PublicDistributionLists = new HashSet<PublicDistributionList>();
        public HashSet<Partition> Partitions = new HashSet<Partition>();
        public HashSet<VpimLocation> VpimLocations = new HashSet<VpimLocation>();
        public HashSet<Contact> Contacts = new HashSet<Contact>();
        public HashSet<SearchSpace> SearchSpaces = new HashSet<SearchSpace>(); 
        #endregion

        /// <summary>
        /// Comparisons only append here; entries from earlier CompareNodes calls stay until
        /// ClearNodeDirectoryErrors swaps in a new list.
        /// </summary>
        public List<NetworkNodeInconsistency> NodeDirectoryErrors = new List<NetworkNodeInconsistency>();

        /// <summary>
        /// Builds a node from an existing handle. It copies identity and credentials from the
        /// handle, then loads remote locations, cluster state and gateway state in that order, and
        /// throws if any load reports failure. Each load goes through the getter, so a publisher
        /// that fails the ping here already leaves the node failed over.
        /// </summary>
        internal NetworkNode(ConnectionServer pConnectionServer)
        {
            Logger.Log("(debug) entering NetworkNode constructor ", true, true, false, true, false, false, false);
            if (null == pConnectionServer)
            {
                throw new ArgumentException("Invalid Conenction server object passed to NetworkNode constructor");
            }

            // The handle's primary location becomes this node's key for all later queries and
            // comparisons.
            LocationObjectId = pConnectionServer.PrimaryLocationObjectId;
            _connectionServerPub = pConnectionServer;
            ServerName = pConnectionServer.DatabaseServerName;
            LoginName = pConnectionServer.DatabaseLoginName;
            Password = pConnectionServer.DatabaseLoginPassword;
            SmtpDomain = pConnectionServer.PrimaryLocationDomainName;
            ServerIpAddress = pConnectionServer.DatabaseServerIpAddress;

            // ClusterPartnerHostName is still null at this step. A failed ping here marks the node
            // FailedOver but still returns the publisher, because no partner is known yet.
            if (!ConstructNetworkNodeList())
            {
                throw new Exception("Unable to construct list of network nodes in NetworkNode constructor");
            }
            
            // Sets the partner name, role and status; the defaults it writes also clear a
            // FailedOver left by the previous step, provided its query succeeds.
            if (!UpdateClusterStatus())
            {
                throw new Exception("Unable to fetch cluster status in NetworkNode constructor");
            }

            // Runs last, so by now a publisher that stops answering can be replaced by the partner
            // found in the previous step.
            if (!UpdateGatewayStatus())
            {
                throw new Exception("Unable to fetch gateway status in NetworkNode constructor");
            }
        }

        /// <summary>
        /// Builds a node from stored details without touching the database. The publisher handle is
        /// created from the location id only, and no remote list, cluster state or gateway state is
        /// loaded. RemoteNetworkNodes and ClusterPartnerHostName therefore stay null and
        /// ClusterStatus stays Undefined until the Update methods are called.
        /// </summary>
        internal NetworkNode(string pLocationObjectId, string pServerName, string pIpAddress, string pSmtpDomain,
                             string pLogin, string pPassword)
        {
            // ServerIpAddress below comes from the argument, not from this handle, so it can
            // differ from the address the getter pings.
            _connectionServerPub = new ConnectionServer(pLocationObjectId);
            LocationObjectId = pLocationObjectId;
            ServerName = pServerName;
            ServerIpAddress = pIpAddress;
            LoginName = pLogin;
            Password = pPassword;
            SmtpDomain = pSmtpDomain;
        }

        /// <summary>
        /// builds a list of all nodes which are trusted by this node, not necessarily all the nodes that are in this domain
        /// but all the nodes that are going to have a message directory in the local database.
        /// </summary>
        private bool ConstructNetworkNodeList()
        {
            // Reads every vw_locationvms row other than this node's own location into
            // RemoteNetworkNodes, replacing any earlier list. Returns false when the query fails
            // or any row fails to parse; after a parse failure the list keeps the rows added
            // before the bad one.
            Logger.Log("(debug) entering ConstructNetworkNodeList", true, true, false, true, false, false, false);
            RemoteNetworkNodes = new List<RemoteNetworkNode>();

            // select network nodes (Connection servers and non-unity VPIM servers) identified by this node, and get their handles
            DataTable oLocationTable;

            // The ? placeholder is bound to LocationObjectId, which is what removes this node's
            // own row from the result.
            var oFetchResult = ConnectionServer.DatabaseFunctions.FillDataTableBlocking(
                "SELECT ObjectID,DisplayName,DestinationType,HostAddress, LastUsnAck, LastUsnReceived, LastUsnSent, SystemVersion FROM vw_locationvms WHERE objectid <> ?", out oLocationTable, false, LocationObjectId);

            if (!oFetchResult.Successful)
            {
                Logger.Log("(error) fetching details in ConstructNetworkNodeList in NetworkNode.cs:" + oFetchResult, true, true, false, false, false, false, false);
                return false;
            }

            try
            {
                // Only DestinationType, HostAddress, DisplayName, ObjectId and SystemVersion are
                // copied into each RemoteNetworkNode.
                foreach (DataRow oDataRow in oLocationTable.Rows)
                {
                    var oRemoteNode = new RemoteNetworkNode();
                    // DestinationType must be an integer string. A DBNull cell becomes an empty
                    // string, int.Parse throws FormatException, and the catch below fails the
                    // whole method, which makes the constructor throw. Example: "1" parses to 1.
                    oRemoteNode.DestinationType = int.Parse(oDataRow["DestinationType"].ToString());
                    oRemoteNode.HostAddress = oDataRow["HostAddress"].ToString();
                    oRemoteNode.LocationName = oDataRow["DisplayName"].ToString();
                    // DataTable column lookup falls back to a case-insensitive match, so
                    // "ObjectId" finds the ObjectID column selected above.
                    oRemoteNode.LocationObjectId = oDataRow["ObjectId"].ToString();
                    oRemoteNode.SystemVersion = oDataRow["SystemVersion"].ToString();
                    RemoteNetworkNodes.Add(oRemoteNode);
                }
            }
            catch (Exception oEx)
            {
                Logger.Log("(error) parsing data for remote nodes in ConstructNetworkNodeList on NetworkNode.cs:" +
                                           oEx, true, true, false, false, false, false, false);
                // A single bad row stops the loop; rows after it are not read.
                return false;
            }
            return true;
        }

        /// <summary>
        /// Refreshes RetryQueueSize from this location's row in vw_vnmapLocationHttps. Returns true
        /// whenever a handle with database functions was available, whatever the query itself
        /// returned.
        /// </summary>
        public bool UpdateRetryQueueCount()
        {
            // Two getter reads here and a third below, each a separate failover check.
            if (null == ConnectionServer || null == ConnectionServer.DatabaseFunctions)
            {
                return false;
            }

            RetryQueueSize =
                ConnectionServer.DatabaseFunctions.GetSingleValueFromQuery(
                    "SELECT retryqueuesizecount FROM vw_vnmapLocationHttps WHERE LocationObjectId=?", true, "", LocationObjectId).ToInt();

            return true;
        }

        /// <summary>
        /// Rebuilds the VPIM gateway flag and target text for this location from vw_locationvpim.
        /// It returns false and leaves the previous values when there is no handle, the query fails
        /// or no table comes back.
        /// </summary>
        public bool UpdateGatewayStatus()
        {
            Logger.Log("(debug) entering UpdateGatewayStatus", true, true, false, true, false, false, false);
            if (null == ConnectionServer || null == ConnectionServer.DatabaseFunctions)
            {
                Logger.Log("(debug) UpdateGatewayStatus, Connection server instance is null, exiting", true, true, false, false, false, false, false);
                return false;
            }
                
            // find out if this server is a gateway to any VPIM servers and fill status variables
            DataTable oVpimLocTable;
            var oFetchResult =
                ConnectionServer.DatabaseFunctions.FillDataTableBlocking(
                    "SELECT ipAddress, displayname FROM vw_locationvpim WHERE LocationObjectId=?", out oVpimLocTable, false, LocationObjectId);

            if (!oFetchResult.Successful)
            {
                Logger.Log("(error) fetching details in UpdateGatewayStatus in NetworkNode.cs:" + oFetchResult, true, true, false, false, false, false, false);
                return false;
            }

            // A successful fetch is not taken to mean a table was produced, so this separate check
            // guards the loop below.
            if (null == oVpimLocTable)
            {
                Logger.Log("(error) fetching details in UpdateGatewayStatus in NetworkNode.cs returned a null data table, exiting", true, true, false, false, false, false, false);
                return false;
            }

            // Both values are reset before the loop, so a repeat call replaces the last result
            // instead of appending to it.
            VpimBridgehead = false;
            VpimBridgeheadTarget = "";
            foreach (DataRow oDataRow in oVpimLocTable.Rows)
            {
                VpimBridgehead = true;
                if (!string.IsNullOrEmpty(VpimBridgeheadTarget))
                {
                    VpimBridgeheadTarget += ",";
                }

                VpimBridgeheadTarget += string.Format("{0} [{1}]", oDataRow["DisplayName"], oDataRow["ipAddress"]);
            }

            // With no rows the flag stays false and the target becomes the literal {none}.
            if (string.IsNullOrEmpty(VpimBridgeheadTarget))
            {
                VpimBridgeheadTarget = "{none}";
            }

            return true;
        }

        /// <summary>
        /// Reads vw_VmsServer to set this server's cluster role and status and its partner's name.
        /// A failed fetch returns before the defaults are written, so the previous values stay. A
        /// parse error after that point returns false with the defaults or partly updated values in
        /// place.
        /// </summary>
        public bool UpdateClusterStatus()
        {
            Logger.Log("(debug) entering UpdateClusterStatus", true, true, false, true, false, false, false);
            if (null == ConnectionServer || null == ConnectionServer.DatabaseFunctions)
            {
                return false;
            }
            // find out if this server is a cluster server
            DataTable oClusterMemberTable;
            // This query is not filtered by location; each row is handled as one cluster member.
            var oFetchResult = ConnectionServer.DatabaseFunctions.FillDataTableBlocking("SELECT ipAddress, ServerName, clusterstate, haveprimarytoken FROM vw_VmsServer", out oClusterMemberTable, false);

            if (!oFetchResult.Successful)
            {
                Logger.Log("(error) fetching cluster details in UpdateClusterStatus in NetworkNode.cs:" + oFetchResult, true, true, false, false, false, false, false);
                return false;
            }


            // The defaults describe a standalone server: no partner, Primary, Normal. Writing
            // Normal also clears FailedOver, so the getter pings the publisher again on its next
            // read.
            ClusterPartnerHostName = "{none}";
            ClusterRole = ClusterRoleEnum.Primary;
            ClusterStatus = ClusterStatusEnum.Normal;
            try
            {
                foreach (DataRow oDataRow in oClusterMemberTable.Rows)
                {
                    // Exact, case-sensitive match against ServerIpAddress. If no row matches, role
                    // and status keep their defaults even when another row sets a partner name.
                    if (oDataRow["ipAddress"].ToString().Equals(ServerIpAddress))
                    {
                        // ToBool decides the role: a true token makes this server Primary,
                        // anything else Secondary.
                        if (oDataRow["haveprimarytoken"].ToString().ToBool())
                        {
                            ClusterRole = ClusterRoleEnum.Primary;
                        }
                        else
                        {
                            ClusterRole = ClusterRoleEnum.Secondary;
                        }
                        // The integer is cast with no range check. 3 gives FailedOver; a value
                        // outside 0 to 3 becomes an unnamed enum value, which the getter treats
                        // like any status other than FailedOver.
                        ClusterStatus = (ClusterStatusEnum)oDataRow["ClusterState"].ToString().ToInt();
                    }
                    else
                    {
                        // Every non-matching row overwrites the partner name, so with several
                        // other servers the last row read wins. Example: rows for this server and
                        // one other give that other's name; only an own row leaves {none}.
                        ClusterPartnerHostName = oDataRow["ServerName"].ToString();
                    }
                }
            }
            catch (Exception oEx)
            {
                Logger.Log("(error) parsing data for cluster in UpdateClusterStatus on NetworkNode.cs:" + oEx, true, true, false, false, false, false, false);
                return false;
            }
            return true;
        }

        /// <summary>
        /// Discards all six object sets and rebuilds them from the current handle. Each builder
        /// reads the getter again and returns on its own if no handle comes back. A failover
        /// part-way through can therefore leave some sets filled from the publisher, some from the
        /// partner and some empty.
        /// </summary>
        public void BuildObjectLists()
        {
            if (null == ConnectionServer || null == ConnectionServer.DatabaseFunctions)
            {
                return;
            }
            // The sets are replaced before any query runs, so failed builds leave empty sets, not
            // the previous snapshot.
            Subscribers = new HashSet<Subscriber>();
            PublicDistributionLists = new HashSet<PublicDistributionList>();
            Partitions = new HashSet<Partition>();
            Contacts = new HashSet<Contact>();
            SearchSpaces = new HashSet<SearchSpace>();
            VpimLocations = new HashSet<VpimLocation>();

            // This second check reads the getter again, after the first check has passed.
            if (null == ConnectionServer.DatabaseFunctions)
            {
                Logger.Log("(error) null database functions reference in BuildObjectLists - server has not been logged into:" + ConnectionServer, true, true, false, false, false, false, false);
                return;
            }

            // Build order is subscribers, partitions, distribution lists, contacts, search spaces,
            // then VPIM locations; none depends on another's result.
            BuildSubscribersList();
            BuildPartitionList();
            BuildPublicDistributionListList();
            BuildContactsList();
            BuildSearchSpaceList();
            BuildVpimLocationList();
        }

        /// <summary>
        /// Subscriber_item = "SELECT vw_GlobalSubscriberSearch.DisplayName, vw_GlobalSubscriberSearch.ObjectId, vw_GlobalSubscriberSearch.DtmfAccessId, vw_GlobalSubscriberSearch.LocationObjectId \
        ///            FROM vw_GlobalSubscriberSearch, vw_FeederUSerObjects WHERE vw_FeederUserObjects.dignetobjectid=vw_GlobalSubscriberSearch.dignetobjectid";
        /// </summary>
        private void BuildSubscribersList()
        {
            // Fills Subscribers from an inner join of vw_GlobalSubscriberSearch and
            // vw_FeederUserObjects on dignetobjectid, so a subscriber with no feeder row is left
            // out. A failed query leaves the set empty; a bad row is logged and skipped, and the
            // loop continues.
            if (null == ConnectionServer || null == ConnectionServer.DatabaseFunctions)
            {
                return;
            }
            Logger.Log("    Building subscriber list for:" + ConnectionServer.DatabaseServerName, true, true, false, false, false, false, false);
            DataTable oRawSubscriberList;
            var oFetchResult =
                ConnectionServer.DatabaseFunctions.FillDataTableBlocking("SELECT vw_GlobalSubscriberSearch.DisplayName, vw_GlobalSubscriberSearch.ObjectId, vw_GlobalSubscriberSearch.DtmfAccessId, vw_GlobalSubscriberSearch.LocationObjectId, " +
                                                                    " vw_FeederUserObjects.objectversion FROM vw_GlobalSubscriberSearch, vw_FeederUSerObjects WHERE vw_FeederUserObjects.dignetobjectid=vw_GlobalSubscriberSearch.dignetobjectid",out oRawSubscriberList,false);

            // get list of primary objects in the local DB
            if (!oFetchResult.Successful || null == oRawSubscriberList)
            {
                Logger.Log("(error) in BuildSubscriberList on NetworkNode.cs:" + oFetchResult, true, true, false, false, false, false, false);
                return;
            }

            foreach (DataRow oRow in oRawSubscriberList.Rows)
            {
                // add it anyway
                try
                {
                    // ObjectVersion must parse as an Int32; a null or non-numeric value throws
                    // here and only this row is dropped. Example: "12" gives version 12.
                    var oSubscriber = new Subscriber(oRow["ObjectId"].ToString(), oRow["DisplayName"].ToString(),
                                             oRow["DtmfAccessId"].ToString(), oRow["LocationObjectId"].ToString(),
                                             Int32.Parse(oRow["ObjectVersion"].ToString()));

                    // HashSet.Add ignores an item equal to one already present, under Subscriber's
                    // equality, so repeated join rows collapse into the first one added.
                    Subscribers.Add(oSubscriber);
                }
                catch (Exception oEx)
                {
                    if (Debugger.IsAttached)
                    {
                        Debugger.Break();
                    }
                    Logger.Log(
                        string.Format("(error) extracting data from row in BuildSubscriberList for subscriber={0}, error={1}",
                                        oRow["DisplayName"], oEx), true, true, false, false, false, false, false);
                }
            }
            Logger.Log("    Finished with subscriber list build", true, true, false, false, false, false, false);
        }

        /// <summary>
        /// SELECT * FROM vw_Contact
        /// </summary>
        private void BuildContactsList()
        {
            // Joins vw_Contact to vw_feedercontactobjects on location and alias, so a contact
            // appears only with a feeder row of the same alias at the same location. Unlike the
            // subscriber builder, a failed query here also breaks into an attached debugger before
            // logging.
            if (null == ConnectionServer || null == ConnectionServer.DatabaseFunctions)
            {
                return;
            }
            Logger.Log("    Building contacts list for:" + ConnectionServer.DatabaseServerName, true, true, false, false, false, false, false);

            DataTable oRawList;
            var oFetchResult =
                ConnectionServer.DatabaseFunctions.FillDataTableBlocking("SELECT vw_Contact.DisplayName, vw_Contact.ObjectId, vw_Contact.DtmfAccessId, " +
                    "vw_Contact.LocationObjectId, vw_feedercontactobjects.objectversion FROM vw_Contact, vw_feedercontactobjects WHERE vw_feedercontactobjects.locationobjectid=vw_contact.locationObjectID " +
                    "AND vw_feederContactObjects.Alias=vw_Contact.alias",out oRawList, false);
            
            if (!oFetchResult.Successful || null == oRawList)
            {
                if (Debugger.IsAttached)
                {
                    Debugger.Break();
                }
                Logger.Log("(error) in BuildContactsList on NetworkNode.cs:" + oFetchResult, true, true, false, false, false, false, false);
                return;
            }
            foreach (DataRow oRow in oRawList.Rows)
            {
                // add it anyway
                try
                {

                    // objectversion is read in lower case, which the DataTable's case-insensitive
                    // lookup still resolves. An Int32.Parse failure drops only this row.
                    var oContact = new Contact(oRow["ObjectId"].ToString(), oRow["DisplayName"].ToString(),
                                          oRow["DtmfAccessId"].ToString(), oRow["LocationObjectId"].ToString(),
                                          Int32.Parse(oRow["objectversion"].ToString()));

                    Contacts.Add(oContact);
                }
                catch (Exception oEx)
                {
                    if (Debugger.IsAttached)
                    {
                        Debugger.Break();
                    }
                    Logger.Log("(error) fetching data from row in BuildContactsList:" + oEx, true, true, false, false, false, false, false);
                }
            }
            Logger.Log("    Finished with contact list build", true, true, false, false, false, false, false);
        }

        /// <summary>
        /// "SELECT * FROM vw_DistributionList WHERE AllowContacts=0"
        /// </summary>
        private void BuildPublicDistributionListList()
        {
            // Reads only lists with AllowContacts=0, joined to vw_FeederListObjects on location
            // and alias; bad rows are logged and skipped as in the other builders.
            if (null == ConnectionServer || null == ConnectionServer.DatabaseFunctions)
            {
                return;
            }
            Logger.Log("    Building public distribution list list for:" + ConnectionServer.DatabaseServerName, true, true, false, false, false, false, false);
            
            DataTable oRawData;
            var oFetchResult =
                ConnectionServer.DatabaseFunctions.FillDataTableBlocking("SELECT vw_DistributionList.DisplayName, vw_DistributionList.ObjectId, vw_DistributionList.DtmfAccessId, " +
                        "vw_DistributionList.LocationObjectId, vw_feederlistobjects.ObjectVersion FROM vw_DistributionList, vw_FeederListObjects WHERE vw_DistributionList.AllowContacts=0 " +
                        "AND vw_DistributionList.LocationObjectId=vw_FeederListObjects.LocationObjectId AND vw_DistributionList.Alias = vw_FeederListObjects.Alias", out oRawData, false);
            
            // get list of primary objects in the local DB
            if (!oFetchResult.Successful || null == oRawData)
            {
                Logger.Log("(error) in BuildPublicDistributionListList on NetworkNode.cs:" + oFetchResult, true, true, false, false, false, false, false);
                return;
            }
            foreach (DataRow oRow in oRawData.Rows)
            {
                // add it anyway
                try
                {
                    // This call passes LocationObjectId third and DtmfAccessId fourth, the reverse
                    // of the Subscriber and Contact calls, so its arguments follow this
                    // constructor's own order.
                    var oList = new PublicDistributionList(oRow["ObjectId"].ToString(), oRow["DisplayName"].ToString(),
                                                         oRow["LocationObjectId"].ToString(), oRow["DtmfAccessId"].ToString(),
                                                         Int32.Parse(oRow["ObjectVersion"].ToString()));
                    PublicDistributionLists.Add(oList);
                }
                catch (Exception oEx)
                {
                    if (Debugger.IsAttached)
                    {
                        Debugger.Break();
                    }
                    Logger.Log("(error) fetching data from row in BuildPublicDistributionListList:" + oEx, true, true, false, false, false, false, false);
                }
            }
            Logger.Log("    Finished with public list build", true, true, false, false, false, false, false);
        }

        /// <summary>
        /// "SELECT * FROM vw_Partition"
        /// </summary>
        private void BuildPartitionList()
        {
            // Streams partitions through an Informix data reader instead of a DataTable. It joins
            // vw_Partition and vw_FeederPartitionObjects on location and name, and each row
            // becomes a Partition with its feeder object version.
            if (null == ConnectionServer || null == ConnectionServer.DatabaseFunctions)
            {
                return;
            }
            Logger.Log("    Building partition list for:" + ConnectionServer.DatabaseServerName, true, true, false, false, false, false, false);

            IfxDataReader oReader;
            var oFetchResult =
                ConnectionServer.DatabaseFunctions.FillDataReader("SELECT vw_Partition.name, vw_Partition.ObjectId, vw_Partition.LocationObjectId, vw_FeederPartitionObjects.ObjectVersion FROM " +
                "vw_Partition, vw_FeederPartitionObjects WHERE vw_Partition.LocationObjectId=vw_FeederPartitionObjects.LocationObjectID AND vw_Partition.Name=vw_FeederPartitionObjects.Name",
                out oReader, false);
          
            if (!oFetchResult.Successful || null == oReader)
            {
                Logger.Log("(error) in BuildPartitionList on NetworkNode.cs:" + oFetchResult, true, true, false, false, false, false, false);
                return;
            }
            // The reader is disposed however the loop ends, a failed Read included. Row errors are
            // caught inside the loop, so they do not end it.
            try
            {
                while (oReader.Read())
                {
                    // add it anyway
                    try
                    {
                        // Int32.Parse of ObjectVersion is the step that throws on a null or
                        // non-numeric version; a throw drops only the current row.
                        var oPartition = new Partition(oReader["ObjectId"].ToString(), oReader["Name"].ToString(),
                                                oReader["LocationObjectId"].ToString(),
                                                Int32.Parse(oReader["ObjectVersion"].ToString()));

                        Partitions.Add(oPartition);
                    }
                    catch (Exception oEx)
                    {
                        if (Debugger.IsAttached)
                        {
                            Debugger.Break();
                        }
                        Logger.Log("(error) extracting data from row in BuildPartitionList:" + oEx, true, true, false, false, false, false, false);
                    }
                }
            }
            finally
            {
                oReader.Dispose();
            }
            Logger.Log("    Finished with partition list build", true, true, false, false, false, false, false);
        }

        /// <summary>
        /// "SELECT * FROM vw_LocationVpim"
        /// </summary>
        private void BuildVpimLocationList()
        {
            // Reads every vw_LocationVpim row with no location filter and no feeder join. VPIM
            // locations therefore carry no object version, and CheckForMissingVpimLocations runs
            // no version phase.
            if (null == ConnectionServer || null == ConnectionServer.DatabaseFunctions)
            {
                return;
            }
            Logger.Log("    Building VPIM location list for:" + ConnectionServer.DatabaseServerName, true, true, false, false, false, false, false);

            IfxDataReader oReader;
            var oFetchResult = ConnectionServer.DatabaseFunctions.FillDataReader("SELECT ObjectId, LocationObjectId, DisplayName FROM vw_LocationVpim", out oReader,false);

            // get list of primary objects in the local DB
            if (!oFetchResult.Successful || null == oReader)
            {
                Logger.Log("(error) in BuildVpimLocationList on NetworkNode.cs:" + oFetchResult, true, true, false, false, false, false, false);
                return;
            }
            try
            {
                while (oReader.Read())
                {
                    // add it anyway
                    try
                    {
                        var oVpimLocation = new VpimLocation(oReader["ObjectId"].ToString(), oReader["DisplayName"].ToString(),
                                                  oReader["LocationObjectId"].ToString());

                        VpimLocations.Add(oVpimLocation);
                    }
                    catch (Exception oEx)
                    {
                        if (Debugger.IsAttached)
                        {
                            Debugger.Break();
                        }
                        Logger.Log("(error) extracting data from row in BuildVpimLocationList:" + oEx, true, true, false, false, false, false, false);
                    }
                }
            }
            finally
            {
                oReader.Dispose();
            }
            Logger.Log("    Finished with VPIM location list build", true, true, false, false, false, false, false);
        }

        /// <summary>
        /// "SELECT * FROM vw_SearchSpace"
        /// </summary>
        private void BuildSearchSpaceList()
        {
            // Same streaming pattern as the partition builder, joining vw_SearchSpace and
            // vw_FeederSearchSpaceObjects on location and name.
            if (null == ConnectionServer || null == ConnectionServer.DatabaseFunctions)
            {
                return;
            }
            Logger.Log("    Building search space list for:" + ConnectionServer.DatabaseServerName, true, true, false, false, false, false, false);

            IfxDataReader oReader;
            var oFetchResult = ConnectionServer.DatabaseFunctions.FillDataReader("SELECT vw_SearchSpace.name, vw_SearchSpace.ObjectId, vw_SearchSpace.LocationObjectId, vw_FeederSearchSpaceObjects.ObjectVersion FROM vw_SearchSpace, vw_FeederSearchSpaceObjects WHERE vw_SearchSpace.LocationObjectID = vw_FeederSearchSpaceObjects.LocationObjectId AND vw_SearchSpace.Name = vw_FeederSearchSpaceObjects.Name", out oReader, false);

            // get list of primary objects in the local DB
            if (!oFetchResult.Successful || null == oReader)
            {
                Logger.Log("(error) in BuildSearchSpaceList on NetworkNode.cs:" + oFetchResult, true, true, false, false, false, false, false);
                return;
            }
            try
            {
                while (oReader.Read())
                {
                    // add it anyway
                    try
                    {
                        var oSearchSpace = new SearchSpace(oReader["ObjectId"].ToString(), oReader["Name"].ToString(),
                                                  oReader["LocationObjectId"].ToString(),
                                                  Int32.Parse(oReader["ObjectVersion"].ToString()));

                        SearchSpaces.Add(oSearchSpace);
                    }
                    catch (Exception oEx)
                    {
                        if (Debugger.IsAttached)
                        {
                            Debugger.Break();
                        }
                        Logger.Log("(error) fetching data from row in BuildSearchSpaceList:" + oEx, true, true, false, false, false, false, false);
                    }
                }
            }
            finally
            {
                // Disposing in finally closes the reader even when Read throws; that exception
                // still leaves the method.
                oReader.Dispose();
            }
            Logger.Log("    Finished with search space list build", true, true, false, false, false, false, false);
        }

        /// <summary>
        /// Swaps in a new list rather than clearing the old one, so a caller that kept the old
        /// NodeDirectoryErrors reference keeps its entries.
        /// </summary>
        public void ClearNodeDirectoryErrors()
        {
            NodeDirectoryErrors = new List<NetworkNodeInconsistency>();
        }

        /// <summary>
        /// Compares this node's snapshot with pOtherNode's and appends findings only to this node's
        /// NodeDirectoryErrors; a two-way check needs a call on each node. Both nodes should have
        /// run BuildObjectLists first: an unbuilt other node has empty sets, so every item homed
        /// here is reported missing.
        /// </summary>
        public void CompareNodes(NetworkNode pOtherNode, bool pIncludeOrphanChecks, bool pIncludeObjectVersionChecks, bool pIncludeDistributionListChecks)
        {
            // pOtherNode is dereferenced at once, so it must not be null.
            Logger.Log(string.Format("Comparing nodes {0} and {1}", ServerName, pOtherNode.ServerName), true, true, false, false, false, false, false);
            
            CheckForMissingUsers(pOtherNode,pIncludeOrphanChecks, pIncludeObjectVersionChecks);

            CheckForMissingPartitions(pOtherNode, pIncludeOrphanChecks, pIncludeObjectVersionChecks);

            CheckForMissingContacts(pOtherNode, pIncludeOrphanChecks, pIncludeObjectVersionChecks);

            CheckForMissingSearchSpaces(pOtherNode, pIncludeOrphanChecks, pIncludeObjectVersionChecks);
            
            // VPIM locations are always compared but never version-checked, because they carry no
            // object version.
            CheckForMissingVpimLocations(pOtherNode, pIncludeOrphanChecks);
            
            // Distribution lists are compared only when this flag is set; the other object types
            // ignore it.
            if (pIncludeDistributionListChecks)
            {
                CheckForMissingLists(pOtherNode, pIncludeOrphanChecks, pIncludeObjectVersionChecks);
            }
        }

        #region Comparison operations
        /// <summary>
        /// All six checks follow one pattern. The intersection holds local items that pOtherNode
        /// also has, under the item type's equality. Items homed on this node that are outside it
        /// are reported Missing on the remote. With orphan checks on, items homed elsewhere that
        /// are outside it are reported, also as Missing, as present locally but absent from
        /// pOtherNode.
        /// </summary>
        private void CheckForMissingUsers(NetworkNode pOtherNode, bool pIncludeOrphanChecks, bool pIncludeObjectVersionChecks)
        {
            Logger.Log("    Checking for missing users", true, true, false, false, false, false, false);
            // IntersectWith keeps elements of the local copy, so every item in oIntersect is a
            // local object.
            var oIntersect = new HashSet<Subscriber>(Subscribers);
            oIntersect.IntersectWith(pOtherNode.Subscribers);

            var oDifference = new HashSet<Subscriber>(Subscribers);
            oDifference.ExceptWith(oIntersect);
            foreach (Subscriber oLocalUser in oDifference)
            {
                // Example with this node at L1: local {A@L1, B@L2, C@L3} and remote {A@L1}. The
                // intersection is {A} and the difference {B, C}; neither is homed at L1, so
                // nothing is reported here.
                if (oLocalUser.LocationObjectId == LocationObjectId)
                {
                    NodeDirectoryErrors.Add(new NetworkNodeInconsistency(this, pOtherNode, UnityObjectType.Subscriber,InconsistencyTypeEnum.Missing,"Local subscriber missing on remote node:" + oLocalUser));
                }    
            }
            Logger.Log("    Finished", true, true, false, false, false, false, false);


            if (pIncludeObjectVersionChecks)
            {
                Logger.Log("    Checking object version ID:", true, true, false, false, false, false, false);
                var oLocalUsers = Subscribers.ToList();
                var oRemoteUsers = pOtherNode.Subscribers.ToList();
                // For each shared item, finds the first local and the first remote entry with the
                // same ObjectId and keeps the local one when their ObjectVersion values differ.
                // Find scans the whole list each time, so the work grows with the product of the
                // set sizes. The query is lazy and runs in the foreach. Example: local version 5
                // against remote version 7 gives one OutOfDate entry.
                var oOutOfDate = oIntersect.Select(
                    oIntersectUser => new {oIntersectUser, oLocalUser = oLocalUsers.Find(o => o.ObjectId == oIntersectUser.ObjectId) }).Select(
                        e => new { e, oRemoteUser = oRemoteUsers.Find(o => o.ObjectId == e.oIntersectUser.ObjectId) }).Where(
                            e => e.e.oLocalUser.ObjectVersion != e.oRemoteUser.ObjectVersion).Select(e => e.e.oLocalUser);
                foreach (var oUser in oOutOfDate)
                {
                    NodeDirectoryErrors.Add(new NetworkNodeInconsistency(this, pOtherNode, UnityObjectType.Subscriber, InconsistencyTypeEnum.OutOfDate, "Remote subscriber does not match version number in local DB:" + oUser));
                }
                Logger.Log("    Finished", true, true, false, false, false, false, false);
            }


            // Version findings are already recorded before this return, so turning off orphan
            // checks only skips the last phase.
            if (!pIncludeOrphanChecks)
            {
                return;
            }

            Logger.Log("    Checking for orphaned users", true, true, false, false, false, false, false);
            // Built exactly like oDifference, so it holds the same items; only the location test
            // below differs.
            var oExtraRemoteUsers = new HashSet<Subscriber>(Subscribers);
            oExtraRemoteUsers.ExceptWith(oIntersect);
            foreach (Subscriber oExtraUser in oExtraRemoteUsers)
            {
                //only show errors for cases in which the missing user home server is the pOtherNode
                if (oExtraUser.LocationObjectId != LocationObjectId)
                {
                    // Continuing the example, B@L2 and C@L3 are both reported, because the test
                    // compares with this node's location, not with pOtherNode's.
                    NodeDirectoryErrors.Add(new NetworkNodeInconsistency(this, pOtherNode, UnityObjectType.Subscriber,InconsistencyTypeEnum.Missing,"Remote subscriber in local DB but not home server:" + oExtraUser));
                }
            }
            Logger.Log("    Finished", true, true, false, false, false, false, false);
        }

        /// <summary>
        /// Same three phases as the subscriber check, over Contacts, with findings typed
        /// SystemContact.
        /// </summary>
        private void CheckForMissingContacts(NetworkNode pOtherNode, bool pIncludeOrphanChecks, bool pIncludeObjectVersionChecks)
        {

            Logger.Log("    Checking for missing contacts", true, true, false, false, false, false, false);
            var oIntersect = new HashSet<Contact>(Contacts);
            oIntersect.IntersectWith(pOtherNode.Contacts);

            var oDifference = new HashSet<Contact>(Contacts);
            oDifference.ExceptWith(oIntersect);
            foreach (var oLocal in oDifference)
            {
                // only show errors for cases in which the missing user home server is the pOtherNode
               if (oLocal.LocationObjectId == LocationObjectId)
                {
                    NodeDirectoryErrors.Add(new NetworkNodeInconsistency(this, pOtherNode, UnityObjectType.SystemContact, InconsistencyTypeEnum.Missing, "Local contact missing on remote node:" + oLocal));
                }
            }
            Logger.Log("    Finished", true, true, false, false, false, false, false);
            if (pIncludeObjectVersionChecks)
            {
                Logger.Log("    Checking object version ID:", true, true, false, false, false, false, false);
                var oLocalContacts = Contacts.ToList();
                var oRemoteContacts = pOtherNode.Contacts.ToList();
                // Pairs local and remote contacts by ObjectId, as in the subscriber version check.
                var oOutOfDate = oIntersect.Select(
                    oIntersectContact => new { oIntersectContact, oLocal = oLocalContacts.Find(o => o.ObjectId == oIntersectContact.ObjectId) }).Select(
                        e => new { e, oRemote = oRemoteContacts.Find(o => o.ObjectId == e.oIntersectContact.ObjectId) }).Where(
                            e => e.e.oLocal.ObjectVersion != e.oRemote.ObjectVersion).Select(e => e.e.oLocal);
                foreach (var oContact in oOutOfDate)
                {
                    NodeDirectoryErrors.Add(new NetworkNodeInconsistency(this, pOtherNode, UnityObjectType.SystemContact, InconsistencyTypeEnum.OutOfDate, "Remote system contact does not match version number in local DB:" + oContact));
                }
                Logger.Log("    Finished", true, true, false, false, false, false, false);
            }


            if (!pIncludeOrphanChecks)
            {
                return;
            }

            Logger.Log("    Checking for orphaned contacts", true, true, false, false, false, false, false);
            var oExtraRemoteContacts = new HashSet<Contact>(Contacts);
            oExtraRemoteContacts.ExceptWith(oIntersect);
            foreach (Contact oExtraContact in oExtraRemoteContacts)
            {
                //only show errors for cases in which the missing user home server is the pOtherNode
                if (oExtraContact.LocationObjectId != LocationObjectId)
                {
                    NodeDirectoryErrors.Add(new NetworkNodeInconsistency(this, pOtherNode, UnityObjectType.SystemContact, InconsistencyTypeEnum.Missing, "Remote contact in local DB but not home server:" + oExtraContact));
                }
            }
            Logger.Log("    Finished", true, true, false, false, false, false, false);
            
        }

        /// <summary>
        /// Same three phases over PublicDistributionLists, with findings typed DistributionList;
        /// CompareNodes calls it only when list checks are requested.
        /// </summary>
        private void CheckForMissingLists(NetworkNode pOtherNode, bool pIncludeOrphanChecks, bool pIncludeObjectVersionChecks)
        {
            Logger.Log("    Checking for missing lists", true, true, false, false, false, false, false);
            var oIntersect = new HashSet<PublicDistributionList>(PublicDistributionLists);
            oIntersect.IntersectWith(pOtherNode.PublicDistributionLists);

            var oDifference = new HashSet<PublicDistributionList>(PublicDistributionLists);
            oDifference.ExceptWith(oIntersect);
            foreach (var oLocal in oDifference)
            {
                // only show errors for cases in which the missing user home server is the pOtherNode
                if (oLocal.LocationObjectId == LocationObjectId)
                {
                    NodeDirectoryErrors.Add(new NetworkNodeInconsistency(this, pOtherNode, UnityObjectType.DistributionList, InconsistencyTypeEnum.Missing, "Local distribution list missing on remote node:" + oLocal));
                }
            }
            Logger.Log("    Finished", true, true, false, false, false, false, false);
            if (pIncludeObjectVersionChecks)
            {
                Logger.Log("    Checking object version ID:", true, true, false, false, false, false, false);
                var oLocalLists = PublicDistributionLists.ToList();
                var oRemotesLists = pOtherNode.PublicDistributionLists.ToList();
                var oOutOfDate = oIntersect.Select(
                    oIntersectList => new { oIntersectList, oLocal = oLocalLists.Find(o => o.ObjectId == oIntersectList.ObjectId) }).Select(
                        e => new { e, oRemote = oRemotesLists.Find(o => o.ObjectId == e.oIntersectList.ObjectId) }).Where(
                            e => e.e.oLocal.ObjectVersion != e.oRemote.ObjectVersion).Select(e => e.e.oLocal);
                foreach (var oList in oOutOfDate)
                {
                    NodeDirectoryErrors.Add(new NetworkNodeInconsistency(this, pOtherNode, UnityObjectType.DistributionList, InconsistencyTypeEnum.OutOfDate, "Remote distribution list does not match version number in local DB:" + oList));
                }
                Logger.Log("    Finished", true, true, false, false, false, false, false);
            }


            if (!pIncludeOrphanChecks)
            {
                return;
            }

            Logger.Log("    Checking for orphaned lists", true, true, false, false, false, false, false);
            var oExtraRemoteLists = new HashSet<PublicDistributionList>(PublicDistributionLists);
            oExtraRemoteLists.ExceptWith(oIntersect);
            foreach (PublicDistributionList oExtraList in oExtraRemoteLists)
            {
                //only show errors for cases in which the missing user home server is the pOtherNode
                if (oExtraList.LocationObjectId != LocationObjectId)
                {
                    NodeDirectoryErrors.Add(new NetworkNodeInconsistency(this, pOtherNode, UnityObjectType.DistributionList, InconsistencyTypeEnum.Missing, "Remote distribution list in local DB but not home server:" + oExtraList));
                }
            }
            Logger.Log("    Finished", true, true, false, false, false, false, false);
        }

        /// <summary>
        /// Same three phases over Partitions, with findings typed Partition.
        /// </summary>
        private void CheckForMissingPartitions(NetworkNode pOtherNode, bool pIncludeOrphanChecks, bool pIncludeObjectVersionChecks)
        {
            Logger.Log("    Checking for missing partitions", true, true, false, false, false, false, false);
            var oIntersect = new HashSet<Partition>(Partitions);
            oIntersect.IntersectWith(pOtherNode.Partitions);

            var oDifference = new HashSet<Partition>(Partitions);
            oDifference.ExceptWith(oIntersect);
            foreach (var oLocal in oDifference)
            {
                // only show errors for cases in which the missing user home server is the pOtherNode
                if (oLocal.LocationObjectId == LocationObjectId)
                {
                    NodeDirectoryErrors.Add(new NetworkNodeInconsistency(this, pOtherNode, UnityObjectType.Partition, InconsistencyTypeEnum.Missing, "Local partition missing on remote node:" + oLocal));
                }
            }
            Logger.Log("    Finished", true, true, false, false, false, false, false);
            if (pIncludeObjectVersionChecks)
            {
                Logger.Log("    Checking object version ID:", true, true, false, false, false, false, false);
                var oLocalPartitions = Partitions.ToList();
                var oRemotePartitions = pOtherNode.Partitions.ToList();
                var oOutOfDate = oIntersect.Select(
                    oIntersectPartition => new { oIntersectPartition, oLocal = oLocalPartitions.Find(o => o.ObjectId == oIntersectPartition.ObjectId) }).Select(
                        e => new { e, oRemote = oRemotePartitions.Find(o => o.ObjectId == e.oIntersectPartition.ObjectId) }).Where(
                            e => e.e.oLocal.ObjectVersion != e.oRemote.ObjectVersion).Select(e => e.e.oLocal);
                foreach (var oPartition in oOutOfDate)
                {
                    NodeDirectoryErrors.Add(new NetworkNodeInconsistency(this, pOtherNode, UnityObjectType.Partition, InconsistencyTypeEnum.OutOfDate, "Remote partition does not match version number in local DB:" + oPartition));
                }
                Logger.Log("    Finished", true, true, false, false, false, false, false);
            }


            if (!pIncludeOrphanChecks)
            {
                return;
            }

            Logger.Log("    Checking for orphaned partitions", true, true, false, false, false, false, false);
            var oExtraRemotePartitions = new HashSet<Partition>(Partitions);
            oExtraRemotePartitions.ExceptWith(oIntersect);
            foreach (var oExtraPartition in oExtraRemotePartitions)
            {
                //only show errors for cases in which the missing user home server is the pOtherNode
                if (oExtraPartition.LocationObjectId != LocationObjectId)
                {
                    NodeDirectoryErrors.Add(new NetworkNodeInconsistency(this, pOtherNode, UnityObjectType.Partition, InconsistencyTypeEnum.Missing, "Remote partition in local DB but not home server:" + oExtraPartition));
                }
            }
            Logger.Log("    Finished", true, true, false, false, false, false, false);

        }
        
        /// <summary>
        /// Same pattern without the version phase, because VpimLocation has no object version;
        /// findings are typed Location.
        /// </summary>
        private void CheckForMissingVpimLocations(NetworkNode pOtherNode, bool pIncludeOrphanChecks)
        {
            Logger.Log("    Checking for missing VPIM locations", true, true, false, false, false, false, false);
            var oIntersect = new HashSet<VpimLocation>(VpimLocations);
            oIntersect.IntersectWith(pOtherNode.VpimLocations);

            var oDifference = new HashSet<VpimLocation>(VpimLocations);
            oDifference.ExceptWith(oIntersect);
            foreach (var oLocal in oDifference)
            {
                // only show errors for cases in which the missing user home server is the pOtherNode
                if (oLocal.LocationObjectId == LocationObjectId)
                {
                    NodeDirectoryErrors.Add(new NetworkNodeInconsistency(this, pOtherNode, UnityObjectType.Location, InconsistencyTypeEnum.Missing, "Local VPIM Location missing on remote node:" + oLocal));
                }
            }
            Logger.Log("    Finished", true, true, false, false, false, false, false);

            if (!pIncludeOrphanChecks)
            {
                return;
            }

            Logger.Log("    Checking for orphaned VPIM locations", true, true, false, false, false, false, false);
            var oExtraRemoteVpimLocs = new HashSet<VpimLocation>(VpimLocations);
            oExtraRemoteVpimLocs.ExceptWith(oIntersect);
            foreach (var oExtraVpimLoc in oExtraRemoteVpimLocs)
            {
                //only show errors for cases in which the missing user home server is the pOtherNode
                if (oExtraVpimLoc.LocationObjectId != LocationObjectId)
                {
                    NodeDirectoryErrors.Add(new NetworkNodeInconsistency(this, pOtherNode, UnityObjectType.Location, InconsistencyTypeEnum.Missing, "Remote VPIM location in local DB but not home server:" + oExtraVpimLoc));
                }
            }
            Logger.Log("    Finished", true, true, false, false, false, false, false);
        }

        /// <summary>
        /// Same three phases over SearchSpaces, with findings typed Searchspace.
        /// </summary>
        private void CheckForMissingSearchSpaces(NetworkNode pOtherNode, bool pIncludeOrphanChecks, bool pIncludeObjectVersionChecks)
        {
            Logger.Log("    Checking for missing search spaces", true, true, false, false, false, false, false);
            var oIntersect = new HashSet<SearchSpace>(SearchSpaces);
            oIntersect.IntersectWith(pOtherNode.SearchSpaces);

            var oDifference = new HashSet<SearchSpace>(SearchSpaces);
            oDifference.ExceptWith(oIntersect);
            foreach (var oLocal in oDifference)
            {
                // only show errors for cases in which the missing user home server is the pOtherNode
                if (oLocal.LocationObjectId == LocationObjectId)
                {
                    NodeDirectoryErrors.Add(new NetworkNodeInconsistency(this, pOtherNode, UnityObjectType.Searchspace, InconsistencyTypeEnum.Missing, "Local search space missing on remote node:" + oLocal));
                }
            }
            Logger.Log("    Finished", true, true, false, false, false, false, false);

            if (pIncludeObjectVersionChecks)
            {
                Logger.Log("    Checking object version ID:", true, true, false, false, false, false, false);
                var oLocalSearchSpaces = SearchSpaces.ToList();
                var oRemoteSearchSpace = pOtherNode.SearchSpaces.ToList();
                var oOutOfDate = oIntersect.Select(
                    oIntersectSearchSpace => new { oIntersectSearchSpace, oLocal = oLocalSearchSpaces.Find(o => o.ObjectId == oIntersectSearchSpace.ObjectId) }).Select(
                        e => new { e, oRemote = oRemoteSearchSpace.Find(o => o.ObjectId == e.oIntersectSearchSpace.ObjectId) }).Where(
                            e => e.e.oLocal.ObjectVersion != e.oRemote.ObjectVersion).Select(e => e.e.oLocal);
                foreach (var oSearchSpace in oOutOfDate)
                {
                    NodeDirectoryErrors.Add(new NetworkNodeInconsistency(this, pOtherNode, UnityObjectType.Searchspace, InconsistencyTypeEnum.OutOfDate, "Remote search space does not match version number in local DB:" + oSearchSpace));
                }
                Logger.Log("    Finished", true, true, false, false, false, false, false);
            }


            if (!pIncludeOrphanChecks)
            {
                return;
            }

            Logger.Log("    Checking for orphaned search spaces", true, true, false, false, false, false, false);
            var oExtraRemoteSearchSpaces = new HashSet<SearchSpace>(SearchSpaces);
            oExtraRemoteSearchSpaces.ExceptWith(oIntersect);
            foreach (var oExtraSearchSpace in oExtraRemoteSearchSpaces)
            {
                //only show errors for cases in which the missing user home server is the pOtherNode
                if (oExtraSearchSpace.LocationObjectId != LocationObjectId)
                {
                    NodeDirectoryErrors.Add(new NetworkNodeInconsistency(this, pOtherNode,UnityObjectType.Searchspace, InconsistencyTypeEnum.Missing,"Remote search space in local DB but not home server:" + oExtraSearchSpace));
                }
            }
            Logger.Log("    Finished", true, true, false, false, false, false, false);
        }
        #endregion

        #region node object count updaters

        /// <summary>
        /// Update all simple node summary item count on this node
        /// </summary>
        public void UpdateNodeObjectCounts()
        {
            // Refreshes LocationCount and PublicDistributionListMembershipCount. The two private
            // updaters read the getter again without a null check of their own and rely on this
            // check having just passed.
            if (null == ConnectionServer || null == ConnectionServer.DatabaseFunctions)
            {
                return;
            }

            UpdateLocationCount();
            UpdatePublicListMembershipCount();
        }

        /// <summary>
        /// Location count
        /// </summary>
        private void UpdateLocationCount()
        {
            // Counts every row in vw_Location, this node's own location included, and stores
            // whatever GetCount returns.
            LocationCount = ConnectionServer.DatabaseFunctions.GetCount("SELECT COUNT(*) FROM vw_Location");
        }

        /// <summary>
        /// Public Distribution list membership counts
        /// </summary>
        private void UpdatePublicListMembershipCount()
        {
            // Counts membership rows across all lists in the view, not the number of lists.
            PublicDistributionListMembershipCount = ConnectionServer.DatabaseFunctions.GetCount("SELECT COUNT(*) FROM vw_distributionlistmember");
        }

        #endregion

        #region Object function overrides
        /// <summary>
        /// Two nodes are equal when their LocationObjectId strings match ordinally. other must not
        /// be null, because its property is read directly.
        /// </summary>
        public bool Equals(NetworkNode other)
        {
            return LocationObjectId == other.LocationObjectId;
        }

        public override string ToString()
        {
            // Only the server name is returned, so two nodes with the same name print alike even
            // when their locations differ.
            return ServerName;
        }
        #endregion
    }
}
