<%@ Control Language="C#" AutoEventWireup="false" Inherits="Evdanix.Genie.BreadCrumbs" %>
<table><tr><td id="HistoryLinks" runat="server"></td></tr></table>
