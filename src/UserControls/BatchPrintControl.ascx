<%@ Control Language="C#" AutoEventWireup="false" Inherits="Evdanix.Genie.BatchPrintControl" %>
<asp:DataGrid ID="DataGrid1" runat="server" DataMember="Record" AutoGenerateColumns="false" ShowHeader="false" GridLines="None" />
