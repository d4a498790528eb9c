/*
 * Round-trips RegistryData through the test key. The tests check that every property survives
 * SaveData and LoadData, that absent or bad values take their defaults, and that the proxy flags
 * stay exclusive. They also check that the SSL type lands where LoadSecurityNetworkProtocolType
 * reads it and that MakeLog writes the client log values.
 */
using System.Net;
using System.Reflection;
using Xunit;

namespace WebGateTool.Tests
{
    [Collection(RegistryCollection.Name)]
    public class RegistryDataTests
    {
        /// <summary>
        /// Runs before each test, so every test starts without the test key.
        /// </summary>
        public RegistryDataTests()
        {
            RegistryCollection.Clear();
        }

        [Fact]
        public void EverySettingIsSavedAndLoadedBack()
        {
            RegistryData data = RegistryCollection.LoadNew();
            // Only BypassProxy is set, so UseProxy and UseIEProxy stay false and must load back as
            // false.
            data.BypassProxy = true;
            data.ProxyUrl = "proxy.example";
            data.ProxyPort = "3128";
            data.ProxyUserName = "proxy user";
            data.ProxyUserDomain = "proxy domain";
            data.ProxyPassword = "proxy secret";
            data.ProxyAlwaysAskCreds = true;
            data.IISUserName = "iis user";
            data.IISUserDomain = "iis domain";
            data.IISPassword = "iis secret";
            data.IISAlwaysAskCreds = true;
            data.ConnectionTimeout = "120";
            data.AcceptCompressedResponse = true;
            data.UserAgent = true;
            data.AddBasicAuthHeader = AddBasicAuthHeaderModes.Once;
            data.ForceAddBasicAuthHeader = true;
            data.SslType = QcchSslTypes.Ssl3;
            data.ShouldFilterCertificates = false;
            data.MakeLog = true;
            data.LogPath = "/var/log/webgate";
            // Set here so the assertion below shows that SaveData clears it.
            data.WasModified = true;

            data.SaveData();

            Assert.False(data.WasModified);
            RegistryData loaded = RegistryCollection.LoadNew();
            // Compares every public property, including Silent, WasModified and the empty
            // certificate slots. A property added to RegistryData that isn't both saved and loaded
            // fails here.
            foreach (PropertyInfo prop in typeof(RegistryData).GetProperties())
            {
                Assert.Equal(prop.GetValue(data, null), prop.GetValue(loaded, null));
            }
            Assert.True(loaded.BypassProxy);
            Assert.Equal("proxy secret", loaded.ProxyPassword);
            // Reads the raw stored text to show that the passwords are not saved as typed.
            Assert.NotEqual("proxy secret", ConfigurationHelper.GetRegStrValue(RegistryCollection.TestKey, ConfigurationHelper.PROXY_USER_PASSWORD));
            Assert.NotEqual("iis secret", ConfigurationHelper.GetRegStrValue(RegistryCollection.TestKey, ConfigurationHelper.IIS_USER_PASSWORD));
        }

        [Fact]
        public void AbsentOrUnreadableValuesTakeTheirDefaults()
        {
            RegistryData data = RegistryCollection.LoadNew();

            // A fresh key gives these defaults; the port comes back as text.
            Assert.Equal(ConfigurationHelper.DEFAULT_PROXY_URL, data.ProxyUrl);
            Assert.Equal("7777", data.ProxyPort);
            Assert.True(data.ShouldFilterCertificates);
            Assert.Equal(QcchSslTypes.Default, data.SslType);
            Assert.Equal(AddBasicAuthHeaderModes.DoNotAdd, data.AddBasicAuthHeader);

            // An undefined name and an undefined number, written straight to the places LoadData
            // reads, must also fall back to the defaults.
            ConfigurationHelper.SetValue(RegistryCollection.TestKey + @"\" + ConfigurationHelper.QCCH_SETTINGS_SUBPATH, ConfigurationHelper.SSL_TYPE, "Tls13", Microsoft.Win32.RegistryValueKind.String);
            ConfigurationHelper.SetValue(RegistryCollection.TestKey, ConfigurationHelper.ADD_BASIC_AUTH_HEADER, "5", Microsoft.Win32.RegistryValueKind.String);
            data.LoadData();

            Assert.Equal(QcchSslTypes.Default, data.SslType);
            Assert.Equal(AddBasicAuthHeaderModes.DoNotAdd, data.AddBasicAuthHeader);
        }

        [Fact]
        public void TurningOneProxyModeOnTurnsTheOthersOff()
        {
            // LoadData is not called, so only the setters are tested and nothing is read from the
            // registry.
            RegistryData data = new RegistryData(RegistryCollection.TestKey);
            data.UseProxy = true;
            // Setting a flag to false clears nothing else, so UseProxy stays true.
            data.BypassProxy = false;

            Assert.True(data.UseProxy);

            data.UseIEProxy = true;

            Assert.False(data.UseProxy);
            Assert.True(data.UseIEProxy);
            Assert.False(data.BypassProxy);
        }

        [Fact]
        public void SslTypeIsSavedWhereTheClientReadsIt()
        {
            // With nothing saved, the reader falls back to SystemDefault. After Tls is saved it
            // returns Tls, which shows that SaveData wrote to the subkey the reader uses.
            Assert.Equal(SecurityProtocolType.SystemDefault, new ConfigurationHelper().LoadSecurityNetworkProtocolType(RegistryCollection.TestKey));

            RegistryData data = RegistryCollection.LoadNew();
            data.SslType = QcchSslTypes.Tls;
            data.SaveData();

            Assert.Equal(SecurityProtocolType.Tls, new ConfigurationHelper().LoadSecurityNetworkProtocolType(RegistryCollection.TestKey));
        }

        /// <summary>
        /// True must write "ALL" and false must write "None", to both log values.
        /// </summary>
        [Theory]
        [InlineData(true, "ALL")]
        [InlineData(false, "None")]
        public void MakeLogSetsTheClientLog(bool makeLog, string mask)
        {
            RegistryData data = RegistryCollection.LoadNew();
            data.MakeLog = makeLog;
            data.SaveData();

            foreach (string key in new[] { ConfigurationHelper.CLIENT_LOG_DEBUG, ConfigurationHelper.CLIENT_LOG_MASK })
            {
                Assert.Equal(mask, ConfigurationHelper.GetRegStrValue(ConfigurationHelper.WEB_CLNT_DEBUG_PATH, key));
            }
            // The style is written on every save, whatever MakeLog is.
            Assert.Equal("HTML", ConfigurationHelper.GetRegStrValue(ConfigurationHelper.WEB_CLNT_DEBUG_PATH, ConfigurationHelper.CLIENT_LOG_STYLE));
            Assert.Equal(makeLog, RegistryCollection.LoadNew().MakeLog);
        }
    }
}
