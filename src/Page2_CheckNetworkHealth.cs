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
            // Registered as the default before the neighbours are resolved, so the chain builds one page of each kind.
            if (_defaultInstance == null)
            {
                _defaultInstance = this;
            }
            FormNext = Page3_DefineTopology.Default;
            labelTitle.Text = "Check Network Health";
        }
    }
}
