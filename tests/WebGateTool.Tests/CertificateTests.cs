/*
 * Checks client-certificate handling against three test certificates, which the constructor adds
 * to the current user's personal store and Dispose removes. The tests check that a per-mode
 * certificate switch is saved and loaded back, that an unknown serial number is refused, and that
 * CertLib shows or hides certificates according to their usages.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Security.Cryptography.X509Certificates;
using Xunit;

namespace WebGateTool.Tests
{
    /// <summary>
    /// ClientAuth.pem (serial 0A) has the client authentication EKU, PivCard.pem (0B) the PIV card
    /// EKU beside it, KeyUsage.pem (0C) no EKU but non-repudiation and digital signature.
    /// They are in the user's "MY" store during each test.
    /// </summary>
    [Collection(RegistryCollection.Name)]
    public class CertificateTests : IDisposable
    {
        /// <summary>
        /// xUnit builds a new instance for each test, so these files are read from the test output
        /// folder, and the certificates are added to the store, once per test.
        /// </summary>
        private X509Certificate2 m_clientAuth = Load("ClientAuth.pem");
        private X509Certificate2 m_pivCard = Load("PivCard.pem");
        private X509Certificate2 m_keyUsage = Load("KeyUsage.pem");

        public CertificateTests()
        {
            // The registry is cleared before the store is touched, so each test starts with no
            // certificate settings saved.
            RegistryCollection.Clear();
            UseStore(store => store.AddRange(new X509Certificate2Collection(new[] { m_clientAuth, m_pivCard, m_keyUsage })));
        }

        public void Dispose()
        {
            UseStore(store => store.RemoveRange(new X509Certificate2Collection(new[] { m_clientAuth, m_pivCard, m_keyUsage })));
        }

        private static X509Certificate2 Load(string name)
        {
            return new X509Certificate2(File.ReadAllBytes(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, name)));
        }

        /// <summary>
        /// The store is closed even when the action throws.
        /// </summary>
        private static void UseStore(Action<X509Store> action)
        {
            X509Store store = new X509Store("MY", StoreLocation.CurrentUser);
            store.Open(OpenFlags.ReadWrite);
            try
            {
                action(store);
            }
            finally
            {
                store.Close();
            }
        }

        [Fact]
        public void CertificateSwitchIsSavedAndLoadedBackForItsMode()
        {
            RegistryData data = RegistryCollection.LoadNew();

            // ApplySwitches saves, so the reload below reads the serial number back from the
            // registry and finds the certificate in the store.
            SwitchTests.ApplySwitches(data, "/CeI=0A");

            RegistryData loaded = RegistryCollection.LoadNew();
            Assert.Equal(m_clientAuth, loaded.CertificateForInteractiveMode);
            Assert.True(loaded.UseInteractiveCertificate);
            Assert.Equal("0A", loaded.CertSNForInteractiveMode);
            Assert.Null(loaded.CertificateForNotspecifyMode);
            Assert.Null(loaded.CertificateForNoninteractiveMode);

            // A bare string switch gives an empty value, which clears the interactive certificate
            // and turns its mode off.
            SwitchTests.ApplySwitches(loaded, "/CeI");

            loaded = RegistryCollection.LoadNew();
            Assert.Null(loaded.CertificateForInteractiveMode);
            Assert.False(loaded.UseInteractiveCertificate);
        }

        [Fact]
        public void UnknownSerialNumberIsRefusedByName()
        {
            RegistryData data = RegistryCollection.LoadNew();

            // The setter's exception reaches the test wrapped by reflection, so its message is
            // checked on InnerException.
            var ex = Assert.Throws<TargetInvocationException>(() => SwitchTests.ApplySwitches(data, "/CeNS=7F"));

            Assert.Contains("\"7F\"", ex.InnerException.Message);
        }

        [Fact]
        public void OnlyClientCertificatesAreDisplayed()
        {
            Assert.True(CertLib.ShouldDisplayCertificate(m_clientAuth));
            // PivCard has the client authentication usage too, yet it is hidden. KeyUsage has no
            // EKU and is shown.
            Assert.False(CertLib.ShouldDisplayCertificate(m_pivCard));
            Assert.True(CertLib.ShouldDisplayCertificate(m_keyUsage));
        }

        [Fact]
        public void DialogListsFilteredOrAllCertificates()
        {
            // Passing true asks for the filtered list; passing false asks for every certificate in
            // the store.
            X509Certificate2[] filtered = CertLib.GetCertificatesForDialog(true).Cast<X509Certificate2>().ToArray();
            X509Certificate2[] all = CertLib.GetCertificatesForDialog(false).Cast<X509Certificate2>().ToArray();

            Assert.Contains(m_clientAuth, filtered);
            Assert.Contains(m_keyUsage, filtered);
            Assert.DoesNotContain(m_pivCard, filtered);
            Assert.Contains(m_pivCard, all);
        }
    }
}
