<%@ Page Language="C#" AutoEventWireup="false" Inherits="Evdanix.Genie.access_denied" %>
<%@ Import Namespace="Evdanix.Genie.Utilities" %>
<!DOCTYPE html>
<html>
<head><title><%= PageTitle %></title></head>
<body>
<form id="Form1" runat="server">
<h1><%= PageTitle %></h1>
<p><%= ResUtil.GetString("ErrorText_AccessDenied") %></p>
<p><asp:Label ID="txtStaff" runat="server" Text="Sign in with a role that may use this page:" />
  <asp:HyperLink ID="lnkStaff" runat="server" NavigateUrl="catalog_search.aspx" Text="<%$ Resources:GlobalResource, LinkText_LogIn %>" /></p>
</form>
</body>
</html>
