/*
 * Copies the user name, password, domain and always-ask flag between the tab's controls and the
 * shared RegistryData, in LoadFromRegistry and SaveToRegistry. Its event handlers only mark the
 * data modified.
 */
using System.Windows;
using System.Windows.Controls;

namespace WebGateTool
{
    public partial class WebServerCredentials : UserControl, IRegUIControl
    {
        public TabItem ParentTab
        {
            get; set;
        }

        private RegistryData m_data;

        public WebServerCredentials(RegistryData data)
        {
            m_data = data;
            InitializeComponent();
        }

        public override string ToString()
        {
            return "Web Server Credentials";
        }

        public string Header
        {
            get
            {
                return this.ToString();
            }
        }

        public void SaveToRegistry()
        {
            // An indeterminate (null) check state is saved as false.
            m_data.IISAlwaysAskCreds = (this.WebServerAlwaysAskCreds.IsChecked.HasValue && this.WebServerAlwaysAskCreds.IsChecked.Value);
            m_data.IISUserName = this.WebServerUserName.Text;
            // The password is read from the Password property, because a password box exposes no
            // Text.
            m_data.IISPassword = this.WebServerPassword.Password;
            m_data.IISUserDomain = this.WebServerDomain.Text;
        }

        public void LoadFromRegistry()
        {
            this.WebServerUserName.Text = m_data.IISUserName;
            this.WebServerPassword.Password = m_data.IISPassword;
            this.WebServerDomain.Text = m_data.IISUserDomain;
            this.WebServerAlwaysAskCreds.IsChecked = m_data.IISAlwaysAskCreds;
        }

        private void WebServerAlwaysAskCreds_Unchecked(object sender, RoutedEventArgs e)
        {
            m_data.WasModified = true;
        }

        private void WebServerAlwaysAskCreds_Checked(object sender, RoutedEventArgs e)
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
