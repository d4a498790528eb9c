/*
 * Maps the Basic authentication header setting to a check box and two radio buttons. The check box
 * chooses between Once and DoNotAdd. The radio pair is shown only while the box is checked and
 * sets ForceAddBasicAuthHeader. Loading sets the controls from RegistryData; checking or
 * unchecking the box changes radio visibility and marks the data modified.
 */
namespace WebGateTool {
    using System.Windows;
    using System.Windows.Controls;
    
    
    public partial class Headers : System.Windows.Controls.UserControl, IRegUIControl {
        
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
        
        public Headers(RegistryData data)
        {
            m_data = data;
            this.InitializeComponent();
        }
        
        public override string ToString()
        {
            return "Headers";
        }
        
        public string Header { get { return ToString(); } }
        
        public void SaveToRegistry()
        {
            // LoadFromRegistry leaves the box null for a mode other than Once or DoNotAdd. In that
            // case neither value is written here, so the stored mode stays as it was loaded.
            if (cbAddBasicAuthHeader.IsChecked != null)
            {
                m_data.AddBasicAuthHeader = cbAddBasicAuthHeader.IsChecked.Value ? AddBasicAuthHeaderModes.Once : AddBasicAuthHeaderModes.DoNotAdd;
                // This is read even when the box is unchecked and the radios are collapsed, so the
                // force flag keeps whatever the hidden radio held.
                m_data.ForceAddBasicAuthHeader = rbG1Add.IsChecked ?? false;
            }
        }
        
        public void LoadFromRegistry()
        {
            switch (m_data.AddBasicAuthHeader)
            {
                case AddBasicAuthHeaderModes.Once:
                    // The check box is set before the radios. If this raises
                    // cbAddBasicAuthHeader_Checked, the stored force flag set below replaces the
                    // do-not-add default that handler selects.
                    cbAddBasicAuthHeader.IsChecked = true;
                    rbG1Add.Visibility = Visibility.Visible;
                    rbG1DoNotAdd.Visibility = Visibility.Visible;
                    rbG1Add.IsChecked = m_data.ForceAddBasicAuthHeader;
                    rbG1DoNotAdd.IsChecked = !m_data.ForceAddBasicAuthHeader;
                    break;
                case AddBasicAuthHeaderModes.DoNotAdd:
                    cbAddBasicAuthHeader.IsChecked = false;
                    rbG1Add.Visibility = Visibility.Collapsed;
                    rbG1DoNotAdd.Visibility = Visibility.Collapsed;
                    break;
                default:
                    cbAddBasicAuthHeader.IsChecked = null;
                    rbG1Add.Visibility = Visibility.Collapsed;
                    rbG1DoNotAdd.Visibility = Visibility.Collapsed;
                    break;
            }
        }
        
        private void cbAddBasicAuthHeader_Checked(object sender, RoutedEventArgs e)
        {
            m_data.WasModified = true;
            rbG1Add.Visibility = Visibility.Visible;
            rbG1DoNotAdd.Visibility = Visibility.Visible;
            // Checking the box again starts with the do-not-force option selected.
            rbG1DoNotAdd.IsChecked = true;
        }
        
        private void cbAddBasicAuthHeader_Unchecked(object sender, RoutedEventArgs e)
        {
            m_data.WasModified = true;
            rbG1Add.Visibility = Visibility.Collapsed;
            rbG1DoNotAdd.Visibility = Visibility.Collapsed;
        }
        
        private void RadioButton_Checked(object sender, RoutedEventArgs e)
        {
            m_data.WasModified = true;
        }
    }
}
