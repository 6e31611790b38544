<%@ Page Language="C#" AutoEventWireup="false" Inherits="Evdanix.Genie.UserData" %>
<%@ Import Namespace="Evdanix.Genie.Utilities" %>
<!DOCTYPE html>
<html>
<head><asp:Literal ID="lblPageTitle" runat="server" /></head>
<body>
<form id="Form1" runat="server">
<h1><asp:Label ID="lblPageHeader" runat="server" /></h1>
<p><asp:HyperLink ID="BackToSearchPage" runat="server" NavigateUrl="opac.aspx" /></p>
<h2><asp:Label ID="lblPageHeader2" runat="server" /></h2>
<asp:Label ID="ErrLabel" runat="server" />
<asp:Panel ID="lnkLogin" runat="server" Visible="false"><a href="login.aspx"><%= ResUtil.GetString("LinkText_LogIn") %></a></asp:Panel>
<asp:HyperLink ID="Email" runat="server" NavigateUrl="<%# GetJavaScript() %>" Text="E-mail the library" />
<table width="100%"><tr><td id="ReportContainer" runat="server"></td></tr></table>
<p><asp:Label ID="lblEndLinks" runat="server" /></p>
</form>
</body>
</html>
