namespace SolreTro
{
    using System;
    using System.Net;
    using System.Text;
    using System.Windows.Forms;
    using Newtonsoft.Json;
    using Newtonsoft.Json.Linq;
    using SolreTro.Properties;

    static class Program
    {
        /// <summary>
        /// 應用程式的主要進入點。
        /// </summary>
        [STAThread]
        static void Main()
        {
            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);
            Application.Run(new Form1());
        }

        /// <summary>
        /// Asks the account service (GET address?id=ID) for the MT5 accounts of an ID. True when it
        /// lists at least one: accounts is then the JSON text of that list and request_id the
        /// service's id for the request. False when it cannot be reached, answers an error or
        /// lists none.
        /// </summary>
        public static bool GetAccounts(string id, out string accounts, out string request_id)
        {
            accounts = null;
            request_id = null;

            try
            {
                using (WebClient client = new WebClient())
                {
                    client.Encoding = Encoding.UTF8;
                    JObject answer = JObject.Parse(client.DownloadString(Settings.Default.AccountServiceUrl + "?id=" + Uri.EscapeDataString(id)));
                    JArray list = answer["accounts"] as JArray;

                    if (list == null || list.Count == 0)
                    {
                        return false;
                    }

                    accounts = list.ToString(Formatting.None);
                    request_id = (string)answer["request_id"];
                    return true;
                }
            }
            catch (WebException)
            {
                return false;
            }
        }
    }
}
