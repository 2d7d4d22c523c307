namespace SolreTro
{
    /// <summary>
    /// One MT5 account of the account service's answer.
    /// </summary>
    public class JsonData_account
    {
        public long login { get; set; }

        public string name { get; set; }
    }
}
