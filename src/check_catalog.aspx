<%@ Page Language="C#" AutoEventWireup="false" Inherits="Evdanix.Genie.cataloged_items" %>
<!DOCTYPE html>
<html>
<head><title><%# PageTitle %></title></head>
<body>
<form id="Form1" runat="server">
<h1><%# PageTitle %></h1>
<p><asp:Label ID="UpdateLabel" runat="server" /></p>
<asp:DataGrid ID="ItemListGrid" runat="server" AutoGenerateColumns="false">
  <Columns>
    <asp:ButtonColumn CommandName="SelectItem" Text="<%$ Resources:GlobalResource, LinkText_Select %>" />
    <asp:TemplateColumn>
      <HeaderTemplate><%# ISSNLabel %></HeaderTemplate>
      <ItemTemplate><%# DataBinder.Eval(Container.DataItem, UserItemNumberMap) %></ItemTemplate>
    </asp:TemplateColumn>
    <asp:TemplateColumn HeaderText="<%$ Resources:GlobalResource, HeaderText_Title %>">
      <ItemTemplate><%# DataBinder.Eval(Container.DataItem, UserCatTitle) %></ItemTemplate>
    </asp:TemplateColumn>
    <asp:TemplateColumn HeaderText="Author">
      <ItemTemplate><%# DataBinder.Eval(Container.DataItem, UserCatAuthor) %></ItemTemplate>
    </asp:TemplateColumn>
    <asp:TemplateColumn HeaderText="Publisher">
      <ItemTemplate><%# DataBinder.Eval(Container.DataItem, UserCatPublisher) %></ItemTemplate>
    </asp:TemplateColumn>
  </Columns>
</asp:DataGrid>
<asp:DataGrid ID="SerialListGrid" runat="server" AutoGenerateColumns="false">
  <Columns>
    <asp:ButtonColumn CommandName="SelectSerial" Text="<%$ Resources:GlobalResource, LinkText_Select %>" />
    <asp:TemplateColumn>
      <HeaderTemplate><%# ISSNLabel %></HeaderTemplate>
      <ItemTemplate><%# DataBinder.Eval(Container.DataItem, UserItemNumberMap) %></ItemTemplate>
    </asp:TemplateColumn>
    <asp:TemplateColumn HeaderText="<%$ Resources:GlobalResource, HeaderText_Title %>">
      <ItemTemplate><%# DataBinder.Eval(Container.DataItem, UserCatTitle) %></ItemTemplate>
    </asp:TemplateColumn>
    <asp:TemplateColumn HeaderText="Publisher">
      <ItemTemplate><%# DataBinder.Eval(Container.DataItem, UserCatPublisher) %></ItemTemplate>
    </asp:TemplateColumn>
  </Columns>
</asp:DataGrid>
<input id="SelectFlag" type="hidden" runat="server" />
<asp:Button ID="btnClose" runat="server" Text="<%$ Resources:GlobalResource, ButtonText_Close %>" />
</form>
</body>
</html>
