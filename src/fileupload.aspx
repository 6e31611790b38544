<%@ Page Language="C#" Inherits="Evdanix.Genie.FileUpload" %>
<!DOCTYPE html>
<html>
<head><title><%# PageTitle %></title></head>
<body>
<form id="Form1" runat="server" enctype="multipart/form-data">
<p><asp:Label ID="lblUploadInstructions" runat="server" /></p>
<table>
  <tr><td><input id="fileSource" type="file" runat="server" /></td></tr>
  <tr id="checkBoxRow" runat="server" visible="false"><td><asp:CheckBox ID="chkExtractText" runat="server" /></td></tr>
</table>
<asp:Button ID="btnUpload" runat="server" OnClick="btnUpload_Click" />
<asp:Button ID="btnClose" runat="server" />
<p><asp:Label ID="lblUploadMsg" runat="server" /></p>
</form>
</body>
</html>
