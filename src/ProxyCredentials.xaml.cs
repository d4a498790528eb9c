/*
 * Edits the proxy credentials held in a shared RegistryData. LoadFromRegistry fills the controls
 * from it, and SaveToRegistry copies the controls back. Every text, password or check box change
 * flags the data as modified, so the caller can tell there are unsaved edits. Nothing here writes
 * to the registry; only the RegistryData object changes.
 */
using System.Windows;
using System.Windows.Controls;

namespace WebGateTool
{
    public partial class ProxyCredentials : UserControl, IRegUIControl
    {
        public TabItem ParentTab
        {
            get; set;
        }

        private RegistryData m_data;

        /// <summary>
        /// RegistryData is a class, so this stores a reference to the caller's instance. Edits made
        /// here are seen by every other group box given the same object.
        /// </summary>
        public ProxyCredentials(RegistryData data)
        {
            m_data = data;
            InitializeComponent();
        }

        public override string ToString()
        {
            return "Proxy Credentials";
        }

        /// <summary>
        /// The tab header is ToString's text, so the two never differ.
        /// </summary>
        public string Header
        {
            get
            {
                return this.ToString();
            }
        }

        /// <summary>
        /// Copied without validation, as the web server credentials are.
        /// </summary>
        public void SaveToRegistry()
        {
            // An indeterminate check box, whose IsChecked is null, is saved as false.
            m_data.ProxyAlwaysAskCreds = (this.ProxyAlwaysAskCreds.IsChecked.HasValue && this.ProxyAlwaysAskCreds.IsChecked.Value);
            m_data.ProxyUserName = this.ProxyUserName.Text;
            m_data.ProxyPassword = this.ProxyPassword.Password;
            m_data.ProxyUserDomain = this.ProxyDomain.Text;
        }

        public void LoadFromRegistry()
        {
            this.ProxyUserName.Text = m_data.ProxyUserName;
            this.ProxyPassword.Password = m_data.ProxyPassword;
            this.ProxyDomain.Text = m_data.ProxyUserDomain;
            // IsChecked is a nullable bool, so the stored flag is wrapped; a loaded value is never
            // indeterminate.
            this.ProxyAlwaysAskCreds.IsChecked = new bool?(m_data.ProxyAlwaysAskCreds);
        }

        private void CheckBox_Changed(object sender, RoutedEventArgs e)
        {
            m_data.WasModified = true;
        }

        private void TextChanged(object sender, TextChangedEventArgs e)
        {
            m_data.WasModified = true;
        }

        private void PasswordChanged(object sender, RoutedEventArgs e)
        {
            m_data.WasModified = true;
        }
    }
}
