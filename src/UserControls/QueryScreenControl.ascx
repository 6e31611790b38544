<%@ Control Language="C#" AutoEventWireup="false" Inherits="Evdanix.Genie.QueryScreenControl" %>
<%@ Import Namespace="Evdanix.Genie.Utilities" %>
<script type="text/javascript">
// read by the index browser links
var myRootDirectory = location.pathname.substring(0, location.pathname.lastIndexOf('/')), OpenerName = window.name;
function NewWindow(url, name, w, h) {
  return window.open(url, name, 'width=' + w + ',height=' + h + ',resizable=yes,scrollbars=yes');
}
function dbtw_q_submit() {
  return true;
}
function ClearScreen(form) {
  var inputs = document.getElementsByTagName('input');
  for (var i = 0; i < inputs.length; i++) {
    if (inputs[i].type == 'text') inputs[i].value = '';
  }
  return false;
}
function LoanBox(kind, n) {
  return document.getElementsByName('QueryScreenControl1$' + kind + n)[0];
}
function NotReturned(ret, on) {
  LoanBox('QB', ret).value = on ? 'NOT' : 'AND';
  LoanBox('QI', ret).value = on ? '=*' : '';
}
function ActiveToggle(due, ret) {
  NotReturned(ret, document.getElementById('QueryScreenControl1_ActiveLoanCheckBox').checked);
}
function OverdueToggle(due, ret) {
  var on = document.getElementById('QueryScreenControl1_OverdueLoanCheckBox').checked;
  LoanBox('QI', due).value = on ? '\x3c"' + document.getElementById('LoanToday').innerHTML + '"' : '';
  NotReturned(ret, on);
}
</script>
<asp:Image ID="imgOpac" runat="server" Visible="false" />
<asp:Image ID="imgCorpLogo" runat="server" Visible="false" />
<h1><asp:Label ID="lblPageHeader" runat="server" /></h1>
<asp:Panel ID="pnlCartLink" runat="server" Visible="false" />
<h2><asp:Label ID="lblSearchPanelHeader" runat="server" /></h2>
<asp:DropDownList ID="ddlScreenOptions" runat="server" AutoPostBack="true" Visible="false" />
<input type="hidden" name="AC" value="QBE_QUERY" />
<span id="LoanToday" style="display:none"><%= DateTime.Today.ToString(Evdanix.Genie.Components.LoanTextbase.DateFormat) %></span>
<input id="TN" type="hidden" runat="server" />
<input id="RF" type="hidden" runat="server" />
<input id="DF" type="hidden" runat="server" />
<asp:Panel ID="pnlQueryBoxes" runat="server" />
<asp:Panel ID="TipPanel" runat="server">
  <table id="TipTable" runat="server">
    <tr><td id="TipTitle" runat="server"><%= ResUtil.GetString("LabelText_SearchTips") %></td></tr>
    <tr><td id="TipContent" runat="server"><%= ResUtil.GetString("ScreenTips_SearchDefault") %></td></tr>
    <tr><td id="HelpLink" runat="server"><a href="javascript:NewWindow('PopHelp.aspx','GenieHelp','700','500')"><%= ResUtil.GetString("LinkText_Help") %></a></td></tr>
  </table>
</asp:Panel>
