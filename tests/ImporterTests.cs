using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Xml.Linq;
using Xunit;

namespace MediaImporter.Tests
{
    // Jobs 1 and 2, which both parts do alike, through the served Media page and dialog
    public abstract class ImporterTests
    {
        protected readonly Site site;

        protected ImporterTests(Site site)
        {
            this.site = site;
            if (Directory.Exists(site.ImportFolder))
                Directory.Delete(site.ImportFolder, true);
            Directory.CreateDirectory(site.ImportFolder);
        }

        protected string WriteFile(string name, string text)
        {
            string path = Path.Combine(site.ImportFolder, name);
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            File.WriteAllText(path, text);
            return path;
        }

        [Fact]
        public void MenuOpensTheDialogRightAfterCreate()
        {
            XElement root = site.MediaPage().Descendants("li").First(li => (string)li.Attribute("id") == "-1");
            List<XElement> menu = root.Elements("a").ToList();
            XElement action = menu[menu.FindIndex(a => a.Value == "create") + 1];
            Assert.Equal("Import Media from Server", action.Value);
            Match link = Regex.Match((string)action.Attribute("onclick"), @"nodeID = '(-1)'; openModal\('(dialogs/ImportMedia\.aspx\?id=)' \+ nodeID");
            Assert.True(link.Success);
            Assert.Contains("DirTreeView", site.Dialog(link.Groups[2].Value + link.Groups[1].Value));
        }

        [Fact]
        public void DialogListsTheImportFolderWithIcons()
        {
            WriteFile("docs/report.pdf", "pdf");
            WriteFile("photo.jpg", "jpg");
            Dictionary<string, Match> nodes = Site.TreeNodes(site.Dialog("dialogs/ImportMedia.aspx?id=-1"));
            Assert.Equal(new[] { "import", "docs", "report.pdf", "photo.jpg" }, nodes.Keys);
            Assert.EndsWith("importMedia/folder.png", nodes["docs"].Groups[1].Value);
            Assert.EndsWith("importMedia/file.png", nodes["report.pdf"].Groups[1].Value);
            Assert.EndsWith("importMedia/picture.png", nodes["photo.jpg"].Groups[1].Value);
        }

    }

    public class Part001Tests : ImporterTests, IClassFixture<Site001>
    {
        public Part001Tests(Site001 site) : base(site) { }
    }

    public class Part002Tests : ImporterTests, IClassFixture<Site002>
    {
        public Part002Tests(Site002 site) : base(site) { }
    }
}
