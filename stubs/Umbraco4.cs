// Stand-in for the Umbraco 4 host's API, which no registry serves: the types and members that
// the Media Importer calls, and what the stand-in site's Media page reads to draw the media.
// Media live in memory for as long as the site runs; the one back-office user signs in with
// ASP.NET's forms authentication (stubs/site/web.config).
using System;
using System.Collections.Generic;
using System.Threading;
using System.Web.Security;
using umbraco.BusinessLogic;
using umbraco.cms.businesslogic.property;
using umbraco.interfaces;

namespace umbraco
{
    public static class UmbracoSettings
    {
        // Umbraco 4's default list
        public static string ImageFileTypes
        {
            get { return "jpeg,jpg,gif,bmp,png,tiff,tif"; }
        }
    }
}

namespace umbraco.interfaces
{
    public interface IAction
    {
        char Letter { get; }
        bool ShowInNotifier { get; }
        bool CanBePermissionAssigned { get; }
        string Icon { get; }
        string Alias { get; }
        string JsSource { get; }
        string JsFunctionName { get; }
    }
}

namespace umbraco.BusinessLogic
{
    // The host creates one instance of each subclass at start
    public abstract class ApplicationBase
    {
    }

    public enum LogTypes
    {
        Error
    }

    public static class Log
    {
        public static void Add(LogTypes type, int nodeId, string comment)
        {
            // This stub writes the entry to standard error, where the tests read it, while Umbraco
            // stores it in its log table.
            Console.Error.WriteLine("{0} {1}: {2}", type, nodeId, comment);
        }
    }

    public class User
    {
    }
}

namespace umbraco.BasePages
{
    // A back-office page: it answers only a signed-in user and sends anyone else to the sign-in page
    public class UmbracoEnsuredPage : System.Web.UI.Page
    {
        private static readonly User user = new User();

        protected override void OnInit(EventArgs e)
        {
            if (!User.Identity.IsAuthenticated)
                Response.Redirect(FormsAuthentication.LoginUrl + "?ReturnUrl=" + Server.UrlEncode(Request.RawUrl));
            base.OnInit(e);
        }

        // The one back-office user
        public static User CurrentUser
        {
            get { return user; }
        }
    }
}

namespace umbraco.cms.presentation.Trees
{
    public class XmlTree
    {
    }

    public class XmlTreeNode
    {
        public List<IAction> Menu { get; set; }
        public string NodeType { get; set; }
        public string NodeID { get; set; }
        public string Text { get; set; }
    }

    public abstract class BaseTree
    {
        public delegate void BeforeNodeRenderEventHandler(ref XmlTree sender, ref XmlTreeNode node, EventArgs e);

        public static event BeforeNodeRenderEventHandler BeforeNodeRender;

        // The host calls this before it draws a node's menu
        public static void OnBeforeNodeRender(ref XmlTree sender, ref XmlTreeNode node, EventArgs e)
        {
            if (BeforeNodeRender != null)
                BeforeNodeRender(ref sender, ref node, e);
        }
    }
}

namespace umbraco.cms.businesslogic.property
{
    public class Property
    {
        public Property(int id, string alias)
        {
            Id = id;
            Alias = alias;
        }

        public int Id { get; private set; }
        public string Alias { get; private set; }
        public object Value { get; set; }
    }
}

namespace umbraco.cms.businesslogic.media
{
    public class MediaType
    {
        private static readonly MediaType[] types =
        {
            new MediaType("Folder"),
            new MediaType("File", "umbracoFile", "umbracoBytes", "umbracoExtension"),
            new MediaType("Image", "umbracoFile", "umbracoBytes", "umbracoExtension", "umbracoWidth", "umbracoHeight")
        };

        private MediaType(string alias, params string[] propertyAliases)
        {
            Alias = alias;
            PropertyAliases = propertyAliases;
        }

        public string Alias { get; private set; }
        internal string[] PropertyAliases { get; private set; }

        public static MediaType GetByAlias(string alias)
        {
            return Array.Find(types, t => t.Alias == alias);
        }
    }

    public class Media
    {
        private static readonly List<Media> all = new List<Media>();
        private static int lastId = 1000;

        private Media(string text, MediaType type, int parentId)
        {
            Id = Interlocked.Increment(ref lastId);
            Text = text;
            ContentType = type;
            ParentId = parentId;
            getProperties = Array.ConvertAll(type.PropertyAliases,
                alias => new Property(Interlocked.Increment(ref lastId), alias));
        }

        public int Id { get; private set; }
        public string Text { get; private set; }
        public MediaType ContentType { get; private set; }
        public int ParentId { get; private set; }
        public Property[] getProperties { get; private set; }

        /// <summary>
        /// The user argument is ignored in this stub, while Umbraco records that user as the new
        /// item's creator.
        /// </summary>
        public static Media MakeNew(string Name, MediaType dct, User u, int ParentId)
        {
            Media media = new Media(Name, dct, ParentId);
            lock (all)
                all.Add(media);
            return media;
        }

        // The media directly under a node (-1 for the root), for the Media page
        public static Media[] GetChildren(int parentId)
        {
            lock (all)
                return all.FindAll(m => m.ParentId == parentId).ToArray();
        }

        public Property getProperty(string alias)
        {
            return Array.Find(getProperties, p => p.Alias == alias);
        }

        // Property values are kept as they are set, so there is nothing more to write
        public void Save()
        {
        }

        public void delete()
        {
            lock (all)
                all.Remove(this);
        }
    }
}
