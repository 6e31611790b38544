<%@ Page Language="C#" AutoEventWireup="false" Inherits="Evdanix.Genie.Serials_Setup" %>
<%@ Register TagPrefix="genie" TagName="Navbar" Src="UserControls/NavbarUserControl.ascx" %>
<%@ Register TagPrefix="genie" TagName="EditScreen" Src="UserControls/EditScreenControl.ascx" %>
<!DOCTYPE html>
<html>
<head><title><%# PageTitle %></title></head>
<body>
<form id="Form1" runat="server">
<table>
<tr>
<td id="LeftNavArea" runat="server" valign="top">
<genie:Navbar ID="NavbarUserControl1" runat="server" />
<h2><asp:Label ID="EditTipsHead" runat="server" /></h2>
<p><asp:Label ID="EditTipsBody" runat="server" /></p>
</td>
<td valign="top"><genie:EditScreen ID="EditScreenControl1" runat="server" /></td>
</tr>
</table>
<asp:TextBox ID="NewDates" runat="server" TextMode="MultiLine" style="display:none" />
<asp:TextBox ID="FirstDate" runat="server" style="display:none" />
</form>
</body>
</html>
