<%@ Page Language="C#" AutoEventWireup="false" Inherits="Evdanix.Genie.opac_cart" %>
<%@ Import Namespace="Evdanix.Genie.Utilities" %>
<%@ Register TagPrefix="genie" TagName="Report" Src="UserControls/ReportControl.ascx" %>
<!DOCTYPE html>
<html>
<head><title><%# PageTitle %></title></head>
<body>
<form id="form1" runat="server">
<h1><asp:Label ID="lblPageHeader" runat="server" /></h1>
<p><asp:HyperLink ID="CartLink" runat="server" NavigateUrl="opac_cart.aspx?AC=QBE_QUERY" /></p>
<p>
  <asp:HyperLink ID="BackToSearchPage" runat="server" NavigateUrl="opac.aspx" />
  <asp:Image ID="BackToSearchResultsImage" runat="server" ImageUrl="images/arrow.gif" AlternateText="" />
  <asp:HyperLink ID="BackToSearchResults" runat="server" Text="<%$ Resources:GlobalResource, LinkText_SearchResults %>" />
  <asp:Image ID="BackToFullRecordImage" runat="server" ImageUrl="images/arrow.gif" AlternateText="" />
  <asp:HyperLink ID="BackToFullRecord" runat="server" Text="<%$ Resources:GlobalResource, BreadCrumb_FullDisplay %>" />
</p>
<h2><%= ResUtil.GetString("HeaderText_InfoCartToolbar") %></h2>
<asp:Panel ID="ControlPanel" runat="server">
  <asp:DropDownList ID="ActionList" runat="server" />
  <asp:Button ID="GoButton" runat="server" Text="<%$ Resources:GlobalResource, ButtonText_CartGo %>" />
  <asp:Button ID="ClearAllButton" runat="server" Text="<%$ Resources:GlobalResource, ButtonText_CartEmpty %>" />
</asp:Panel>
<asp:Panel ID="UpdatePanel" runat="server"><asp:Label ID="UpdateLabel" runat="server" /></asp:Panel>
<asp:Panel ID="RequestSetupPanel" runat="server" Visible="false">
  <h2><%= ResUtil.GetString("HeaderText_CartRequest") %></h2>
  <table>
    <tr><td><%= ResUtil.GetString("LabelText_CartEmailFrom") %></td><td><asp:TextBox ID="RequestSender" runat="server" /></td></tr>
    <tr><td><%= ResUtil.GetString("LabelText_CartEmailTo") %></td><td><asp:Panel ID="PanelTo" runat="server"><asp:DropDownList ID="AddrToList" runat="server" /></asp:Panel></td></tr>
    <tr><td><%= ResUtil.GetString("LabelText_CartEmailMsg") %></td><td><asp:TextBox ID="RequestMessage" runat="server" TextMode="MultiLine" Rows="4" /></td></tr>
  </table>
  <asp:Button ID="RequestSendButton" runat="server" Text="<%$ Resources:GlobalResource, ButtonText_Send %>" />
  <asp:Button ID="RequestCancelButton" runat="server" Text="<%$ Resources:GlobalResource, LabelText_Cancel %>" />
</asp:Panel>
<asp:Panel ID="EmailSetupPanel" runat="server" Visible="false">
  <h2><%= ResUtil.GetString("HeaderText_CartEmail") %></h2>
  <table>
    <tr><td><%= ResUtil.GetString("LabelText_CartEmailFrom") %></td><td><asp:TextBox ID="EmailSender" runat="server" /></td></tr>
    <tr><td><%= ResUtil.GetString("LabelText_CartEmailTo") %></td><td><asp:TextBox ID="EmailTo" runat="server" /></td></tr>
    <tr><td><%= ResUtil.GetString("LabelText_CartEmailSubject") %></td><td><asp:TextBox ID="EmailSubject" runat="server" /></td></tr>
    <tr><td><%= ResUtil.GetString("LabelText_CartEmailMsg") %></td><td><asp:TextBox ID="EmailMessage" runat="server" TextMode="MultiLine" Rows="4" /></td></tr>
  </table>
  <input id="EmailFormatCtrl" type="hidden" runat="server" />
  <asp:Button ID="EmailSendButton" runat="server" Text="<%$ Resources:GlobalResource, ButtonText_Send %>" />
  <asp:Button ID="EmailCancelButton" runat="server" Text="<%$ Resources:GlobalResource, LabelText_Cancel %>" />
</asp:Panel>
<p><asp:Label ID="EmailStatusLabel" runat="server" /></p>
<asp:Panel ID="SummaryPanel" runat="server">
  <asp:Label ID="SummaryLabel" runat="server" />
  <asp:LinkButton ID="PrevTop" runat="server" Visible="false" /><asp:Label ID="LinkSpacerTop" runat="server" Visible="false" /><asp:LinkButton ID="NextTop" runat="server" Visible="false" />
  <genie:Report ID="ReportControl1" runat="server" />
  <asp:DataGrid ID="CartGrid" runat="server" Visible="false" />
  <asp:LinkButton ID="PrevBot" runat="server" Visible="false" /><asp:Label ID="LinkSpacerBot" runat="server" Visible="false" /><asp:LinkButton ID="NextBot" runat="server" Visible="false" />
</asp:Panel>
<input id="QueryStringCtrl" type="hidden" runat="server" />
</form>
</body>
</html>
