<%@ Page Language="C#" AutoEventWireup="false" Inherits="Evdanix.Genie.loans_checkin" %>
<%@ Register TagPrefix="genie" TagName="Navbar" Src="UserControls/NavbarUserControl.ascx" %>
<%@ Register TagPrefix="genie" TagName="EditScreen" Src="UserControls/EditScreenControl.ascx" %>
<!DOCTYPE html>
<html>
<head><title><%# PageTitle %></title></head>
<body>
<form id="Form1" runat="server">
<table>
<tr>
<td valign="top"><genie:Navbar ID="NavbarUserControl1" runat="server" /></td>
<td valign="top">
<genie:EditScreen ID="EditScreenControl1" runat="server" />
</td>
</tr>
</table>
</form>
</body>
</html>
