// Stand-in for the broker's account server, which can't be had here. Answers GET <address>?id=<ID>
// with {"request_id":"…","accounts":[{"login":…,"name":"…"},…]}, the ID's accounts taken from
// accounts.json beside it (an unknown ID gets an empty list) and a new request id every time.
namespace AccountService
{
    using System;
    using System.IO;
    using System.Net;
    using System.Text;
    using Newtonsoft.Json;
    using Newtonsoft.Json.Linq;

    static class Program
    {
        static void Main(string[] args)
        {
            string address = args.Length > 0 ? args[0] : "http://127.0.0.1:5080/accounts/";
            JObject data = JObject.Parse(File.ReadAllText(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "accounts.json")));

            HttpListener listener = new HttpListener();
            listener.Prefixes.Add(address);
            listener.Start();
            Console.WriteLine("Listening on " + address);

            while (true)
            {
                HttpListenerContext context = listener.GetContext();
                JObject answer = new JObject
                {
                    ["request_id"] = Guid.NewGuid().ToString("N"),
                    ["accounts"] = data[context.Request.QueryString["id"] ?? string.Empty] ?? new JArray(),
                };

                byte[] body = Encoding.UTF8.GetBytes(answer.ToString(Formatting.None));
                context.Response.ContentType = "application/json; charset=utf-8";
                context.Response.OutputStream.Write(body, 0, body.Length);
                context.Response.Close();
            }
        }
    }
}
