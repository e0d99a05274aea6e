<%@ Control Language="C#" AutoEventWireup="true" Inherits="Obdanor.Modules.MineZo.EditMineZo" %>
<%@ Register TagPrefix="dnn" Namespace="DotNetNuke.UI.UserControls" Assembly="DotNetNuke" %>
<asp:Panel ID="pnlLinks" runat="server">
    <asp:LinkButton ID="lbAuthentication" runat="server" Text="Authentication" CausesValidation="false" OnClick="lbAuthentication_Click" /> |
    <asp:LinkButton ID="lbOrganization" runat="server" Text="Organization" CausesValidation="false" OnClick="lbOrganization_Click" /> |
    <asp:LinkButton ID="lbDisplay" runat="server" Text="Display" CausesValidation="false" OnClick="lbDisplay_Click" />
</asp:Panel>
<fieldset id="fsAuthentication" runat="server">
    <legend>Authentication</legend>
    <dnn:LabelControl ID="lblServerurl" runat="server" Text="Server URL" AssociatedControlID="tbServerurl" />
    <asp:TextBox ID="tbServerurl" runat="server" />
    <asp:RequiredFieldValidator ID="rfvServerUrl" runat="server" ControlToValidate="tbServerurl" ErrorMessage="Required" Display="Dynamic" /><br />
    <dnn:LabelControl ID="lblUsername" runat="server" Text="User name" AssociatedControlID="tbUsername" />
    <asp:TextBox ID="tbUsername" runat="server" />
    <asp:RequiredFieldValidator ID="rfvUsername" runat="server" ControlToValidate="tbUsername" ErrorMessage="Required" Display="Dynamic" /><br />
    <dnn:LabelControl ID="lblPassword" runat="server" Text="Password" AssociatedControlID="tbPassword" />
    <asp:TextBox ID="tbPassword" runat="server" TextMode="Password" />
    <asp:RequiredFieldValidator ID="rfvPassword" runat="server" ControlToValidate="tbPassword" ErrorMessage="Required" Display="Dynamic" /><br />
    <asp:Button ID="btnAuthenticate" runat="server" Text="Authenticate" OnClick="btnAuthenticate_Click" />
    <asp:Label ID="lblError" runat="server" />
</fieldset>
<fieldset id="fsOrganization" runat="server">
    <legend>Organization</legend>
    <asp:Label ID="lblMsg" runat="server" /><br />
    <dnn:LabelControl ID="lblOrg" runat="server" Text="Organization" AssociatedControlID="ddlOrganization" />
    <asp:DropDownList ID="ddlOrganization" runat="server" />
    <asp:LinkButton ID="lbList" runat="server" Text="List" OnClick="lbList_Click" />
</fieldset>
<fieldset id="fsEntity" runat="server">
    <legend>Entities</legend>
    <asp:GridView ID="gvEntityList" runat="server" AutoGenerateColumns="false">
        <Columns>
            <asp:TemplateField HeaderText="Entity">
                <ItemTemplate>
                    <asp:CheckBox ID="cbEntity" runat="server" />
                    <asp:Label ID="lblEntity" runat="server" Text='<%# Eval("Key") %>' />
                    <asp:Label ID="lblEntityId" runat="server" Text='<%# Eval("Value") %>' Visible="false" />
                </ItemTemplate>
            </asp:TemplateField>
        </Columns>
    </asp:GridView>
    <asp:Button ID="btnSaveEntity" runat="server" Text="Save" OnClick="btnSaveEntity_Click" />
</fieldset>
<fieldset id="fsDisplay" runat="server">
    <legend>Display</legend>
    <dnn:LabelControl ID="lblDays" runat="server" Text="Days" AssociatedControlID="tbDays" />
    <asp:TextBox ID="tbDays" runat="server" />
    <asp:RequiredFieldValidator ID="rfvDays" runat="server" ControlToValidate="tbDays" ErrorMessage="Required" Display="Dynamic" />
    <asp:RegularExpressionValidator ID="RegularExpressionValidator1" runat="server" ControlToValidate="tbDays" ValidationExpression="\d+" ErrorMessage="Whole number" Display="Dynamic" />
    <asp:RangeValidator ID="RangeValidator1" runat="server" ControlToValidate="tbDays" Type="Integer" MinimumValue="1" MaximumValue="365" ErrorMessage="1 to 365" Display="Dynamic" /><br />
    <dnn:LabelControl ID="lblNumberFeeds" runat="server" Text="Number of feeds" AssociatedControlID="tbNumberFeeds" />
    <asp:TextBox ID="tbNumberFeeds" runat="server" />
    <asp:RequiredFieldValidator ID="rfvNumberFeeds" runat="server" ControlToValidate="tbNumberFeeds" ErrorMessage="Required" Display="Dynamic" />
    <asp:RegularExpressionValidator ID="RegularExpressionValidator2" runat="server" ControlToValidate="tbNumberFeeds" ValidationExpression="\d+" ErrorMessage="Whole number" Display="Dynamic" />
    <asp:RangeValidator ID="RangeValidator2" runat="server" ControlToValidate="tbNumberFeeds" Type="Integer" MinimumValue="1" MaximumValue="100" ErrorMessage="1 to 100" Display="Dynamic" /><br />
    <asp:Button ID="btnDisplay" runat="server" Text="Display" OnClick="btnDisplay_Click" />
</fieldset>
