/*
 * Singleton menu action for importing media from the server. All its properties return fixed
 * values. It cannot be assigned as a permission, and its script opens the ImportMedia.aspx dialog
 * with the clicked node's id in the query string; the page uses that id as the default parent for
 * imported items.
 */
namespace GarriTro.Umbraco.MediaImporter
{
    using umbraco.interfaces;

    public class ImportMediaAction : IAction
    {
        /// <summary>
        /// The private constructor and the static readonly instance keep one shared object, which
        /// AppBase inserts into the menus.
        /// </summary>
        private ImportMediaAction()
        {
        }

        public static ImportMediaAction Instance
        {
            get
            {
                return instance;
            }
        }

        public char Letter
        {
            get
            {
                return 'þ';
            }
        }

        public bool ShowInNotifier
        {
            get
            {
                return true;
            }
        }

        public bool CanBePermissionAssigned
        {
            get
            {
                return false;
            }
        }

        public string Icon
        {
            get
            {
                return "umbraco/drive_go.png";
            }
        }

        public string Alias
        {
            get
            {
                return "Import Media from Server";
            }
        }

        public string JsSource
        {
            get
            {
                return string.Empty;
            }
        }

        public string JsFunctionName
        {
            get
            {
                // The nodeID variable comes from the menu script's context; 450 and 550 are the
                // dialog size arguments passed to openModal.
                return "openModal('dialogs/ImportMedia.aspx?id=' + nodeID, 'Import Media', 450, 550);";
            }
        }

        private static readonly ImportMediaAction instance = new ImportMediaAction();
    }
}
