/*
 * Reads the importer's settings from an XML file in the site's config folder. The static
 * constructor loads the document once, on the first use of any member, and resolves its path
 * through HttpContext.Current, so that first use must happen during a web request. Both properties
 * query the same cached document on every get.
 */
namespace GarriTro.Umbraco.MediaImporter
{
    using System.Collections.Generic;
    using System.Web;
    using System.Xml;

    public static class Config
    {
        static Config()
        {
            xmlConfigDoc = new XmlDocument();
            xmlConfigDoc.Load(HttpContext.Current.Server.MapPath(configFile));
        }

        public static List<string> ImportFolders
        {
            get
            {
                List<string> folders = new List<string>();
                // Collects every element named folder at any depth, in document order; each inner
                // text is a site-relative path that the import page passes to MapPath.
                foreach (XmlNode node in xmlConfigDoc.GetElementsByTagName("folder"))
                {
                    folders.Add(node.InnerText);
                }
                return folders;
            }
        }

        public static int ThumbnailMaxWidthHeight
        {
            get
            {
                int maxWidthHeight = 100;
                XmlNode node = xmlConfigDoc.SelectSingleNode("/images");
                // The default of 100 is kept only when the root element is not named images; if
                // the attribute text fails to parse, TryParse leaves 0, and once the element
                // exists the attribute must exist too.
                if (node != null)
                    int.TryParse(node.Attributes["thumbnailMaxWidthHeight"].InnerText, out maxWidthHeight);
                return maxWidthHeight;
            }
        }

        #region Fields

        private const string configFile = "/config/importMedia.config";
        private static XmlDocument xmlConfigDoc;

        #endregion
    }
}
