<%@ Page Language="C#" AutoEventWireup="false" Inherits="Evdanix.Genie.CartMethods" %>
