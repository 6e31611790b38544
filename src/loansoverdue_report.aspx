<%@ Page Language="C#" AutoEventWireup="false" Inherits="Evdanix.Genie.loansoverdue_report" %>
<%@ Import Namespace="System.Data" %>
<%@ Register TagPrefix="genie" TagName="Navbar" Src="UserControls/NavbarUserControl.ascx" %>
<!DOCTYPE html>
<html>
<head><title><%# PageTitle %></title></head>
<body>
<form id="form1" runat="server">
<table>
<tr>
<td valign="top"><genie:Navbar ID="NavbarUserControl1" runat="server" /></td>
<td valign="top">
<input id="QueryStringCtrl" type="hidden" runat="server" />
<p><asp:Image ID="Image1" runat="server" ImageUrl="images/arrow.gif" AlternateText="" />
<asp:HyperLink ID="HyperLink1" runat="server" NavigateUrl="loans_search.aspx" /></p>
<h1><asp:Label ID="lblPageHeader" runat="server" /></h1>
<p><asp:Label ID="SummaryStatus" runat="server" /></p>
<asp:Panel ID="UpdatePanel" runat="server"><asp:Label ID="UpdateLabel" runat="server" /></asp:Panel>
<asp:Panel ID="CheckboxPanel" runat="server">
<asp:Button ID="SelectAllButton" runat="server" Text="Select all" />
<asp:Button ID="ClearAllButton" runat="server" Text="Clear all" />
<asp:Button ID="GoButton" runat="server" Text="E-mail notices" />
<asp:Button ID="PrintButton" runat="server" Text="Print notices" />
<asp:DataGrid ID="CheckboxformGrid" runat="server" AutoGenerateColumns="false" DataSource="<%# TextbaseData %>" DataMember="Record">
<Columns>
<asp:TemplateColumn><ItemTemplate><asp:CheckBox ID="CheckBox2" runat="server" /></ItemTemplate></asp:TemplateColumn>
<asp:TemplateColumn HeaderText="Title"><ItemTemplate><asp:Repeater runat="server" DataSource='<%# ((DataRowView)Container.DataItem).CreateChildView("Record_" + UserTitle) %>'><ItemTemplate><%# Eval(UserTitle + "_Column") %> </ItemTemplate></asp:Repeater></ItemTemplate></asp:TemplateColumn>
<asp:TemplateColumn HeaderText="Borrower"><ItemTemplate><asp:Repeater runat="server" DataSource='<%# ((DataRowView)Container.DataItem).CreateChildView("Record_" + UserBorrName) %>'><ItemTemplate><%# Eval(UserBorrName + "_Column") %> </ItemTemplate></asp:Repeater></ItemTemplate></asp:TemplateColumn>
<asp:TemplateColumn HeaderText="E-mail"><ItemTemplate><asp:Repeater runat="server" DataSource='<%# ((DataRowView)Container.DataItem).CreateChildView("Record_" + UserEmail) %>'><ItemTemplate><%# Eval(UserEmail + "_Column") %> </ItemTemplate></asp:Repeater></ItemTemplate></asp:TemplateColumn>
<asp:TemplateColumn HeaderText="Loaned"><ItemTemplate><asp:Repeater runat="server" DataSource='<%# ((DataRowView)Container.DataItem).CreateChildView("Record_" + UserLoanDate) %>'><ItemTemplate><%# Eval(UserLoanDate + "_Column") %> </ItemTemplate></asp:Repeater></ItemTemplate></asp:TemplateColumn>
<asp:TemplateColumn HeaderText="Due"><ItemTemplate><asp:Repeater runat="server" DataSource='<%# ((DataRowView)Container.DataItem).CreateChildView("Record_" + UserDueDate) %>'><ItemTemplate><%# Eval(UserDueDate + "_Column") %> </ItemTemplate></asp:Repeater></ItemTemplate></asp:TemplateColumn>
</Columns>
</asp:DataGrid>
</asp:Panel>
</td>
</tr>
</table>
</form>
</body>
</html>
