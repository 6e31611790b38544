<%@ Control Language="C#" AutoEventWireup="false" Inherits="Evdanix.Genie.HelpLink" %>
<script type="text/javascript">
function OpenHelpWindow(hid, htp) {
  window.open('PopHelp.aspx?hid=' + hid + '&htp=' + htp, 'GenieHelp', 'width=700,height=500,resizable=yes,scrollbars=yes');
}
</script>
<asp:Image ID="imgHelp" runat="server" ImageUrl="../images/xp_bulb.gif" AlternateText="Help" />
<asp:HyperLink ID="lnkHelp" runat="server" />
<asp:Label ID="lblHelpId" runat="server" Visible="false" />
