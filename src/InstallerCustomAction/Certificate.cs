using System;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using System.Security.Cryptography.X509Certificates;
using Torritix.Asimov.Logger;

namespace InstallerCustomAction
{
    /// <summary>
    /// Installs the signing certificate of a signed file into the machine-wide "Torritix Trust"
    /// store unless a matching one is already present.
    /// </summary>
    public static class Certificate
    {
        private static readonly ILog _Logger = LogManager.GetLogger(typeof(Certificate));

        /// <summary>
        /// Returns true on the first thumbprint match; an empty collection always returns false and
        /// so leads to an add.
        /// </summary>
        private static bool IsCertificateInstalled(X509Certificate2Collection certs, X509Certificate2 cert)
        {
            for (var i = 0; i < certs.Count; i++)
            {
                var installedCert = certs[i];
                // Thumbprint equality means the same certificate; subject name alone would also
                // match other Torritix certificates.
                if (cert.Thumbprint.Equals(installedCert.Thumbprint))
                {
                    _Logger.Info("The local Cert matches the the extracted cert");
                    return true;
                }
            }

            _Logger.Info("Local Cert Store does not contain the extracted Cert. Adding new certificate to local cert store.");
            return false;
        }

        /// <summary>
        /// Install the code signing certificate of a signed binary to the local machine certificate store
        /// </summary>
        [ExcludeFromCodeCoverage]
        public static bool InstallCertFromBinary(string signedBinary)
        {
            if (!File.Exists(signedBinary))
            {
                _Logger.Error(signedBinary + " not existed.");
                return false;
            }
            try
            {
                _Logger.Info("Begin updating the Local Machine Certificate Store");
                _Logger.Info("Extracting new leaf certificate from signed binary file: " + signedBinary);
                // CreateFromSignedFile throws when the file carries no Authenticode signature; the
                // catch below turns that into a false result.
                var newCert = new X509Certificate2(X509Certificate.CreateFromSignedFile(signedBinary));

                var store = new X509Store("Torritix Trust", StoreLocation.LocalMachine);
                store.Open(OpenFlags.ReadWrite);
                // Only certificates valid right now count, so an expired copy with the same
                // thumbprint is not a match and the certificate is added again.
                var certs = store.Certificates
                    .Find(X509FindType.FindByTimeValid, DateTime.Now, false)
                    .Find(X509FindType.FindBySubjectName, "Torritix", false);

                _Logger.Info("Comparing the local Torritix Cert to the extracted cert");

                if (!IsCertificateInstalled(certs, newCert))
                {
                    store.Add(newCert);
                    _Logger.Info("Successfully added the certificate to cert:LocalMachine\\Torritix Trust");
                }
                // Close is skipped when an exception is thrown after Open, since it sits inside
                // the try rather than a finally.
                store.Close();
                return true;
            }
            catch (Exception e)
            {
                _Logger.Error("Unexpected error occured: " + e.Message);
                return false;
            }
        }
    }
}
