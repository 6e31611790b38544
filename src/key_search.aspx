<%@ Page Language="C#" AutoEventWireup="false" Inherits="Evdanix.Genie.key_search" %>
<%@ Import Namespace="Evdanix.Genie.Utilities" %>
<%@ Register TagPrefix="genie" TagName="Navbar" Src="UserControls/NavbarUserControl.ascx" %>
<!DOCTYPE html>
<html>
<head><title><%# PageTitle %></title>
<script type="text/javascript">
var myRootDirectory = '<%= Request.ApplicationPath %>', OpenerName = 'qbe_form';
function NewWindow(url, name, w, h) { window.open(url, name, 'width=' + w + ',height=' + h + ',resizable=yes,scrollbars=yes'); }
</script></head>
<body>
<form id="qbe_form" runat="server">
<table>
<tr>
<td valign="top"><genie:Navbar ID="NavbarUserControl1" runat="server" /></td>
<td valign="top">
<asp:Panel ID="leftpanel" runat="server">
<h1><asp:Label ID="lblPageHeader" runat="server" /></h1>
<p><%= ResUtil.GetString("ScreenTips_KeySearch") %></p>
<input id="TN" type="hidden" runat="server" value="GenieKey" />
<table>
  <tr><td><asp:Label ID="Label1" runat="server" Text="<%$ Resources:GlobalResource, LabelText_SelectLoginType %>" /></td>
    <td><input id="QF1" type="hidden" runat="server" value="KeyType" />
      <select id="QI1" runat="server" DataTextField="Text" DataValueField="Value"
        DataSource='<%# new ListItem[] { new ListItem(LabelAny, ""), new ListItem(LabelRole, "role"), new ListItem(LabelGroup, "group"), new ListItem(LabelUser, "user") } %>'><option value=""></option></select></td></tr>
  <tr><td><asp:Label ID="Label2" runat="server" Text="<%# LabelRole %>" /></td>
    <td><input name="QB0" type="hidden" value="AND" /><input id="QF0" type="hidden" runat="server" value="KeyRoleName|KeyUserRole|KeyGroupRole" />
      <input name="QI0" type="text" /></td></tr>
  <tr><td><asp:Label ID="Label3" runat="server" Text="<%# LabelGroup %>" /></td>
    <td><input name="QB2" type="hidden" value="AND" /><input id="QF2" type="hidden" runat="server" value="KeyGroupName|KeyUserGroup" />
      <input id="QI2" name="QI2" type="text" /> <input id="IndexButtonGroup" type="button" runat="server" /></td></tr>
  <tr><td><asp:Label ID="Label4" runat="server" Text="<%# LabelUser %>" /></td>
    <td><input name="QB3" type="hidden" value="AND" /><input id="QF3" type="hidden" runat="server" value="KeyUserName" />
      <input id="QI3" name="QI3" type="text" /> <input id="IndexButtonUser" type="button" runat="server" /></td></tr>
</table>
<input id="SubmitButton" type="submit" runat="server" /> <input id="ResetButton" type="reset" runat="server" />
</asp:Panel>
</td>
</tr>
</table>
</form>
</body>
</html>
