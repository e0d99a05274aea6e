<%@ Page Language="C#" AutoEventWireup="true" ValidateRequest="false" %>
<%@ Import Namespace="DotNetNuke.Entities.Modules" %>
<%@ Import Namespace="DotNetNuke.Entities.Modules.Actions" %>
<%@ Import Namespace="DotNetNuke.Services.Search" %>
<%@ Import Namespace="Obdanor.Modules.MineZo" %>
<%-- The host example: a portal page that does DotNetNuke's part for one module (mid, 1 by default).
     ?ctl= View (default), Edit or Settings loads that control; Export, Import and Search make
     DNN's calls of the business controller. --%>
<script runat="server">
    PortalModuleBase module;
    MineZoController controller = new MineZoController();
    int moduleId;

    void Page_Init(object sender, EventArgs e)
    {
        moduleId = int.Parse(Request.QueryString["mid"] ?? "1");
        string ctl = Request.QueryString["ctl"] ?? "View";
        importForm.Visible = ctl == "Import";
        if (ctl == "Export")
            output.Text = Server.HtmlEncode(controller.ExportModule(moduleId));
        if (ctl == "Search")
            foreach (SearchItemInfo item in controller.GetSearchItems(new ModuleInfo { ModuleID = moduleId, ModuleTitle = "MineZo" }))
                output.Text += Server.HtmlEncode(item.SearchKey + ": " + item.Content) + "\n";
        if (ctl != "View" && ctl != "Edit" && ctl != "Settings")
            return;
        module = (PortalModuleBase)LoadControl("~/DesktopModules/MineZo/" + (ctl == "Settings" ? "Settings" : ctl + "MineZo") + ".ascx");
        module.ID = "module";
        module.ModuleId = moduleId;
        module.TabModuleId = moduleId;
        modulePlace.Controls.Add(module);
        btnUpdate.Visible = module is ModuleSettingsBase;
        if (module is IActionable)
            foreach (ModuleAction action in ((IActionable)module).ModuleActions)
                actions.Controls.Add(new HyperLink { Text = action.Title, NavigateUrl = action.Url });
    }

    void Page_Load(object sender, EventArgs e)
    {
        if (module is ModuleSettingsBase)
            ((ModuleSettingsBase)module).LoadSettings();
    }

    void Update_Click(object sender, EventArgs e)
    {
        ((ModuleSettingsBase)module).UpdateSettings();
    }

    void Import_Click(object sender, EventArgs e)
    {
        controller.ImportModule(moduleId, importXml.Text, "01.00.00", 1);
        output.Text = "Imported.";
    }
</script>
<!DOCTYPE html>
<html>
<head runat="server">
    <title>MineZo host example</title>
    <script type="text/javascript" src="Scripts/jquery.js"></script>
</head>
<body>
    <form id="form1" runat="server">
        <asp:ScriptManager ID="ScriptManager" runat="server" />
        <p>
            <a href="Default.aspx">View</a> | <a href="Default.aspx?ctl=Settings">Settings</a> |
            <a href="Default.aspx?ctl=Export">Export</a> | <a href="Default.aspx?ctl=Import">Import</a> |
            <a href="Default.aspx?ctl=Search">Search</a> | Actions: <asp:PlaceHolder ID="actions" runat="server" />
        </p>
        <asp:PlaceHolder ID="modulePlace" runat="server" />
        <asp:Button ID="btnUpdate" runat="server" Text="Update" OnClick="Update_Click" />
        <asp:Panel ID="importForm" runat="server">
            <asp:TextBox ID="importXml" runat="server" TextMode="MultiLine" Rows="8" Columns="80" />
            <asp:Button ID="btnImport" runat="server" Text="Import" OnClick="Import_Click" />
        </asp:Panel>
        <pre><asp:Literal ID="output" runat="server" /></pre>
    </form>
</body>
</html>
