/*
 * Checks that a node whose cluster state reads as FailedOver takes its object lists from its
 * partner's database, and that /NoFailoverCheck makes the same node read its own database again.
 * FailedOverPair builds both SQLite servers, and the test loads them through
 * Program.LoadNetworkNodes.
 */
using System.Linq;
using Xunit;

namespace Calranex.UnityConnection.NetworkMigrationTool.Tests
{
    public class FailoverTests
    {
        /// <summary>
        /// Server 6 is a primary whose own row says FailedOver (3); its partner is server 7, whose database holds a
        /// subscriber that the primary's lacks.
        /// </summary>
        private static void FailedOverPair()
        {
            StandIn.Server(6);
            StandIn.Exec(6, "UPDATE vw_VmsServer SET ClusterState = 3");
            StandIn.Exec(6, "INSERT INTO vw_VmsServer VALUES (?, ?, 3, 0)", StandIn.Host(7), StandIn.Host(7));
            StandIn.Exec(6, "INSERT INTO vw_GlobalSubscriberSearch VALUES ('s-pub', 'On Primary', '6001', 'loc-6', 'd-pub')");
            StandIn.Exec(6, "INSERT INTO vw_FeederUserObjects VALUES ('d-pub', 1)");
            StandIn.Server(7);
            // Server 7 takes location id loc-6 and is listed by nobody, so it is never loaded as a
            // remote node and is reached only as the partner.
            StandIn.Exec(7, "UPDATE vw_LocationVms SET ObjectId = 'loc-6'");
            StandIn.Exec(7, "INSERT INTO vw_GlobalSubscriberSearch VALUES ('s-sub', 'On Partner', '6002', 'loc-6', 'd-sub')");
            StandIn.Exec(7, "INSERT INTO vw_FeederUserObjects VALUES ('d-sub', 1)");
        }

        [Fact]
        public void AfterTheFailoverEveryReadGoesToThePartnerUnlessTheCheckIsSwitchedOff()
        {
            FailedOverPair();
            Assert.Null(Program.LoadNetworkNodes(new[] { StandIn.Host(6), "admin", "secret" }));
            var oNode = GlobalItems.GetNodeByLocationId("loc-6");
            Assert.Equal(NetworkNode.ClusterStatusEnum.FailedOver, oNode.ClusterStatus);

            // Two rounds show that a repeated BuildObjectLists keeps reading the partner and adds
            // no duplicate rows, which Single would catch.
            for (int i = 0; i < 2; i++)
            {
                oNode.BuildObjectLists();
                Assert.Equal("s-sub", oNode.Subscribers.Single().ObjectId);
            }

            // Loading again replaces the node, so the switch takes effect without rebuilding
            // either database.
            Assert.Null(Program.LoadNetworkNodes(new[] { StandIn.Host(6), "admin", "secret", "/NoFailoverCheck" }));
            oNode = GlobalItems.GetNodeByLocationId("loc-6");
            oNode.BuildObjectLists();
            Assert.Equal("s-pub", oNode.Subscribers.Single().ObjectId);
        }
    }
}
