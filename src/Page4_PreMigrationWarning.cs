using System;
using System.Windows.Forms;

namespace Calranex.UnityConnection.NetworkMigrationTool
{
    /// <summary>
    /// Warning page shown before migration. It has no checks of its own, and its warning text is
    /// read from the form's resources.
    /// </summary>
    public class Page4_PreMigrationWarning : FrmWizardPageBase
    {
        #region Default Instance

        private static Page4_PreMigrationWarning _defaultInstance;

        /// <summary>
        ///     Provides a globally accessible Default Form instance for this form
        /// </summary>
        /// <value>Form Type - Uses a shared member to provide an always accessible instance of this form.</value>
        /// <remarks>The my.forms technique is not used to allow developers to continue to use separate
        ///  new instances of this form.</remarks>
        public static Page4_PreMigrationWarning Default
        {
            get
            {
                // Created on first access. FormClosed clears the field, so the next access builds
                // a fresh page instead of returning a closed one.
                if (_defaultInstance == null)
                {
                    _defaultInstance = new Page4_PreMigrationWarning();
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

        public Page4_PreMigrationWarning()
        {
            InitializeComponent();
            // Registered as the default before the neighbours are resolved, as Page3_DefineTopology does, so
            // Page5_Migration gets this instance rather than building a second one.
            if (_defaultInstance == null)
            {
                _defaultInstance = this;
            }
            FormNext = Page5_Migration.Default;
            FormPrev = Page3B_ReplicationOptions.Default;
            buttonPrevious.Enabled = true;
            buttonNext.Enabled = true;
            labelTitle.Text = "Warning";
        }

        private void Page4_PreMigrationWarning_Load(object sender, EventArgs e)
        {
            // Blanks the shared description label so only the dark red warning text carries the
            // page.
            labelPageDescription.Text = "";

        }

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

        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources =
                new System.ComponentModel.ComponentResourceManager(typeof (Page4_PreMigrationWarning));
            this.labelWarning = new System.Windows.Forms.Label();
            this.SuspendLayout();
            // 
            // labelWarning
            // 
            this.labelWarning.Anchor =
                ((System.Windows.Forms.AnchorStyles)
                    ((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom)
                       | System.Windows.Forms.AnchorStyles.Left)
                      | System.Windows.Forms.AnchorStyles.Right)));
            this.labelWarning.Font = new System.Drawing.Font("Microsoft Sans Serif", 9.75F,
                System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte) (0)));
            this.labelWarning.ForeColor = System.Drawing.Color.DarkRed;
            this.labelWarning.Location = new System.Drawing.Point(12, 100);
            this.labelWarning.Name = "labelWarning";
            this.labelWarning.Size = new System.Drawing.Size(726, 141);
            this.labelWarning.TabIndex = 8;
            this.labelWarning.Text = resources.GetString("labelWarning.Text");
            // 
            // Page4_PreMigrationWarning
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.ClientSize = new System.Drawing.Size(750, 457);
            this.Controls.Add(this.labelWarning);
            this.Name = "Page4_PreMigrationWarning";
            this.Load += new System.EventHandler(this.Page4_PreMigrationWarning_Load);
            this.Controls.SetChildIndex(this.labelWarning, 0);
            this.ResumeLayout(false);
        }

        private System.Windows.Forms.Label labelWarning;

        #region Windows Form Designer generated code

        /// <summary>
        ///     Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components;

        #endregion
    }
}
