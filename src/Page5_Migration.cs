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
            // Registered as the default before the neighbours are resolved, so the chain builds one page of each kind.
            if (_defaultInstance == null)
            {
                _defaultInstance = this;
            }
            FormPrev = Page4_PreMigrationWarning.Default;
            buttonPrevious.Enabled = true;
            buttonNext.Text = "Finish";
            labelTitle.Text = "Migration";
        }
    }
}
