using System;
using System.IO;
using System.Linq;
using System.Security.Cryptography.X509Certificates;
using Microsoft.Win32;
using Microsoft.VisualBasic;
using WebGateTool;
using System.Net;
using System.Windows.Forms;

namespace WebGateTool
{
    /// <summary>
    /// Writes go to HKEY_CURRENT_USER, and reads fall back to HKEY_LOCAL_MACHINE. Boolean settings
    /// are stored as the strings ON and OFF.
    /// </summary>
    internal class ConfigurationHelper
    {
        public const string ON = "Y";
        public const string OFF = "N";
        public const string DOMAIN_USER_FORMAT_STR = @"{0}\{1}";
        public const string DEFAULT_PROXY_URL = "localhost";
        public const int DEFAULT_PROXY_PORT = 7777;
        public const string WEB_CLNT_DEBUG_PATH = @"Software\Mercury Interactive\TestDirector\WEB_CLNT_DEBUG";
        public const string WEBGATE_SETTINGS_PATH = @"Software\Mercury Interactive\TestDirector\WEB";

        public const string QCCH_SETTINGS_SUBPATH = "QCCH";
        public const string INTERACTIVE_SETTINGS_SUBPATH = "InteractiveMode";
        public const string NONINTERACTIVE_SETTINGS_SUBPATH = "NonInteractiveMode";

        // obfuscation token
        public const string OBFUSCATE_TOKEN = "<OBFUSCATION_TOKEN>";

        //  General
        public const string SSL_TYPE = "SslType";
        public const string ADD_BASIC_AUTH_HEADER = "AddBasicAuthHeader";
        public const string FORCE_ADD_BASIC_AUTH_HEADER = "ForceAddBasicAuthHeader";

        //  Proxy
        public const string PROXY_URL = "Proxy";
        public const string PROXY_PORT = "ProxyPort";
        public const string USE_PROXY = "UseQTProxy";
        public const string USE_IE_PROXY = "UseIEProxy";
        public const string BYPASS_PROXY = "ByPathProxy";// NOTE: this is misspelled, but should be one of those in production and can't change, because there are places that assume this
        public const string PROXY_USER_NAME = "ProxyAuthUser";
        public const string PROXY_USER_DOMAIN = "ProxyDomain";
        public const string PROXY_USER_PASSWORD = "ProxyAuthPswrd";
        public const string OPEN_PROXY_DIALOG = "OpenProxyDialog";

        //  Authentication
        public const string IIS_USER_NAME = "IISAuthUser";
        public const string IIS_USER_DOMAIN = "IISDomain";
        public const string IIS_USER_PASSWORD = "IISAuthPswrd";
        public const string OPEN_IIS_DIALOG = "OpenIISDialog";
        public const string CERTIFICATE_SERIAL_NUM = "CertificateSerialNumber";
        public const string CERTIFICATE_ISSUER = "CertificateIssuer";
        public const string CERTIFICATE_SUBJECT = "CertificateSubject";
        public const string USE_CLIENT_CERTIFICATE = "UseClientCertification";
        public const string FILTER_CERTIFICATES = "FilterCertificates";

        //  General HTTP setting
        public const string CONNECTION_TIMEOUT = "CONNECTION_TIMEOUT";
        public const string ACCEPT_COMPRESSED_RESPONSE = "AcceptCompressedResponse";
        public const string USER_AGENT = "USER_AGENT";
        public const string USER_AGENT_OFF = "0";
        public const string USER_AGENT_ON = "1";
        public const string CLIENT_LOG_PATH = "PATH";

        // Client Log settings
        public const string CLIENT_LOG_DEBUG = "DEBUG";
        public const string CLIENT_LOG_MASK = "MASK";
        public const string CLIENT_LOG_STYLE = "STYLE";
        public const string CLIENT_LOG_NONE_VALUE = "None";
        public const string CLIENT_LOG_ALL_VALUE = "ALL";
        public const string CLIENT_LOG_STYLE_DEFAULT_VALUE = "HTML";

        /// <summary>
        /// Deletes a value from registry if key exists.
        /// </summary>
        /// <param name="path"></param>
        /// <param name="key"></param>
        public static void DeleteValue(string path, string key)
        {
            // A missing key or a missing value is a no-op, and nothing is created.
            using (RegistryKey tempKey = Registry.CurrentUser.OpenSubKey(path, true))
            {
                if (tempKey != null)
                    tempKey.DeleteValue(key, false);
            }
        }

        /// <summary>
        /// Creates key and sets value in it.
        /// </summary>
        /// <param name="path"></param>
        /// <param name="key"></param>
        /// <param name="value"></param>
        /// <param name="valueKind"></param>
        public static void SetValue(string path, string key, object value, RegistryValueKind valueKind)
        {
            // Registry.SetValue needs the full path including the root name, and it creates the
            // key if it does not exist.
            string strBaseRegKey = Registry.CurrentUser.Name + "\\" + path;
            Registry.SetValue(strBaseRegKey, key, value, valueKind);
        }

        /// <summary>
        /// Looks key up in both HKEY_CURRENT_USER and HKEY_LOCAL_MACHINE.
        /// Returns defaultValue if none found.
        /// </summary>
        /// <param name="path"></param>
        /// <param name="key"></param>
        /// <param name="defaultValue"></param>
        /// <returns></returns>
        public static object GetValue(string path, string key, object defaultValue)
        {
            // The fallback works per value, not per key: a current-user key that exists but lacks
            // the value still falls back to local machine.
            using (RegistryKey settingsCu = Registry.CurrentUser.OpenSubKey(path, false))
            {
                if (settingsCu != null)
                {
                    object value = settingsCu.GetValue(key);
                    if (value != null)
                        return value;
                }
            }

            using (RegistryKey settingsLm = Registry.LocalMachine.OpenSubKey(path, false))
            {
                // If the local-machine key exists but lacks the value, its GetValue returns
                // defaultValue.
                if (settingsLm != null)
                    return settingsLm.GetValue(key, defaultValue);
            }

            return defaultValue;
        }

        public static string GetRegStrValue(string path, string key, string defaultValue)
        {
            // Non-string values such as DWORD or binary fail the cast and yield defaultValue, the
            // same as an empty string does.
            string strResult = GetValue(path, key, defaultValue) as string;
            return (string.IsNullOrEmpty(strResult)) ? defaultValue : strResult;
        }

        public static string GetRegStrValue(string path, string key)
        {
            return GetRegStrValue(path, key, string.Empty);
        }

        /// <summary>
        /// Reads the provided value from registry as a boolean. If the value does not exist,
        /// returns the defaultValue parameter.
        /// </summary>
        /// <param name="path">The current path to registry key.</param>
        /// <param name="key">The value to read.</param>
        /// <param name="defaultValue">Value to return if the value doesn't exist.</param>
        /// <returns></returns>
        public static bool GetRegBoolValue(string path, string key, bool defaultValue)
        {
            string strResult = GetRegStrValue(path, key, String.Empty);

            // Only "Y", in any case, counts as true. Any other non-empty text, such as "yes" or
            // "1", gives false rather than the default.
            return string.IsNullOrEmpty(strResult) ? defaultValue :
                                                     ("Y".Equals(strResult, StringComparison.InvariantCultureIgnoreCase));
        }

        /// <summary>
        /// Reads the provided value from registry as an integer. If the value does not exist or its value cannot be converted
        /// to an integer, returns the defaultValue parameter.
        /// </summary>
        /// <param name="path">The current path to registry key.</param>
        /// <param name="key">The value to read.</param>
        /// <param name="defaultValue">Value to return if the value doesn't exist.</param>
        /// <returns></returns>
        public static int GetRegIntValue(string path, string key, int defaultValue)
        {
            // This reads through the string reader, so a value stored as a DWORD returns
            // defaultValue. Only numeric text such as "30" parses.
            string strResult = GetRegStrValue(path, key);

            int iResult;
            if (!String.IsNullOrEmpty(strResult) && int.TryParse(strResult, out iResult))
                return iResult;

            return defaultValue;
        }

        /// <summary>
        /// Specialized function to retrieve byte array from registry, as string values in VB WebGateSetup.vbp are stored
        /// as byte arrays in registry (without the zero termination char). Our current scenario does not allow elimination
        /// of this behavior (we have to save settings in the form that QCP6 understands).
        /// </summary>
        /// <param name="path">The current path to registry key.</param>
        /// <param name="key">The value to read.</param>
        /// <returns></returns>
        public static byte[] GetRegByteArrayValue(string path, string key)
        {
            // Returns null when the value is absent, because the string default fails the cast, or
            // when it is not binary. Callers must check for null.
            return GetValue(path, key, string.Empty) as byte[];
        }

        /// <summary>
        /// Reads a registry value stored as obfuscated string. Returns an empty string if the key does not exist or the value is not
        /// present. Throws exception if the value is of a different type.
        /// </summary>
        /// <param name="path"></param>
        /// <param name="key"></param>
        /// <returns></returns>
        public static string GetRegDeobfuscatedStrValue(string path, string key)
        {
            string strValue = GetRegStrValue(path, key);
            return Deobfuscate(strValue);
        }

        public static string Deobfuscate(string value)
        {
            if (string.IsNullOrEmpty(value))
                return string.Empty;

            byte[] aByte = System.Text.Encoding.Default.GetBytes(value);
            char[] aChar = new char[aByte.Length];

            int j = 0;
            int endIndex = aByte.Length - 1;

            for (int i = 0; i < endIndex; i++)
            {
                char c;
                if (j == OBFUSCATE_TOKEN.Length - 1)
                {
                    c = (char)aByte[i];
                }
                else
                {
                    c = (char)(Strings.AscW((char)aByte[i]) - OBFUSCATE_TOKEN[j]);
                }
                aChar[i] = c;
                j++;
                if (j == OBFUSCATE_TOKEN.Length) j = 0;
            }
            // The last byte is never transformed in either direction, so a one-byte input comes
            // back unchanged.
            aChar[endIndex] = (char)aByte[endIndex];

            return new string(aChar);
        }

        public static string Obfuscate(string value)
        {
            if (string.IsNullOrEmpty(value))
                return string.Empty;

            byte[] aByte = System.Text.Encoding.UTF8.GetBytes(value);
            byte[] newByte = new byte[aByte.Length];
            int j = 0;
            int endIndex = aByte.Length - 1;

            for (int i = 0; i < endIndex; i++)
            {
                int intAsc;

                if (j == OBFUSCATE_TOKEN.Length - 1)
                    intAsc = aByte[i];
                else
                {
                    var c = Strings.AscW((char)aByte[i]);
                    intAsc = c + OBFUSCATE_TOKEN[j];
                }

                // Keeps only the low 8 bits, so a sum of 200 + 100 = 300 is stored as 44.
                newByte[i] = (byte)(intAsc & 0xff);
                j++;
                if (j == OBFUSCATE_TOKEN.Length) j = 0;

            }
            newByte[endIndex] = aByte[endIndex];

            return System.Text.Encoding.Default.GetString(newByte);
        }

        /// <summary>
        /// Converts the provided byte array to the string representation of hex digits separated by single spaces.s
        /// The byte array is Reversed, because that's how this information is stored in the registry.
        /// </summary>
        /// <param name="ba"></param>
        /// <returns></returns>
        public static String ByteArrayReversedToString(byte[] ba)
        {
            // Reversal undoes the byte order used in the registry. For example, {0x01, 0xAB, 0x0F}
            // becomes "0F AB 01".
            byte[] reversedBa = ba.Reverse().ToArray<byte>();
            var r = BitConverter.ToString(reversedBa);
            return r.Replace("-", " "); // QCP is expecting values separated by spaces
        }

        /// <summary>
        /// Loads the certificate from general WebGate settings. Returns null, if there is no such certificate
        /// available on the local machine, the serial number string is not in the right format or if the
        /// client certificate authentication is turned off.
        /// </summary>
        /// <returns></returns>
        public static X509Certificate LoadCertificate(string path)
        {
            // check if we should load the certificate at all
            bool useClientCert = ConfigurationHelper.GetRegBoolValue(path, USE_CLIENT_CERTIFICATE, false);
            // The default is false, so no certificate is looked up unless the flag is set.
            if (!useClientCert)
                return null;

            byte[] baSerialNumber = ConfigurationHelper.GetRegByteArrayValue(path, CERTIFICATE_SERIAL_NUM);
            if (baSerialNumber == null || baSerialNumber.Count() == 0)
                return null;

            // got the certificate settings
            // WebGate stores them in registry as binary values, but in fact they are ASCII strings (separatated by a space char)
            string strSerialNumber = ByteArrayReversedToString(baSerialNumber);

            // validOnly is false, so an expired certificate with the stored serial is still
            // returned. If several certificates match, the first one wins.
            var certificateCollection = CertLib.FindCertificatesBySerialNumber(strSerialNumber, false);
            return certificateCollection.Count > 0 ? certificateCollection[0] : null;
        }

        /// <summary>
        /// Checks if the certificates should be filtered (only Windows Login Certificates displayed)
        /// </summary>
        /// <returns></returns>
        public static bool ShouldFilterCertificates(string path)
        {
            string settingsPath = Path.Combine(path, QCCH_SETTINGS_SUBPATH);
            // The default is true, so filtering stays on unless the value is set to something
            // other than "Y".
            return ConfigurationHelper.GetRegBoolValue(settingsPath, FILTER_CERTIFICATES, true);
        }

        /// <summary>
        /// Parses the SslType element and returns the appropriate security protocols. Returns the system default if not set.
        /// </summary>
        /// <param name="path"></param>
        /// <returns></returns>
        public SecurityProtocolType LoadSecurityNetworkProtocolType(string path)
        {
            string settingsPath = Path.Combine(path, QCCH_SETTINGS_SUBPATH);
            SecurityProtocolType value;
            var sslType = ConfigurationHelper.GetRegStrValue(settingsPath, SSL_TYPE);
            // Enum names parse case-insensitively, including comma lists like "Tls11, Tls12", and
            // numeric text is accepted as a raw value. An empty or unparsable value falls back to
            // SystemDefault.
            if (Enum.TryParse(sslType, true, out value))
            {
                return value;
            }
            return SecurityProtocolType.SystemDefault;
        }
    }
}
