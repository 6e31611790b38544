<%@ Page Language="C#" AutoEventWireup="false" Inherits="Evdanix.Genie.Opac_Checkout" %>
<%@ Register TagPrefix="genie" TagName="EditScreen" Src="UserControls/EditScreenControl.ascx" %>
<!DOCTYPE html>
<html>
<head><title><%# PageTitle %></title>
<script type="text/javascript">
function checkStatus() {
  return true;
}
</script>
</head>
<body>
<form id="Form1" runat="server">
<genie:EditScreen ID="EditScreenControl1" runat="server" />
</form>
</body>
</html>
