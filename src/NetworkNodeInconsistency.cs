/*
 * Holds one difference between two servers' directories in read-only fields set by the
 * constructor, which only ToString reads to form a one-line report entry.
 */
using Calranex.UnityConnectionSetup;

namespace Calranex.UnityConnection.NetworkMigrationTool
{
    public enum InconsistencyTypeEnum
    {
        Missing,
        OutOfDate
    }

    /// <summary>
    /// One difference found between the directories of two servers.
    /// </summary>
    public class NetworkNodeInconsistency
    {
        private readonly NetworkNode _localNode;
        private readonly NetworkNode _remoteNode;
        private readonly UnityObjectType _objectType;
        private readonly InconsistencyTypeEnum _inconsistencyType;
        private readonly string _description;

        public NetworkNodeInconsistency(NetworkNode pLocalNode, NetworkNode pRemoteNode, UnityObjectType pObjectType,
                                        InconsistencyTypeEnum pInconsistencyType, string pDescription)
        {
            _localNode = pLocalNode;
            _remoteNode = pRemoteNode;
            _objectType = pObjectType;
            _inconsistencyType = pInconsistencyType;
            _description = pDescription;
        }

        public override string ToString()
        {
            // Gives the two nodes, then the object type and the kind of difference, then the
            // description, as in "A -> B: <type> Missing: <description>".
            return string.Format("{0} -> {1}: {2} {3}: {4}", _localNode, _remoteNode, _objectType, _inconsistencyType, _description);
        }
    }
}
