<%@ Page Language="C#" AutoEventWireup="false" Inherits="Evdanix.Genie.overdue_email" %>
<!DOCTYPE html>
<html>
<head><title><%# PageTitle %></title></head>
<body>
<form id="Form1" runat="server">
<h3><%# PageTitle %></h3>
<asp:Label ID="Msg" runat="server" />
<table>
<tr><td>To:</td><td><asp:TextBox ID="ToLine" runat="server" Columns="50" />
<asp:RequiredFieldValidator ID="ToValidator" runat="server" ControlToValidate="ToLine" ErrorMessage="*" /></td></tr>
<tr><td>Cc:</td><td><asp:TextBox ID="CcLine" runat="server" Columns="50" /></td></tr>
<tr><td>Bcc:</td><td><asp:TextBox ID="BccLine" runat="server" Columns="50" /></td></tr>
<tr><td>From:</td><td><asp:TextBox ID="FromLine" runat="server" Columns="50" />
<asp:RequiredFieldValidator ID="Fromvalidator" runat="server" ControlToValidate="FromLine" ErrorMessage="*" /></td></tr>
<tr><td>Subject:</td><td><asp:TextBox ID="SubjectLine" runat="server" Columns="50" Text="Overdue library items" /></td></tr>
<tr><td>Overdue items:</td><td><asp:TextBox ID="OverdueItems" runat="server" TextMode="MultiLine" Rows="3" Columns="50" /></td></tr>
<tr><td>Comments:</td><td><asp:TextBox ID="OverdueComments" runat="server" TextMode="MultiLine" Rows="3" Columns="50" /></td></tr>
</table>
<asp:Button ID="SendEmailButton" runat="server" Text="Send" />
</form>
</body>
</html>
