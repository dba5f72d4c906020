using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using System.Xml.Linq;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace MediaImporter.Tests
{
    // One part's site, started with stubs/site/run.sh on a free loopback port, signed in to as the
    // back-office user, and stopped when disposed
    public abstract class Site : IDisposable
    {
        // A browser's session: it keeps the cookies that the site sets
        class Session : WebClient
        {
            readonly CookieContainer cookies = new CookieContainer();

            protected override WebRequest GetWebRequest(Uri address)
            {
                HttpWebRequest request = (HttpWebRequest)base.GetWebRequest(address);
                request.CookieContainer = cookies;
                return request;
            }
        }

        static readonly Regex hiddenField = new Regex("<input type=\"hidden\" name=\"([^\"]+)\" id=\"[^\"]+\" value=\"([^\"]*)\"");
        /// <summary>
        /// Groups: 1 is the icon's src, 2 is the node's index path (as in the checkbox name), 3 is
        /// present only when the box is ticked, and 4 is the node's text.
        /// </summary>
        static readonly Regex treeNode = new Regex("<img src=\"([^\"]+)\"[^>]*></a></td><td[^>]*><input name=\"DirTreeView_cs_([\\d_]+)\" type=\"checkbox\"( checked=\"checked\")? /><a[^>]*>([^<]+)</a>");

        readonly Process process;
        readonly StringBuilder output = new StringBuilder();
        readonly Session session = new Session();
        readonly string url;

        protected Site(string part)
        {
            string root = AppDomain.CurrentDomain.BaseDirectory;
            // Walks up from the test binaries to the folder holding stubs/site/run.sh.
            while (!File.Exists(Path.Combine(root, "stubs/site/run.sh")))
                root = Path.GetDirectoryName(root);
            Folder = Path.Combine(root, ".site", part);
            // Port 0 makes the system pick a free port. The listener is stopped at once so the
            // site can bind that port.
            TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            url = "http://127.0.0.1:" + port + "/umbraco/";

            process = new Process { StartInfo = new ProcessStartInfo("bash", "stubs/site/run.sh " + part + " " + port)
                { WorkingDirectory = root, UseShellExecute = false, RedirectStandardOutput = true, RedirectStandardError = true } };
            process.OutputDataReceived += (s, e) => { lock (output) output.AppendLine(e.Data); };
            process.ErrorDataReceived += (s, e) => { lock (output) output.AppendLine(e.Data); };
            process.Start();
            process.BeginOutputReadLine();
            process.BeginErrorReadLine();
            // Polls once a second. Once three minutes have passed or the process has exited, the
            // WebException is no longer caught, and the fixture fails.
            for (DateTime end = DateTime.Now.AddMinutes(3); ; Thread.Sleep(1000))
            {
                try { MediaPage(); break; }
                catch (WebException) when (DateTime.Now < end && !process.HasExited) { }
            }
            NameValueCollection form = Form(Dialog("login.aspx"));
            form["user"] = "admin";
            // The site prints the admin password to its output, which is read here.
            form["password"] = Regex.Match(Output, "Sign in as admin, password (\\w+)").Groups[1].Value;
            form["signIn"] = "Sign in";
            // The session keeps the forms-authentication cookie set by this post. Every later
            // request through it is signed in.
            session.UploadValues(url + "login.aspx?ReturnUrl=%2fumbraco%2fmedia.aspx", form);
        }

        // The site's folder in .site/, with import/ and media/
        public string Folder { get; private set; }

        public string ImportFolder { get { return Path.Combine(Folder, "import"); } }

        // What the site has written to its standard output and error so far
        public string Output { get { lock (output) return output.ToString(); } }

        public XDocument MediaPage()
        {
            return XDocument.Parse(session.DownloadString(url + "media.aspx"));
        }

        // The media item of this name on the Media page, or null
        public XElement MediaItem(string name)
        {
            return MediaPage().Descendants("li").FirstOrDefault(li => (string)li.Element("b") == name);
        }

        // A media item's properties as the Media page shows them, its type as "type"
        public static Dictionary<string, string> Properties(XElement media)
        {
            // The item's own text reads like "Image, umbracoFile=/media/1001/photo.png,
            // umbracoWidth=40". The first value is the type and the rest are alias=value pairs.
            string[] values = string.Concat(media.Nodes().OfType<XText>()).Trim().Split(new[] { ", " }, StringSplitOptions.None);
            Dictionary<string, string> properties = values.Skip(1).ToDictionary(v => v.Split('=')[0], v => v.Split('=')[1]);
            properties["type"] = values[0];
            return properties;
        }

        // A page as the signed-in user gets it, or as one who has not signed in
        public string Dialog(string relativeUrl, bool signedIn = true)
        {
            // A fresh WebClient sends no cookie, so the site answers as it does to one who has not
            // signed in.
            return (signedIn ? session : new WebClient()).DownloadString(url + relativeUrl);
        }

        // A page's hidden form fields, as a browser posts them back
        static NameValueCollection Form(string page)
        {
            NameValueCollection form = new NameValueCollection();
            foreach (Match field in hiddenField.Matches(page))
                form[field.Groups[1].Value] = WebUtility.HtmlDecode(field.Groups[2].Value);
            return form;
        }

        // The dialog's tree nodes by text: the index path, icon and tick of each
        public static Dictionary<string, Match> TreeNodes(string dialog)
        {
            // ToDictionary throws if two nodes share a text, so the tests give every file and
            // folder a distinct name.
            return treeNode.Matches(dialog).Cast<Match>().ToDictionary(m => m.Groups[4].Value);
        }

        // Opens the dialog for a node, ticks the named tree nodes and posts it, as with the Import button
        // or, given selected, as with a click on that tree node's text
        public string Post(string nodeId, string[] ticked, string selected = null)
        {
            string dialog = Dialog("dialogs/ImportMedia.aspx?id=" + nodeId);
            NameValueCollection form = Form(dialog);
            Dictionary<string, Match> nodes = TreeNodes(dialog);
            foreach (string text in ticked)
                form["DirTreeView_cs_" + nodes[text].Groups[2].Value] = "on";
            if (selected == null)
                form["importButton"] = "Import";
            else
            {
                // These are ASP.NET's postback fields. "sel|" with a node's index path reports a
                // click on that node's text.
                form["__EVENTTARGET"] = "DirTreeView";
                form["__EVENTARGUMENT"] = "sel|" + nodes[selected].Groups[2].Value;
            }
            return Encoding.UTF8.GetString(session.UploadValues(url + "dialogs/ImportMedia.aspx?id=" + nodeId, form));
        }

        public void Dispose()
        {
            // SIGTERM lets run.sh stop the site. After sending it, this waits up to 10 seconds for
            // the process to exit.
            Process.Start("kill", "-TERM " + process.Id).WaitForExit();
            process.WaitForExit(10000);
        }
    }

    public class Site001 : Site
    {
        public Site001() : base("001_umbraco") { }
    }

    public class Site002 : Site
    {
        public Site002() : base("002_MediaImporter") { }
    }
}
