using System.Collections.Generic;
using System.IO;
using Xunit;

namespace Tests
{
    /// Log in, change the password, install, console (Admin/Login, ChangePwd, Install, Default).
    [Collection("Program")]
    public class StartTests
    {
        private readonly ProgramFixture app;
        public StartTests(ProgramFixture app) { this.app = app; }

        private Browser LogIn(string pwd)
        {
            var b = new Browser(app.Base);
            // Posting the control names with btnLogin acts as a click on the login button.
            b.Post("Admin/Login.aspx", new Dictionary<string, string> { { "tbLogName", "admin" }, { "tbPwd", pwd }, { "btnLogin", "x" } });
            return b;
        }

        [Fact]
        public void LoginOpensTheConsoleAndAWrongPasswordDoesNot()
        {
            Browser b = LogIn("admin");
            // Url is the address after redirects, so this is the console for the default site.
            Assert.EndsWith("Admin/Default.aspx?sitename=DefaultSite", b.Url);
            Assert.Equal("text/html; charset=utf-8", b.ContentType);

            var wrong = new Browser(app.Base);
            string html = wrong.Post("Admin/Login.aspx", new Dictionary<string, string> { { "tbLogName", "admin" }, { "tbPwd", "nope" }, { "btnLogin", "x" } });
            Assert.Contains("用户名或密码错误!", html);
            // A failed login leaves no session, so the console sends the browser back to the login
            // page.
            wrong.Get("Admin/Default.aspx");
            Assert.EndsWith("Admin/Login.aspx", wrong.Url);
        }

        [Fact]
        public void ConsoleNeedsASessionAndLinksTheFirstRunningSite()
        {
            var anonymous = new Browser(app.Base);
            anonymous.Get("Admin/Default.aspx?sitename=DefaultSite");
            Assert.EndsWith("Admin/Login.aspx", anonymous.Url);

            Browser b = LogIn("admin");
            // Without sitename the console redirects to one naming the first running site.
            string html = b.Get("Admin/Default.aspx");
            Assert.EndsWith("Admin/Default.aspx?sitename=DefaultSite", b.Url);
            Assert.Contains("ColumnManage/ColumnTree.aspx?sitename=DefaultSite", html);
            Assert.Contains("FileManage/FileTree.aspx?sitename=DefaultSite", html);
            // The console's script runs the site operations and opens the password dialog as a window.
            Assert.Contains("'SiteManage/SiteOp.aspx?optype=create&newname='", html);
            Assert.Contains("window.open('ChangePwd.aspx'", html);
        }

        [Fact]
        public void ChangedPasswordLogsInAndMismatchIsRefused()
        {
            Browser b = LogIn("admin");
            var form = new Dictionary<string, string> { { "tbOldPwd", "admin" }, { "tbNewPwd", "secret1" }, { "tbRptPwd", "secret2" }, { "btnConfirm", "x" } };
            Assert.Contains("新密码两次输入不一致!", b.Post("Admin/ChangePwd.aspx", form));
            form["tbRptPwd"] = "secret1";
            Assert.Contains("window.close()", b.Post("Admin/ChangePwd.aspx", form));
            // The finally block sets the password back to "admin", which every other test logs in
            // with.
            try
            {
                // Once the password is changed, the old one is refused.
                Assert.EndsWith("Admin/Login.aspx", LogIn("admin").Url);
                Assert.Contains("Admin/Default.aspx", LogIn("secret1").Url);
            }
            finally
            {
                form = new Dictionary<string, string> { { "tbOldPwd", "secret1" }, { "tbNewPwd", "admin" }, { "tbRptPwd", "admin" }, { "btnConfirm", "x" } };
                b.Post("Admin/ChangePwd.aspx", form);
            }
            Assert.Contains("Admin/Default.aspx", LogIn("admin").Url);
        }

        [Fact]
        public void InstallTestsTheConnectionAndWritesTheSettings()
        {
            Browser b = LogIn("admin");
            // btnTestConn only tries the connection. The first argument is the sa password, as the
            // stored string shows.
            Assert.Contains("数据库连接成功!", b.Post("Admin/Install/Install.aspx", app.InstallForm("WebIntelli1", "btnTestConn")));
            Assert.Contains("数据库连接出错!", b.Post("Admin/Install/Install.aspx", app.InstallForm("wrong", "btnTestConn")));

            // btnConfirm writes the settings and then moves on to the site's Default.aspx.
            b.Post("Admin/Install/Install.aspx", app.InstallForm("WebIntelli1", "btnConfirm"));
            Assert.Equal(app.Base + "Default.aspx", b.Url);
            string settings = File.ReadAllText(Path.Combine(app.WebRoot, "Admin", "App_Data", "CommmonConst.define"));
            // The database name is stored as the $_DbName_$ placeholder, not as a fixed name.
            Assert.Contains("value=\"server=127.0.0.1," + ProgramFixture.SqlPort + "; uid=sa; pwd=WebIntelli1; database=$_DbName_$\"", settings);
            Assert.Contains("dbName=\"DefaultSite\"", File.ReadAllText(Path.Combine(app.WebRoot, "App_Data", "WebSites.define")));
            // The site path as entered is the one written.
            Assert.Contains("name=\"AllSitesRootPath\" value=\"" + app.WebRoot + "\"", settings);

            // The loaded DefaultSite moves to the database just installed, without a restart.
            try
            {
                // The third argument names the database to install into.
                b.Post("Admin/Install/Install.aspx", app.InstallForm("WebIntelli1", "btnConfirm", "OtherDb"));
                Assert.Contains("dbName:'OtherDb'", b.Get("Admin/SiteManage/SiteOp.aspx?optype=detail&sitename=DefaultSite"));
            }
            finally { b.Post("Admin/Install/Install.aspx", app.InstallForm("WebIntelli1", "btnConfirm")); }
            // Installing again with the default puts DefaultSite back on its own database.
            Assert.Contains("dbName:'DefaultSite'", b.Get("Admin/SiteManage/SiteOp.aspx?optype=detail&sitename=DefaultSite"));
        }

        [Fact]
        public void InstallAfterSetupNeedsTheAdmin()
        {
            var anonymous = new Browser(app.Base);
            anonymous.Get("Admin/Install/Install.aspx");
            Assert.EndsWith("Admin/Login.aspx", anonymous.Url);
            // Without a session, a confirm post must not change the site records.
            anonymous.Post("Admin/Install/Install.aspx", app.InstallForm("WebIntelli1", "btnConfirm", "Hijacked"));
            Assert.DoesNotContain("Hijacked", File.ReadAllText(Path.Combine(app.WebRoot, "App_Data", "WebSites.define")));
        }
    }
}
