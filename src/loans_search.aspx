<%@ Page Language="C#" AutoEventWireup="false" Inherits="Evdanix.Genie.loans_search" %>
<%@ Register TagPrefix="genie" TagName="Navbar" Src="UserControls/NavbarUserControl.ascx" %>
<%@ Register TagPrefix="genie" TagName="QueryScreen" Src="UserControls/QueryScreenControl.ascx" %>
<!DOCTYPE html>
<html>
<head><asp:Literal ID="lblPageTitle" runat="server" /></head>
<body>
<form id="Form1" runat="server">
<table>
<tr>
<td valign="top"><genie:Navbar ID="NavbarUserControl1" runat="server" /></td>
<td valign="top">
<genie:QueryScreen ID="QueryScreenControl1" runat="server" />
</td>
</tr>
</table>
</form>
</body>
</html>
