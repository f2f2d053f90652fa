/*
 * Exercises the topology page. Network loads a first server that lists the rest, shows
 * Page3_DefineTopology and clears the tree, so every server waits in the list. The tests then
 * place servers with the add button and probe its limits, while DismissingMessages closes the
 * message boxes those limits raise. The first test also reads Page5's topology text and
 * GetPathToNode results, and the second expects Next to be refused while a server is unplaced.
 */
using System;
using System.Linq;
using System.Windows.Forms;
using Xunit;

namespace Calranex.UnityConnection.NetworkMigrationTool.Tests
{
    public class TopologyTests
    {
        /// <summary>
        /// Loads server pFirst, which lists the next pCount - 1 servers, and opens Page3 with every server unplaced.
        /// </summary>
        private static Page3_DefineTopology Network(int pFirst, int pCount)
        {
            var oServers = Enumerable.Range(pFirst, pCount).ToArray();
            // Only the first server lists the others, and they list nobody back.
            StandIn.Server(pFirst, oServers.Skip(1).ToArray());
            foreach (var oServer in oServers.Skip(1))
            {
                StandIn.Server(oServer);
            }
            Assert.Null(Program.LoadNetworkNodes(new[] { StandIn.Host(pFirst), "admin", "secret" }));
            var oPage = Page3_DefineTopology.Default;
            oPage.Show();
            // Clearing resets whatever an earlier test left on the shared Default page.
            StartTests.Click(oPage, "ButtonClearAll");
            return oPage;
        }

        private static TreeView Tree(Form pPage)
        {
            return (TreeView)pPage.Controls.Find("treeTopology", true).Single();
        }

        /// <summary>
        /// Runs pAction, closing the message box that it opens.
        /// </summary>
        private static void DismissingMessages(Action pAction)
        {
            // A Windows Forms Timer ticks through the UI thread's message loop, which a modal box
            // keeps pumping, so the handler can close the box while the click inside pAction is
            // still waiting.
            using (var oTimer = new Timer { Interval = 100 })
            {
                oTimer.Tick += (sender, e) =>
                {
                    // ToList copies the forms first, because closing one changes
                    // Application.OpenForms; every modal form open at that moment is closed.
                    foreach (var oForm in Application.OpenForms.Cast<Form>().Where(o => o.Modal).ToList())
                    {
                        oForm.Close();
                    }
                };
                oTimer.Start();
                pAction();
            }
        }

        [Fact]
        public void PlacingEveryServerLetsNextPassAndPage5ShowsTheTreeTheLinksAndTheNextHops()
        {
            var oPage = Network(20, 4);
            var oTree = Tree(oPage);
            // The first two clicks are expected to place root 20 and its child 21, and 22 then
            // goes under 21.
            StartTests.Click(oPage, "buttonAddNode");
            StartTests.Click(oPage, "buttonAddNode");
            oTree.SelectedNode = oTree.Nodes[0].Nodes[0];
            StartTests.Click(oPage, "buttonAddNode");
            // a fourth level is refused
            oTree.SelectedNode = oTree.Nodes[0].Nodes[0].Nodes[0];
            // Server 23 stays in the list after this refusal and is placed under the root next.
            DismissingMessages(() => StartTests.Click(oPage, "buttonAddNode"));
            Assert.Empty(oTree.Nodes[0].Nodes[0].Nodes[0].Nodes);
            oTree.SelectedNode = oTree.Nodes[0];
            StartTests.Click(oPage, "buttonAddNode");

            Assert.True(oPage.OkToProceed());
            StartTests.Click(oPage, "buttonNext");
            Assert.True(Page3B_ReplicationOptions.Default.Visible);
            Page3B_ReplicationOptions.Default.Hide();
            Page5_Migration.Default.Show();
            var oLines = Page5_Migration.Default.Controls.Find("textTopology", true).Single().Text.Split('\n').Select(o => o.TrimEnd()).ToList();
            Page5_Migration.Default.Hide();

            // Each level indents by five spaces, a blank line ends the tree, and TrimEnd drops any
            // '\r' left by splitting.
            Assert.Equal(new[] { "127.0.0.20", "     127.0.0.21", "          127.0.0.22", "     127.0.0.23", "" }, oLines.Take(5));
            Assert.Contains("127.0.0.21 links to: 127.0.0.20, 127.0.0.22", oLines);
            Assert.Contains("    to 127.0.0.20: linked directly", oLines.SkipWhile(o => !o.StartsWith("127.0.0.21 links")).Take(4));
            // Server 22 links only to its parent 21, so 21 is the next hop to every other server.
            Assert.Equal(new[] { "127.0.0.22 links to: 127.0.0.21", "    to 127.0.0.20: next hop 127.0.0.21",
                                 "    to 127.0.0.21: linked directly", "    to 127.0.0.23: next hop 127.0.0.21" },
                         oLines.SkipWhile(o => !o.StartsWith("127.0.0.22 links")).Take(4));
            // An unknown location id on either side gives null.
            Assert.Null(oPage.GetPathToNode("loc-21", "loc-99"));
            Assert.Null(oPage.GetPathToNode("loc-99", "loc-21"));
        }

        [Fact]
        public void ASixthChildAndAnUnplacedServerAreRefused()
        {
            // Six clicks place the root and five children under it; the seventh, a sixth child, is
            // refused and leaves one of the seven servers unplaced.
            var oPage = Network(30, 7);
            var oTree = Tree(oPage);
            for (int i = 0; i < 6; i++)
            {
                StartTests.Click(oPage, "buttonAddNode");
            }
            DismissingMessages(() => StartTests.Click(oPage, "buttonAddNode"));

            Assert.Equal(5, oTree.Nodes[0].Nodes.Count);
            Assert.Single(((ListBox)oPage.Controls.Find("listServersToAddToTopology", true).Single()).Items);
            // With a server still unplaced, Next is expected to show a message and keep this page
            // visible.
            DismissingMessages(() => StartTests.Click(oPage, "buttonNext"));
            Assert.True(oPage.Visible);
            StartTests.Click(oPage, "ButtonClearAll");
            Assert.Empty(oTree.Nodes);
            oPage.Hide();
        }
    }
}
