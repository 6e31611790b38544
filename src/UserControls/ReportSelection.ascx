<%@ Control Language="C#" AutoEventWireup="false" Inherits="Evdanix.Genie.ReportSelection" %>
<asp:DropDownList ID="ReportOptions" runat="server" AutoPostBack="true" />
