namespace Calranex.UnityConnection.NetworkMigrationTool
{
    /// <summary>
    /// Another location that a server's database lists, as read from its vw_locationvms row.
    /// </summary>
    public class RemoteNetworkNode
    {
        public int DestinationType { get; set; }

        public string HostAddress { get; set; }

        public string LocationName { get; set; }

        public string LocationObjectId { get; set; }

        public string SystemVersion { get; set; }
    }
}
