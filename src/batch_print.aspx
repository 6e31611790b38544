<%@ Page Language="C#" AutoEventWireup="false" Inherits="Evdanix.Genie.batch_print" %>
<%@ Register TagPrefix="genie" TagName="ReportSelection" Src="UserControls/ReportSelection.ascx" %>
<!DOCTYPE html>
<html>
<head><title><%# PageTitle %></title>
<style type="text/css">@media print { #Panel1 { display: none } }</style></head>
<body>
<form id="Form1" runat="server">
<asp:Panel ID="Panel1" runat="server">
  <genie:ReportSelection ID="ReportSelection1" runat="server" />
  <asp:Button ID="MarkAsRouted" runat="server" Visible="false" Text="<%$ Resources:GlobalResource, ButtonText_MarkAsRouted %>" />
  <asp:Button ID="BackToStatistics" runat="server" Visible="false" Text="<%$ Resources:GlobalResource, ButtonText_BackToStatistics %>" />
  <asp:Button ID="BackToCart" runat="server" Visible="false" Text="<%$ Resources:GlobalResource, ButtonText_BackToCart %>" />
  <asp:Label ID="StatusMessage" runat="server" />
  <asp:Label ID="referrer" runat="server" Visible="false" />
</asp:Panel>
<input id="Left" type="hidden" runat="server" />
<input id="Top" type="hidden" runat="server" />
<input id="Bottom" type="hidden" runat="server" />
<input id="Header" type="hidden" runat="server" />
<input id="Footer" type="hidden" runat="server" />
</form>
</body>
</html>
