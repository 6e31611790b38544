<%@ Application Inherits="Evdanix.Genie.Global" Language="C#" %>
