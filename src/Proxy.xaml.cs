/*
 * Edits proxy settings in a RegistryData object through three radio buttons (UseProxy, UseIEProxy,
 * BypassProxy) plus URL and port boxes. The ProxySettings panel is shown only while UseProxy is
 * checked. SaveToRegistry checks the URL and port only for UseProxy, then writes the chosen mode
 * flag and both text values. Every input handler marks the data modified.
 */
namespace WebGateTool {
    using System;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Input;
    
    
    public partial class Proxy : System.Windows.Controls.UserControl, IRegUIControl {
        
        private RegistryData m_data;
        
        /// <summary>
        /// Gets or sets the parent tab.
        /// </summary>
        /// <value>The parent tab.</value>
        public System.Windows.Controls.TabItem ParentTab
        {
            get;
            set;
        }
        
        public Proxy(RegistryData data)
        {
            m_data = data;
            this.InitializeComponent();
        }
        
        public override string ToString()
        {
            return "Proxy";
        }
        
        private void CheckBox_Checked(object sender, RoutedEventArgs e)
        {
            // The cast makes any sender that is not a RadioButton throw. The switch matches on the
            // control's Name, so renaming UseProxy in markup stops this handler from toggling the
            // panel.
            RadioButton rbSender = (RadioButton)sender;
            switch (rbSender.Name)
            {
                case "UseProxy":
                    ProxySettings.Visibility = System.Windows.Visibility.Visible;
                    break;
                case "UseIEProxy":
                case "BypassProxy":
                    break;
            }
            m_data.WasModified = true;
        }
        
        private void CheckBox_Unhecked(object sender, RoutedEventArgs e)
        {
            RadioButton rbSender = (RadioButton)sender;
            switch (rbSender.Name)
            {
                case "UseProxy":
                    ProxySettings.Visibility = System.Windows.Visibility.Collapsed;
                    break;
                case "UseIEProxy":
                case "BypassProxy":
                    break;
            }
            m_data.WasModified = true;
        }
        
        public string Header { get { return ToString(); } }
        
        public void SaveToRegistry()
        {
            if (UseProxy.IsChecked ?? false)
            {
                if (string.IsNullOrEmpty(ProxyUrl.Text))
                    throw new EmptyInputException("The proxy url cannot be empty.", ProxyUrl, ParentTab);

                ushort iProxyPort;
                // The port must parse as a 16-bit unsigned value: 8080 or 65535 pass, while 70000,
                // negative or empty text throws.
                if(!UInt16.TryParse(ProxyPort.Text, out iProxyPort))
                    throw new EmptyInputException("The value of proxy port is incorrect.", ProxyPort, ParentTab);

                m_data.UseProxy = true;
            }
            else if (UseIEProxy.IsChecked ?? false)
            {
                // Only one mode flag is written per save. If more than one button reads checked,
                // the if-else order picks the mode.
                m_data.UseIEProxy = true;
            }
            else if (BypassProxy.IsChecked ?? false)
            {
                m_data.BypassProxy = true;
            }

            // URL and port text are stored in every mode, and are not validated when UseProxy is
            // off.
            m_data.ProxyUrl = ProxyUrl.Text;
            m_data.ProxyPort = ProxyPort.Text;
        }
        
        public void LoadFromRegistry()
        {
            UseProxy.IsChecked = m_data.UseProxy;
            UseIEProxy.IsChecked = m_data.UseIEProxy;
            BypassProxy.IsChecked = m_data.BypassProxy;
            ProxyPort.Text = m_data.ProxyPort;
            ProxyUrl.Text = m_data.ProxyUrl;
        }
        
        private void ProxyPort_PreviewTextInput(object sender, System.Windows.Input.TextCompositionEventArgs e)
        {
            int iProxyPort;

            // Each keystroke must parse as an int on its own, so digits pass while letters and a
            // bare minus sign are blocked. A port above 65535 can still be typed and is only
            // caught by SaveToRegistry.
            if (!int.TryParse(e.Text, out iProxyPort))
                e.Handled = true;
        }

        private void TextChanged(object sender, System.Windows.Controls.TextChangedEventArgs e)
        {
            m_data.WasModified = true;
        }
    }
}
