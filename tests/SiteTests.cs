using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.IO;
using Allavia.Quick;
using Xunit;

namespace Tests
{
    /// Site operations through Admin/SiteManage/SiteOp.aspx (and the site templates list).
    [Collection("Program")]
    public class SiteTests
    {
        private readonly ProgramFixture app;
        private readonly Browser web;
        /// <summary>
        /// The fixture, with its web root and databases, is shared by every class in the "Program"
        /// collection, and sites made here persist, so each test uses site names no other test
        /// uses.
        /// </summary>
        public SiteTests(ProgramFixture app) { this.app = app; web = new Browser(app.Base); }

        /// <summary>
        /// Every site operation is a GET carrying optype and its arguments; replies start with
        /// "ok;" or "error;-1;".
        /// </summary>
        private string Op(string query) { return web.Get("Admin/SiteManage/SiteOp.aspx?" + query); }
        private string Folder(string site) { return Path.Combine(app.WebRoot, site); }
        private bool DbExists(string name)
        {
            // Each site gets a database named like the site, so its presence is checked in
            // master's sysdatabases.
            return SqlDbDo.ReadToIntValue(app.SqlConn("master"), "SELECT COUNT(*) FROM master.dbo.sysdatabases WHERE name = @n", new SqlParameter("@n", name)) > 0;
        }
        /// <summary>
        /// WebSites.define under the web root's App_Data records all sites; tests match its site
        /// elements as text.
        /// </summary>
        private string SitesFile() { return File.ReadAllText(Path.Combine(app.WebRoot, "App_Data", "WebSites.define")); }

        [Fact]
        public void ListAndDetailGiveTheSites()
        {
            Assert.StartsWith("ok;[{name:'DefaultSite',title:'默认站点',state:'2'", Op("optype=list"));
            Assert.Contains("dbName:'", Op("optype=detail&sitename=DefaultSite"));
            Assert.StartsWith("ok;[{name:'basic'", web.Get("Admin/TemplateOperate.aspx?optype=listsitetemp"));
        }

        [Fact]
        public void CreateBaseTemplateAndUploadedSites()
        {
            // fullUrl joins the fixture's web port and the site name as a folder, ending in a
            // slash.
            Assert.StartsWith("ok;[{name:'base1',title:'Base One',state:'2',fullUrl:'http://127.0.0.1:" + ProgramFixture.WebPort + "/base1/'", Op("optype=create&newname=base1&newtitle=Base One"));
            Assert.True(File.Exists(Path.Combine(Folder("base1"), "App_Data", "ContentSource.define")));
            Assert.True(File.Exists(Path.Combine(Folder("base1"), "~PBT_Res", "borderTemplates.define")));

            Assert.Contains("name:'tpl1'", Op("optype=create&newname=tpl1&newtitle=Tpl&tempname=basic"));
            Assert.True(File.Exists(Path.Combine(Folder("tpl1"), "Default.aspx.define")));
            // A site made from a template gets the template's pages but no Db.bak in its App_Data.
            Assert.False(File.Exists(Path.Combine(Folder("tpl1"), "App_Data", "Db.bak")));

            string define = File.ReadAllText(Path.Combine(ProgramFixture.Root, "web", "Default.aspx.define"));
            // p.aspx gets a define copied from the web root's Default.aspx so it can be registered
            // as a page.
            byte[] package = app.Package("site", new Dictionary<string, string> { { "news/a.htm", "<p>uploaded</p>" }, { "news/p.aspx", "" }, { "news/p.aspx.define", define } });
            // The archive goes in the multipart field "package" with a .rar file name.
            string reply = web.Upload("Admin/SiteManage/SiteOp.aspx?optype=create&newname=up1&newtitle=Up", "", new Dictionary<string, string>(), "package", "up.rar", package);
            Assert.Contains("name:'up1'", reply);
            Assert.True(File.Exists(Path.Combine(Folder("up1"), "news", "a.htm")));
            // The package's pages are registered with the site.
            Assert.Equal("ok;", web.Get("Admin/File/Operate.aspx?sitename=up1&optype=freshpage&path=" + System.Uri.EscapeDataString("~\\news\\p.aspx")));
            // A package that does not unpack is not taken as the site's source.
            web.Upload("Admin/SiteManage/SiteOp.aspx?optype=create&newname=bad1&newtitle=Bad", "", new Dictionary<string, string>(), "package", "bad.rar", System.Text.Encoding.ASCII.GetBytes("not an archive"));
            // This only checks that bad1 is not recorded with the _Upload template. Whether bad1
            // exists at all is not checked.
            Assert.DoesNotMatch("<site name=\"bad1\"[^>]*template=\"_Upload\"", SitesFile());

            // Template and uploaded sites get a database and a record, the same as a plain site.
            foreach (string site in new[] { "base1", "tpl1", "up1" })
            {
                Assert.True(DbExists(site), site);
                Assert.Contains("<site name=\"" + site + "\"", SitesFile());
                Assert.Contains("name:'" + site + "'", Op("optype=list"));
            }
        }

        [Fact]
        public void RenamePauseAndRunChangeTitleAndState()
        {
            // Names are found in any spelling: as created, in lower case, and as the sites file has it.
            Assert.StartsWith("ok;[{name:'MixCase1',title:'S'", Op("optype=create&newname=MixCase1&newtitle=S"));
            Assert.Contains("title:'Renamed'", Op("optype=rensite&sitename=MixCase1&newtitle=Renamed"));
            Assert.Contains("title:'It\\u0027s'", Op("optype=rensite&sitename=MixCase1&newtitle=It's"));
            // Pausing gives state 3 and an empty fullUrl; run gives state 2 and a URL again.
            Assert.Contains("state:'3',fullUrl:''", Op("optype=pause&sitename=mixcase1"));
            Assert.Contains("state:'2',fullUrl:'http", Op("optype=run&sitename=MixCase1"));

            // DefaultSite is renamed and paused, then put back, because ListAndDetailGiveTheSites
            // expects its title and state 2.
            Assert.Contains("title:'默认站点2'", Op("optype=rensite&sitename=DefaultSite&newtitle=默认站点2"));
            Assert.Contains("title:'默认站点'", Op("optype=rensite&sitename=DefaultSite&newtitle=默认站点"));
            Assert.Contains("state:'3'", Op("optype=pause&sitename=DefaultSite"));
            Assert.Contains("state:'2'", Op("optype=run&sitename=DefaultSite"));
        }

        [Fact]
        public void CloneCopiesFolderAndDatabase()
        {
            Op("optype=create&newname=orig1&newtitle=O");
            Assert.Contains("name:'copy1',title:'Copy',state:'2'", Op("optype=clone&sitename=orig1&newname=copy1&newtitle=Copy"));
            Assert.True(File.Exists(Path.Combine(Folder("copy1"), "App_Data", "ContentSource.define")));
            Assert.True(DbExists("copy1"));
            // A taken name gives the next free one, and the answer tells of the site made.
            Assert.Contains("name:'copy2',title:'Copy'", Op("optype=clone&sitename=orig1&newname=copy1&newtitle=Copy"));
        }

        [Fact]
        public void PublishWritesAPackage()
        {
            Op("optype=create&newname=pub1&newtitle=P");
            // The stamp is read before and after the call, so a publish that crosses an hour still
            // matches. The two further digits follow the hour.
            string before = DateTime.Now.ToString("yyMMdd-HH");
            string reply = Op("optype=publish&sitename=pub1");
            Assert.Matches("publishFile:'Download/PublishFiles/pub1_(" + before + "|" + DateTime.Now.ToString("yyMMdd-HH") + ")[0-9]{2}\\.rar'", reply);
            Assert.NotEmpty(Directory.GetFiles(Path.Combine(app.WebRoot, "Admin", "Download", "PublishFiles"), "pub1_*.rar"));
            // The sites file also keeps the path of the last package.
            Assert.Matches("<site name=\"pub1\"[^>]*publishFile=\"[^\"]*pub1_[0-9-]+\\.rar\"", SitesFile());
        }

        [Fact]
        public void BackupArchivesAndRestoreBringsTheSiteBack()
        {
            Op("optype=create&newname=bk1&newtitle=B");
            // Backup sets state 5 and removes both the folder and the database. Only
            // Admin/App_Data/Backup/<name>.rar is left.
            Assert.Contains("state:'5'", Op("optype=backup&sitename=bk1"));
            Assert.False(Directory.Exists(Folder("bk1")));
            Assert.True(File.Exists(Path.Combine(app.WebRoot, "Admin", "App_Data", "Backup", "bk1.rar")));
            Assert.False(DbExists("bk1"));

            // Restore rebuilds the folder and the database from that archive.
            Assert.Contains("state:'2'", Op("optype=restore&sitename=bk1"));
            Assert.True(File.Exists(Path.Combine(Folder("bk1"), "App_Data", "ContentSource.define")));
            Assert.True(DbExists("bk1"));
        }

        [Fact]
        public void DeleteRemovesFolderDatabaseAndRecord()
        {
            Op("optype=create&newname=del1&newtitle=D");
            Assert.Equal("ok;", Op("optype=delete&sitename=del1"));
            Assert.False(Directory.Exists(Folder("del1")));
            Assert.False(DbExists("del1"));
            Assert.DoesNotContain("name=\"del1\"", SitesFile());
        }

        [Fact]
        public void UnknownOperationIsRefusedAndChangesNothing()
        {
            string before = SitesFile();
            Assert.StartsWith("error;-1;", Op("optype=bogus&sitename=DefaultSite"));
            // An empty new name is refused for both create and clone.
            Assert.StartsWith("error;-1;", Op("optype=create&newname=&newtitle=Nameless"));
            Assert.StartsWith("error;-1;", Op("optype=clone&sitename=DefaultSite&newname=&newtitle=Nameless"));
            // An empty name must not leave a nameless ".mdf" database file behind.
            Assert.False(File.Exists(Path.Combine(app.WebRoot, "App_Data", ".mdf")));
            // Refused operations leave the sites file byte for byte the same.
            Assert.Equal(before, SitesFile());
        }

        [Fact]
        public void AfterARestartTemplateSitesServeAndBackupsRestore()
        {
            Op("optype=create&newname=home1&newtitle=Home&tempname=basic");
            Op("optype=create&newname=bk2&newtitle=B2");
            Op("optype=backup&sitename=bk2");
            // After a restart the state is read back from disk. The backed-up site must still list
            // with state 5 and restore, and the template site's home page must serve.
            app.Stop();
            app.Start();
            Assert.Contains("name:'bk2',title:'B2',state:'5'", Op("optype=list"));
            Assert.Contains("state:'2'", Op("optype=restore&sitename=bk2"));
            Assert.Contains("<title>首页</title>", web.Get("home1/"));
        }
    }
}
