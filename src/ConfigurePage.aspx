<%@ Page Language="C#" AutoEventWireup="false" Inherits="Evdanix.Genie.ConfigurePage" %>
<%@ Import Namespace="Evdanix.Genie.Utilities" %>
<%@ Register TagPrefix="genie" TagName="Navbar" Src="UserControls/NavbarUserControl.ascx" %>
<%@ Register TagPrefix="genie" TagName="HelpLink" Src="UserControls/HelpLink.ascx" %>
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
<genie:HelpLink ID="HelpLink1" runat="server" />
<asp:Panel ID="UpdatePanel" runat="server" Visible="false"><asp:Label ID="UpdateLabel" runat="server" /></asp:Panel>
<table>
  <tr><td><%= ResUtil.GetString("LabelText_CfgLibName") %></td><td><asp:TextBox ID="LibraryName" runat="server" />
    <asp:RequiredFieldValidator ID="NameValidator" runat="server" ControlToValidate="LibraryName" Text="<%$ Resources:GlobalResource, ErrorText_CfgLibNameReq %>" /></td></tr>
  <tr><td><%= ResUtil.GetString("LabelText_CfgAddress") %></td><td><asp:TextBox ID="Address" runat="server" TextMode="MultiLine" Rows="3" /></td></tr>
  <tr><td><%= ResUtil.GetString("LabelText_CfgPhone") %></td><td><asp:TextBox ID="TelephoneBox" runat="server" /></td></tr>
  <tr><td><%= ResUtil.GetString("LabelText_CfgWebSite") %></td><td><asp:TextBox ID="WebSite" runat="server" /></td></tr>
  <tr><td><%= ResUtil.GetString("LabelText_CfgEmailAddr") %></td><td><asp:TextBox ID="EmailBox" runat="server" />
    <asp:RequiredFieldValidator ID="EmailValidator" runat="server" ControlToValidate="EmailBox" Text="<%$ Resources:GlobalResource, ErrorText_CfgEmailAddrReq %>" /></td></tr>
  <tr><td><%= ResUtil.GetString("LabelText_CfgMailServer") %></td><td><asp:TextBox ID="MailServer" runat="server" />
    <asp:RequiredFieldValidator ID="ServerValidator" runat="server" ControlToValidate="MailServer" Text="<%$ Resources:GlobalResource, ErrorText_CfgMailServerReq %>" /></td></tr>
  <tr><td><%= ResUtil.GetString("LabelText_CfgAuthenticate") %></td><td><asp:CheckBox ID="SecurityCheckBox" runat="server" AutoPostBack="true" /></td></tr>
  <tr><td><%= ResUtil.GetString("LabelText_Username") %></td><td><asp:TextBox ID="Username" runat="server" /></td></tr>
  <tr><td><%= ResUtil.GetString("LabelText_Password") %></td><td><asp:TextBox ID="Password" runat="server" />
    <asp:TextBox ID="PasswordShadow" runat="server" Visible="false" /></td></tr>
</table>
<asp:Button ID="SaveButton" runat="server" Text="<%$ Resources:GlobalResource, BtnText_Save %>" />
<h2><asp:Label ID="EditTipsHead" runat="server" /></h2>
<p><asp:Label ID="EditTipsBody" runat="server" /></p>
</td>
</tr>
</table>
</form>
</body>
</html>
