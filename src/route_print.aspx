<%@ Page Language="C#" AutoEventWireup="false" Inherits="Evdanix.Genie.route_print" %>
<!DOCTYPE html>
<html>
<head><title>Routing slip</title></head>
<body onload="window.print();">
<form id="Form1" runat="server">
<table>
<tr><td>To:</td><td><asp:Label ID="ToLine" runat="server" /></td></tr>
<tr><td>From:</td><td><asp:Label ID="FromLine" runat="server" /></td></tr>
<tr><td>Date:</td><td><asp:Label ID="SendDate" runat="server" /></td></tr>
<tr><td>Subject:</td><td><asp:Label ID="Subject" runat="server" /></td></tr>
</table>
<p><asp:Label ID="Body" runat="server" /></p>
</form>
</body>
</html>
