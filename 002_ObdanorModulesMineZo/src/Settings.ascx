<%@ Control Language="C#" AutoEventWireup="true" Inherits="Obdanor.Modules.MineZo.Settings" %>
<%@ Register TagPrefix="dnn" Namespace="DotNetNuke.UI.UserControls" Assembly="DotNetNuke" %>
<dnn:LabelControl ID="lblTemplate" runat="server" Text="Template" AssociatedControlID="txtTemplate" />
<asp:TextBox ID="txtTemplate" runat="server" TextMode="MultiLine" Rows="5" Columns="60" />
