<%@ Page Language="C#" AutoEventWireup="false" Inherits="Evdanix.Genie.GenieAbout" %>
<%@ Import Namespace="Evdanix.Genie.Utilities" %>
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
<asp:Image ID="LogoImage" runat="server" AlternateText="Logo" />
<h1><%# PageTitle %></h1>
<asp:Label ID="Platform" runat="server" />
<table>
  <tr><td><%= ResUtil.GetString("LabelText_GenieVersion") %></td><td><asp:Label ID="lblVersion" runat="server" /></td></tr>
  <tr><td><%= ResUtil.GetString("LabelText_GenieSerialNumber") %></td><td><asp:Label ID="lblSerialNumber" runat="server" Visible="false" /></td></tr>
  <tr><td><%= ResUtil.GetString("HeaderText_User") %></td><td><asp:Label ID="UserName" runat="server" /> <asp:Label ID="UserInfo" runat="server" /></td></tr>
</table>
<p><asp:Label ID="ErrLabel" runat="server" Visible="false" /></p>
<asp:Button ID="btnReset" runat="server" Visible="false" Text="<%$ Resources:GlobalResource, ButtonText_Reset %>" />
<asp:Button ID="btnClose" runat="server" Text="<%$ Resources:GlobalResource, ButtonText_Close %>" />
</td>
</tr>
</table>
</form>
</body>
</html>
