<%@ Page Language="C#" AutoEventWireup="false" Inherits="Evdanix.Genie.route_email" %>
<!DOCTYPE html>
<html>
<head><title><%# PageTitle %></title></head>
<body>
<form id="Form1" runat="server">
<p><asp:Label ID="Msg" runat="server" /></p>
<table>
<tr><td><asp:Label ID="Label1" runat="server" Text="To:" /></td><td><asp:TextBox ID="ToLine" runat="server" Columns="60" />
<asp:RequiredFieldValidator ID="ToValidator" runat="server" ControlToValidate="ToLine" ErrorMessage="*" /></td></tr>
<tr><td>Cc:</td><td><asp:TextBox ID="CcLine" runat="server" Columns="60" /></td></tr>
<tr><td>Bcc:</td><td><asp:TextBox ID="BccLine" runat="server" Columns="60" /></td></tr>
<tr><td>From:</td><td><asp:TextBox ID="FromLine" runat="server" Columns="60" />
<asp:RequiredFieldValidator ID="Fromvalidator" runat="server" ControlToValidate="FromLine" ErrorMessage="*" /></td></tr>
<tr><td>Subject:</td><td><asp:TextBox ID="SubjectLine" runat="server" Columns="60" /></td></tr>
<tr><td>Title:</td><td><asp:TextBox ID="Title" runat="server" Columns="60" /></td></tr>
<tr><td>Comments:</td><td><asp:TextBox ID="Comments" runat="server" TextMode="MultiLine" Rows="5" Columns="60" /></td></tr>
<tr id="chkImageLinkRow" runat="server" visible="false"><td></td><td><asp:CheckBox ID="chkIncludeImageLink" runat="server" Text="Include a link to the table of contents" Visible="false" /></td></tr>
<tr id="chkAttachRow" runat="server" visible="false"><td></td><td><asp:CheckBox ID="chkIncludeToC" runat="server" Text="Attach the table of contents" Visible="false" /></td></tr>
</table>
<asp:Button ID="SendEmailButton" runat="server" Text="Send" />
</form>
</body>
</html>
