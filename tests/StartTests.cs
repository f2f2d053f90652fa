/*
 * Covers the start-up path and the wizard's page order. It tests loading a named server with its
 * listed ones, refusing bad arguments and unknown hosts, and the cluster, VPIM and remote-node
 * fields a node takes from its rows. It also tests the Next and Previous links between the five
 * pages. Click is shared with the other test classes to press a named button.
 */
using System.Linq;
using System.Windows.Forms;
using Xunit;

namespace Calranex.UnityConnection.NetworkMigrationTool.Tests
{
    public class StartTests
    {
        [Fact]
        public void TheStartLoadsTheNamedServerAndTheListedOnesItCanLogInto()
        {
            StandIn.Server(1, 2, 3);
            StandIn.Server(2, 1);

            // server 3 is listed but has no database: it is left out, the others still load
            Assert.Null(Program.LoadNetworkNodes(new[] { StandIn.Host(1), "admin", "secret", "/NoFailoverCheck" }));

            // Sorting the keys makes the check independent of the dictionary's order.
            Assert.Equal(new[] { "loc-1", "loc-2" }, GlobalItems.NetworkNodes.Keys.OrderBy(o => o));
            Assert.Equal(StandIn.Host(2), GlobalItems.GetNodeByLocationId("loc-2").ServerName);
            // The switch stays in CliArguments even though it is filtered out of the host, login
            // and password.
            Assert.Contains("/NoFailoverCheck", GlobalItems.CliArguments);
        }

        [Fact]
        public void TheStartRefusesAMissingArgumentAndAnUnknownHost()
        {
            // Two values are one short of the three required, and this error leaves NetworkNodes
            // as it was.
            Assert.StartsWith("Usage:", Program.LoadNetworkNodes(new[] { StandIn.Host(1), "admin" }));
            Assert.StartsWith("Could not log into the server 127.0.0.99", Program.LoadNetworkNodes(new[] { "127.0.0.99", "admin", "secret" }));
            Assert.Empty(GlobalItems.NetworkNodes);
        }

        [Fact]
        public void ANodeCarriesTheClusterPartnerGatewayTargetAndRemoteNodesOfItsRows()
        {
            StandIn.Server(4, 5);
            // With HavePrimaryToken cleared, the node is expected to report the Secondary role
            // while its status stays Normal.
            StandIn.Exec(4, "UPDATE vw_VmsServer SET HavePrimaryToken = 0");
            // This added row is expected to surface as ClusterPartnerHostName partner4.
            StandIn.Exec(4, "INSERT INTO vw_VmsServer VALUES ('10.9.9.9', 'partner4', 2, 1)");
            // Only v1 and v2 name loc-4, so the target joins just those two as "name [address]"
            // with a comma and no space; v3 belongs to loc-5.
            StandIn.Exec(4, "INSERT INTO vw_LocationVpim VALUES ('v1', 'loc-4', 'Vpim One', '10.1.1.1'), ('v2', 'loc-4', 'Vpim Two', '10.1.1.2'), ('v3', 'loc-5', 'Not Here', '10.1.1.3')");

            Assert.Null(Program.LoadNetworkNodes(new[] { StandIn.Host(4), "admin", "secret" }));
            var oNode = GlobalItems.GetNodeByLocationId("loc-4");

            Assert.Equal("partner4", oNode.ClusterPartnerHostName);
            Assert.Equal(NetworkNode.ClusterRoleEnum.Secondary, oNode.ClusterRole);
            Assert.Equal(NetworkNode.ClusterStatusEnum.Normal, oNode.ClusterStatus);
            Assert.True(oNode.VpimBridgehead);
            Assert.Equal("Vpim One [10.1.1.1],Vpim Two [10.1.1.2]", oNode.VpimBridgeheadTarget);
            // Server 4 lists only server 5, and its own IsLocal row is not counted, so Single
            // holds.
            var oRemote = oNode.RemoteNetworkNodes.Single();
            Assert.Equal(new[] { "loc-5", "Location 5", StandIn.Host(5), "8.6" },
                         new[] { oRemote.LocationObjectId, oRemote.LocationName, oRemote.HostAddress, oRemote.SystemVersion });
            Assert.Equal("Location 4", oNode.LocationName);
            // Both values come from the node's own vw_LocationVms row that StandIn.Server writes.
            Assert.Equal("server4.example", oNode.SmtpDomain);
        }

        [Fact]
        public void TheWizardWalksItsPagesOnceEachInOrderAndBack()
        {
            var oPages = new FrmWizardPageBase[]
            {
                Page2_CheckNetworkHealth.Default, Page3_DefineTopology.Default, Page3B_ReplicationOptions.Default,
                Page4_PreMigrationWarning.Default, Page5_Migration.Default
            };
            // Each adjacent pair is checked both ways; i + 1 < Length stops at the last pair,
            // which makes four pairs for five pages.
            for (int i = 0; i + 1 < oPages.Length; i++)
            {
                Assert.Same(oPages[i + 1], oPages[i].FormNext);
                Assert.Same(oPages[i], oPages[i + 1].FormPrev);
            }

            // Next is expected to hide Page3B and show Page4 with a non-empty warning, and
            // Previous to reverse that.
            oPages[2].Show();
            Click(oPages[2], "buttonNext");
            Assert.True(oPages[3].Visible);
            Assert.False(oPages[2].Visible);
            Assert.NotEmpty(oPages[3].Controls.Find("labelWarning", true).Single().Text);
            Click(oPages[3], "buttonPrevious");
            Assert.True(oPages[2].Visible);
            Assert.False(oPages[3].Visible);
            oPages[2].Hide();
        }

        internal static void Click(Form pPage, string pButtonName)
        {
            ((Button)pPage.Controls.Find(pButtonName, true).Single()).PerformClick();
        }
    }
}
