/*
 * Shows the topology defined on Page3_DefineTopology as text: the tree dump, then for each server
 * in it the servers it links to and how it reaches every other listed server. This is the last
 * page, so Next, relabelled Finish, ends the program. The text is rebuilt each time the page
 * becomes visible, so changes made after going back are shown.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Windows.Forms;

namespace Calranex.UnityConnection.NetworkMigrationTool
{
    public class Page5_Migration : FrmWizardPageBase
    {
        #region Default Instance

        private static Page5_Migration _defaultInstance;

        /// <summary>
        ///     Provides a globally accessible Default Form instance for this form
        /// </summary>
        public static Page5_Migration Default
        {
            get
            {
                if (_defaultInstance == null)
                {
                    _defaultInstance = new Page5_Migration();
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

        public Page5_Migration()
        {
            InitializeComponent();
            // Registered as the default before the neighbours are resolved, so the chain builds one page of each kind.
            if (_defaultInstance == null)
            {
                _defaultInstance = this;
            }
            FormPrev = Page4_PreMigrationWarning.Default;
            buttonPrevious.Enabled = true;
            buttonNext.Text = "Finish";
            labelTitle.Text = "Migration";
            labelPageDescription.Text = "The new topology: the tree, the servers each server links to, and the next hop " +
                                        "from each server to every other one.";
        }

        /// <summary>
        /// Fills the topology box from the tree defined on Page3_DefineTopology each time the page is shown.
        /// </summary>
        private void Page5_Migration_VisibleChanged(object sender, EventArgs e)
        {
            // VisibleChanged also fires when the page is hidden, and the text is built only when
            // it is shown.
            if (!Visible)
            {
                return;
            }

            var oTopology = Page3_DefineTopology.Default;
            // The listed servers are the root, then each tier-two server followed by its children;
            // only these three levels go into the list.
            var oLocationIds = new List<string> { oTopology.GetRootLocation() };
            foreach (var oTierTwoId in oTopology.GetLocationIdsOfTierTwoNodes())
            {
                oLocationIds.Add(oTierTwoId);
                oLocationIds.AddRange(oTopology.GetChildrenOfNodeByLocationId(oTierTwoId));
            }

            var oText = new StringBuilder(oTopology.DumpTree());
            foreach (var oLocationId in oLocationIds)
            {
                // A location with no loaded server gives null, and the line then starts with "
                // links to:" and no name.
                var oNode = GlobalItems.GetNodeByLocationId(oLocationId);
                oText.AppendLine();
                oText.AppendLine(oNode + " links to: " + string.Join(", ", oTopology.GetImmediateNodeNeighbors(oLocationId)));
                foreach (var oDestinationId in oLocationIds)
                {
                    // A server is not listed as a destination of itself.
                    if (oDestinationId == oLocationId)
                    {
                        continue;
                    }
                    var oNextHop = oTopology.GetPathToNode(oLocationId, oDestinationId);
                    // A null hop prints "no path", a hop equal to the source server itself prints
                    // "linked directly", and any other hop is printed by name.
                    oText.AppendLine(string.Format("    to {0}: {1}", GlobalItems.GetNodeByLocationId(oDestinationId),
                        oNextHop == null ? "no path" : oNextHop == oNode ? "linked directly" : "next hop " + oNextHop));
                }
            }
            textTopology.Text = oText.ToString();
        }

        private void InitializeComponent()
        {
            this.textTopology = new System.Windows.Forms.TextBox();
            this.SuspendLayout();
            // 
            // textTopology
            // 
            this.textTopology.Font = new System.Drawing.Font("Courier New", 8.25F);
            this.textTopology.Location = new System.Drawing.Point(12, 100);
            this.textTopology.Multiline = true;
            this.textTopology.Name = "textTopology";
            this.textTopology.ReadOnly = true;
            this.textTopology.ScrollBars = System.Windows.Forms.ScrollBars.Both;
            this.textTopology.Size = new System.Drawing.Size(726, 410);
            this.textTopology.TabIndex = 4;
            this.textTopology.WordWrap = false;
            // 
            // Page5_Migration
            // 
            this.ClientSize = new System.Drawing.Size(750, 560);
            this.Controls.Add(this.textTopology);
            this.Name = "Page5_Migration";
            this.VisibleChanged += new System.EventHandler(this.Page5_Migration_VisibleChanged);
            this.ResumeLayout(false);
        }

        private TextBox textTopology;
    }
}
