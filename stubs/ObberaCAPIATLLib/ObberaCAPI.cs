// Stand-in for the vendor's security component ObberaCAPIATLLib (a COM library that no registry
// serves): exports a certificate of the current user's store, with its private key, as PKCS#12.
namespace ObberaCAPIATLLib
{
    using System.IO;
    using System.Linq;
    using System.Security.Cryptography.X509Certificates;

    public class ObberaCAPI
    {
        /// <summary>
        /// Writes the certificate whose subject holds every line of subject and whose key usage
        /// includes keyUsage to folder\fileName, protected by password. Returns 0 when written,
        /// 0x1392 when no such certificate is in the store, 0x1454 when it has no private key and
        /// 0x170F when the folder does not exist.
        /// </summary>
        public int FSCAPIExportPKCS12(string subject, int flags, int keyUsage, string password, string folder, string fileName)
        {
            X509Store store = new X509Store(StoreName.My, StoreLocation.CurrentUser);
            store.Open(OpenFlags.ReadOnly);

            try
            {
                X509Certificate2 cert = store.Certificates.Cast<X509Certificate2>().FirstOrDefault(c =>
                    subject.Split('\n').All(part => c.Subject.Contains(part)) &&
                    c.Extensions.OfType<X509KeyUsageExtension>().Any(u => ((int)u.KeyUsages & keyUsage) == keyUsage));

                if (cert == null)
                {
                    return 0x1392;
                }

                if (!cert.HasPrivateKey)
                {
                    return 0x1454;
                }

                if (!Directory.Exists(folder))
                {
                    return 0x170F;
                }

                File.WriteAllBytes(Path.Combine(folder, fileName), cert.Export(X509ContentType.Pkcs12, password));
                return 0;
            }
            finally
            {
                store.Close();
            }
        }
    }
}
