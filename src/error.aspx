<%@ Page Language="C#" AutoEventWireup="false" Inherits="Evdanix.Genie.error" %>
<%@ Import Namespace="Evdanix.Genie.Utilities" %>
<!DOCTYPE html>
<html>
<head><title><%= PageTitle %></title></head>
<body>
<asp:Image ID="LogoImage" runat="server" AlternateText="Logo" />
<h1><%= ResUtil.GetString("HeaderText_ConfigError") %></h1>
<table><tr><td id="ConfigError" runat="server"></td></tr></table>
</body>
</html>
