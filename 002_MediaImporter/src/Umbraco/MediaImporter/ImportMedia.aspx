<%@ Page Language="C#" Inherits="GarriTro.Umbraco.MediaImporter.ImportMedia" %>
<html>
<body>
    <form runat="server">
        <asp:Label ID="instructionLabel" runat="server" Text="Tick the files and folders to import as media, then press Import." />
        <asp:Button ID="importButton" runat="server" Text="Import" OnClick="importButton_Click" />
        <asp:TreeView ID="DirTreeView" runat="server" OnSelectedNodeChanged="DirTreeView_SelectedNodeChanged" />
        <asp:Button ID="importButton2" runat="server" Text="Import" OnClick="importButton_Click" />
    </form>
</body>
</html>
