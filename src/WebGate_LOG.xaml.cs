/*
 * A check box turns logging on or off and shows or hides its settings, and a text box holds the
 * log path, which can also be filled from a folder picker. LoadFromRegistry and SaveToRegistry
 * copy both values between the controls and the shared RegistryData, and each change marks the
 * data modified.
 */
using System.Windows;
using System.Windows.Controls;

namespace WebGateTool
{
    public partial class WebGateLog : UserControl, IRegUIControl
    {
        public TabItem ParentTab
        {
            get; set;
        }

        private RegistryData m_data;

        public WebGateLog(RegistryData data)
        {
            m_data = data;
            InitializeComponent();
        }


        private void CheckBox_Checked(object sender, RoutedEventArgs e)
        {
            this.WriteWebClietLogSettings.Visibility = Visibility.Visible;
            m_data.WasModified = true;
        }

        private void CheckBox_Unhecked(object sender, RoutedEventArgs e)
        {
            this.WriteWebClietLogSettings.Visibility = Visibility.Collapsed;
            m_data.WasModified = true;
        }

        public string Header
        {
            get
            {
                return this.ToString();
            }
        }

        public override string ToString()
        {
            return "WebClient Log";
        }

        public void SaveToRegistry()
        {
            // MakeLog is assigned before the check below. So when the check throws, MakeLog
            // already holds the new value while LogPath keeps its old one.
            m_data.MakeLog = (this.WriteWebClietLog.IsChecked.HasValue && this.WriteWebClietLog.IsChecked.Value);
            // An empty path is allowed only while logging is off; the exception carries the text
            // box and ParentTab.
            if (string.IsNullOrEmpty(this.WebGateLogPath.Text) && m_data.MakeLog)
            {
                throw new EmptyInputException("WebGate log path cannot be empty.", this.WebGateLogPath, this.ParentTab);
            }
            m_data.LogPath = this.WebGateLogPath.Text;
        }

        public void LoadFromRegistry()
        {
            this.WebGateLogPath.Text = m_data.LogPath;
            this.WriteWebClietLog.IsChecked = m_data.MakeLog;
        }

        private void Button_Click_1(object sender, RoutedEventArgs e)
        {
            using (System.Windows.Forms.FolderBrowserDialog folderBrowserDialog = new System.Windows.Forms.FolderBrowserDialog())
            {
                // The dialog opens at the current text, and the text changes only when the user
                // confirms with OK.
                folderBrowserDialog.SelectedPath = this.WebGateLogPath.Text;
                if (folderBrowserDialog.ShowDialog() == System.Windows.Forms.DialogResult.OK)
                {
                    this.WebGateLogPath.Text = folderBrowserDialog.SelectedPath;
                }
            }
        }

        private void WebGateLogPath_OnTextChanged(object sender, TextChangedEventArgs e)
        {
            m_data.WasModified = true;
        }
    }
}
