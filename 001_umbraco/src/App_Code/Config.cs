/*
 * Loads the import settings XML once, on first use of the class, and returns the server folders
 * that the import dialog may list.
 */
using System.Xml;
using System.Collections.Generic;

namespace GarriTro.Umbraco.MediaImporter
{    
    public static class Config
    {
        public static XmlDocument xmlConfigDoc;

        private const string configFile = "/config/importMedia.config";

        /// <summary>
        /// Runs once before any member is first used, and needs a live request because the path is
        /// mapped through HttpContext.Current.
        /// </summary>
        static Config()
        {
            xmlConfigDoc = new XmlDocument();
            xmlConfigDoc.Load(System.Web.HttpContext.Current.Server.MapPath(configFile));
        }

        public static List<string> GetImportFolders()
        {
            List<string> returnValue = new List<string>();
            XmlNodeList importFolders = 
                xmlConfigDoc.GetElementsByTagName("folder");
            foreach (XmlNode folder in importFolders)
            {
                // Collects every folder element anywhere in the document. If there are none, the
                // list is empty.
                returnValue.Add(folder.InnerText);
            }
            return returnValue;
        }
    }
}
