/*
 * Adds the server-import entry to the context menu of media tree nodes. The constructor subscribes
 * to the tree's before-render event, and the handler inserts the shared ImportMediaAction directly
 * after the create entry.
 */
namespace GarriTro.Umbraco.MediaImporter
{
    using System;

    using umbraco.BusinessLogic;
    using umbraco.cms.presentation.Trees;
    using umbraco.interfaces;

    public class AppBase : ApplicationBase
    {
        // Predicate used to find the create action in the menu
        private static System.Predicate<IAction> predicate = (a) => { return a.Alias.ToLower() == "create"; };

        public AppBase()
        {
            BaseTree.BeforeNodeRender += BaseContentTree_BeforeNodeRender;
        }

        private void BaseContentTree_BeforeNodeRender(ref XmlTree sender, ref XmlTreeNode node, EventArgs e)
        {
            try
            {
                if (node.Menu != null && node.NodeType.ToLower() == "media")
                {
                    // FindIndex returns -1 when no action has the alias create, so the item then
                    // goes first, at index 0; with create at index 2 it is inserted at index 3.
                    int index = node.Menu.FindIndex(predicate) + 1;
                    node.Menu.Insert(index, ImportMediaAction.Instance);
                }
            }
            catch (Exception ex)
            {
                // log
                Log.Add(LogTypes.Error, int.Parse(node.NodeID),
                        "Error adding Import Media menu item to " + node.Text + " : " + ex.ToString());
            }
        }
    }
}
