<%@ Page Language="C#" AutoEventWireup="false" Inherits="Evdanix.Genie.Loans_Checkout" %>
<%@ Register TagPrefix="genie" TagName="EditScreen" Src="UserControls/EditScreenControl.ascx" %>
<!DOCTYPE html>
<html>
<head><title><%# PageTitle %></title></head>
<body>
<form id="Form1" runat="server">
<genie:EditScreen ID="EditScreenControl1" runat="server" />
</form>
</body>
</html>
