<%@ Page Language="C#" AutoEventWireup="false" Inherits="Evdanix.Genie.key_report" %>
<%@ Register TagPrefix="genie" TagName="Navbar" Src="UserControls/NavbarUserControl.ascx" %>
<!DOCTYPE html>
<html>
<head><title><%# PageTitle %></title>
<script type="text/javascript">
var myRootDirectory = '<%= Request.ApplicationPath %>', OpenerName = 'form1';
function NewWindow(url, name, w, h) { window.open(url, name, 'width=' + w + ',height=' + h + ',resizable=yes,scrollbars=yes'); }
</script></head>
<body>
<form id="form1" runat="server">
<table>
<tr>
<td valign="top"><genie:Navbar ID="NavbarUserControl1" runat="server" /></td>
<td valign="top">
<h1><asp:Label ID="lblPageHeader" runat="server" /></h1>
<input id="QueryStringCtrl" type="hidden" runat="server" />
<p><asp:Label ID="MessageLabel" runat="server" Visible="false" /></p>

<asp:Panel ID="RolePanel" runat="server" Visible="false">
<asp:DataGrid ID="RoleResultGrid" runat="server" AutoGenerateColumns="false" DataSource="<%# KeyData %>" DataMember="record"
  OnEditCommand="onEdit" OnUpdateCommand="onUpdate" OnCancelCommand="onCancel">
  <Columns>
    <asp:EditCommandColumn EditText="<%$ Resources:GlobalResource, LinkText_Edit %>" UpdateText="<%$ Resources:GlobalResource, LinkText_Update %>" CancelText="<%$ Resources:GlobalResource, LinkText_Cancel %>" />
    <asp:TemplateColumn HeaderText="<%$ Resources:GlobalResource, HeaderText_Role %>"><ItemTemplate><%# DataBinder.Eval(Container.DataItem, "KeyRoleName") %></ItemTemplate></asp:TemplateColumn>
    <asp:BoundColumn DataField="KeyRoleLogin" HeaderText="<%$ Resources:GlobalResource, HeaderText_User %>" />
    <asp:BoundColumn DataField="KeyRolePassword" HeaderText="<%$ Resources:GlobalResource, HeaderText_Password %>" />
  </Columns>
</asp:DataGrid>
<h2><asp:Label ID="EditTipsHeadRole" runat="server" /></h2>
<p><asp:Label ID="EditTipsBodyRole" runat="server" /></p>
</asp:Panel>

<asp:Panel ID="GroupPanel" runat="server" Visible="false">
<asp:Button ID="AddGroupButton" runat="server" Text="<%$ Resources:GlobalResource, ButtonText_Add %>" />
<asp:DataGrid ID="GroupResultGrid" runat="server" AutoGenerateColumns="false" DataSource="<%# KeyData %>" DataMember="record"
  OnEditCommand="onEdit" OnUpdateCommand="onUpdate" OnCancelCommand="onCancel" OnDeleteCommand="onDelete">
  <Columns>
    <asp:EditCommandColumn EditText="<%$ Resources:GlobalResource, LinkText_Edit %>" UpdateText="<%$ Resources:GlobalResource, LinkText_Update %>" CancelText="<%$ Resources:GlobalResource, LinkText_Cancel %>" />
    <asp:ButtonColumn CommandName="Delete" Text="<%$ Resources:GlobalResource, ButtonText_Delete %>" />
    <asp:BoundColumn DataField="KeyGroupName" HeaderText="<%$ Resources:GlobalResource, HeaderText_Group %>" />
    <asp:TemplateColumn HeaderText="<%$ Resources:GlobalResource, HeaderText_Role %>">
      <ItemTemplate><%# DataBinder.Eval(Container.DataItem, "KeyGroupRole") %></ItemTemplate>
      <EditItemTemplate><asp:DropDownList ID="ddlGroupRoles" runat="server" SelectedIndex='<%# GetIndex(DataBinder.Eval(Container.DataItem, "KeyGroupRole").ToString(), false) %>'>
        <asp:ListItem>Administrators</asp:ListItem><asp:ListItem>Catalogers</asp:ListItem><asp:ListItem>Staff</asp:ListItem><asp:ListItem>Public</asp:ListItem>
      </asp:DropDownList></EditItemTemplate>
    </asp:TemplateColumn>
    <asp:TemplateColumn HeaderText="<%$ Resources:GlobalResource, HeaderText_Constraint %>">
      <ItemTemplate><%# DataBinder.Eval(Container.DataItem, "KeyGroupConstraint") %></ItemTemplate>
      <EditItemTemplate><asp:TextBox ID="txtConstraint" runat="server" Text='<%# DataBinder.Eval(Container.DataItem, "KeyGroupConstraint") %>' /></EditItemTemplate>
    </asp:TemplateColumn>
  </Columns>
</asp:DataGrid>
<h2><asp:Label ID="EditTipsHeadGroup" runat="server" /></h2>
<p><asp:Label ID="EditTipsBodyGroup" runat="server" /></p>
</asp:Panel>

<asp:Panel ID="UserPanel" runat="server" Visible="false">
<asp:Button ID="AddUserButton" runat="server" Text="<%$ Resources:GlobalResource, ButtonText_Add %>" />
<asp:DataGrid ID="UserResultGrid" runat="server" AutoGenerateColumns="false" AllowPaging="true" DataSource="<%# KeyData %>" DataMember="record"
  OnEditCommand="onEdit" OnUpdateCommand="onUpdate" OnCancelCommand="onCancel" OnDeleteCommand="onDelete">
  <Columns>
    <asp:EditCommandColumn EditText="<%$ Resources:GlobalResource, LinkText_Edit %>" UpdateText="<%$ Resources:GlobalResource, LinkText_Update %>" CancelText="<%$ Resources:GlobalResource, LinkText_Cancel %>" />
    <asp:ButtonColumn CommandName="Delete" Text="<%$ Resources:GlobalResource, ButtonText_Delete %>" />
    <asp:TemplateColumn HeaderText="<%$ Resources:GlobalResource, HeaderText_User %>">
      <ItemTemplate><%# DataBinder.Eval(Container.DataItem, "KeyUserName") %></ItemTemplate>
      <EditItemTemplate><asp:TextBox ID="txtUserName" runat="server" Text='<%# UserNameDisplay(Container) %>' /></EditItemTemplate>
    </asp:TemplateColumn>
    <asp:TemplateColumn HeaderText="<%$ Resources:GlobalResource, HeaderText_Password %>">
      <ItemTemplate><%# PasswordDisplay(Container) %></ItemTemplate>
      <EditItemTemplate><asp:Label ID="lblResetUserPassword" runat="server" Text='<%# PasswordDisplay(Container) %>' />
        <asp:Button ID="ResetPasswordButton" runat="server" CommandName="ResetPassword" Visible='<%# ResetButtonVisible() %>' Text="<%$ Resources:GlobalResource, ButtonText_Reset %>" /></EditItemTemplate>
    </asp:TemplateColumn>
    <asp:TemplateColumn HeaderText="<%$ Resources:GlobalResource, HeaderText_Group %>">
      <ItemTemplate><%# DataBinder.Eval(Container.DataItem, "KeyUserGroup") %></ItemTemplate>
      <EditItemTemplate><asp:DropDownList ID="ddlGroups" runat="server" DataSource="<%# GroupData %>" DataMember="record" DataTextField="KeyGroupName" DataValueField="KeyGroupName"
        SelectedIndex='<%# GetGroupIndex(DataBinder.Eval(Container.DataItem, "KeyUserGroup").ToString()) %>' /></EditItemTemplate>
    </asp:TemplateColumn>
    <asp:TemplateColumn HeaderText="<%$ Resources:GlobalResource, HeaderText_Role %>">
      <ItemTemplate><%# DataBinder.Eval(Container.DataItem, "KeyUserRole") %></ItemTemplate>
      <EditItemTemplate><asp:DropDownList ID="ddlUserRoles" runat="server" SelectedIndex='<%# GetIndex(DataBinder.Eval(Container.DataItem, "KeyUserRole").ToString(), true) %>'>
        <asp:ListItem></asp:ListItem><asp:ListItem>Administrators</asp:ListItem><asp:ListItem>Catalogers</asp:ListItem><asp:ListItem>Staff</asp:ListItem><asp:ListItem>Public</asp:ListItem>
      </asp:DropDownList></EditItemTemplate>
    </asp:TemplateColumn>
    <asp:TemplateColumn HeaderText="<%$ Resources:GlobalResource, HeaderText_Borrower %>">
      <ItemTemplate><%# DataBinder.Eval(Container.DataItem, "KeyBorrID") %></ItemTemplate>
      <EditItemTemplate><asp:TextBox ID="txtBorrID" runat="server" Text='<%# DataBinder.Eval(Container.DataItem, "KeyBorrID") %>' /><%# BorrowerBrowser(Container) %></EditItemTemplate>
    </asp:TemplateColumn>
  </Columns>
</asp:DataGrid>
<h2><asp:Label ID="EditTipsHeadUser" runat="server" /></h2>
<p><asp:Label ID="EditTipsBodyUser" runat="server" /></p>
</asp:Panel>
</td>
</tr>
</table>
</form>
<script type="text/javascript">
// An empty bound column comes into its edit box as the text &nbsp; under Mono.
for (var i = 0, e = document.forms[0].elements; i < e.length; i++) { if (e[i].value == '&nbsp;') e[i].value = ''; }
</script>
</body>
</html>
