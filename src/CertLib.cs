using System.Security.Cryptography.X509Certificates;
using System;
using System.Linq;
using Microsoft.VisualBasic;

namespace WebGateTool
{
    /// <summary>
    /// Helpers over the current user's personal ("MY") certificate store. The REG_VALUE_NAME_*
    /// strings match the registry value names that ConfigurationHelper reads.
    /// </summary>
    internal static class CertLib
    {
        public const string REG_VALUE_NAME_USE_CLIENT_CERTIFICATES = "UseClientCertification";
        public const string REG_VALUE_NAME_CERTIFICATE_ISSUER = "CertificateIssuer";
        public const string REG_VALUE_NAME_CERTIFICATE_SERIAL_NUM = "CertificateSerialNumber";
        public const string REG_VALUE_NAME_CERTIFICATE_SUBJECT = "CertificateSubject";

        public const string ENHANCED_KEY_USAGE_EXTENSION_OID = "2.5.29.37";
        public const string CLIENT_AUTHENTICATION_USAGE_OID = "1.3.6.1.5.5.7.3.2";
        public const string PIV_CARD_AUTHENTICATION_ENHANCED_USAGE_OID = "2.16.840.1.101.3.6.8";
        public const string KEY_USAGE_EXTENSION_OID = "2.5.29.15";

        /// <summary>
        /// Returns null in two cases: when no certificate qualifies, in which case no dialog is
        /// shown, and when the user closes the dialog without choosing one.
        /// </summary>
        public static X509Certificate GetClientCertificatesFromInteractiveUser(bool shouldFilterCertificates)
        {
            var certsForDialog = GetCertificatesForDialog(shouldFilterCertificates);
            if (0 == certsForDialog.Count)
                return null;

            X509Certificate2Collection selectedCert = X509Certificate2UI.SelectFromCollection(certsForDialog, null, null, X509SelectionFlag.SingleSelection);
            return selectedCert.Count > 0 ? selectedCert[0] : null;
        }
        /// <summary>
        /// Queries the current user's certificate store for valid certificates, optionally filtering them.
        /// </summary>
        /// <returns></returns>
        public static X509Certificate2Collection GetCertificatesForDialog(bool shouldFilterCertificates)
        {
            // Open sits outside the try, so Close runs only after a successful open.
            // OpenExistingOnly makes Open throw rather than create a missing store.
            X509Store store = new X509Store("MY", StoreLocation.CurrentUser);
            store.Open(OpenFlags.OpenExistingOnly);
            try
            {
                var certificateList = store.Certificates;
                // Drops only certificates outside their validity period at local time. With
                // validOnly set to false, no chain or revocation check is made.
                var validCertificates = certificateList.Find(X509FindType.FindByTimeValid, DateTime.Now, false);

                X509Certificate2Collection displayableCertificates = new X509Certificate2Collection();

                foreach (X509Certificate2 cert in validCertificates)
                {
                    if (!shouldFilterCertificates)
                    {
                        displayableCertificates.Add(cert);
                    }
                    else if (ShouldDisplayCertificate(cert))
                    {
                        displayableCertificates.Add(cert);
                    }
                }
                return displayableCertificates;
            }
            finally
            {
                store.Close();
            }
        }

        /// <summary>
        /// Checks if the certificate qualifies for the dialog displayed to the user.
        /// </summary>
        /// <param name="certificate"></param>
        /// <returns></returns>
        public static bool ShouldDisplayCertificate(X509Certificate2 certificate)
        {
            // The PIV check comes before the client check, so a certificate with both usages is
            // hidden. If an EKU extension has neither usage, the result is false and key usage is
            // not consulted.
            X509EnhancedKeyUsageExtension enhancedKeyUsage = (X509EnhancedKeyUsageExtension)certificate.Extensions[CertLib.ENHANCED_KEY_USAGE_EXTENSION_OID];

            // if there is the EKU extension, check its contends
            if (enhancedKeyUsage != null)
            {
                // if there is the PIV Card Authentication EKU in the certificate, we should not display it
                if (enhancedKeyUsage.EnhancedKeyUsages[PIV_CARD_AUTHENTICATION_ENHANCED_USAGE_OID] != null)
                    return false;

                // if the certificate is a Client certificate, we should display it
                if (enhancedKeyUsage.EnhancedKeyUsages[CLIENT_AUTHENTICATION_USAGE_OID] != null)
                    return true;
            }
            else
            {
                // if we did not find the EKU extension, look for the non-repudiation and digital signatures instead
                X509KeyUsageExtension keyUsage = (X509KeyUsageExtension)certificate.Extensions[KEY_USAGE_EXTENSION_OID];
                // HasFlag with a combined mask needs both bits set, so a certificate with only
                // DigitalSignature is not shown.
                if (keyUsage != null && keyUsage.KeyUsages.HasFlag(X509KeyUsageFlags.NonRepudiation | X509KeyUsageFlags.DigitalSignature))
                    return true;
            }

            return false;
        }

        /// <summary>
        /// Finds certificates of the required type. For more information, see // <a href="http://msdn.microsoft.com/en-us/library/system.security.cryptography.x509certificates.x509findtype.aspx">X509FindType</a>
        /// </summary>
        /// <param name="findType">The type of certificate to find</param>
        /// <param name="findValue">The value to look for</param>
        /// <param name="validOnly">Return only certificates that are currently valid</param>
        /// <returns>A collection of certificates that were found</returns>
        public static X509Certificate2Collection FindCertificates(X509FindType findType, string findValue, bool validOnly)
        {
            // Uses the same store as the dialog, but applies no time filter unless validOnly is
            // true.
            X509Store store = new X509Store("MY", StoreLocation.CurrentUser);
            try
            {
                store.Open(OpenFlags.OpenExistingOnly);
                var certificateList = store.Certificates;
                return certificateList.Find(findType, findValue, validOnly);
            }
            finally
            {
                store.Close();
            }
        }

        /// <summary>
        /// Finds certificates by subject.
        /// </summary>
        /// <param name="subject"></param>
        /// <param name="validOnly"></param>
        /// <returns></returns>
        public static X509Certificate2Collection FindCertificatesBySubject(string subject, bool validOnly)
        {
            return CertLib.FindCertificates(X509FindType.FindBySubjectName, subject, validOnly);
        }

        /// <summary>
        /// Finds certificates by serial number.
        /// </summary>
        /// <param name="serialNumber"></param>
        /// <param name="validOnly"></param>
        /// <returns></returns>
        public static X509Certificate2Collection FindCertificatesBySerialNumber(string serialNumber, bool validOnly)
        {
            // Expects the serial as a hex string. ConfigurationHelper.LoadCertificate builds that
            // string by reversing the stored bytes.
            return CertLib.FindCertificates(X509FindType.FindBySerialNumber, serialNumber, validOnly);
        }
    }
}
