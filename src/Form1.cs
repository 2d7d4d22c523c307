/*
 * Exports one certificate as PFX files into a set of folders, driven by the export button. The
 * handler gathers target folders from registry uninstall entries, or from a folder the user picks,
 * and from per-terminal certificates folders under the roaming profile. It then builds a subject
 * from the upper-cased ID and makes a probe export that must succeed. Next it asks
 * Program.GetAccounts for an account list and writes one PFX per account into every gathered
 * folder, all through the same objCAPI instance. The link opens a download page, and the generated
 * Settings class exposes a read-only AccountServiceUrl setting.
 */
namespace SolreTro
{
    using System;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.IO;
    using System.Runtime.InteropServices;
    using System.Windows.Forms;
    using Microsoft.Win32;
    using Newtonsoft.Json;
    using ObberaCAPIATLLib;

    public partial class Form1 : Form
    {
        private const int FSCAPI_FLAG_SELCERT_MANUAL = 0x00000001; // 使用者自行選取
        private const int FSCAPI_FLAG_SELCERT_AUTO = 0x00000002; // 只自動選取一張憑證
        private const int FSCAPI_FLAG_SELCERT_CHECKVALID = 0x00000010; // 檢查憑證有效性
        private const int FS_FLAG_SUBJECT_PARTIALMATCH = 0x00080000; // 部分比對
        private const int FSCAPI_FLAG_SELCERT_USEIE = 0x00000200; // 由IE挑選欲使用的憑證
        /// <summary>
        /// This key-usage value and FSCAPI_FLAG_SELCERT_AUTO are the two flags passed to every
        /// FSCAPIExportPKCS12 call in the click handler.
        /// </summary>
        private const int FS_KU_DIGITAL_SIGNATURE = 0x00000080;

        public Form1()
        {
            // Builds the four controls and wires btn_CA_Export_Click and
            // linkLB_Download_LinkClicked.
            InitializeComponent();
        }

        /// <summary>
        /// The steps run in a fixed order: install folders, user folders, ID check, probe export,
        /// account lookup, then per-account exports. Any early return leaves nothing exported,
        /// except that a deleted or undeleted probe file may already have been written.
        /// </summary>
        private void btn_CA_Export_Click(object sender, EventArgs e)
        {
            List<string> lt_location;
            string start_location;

            // Obbera MoneyWin Install location
            if (!GetInstallLocation("Obbera MoneyWin", out lt_location))
            {
                // On a failed lookup, lt_location is the empty list from GetInstallLocation, so
                // the chosen folder becomes its only entry and lt_location[0] below is valid.
                if (SelectExportLoc(out start_location))
                {
                    lt_location.Add(start_location);    
                }
                else
                {
                    return;
                }
            }

            List<string> lt_user_loc;

            // User Certificate Location
            GetUserLocation(out lt_user_loc);

            // The ID is checked only after the registry scan and a possible folder dialog, so the
            // user can pick a folder before learning the ID is empty.
            if (string.IsNullOrEmpty(tb_ID.Text))
            {
                MessageBox.Show("請輸入身分證號");
                tb_ID.Focus();
                return;
            }

            // The upper-cased text is written back to the box, so every later read of tb_ID.Text,
            // including the CN and the account lookup, uses it.
            tb_ID.Text = tb_ID.Text.ToUpper();

            string c_ID = tb_ID.Text;
           // 首先必須要設定主旨，這樣FSCAPI才知道要挑選想要的憑證
           string requiredOU = "OU=OBBERA-CA\n";
            
            // Joined after requiredOU, whose trailing newline separates the two parts. For an
            // entered ID "a123", the CN part becomes "CN=TWA123 Obbera".
            string requiredCN = string.Format("CN=TW{0} Obbera", tb_ID.Text);
            ObberaCAPI objCAPI = new ObberaCAPI();

            // For an install location "D:\App" this gives "D:\App\Config\certificates\". If that
            // folder is missing, the export goes to "D:\App\" instead.
            string path = Path.Combine(lt_location[0], @"Config\certificates\");

            if (!Directory.Exists(path))
            {
                path = lt_location[0] + @"\";
            }

            // A probe export to test.pfx in the first location. A nonzero code shows its mapped
            // text and stops before any account is looked up.
            int err_code = objCAPI.FSCAPIExportPKCS12(requiredOU + requiredCN, FSCAPI_FLAG_SELCERT_AUTO, FS_KU_DIGITAL_SIGNATURE, c_ID, path, "test.pfx");

            if (err_code != 0)
            {
                MessageBox.Show(this.ErrCodeMap(err_code));
                return;
            }

            // Removes the probe file. Only an IOException is caught, and it is written to the
            // console rather than shown to the user.
            string test_pfx = Path.Combine(path, "test.pfx");
            if (File.Exists(test_pfx))
            {
                try
                {
                    File.Delete(test_pfx);
                }
                catch (IOException ex)
                {
                    Console.WriteLine(ex.Message);
                }
            }

            string accounts, request_id;

            // A false result stops the export with a no-account message. request_id is filled but
            // not read here.
            if (!Program.GetAccounts(tb_ID.Text, out accounts, out request_id))
            {
                MessageBox.Show("查無MT5帳號");
                return;
            }

            // The accounts string is parsed as a JSON array. Only the login and name fields of
            // each element are used below.
            List<JsonData_account> jdata = JsonConvert.DeserializeObject<List<JsonData_account>>(accounts);

            foreach (JsonData_account account in jdata)
            {
                // An account with login 1001 and name "Demo" gives "1001_Demo.pfx". The same
                // subject and flags are used for every account, so each file is exported from the
                // same certificate selection.
                string pfx_name = string.Format(@"{0}_{1}.pfx", account.login, account.name);

                // Each install location gets the same certificates-folder-or-root fallback as the
                // probe path.
                for (int i = 0; i < lt_location.Count; i++)
                {
                    string MT5_location = Path.Combine(lt_location[i], @"Config\certificates\");
                    if (!Directory.Exists(MT5_location))
                    {
                        MT5_location = lt_location[i] + @"\";
                    }
                    
                    // A failed export does not stop the others; its code is shown in place of the completion.
                    int export_code = objCAPI.FSCAPIExportPKCS12(requiredOU + requiredCN, FSCAPI_FLAG_SELCERT_AUTO, FS_KU_DIGITAL_SIGNATURE, c_ID, MT5_location, pfx_name);
                    if (export_code != 0)
                    {
                        err_code = export_code;
                    }
                }

                // These paths already end in Config\certificates\ from GetUserLocation. If the
                // list is empty, this loop writes nothing.
                for (int i = 0; i < lt_user_loc.Count; i++)
                {
                    int export_code = objCAPI.FSCAPIExportPKCS12(requiredOU + requiredCN, FSCAPI_FLAG_SELCERT_AUTO, FS_KU_DIGITAL_SIGNATURE, c_ID, lt_user_loc[i], pfx_name);
                    if (export_code != 0)
                    {
                        err_code = export_code;
                    }
                }
            }

            // err_code was 0 after the probe, so a nonzero value here is the last failing export
            // code from either loop.
            if (err_code != 0)
            {
                MessageBox.Show(this.ErrCodeMap(err_code));
                return;
            }

            MessageBox.Show("憑證匯出完成");
        }

        /// <summary>
        /// Scans the 64-bit uninstall view first, then the 32-bit Wow6432Node view, so index 0 is
        /// the first 64-bit match when one exists. DisplayName must contain c_name as a
        /// case-sensitive substring, and an entry without an InstallLocation is skipped. An entry
        /// visible in both views adds its location twice.
        /// Returns false with an empty list when nothing matches.
        /// </summary>
        private bool GetInstallLocation(string c_name, out List<string> lt_location)
        {
            // The list is created before any lookup, so callers get an empty, non-null list even
            // when the method returns false.
            lt_location = new List<string>();

            string registryKey = @"SOFTWARE\Microsoft\Windows\CurrentVersion\Uninstall";
            using (RegistryKey key = Registry.LocalMachine.OpenSubKey(registryKey))
            {
                // The 64-bit view is scanned first, which puts any 64-bit match at index 0, the
                // entry the probe export and its fallback use.
                using (RegistryKey base_key = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry64))
                {
                    using (RegistryKey uninstall_key = base_key.OpenSubKey(registryKey))
                    {
                        if (uninstall_key != null)
                        {
                            foreach (String keyName in uninstall_key.GetSubKeyNames())
                            {
                                RegistryKey subkey = uninstall_key.OpenSubKey(keyName);
                                var displayName = subkey.GetValue("DisplayName") as string;
                                var location = subkey.GetValue("InstallLocation") as string;

                                // Entries without a DisplayName string, without the search text,
                                // or with an empty InstallLocation are skipped.
                                if (displayName != null && displayName.Contains(c_name) && !string.IsNullOrEmpty(location))
                                {
                                    lt_location.Add(location);
                                }

                                subkey.Close();
                            }

                            uninstall_key.Close();
                        }
                    }
                }
            }

            // Obbera MoneyWin Install location
            registryKey = @"SOFTWARE\Wow6432Node\Microsoft\Windows\CurrentVersion\Uninstall";
            using (RegistryKey key = Registry.LocalMachine.OpenSubKey(registryKey))
            {
                // Same scan as above, repeated with the 32-bit view and the Wow6432Node path. Its
                // matches are appended after any 64-bit ones.
                using (RegistryKey base_key = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry32))
                {
                    using (RegistryKey uninstall_key = base_key.OpenSubKey(registryKey))
                    {
                        if (uninstall_key != null)
                        {
                            foreach (String keyName in uninstall_key.GetSubKeyNames())
                            {
                                RegistryKey subkey = uninstall_key.OpenSubKey(keyName);
                                var displayName = subkey.GetValue("DisplayName") as string;
                                var location = subkey.GetValue("InstallLocation") as string;

                                if (displayName != null && displayName.Contains(c_name) && !string.IsNullOrEmpty(location))
                                {
                                    lt_location.Add(location);
                                }

                                subkey.Close();
                            }

                            uninstall_key.Close();
                        }
                    }
                }
            }

            // The result is true exactly when at least one location was added.
            if (lt_location.Count > 0)
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Builds the base path from Environment.UserName under C:\Users and keeps only its direct
        /// subfolders that contain Config\certificates\. For user "&lt;user&gt;" and subfolder "X",
        /// the result is
        /// "C:\Users\&lt;user&gt;\AppData\Roaming\MetaQuotes\Terminal\X\Config\certificates\". The
        /// caller ignores the bool and uses the list, which is empty in both false cases.
        /// </summary>
        private bool GetUserLocation(out List<string> lt_location)
        {
            lt_location = new List<string>();

            string userName = Environment.UserName;
            string startPath = string.Format(@"C:\Users\{0}\AppData\Roaming\MetaQuotes\Terminal", userName);

            if (!Directory.Exists(startPath))
            {
                return false;
            }

            foreach(string directory in Directory.GetDirectories(startPath))
            {
                string path = Path.Combine(directory, @"Config\certificates\");
                if (Directory.Exists(path))
                {
                    lt_location.Add(path);
                }
            }

            if (lt_location.Count > 0)
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Shows a folder picker. OK returns true with SelectedPath, and cancel returns false with
        /// an empty string, which makes the click handler return without exporting.
        /// </summary>
        private bool SelectExportLoc(out string export_loc)
        {
            export_loc = string.Empty;

            FolderBrowserDialog dialog = new FolderBrowserDialog();

            if (dialog.ShowDialog() == DialogResult.OK)
            {
                try
                {
                    export_loc = dialog.SelectedPath;
                    return true;
                }
                catch (Exception ex)
                {
                    MessageBox.Show("Error: Could not read file from disk. Original error: " + ex.Message);
                    return false;
                }
            }
            else
            {
                return false;
            }
        }

        /// <summary>
        /// Maps an FSCAPIExportPKCS12 result code to a display string: Chinese text for most codes,
        /// and constant-style names for some. For example, 0x13CF maps to the wrong-password text,
        /// and 0x1455 maps to the text saying the private key is marked non-exportable. Any code
        /// not listed returns an empty string, so the message box shown by the caller is blank.
        /// </summary>
        private string ErrCodeMap(int errCode)
        {
            switch (errCode)
            {
                case 0:
                    return "成功";

                // general error
                case 0x1389:
                    return "一般錯誤";
                case 0x138a:
                    return "配置記憶體發生錯誤";
                case 0x138b:
                    return "BUFFER_TOO_SMALL";
                case 0x138c:
                    return "FUNCTION_UNSUPPORT";
                case 0x138d:
                    return "錯誤的參數";
                case 0x138e:
                    return "INVALID_HANDLE";
                case 0x138f:
                    return "試用版期限已過";
                case 0x1390:
                    return "Base64編碼錯誤";

                // certificate error
                case 0x1392:
                    return "無法在MS CryptoAPI Database中找到指定憑證";
                case 0x1393:
                    return "憑證已過期";
                case 0x1394:
                    return "憑證尚未合法,無法使用";
                case 0x1395:
                    return "憑證可能過期或無法使用";
                case 0x1396:
                    return "憑證主旨錯誤";
                case 0x1397:
                    return "無法找到憑證發行者";
                case 0x1398:
                    return "不合法的憑證簽章";
                case 0x1399:
                    return "憑證用途(加解密,簽驗章)不合適";
                case 0x139c:
                    return "憑證已撤銷";
                case 0x139d:
                    return "憑證已撤銷(金鑰洩露)";
                case 0x139e:
                    return "憑證已撤銷(CA compromised)";
                case 0x139f:
                    return "憑證已撤銷(聯盟已變更)";
                case 0x13a0:
                    return "憑證已撤銷(已取代)";
                case 0x13a1:
                    return "憑證已撤銷(已停止)";
                case 0x13a2:
                    return "憑證保留或暫禁";

                // crl error
                case 0x13a6:
                    return "CRL已過期";
                case 0x13a7:
                    return "不合法的CRL";
                case 0x13a8:
                    return "無法找到CRL";

                // cms error
                case 0x13ab:
                    return "Digest錯誤";
                case 0x13ac:
                    return "不合法的簽章";
                case 0x13ad:
                    return "內容錯誤";

                //format error
                case 0x13b0:
                    return "憑證格式錯誤";
                case 0x13b1:
                    return "CRL格式錯誤";
                case 0x13b2:
                    return "錯誤的PKCS7格式";
                case 0x13b3:
                    return "Key的格式錯誤";
                case 0x13b4:
                    return "不合法的PKCS10格式";
                case 0x13b5:
                    return "不合適的格式";
                case 0x13b6:
                    return "不合法的P12格式";

                // other error
                case 0x13ba:
                    return "OBJ_NOT_FOUND";
                case 0x13bb:
                    return "PKCS7_NO_CONTENT";
                case 0x13bc:
                    return "PKCS7_NO_CERTIFICATE";
                case 0x13bd:
                    return "PKCS7_NO_SIGNERINFO";

                //SigProcessObj
                case 0x13C4:
                    return "錯誤的憑證或金鑰";
                case 0x13C5:
                    return "簽章失敗";
                case 0x13C6:
                    return "驗章失敗";
                case 0x13C7:
                    return "加密失敗";
                case 0x13C8:
                    return "解密失敗";
                case 0x13C9:
                    return "產生金鑰失敗";

                case 0x13CE:
                    return "使用者按下取消按鈕";

                // password
                case 0x13CF:
                    return "密碼錯誤";

                // xml
                case 0x13D8:
                    return "無法剖析XML文件";
                case 0x13D9:
                    return "無法在XML中,找到指定的標籤名稱";

                // MSCAPI
                case 0x1451:
                    return "OPENSTORE_ERROR";
                case 0x1452:
                    return "CREATECHAIN_ERROR";
                case 0x1453:
                    return "CRYPTCONTEXT_ERROR";
                case 0x1454:
                    return "找不到關聯的私密金鑰";
                case 0x1455:
                    return "關聯的私密金鑰已被標記成不能匯出";
                case 0x1456:
                    return "STORE_ACCESSDENY";
                case 0x170E:
                    return "File Not Found";
                case 0x170F:
                    return "Path Not Found";
                case 0x1710:
                    return "Network path was not found";
                case 0x1711:
                    return "Unknown logon user name or bad password";
                case 0x1712:
                    return "Access Denied, no right";
                default:
                    return string.Empty;
            }
        }

        /// <summary>
        /// Any exception from VisitLink, including a failure to start the browser, becomes a single
        /// generic message box.
        /// </summary>
        private void linkLB_Download_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
        {
            try
            {
                // Specify that the link was visited.
                this.VisitLink();
            }
            catch (Exception)
            {
                MessageBox.Show("Unable to open link that was clicked.");
            }
        }

        /// <summary>
        /// LinkVisited is set before Process.Start, so the link shows as visited even when opening
        /// the download address fails.
        /// </summary>
        private void VisitLink()
        {
            // Change the color of the link text by setting LinkVisited 
            // to true.
            this.linkLB_Download.LinkVisited = true;

            // Call the Process.Start method to open the default browser 
            // with a URL:
            System.Diagnostics.Process.Start("https://cert.vendor.example/download/SecurityComponent.exe");
        }
    }
}

namespace SolreTro.Properties
{
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.VisualStudio.Editors.SettingsDesigner.SettingsSingleFileGenerator", "11.0.0.0")]
    internal sealed partial class Settings : global::System.Configuration.ApplicationSettingsBase
    {

        /// <summary>
        /// ApplicationSettingsBase.Synchronized wraps the single instance, so Default returns the
        /// same synchronized object on every access.
        /// </summary>
        private static Settings defaultInstance = ((Settings)(global::System.Configuration.ApplicationSettingsBase.Synchronized(new Settings())));

        public static Settings Default
        {
            get
            {
                return defaultInstance;
            }
        }

        /// <summary>
        /// Application-scoped, so it has only a getter. The value comes from the application
        /// config, or from the default in DefaultSettingValueAttribute when the config has none.
        /// </summary>
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("http://127.0.0.1:5080/accounts/")]
        public string AccountServiceUrl
        {
            get
            {
                return ((string)(this["AccountServiceUrl"]));
            }
        }
    }
}
