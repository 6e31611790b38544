<%@ Control Language="C#" AutoEventWireup="false" Inherits="Evdanix.Genie.ReportControl" %>
<%@ Import Namespace="Evdanix.Genie.Utilities" %>
<%@ Register TagPrefix="genie" TagName="ReportSelection" Src="ReportSelection.ascx" %>
<%@ Register TagPrefix="genie" TagName="ActionBar" Src="ActionBar.ascx" %>
<style type="text/css">.display_none { display: none; }</style>
<script type="text/javascript">
// read by the index browser links
var myRootDirectory = location.pathname.substring(0, location.pathname.lastIndexOf('/')), OpenerName = window.name;
function NewWindow(url, name, w, h) {
  return window.open(url, name, 'width=' + w + ',height=' + h + ',resizable=yes,scrollbars=yes');
}
</script>
<asp:Panel ID="GeneralHeaderPanel" runat="server">
  <asp:Image ID="imgCorpLogo" runat="server" Visible="false" />
  <h1><%# Heading %></h1>
  <asp:Image ID="imgLeadLinks" runat="server" ImageUrl="../images/arrow.gif" AlternateText="" />
  <asp:HyperLink ID="lnkSearchPage" runat="server" />
  <asp:Image ID="Image1" runat="server" />
  <asp:HyperLink ID="lnkOpacCart" runat="server" NavigateUrl="../opac_cart.aspx?AC=QBE_QUERY" />
</asp:Panel>
<table id="StatusTable" runat="server">
  <tr><td><asp:Label ID="SummaryStatus" runat="server" /></td>
    <td><genie:ReportSelection ID="ReportSelection1" runat="server" /></td></tr>
</table>
<asp:Panel ID="SummaryPanel" runat="server">
  <h2><asp:Literal ID="SearchResultsLabel" runat="server" /></h2>
  <asp:LinkButton ID="PrevTop" runat="server" Visible="false" /><asp:Label ID="LinkSpacerTop" runat="server" Visible="false" /><asp:LinkButton ID="NextTop" runat="server" Visible="false" />
  <asp:Panel ID="TopActionBarPanel" runat="server"><genie:ActionBar ID="TopActionBar" runat="server" /></asp:Panel>
  <asp:Panel ID="SelectName" runat="server" Visible="false">
    <asp:TextBox ID="SelectNameBox" runat="server" /> <input id="SelectNameBrowse" type="button" runat="server" />
  </asp:Panel>
  <asp:DropDownList ID="SelectList" runat="server" />
  <asp:Label ID="lblMissingId" runat="server" />
  <asp:DataGrid ID="SearchResultGrid" runat="server" AutoGenerateColumns="false" AllowPaging="true" DataMember="Record" DataKeyField='<%# DataKey %>' PagerStyle-Visible="false" />
  <asp:Panel ID="BottomActionBarPanel" runat="server"><genie:ActionBar ID="BottomActionBar" runat="server" /></asp:Panel>
  <asp:LinkButton ID="PrevBot" runat="server" Visible="false" /><asp:Label ID="LinkSpacerBot" runat="server" Visible="false" /><asp:LinkButton ID="NextBot" runat="server" Visible="false" />
</asp:Panel>
<asp:Panel ID="DetailPanel" runat="server" Visible="false">
  <p>
    <asp:LinkButton ID="BackToSummary" runat="server" OnClick="ShowSummary" CausesValidation="false" Text="<%$ Resources:GlobalResource, LinkText_SearchResults %>" />
    <asp:Label ID="RecordNum" runat="server" Visible='<%# RecordsCountVisible %>' />
    <asp:LinkButton ID="PrevTopDetail" runat="server" OnClick="DoPrevDetail" CausesValidation="false" Visible='<%# PrevButtonVisible %>' />
    <asp:Label ID="LinkSpacerTopDetail" runat="server" Text=" | " Visible='<%# LinkSpaceVisible %>' />
    <asp:LinkButton ID="NextTopDetail" runat="server" OnClick="DoNextDetail" CausesValidation="false" Visible='<%# NextButtonVisible %>' />
  </p>
  <p>
    <asp:HyperLink ID="HyperLink1" runat="server" NavigateUrl='<%# EditURL %>' Visible='<%# ShowEditLink %>' Text="<%$ Resources:GlobalResource, LinkText_RecordEdit %>" />
    <asp:HyperLink ID="ArrivalPatternLink" runat="server" NavigateUrl='<%# ArrivalPatternURL %>' Visible='<%# SerialSetupVisible %>' Text="<%$ Resources:GlobalResource, LinkText_SerialSetup %>" />
    <asp:Image ID="CartImage" runat="server" AlternateText="In Cart" Visible='<%# Utils.IsInCart(IDstring) %>' />
    <asp:LinkButton ID="btnAddToCart" runat="server" CausesValidation="false" Text="<%$ Resources:GlobalResource, LinkText_CartAdd %>" />
    <asp:LinkButton ID="btnRemoveFromCart" runat="server" CausesValidation="false" Text="<%$ Resources:GlobalResource, LinkText_CartRemove %>" />
    <asp:Label ID="lblFullMissingID" runat="server" />
  </p>
  <asp:Label ID="DetailStatus" runat="server" />
  <%# GetDetail() %>
  <p>
    <asp:LinkButton ID="PrevBotDetail" runat="server" OnClick="DoPrevDetail" CausesValidation="false" Visible='<%# PrevButtonVisible %>' Text="<%$ Resources:GlobalResource, LabelText_RecordPrevious %>" />
    <asp:Label ID="LinkSpacerBotDetail" runat="server" Text=" | " Visible='<%# LinkSpaceVisible %>' />
    <asp:LinkButton ID="NextBotDetail" runat="server" OnClick="DoNextDetail" CausesValidation="false" Visible='<%# NextButtonVisible %>' Text="<%$ Resources:GlobalResource, LabelText_RecordNext %>" />
  </p>
</asp:Panel>
<asp:Panel ID="BatchModPanel" runat="server" Visible="false">
  <h1><asp:Label ID="lblPageHeader" runat="server" /></h1>
  <p><asp:Label ID="lblScreenTips" runat="server" /></p>
  <table>
    <tr><td><%= ResUtil.GetString("HeaderText_BatchModSelectField") %></td><td><asp:DropDownList ID="ddlFields" runat="server" /></td></tr>
    <tr><td><%= ResUtil.GetString("HeaderText_BatchModOperation") %></td><td><asp:RadioButtonList ID="btnListActions" runat="server" RepeatDirection="Horizontal" /></td></tr>
    <tr><td><%= ResUtil.GetString("HeaderText_BatchModEntry") %></td><td><asp:RadioButtonList ID="btnListAffects" runat="server" RepeatDirection="Horizontal" /></td></tr>
    <tr><td></td><td><asp:Panel ID="CheckBoxPanel" runat="server"><asp:CheckBox ID="chkMatchCase" runat="server" /> <asp:CheckBox ID="chkMatchWord" runat="server" /></asp:Panel></td></tr>
    <tr><td><%= ResUtil.GetString("LabelText_OldEntry") %></td><td><asp:TextBox ID="tbOldEntry" runat="server" /></td></tr>
    <tr><td><%= ResUtil.GetString("LabelText_NewEntry") %></td><td><asp:TextBox ID="tbNewEntry" runat="server" /></td></tr>
  </table>
  <asp:TextBox ID="numRecsShadow" runat="server" style="display: none" />
  <asp:TextBox ID="itemsShadow" runat="server" style="display: none" />
  <asp:Button ID="GoButton" runat="server" Text="<%$ Resources:GlobalResource, ButtonText_ModifyRecords %>" />
  <asp:Button ID="ResetButton" runat="server" Text="<%$ Resources:GlobalResource, ButtonText_Reset %>" />
  <asp:Button ID="CloseButton" runat="server" Text="<%$ Resources:GlobalResource, ButtonText_Close %>" />
  <p><asp:Label ID="UpdateLabel" runat="server" /></p>
</asp:Panel>
<input id="QueryStringCtrl" type="hidden" runat="server" />
