/*
 * Holds the WebGate settings in memory and moves them between the registry and the editing UI.
 * LoadData reads each value with a fallback default, the group boxes change the properties, and
 * SaveData writes them all back and clears WasModified. Most values live under the key given to
 * the constructor. The SSL type goes to a subkey of that key, the client log settings to a
 * separate fixed key, and each mode's client certificate to the key GetModePath picks. Proxy flags
 * and certificate slots sit in private fields so that their setters can apply the rules below.
 */
using System;
using System.IO;
using System.Security.Cryptography.X509Certificates;
using Microsoft.Win32;

namespace WebGateTool
{
    /// <summary>
    /// The WebGate settings that the tool edits. App's switch table sets these properties by
    /// name, so every PropertyName there must stay a public property here, of the type App gives it.
    /// </summary>
    public class RegistryData
    {
        /// <summary>
        /// Base for QcchPath and the mode paths, which append a subkey to it with Path.Combine.
        /// </summary>
        private string m_path;

        /// <summary>
        /// LoadData and SaveData use these fields directly. Outside callers go through the setters,
        /// which clear the other two flags when one is set to true.
        /// </summary>
        private bool m_useProxy;
        private bool m_useIEProxy;
        private bool m_bypassProxy;

        /// <summary>
        /// Indexed by WebGateModes.
        /// </summary>
        private X509Certificate[] m_certificates = new X509Certificate[3];
        /// <summary>
        /// Parallel to m_certificates and says whether each mode's certificate is in use. Both
        /// arrays have three slots, so every WebGateModes value cast to int must be 0, 1 or 2.
        /// </summary>
        private bool[] m_useCertificates = new bool[3];

        /// <param name="path">The WebGate settings key under HKEY_CURRENT_USER.</param>
        public RegistryData(string path)
        {
            m_path = path;
        }

        /// <summary>
        /// Not stored: App resets it after loading.
        /// </summary>
        public bool Silent { get; set; }

        /// <summary>
        /// Not stored: set by the group boxes on every edit and cleared by SaveData.
        /// </summary>
        public bool WasModified { get; set; }

        #region Proxy

        /// <summary>
        /// UseProxy, UseIEProxy and BypassProxy are one mode: turning one on turns the other two off.
        /// </summary>
        public bool UseProxy
        {
            get { return m_useProxy; }
            // Clearing first and then assigning leaves this flag true and the other two false.
            // Setting a flag to false clears only that flag, so after UseProxy = true, BypassProxy
            // = false still leaves UseProxy true.
            set
            {
                if (value)
                    ClearProxyMode();
                m_useProxy = value;
            }
        }

        public bool UseIEProxy
        {
            get { return m_useIEProxy; }
            set
            {
                if (value)
                    ClearProxyMode();
                m_useIEProxy = value;
            }
        }

        public bool BypassProxy
        {
            get { return m_bypassProxy; }
            set
            {
                if (value)
                    ClearProxyMode();
                m_bypassProxy = value;
            }
        }

        public string ProxyUrl { get; set; }

        /// <summary>
        /// Stored as a string but read back through GetRegIntValue and Convert.ToString, so the
        /// text is rebuilt from the number: "08080" comes back as "8080".
        /// </summary>
        public string ProxyPort { get; set; }

        public string ProxyUserName { get; set; }

        public string ProxyUserDomain { get; set; }

        public string ProxyPassword { get; set; }

        public bool ProxyAlwaysAskCreds { get; set; }

        #endregion

        #region Web server

        public string IISUserName { get; set; }

        public string IISUserDomain { get; set; }

        public string IISPassword { get; set; }

        public bool IISAlwaysAskCreds { get; set; }

        public string ConnectionTimeout { get; set; }

        public bool AcceptCompressedResponse { get; set; }

        public bool UserAgent { get; set; }

        public AddBasicAuthHeaderModes AddBasicAuthHeader { get; set; }

        public bool ForceAddBasicAuthHeader { get; set; }

        public QcchSslTypes SslType { get; set; }

        public bool ShouldFilterCertificates { get; set; }

        #endregion

        #region Client log

        public bool MakeLog { get; set; }

        public string LogPath { get; set; }

        #endregion

        #region Certificates

        /// <summary>
        /// These three properties index m_certificates by mode. Unlike the CertSN setters, setting
        /// one of them does not change the matching use flag.
        /// </summary>
        public X509Certificate CertificateForNotspecifyMode
        {
            get { return m_certificates[(int)WebGateModes.Notspecify]; }
            set { m_certificates[(int)WebGateModes.Notspecify] = value; }
        }

        public X509Certificate CertificateForInteractiveMode
        {
            get { return m_certificates[(int)WebGateModes.Interactive]; }
            set { m_certificates[(int)WebGateModes.Interactive] = value; }
        }

        public X509Certificate CertificateForNoninteractiveMode
        {
            get { return m_certificates[(int)WebGateModes.Noninteractive]; }
            set { m_certificates[(int)WebGateModes.Noninteractive] = value; }
        }

        public bool UseDefaultCertificate
        {
            get { return m_useCertificates[(int)WebGateModes.Notspecify]; }
            set { m_useCertificates[(int)WebGateModes.Notspecify] = value; }
        }

        public bool UseInteractiveCertificate
        {
            get { return m_useCertificates[(int)WebGateModes.Interactive]; }
            set { m_useCertificates[(int)WebGateModes.Interactive] = value; }
        }

        public bool UseNoninteractiveCertificate
        {
            get { return m_useCertificates[(int)WebGateModes.Noninteractive]; }
            set { m_useCertificates[(int)WebGateModes.Noninteractive] = value; }
        }

        /// <summary>
        /// The getter returns "" when the mode has no certificate. The setter looks the certificate
        /// up by serial number and updates both the slot and the use flag.
        /// </summary>
        public string CertSNForNotspecifyMode
        {
            get { return GetCertificateSerialNumber(WebGateModes.Notspecify); }
            set { SetCertificateBySerialNumber(WebGateModes.Notspecify, value); }
        }

        public string CertSNForInteractiveMode
        {
            get { return GetCertificateSerialNumber(WebGateModes.Interactive); }
            set { SetCertificateBySerialNumber(WebGateModes.Interactive, value); }
        }

        public string CertSNForNoninteractiveMode
        {
            get { return GetCertificateSerialNumber(WebGateModes.Noninteractive); }
            set { SetCertificateBySerialNumber(WebGateModes.Noninteractive, value); }
        }

        #endregion

        /// <summary>
        /// Fills every property from the registry and replaces whatever was set before. The proxy
        /// flags are read into the fields, not through the setters, so the stored combination is
        /// kept as it is; the setters would turn off earlier flags as later ones are read.
        /// </summary>
        public void LoadData()
        {
            m_useProxy = ConfigurationHelper.GetRegBoolValue(m_path, ConfigurationHelper.USE_PROXY, false);
            m_useIEProxy = ConfigurationHelper.GetRegBoolValue(m_path, ConfigurationHelper.USE_IE_PROXY, false);
            m_bypassProxy = ConfigurationHelper.GetRegBoolValue(m_path, ConfigurationHelper.BYPASS_PROXY, false);
            ProxyUrl = ConfigurationHelper.GetRegStrValue(m_path, ConfigurationHelper.PROXY_URL, ConfigurationHelper.DEFAULT_PROXY_URL);
            ProxyPort = Convert.ToString(ConfigurationHelper.GetRegIntValue(m_path, ConfigurationHelper.PROXY_PORT, ConfigurationHelper.DEFAULT_PROXY_PORT));
            ProxyUserName = ConfigurationHelper.GetRegStrValue(m_path, ConfigurationHelper.PROXY_USER_NAME);
            ProxyUserDomain = ConfigurationHelper.GetRegStrValue(m_path, ConfigurationHelper.PROXY_USER_DOMAIN);
            // Read back through the reverse of the transform SaveData applies, so the property
            // holds the password as typed.
            ProxyPassword = ConfigurationHelper.GetRegDeobfuscatedStrValue(m_path, ConfigurationHelper.PROXY_USER_PASSWORD);
            ProxyAlwaysAskCreds = ConfigurationHelper.GetRegBoolValue(m_path, ConfigurationHelper.OPEN_PROXY_DIALOG, false);

            IISUserName = ConfigurationHelper.GetRegStrValue(m_path, ConfigurationHelper.IIS_USER_NAME);
            IISUserDomain = ConfigurationHelper.GetRegStrValue(m_path, ConfigurationHelper.IIS_USER_DOMAIN);
            IISPassword = ConfigurationHelper.GetRegDeobfuscatedStrValue(m_path, ConfigurationHelper.IIS_USER_PASSWORD);
            IISAlwaysAskCreds = ConfigurationHelper.GetRegBoolValue(m_path, ConfigurationHelper.OPEN_IIS_DIALOG, false);

            ConnectionTimeout = ConfigurationHelper.GetRegStrValue(m_path, ConfigurationHelper.CONNECTION_TIMEOUT);
            AcceptCompressedResponse = ConfigurationHelper.GetRegBoolValue(m_path, ConfigurationHelper.ACCEPT_COMPRESSED_RESPONSE, false);
            // True only when the stored text equals USER_AGENT_ON exactly, since == is an ordinal,
            // case-sensitive comparison. An absent or different value gives false.
            UserAgent = ConfigurationHelper.USER_AGENT_ON == ConfigurationHelper.GetRegStrValue(m_path, ConfigurationHelper.USER_AGENT);

            AddBasicAuthHeaderModes addMode;
            // TryParseEnum accepts a name in any case or a defined number. Anything else, such as
            // the undefined "5", falls back to DoNotAdd.
            AddBasicAuthHeader = EnumUtils.TryParseEnum(ConfigurationHelper.GetRegStrValue(m_path, ConfigurationHelper.ADD_BASIC_AUTH_HEADER), out addMode)
                ? addMode : AddBasicAuthHeaderModes.DoNotAdd;
            ForceAddBasicAuthHeader = ConfigurationHelper.GetRegBoolValue(m_path, ConfigurationHelper.FORCE_ADD_BASIC_AUTH_HEADER, false);

            QcchSslTypes sslType;
            // Read from the QcchPath subkey, which is where SaveData writes it. An unknown name
            // such as "Tls13" gives Default.
            SslType = EnumUtils.TryParseEnum(ConfigurationHelper.GetRegStrValue(QcchPath, ConfigurationHelper.SSL_TYPE), out sslType)
                ? sslType : QcchSslTypes.Default;
            // Delegated to ConfigurationHelper with the base path; with nothing stored it yields
            // true.
            ShouldFilterCertificates = ConfigurationHelper.ShouldFilterCertificates(m_path);

            // The log settings live under the fixed WEB_CLNT_DEBUG_PATH key, which every instance
            // shares whatever its path. MakeLog is true only when the mask equals
            // CLIENT_LOG_ALL_VALUE, ignoring case.
            MakeLog = ConfigurationHelper.CLIENT_LOG_ALL_VALUE.Equals(
                ConfigurationHelper.GetRegStrValue(ConfigurationHelper.WEB_CLNT_DEBUG_PATH, ConfigurationHelper.CLIENT_LOG_MASK),
                StringComparison.InvariantCultureIgnoreCase);
            LogPath = ConfigurationHelper.GetRegStrValue(ConfigurationHelper.WEB_CLNT_DEBUG_PATH, ConfigurationHelper.CLIENT_LOG_PATH);

            // For each WebGateModes value, the use flag and the certificate are read from that
            // mode's own key; for Notspecify that key is the base path.
            foreach (WebGateModes mode in Enum.GetValues(typeof(WebGateModes)))
            {
                string modePath = GetModePath(mode);
                m_useCertificates[(int)mode] = ConfigurationHelper.GetRegBoolValue(modePath, ConfigurationHelper.USE_CLIENT_CERTIFICATE, false);
                m_certificates[(int)mode] = ConfigurationHelper.LoadCertificate(modePath);
            }
        }

        /// <summary>
        /// Writes every setting, changed or not. All values are stored as strings except the
        /// certificate serial numbers. WasModified is cleared only at the very end, so if any write
        /// throws it stays true.
        /// </summary>
        public void SaveData()
        {
            SaveBool(m_path, ConfigurationHelper.USE_PROXY, m_useProxy);
            SaveBool(m_path, ConfigurationHelper.USE_IE_PROXY, m_useIEProxy);
            SaveBool(m_path, ConfigurationHelper.BYPASS_PROXY, m_bypassProxy);
            SaveString(m_path, ConfigurationHelper.PROXY_URL, ProxyUrl);
            SaveString(m_path, ConfigurationHelper.PROXY_PORT, ProxyPort);
            SaveString(m_path, ConfigurationHelper.PROXY_USER_NAME, ProxyUserName);
            SaveString(m_path, ConfigurationHelper.PROXY_USER_DOMAIN, ProxyUserDomain);
            // Passwords are transformed before they are written, so the stored text differs from
            // the property. LoadData reverses the step.
            SaveString(m_path, ConfigurationHelper.PROXY_USER_PASSWORD, ConfigurationHelper.Obfuscate(ProxyPassword));
            SaveBool(m_path, ConfigurationHelper.OPEN_PROXY_DIALOG, ProxyAlwaysAskCreds);

            SaveString(m_path, ConfigurationHelper.IIS_USER_NAME, IISUserName);
            SaveString(m_path, ConfigurationHelper.IIS_USER_DOMAIN, IISUserDomain);
            SaveString(m_path, ConfigurationHelper.IIS_USER_PASSWORD, ConfigurationHelper.Obfuscate(IISPassword));
            SaveBool(m_path, ConfigurationHelper.OPEN_IIS_DIALOG, IISAlwaysAskCreds);

            SaveString(m_path, ConfigurationHelper.CONNECTION_TIMEOUT, ConnectionTimeout);
            SaveBool(m_path, ConfigurationHelper.ACCEPT_COMPRESSED_RESPONSE, AcceptCompressedResponse);
            // Saved as the same text LoadData compares against, so only true round-trips as
            // USER_AGENT_ON.
            SaveString(m_path, ConfigurationHelper.USER_AGENT, UserAgent ? ConfigurationHelper.USER_AGENT_ON : ConfigurationHelper.USER_AGENT_OFF);
            // Saved as the enum member's name, for example "Once", which TryParseEnum reads back
            // by name.
            SaveString(m_path, ConfigurationHelper.ADD_BASIC_AUTH_HEADER, AddBasicAuthHeader.ToString());
            SaveBool(m_path, ConfigurationHelper.FORCE_ADD_BASIC_AUTH_HEADER, ForceAddBasicAuthHeader);

            // The SSL type and the certificate filter flag both go to the QcchPath subkey.
            SaveString(QcchPath, ConfigurationHelper.SSL_TYPE, SslType.ToString());
            SaveBool(QcchPath, ConfigurationHelper.FILTER_CERTIFICATES, ShouldFilterCertificates);

            // The same mask goes to both the debug value and the mask value, and the log style is
            // reset to its default on every save. For example, MakeLog true writes "ALL" to both.
            string logMask = MakeLog ? ConfigurationHelper.CLIENT_LOG_ALL_VALUE : ConfigurationHelper.CLIENT_LOG_NONE_VALUE;
            SaveString(ConfigurationHelper.WEB_CLNT_DEBUG_PATH, ConfigurationHelper.CLIENT_LOG_DEBUG, logMask);
            SaveString(ConfigurationHelper.WEB_CLNT_DEBUG_PATH, ConfigurationHelper.CLIENT_LOG_MASK, logMask);
            SaveString(ConfigurationHelper.WEB_CLNT_DEBUG_PATH, ConfigurationHelper.CLIENT_LOG_STYLE, ConfigurationHelper.CLIENT_LOG_STYLE_DEFAULT_VALUE);
            SaveString(ConfigurationHelper.WEB_CLNT_DEBUG_PATH, ConfigurationHelper.CLIENT_LOG_PATH, LogPath);

            // The use flag is written for every mode. The serial number is written as raw bytes
            // when a certificate is set and deleted when none is, so clearing a certificate also
            // removes it from the registry.
            foreach (WebGateModes mode in Enum.GetValues(typeof(WebGateModes)))
            {
                string modePath = GetModePath(mode);
                X509Certificate certificate = m_certificates[(int)mode];
                SaveBool(modePath, ConfigurationHelper.USE_CLIENT_CERTIFICATE, m_useCertificates[(int)mode]);
                // LoadCertificate reverses these bytes back into the serial number's text.
                if (certificate != null)
                    ConfigurationHelper.SetValue(modePath, ConfigurationHelper.CERTIFICATE_SERIAL_NUM, certificate.GetSerialNumber(), RegistryValueKind.Binary);
                else
                    ConfigurationHelper.DeleteValue(modePath, ConfigurationHelper.CERTIFICATE_SERIAL_NUM);
            }

            WasModified = false;
        }

        /// <summary>
        /// Subkey of the base path that holds the SSL type and the certificate filter flag.
        /// </summary>
        private string QcchPath
        {
            get { return Path.Combine(m_path, ConfigurationHelper.QCCH_SETTINGS_SUBPATH); }
        }

        /// <summary>
        /// Interactive and Noninteractive each get their own subkey. Notspecify, and any other
        /// value, uses the base path itself.
        /// </summary>
        private string GetModePath(WebGateModes mode)
        {
            switch (mode)
            {
                case WebGateModes.Interactive:
                    return Path.Combine(m_path, ConfigurationHelper.INTERACTIVE_SETTINGS_SUBPATH);
                case WebGateModes.Noninteractive:
                    return Path.Combine(m_path, ConfigurationHelper.NONINTERACTIVE_SETTINGS_SUBPATH);
                default:
                    return m_path;
            }
        }

        /// <summary>
        /// The proxy setters call this before they assign, so the flag being set to true ends up as
        /// the only one on.
        /// </summary>
        private void ClearProxyMode()
        {
            m_useProxy = false;
            m_useIEProxy = false;
            m_bypassProxy = false;
        }

        private string GetCertificateSerialNumber(WebGateModes mode)
        {
            X509Certificate certificate = m_certificates[(int)mode];
            return (certificate == null) ? string.Empty : certificate.GetSerialNumberString();
        }

        /// <summary>
        /// An empty serial number clears the mode's certificate and turns the mode off; an unknown
        /// one throws.
        /// </summary>
        private void SetCertificateBySerialNumber(WebGateModes mode, string serialNumber)
        {
            X509Certificate certificate = null;
            if (!string.IsNullOrEmpty(serialNumber))
            {
                // When several certificates share the serial number, only the first match is used.
                X509Certificate2Collection found = CertLib.FindCertificatesBySerialNumber(serialNumber, false);
                // The message names the serial number in quotes. When the setter is called through
                // PropertyInfo.SetValue, this exception arrives wrapped in a
                // TargetInvocationException.
                if (found.Count == 0)
                    throw new Exception(string.Format("The certificate with serial number \"{0}\" is not found.", serialNumber));
                certificate = found[0];
            }
            m_certificates[(int)mode] = certificate;
            // A found certificate switches its mode on at once, so no separate use switch is
            // needed.
            m_useCertificates[(int)mode] = (certificate != null);
        }

        /// <summary>
        /// Every setting, flags included, is stored as a REG_SZ string value.
        /// </summary>
        private static void SaveString(string path, string key, string value)
        {
            ConfigurationHelper.SetValue(path, key, value, RegistryValueKind.String);
        }

        /// <summary>
        /// Flags are written as ON or OFF text, which GetRegBoolValue reads back as the same bool.
        /// </summary>
        private static void SaveBool(string path, string key, bool value)
        {
            SaveString(path, key, value ? ConfigurationHelper.ON : ConfigurationHelper.OFF);
        }
    }
}
