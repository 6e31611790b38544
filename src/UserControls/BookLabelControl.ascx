<%@ Control Language="C#" AutoEventWireup="false" Inherits="Evdanix.Genie.BookLabelControl" %>
