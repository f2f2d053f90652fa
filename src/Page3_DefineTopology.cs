/*
 * Lets the user arrange every server from GlobalItems.NetworkNodes into a tree, then answers
 * questions about that tree by location id. The Add button moves the selected server from the list
 * into the tree, first as the root and later as a child of the selected tree node, within the
 * child-count and depth limits. Each tree node stores the server's location id as its Name and the
 * server name as its Text, and all the public queries match on Name. The route search shares a
 * static visited list that GetPathToNode resets before each CanReachNode call. A shared default
 * instance is kept and dropped when a form created by the Default getter closes.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;

namespace Calranex.UnityConnection.NetworkMigrationTool
{
    public class Page3_DefineTopology : FrmWizardPageBase
    {

        /// <summary>
        /// Compared with &gt;= against the current child count, so a node that already has 5
        /// children refuses a sixth.
        /// </summary>
        private const int MaxChildrenPerNode = 5; // a node can have at most 5 children
        /// <summary>
        /// A parent whose depth is this value or more is refused, so new children can only be
        /// placed at depth 1 or 2.
        /// </summary>
        private const int MaxDepthOfNodeTree = 2; // the root is depth 0, so the tree holds 3 levels of nodes

        /// <summary>
        /// Built in the constructor from the tree's font, after InitializeComponent has created
        /// treeTopology.
        /// </summary>
        private readonly System.Drawing.Font _selectedNodeFont; // one bold font, moved from node to node as the selection moves

        #region Default Instance

        /// <summary>
        /// Set either by the Default getter or by whichever constructor runs first while it is
        /// still null.
        /// </summary>
        private static Page3_DefineTopology _defaultInstance;

        /// <summary>
        ///     Provides a globally accessible Default Form instance for this form
        /// </summary>
        /// <value>Form Type - Uses a shared member to provide an always accessible instance of this form.</value>
        /// <remarks>The my.forms technique is not used to allow developers to continue to use separate
        ///  new instances of this form.</remarks>
        public static Page3_DefineTopology Default
        {
            // Builds the form on first use and hooks FormClosed, so a closed form is released and
            // the next call builds a new one.
            get
            {
                if (_defaultInstance == null)
                {
                    _defaultInstance = new Page3_DefineTopology();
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

        /// <summary>
        /// Registers itself as the default before the neighbouring pages are fetched, so any
        /// Default lookup made while those pages are being built returns this instance and not a
        /// second one.
        /// </summary>
        public Page3_DefineTopology()
        {
            InitializeComponent();
            _selectedNodeFont = new System.Drawing.Font(treeTopology.Font, System.Drawing.FontStyle.Bold);
            if (_defaultInstance == null)
            {
                _defaultInstance = this;
            }
            FormNext = Page3B_ReplicationOptions.Default;
            FormPrev = Page2_CheckNetworkHealth.Default;
            buttonPrevious.Enabled = true;
            buttonNext.Enabled = true;
            labelTitle.Text = "Define New Topology";
        }

        #region I. Form Validation

        /// <summary>
        /// Blocks the wizard while any server is still unplaced; an empty list passes, even if
        /// GlobalItems.NetworkNodes was empty and the tree has no nodes.
        /// </summary>
        public override bool OkToProceed()
        {
            if (listServersToAddToTopology.Items.Count > 0)
            {
                MessageBox.Show("You must add all servers to the new network topology before proceeding");

                return false;
            }
            return true;
        }

        #endregion I. Form Validation
        

        #region II. Data Loading

        /// <summary>
        /// Every load rebuilds the page from scratch, so a tree built on an earlier visit is
        /// discarded.
        /// </summary>
        private void Page3_DefineTopology_Load(object sender, EventArgs e)
        {
            labelPageDescription.Text =
                "Define your topology by selecting a Unity Connection node and clicking the '" +
                "Add' button.  " +
                "Choose which node to add a Connection server 'under' by clicking on it in the tree view on the right. " +
                " You can only create a tree 3 nodes deep and each node can have a maximum of " +
                "5 'children'."
                ;

            LoadNetworkTopologySetup();
        }


        /// <summary>
        /// Empties both controls and refills the list from the dictionary's values, then selects
        /// the first entry so Add works straight away. Because the list is Sorted, index 0 is the
        /// first entry in text order.
        /// </summary>
        private void LoadNetworkTopologySetup()
        {
            listServersToAddToTopology.Items.Clear();
            treeTopology.Nodes.Clear();

            foreach (var item in GlobalItems.NetworkNodes)
            {
                listServersToAddToTopology.Items.Add(item.Value);
            }
            if (listServersToAddToTopology.Items.Count > 0)
            {
                listServersToAddToTopology.SelectedIndex = 0;
            }
        }

        #endregion II. Data Loading


        /// <summary>
        /// Called after a server is placed; it reselects the first remaining entry, and when none
        /// are left nothing is selected and Add reports that all nodes are placed.
        /// </summary>
        private void RemoveSelectedNodeFromAvailableList()
        {
            listServersToAddToTopology.Items.Remove(listServersToAddToTopology.SelectedItem);
            if (listServersToAddToTopology.Items.Count > 0)
            {
                listServersToAddToTopology.SelectedIndex = 0;
            }
        }


        /// <summary>
        /// Expects the tree to have a root; Add only ever creates one root, so clearing from
        /// Nodes[0] covers the whole tree.
        /// </summary>
        private void ClearAllBoldNodes()
        {
            Recurs_ClearAllBoldNodes(treeTopology.Nodes[0]);
        }

        /// <summary>
        /// Depth-first walk; a null NodeFont makes the node draw in the TreeView's own font.
        /// </summary>
        private void Recurs_ClearAllBoldNodes(TreeNode pNode)
        {
            foreach (TreeNode node in pNode.Nodes)
            {
                Recurs_ClearAllBoldNodes(node);
            }
            pNode.NodeFont = null; // the tree's own, regular font
        }


        /// <summary>
        /// The checks run in order (null, child count, depth), and the first one that fails sets
        /// pReason and returns false. For example, a root with 5 children fails on count, and a
        /// leaf at depth 2 fails on depth; on success pReason is left empty.
        /// </summary>
        private bool CanNodeAcceptAnotherChild(TreeNode pNode, out string pReason)
        {
            pReason = "";
            if (pNode == null)
            {
                pReason = "(error) null node passed to CanNodeAcceptAnotherChild";
                return false;
            }

            if (pNode.Nodes != null && pNode.Nodes.Count >= MaxChildrenPerNode)
            {
                pReason = "The maximum number of children per node is " + MaxChildrenPerNode;
                return false;
            }

            int depthOfSelectedNode = DepthOfNode(pNode);
            if (depthOfSelectedNode >= MaxDepthOfNodeTree)
            {
                pReason = "The node tree can only support a depth of " + MaxDepthOfNodeTree;
                return false;
            }

            return true;
        }

        /// <summary>
        /// Counts parent hops: the root gives 0, a child of the root 1 and a grandchild 2.
        /// </summary>
        private int DepthOfNode(TreeNode pNode)
        {
            int i = 0;
            while (pNode.Parent != null)
            {
                i++;
                pNode = pNode.Parent;
            }

            return i;
        }

        #region III. Event Handlers


        /// <summary>
        /// Restores every server to the list and empties the tree.
        /// </summary>
        private void ButtonClearAll_Click(object sender, EventArgs e)
        {
            LoadNetworkTopologySetup();
        }

        private void ButtonAddNode_Click(object sender, EventArgs e)
        {
            if (listServersToAddToTopology.Items.Count == 0)
            {
                MessageBox.Show("All nodes placed - you can clear the topology and start over if you want to make changes.");
                return;
            }

            if (listServersToAddToTopology.SelectedItem == null)
            {
                MessageBox.Show("You must select a server to add to the topology");
                return;
            }
            var oSelectedNode = listServersToAddToTopology.SelectedItem as NetworkNode;
            if (oSelectedNode == null)
            {
                Calranex.Utility.Logger.Log("(error) getting network node from list in ButtonAddNode_Click", true, true, false, false, true, false, false);
                return;
            }


            // The first server becomes the root whatever is selected, and Nodes.Add(key, text)
            // stores the location id as the node's Name for the later lookups.
            if (treeTopology.Nodes.Count == 0)
            {
                treeTopology.Nodes.Add(oSelectedNode.LocationObjectId, oSelectedNode.ServerName);
                // Selecting the root raises AfterSelect, which makes it bold and makes it the
                // parent for the next Add.
                treeTopology.SelectedNode = treeTopology.Nodes[0];
                treeTopology.SelectedNode.Expand();
                RemoveSelectedNodeFromAvailableList();
                return;
            }

            if (treeTopology.SelectedNode == null)
            {
                MessageBox.Show("You need to select a node in the topology tree that you want to add the new node as a child.");
                return;
            }

            string reason;
            // Enforces both limits on the chosen parent before anything changes, so a rejected Add
            // leaves the list and the tree as they were.
            if (CanNodeAcceptAnotherChild(treeTopology.SelectedNode, out reason) == false)
            {
                MessageBox.Show("Cannot add child to selected node:" + reason);
                return;
            }

            // add to the selected node
            treeTopology.SelectedNode.Nodes.Add(oSelectedNode.LocationObjectId, oSelectedNode.ServerName);
            treeTopology.SelectedNode.Expand();

            RemoveSelectedNodeFromAvailableList();
        }


        /// <summary>
        /// Runs on every selection change: it un-bolds the whole tree and then bolds only the newly
        /// selected node.
        /// </summary>
        private void TreeTopology_AfterSelect(object sender, TreeViewEventArgs e)
        {
            ClearAllBoldNodes();
            
            treeTopology.SelectedNode.NodeFont = _selectedNodeFont;
            // Reassigning the unchanged text makes the tree re-measure the node for the wider bold
            // font, so its label is not clipped.
            treeTopology.SelectedNode.Text += string.Empty;
        }


        #endregion III. Event Handlers


        #region Methods

        /// <summary>
        /// Output buffer that DumpTree resets and PrintTreeViewRecursive appends to.
        /// </summary>
        private string _stringTreeView;

        public string DumpTree()
        {
            _stringTreeView = "";
            CallTreeViewRecursive(treeTopology);
            return _stringTreeView;
        }

        private void PrintTreeViewRecursive(TreeNode treeNode)
        {
            // print the node, indented by its depth
            string s = treeNode.FullPath;
            // Counts path separators, which equals the node's depth; for "R\A\C" the count is 2.
            int count = s.Length - s.Replace("\\", "").Length;

            // PadLeft pads to count*5 plus the text length, which gives five spaces per level; a
            // depth-2 node "C" is padded to width 11, giving 10 spaces and then C.
            _stringTreeView += treeNode.Text.PadLeft((count*5) + treeNode.Text.Length) + System.Environment.NewLine;
            // print this node's children
            foreach (TreeNode tn in treeNode.Nodes)
            {
                PrintTreeViewRecursive(tn);
            }
        }

        private void CallTreeViewRecursive(TreeView treeView)
        {
            foreach (TreeNode treeNode in treeView.Nodes)
            {
                PrintTreeViewRecursive(treeNode);
            }
        }


        /// <summary>
        /// Location id of the first server placed; the tree must have a root.
        /// </summary>
        public string GetRootLocation()
        {
            return treeTopology.Nodes[0].Name;
        }

        /// <summary>
        /// Location ids of the root's direct children, in tree order.
        /// </summary>
        public List<string> GetLocationIdsOfTierTwoNodes()
        {
            var o = new List<string>();
            foreach (TreeNode node in treeTopology.Nodes[0].Nodes)
            {
                o.Add(node.Name);
            }
            return o;
        }

        /// <summary>
        /// Returns an empty list when the id is not in the tree or the node has no children.
        /// </summary>
        public List<string> GetChildrenOfNodeByLocationId(string pLocationObjectId)
        {
            var o = new List<string>();
            var oTreeNode = GetTreeNodeByLocationId(pLocationObjectId);
            if (oTreeNode == null || oTreeNode.Nodes.Count == 0) return o;

            foreach (TreeNode node in oTreeNode.Nodes)
            {
                o.Add(node.Name);
            }
            return o;
        }

        /// <summary>
        /// Searches from the root and returns null when no node's Name matches.
        /// </summary>
        private TreeNode GetTreeNodeByLocationId(string pLocationObjectId)
        {
            TreeNode o = null;
            var oRootNode = treeTopology.Nodes[0];

            Recurs_GetTreeNodeByLocationId(oRootNode, pLocationObjectId, ref o);
            return o;
        }

        /// <summary>
        /// pMatchingNode is shared across the recursion, so once it is set every remaining call
        /// returns at once and the first match in pre-order wins.
        /// </summary>
        private void Recurs_GetTreeNodeByLocationId(TreeNode pTreeNode, string pLocationObjectID, ref TreeNode pMatchingNode)
        {
            if (pMatchingNode != null)
            {
                return;
            }

            if (pTreeNode.Name.Equals(pLocationObjectID))
            {
                pMatchingNode = pTreeNode;
                return;
            }

            foreach (TreeNode node in pTreeNode.Nodes)
            {
                Recurs_GetTreeNodeByLocationId(node, pLocationObjectID, ref pMatchingNode);
            }
        }

        // gets the parent node (if there is one) and the children nodes of the node referred to by the passed in locationId
        public List<NetworkNode> GetImmediateNodeNeighbors(string pLocationObjectId)
        {
            // Lists the parent first, if there is one, then the children in tree order, each
            // resolved through GlobalItems.GetNodeByLocationId; an id that is not in the tree logs
            // a warning and returns an empty list.
            var o = new List<NetworkNode>();
            var oTreeNode = GetTreeNodeByLocationId(pLocationObjectId);
            if (oTreeNode == null)
            {
                Calranex.Utility.Logger.Log("(warning) tree node not found by locationId in GetImmediateNodeNeighbors:" +
                                         pLocationObjectId, true, true, false, false, false, false, false);
                return o;
            }

            if (oTreeNode.Parent != null)
            {
                NetworkNode oParentNode = GlobalItems.GetNodeByLocationId(oTreeNode.Parent.Name);
                o.Add(oParentNode);
            }
            foreach (TreeNode oChild in oTreeNode.Nodes)
            {
                NetworkNode oChildNode = GlobalItems.GetNodeByLocationId(oChild.Name);
                o.Add(oChildNode);
            }

            return o;
        }

        /// <summary>
        /// Returns the neighbour of the start node through which the destination can be reached, or
        /// the start node itself when the destination is a direct neighbour, or null. Example: root
        /// R has children A and B, and A has child A1; for start B and destination A1, B's only
        /// neighbour is R, the search from R reaches A and then finds A1, so R is returned.
        /// </summary>
        public NetworkNode GetPathToNode(string pStartingLocationObjectId, string pDestinationLocationObjectId)
        {
            foreach (var oNode in GetImmediateNodeNeighbors(pStartingLocationObjectId))
            {
                if (oNode.LocationObjectId.Equals(pDestinationLocationObjectId))
                {
                    return GlobalItems.GetNodeByLocationId(pStartingLocationObjectId);
                }

                // Reset for each neighbour so that locations visited in one branch's search do not
                // block the next branch.
                oProcessedLocations = new List<string>();
                bool oFound = false;
                CanReachNode(pStartingLocationObjectId, oNode.LocationObjectId, pDestinationLocationObjectId, ref oFound);
                if (oFound)
                {
                    return oNode;
                }
            }

            return null;
        }

        /// <summary>
        /// Static and shared; it must be assigned before CanReachNode runs, which GetPathToNode
        /// does.
        /// </summary>
        static List<string> oProcessedLocations;
        
        /// <summary>
        /// Depth-first search from pJumpingOffLocationId; as soon as pCanReach is true, every
        /// pending call returns without further work.
        /// </summary>
        private void CanReachNode(string pSourceLocationId, string pJumpingOffLocationId, string pTargetLocationId, ref bool pCanReach)
        {
            if (pCanReach)
            {
                return;
            }
            List<NetworkNode> oNeighbors = GetImmediateNodeNeighbors(pJumpingOffLocationId);

            if (!oProcessedLocations.Contains(pJumpingOffLocationId))
            {
                oProcessedLocations.Add(pJumpingOffLocationId);
            }
            // Marking the source as processed stops the search from walking back through the
            // starting node.
            if (!oProcessedLocations.Contains(pSourceLocationId))
            {
                oProcessedLocations.Add(pSourceLocationId);
            }

            // first pass, do a shallow check to see if a neighbor is the target
            foreach (var oNeighbor in oNeighbors)
            {
                // The shallow pass ends the search as soon as any neighbour other than the source
                // is the target.
                if (oNeighbor.LocationObjectId.Equals(pSourceLocationId) == false && oNeighbor.LocationObjectId.Equals(pTargetLocationId))
                {
                    pCanReach = true;
                    return;
                }
            }

            // second pass, recurse deeper through neighbors not yet processed
            foreach (var oNeighbor in oNeighbors)
            {
                // Only unvisited neighbours are searched, so each location is expanded at most
                // once per search.
                if (!oProcessedLocations.Contains(oNeighbor.LocationObjectId))
                {
                    CanReachNode(pSourceLocationId, oNeighbor.LocationObjectId, pTargetLocationId, ref pCanReach);
                }
            }
        }

        #endregion Methods

        #region Windows Form Designer generated code

        /// <summary>
        ///     Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components;

        /// <summary>
        ///     Clean up any resources being used.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                if ((components != null))
                {
                    components.Dispose();
                }
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Places the server list and buttons in the left split and the tree in the right one.
        /// HideSelection false keeps the selected node highlighted when the tree loses focus.
        /// </summary>
        private void InitializeComponent()
        {
            this.splitContainer1 = new System.Windows.Forms.SplitContainer();
            this.splitContainer2 = new System.Windows.Forms.SplitContainer();
            this.listServersToAddToTopology = new System.Windows.Forms.ListBox();
            this.ButtonClearAll = new System.Windows.Forms.Button();
            this.buttonAddNode = new System.Windows.Forms.Button();
            this.treeTopology = new System.Windows.Forms.TreeView();
            ((System.ComponentModel.ISupportInitialize)(this.splitContainer1)).BeginInit();
            this.splitContainer1.Panel1.SuspendLayout();
            this.splitContainer1.Panel2.SuspendLayout();
            this.splitContainer1.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.splitContainer2)).BeginInit();
            this.splitContainer2.Panel1.SuspendLayout();
            this.splitContainer2.Panel2.SuspendLayout();
            this.splitContainer2.SuspendLayout();
            this.SuspendLayout();
            // 
            // splitContainer1
            // 
            this.splitContainer1.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.splitContainer1.Location = new System.Drawing.Point(12, 113);
            this.splitContainer1.Name = "splitContainer1";
            // 
            // splitContainer1.Panel1
            // 
            this.splitContainer1.Panel1.Controls.Add(this.splitContainer2);
            // 
            // splitContainer1.Panel2
            // 
            this.splitContainer1.Panel2.Controls.Add(this.treeTopology);
            this.splitContainer1.Size = new System.Drawing.Size(964, 525);
            this.splitContainer1.SplitterDistance = 321;
            this.splitContainer1.TabIndex = 8;
            // 
            // splitContainer2
            // 
            this.splitContainer2.Dock = System.Windows.Forms.DockStyle.Fill;
            this.splitContainer2.Location = new System.Drawing.Point(0, 0);
            this.splitContainer2.Name = "splitContainer2";
            this.splitContainer2.Orientation = System.Windows.Forms.Orientation.Horizontal;
            // 
            // splitContainer2.Panel1
            // 
            this.splitContainer2.Panel1.Controls.Add(this.listServersToAddToTopology);
            // 
            // splitContainer2.Panel2
            // 
            this.splitContainer2.Panel2.Controls.Add(this.ButtonClearAll);
            this.splitContainer2.Panel2.Controls.Add(this.buttonAddNode);
            this.splitContainer2.Size = new System.Drawing.Size(321, 525);
            this.splitContainer2.SplitterDistance = 281;
            this.splitContainer2.TabIndex = 0;
            // 
            // listServersToAddToTopology
            // 
            this.listServersToAddToTopology.Dock = System.Windows.Forms.DockStyle.Fill;
            this.listServersToAddToTopology.FormattingEnabled = true;
            this.listServersToAddToTopology.Location = new System.Drawing.Point(0, 0);
            this.listServersToAddToTopology.Name = "listServersToAddToTopology";
            this.listServersToAddToTopology.Size = new System.Drawing.Size(321, 281);
            this.listServersToAddToTopology.Sorted = true;
            this.listServersToAddToTopology.TabIndex = 1;
            // 
            // ButtonClearAll
            // 
            this.ButtonClearAll.Location = new System.Drawing.Point(6, 3);
            this.ButtonClearAll.Name = "ButtonClearAll";
            this.ButtonClearAll.Size = new System.Drawing.Size(75, 23);
            this.ButtonClearAll.TabIndex = 3;
            this.ButtonClearAll.Text = "Clear All";
            this.ButtonClearAll.UseVisualStyleBackColor = true;
            this.ButtonClearAll.Click += new System.EventHandler(this.ButtonClearAll_Click);
            // 
            // buttonAddNode
            // 
            this.buttonAddNode.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.buttonAddNode.Location = new System.Drawing.Point(243, 3);
            this.buttonAddNode.Name = "buttonAddNode";
            this.buttonAddNode.Size = new System.Drawing.Size(75, 23);
            this.buttonAddNode.TabIndex = 2;
            this.buttonAddNode.Text = "Add >>";
            this.buttonAddNode.UseVisualStyleBackColor = true;
            this.buttonAddNode.Click += new System.EventHandler(this.ButtonAddNode_Click);
            // 
            // treeTopology
            // 
            this.treeTopology.Dock = System.Windows.Forms.DockStyle.Fill;
            this.treeTopology.HideSelection = false;
            this.treeTopology.Location = new System.Drawing.Point(0, 0);
            this.treeTopology.Name = "treeTopology";
            this.treeTopology.Size = new System.Drawing.Size(639, 525);
            this.treeTopology.TabIndex = 1;
            this.treeTopology.AfterSelect += new System.Windows.Forms.TreeViewEventHandler(this.TreeTopology_AfterSelect);
            // 
            // Page3_DefineTopology
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.ClientSize = new System.Drawing.Size(988, 699);
            this.Controls.Add(this.splitContainer1);
            this.Name = "Page3_DefineTopology";
            this.Load += new System.EventHandler(this.Page3_DefineTopology_Load);
            this.Controls.SetChildIndex(this.splitContainer1, 0);
            this.splitContainer1.Panel1.ResumeLayout(false);
            this.splitContainer1.Panel2.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.splitContainer1)).EndInit();
            this.splitContainer1.ResumeLayout(false);
            this.splitContainer2.Panel1.ResumeLayout(false);
            this.splitContainer2.Panel2.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.splitContainer2)).EndInit();
            this.splitContainer2.ResumeLayout(false);
            this.ResumeLayout(false);

        }

        private SplitContainer splitContainer1;
        private SplitContainer splitContainer2;
        /// <summary>
        /// Holds the NetworkNode objects that have not yet been placed in the tree.
        /// </summary>
        private ListBox listServersToAddToTopology;
        private Button ButtonClearAll;
        private Button buttonAddNode;
        /// <summary>
        /// Each node's Name is a location id and its Text is a server name.
        /// </summary>
        private TreeView treeTopology;

        #endregion
    }
}
