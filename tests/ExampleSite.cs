/*
 * Starts the example site as a separate server process for the xUnit tests, waits until it
 * answers, and stops it and deletes its folder at the end. Through the collection fixture, the
 * tests in the "Example site" collection share one ExampleSite, so one server and one site folder
 * serve them all. Browser drives the site over HTTP, keeping cookies and the last page so that
 * Submit can post that page's form back after a Get or Post.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Net.Sockets;
using System.Text.RegularExpressions;
using System.Threading;
using Xunit;

namespace FenviTec.ParkAndPower.Common.Tests
{
    /// <summary>
    /// The example site, served by the README's start script on a free loopback port, in a folder
    /// of its own, for the tests of the window jobs.
    /// </summary>
    public sealed class ExampleSite : IDisposable
    {
        private readonly Process _server;

        public ExampleSite()
        {
            Folder = Path.Combine(Path.GetTempPath(), "ParkAndPowerSite" + Guid.NewGuid().ToString("N"));
            string root = AppDomain.CurrentDomain.BaseDirectory;
            // Climbs one parent at a time from the test output folder to the first folder that
            // holds example; the trailing '/' is trimmed so GetDirectoryName drops a whole
            // segment.
            while (!Directory.Exists(Path.Combine(root, "example")))
            {
                root = Path.GetDirectoryName(root.TrimEnd('/'));
            }
            // Binding to port 0 lets the system pick a free port, and the listener is stopped at
            // once so the server can take that port.
            TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            _server = Process.Start(new ProcessStartInfo("bash", string.Format("\"{0}/example/serve.sh\" {1} \"{2}\"", root, port, Folder)) { UseShellExecute = false });
            Address = "http://127.0.0.1:" + port + "/";
            // Retries once a second until a post to the service gets a success status; the filter
            // lets the exception through on attempt 120, so the server has about two minutes to
            // start.
            for (int attempt = 0; ; attempt++)
            {
                try
                {
                    new Browser(Address).Post("ChargePoint.asmx/VerifyUserRfid", "rfidNo", "", "pinNo", "");
                    return;
                }
                catch (Exception) when (attempt < 120)
                {
                    Thread.Sleep(1000);
                }
            }
        }

        public string Address { get; private set; }

        /// <summary>
        /// The site's copy, where its App_Data and Mail folders are.
        /// </summary>
        public string Folder { get; private set; }

        public Browser SignIn(string mobileNo)
        {
            Browser browser = new Browser(Address);
            browser.Get("SignIn.aspx");
            // Posts the sign-in page's own fields back, plus the mobile number and the button's
            // name and value.
            browser.Submit("MobileNoField", mobileNo, "SignInButton", "Sign in");
            return browser;
        }

        public bool Verifies(string mobileNo, string pin)
        {
            return new Browser(Address).Post("ChargePoint.asmx/VerifyUserMobileNo", "mobileNo", mobileNo, "pinNo", pin).Contains("<ValidUser>true</ValidUser>");
        }

        public void Dispose()
        {
            // Signals the server with kill, then waits up to ten seconds for it to end before its
            // folder is deleted.
            Process.Start("kill", _server.Id.ToString()).WaitForExit();
            _server.WaitForExit(10000);
            Directory.Delete(Folder, true);
        }
    }

    /// <summary>
    /// Keeps the sign-in cookie and the last page, and posts its form back as a browser would.
    /// </summary>
    public sealed class Browser
    {
        private readonly HttpClient _client;
        private string _path;
        private string _page;

        public Browser(string address)
        {
            _client = new HttpClient(new HttpClientHandler { CookieContainer = new CookieContainer() }) { BaseAddress = new Uri(address) };
        }

        public string Get(string path)
        {
            _path = path;
            return _page = _client.GetStringAsync(path).Result;
        }

        /// <summary>
        /// Posts the fields, given as name and value pairs.
        /// </summary>
        public string Post(string path, params string[] fields)
        {
            Dictionary<string, string> form = new Dictionary<string, string>();
            for (int i = 0; i < fields.Length; i += 2)
            {
                // A later pair overwrites an earlier one with the same name, which is how Submit's
                // changed fields win over the page's.
                form[fields[i]] = fields[i + 1];
            }
            HttpResponseMessage response = _client.PostAsync(path, new FormUrlEncodedContent(form)).Result;
            // Keeps the path after any redirect, so that Submit posts to the page that was
            // actually shown.
            _path = response.RequestMessage.RequestUri.PathAndQuery.TrimStart('/');
            return _page = response.EnsureSuccessStatusCode().Content.ReadAsStringAsync().Result;
        }

        /// <summary>
        /// Posts the last page's hidden and text fields back, with the given fields changed.
        /// </summary>
        public string Submit(params string[] fields)
        {
            List<string> form = new List<string>();
            // Matches a value written either before the name or after the name and id; a field
            // with no value gives an empty string.
            foreach (Match field in Regex.Matches(_page, "<input type=\"(?:hidden|text)\"(?: value=\"(?<value>[^\"]*)\")? name=\"(?<name>[^\"]+)\"(?: id=\"[^\"]*\" value=\"(?<value>[^\"]*)\")?"))
            {
                form.Add(field.Groups["name"].Value);
                form.Add(WebUtility.HtmlDecode(field.Groups["value"].Value));
            }
            form.AddRange(fields);
            return Post(_path, form.ToArray());
        }
    }

    [CollectionDefinition("Example site")]
    public class ExampleSiteCollection : ICollectionFixture<ExampleSite>
    {
    }
}
