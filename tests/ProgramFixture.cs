using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using Xunit;

namespace Tests
{
    /// Starts the whole program the way `./run start` does, on its own ports and runtime folder,
    /// logs in as admin and installs DefaultSite's database once; stops it after the last test.
    public class ProgramFixture : IDisposable
    {
        public static readonly string Root = FindRoot();
        public readonly string RuntimeDir = Path.Combine(Path.GetTempPath(), "wi-test-" + Guid.NewGuid().ToString("N"));
        public const int WebPort = 18080, SqlPort = 11433;
        public string Base { get { return "http://127.0.0.1:" + WebPort + "/"; } }
        public string WebRoot { get { return Path.Combine(RuntimeDir, "web"); } }
        public string SqlConn(string database, string pwd = "WebIntelli1")
        {
            return "server=127.0.0.1," + SqlPort + "; uid=sa; pwd=" + pwd + "; database=" + database;
        }
        public readonly Browser Admin;

        public ProgramFixture()
        {
            Start();
            // Install first, as a user does: the sites load with DefaultSite's database at the first login.
            Admin = new Browser(Base);
            Admin.Post("Admin/Install/Install.aspx", InstallForm("WebIntelli1", "btnConfirm"));
            Admin.Post("Admin/Login.aspx", new Dictionary<string, string> { { "tbLogName", "admin" }, { "tbPwd", "admin" }, { "btnLogin", "x" } });
        }

        public Dictionary<string, string> InstallForm(string pwd, string button, string database = "DefaultSite")
        {
            return new Dictionary<string, string> {
                { "tbServerName", "127.0.0.1," + SqlPort }, { "tbUserName", "sa" }, { "tbPwd", pwd },
                { "tbDbName", database }, { "tbSitePath", WebRoot }, { button, "x" } };
        }

        /// An archive made by the rar stand-in from the given files (relative path -> text), as a user's package.
        public byte[] Package(string name, Dictionary<string, string> files)
        {
            string src = Path.Combine(RuntimeDir, "pkg-" + name);
            foreach (var f in files)
            {
                Directory.CreateDirectory(Path.GetDirectoryName(Path.Combine(src, f.Key)));
                File.WriteAllText(Path.Combine(src, f.Key), f.Value);
            }
            string rar = src + ".rar";
            Process.Start(new ProcessStartInfo(Path.Combine(Root, "stubs", "rar", "rar"), "a -r -ep1 -- " + rar + " " + src + "/") { UseShellExecute = false }).WaitForExit();
            return File.ReadAllBytes(rar);
        }

        private static string FindRoot()
        {
            string dir = AppDomain.CurrentDomain.BaseDirectory;
            while (!File.Exists(Path.Combine(dir, "Allavia.slnx"))) dir = Path.GetDirectoryName(dir);
            return dir;
        }

        private Process Run(string command)
        {
            var psi = new ProcessStartInfo("bash", "run " + command) { WorkingDirectory = Root, UseShellExecute = false };
            psi.EnvironmentVariables["RUNTIME_DIR"] = RuntimeDir;
            psi.EnvironmentVariables["WEB_PORT"] = WebPort.ToString();
            psi.EnvironmentVariables["SQL_PORT"] = SqlPort.ToString();
            psi.EnvironmentVariables["NO_BUILD"] = "1";
            return Process.Start(psi);
        }

        /// Starts the program (again, as a user restarts it) and waits until the admin answers.
        public void Start()
        {
            Run("start");
            for (int i = 0; i < 240; i++)
            {
                try
                {
                    var req = (HttpWebRequest)WebRequest.Create(Base + "Admin/Login.aspx");
                    using (var resp = (HttpWebResponse)req.GetResponse())
                        if (resp.StatusCode == HttpStatusCode.OK) return;
                }
                catch (WebException) { }
                Thread.Sleep(500);
            }
            throw new Exception("the program did not start; see " + RuntimeDir + "/logs");
        }

        public void Stop()
        {
            Process p = Run("stop");
            p.WaitForExit();
            // Pooled connections of this process point at the stopped SQL stand-in.
            System.Data.SqlClient.SqlConnection.ClearAllPools();
            Thread.Sleep(1000);
        }

        public void Dispose()
        {
            Stop();
            try { Directory.Delete(RuntimeDir, true); } catch (Exception) { }
        }
    }

    [CollectionDefinition("Program")]
    public class ProgramCollection : ICollectionFixture<ProgramFixture> { }

    /// A browser session: cookies, form posts with the page's own view state and event validation.
    public class Browser
    {
        private readonly string baseUrl;
        private readonly CookieContainer cookies = new CookieContainer();
        public string Url, ContentType;

        public Browser(string baseUrl) { this.baseUrl = baseUrl; }

        private string Send(string url, string method, byte[] body, string contentType)
        {
            var req = (HttpWebRequest)WebRequest.Create(url.StartsWith("http") ? url : baseUrl + url);
            req.CookieContainer = cookies;
            req.Method = method;
            req.Timeout = 180000;
            if (body != null)
            {
                req.ContentType = contentType;
                using (Stream s = req.GetRequestStream()) s.Write(body, 0, body.Length);
            }
            HttpWebResponse resp;
            try { resp = (HttpWebResponse)req.GetResponse(); }
            catch (WebException ex) when (ex.Response != null) { resp = (HttpWebResponse)ex.Response; }
            using (resp)
            using (var reader = new StreamReader(resp.GetResponseStream(), Encoding.UTF8))
            {
                Url = resp.ResponseUri.ToString();
                ContentType = resp.ContentType;
                return reader.ReadToEnd();
            }
        }

        public string Get(string url) { return Send(url, "GET", null, null); }

        /// The hidden fields a browser posts back with the form.
        private static Dictionary<string, string> PageState(string html)
        {
            var fields = new Dictionary<string, string>();
            foreach (Match m in Regex.Matches(html, "<input [^>]*type=\"hidden\"[^>]*>"))
            {
                Match name = Regex.Match(m.Value, " name=\"([^\"]*)\""), value = Regex.Match(m.Value, " value=\"([^\"]*)\"");
                if (name.Success) fields[name.Groups[1].Value] = value.Success ? WebUtility.HtmlDecode(value.Groups[1].Value) : "";
            }
            return fields;
        }

        /// Opens the page, then posts the given fields with its hidden state fields.
        public string Post(string url, Dictionary<string, string> fields)
        {
            return PostBack(url, Get(url), fields);
        }

        /// Posts back a page already opened (its html) to the given url.
        public string PostBack(string url, string html, Dictionary<string, string> fields)
        {
            var all = PageState(html);
            foreach (var f in fields) all[f.Key] = f.Value;
            var sb = new StringBuilder();
            foreach (var f in all) sb.Append(sb.Length > 0 ? "&" : "").Append(WebUtility.UrlEncode(f.Key)).Append('=').Append(WebUtility.UrlEncode(f.Value));
            return Send(url, "POST", Encoding.UTF8.GetBytes(sb.ToString()), "application/x-www-form-urlencoded");
        }

        /// Posts a page (its html, for the hidden state fields, or "") as multipart/form-data with one file field.
        public string Upload(string url, string html, Dictionary<string, string> fields, string fileField, string fileName, byte[] content)
        {
            var all = PageState(html);
            foreach (var f in fields) all[f.Key] = f.Value;
            string boundary = "----wi" + Guid.NewGuid().ToString("N");
            var ms = new MemoryStream();
            Action<string> w = s => { byte[] b = Encoding.UTF8.GetBytes(s); ms.Write(b, 0, b.Length); };
            foreach (var f in all)
                w("--" + boundary + "\r\nContent-Disposition: form-data; name=\"" + f.Key + "\"\r\n\r\n" + f.Value + "\r\n");
            w("--" + boundary + "\r\nContent-Disposition: form-data; name=\"" + fileField + "\"; filename=\"" + fileName + "\"\r\nContent-Type: application/octet-stream\r\n\r\n");
            ms.Write(content, 0, content.Length);
            w("\r\n--" + boundary + "--\r\n");
            return Send(url, "POST", ms.ToArray(), "multipart/form-data; boundary=" + boundary);
        }
    }
}
