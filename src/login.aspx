<%@ Page Language="C#" AutoEventWireup="false" Inherits="Evdanix.Genie.Login" %>
<%@ Import Namespace="Evdanix.Genie.Utilities" %>
<!DOCTYPE html>
<html>
<head><title><%# PageTitle %></title></head>
<body>
<form id="Form1" runat="server">
<asp:Image ID="LogoImage" runat="server" AlternateText="Logo" />
<h1><%= ResUtil.GetString("HeaderText_Login") %></h1>
<table>
  <tr>
    <td><%= ResUtil.GetString("LabelText_Username") %></td>
    <td><asp:TextBox ID="UserName" runat="server" />
      <asp:RequiredFieldValidator ID="Requiredfieldvalidator1" runat="server" ControlToValidate="UserName" Text="<%$ Resources:GlobalResource, ErrorText_Required %>" /></td>
  </tr>
  <tr>
    <td><%= ResUtil.GetString("LabelText_Password") %></td>
    <td><asp:TextBox ID="UserPass" runat="server" TextMode="Password" />
      <asp:RequiredFieldValidator ID="Requiredfieldvalidator2" runat="server" ControlToValidate="UserPass" Text="<%$ Resources:GlobalResource, ErrorText_Required %>" /></td>
  </tr>
  <tr id="ConfirmPassword" runat="server">
    <td><asp:Label ID="ConfirmLabel" runat="server" Visible="false" Text="<%$ Resources:GlobalResource, LabelText_PasswordConfirm %>" /></td>
    <td><asp:TextBox ID="ConfirmBox" runat="server" TextMode="Password" Visible="false" /></td>
  </tr>
</table>
<asp:Button ID="LoginBtn" runat="server" Text="<%$ Resources:GlobalResource, ButtonText_Login %>" />
<p><asp:Label ID="Msg" runat="server" /></p>
</form>
</body>
</html>
