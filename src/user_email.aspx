<%@ Page Language="C#" AutoEventWireup="false" Inherits="Evdanix.Genie.user_email" %>
<%@ Import Namespace="Evdanix.Genie.Utilities" %>
<!DOCTYPE html>
<html>
<head><title><%# PageTitle %></title></head>
<body>
<form id="Form1" runat="server">
<h2><asp:Label ID="Label1" runat="server" Text="<%# PageTitle %>" /></h2>
<table>
  <tr><td><%= ResUtil.GetString("LabelText_CartEmailTo") %></td><td><asp:TextBox ID="ToLine" runat="server" />
    <asp:RequiredFieldValidator ID="ToValidator" runat="server" ControlToValidate="ToLine" Text="*" /></td></tr>
  <tr><td><%= ResUtil.GetString("LabelText_CartEmailFrom") %></td><td><asp:TextBox ID="FromLine" runat="server" />
    <asp:RequiredFieldValidator ID="FromValidator" runat="server" ControlToValidate="FromLine" Text="*" /></td></tr>
  <tr><td><%= ResUtil.GetString("LabelText_CartEmailSubject") %></td><td><asp:TextBox ID="SubjectLine" runat="server" /></td></tr>
  <tr><td><%= ResUtil.GetString("LabelText_CartEmailMsg") %></td><td><asp:TextBox ID="Message" runat="server" TextMode="MultiLine" Rows="6" /></td></tr>
</table>
<asp:Button ID="SendEmailButton" runat="server" Text="<%$ Resources:GlobalResource, ButtonText_Send %>" />
<p><asp:Label ID="Msg" runat="server" /></p>
</form>
</body>
</html>
