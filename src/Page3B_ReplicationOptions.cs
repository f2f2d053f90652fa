using System.Windows.Forms;

namespace Calranex.UnityConnection.NetworkMigrationTool
{
    public class Page3B_ReplicationOptions : FrmWizardPageBase
    {
        #region Default Instance

        private static Page3B_ReplicationOptions _defaultInstance;

        /// <summary>
        ///     Provides a globally accessible Default Form instance for this form
        /// </summary>
        public static Page3B_ReplicationOptions Default
        {
            get
            {
                if (_defaultInstance == null)
                {
                    _defaultInstance = new Page3B_ReplicationOptions();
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

        public Page3B_ReplicationOptions()
        {
            // Registered as the default before the neighbours are resolved, so the chain builds one page of each kind.
            if (_defaultInstance == null)
            {
                _defaultInstance = this;
            }
            FormNext = Page4_PreMigrationWarning.Default;
            FormPrev = Page3_DefineTopology.Default;
            buttonPrevious.Enabled = true;
            labelTitle.Text = "Replication Options";
        }
    }
}
