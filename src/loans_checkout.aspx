<%@ Page Language="C#" AutoEventWireup="false" Inherits="Evdanix.Genie.Loans_Checkout" %>
<%@ Register TagPrefix="genie" TagName="Navbar" Src="UserControls/NavbarUserControl.ascx" %>
<%@ Register TagPrefix="genie" TagName="EditScreen" Src="UserControls/EditScreenControl.ascx" %>
<!DOCTYPE html>
<html>
<head><title><%# PageTitle %></title>
<script type="text/javascript">
function NewWindow(url, name, w, h) {
  return window.open(url, name, 'width=' + w + ',height=' + h + ',resizable=yes,scrollbars=yes');
}
function checkStatus() {
  return true;
}
</script>
</head>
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
