<%@ Page Language="C#" AutoEventWireup="false" Inherits="Evdanix.Genie.BookLabel" %>
<%@ Register TagPrefix="genie" TagName="ReportSelection" Src="UserControls/ReportSelection.ascx" %>
<!DOCTYPE html>
<html>
<head><title><%# PageTitle %></title>
<style type="text/css">
@media screen { #Form1 { position: relative; top: 10em } #Panel1 { position: absolute; top: -10em } }
@media print { #Panel1 { display: none } }
div { box-sizing: border-box }
</style></head>
<body>
<form id="Form1" runat="server">
<asp:Panel ID="Panel1" runat="server">
  <genie:ReportSelection ID="ReportSelection1" runat="server" />
  <asp:Button ID="BackButton" runat="server" Text="<%$ Resources:GlobalResource, ButtonText_BackToCart %>" />
  <asp:Button ID="BackToStatistics" runat="server" Visible="false" />
  <asp:Button ID="MarkAsRouted" runat="server" Visible="false" />
  <p><asp:Label ID="lblStartLabel" runat="server" /> <asp:TextBox ID="TextBox1" runat="server" Columns="4" />
    <asp:Button ID="Submit" runat="server" /></p>
  <p><asp:Label ID="lblNote" runat="server" /> <asp:Label ID="lblLeftRight" runat="server" /></p>
</asp:Panel>
<input id="Left" type="hidden" runat="server" />
<input id="Top" type="hidden" runat="server" />
<input id="Bottom" type="hidden" runat="server" />
</form>
<script type="text/javascript">
// The sheet's page margins from Labels.config (LabelInfo gives a sheet in cm its margins in mm).
var unit = /\dcm;/i.test(document.getElementById('Form1').innerHTML) ? 'mm' : 'in';
function margin(id) { return document.getElementById(id).value + unit; }
document.write('<style type="text/css">@page { margin: ' + margin('Top') + ' 0 ' + margin('Bottom') + ' ' + margin('Left') + ' }</style>');
</script>
</body>
</html>
