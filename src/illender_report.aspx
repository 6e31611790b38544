<%@ Page Language="C#" AutoEventWireup="false" Inherits="Evdanix.Genie.illender_report" %>
<%@ Register TagPrefix="genie" TagName="Navbar" Src="UserControls/NavbarUserControl.ascx" %>
<%@ Register TagPrefix="genie" TagName="Report" Src="UserControls/ReportControl.ascx" %>
<%@ Register TagPrefix="genie" TagName="XSLReport" Src="UserControls/XSLReportControl.ascx" %>
<!DOCTYPE html>
<html>
<head><title><%# PageTitle %></title></head>
<body>
<form id="Form1" runat="server">
<table>
<tr>
<td valign="top"><genie:Navbar ID="NavbarUserControl1" runat="server" /></td>
<td valign="top">
<genie:Report ID="ReportControl1" runat="server" />
<genie:XSLReport ID="XSLReportControl1" runat="server" />
</td>
</tr>
</table>
</form>
</body>
</html>
