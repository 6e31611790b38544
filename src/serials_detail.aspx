<%@ Page Language="C#" AutoEventWireup="false" Inherits="Evdanix.Genie.serials_detail" %>
<%@ Register TagPrefix="genie" TagName="Report" Src="UserControls/ReportControl.ascx" %>
<!DOCTYPE html>
<html>
<head><title><%# PageTitle %></title></head>
<body>
<form id="Form1" runat="server">
<table><tr><td id="report_border" runat="server"><genie:Report ID="ReportControl1" runat="server" /></td></tr></table>
</form>
</body>
</html>
