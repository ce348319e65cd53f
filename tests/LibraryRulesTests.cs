using System.Collections.Specialized;
using System.IO;
using System.Xml;
using Allavia.Quick;
using Allavia.WebIntelli.Common;
using Allavia.WebIntelli.Core;
using Xunit;

namespace Tests
{
    /// Rules of the helper libraries (001/015/002/003) that the jobs rest on; no request needed.
    public class LibraryRulesTests
    {
        [Fact]
        public void AdjustNameAndTitleMakeTheNextFreeName()
        {
            // AdjustName trims, then adds one to a trailing number, or appends 1 when there is
            // none: "test2" gives "test3".
            Assert.Equal("test3", Todo.AdjustName("test2"));
            Assert.Equal("news1", Todo.AdjustName(" news "));
            // AdjustTitle drops the space before the bracket and adds one inside it; without a
            // bracket it appends "(1)".
            Assert.Equal("page(3)", Todo.AdjustTitle("page (2)"));
            Assert.Equal("page(1)", Todo.AdjustTitle("page"));
        }

        [Fact]
        public void ConversionsFallBackToTheirDefaults()
        {
            Assert.Equal(2.5f, Todo.ToFloat("2.5", 1f));
            // A null value gives the default.
            Assert.Equal(1f, Todo.ToFloat(null, 1f));
            Assert.Equal(1f, Todo.ToFloat("x", 1f));
            // A missing value gives the caller's default, as unparsable text does.
            Assert.Equal(-2, Todo.ToInt32(null, -2));
            Assert.Equal(7, DataDo.GetInt("missing", new NameValueCollection(), 7));
            Assert.True(Todo.IsIP("127.0.0.1"));
            // A list of two addresses is not one IP.
            Assert.False(Todo.IsIP("10.0.0.1, 10.0.0.2"));
            Assert.Equal("21232F297A57A5A743894AE4A801FC3", Todo.MD5("admin"));
        }

        [Fact]
        public void DataRowAndDictionaryReadersTreatOnlyTrueAsTrue()
        {
            // Column names are trimmed, so " startIndex" is read as startIndex.
            var dt = DataDo.CreateDataTableBy("notNull, startIndex");
            Assert.True(DataDo.AddDataCol(dt, "hidden"));
            // Adding an existing column returns false.
            Assert.False(DataDo.AddDataCol(dt, "hidden"));
            var dr = dt.NewRow();
            // GetBool trims and ignores case; "yes" is not true.
            dr["notNull"] = " True ";
            dr["startIndex"] = "12";
            dr["hidden"] = "yes";
            Assert.True(DataDo.GetBool("notNull", dr));
            Assert.False(DataDo.GetBool("hidden", dr));
            Assert.Equal(12, DataDo.GetInt("startIndex", dr));
            var sd = new StringDictionary { { "notNull", "true" } };
            Assert.True(DataDo.GetBool("notNull", sd));
            // A missing key reads as false.
            Assert.False(DataDo.GetBool("missing", sd));
        }

        [Fact]
        public void QDataTableGivesItsFirstRowAsJson()
        {
            var q = new QDataTable("name,title");
            q["name"] = "a\"b";
            q["title"] = "标题";
            // The quote is escaped with a backslash; non-ASCII text is kept as it is.
            Assert.Equal("{\"name\":\"a\\\"b\",\"title\":\"标题\"}", q.ToJson().ToString());
        }

        [Fact]
        public void RegularPathFoldsSeparatorRuns()
        {
            string p = @"c:\a//b\/c.txt";
            // true gives a file path with backslashes; false gives a virtual path with slashes.
            FileDo.RegularPath(ref p, true);
            Assert.Equal(@"c:\a\b\c.txt", p);
            p = @"~\a\\b/c.aspx";
            FileDo.RegularPath(ref p, false);
            Assert.Equal("~/a/b/c.aspx", p);
        }

        [Fact]
        public void MappingPathResolvesSitePartAndProtocolPaths()
        {
            string url, rel = "";
            // From ~/a/b/p.aspx, two folders deep, ~/css/a.css is reached by ../../.
            Assert.True(MappingPath.BySiteVirPath(out url, "~/css/a.css", "~/a/b/p.aspx", ref rel));
            Assert.Equal("../../css/a.css", url);
            rel = "";
            // "$/" marks a path inside the part's folder under ~parts.
            Assert.True(MappingPath.ByPartVirPath(out url, "$/img/x.gif", "~/p.aspx", "List", ref rel));
            Assert.Equal("~parts/List/img/x.gif", url);
            // A plain relative path is not a site path and gives false.
            Assert.False(MappingPath.BySiteVirPath(out url, "img/x.gif", "~/p.aspx", ref rel));
            // Backslashes in a protocol path become slashes.
            Assert.Equal("http://host/a/b", MappingPath.ByAutoPage(@"http:\\host\a\b", "~/p.aspx"));
            // Page-relative paths, short folder names among them, become site paths.
            Assert.Equal("~/m/b/a/x.css", MappingPath.ToSiteVirPath("a/x.css", "~/m/b/p.htm"));
            // "../" from ~/m/b goes up to ~/m.
            Assert.Equal("~/m/x.css", MappingPath.ToSiteVirPath("../x.css", "~/m/b/p.htm"));
            Assert.Equal("~/css/common.css", MappingPath.ToSiteVirPath("../../css/common.css", "~/m/b/p.htm"));
            // The run-site copy maps the same way.
            Assert.Equal("~/m/b/a/x.css", CommonCore.MappingPath.ToSiteVirPath("a/x.css", "~/m/b/p.htm"));
            Assert.Equal("~/css/common.css", CommonCore.MappingPath.ToSiteVirPath("../../css/common.css", "~/m/b/p.htm"));
        }

        [Fact]
        public void FolderCopyFailsWhenAnyChildFails()
        {
            string dir = Path.Combine(Path.GetTempPath(), "copy" + System.Guid.NewGuid().ToString("N"));
            // One child folder's file is taken at the target, the other copies well; tried both
            // ways round, as the folders are listed in no fixed order.
            foreach (string taken in new[] { "a", "b" })
            {
                string src = Path.Combine(dir, "src" + taken), dst = Path.Combine(dir, "dst" + taken);
                foreach (string child in new[] { "a", "b" })
                {
                    Directory.CreateDirectory(Path.Combine(src, child));
                    File.WriteAllText(Path.Combine(src, child, "x.txt"), "new");
                }
                // An existing file at the target makes that child's copy fail.
                Directory.CreateDirectory(Path.Combine(dst, taken));
                File.WriteAllText(Path.Combine(dst, taken, "x.txt"), "old");
                Assert.False(FolderDo.Copy(src, dst));
            }
            Directory.Delete(dir, true);
        }

        [Fact]
        public void PagedQueryKeepsTheWholeConditionTogether()
        {
            var q = new SelectQuery(true) { Select = "*", From = "news", Where = "a = 1 or a = 2", IdField = "sys_id", OrderBy = "sys_id" };
            // The pager adds its own condition with "and", so an "or" clause must stay in brackets
            // or it would match rows outside the page.
            Assert.Contains("and (a = 1 or a = 2)", q.GetPagerSql(10, 1));
        }

        [Fact]
        public void XmlCollectionsReadAndWriteAroundOtherNodes()
        {
            var doc = new XmlDocument();
            doc.LoadXml("<r><!-- note --><p name=\"a\" value=\"1\"/></r>");
            // An empty node name reads every child element; the comment node is passed over.
            NameValueCollection all = new XmlElem(doc.DocumentElement).ReadChildNodesCol("", "name", "value");
            Assert.Equal("1", all["a"]);
            // ElviBex's copy: an empty node name writes to the child elements with that key.
            Assert.True(new ElviBex.XmlDomNode(doc.DocumentElement).WriteCollection("", "name", "value", new NameValueCollection { { "a", "5" } }));
            // LastChild is the p element, as the comment comes first.
            Assert.Equal("5", doc.DocumentElement.LastChild.Attributes["value"].Value);
        }

        [Fact]
        public void AlertTextStaysOneScriptString()
        {
            // Backslash doubles, CR and LF become escapes, the double quote becomes a full-width
            // one, and "</" becomes "<\/" so the text cannot end the script block.
            Assert.Equal("a\\\\b\\r\\n＂<\\/script>", Todo.ConvertMsgForAlert("a\\b\r\n\"</script>"));
        }

        [Fact]
        public void ValueColRecordsOnlyChangedValuesOnce()
        {
            var vc = new ValueCol(new NameValueCollection { { "count", "5" } });
            // A value equal after trimming is not a change.
            vc["count"] = " 5 ";
            Assert.False(vc.IsModified);
            vc["count"] = "6";
            vc["count"] = "7";
            // Several changes to one key keep only the last.
            Assert.Equal("7", vc.NeedWriteData["count"]);
            Assert.Equal("7", vc["count"]);
        }

        [Fact]
        public void ColourPlaceholderIsReplacedInTemplates()
        {
            // Every "$color" is replaced, not only the first.
            string css = ".b{border:1px solid #$color;color:#$color}";
            TemplateManage.ReplaceColorByColor("ff8000", ref css);
            Assert.Equal(".b{border:1px solid #ff8000;color:#ff8000}", css);
        }

        [Fact]
        public void ChangeGifRecoloursThePaletteOnce()
        {
            string dir = Path.Combine(Path.GetTempPath(), "gif" + System.Guid.NewGuid().ToString("N")) + Path.DirectorySeparatorChar;
            Directory.CreateDirectory(dir);
            // GIF89a, 1x1, global colour table of two entries (grey, white), one image.
            byte[] gif = {
                0x47, 0x49, 0x46, 0x38, 0x39, 0x61, 1, 0, 1, 0, 0x80, 0, 0,
                0x80, 0x80, 0x80, 0xFF, 0xFF, 0xFF,
                0x2C, 0, 0, 0, 0, 1, 0, 1, 0, 0, 2, 2, 0x44, 0x01, 0, 0x3B };
            File.WriteAllBytes(dir + "bd.gif", gif);

            // The "*" in the name pattern takes the colour; the path is given under the virtual
            // folder.
            Assert.Equal("~/img/bd_ff0000.gif", GifColor.ChangeGif("ff0000", "bd.gif", "bd_*.gif", dir, dir, "~/img/"));
            byte[] outGif = File.ReadAllBytes(dir + "bd_ff0000.gif");
            // The same length shows only colour values were rewritten.
            Assert.Equal(gif.Length, outGif.Length);
            // The grey entry takes the red hue: red is now its strongest channel.
            Assert.True(outGif[13] > outGif[14] && outGif[13] > outGif[15]);
            // Bytes past the palette stay as they were.
            Assert.Equal(gif[20], outGif[20]);
            // A second call finds the file and gives the same path without rewriting it.
            Assert.Equal("~/img/bd_ff0000.gif", GifColor.ChangeGif("ff0000", "missing.gif", "bd_*.gif", dir, dir, "~/img/"));
            // Colour text that cannot be read falls back to 808080.
            Assert.Equal("808080", GifColor.RegularColorStr("nonsense"));
            Directory.Delete(dir, true);

            // Lightness 0 is white; saturation stays within the HLS scale.
            int grey = System.Drawing.Color.FromArgb(128, 128, 128).ToArgb();
            Assert.Equal(System.Drawing.Color.White.ToArgb(), GifDll.RGB_LPercent(grey, 0));
            // Must not throw for a percentage above 100.
            GifDll.RGB_SPercent(System.Drawing.Color.FromArgb(255, 0, 0).ToArgb(), 150);
        }
    }
}
