<%@ Control Language="C#" AutoEventWireup="false" Inherits="Evdanix.Genie.XSLReportControl" %>
<%@ Register TagPrefix="genie" TagName="ReportSelection" Src="ReportSelection.ascx" %>
<asp:Panel ID="GeneralHeaderPanel" runat="server">
  <asp:Image ID="imgCorpLogo" runat="server" Visible="false" />
  <h1><%# Heading %></h1>
  <asp:Image ID="imgLeadLinks" runat="server" ImageUrl="../images/arrow.gif" AlternateText="" />
  <asp:HyperLink ID="lnkSearchPage" runat="server" />
  <asp:Image ID="BackToSearchResultsImage" runat="server" ImageUrl="../images/arrow.gif" AlternateText="" Visible="false" />
  <asp:HyperLink ID="BackToSearchResults" runat="server" Visible="false" Text="<%$ Resources:GlobalResource, LinkText_SearchResults %>" />
  <asp:Image ID="Image2" runat="server" ImageUrl="../images/arrow.gif" AlternateText="" />
  <asp:Label ID="lblBreadTrailLocation" runat="server" />
  <asp:Image ID="Image1" runat="server" />
  <asp:LinkButton ID="lnkOpacCart" runat="server" CausesValidation="false" />
</asp:Panel>
<p><asp:Label ID="SummaryStatus" runat="server" /> <asp:Label ID="FullDisplay" runat="server" Visible='<%# IsFullDisplay() %>' Text="<%$ Resources:GlobalResource, LabelText_FullDisplay %>" />
  <genie:ReportSelection ID="ReportSelection1" runat="server" /></p>
<p><asp:HyperLink ID="PrevLinkTop" runat="server" /><asp:Label ID="LinkSpacerTop" runat="server" Text=" | " /><asp:HyperLink ID="NextLinkTop" runat="server" /></p>
<asp:Panel ID="ReportContent" runat="server"><asp:Xml ID="XmlReportTransform" runat="server" /></asp:Panel>
<p><asp:HyperLink ID="PrevLinkBot" runat="server" /><asp:Label ID="LinkSpacerBot" runat="server" Text=" | " /><asp:HyperLink ID="NextLinkBot" runat="server" /></p>
