/*
 * Shows RegistryData.SslType as three radio buttons. LoadFromRegistry checks the button matching
 * the current value, SaveToRegistry writes back whichever button is checked, and checking any
 * button marks the shared data as modified.
 */
using System.Windows;
using System.Windows.Controls;

namespace WebGateTool
{
    public partial class QcchSslType : UserControl, IRegUIControl
    {
        public TabItem ParentTab
        {
            get; set;
        }

        private RegistryData m_data;

        public QcchSslType(RegistryData data)
        {
            m_data = data;
            InitializeComponent();
        }

        public override string ToString()
        {
            return "SSL Type";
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
            // Buttons are tested in the order Tls, Ssl3, Default. If none is checked, SslType
            // keeps its previous value.
            if (this.rbTls.IsChecked ?? false)
            {
                m_data.SslType = QcchSslTypes.Tls;
            }
            else if (this.rbSsl3.IsChecked ?? false)
            {
                m_data.SslType = QcchSslTypes.Ssl3;
            }
            else if (this.rbDefault.IsChecked ?? false)
            {
                m_data.SslType = QcchSslTypes.Default;
            }
        }

        public void LoadFromRegistry()
        {
            // A value other than these three leaves every button unchecked, so saving afterwards
            // keeps that value.
            this.rbTls.IsChecked = m_data.SslType == QcchSslTypes.Tls;
            this.rbSsl3.IsChecked = m_data.SslType == QcchSslTypes.Ssl3;
            this.rbDefault.IsChecked = m_data.SslType == QcchSslTypes.Default;
        }

        private void RadioButton_Checked(object sender, RoutedEventArgs e)
        {
            m_data.WasModified = true;
        }
    }
}
