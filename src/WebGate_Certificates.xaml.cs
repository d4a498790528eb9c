/*
 * Binds three client certificate slots of the shared RegistryData (NotSpecify, Interactive and
 * NonInteractive) to a check box, a text block and a settings grid each. LoadFromRegistry pushes
 * the stored certificates and use flags into the controls. The select handlers write a picked
 * certificate into the data at once, while SaveToRegistry later writes only the three use flags. A
 * flag is saved as true only when its slot holds a certificate, and user changes set WasModified.
 */
using System.Windows;
using System.Windows.Controls;

namespace WebGateTool
{
    public partial class WebGateCertificates : UserControl, IRegUIControl
    {

        /// <summary>
        /// Placeholder that PerformUpdateUI shows for a slot that has no certificate.
        /// </summary>
        private const string DEFAULT_MESSAGE = "Please select the certificate.";

        public TabItem ParentTab
        {
            get; set;
        }

        /// <summary>
        /// Set by the constructor; the control reads and writes this object directly instead of
        /// keeping its own copy.
        /// </summary>
        private RegistryData m_data;

        public WebGateCertificates(RegistryData data)
        {
            m_data = data;
            InitializeComponent();
        }

        public override string ToString()
        {
            return "WebClient certificates";
        }

        /// <summary>
        /// Shows the settings grid of the box whose Name matches, and ignores any other name. Like
        /// the unchecked handler, it marks the data modified for every box.
        /// </summary>
        private void CheckBox_Checked(object sender, RoutedEventArgs e)
        {
            CheckBox checkBox = (CheckBox)sender;
            m_data.WasModified = true;
            string name;
            if ((name = checkBox.Name) != null)
            {
                if (!(name == "cbNotSpecify"))
                {
                    if (!(name == "cbInteractive"))
                    {
                        if (!(name == "cbNonInteractive"))
                        {
                            return;
                        }
                        this.GridNonInteractive.Visibility = Visibility.Visible;
                        return;
                    }
                    else
                    {
                        this.GridInteractive.Visibility = Visibility.Visible;
                        return;
                    }
                }
                else
                {
                    this.GridNotSpecify.Visibility = Visibility.Visible;
                    return;
                }
            }
        }

        /// <summary>
        /// Mirrors CheckBox_Checked by collapsing the matching grid. WasModified is set last, after
        /// the name tests, for any box.
        /// </summary>
        private void CheckBox_Unhecked(object sender, RoutedEventArgs e)
        {
            CheckBox checkBox = (CheckBox)sender;
            string name;
            if ((name = checkBox.Name) != null)
            {
                if (!(name == "cbNotSpecify"))
                {
                    if (!(name == "cbInteractive"))
                    {
                        if (name == "cbNonInteractive")
                        {
                            this.GridNonInteractive.Visibility = Visibility.Collapsed;
                        }
                    }
                    else
                    {
                        this.GridInteractive.Visibility = Visibility.Collapsed;
                    }
                }
                else
                {
                    this.GridNotSpecify.Visibility = Visibility.Collapsed;
                }
            }
            m_data.WasModified = true;
        }

        /// <summary>
        /// A slot's display text is the certificate's Subject; with no certificate it is an empty
        /// string.
        /// </summary>
        private string GetDataFromCert(System.Security.Cryptography.X509Certificates.X509Certificate cert)
        {
            if (cert == null)
            {
                return string.Empty;
            }
            return string.Format("{0}", cert.Subject);
        }

        /// <summary>
        /// Opens the certificate picker for the current user. A null result still marks the data
        /// modified and is returned. The caller then keeps its stored certificate, as the text
        /// block keeps its previous text.
        /// </summary>
        private System.Security.Cryptography.X509Certificates.X509Certificate PerformSelectCertificate(TextBlock tbForResult)
        {
            // ShouldFilterCertificates is read from the data at click time, so the picker uses
            // whatever value the data holds then.
            System.Security.Cryptography.X509Certificates.X509Certificate clientCertificatesFromInteractiveUser = CertLib.GetClientCertificatesFromInteractiveUser(m_data.ShouldFilterCertificates);
            if (clientCertificatesFromInteractiveUser != null)
            {
                tbForResult.Text = GetDataFromCert(clientCertificatesFromInteractiveUser);
            }
            m_data.WasModified = true;

            return clientCertificatesFromInteractiveUser;
        }

        private void SelectNotSpecifyCertificate(object sender, RoutedEventArgs e)
        {
            // The certificate goes into the data immediately, without waiting for SaveToRegistry.
            m_data.CertificateForNotspecifyMode = PerformSelectCertificate(this.tbNotSpecify) ?? m_data.CertificateForNotspecifyMode;
        }

        private void SelectInteractiveCertificate(object sender, RoutedEventArgs e)
        {
            m_data.CertificateForInteractiveMode = PerformSelectCertificate(this.tbInteractive) ?? m_data.CertificateForInteractiveMode;
        }

        private void SelectNotInteractiveCertificate(object sender, RoutedEventArgs e)
        {
            m_data.CertificateForNoninteractiveMode = PerformSelectCertificate(this.tbNonInteractive) ?? m_data.CertificateForNoninteractiveMode;
        }

        public string Header
        {
            get
            {
                return ToString();
            }
        }

        /// <summary>
        /// A slot without a certificate has its box unchecked here, so its flag is saved as false
        /// even if the user ticked it. A null IsChecked also counts as false.
        /// </summary>
        private bool IsActive(CheckBox cb, System.Security.Cryptography.X509Certificates.X509Certificate cert)
        {
            if (cert == null)
            {
                cb.IsChecked = false;
            }
            return cb.IsChecked ?? false;
        }

        /// <summary>
        /// Writes only the three use flags, because the certificates were stored when they were
        /// picked. A ticked box with a stored certificate saves true; a ticked box with no
        /// certificate saves false and is unticked.
        /// </summary>
        public void SaveToRegistry()
        {
            m_data.UseDefaultCertificate = IsActive(this.cbNotSpecify, m_data.CertificateForNotspecifyMode);
            m_data.UseInteractiveCertificate = IsActive(this.cbInteractive, m_data.CertificateForInteractiveMode);
            m_data.UseNoninteractiveCertificate = IsActive(this.cbNonInteractive, m_data.CertificateForNoninteractiveMode);
        }

        /// <summary>
        /// With a certificate, the box follows the stored flag and the text shows the Subject.
        /// Without one, the box is cleared and the placeholder is shown, whatever the flag says.
        /// </summary>
        private void PerformUpdateUI(CheckBox cb, TextBlock tb, System.Security.Cryptography.X509Certificates.X509Certificate cert, bool useFlag)
        {
            if (cert != null)
            {
                cb.IsChecked = useFlag;
                tb.Text = GetDataFromCert(cert);
                return;
            }
            cb.IsChecked = false;
            tb.Text = DEFAULT_MESSAGE;
        }

        public void LoadFromRegistry()
        {
            PerformUpdateUI(this.cbNotSpecify, this.tbNotSpecify, m_data.CertificateForNotspecifyMode, m_data.UseDefaultCertificate);
            PerformUpdateUI(this.cbInteractive, this.tbInteractive, m_data.CertificateForInteractiveMode, m_data.UseInteractiveCertificate);
            PerformUpdateUI(this.cbNonInteractive, this.tbNonInteractive, m_data.CertificateForNoninteractiveMode, m_data.UseNoninteractiveCertificate);
        }
    }
}
