/*
 * Supplies the shared title, description and Previous/Next navigation for wizard pages. Subclasses
 * set the label texts, link FormNext and FormPrev, and override OkToProceed to block Next. Pages
 * are hidden rather than closed when moving between them, so each one keeps its state.
 */
using System;
using System.Windows.Forms;

namespace Calranex.UnityConnection.NetworkMigrationTool
{
    /// <summary>
    /// A page of the wizard: a title, a description, and Previous/Next buttons that move to FormPrev/FormNext. Next
    /// moves only when OkToProceed() agrees; on the last page (no FormNext) it finishes the wizard. Closing any page
    /// ends the program.
    /// </summary>
    public class FrmWizardPageBase : Form
    {
        protected Label labelTitle;
        protected Label labelPageDescription;
        protected Button buttonPrevious;
        protected Button buttonNext;
        private FlowLayoutPanel panelButtons;

        public FrmWizardPageBase FormNext { get; set; }

        public FrmWizardPageBase FormPrev { get; set; }

        public FrmWizardPageBase()
        {
            InitializeComponent();
        }

        public virtual bool OkToProceed()
        {
            return true;
        }

        private void MoveTo(FrmWizardPageBase pPage)
        {
            pPage.StartPosition = FormStartPosition.Manual;
            // The next page opens at this page's screen position, so the window appears to stay in
            // place.
            pPage.Location = Location;
            pPage.Show();
            Hide();
        }

        private void ButtonNext_Click(object sender, EventArgs e)
        {
            if (!OkToProceed())
            {
                return;
            }

            if (FormNext == null)
            {
                Application.Exit();
                return;
            }
            MoveTo(FormNext);
        }

        private void ButtonPrevious_Click(object sender, EventArgs e)
        {
            if (FormPrev != null)
            {
                MoveTo(FormPrev);
            }
        }

        protected override void OnFormClosed(FormClosedEventArgs e)
        {
            base.OnFormClosed(e);
            // Only a close by the user ends the program; the close caused by Application.Exit
            // reports a different reason, so it does not call Exit again.
            if (e.CloseReason == CloseReason.UserClosing)
            {
                Application.Exit();
            }
        }

        /// <summary>
        /// Previous starts disabled, and pages that have a FormPrev enable it.
        /// </summary>
        private void InitializeComponent()
        {
            this.labelTitle = new System.Windows.Forms.Label();
            this.labelPageDescription = new System.Windows.Forms.Label();
            this.buttonPrevious = new System.Windows.Forms.Button();
            this.buttonNext = new System.Windows.Forms.Button();
            this.panelButtons = new System.Windows.Forms.FlowLayoutPanel();
            this.SuspendLayout();
            // 
            // labelTitle
            // 
            this.labelTitle.Dock = System.Windows.Forms.DockStyle.Top;
            this.labelTitle.Font = new System.Drawing.Font("Microsoft Sans Serif", 14.25F, System.Drawing.FontStyle.Bold);
            this.labelTitle.Name = "labelTitle";
            this.labelTitle.Padding = new System.Windows.Forms.Padding(9, 9, 9, 0);
            this.labelTitle.Size = new System.Drawing.Size(500, 37);
            this.labelTitle.TabIndex = 0;
            // 
            // labelPageDescription
            // 
            this.labelPageDescription.Dock = System.Windows.Forms.DockStyle.Top;
            this.labelPageDescription.Name = "labelPageDescription";
            this.labelPageDescription.Padding = new System.Windows.Forms.Padding(9, 5, 9, 0);
            this.labelPageDescription.Size = new System.Drawing.Size(500, 55);
            this.labelPageDescription.TabIndex = 1;
            // 
            // panelButtons: docked to the bottom, laying the buttons out from the right, so they stay in the corner
            // whatever size a page gives itself
            // 
            this.panelButtons.Controls.Add(this.buttonNext);
            this.panelButtons.Controls.Add(this.buttonPrevious);
            this.panelButtons.Dock = System.Windows.Forms.DockStyle.Bottom;
            this.panelButtons.FlowDirection = System.Windows.Forms.FlowDirection.RightToLeft;
            this.panelButtons.Name = "panelButtons";
            this.panelButtons.Padding = new System.Windows.Forms.Padding(6);
            this.panelButtons.Size = new System.Drawing.Size(500, 40);
            this.panelButtons.TabIndex = 2;
            // 
            // buttonPrevious
            // 
            this.buttonPrevious.Enabled = false;
            this.buttonPrevious.Name = "buttonPrevious";
            this.buttonPrevious.Size = new System.Drawing.Size(75, 23);
            this.buttonPrevious.TabIndex = 1;
            this.buttonPrevious.Text = "< Previous";
            this.buttonPrevious.Click += new System.EventHandler(this.ButtonPrevious_Click);
            // 
            // buttonNext
            // 
            this.buttonNext.Name = "buttonNext";
            this.buttonNext.Size = new System.Drawing.Size(75, 23);
            this.buttonNext.TabIndex = 0;
            this.buttonNext.Text = "Next >";
            this.buttonNext.Click += new System.EventHandler(this.ButtonNext_Click);
            // 
            // FrmWizardPageBase
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(500, 300);
            this.Controls.Add(this.labelPageDescription);
            this.Controls.Add(this.labelTitle);
            this.Controls.Add(this.panelButtons);
            this.Name = "FrmWizardPageBase";
            this.Text = "Network Migration";
            this.ResumeLayout(false);
        }
    }
}
