/*
 * Edits three general HTTP options kept in a RegistryData object. LoadFromRegistry copies the
 * timeout, compression and user-agent values into the controls, and SaveToRegistry copies them
 * back. Input handlers mark the data as modified.
 */
namespace WebGateTool {
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Input;
    
    
    public partial class GeneralHTTPSettings : System.Windows.Controls.UserControl, IRegUIControl {
        
        /// <summary>
        /// Supplied by the constructor; every load, save and WasModified update in this page goes
        /// through this object.
        /// </summary>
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
        
        public GeneralHTTPSettings(RegistryData data)
        {
            m_data = data;
            this.InitializeComponent();
        }
        
        public override string ToString()
        {
            return "General HTTP Settings";
        }
        
        public string Header { get { return ToString(); } }
        
        public void SaveToRegistry()
        {
            // A null (indeterminate) check box counts as false, because of the HasValue test.
            m_data.UserAgent = cbUseDefaultUserAgent.IsChecked.HasValue && cbUseDefaultUserAgent.IsChecked.Value;
            m_data.AcceptCompressedResponse = cbEnableHTTPCompression.IsChecked.HasValue && cbEnableHTTPCompression.IsChecked.Value;

            // Both flags above are already stored in m_data when this throws; only the timeout
            // keeps its old value. The exception carries the text box and parent tab along with
            // the message.
            if (string.IsNullOrEmpty(tConnectionTimeout.Text))
                throw new EmptyInputException("The connection timeout cannot be empty.", tConnectionTimeout, ParentTab);

            m_data.ConnectionTimeout = tConnectionTimeout.Text;
        }
        
        public void LoadFromRegistry()
        {
            tConnectionTimeout.Text = m_data.ConnectionTimeout;
            cbEnableHTTPCompression.IsChecked = m_data.AcceptCompressedResponse;
            cbUseDefaultUserAgent.IsChecked = m_data.UserAgent;
        }
        
        private void tConnectionTimeout_PreviewTextInput(object sender, System.Windows.Input.TextCompositionEventArgs e)
        {
            int iConnectionTimeout;

            // Each typed fragment must parse as an int on its own, so digits pass while letters,
            // spaces and a lone minus sign are blocked.
            if (!int.TryParse(e.Text, out iConnectionTimeout))
                e.Handled = true;
        }

        private void TextChanged(object sender, System.Windows.Controls.TextChangedEventArgs e)
        {
            m_data.WasModified = true;
        }

        private void Cb_OnClick(object sender, RoutedEventArgs e)
        {
            m_data.WasModified = true;
        }
    }
}
