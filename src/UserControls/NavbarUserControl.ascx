<%@ Control Language="C#" AutoEventWireup="false" Inherits="Evdanix.Genie.NavbarUserControl" %>
<asp:Table ID="ImageTable" runat="server">
  <asp:TableRow><asp:TableCell>
    <asp:Image ID="Image1" runat="server" /><br />
    <asp:HyperLink ID="HyperLink1" runat="server" NavigateUrl="../GenieAbout.aspx" Target="_blank" />
  </asp:TableCell></asp:TableRow>
</asp:Table>
<asp:Panel ID="pnlCulture" runat="server" Visible="false"><asp:DropDownList ID="ddlCulture" runat="server" /></asp:Panel>
<ComponentArt:NavBar ID="NavBar1" runat="server" />
