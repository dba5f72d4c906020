<%@ Application Language="C#" %>
<script runat="server">
    // Stand-in for the Umbraco 4 host's start: one instance of every ApplicationBase subclass in bin
    void Application_Start(object sender, EventArgs e)
    {
        foreach (string dll in System.IO.Directory.GetFiles(HttpRuntime.BinDirectory, "*.dll"))
            foreach (Type type in System.Reflection.Assembly.Load(System.IO.Path.GetFileNameWithoutExtension(dll)).GetTypes())
                if (type.IsSubclassOf(typeof(umbraco.BusinessLogic.ApplicationBase)))
                    Activator.CreateInstance(type);
    }
</script>
