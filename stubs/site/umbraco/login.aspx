<%@ Page Language="C#" %>
<script runat="server">
    // Stand-in for Umbraco 4's sign-in page: the one back-office user of web.config
    void SignIn(object sender, EventArgs e)
    {
        if (FormsAuthentication.Authenticate(user.Text, password.Text))
            FormsAuthentication.RedirectFromLoginPage(user.Text, false);
    }
</script>
<html>
<body>
    <form runat="server">
        <asp:TextBox ID="user" runat="server" />
        <asp:TextBox ID="password" runat="server" TextMode="Password" />
        <asp:Button ID="signIn" runat="server" Text="Sign in" OnClick="SignIn" />
    </form>
</body>
</html>
