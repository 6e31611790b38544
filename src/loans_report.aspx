<%@ Page Language="C#" AutoEventWireup="false" Inherits="Evdanix.Genie.loans_report" %>
<%@ Register TagPrefix="genie" TagName="Report" Src="UserControls/ReportControl.ascx" %>
<%@ Register TagPrefix="genie" TagName="XSLReport" Src="UserControls/XSLReportControl.ascx" %>
<!DOCTYPE html>
<html>
<head><title><%# PageTitle %></title></head>
<body>
<form id="Form1" runat="server">
<genie:Report ID="ReportControl1" runat="server" />
<genie:XSLReport ID="XSLReportControl1" runat="server" />
</form>
</body>
</html>
