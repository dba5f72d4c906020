/*
 * Tests the Media Importer through a live site, one part per fixture, by writing files into the
 * site's import folder, posting the dialog as a browser would, and reading the results off the
 * served Media page and the disk. The abstract class holds the checks both parts share, and each
 * subclass binds them to its own fixture site. xUnit builds a new instance for every test, so the
 * constructor empties the import folder each time, while the fixture site and the media it holds
 * last for the whole class. AssertMediaFolder is the one check that differs between the parts.
 */
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading;
using System.Xml.Linq;
using Xunit;

namespace MediaImporter.Tests
{
    // The menu, dialog, import and failed import, which both parts do alike, through the served Media page and dialog
    public abstract class ImporterTests
    {
        /// <summary>
        /// Media stay on the site between tests and MediaItem returns the first item with a given
        /// name, so each test uses file names that no other test uses.
        /// </summary>
        protected readonly Site site;

        protected ImporterTests(Site site)
        {
            this.site = site;
            // The folder is deleted and made again rather than only emptied, because the folder
            // import in part 002 removes the import folder itself.
            if (Directory.Exists(site.ImportFolder))
                Directory.Delete(site.ImportFolder, true);
            Directory.CreateDirectory(site.ImportFolder);
        }

        // The folder in /media/ that a part gives an imported file, beside its media item's id
        protected abstract void AssertMediaFolder(string mediaId, string folder);

        protected string WriteFile(string name, string text)
        {
            string path = Path.Combine(site.ImportFolder, name);
            // Makes subfolders for names such as "docs/report.pdf".
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            File.WriteAllText(path, text);
            return path;
        }

        protected void DrawImage(string name, int width, int height)
        {
            // The ".png" check is case-sensitive, so "LOGO.PNG" is written as JPEG data under a
            // PNG name.
            using (Bitmap bitmap = new Bitmap(width, height))
                bitmap.Save(Path.Combine(site.ImportFolder, name), name.EndsWith(".png") ? ImageFormat.Png : ImageFormat.Jpeg);
        }

        protected static XElement Child(XElement media, string name)
        {
            // Only the item's direct children are searched, in its nested ul, and an item that has
            // no ul makes Element return null and this line throw.
            return media.Element("ul").Elements("li").FirstOrDefault(li => (string)li.Element("b") == name);
        }

        [Fact]
        public void MenuOpensTheDialogRightAfterCreate()
        {
            XElement root = site.MediaPage().Descendants("li").First(li => (string)li.Attribute("id") == "-1");
            List<XElement> menu = root.Elements("a").ToList();
            // The importer's entry has to sit right after "create" in the root node's menu.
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
            // The root node "import" comes first, and the folder "docs" comes before the file it
            // holds.
            Assert.Equal(new[] { "import", "docs", "report.pdf", "photo.jpg" }, nodes.Keys);
            Assert.EndsWith("importMedia/folder.png", nodes["docs"].Groups[1].Value);
            Assert.EndsWith("importMedia/file.png", nodes["report.pdf"].Groups[1].Value);
            Assert.EndsWith("importMedia/picture.png", nodes["photo.jpg"].Groups[1].Value);
            // one who has not signed in is sent to sign in
            Assert.Empty(Site.TreeNodes(site.Dialog("dialogs/ImportMedia.aspx?id=-1", false)));
        }

        [Fact]
        public void ImportsTickedFilesAsImageAndFile()
        {
            DrawImage("photo.png", 40, 30);
            DrawImage("scan.jpeg", 20, 10);
            DrawImage("LOGO.PNG", 16, 8);
            WriteFile("notes.txt", "Some notes");
            WriteFile("README", "Read me");
            string result = site.Post("-1", new[] { "photo.png", "scan.jpeg", "LOGO.PNG", "notes.txt", "README" });
            // The success message, with no tree and no button, shows that the result has taken the
            // place of the dialog.
            Assert.Contains("Media file(s) imported successfully", result);
            Assert.DoesNotContain("DirTreeView", result);
            Assert.DoesNotContain("importButton", result);

            Dictionary<string, string> photo = AssertImported("photo", "photo.png", "Image");
            Assert.Equal("40", photo["umbracoWidth"]);
            Assert.Equal("30", photo["umbracoHeight"]);
            // jpeg stands first in the host's list of image types
            AssertImported("scan", "scan.jpeg", "Image");
            // An upper-case extension still gives an Image, here with width 16.
            Assert.Equal("16", AssertImported("LOGO", "LOGO.PNG", "Image")["umbracoWidth"]);
            Assert.False(AssertImported("notes", "notes.txt", "File").ContainsKey("umbracoWidth"));
            // A name with no extension expects an empty umbracoExtension, because GetExtension
            // returns "" for it.
            AssertImported("README", "README", "File");
        }

        Dictionary<string, string> AssertImported(string name, string file, string type)
        {
            XElement media = site.MediaItem(name);
            Dictionary<string, string> properties = Site.Properties(media);
            Assert.Equal(type, properties["type"]);
            Match path = Regex.Match(properties["umbracoFile"], "^/media/(\\d+)/" + Regex.Escape(file) + "$");
            Assert.True(path.Success, properties["umbracoFile"]);
            AssertMediaFolder((string)media.Attribute("id"), path.Groups[1].Value);
            // umbracoBytes must match the size of the file actually written under the site's
            // folder.
            Assert.Equal(new FileInfo(site.Folder + path.Value).Length.ToString(), properties["umbracoBytes"]);
            Assert.Equal(Path.GetExtension(file).TrimStart('.'), properties["umbracoExtension"]);
            // The source file is moved out of the import folder, not copied.
            Assert.False(File.Exists(Path.Combine(site.ImportFolder, file)));
            return properties;
        }

        [Fact]
        public void LeavesAFileThatIsNoImage()
        {
            string broken = WriteFile("broken.png", "not an image");
            Assert.Contains("Error importing media file(s), see the log", site.Post("-1", new[] { "broken.png" }));
            Assert.Null(site.MediaItem("broken"));
            Assert.True(File.Exists(broken));
            // The stub's Log.Add writes "Error -1: ..." for node -1. The site's output arrives
            // asynchronously, so the test polls for up to 5000 ms.
            Assert.True(SpinWait.SpinUntil(() => site.Output.Contains("Error -1: Error importing media item"), 5000));
        }
    }

    public class Part001Tests : ImporterTests, IClassFixture<Site001>
    {
        public Part001Tests(Site001 site) : base(site) { }

        protected override void AssertMediaFolder(string mediaId, string folder)
        {
            // Part 001 names the folder after the media item's id.
            Assert.Equal(mediaId, folder);
        }
    }

    // Part 002 also imports folders and makes thumbnails
    public class Part002Tests : ImporterTests, IClassFixture<Site002>
    {
        public Part002Tests(Site002 site) : base(site) { }

        // 002 names the folder by the umbracoFile property's id, which is not the media item's
        protected override void AssertMediaFolder(string mediaId, string folder)
        {
            Assert.NotEqual(mediaId, folder);
        }

        [Fact]
        public void ImportsATickedRootAsFolderMediaNestedAsOnDisk()
        {
            WriteFile("album/song.txt", "la");
            WriteFile("liner.txt", "notes");
            // Ticking the root node alone imports everything beneath it.
            Assert.Contains("Media file(s) imported successfully", site.Post("-1", new[] { "import" }));

            XElement root = site.MediaItem("import");
            // The item's li sits in a ul inside the parent's li, so the parent node is two levels
            // up.
            Assert.Equal("-1", (string)root.Parent.Parent.Attribute("id"));
            XElement album = Child(root, "album");
            Assert.Equal("Folder", Site.Properties(album)["type"]);
            Assert.NotNull(Child(album, "song"));
            Assert.NotNull(Child(root, "liner"));
            Assert.False(Directory.Exists(site.ImportFolder));
        }

        [Fact]
        public void ClickingANodesTextTicksIt()
        {
            WriteFile("clicked.txt", "x");
            // Nothing is ticked and only the text of "clicked.txt" is clicked, and group 3 holds
            // the checked attribute.
            Dictionary<string, Match> nodes = Site.TreeNodes(site.Post("-1", new string[0], "clicked.txt"));
            Assert.True(nodes["clicked.txt"].Groups[3].Success);
            Assert.False(nodes["import"].Groups[3].Success);
        }

        [Fact]
        public void GivesAnImportedImageItsThumbnail()
        {
            DrawImage("wide.png", 300, 150);
            WriteFile("plain.txt", "x");
            site.Post("-1", new[] { "wide.png", "plain.txt" });

            string image = site.Folder + Site.Properties(site.MediaItem("wide"))["umbracoFile"];
            // A 300×150 image whose longer side is scaled to 100 keeps its 2:1 ratio, which gives
            // 100×50.
            using (Image thumbnail = Image.FromFile(Path.Combine(Path.GetDirectoryName(image), "wide_thumb.jpg")))
            {
                Assert.Equal(ImageFormat.Jpeg, thumbnail.RawFormat);
                // thumbnailMaxWidthHeight is 100 in the shipped settings
                Assert.Equal(new Size(100, 50), thumbnail.Size);
            }
            string text = site.Folder + Site.Properties(site.MediaItem("plain"))["umbracoFile"];
            // The text file's folder holds only the file itself, so files that are not images get
            // no thumbnail.
            Assert.Equal(new[] { text }, Directory.GetFiles(Path.GetDirectoryName(text)));
        }
    }
}
