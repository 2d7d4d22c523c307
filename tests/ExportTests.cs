using System;
using System.Collections.Generic;
using System.IO;
using System.Security.Cryptography.X509Certificates;
using System.Windows.Forms;
using Microsoft.Win32;
using Xunit;

namespace SolreTro.Tests
{
    /// <summary>
    /// Each test gets an install folder registered as "Obbera MoneyWin", one MT5 terminal folder of
    /// the current user in a fresh working directory, and removes them and its certificates after.
    /// </summary>
    [Collection("account service")]
    public class ExportTests : IDisposable
    {
        private const string UninstallKey = @"SOFTWARE\Microsoft\Windows\CurrentVersion\Uninstall\SolreTro.Tests";
        private const string Uninstall32Key = @"SOFTWARE\Wow6432Node\Microsoft\Windows\CurrentVersion\Uninstall\SolreTro.Tests";

        private readonly string work = Path.Combine(Path.GetTempPath(), "solretro-" + Guid.NewGuid().ToString("N"));
        private readonly string previousDirectory = Environment.CurrentDirectory;
        private readonly List<string> addedPfx = new List<string>();
        private readonly string installCertificates;
        private readonly string terminalCertificates;

        public ExportTests()
        {
            installCertificates = Path.Combine(work, "install", "Config", "certificates");
            Directory.CreateDirectory(installCertificates);
            using (RegistryKey key = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry64).CreateSubKey(UninstallKey))
            {
                key.SetValue("DisplayName", "Obbera MoneyWin");
                key.SetValue("InstallLocation", Path.Combine(work, "install"));
            }

            // Under Mono the program finds C:\Users\...\Terminal and its folders' Config\certificates\
            // as folders of those literal names, while files are written with the backslashes mapped.
            Environment.CurrentDirectory = work;
            string terminal = string.Format(@"C:\Users\{0}\AppData\Roaming\MetaQuotes\Terminal", Environment.UserName) + "/T1";
            Directory.CreateDirectory(Path.Combine(terminal, @"Config\certificates\"));
            terminalCertificates = Path.Combine(work, terminal.Replace('\\', '/'), "Config", "certificates");
            Directory.CreateDirectory(terminalCertificates);
        }

        public void Dispose()
        {
            Environment.CurrentDirectory = previousDirectory;
            RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry64).DeleteSubKeyTree(UninstallKey);
            RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry32).DeleteSubKeyTree(Uninstall32Key, false);
            var store = new X509Store(StoreName.My, StoreLocation.CurrentUser);
            store.Open(OpenFlags.ReadWrite);
            foreach (string pfx in addedPfx)
            {
                store.Remove(new X509Certificate2(pfx, "pw"));
            }

            store.Close();
            Ui.Run("rm", "-rf " + work);
        }

        [Fact]
        public void ExportWritesEachAccountToTheInstallAndTerminalFolders()
        {
            AddCertificate("A123456789");

            Assert.Equal(new[] { "憑證匯出完成" }, ClickExport("a123456789"));

            foreach (string folder in new[] { installCertificates, terminalCertificates })
            {
                foreach (string name in new[] { "1001_Demo.pfx", "1002_Live.pfx" })
                {
                    Assert.True(new X509Certificate2(Path.Combine(folder, name), "A123456789").HasPrivateKey, name);
                }
            }

            Assert.False(File.Exists(Path.Combine(installCertificates, "test.pfx")));
        }

        /// <summary>
        /// A second "Obbera MoneyWin" entry, in the 32-bit view, is skipped when it has no install
        /// location, and its failed exports are shown in place of the completion when its folder is gone.
        /// </summary>
        [Theory]
        [InlineData(null, "憑證匯出完成")]
        [InlineData("removed", "Path Not Found")]
        public void SecondInstallEntryWithoutLocationOrFolder(string location, string message)
        {
            AddCertificate("A123456789");
            using (RegistryKey key = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry32).CreateSubKey(Uninstall32Key))
            {
                key.SetValue("DisplayName", "Obbera MoneyWin");
                if (location != null)
                {
                    key.SetValue("InstallLocation", Path.Combine(work, location));
                }
            }

            Assert.Equal(new[] { message }, ClickExport("A123456789"));
            Assert.True(File.Exists(Path.Combine(installCertificates, "1002_Live.pfx")));
            Assert.True(File.Exists(Path.Combine(terminalCertificates, "1002_Live.pfx")));
        }

        [Theory]
        [InlineData("", false, "請輸入身分證號")]
        [InlineData("y123456789", false, "無法在MS CryptoAPI Database中找到指定憑證")]
        [InlineData("z123456789", true, "查無MT5帳號")]
        public void ExportStopsWithItsMessageAndWritesNothing(string id, bool withCertificate, string message)
        {
            if (withCertificate)
            {
                AddCertificate(id.ToUpper());
            }

            Assert.Equal(new[] { message }, ClickExport(id));
            Assert.Empty(Directory.GetFiles(installCertificates));
            Assert.Empty(Directory.GetFiles(terminalCertificates));
        }

        private List<string> ClickExport(string id)
        {
            using (var form = new Form1())
            {
                form.Show();
                form.Controls["tb_ID"].Text = id;
                return Ui.Windows(((Button)form.Controls["btn_CA_Export"]).PerformClick);
            }
        }

        /// <summary>
        /// Puts a signing certificate with its key for the ID into the user's store. The key is test.key:
        /// Mono's store loses a new key whose private exponent is a byte shorter than usual.
        /// </summary>
        private void AddCertificate(string id)
        {
            string pfx = Path.Combine(work, id + ".pfx");
            string key = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "test.key");
            Ui.Run("openssl", string.Format("req -x509 -key {2} -out {0}.crt -days 2 -subj \"/OU=OBBERA-CA/CN=TW{1} Obbera\" -addext keyUsage=digitalSignature", pfx, id, key));
            Ui.Run("openssl", string.Format("pkcs12 -export -in {0}.crt -inkey {1} -out {0} -passout pass:pw -certpbe PBE-SHA1-3DES -keypbe PBE-SHA1-3DES -macalg sha1", pfx, key));
            Ui.Run("certmgr", "-add -c -p pw My " + pfx);
            addedPfx.Add(pfx);
        }
    }
}
