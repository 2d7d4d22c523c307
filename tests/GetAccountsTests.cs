using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;
using SolreTro.Properties;
using Xunit;

namespace SolreTro.Tests
{
    [Collection("account service")]
    public class GetAccountsTests
    {
        [Fact]
        public void IdWithTwoAccountsGivesBothAndTheRequestId()
        {
            Assert.True(Program.GetAccounts("A123456789", out string accounts, out string request_id));

            var list = JsonConvert.DeserializeObject<List<JsonData_account>>(accounts);
            Assert.Equal(new[] { "1001_Demo", "1002_Live" }, list.Select(a => a.login + "_" + a.name));
            Assert.False(string.IsNullOrEmpty(request_id));
        }

        [Fact]
        public void UnknownIdGivesFalse()
        {
            Assert.False(Program.GetAccounts("X000000000", out _, out _));
        }

        [Fact]
        public void ServiceNotRunningGivesFalse()
        {
            string address = Settings.Default.AccountServiceUrl;
            // Nothing listens on port 1, so the download throws WebException and GetAccounts
            // returns false; the finally block restores the shared setting for later tests.
            Settings.Default["AccountServiceUrl"] = "http://127.0.0.1:1/accounts/";
            try
            {
                Assert.False(Program.GetAccounts("A123456789", out _, out _));
            }
            finally
            {
                Settings.Default["AccountServiceUrl"] = address;
            }
        }
    }
}
