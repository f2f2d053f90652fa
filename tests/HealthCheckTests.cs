/*
 * Drives the network health page against pairs of SQLite servers that list each other's locations.
 * The first test seeds subscribers, a list, a partition and location rows so that each kind of
 * difference shows. It then runs the checks through the page's button and matches the report
 * lines, unticks three option boxes, and expects only two findings to remain. The second test
 * calls CompareNodes directly for contacts, search spaces and VPIM locations. Run and Findings
 * read the results box and keep the lines holding " -> ".
 */
using System.Linq;
using System.Windows.Forms;
using Xunit;

namespace Calranex.UnityConnection.NetworkMigrationTool.Tests
{
    public class HealthCheckTests
    {
        [Fact]
        public void TheRunListsEachServersFiguresAndTheFindingsThatTheBoxesAskFor()
        {
            // Each server lists the other's location, so both databases know loc-10 and loc-11;
            // only server 10 is named at load time.
            StandIn.Server(10, 11);
            StandIn.Server(11, 10);
            // Alice is missing on 11, Bob has another version there, Carl's row cannot be read, and Xavier is homed
            // on 11, which lacks him
            StandIn.Exec(10, "INSERT INTO vw_GlobalSubscriberSearch VALUES ('s-a', 'Alice', '1001', 'loc-10', 'd-a'), ('s-b', 'Bob', '1002', 'loc-10', 'd-b'), " +
                             "('s-c', 'Carl', '1003', 'loc-10', 'd-c'), ('s-x', 'Xavier', '1101', 'loc-11', 'd-x')");
            StandIn.Exec(10, "INSERT INTO vw_FeederUserObjects VALUES ('d-a', 1), ('d-b', 2), ('d-c', NULL), ('d-x', 1)");
            StandIn.Exec(11, "INSERT INTO vw_GlobalSubscriberSearch VALUES ('s-b', 'Bob', '1002', 'loc-10', 'd-b')");
            StandIn.Exec(11, "INSERT INTO vw_FeederUserObjects VALUES ('d-b', 1)");
            StandIn.Exec(10, "INSERT INTO vw_DistributionList VALUES ('l-1', 'Everyone', '9000', 'loc-10', 'everyone', 0)");
            StandIn.Exec(10, "INSERT INTO vw_FeederListObjects VALUES ('loc-10', 'everyone', 1)");
            StandIn.Exec(10, "INSERT INTO vw_Partition VALUES ('p-1', 'Sales', 'loc-10')");
            StandIn.Exec(10, "INSERT INTO vw_FeederPartitionObjects VALUES ('loc-10', 'Sales', 1)");
            // The 7 in this row is what the report is expected to show as retry queue size 7.
            StandIn.Exec(10, "INSERT INTO vw_VnmapLocationHttps VALUES ('loc-10', 7)");
            // Two location rows and two members of l-1 give the report's "locations 2" and "list
            // memberships 2".
            StandIn.Exec(10, "INSERT INTO vw_Location VALUES ('loc-10'), ('loc-11')");
            StandIn.Exec(10, "INSERT INTO vw_DistributionListMember VALUES ('l-1', 's-a'), ('l-1', 's-b')");
            Assert.Null(Program.LoadNetworkNodes(new[] { StandIn.Host(10), "admin", "secret" }));
            var oPage = Page2_CheckNetworkHealth.Default;
            oPage.Show();

            var oText = Run(oPage);
            Assert.Contains("127.0.0.10: location Location 10, version 8.6", oText);
            Assert.Contains("cluster role Primary, status Normal, partner {none}", oText);
            Assert.Contains("VPIM bridgehead target: {none}", oText);
            // Of the four subscriber rows, Xavier belongs to loc-11 and Carl's row is skipped,
            // which leaves Alice and Bob as the 2 local subscribers.
            Assert.Contains("retry queue size 7, local subscribers 2, locations 2, list memberships 2", oText);
            var oFindings = Findings(oText);
            // Six findings are expected: Alice missing, Bob out of date in each direction, Xavier
            // missing on his home server, and the partition and the list each missing on 11. Carl
            // yields none.
            Assert.Equal(6, oFindings.Length);
            // Only Alice's finding is checked by position, so hers must be the first finding line;
            // the rest may fall anywhere.
            Assert.Contains("127.0.0.10 -> 127.0.0.11: Subscriber Missing: Local subscriber missing on remote node:Alice", oFindings[0]);
            Assert.Single(oFindings, o => o.Contains("127.0.0.10 -> 127.0.0.11: Subscriber OutOfDate") && o.Contains("Bob"));
            Assert.Single(oFindings, o => o.Contains("127.0.0.11 -> 127.0.0.10: Subscriber OutOfDate") && o.Contains("Bob"));
            Assert.Single(oFindings, o => o.Contains("Subscriber Missing: Remote subscriber in local DB but not home server:Xavier"));
            Assert.Single(oFindings, o => o.Contains("Partition Missing: Local partition missing on remote node:Sales"));
            Assert.Single(oFindings, o => o.Contains("DistributionList Missing: Local distribution list missing on remote node:Everyone"));

            // With these three boxes cleared, only two findings are expected, first Alice's and
            // then Sales'.
            foreach (var oBox in new[] { "checkBoxOrphanChecks", "checkBoxObjectVersionChecks", "checkBoxDistributionListChecks" })
            {
                ((CheckBox)oPage.Controls.Find(oBox, true).Single()).Checked = false;
            }
            oFindings = Findings(Run(oPage));
            Assert.Equal(2, oFindings.Length);
            Assert.Contains("Alice", oFindings[0]);
            Assert.Contains("Sales", oFindings[1]);
            // Hide rather than Close, which would dispose a form shown with Show, keeps the
            // Default page undisposed.
            oPage.Hide();
        }

        [Fact]
        public void ContactsSearchSpacesAndVpimLocationsFollowTheSameRules()
        {
            StandIn.Server(12, 13);
            StandIn.Server(13, 12);
            // Carrier is homed on loc-12 and has a different version on each server. Remote is
            // homed on loc-13, whose server lacks it.
            StandIn.Exec(12, "INSERT INTO vw_Contact VALUES ('c-1', 'Carrier', '5001', 'loc-12', 'carrier'), ('c-9', 'Remote', '5009', 'loc-13', 'remote')");
            StandIn.Exec(12, "INSERT INTO vw_FeederContactObjects VALUES ('loc-12', 'carrier', 2), ('loc-13', 'remote', 1)");
            StandIn.Exec(13, "INSERT INTO vw_Contact VALUES ('c-1', 'Carrier', '5001', 'loc-12', 'carrier')");
            StandIn.Exec(13, "INSERT INTO vw_FeederContactObjects VALUES ('loc-12', 'carrier', 1)");
            // the second search space's row cannot be read and is skipped
            StandIn.Exec(12, "INSERT INTO vw_SearchSpace VALUES ('ss-1', 'Everything', 'loc-12'), ('ss-2', 'Broken', 'loc-12')");
            StandIn.Exec(12, "INSERT INTO vw_FeederSearchSpaceObjects VALUES ('loc-12', 'Everything', 1), ('loc-12', 'Broken', NULL)");
            // v-1 belongs to loc-12 and is absent from server 13. v-9 names loc-13, whose server
            // also lacks it, which gives the two Location findings.
            StandIn.Exec(12, "INSERT INTO vw_LocationVpim VALUES ('v-1', 'loc-12', 'Gateway', '10.0.0.1'), ('v-9', 'loc-13', 'Elsewhere', '10.0.0.9')");
            Assert.Null(Program.LoadNetworkNodes(new[] { StandIn.Host(12), "admin", "secret" }));
            var oNode = GlobalItems.GetNodeByLocationId("loc-12");
            var oOther = GlobalItems.GetNodeByLocationId("loc-13");
            oNode.BuildObjectLists();
            oOther.BuildObjectLists();

            // The findings are read afterwards from oNode's NodeDirectoryErrors alone; oOther's
            // list is not checked.
            oNode.CompareNodes(oOther, true, true, false);

            var oErrors = oNode.NodeDirectoryErrors.Select(o => o.ToString()).ToArray();
            Assert.Equal(5, oErrors.Length);
            Assert.Single(oErrors, o => o.Contains("SystemContact OutOfDate") && o.Contains("Carrier"));
            Assert.Single(oErrors, o => o.Contains("SystemContact Missing: Remote contact in local DB but not home server:Remote"));
            Assert.Single(oErrors, o => o.Contains("Searchspace Missing: Local search space missing on remote node:Everything"));
            Assert.Single(oErrors, o => o.Contains("Location Missing: Local VPIM Location missing on remote node:Gateway"));
            Assert.Single(oErrors, o => o.Contains("Location Missing: Remote VPIM location in local DB but not home server:Elsewhere"));
        }

        /// <summary>
        /// The click goes through the page's own button handler, and the whole results box is
        /// returned, not just the findings.
        /// </summary>
        private static string Run(Form pPage)
        {
            StartTests.Click(pPage, "buttonRunChecks");
            return pPage.Controls.Find("textResults", true).Single().Text;
        }

        private static string[] Findings(string pResults)
        {
            // Splitting on '\n' can leave a '\r' at the end of each line, which the Contains
            // checks ignore.
            return pResults.Split('\n').Where(o => o.Contains(" -> ")).ToArray();
        }
    }
}
