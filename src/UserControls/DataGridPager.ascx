<%@ Control Language="C#" Inherits="Evdanix.Genie.DataGridPager" %>
<asp:LinkButton ID="lnkFirst" runat="server" CommandName="FIRST" OnCommand="LinkCommand" CausesValidation="false" Text="<%$ Resources:GlobalResource, LabelText_NavFirst %>" />
<asp:LinkButton ID="lnkPrev" runat="server" CommandName="PREV" OnCommand="LinkCommand" CausesValidation="false" Text="<%$ Resources:GlobalResource, LabelText_NavPrev %>" />
<asp:DropDownList ID="PageList" runat="server" AutoPostBack="true" OnSelectedIndexChanged="OnSelectIndexChanged" />
<asp:LinkButton ID="lnkNext" runat="server" CommandName="NEXT" OnCommand="LinkCommand" CausesValidation="false" Text="<%$ Resources:GlobalResource, LabelText_NavNext %>" />
<asp:LinkButton ID="lnkLast" runat="server" CommandName="LAST" OnCommand="LinkCommand" CausesValidation="false" Text="<%$ Resources:GlobalResource, LabelText_NavLast %>" />
