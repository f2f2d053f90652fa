/*
 * Runs the network health check. Every loaded server first refreshes its status, counts and
 * directory lists. Every server is then compared with every other server, and each server's state
 * and directory errors are written to the results box. The refresh pass finishes for all servers
 * before any comparison starts. Like the other pages, this one is reached through a lazily built
 * Default instance.
 */
using System;
using System.Linq;
using System.Text;
using System.Windows.Forms;

namespace Calranex.UnityConnection.NetworkMigrationTool
{
    public class Page2_CheckNetworkHealth : FrmWizardPageBase
    {
        #region Default Instance

        private static Page2_CheckNetworkHealth _defaultInstance;

        /// <summary>
        ///     Provides a globally accessible Default Form instance for this form
        /// </summary>
        public static Page2_CheckNetworkHealth Default
        {
            get
            {
                if (_defaultInstance == null)
                {
                    _defaultInstance = new Page2_CheckNetworkHealth();
                    // Closing the form drops the cached instance, so the next Default access
                    // builds a new page; hiding it while moving through the wizard keeps it.
                    _defaultInstance.FormClosed += DefaultInstance_FormClosed;
                }

                return _defaultInstance;
            }
        }

        private static void DefaultInstance_FormClosed(object sender, FormClosedEventArgs e)
        {
            _defaultInstance = null;
        }

        #endregion

        public Page2_CheckNetworkHealth()
        {
            InitializeComponent();
            // Registered as the default before the neighbours are resolved, so the chain builds one page of each kind.
            if (_defaultInstance == null)
            {
                _defaultInstance = this;
            }
            // Reading Page3_DefineTopology.Default here builds that page now if it does not yet
            // exist.
            FormNext = Page3_DefineTopology.Default;
            labelTitle.Text = "Check Network Health";
            labelPageDescription.Text = "Run the checks to read every server's status and compare the directories of " +
                                        "all servers with each other.";
        }

        /// <summary>
        /// Refreshes every server's status and directory lists, compares every server with every other one with the
        /// chosen options, and lists what was found for each server.
        /// </summary>
        private void ButtonRunChecks_Click(object sender, EventArgs e)
        {
            // The handler runs on the UI thread, which stays busy until the report is written, so
            // the wait cursor marks that time.
            Cursor = Cursors.WaitCursor;
            // The nodes are copied into a list, so both passes and the report walk the same
            // servers in the same order.
            var oNodes = GlobalItems.NetworkNodes.Values.ToList();
            foreach (var oNode in oNodes)
            {
                oNode.UpdateClusterStatus();
                oNode.UpdateGatewayStatus();
                oNode.UpdateRetryQueueCount();
                oNode.UpdateNodeObjectCounts();
                oNode.ClearNodeDirectoryErrors();
                oNode.BuildObjectLists();
            }

            foreach (var oNode in oNodes)
            {
                // Each ordered pair is compared in both directions: with three servers A, B and C
                // that is six calls, including A with B and B with A.
                foreach (var oOtherNode in oNodes.Where(o => o != oNode))
                {
                    // The check box states are read at each call and passed as the three option
                    // flags.
                    oNode.CompareNodes(oOtherNode, checkBoxOrphanChecks.Checked, checkBoxObjectVersionChecks.Checked,
                                       checkBoxDistributionListChecks.Checked);
                }
            }

            var oResults = new StringBuilder();
            foreach (var oNode in oNodes)
            {
                oResults.AppendLine(string.Format("{0}: location {1}, version {2}", oNode.ServerName, oNode.LocationName, oNode.ConnectionVersion));
                oResults.AppendLine(string.Format("    cluster role {0}, status {1}, partner {2}", oNode.ClusterRole, oNode.ClusterStatus, oNode.ClusterPartnerHostName));
                oResults.AppendLine("    VPIM bridgehead target: " + oNode.VpimBridgeheadTarget);
                oResults.AppendLine(string.Format("    retry queue size {0}, local subscribers {1}, locations {2}, list memberships {3}",
                                                  oNode.RetryQueueSize, oNode.SubscriberCountLocal, oNode.LocationCount,
                                                  oNode.PublicDistributionListMembershipCount));
                oResults.AppendLine(string.Format("    {0} directory errors", oNode.NodeDirectoryErrors.Count));
                foreach (var oError in oNode.NodeDirectoryErrors)
                {
                    oResults.AppendLine("    " + oError);
                }
                oResults.AppendLine();
            }
            // The box is replaced, not appended to, so each run shows only that run's report.
            textResults.Text = oResults.ToString();
            Cursor = Cursors.Default;
        }

        private void InitializeComponent()
        {
            this.checkBoxOrphanChecks = new System.Windows.Forms.CheckBox();
            this.checkBoxObjectVersionChecks = new System.Windows.Forms.CheckBox();
            this.checkBoxDistributionListChecks = new System.Windows.Forms.CheckBox();
            this.buttonRunChecks = new System.Windows.Forms.Button();
            this.textResults = new System.Windows.Forms.TextBox();
            this.SuspendLayout();
            // 
            // checkBoxOrphanChecks
            // 
            this.checkBoxOrphanChecks.Checked = true;
            this.checkBoxOrphanChecks.Location = new System.Drawing.Point(12, 100);
            this.checkBoxOrphanChecks.Name = "checkBoxOrphanChecks";
            this.checkBoxOrphanChecks.Size = new System.Drawing.Size(200, 20);
            this.checkBoxOrphanChecks.TabIndex = 4;
            this.checkBoxOrphanChecks.Text = "Orphan checks";
            // 
            // checkBoxObjectVersionChecks
            // 
            this.checkBoxObjectVersionChecks.Checked = true;
            this.checkBoxObjectVersionChecks.Location = new System.Drawing.Point(218, 100);
            this.checkBoxObjectVersionChecks.Name = "checkBoxObjectVersionChecks";
            this.checkBoxObjectVersionChecks.Size = new System.Drawing.Size(200, 20);
            this.checkBoxObjectVersionChecks.TabIndex = 5;
            this.checkBoxObjectVersionChecks.Text = "Object version checks";
            // 
            // checkBoxDistributionListChecks
            // 
            this.checkBoxDistributionListChecks.Checked = true;
            this.checkBoxDistributionListChecks.Location = new System.Drawing.Point(424, 100);
            this.checkBoxDistributionListChecks.Name = "checkBoxDistributionListChecks";
            this.checkBoxDistributionListChecks.Size = new System.Drawing.Size(200, 20);
            this.checkBoxDistributionListChecks.TabIndex = 6;
            this.checkBoxDistributionListChecks.Text = "Distribution list checks";
            // 
            // buttonRunChecks
            // 
            this.buttonRunChecks.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.buttonRunChecks.Location = new System.Drawing.Point(663, 98);
            this.buttonRunChecks.Name = "buttonRunChecks";
            this.buttonRunChecks.Size = new System.Drawing.Size(75, 23);
            this.buttonRunChecks.TabIndex = 7;
            this.buttonRunChecks.Text = "Run Checks";
            this.buttonRunChecks.Click += new System.EventHandler(this.ButtonRunChecks_Click);
            // 
            // textResults
            // 
            this.textResults.Font = new System.Drawing.Font("Courier New", 8.25F);
            this.textResults.Location = new System.Drawing.Point(12, 130);
            this.textResults.Multiline = true;
            this.textResults.Name = "textResults";
            this.textResults.ReadOnly = true;
            this.textResults.ScrollBars = System.Windows.Forms.ScrollBars.Both;
            this.textResults.Size = new System.Drawing.Size(726, 380);
            this.textResults.TabIndex = 8;
            this.textResults.WordWrap = false;
            // 
            // Page2_CheckNetworkHealth
            // 
            this.ClientSize = new System.Drawing.Size(750, 560);
            this.Controls.Add(this.checkBoxOrphanChecks);
            this.Controls.Add(this.checkBoxObjectVersionChecks);
            this.Controls.Add(this.checkBoxDistributionListChecks);
            this.Controls.Add(this.buttonRunChecks);
            this.Controls.Add(this.textResults);
            this.Name = "Page2_CheckNetworkHealth";
            this.ResumeLayout(false);
        }

        private CheckBox checkBoxOrphanChecks;
        private CheckBox checkBoxObjectVersionChecks;
        private CheckBox checkBoxDistributionListChecks;
        private Button buttonRunChecks;
        private TextBox textResults;
    }
}
