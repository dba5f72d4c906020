<%@ Page Language="C#" %>
<%@ Import Namespace="System.Collections.Generic" %>
<%@ Import Namespace="umbraco.cms.businesslogic.media" %>
<%@ Import Namespace="umbraco.cms.businesslogic.property" %>
<%@ Import Namespace="umbraco.cms.presentation.Trees" %>
<%@ Import Namespace="umbraco.interfaces" %>
<script runat="server">
    // Stand-in for Umbraco 4's Media section: the media tree, each node's menu drawn
    // after BaseTree.BeforeNodeRender, each action a link that runs its JsFunctionName.
    class HostAction : IAction
    {
        public HostAction(string alias) { Alias = alias; }
        public char Letter { get { return Alias[0]; } }
        public bool ShowInNotifier { get { return false; } }
        public bool CanBePermissionAssigned { get { return true; } }
        public string Icon { get { return string.Empty; } }
        public string Alias { get; private set; }
        public string JsSource { get { return string.Empty; } }
        public string JsFunctionName { get { return string.Empty; } }
    }

    void DrawNode(int id, string text, string details)
    {
        XmlTree tree = new XmlTree();
        XmlTreeNode node = new XmlTreeNode { NodeType = "media", NodeID = id.ToString(), Text = text,
            Menu = new List<IAction> { new HostAction("create"), new HostAction("delete") } };
        BaseTree.OnBeforeNodeRender(ref tree, ref node, EventArgs.Empty);
        Response.Write("<li id=\"" + id + "\"><b>" + Server.HtmlEncode(text) + "</b> " + Server.HtmlEncode(details));
        foreach (IAction action in node.Menu)
            Response.Write(" <a href=\"#\" onclick=\"" + Server.HtmlEncode("nodeID = '" + id + "'; " + action.JsFunctionName + " return false;") + "\">" + action.Alias + "</a>");
        Response.Write("<ul>");
        foreach (Media media in Media.GetChildren(id))
        {
            string values = media.ContentType.Alias;
            foreach (Property property in media.getProperties)
                values += ", " + property.Alias + "=" + property.Value;
            DrawNode(media.Id, media.Text, values);
        }
        Response.Write("</ul></li>");
    }
</script>
<html>
<head>
    <script>var nodeID; function openModal(url, name, height, width) { window.open(url, '_blank', 'height=' + height + ',width=' + width); }</script>
</head>
<body>
    <ul><% DrawNode(-1, "Media", string.Empty); %></ul>
</body>
</html>
