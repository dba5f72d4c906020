using System;
using System.Net.Configuration;
using System.Web;
using System.Web.UI;
using umbraco.BusinessLogic;
using umbraco.interfaces;
using umbraco.BasePages;

namespace GarriTro.Umbraco.MediaImporter
{
    /// <summary>
    /// Context-menu action that AppBase inserts into the menu of every media node. The one shared
    /// instance below is the same object used in every menu.
    /// </summary>
    public class ImportMediaAction : IAction
    {
        private static readonly ImportMediaAction instance = new ImportMediaAction();

        //Empty constructor to prevent other instances of the class
        private ImportMediaAction() { }

        public static ImportMediaAction Instance
        {
            get { return instance; }
        }

        //Unique letter/sign for this action   
        public char Letter
        {
            //Used to identify this particular action is being executed upon node click,
            //returning null will NOT launch any actions, if not null
            //then JsFunctionName will be evaluated.
            get { return 'y'; }
        }

        //Set to true, will show the action in context notifier bar (like the "massage" icon)
        public bool ShowInNotifier
        {
            get { return true; }
        }

        //Used for permissions, return true if you want individual permissions
        //returning false will show the action to all users.            
        public bool CanBePermissionAssigned
        {
            get { return false; }
        }

        //Used to find an embedded image icon stored in the assembly 
        //or the image can be located in umbraco/images/tray/
        //use icon="someIcon.gif" for images already in umbraco or icon="icon.png" for deployed/embedded in assembly            
        public string Icon
        {
            get { return "umbraco/drive_go.png"; }
        }

        //Name/title of the action, used in tool tips (alt-text)
        public string Alias
        {
            // Shown as the menu text and tooltip. AppBase only looks up the "create" alias, so
            // changing this has no effect on where the item is placed.
            get { return "Import Media from Server"; }
        }

        //Use to launch any JavaScript at client side when actions has been clicked in the trays
        //can e.g. be an external JS file that get loaded then the "banana" callback is called.
        //Set to null to ignore.
        public string JsSource
        {
            get { return String.Empty; }
        }

        //Use this to make some JavaScript curling (e.g. mouse click events) on the actual node in the back-office tree
        //When this function launch and returns a non empty string, a call to the JavaScript function stored in this value
        //e.g. alert(document.getElementById('nodeID').value + ' is the current node'); will launch an alert with the 
        //current node id when any registred node in the back-office tree is clicked/launched
        //use 'nodeID' as a reference to the current node. This hidden HTML control always contains the current node ID.
        //Note the control is placed after the context menu of the node in the DOM, hense you cannot use obj.nextSibling
        //but have to work with obj.previousSibBling instead.
        //the previous shown example could have been done like this -> alert(this.nextSibling().value + ' is the current node');
        //where 'this' is a reference to the node that was clicked
        public string JsFunctionName
        {
            // Opens the import dialog for the clicked node. ImportFile parses the "id" query
            // parameter as the parent of each new media item, so that parameter name must stay as
            // it is. The dialog is 450 by 550.
            get { return "openModal('dialogs/ImportMedia.aspx?id=' + nodeID, 'Import Media', 450, 550);"; }
        }
    }
}
