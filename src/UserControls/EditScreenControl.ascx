<%@ Control Language="C#" AutoEventWireup="false" Inherits="Evdanix.Genie.EditScreenControl" %>
<script runat="server">
    // The control builds its content in code (clearing what markup it has), so the variables the
    // index browser links read are registered as a script block of the page.
    protected override void OnPreRender(EventArgs e)
    {
        base.OnPreRender(e);
        Page.ClientScript.RegisterClientScriptBlock(typeof(Page), "IndexBrowser",
            "var myRootDirectory = location.pathname.substring(0, location.pathname.lastIndexOf('/')), OpenerName = window.name;", true);
    }
</script>
