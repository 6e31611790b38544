<%@ Page Language="C#" AutoEventWireup="false" Inherits="Evdanix.Genie.statistics_report" %>
<%@ Register TagPrefix="genie" TagName="Navbar" Src="UserControls/NavbarUserControl.ascx" %>
<!DOCTYPE html>
<html>
<head><title><%# PageTitle %></title></head>
<body>
<form id="Form1" runat="server">
<table>
<tr>
<td valign="top"><genie:Navbar ID="NavbarUserControl1" runat="server" /></td>
<td valign="top">
<h1><asp:Label ID="lblPageHeader" runat="server" /></h1>
<p><asp:Label ID="ErrLabel" runat="server" /></p>
<asp:Panel ID="UpdatePanel" runat="server">
<asp:GridView ID="StatsGrid" runat="server" AutoGenerateColumns="false" OnRowCommand="StatsGrid_RowCommand" OnRowDataBound="StatsGrid_RowDataBound">
  <Columns>
    <asp:BoundField DataField="HitCount" HeaderText="Records" />
    <asp:BoundField DataField="Label" HeaderText="<%$ Resources:GlobalResource, HeaderText_Statistics %>" />
    <asp:BoundField DataField="Textbase" />
    <asp:BoundField DataField="Query" />
    <asp:ButtonField CommandName="ViewStats" Text="<%$ Resources:GlobalResource, ButtonText_View %>" />
    <asp:ButtonField CommandName="EmailStats" Text="<%$ Resources:GlobalResource, ButtonText_Email %>" />
    <asp:ButtonField CommandName="PrintStats" Text="<%$ Resources:GlobalResource, ButtonText_Print %>" />
  </Columns>
</asp:GridView>
</asp:Panel>
</td>
</tr>
</table>
</form>
</body>
</html>
