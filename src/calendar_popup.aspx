<%@ Page Language="C#" AutoEventWireup="false" Inherits="Evdanix.Genie.calendar_popup" %>
<!DOCTYPE html>
<html>
<head><title><%# PageTitle %></title></head>
<body>
<form id="Form1" runat="server">
<p><asp:Label ID="Instruction" runat="server" /></p>
<ComponentArt:Calendar ID="Calendar1" runat="server" />
<asp:Panel ID="queryPanel" runat="server">
  <p><asp:Label ID="hdrSearchRelations" runat="server" /></p>
  <asp:Panel ID="query" runat="server">
    <asp:RadioButtonList ID="rbSearchRelations" runat="server" RepeatDirection="Horizontal" />
  </asp:Panel>
</asp:Panel>
<asp:Button ID="Select" runat="server" Text="<%$ Resources:GlobalResource, ButtonText_Select %>" />
<asp:Button ID="btnClose" runat="server" />
</form>
</body>
</html>
