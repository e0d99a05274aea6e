<%@ Control Language="C#" AutoEventWireup="true" Inherits="Obdanor.Modules.MineZo.ViewMineZo" %>
<asp:UpdatePanel ID="CrmUpdatePanel" runat="server">
    <ContentTemplate>
        <div id="divCRM" runat="server"></div>
        <asp:Timer ID="CrmTimer" runat="server" Interval="60000" OnTick="CrmTimer_Tick" />
    </ContentTemplate>
</asp:UpdatePanel>
<script type="text/javascript">
    jQuery(function ($) {
        // The hidden feeds stay shown or hidden as the reader last chose, also after a timer refresh.
        function apply() { $('.section').toggle($.cookie('CrmFeedsShown') === 'true'); }
        $(document).on('click', '.flip', function () {
            $('.section').toggle();
            $.cookie('CrmFeedsShown', $('.section').is(':visible') ? 'true' : 'false');
        });
        apply();
        Sys.WebForms.PageRequestManager.getInstance().add_endRequest(apply);
    });
</script>
