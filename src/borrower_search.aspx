<%@ Page Language="C#" AutoEventWireup="false" Inherits="Evdanix.Genie.borrower_search" %>
<%@ Register TagPrefix="genie" TagName="QueryScreen" Src="UserControls/QueryScreenControl.ascx" %>
<!DOCTYPE html>
<html>
<head><asp:Literal ID="lblPageTitle" runat="server" /></head>
<body>
<form id="Form1" runat="server">
<genie:QueryScreen ID="QueryScreenControl1" runat="server" />
</form>
</body>
</html>
