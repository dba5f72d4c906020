/*
 * Once constructed, hooks into back-office tree rendering so that every node whose type is media
 * gets the import action in its context menu, placed right after the create item.
 */
using System;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using umbraco.BusinessLogic;
using umbraco.interfaces;
using umbraco.BasePages;
using umbraco.cms.presentation.Trees;

namespace GarriTro.Umbraco.MediaImporter
{
    public class AppBase : ApplicationBase
    {
        //Subscribe to the event that will render the new tree nodes,
        //and add the import action to the menu of media nodes.
        public AppBase() { BaseTree.BeforeNodeRender += new BaseTree.BeforeNodeRenderEventHandler(BaseContentTree_BeforeNodeRender); }

        /// <summary>
        /// Finds the create action by its alias, ignoring case.
        /// </summary>
        Predicate<IAction> pred = a => a.Alias.ToLower() == "create";

        private void BaseContentTree_BeforeNodeRender(ref XmlTree sender, ref umbraco.cms.presentation.Trees.XmlTreeNode node, EventArgs e)
        {

            try
            {
                if (node.Menu != null && node.NodeType.ToLower() == "media")
                {
                    // FindIndex returns -1 when there is no create item, so adding one puts the
                    // import action first. Otherwise it lands right after create: create at 0
                    // gives index 1.
                    int index = node.Menu.FindIndex(pred) + 1;
                    node.Menu.Insert(index, ImportMediaAction.Instance);
                }
            }
            catch (Exception ex)
            {
                // The failure is logged against the node rather than thrown, so rendering carries
                // on.
                Log.Add(LogTypes.Error, int.Parse(node.NodeID), "Error adding Import Media menu item to " + node.Text + " : " + ex.ToString());
            }
        }
    }
}
