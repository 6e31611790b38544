<%@ Page Language="C#" %>
<%--
  Stand-in for the outside index browser (/EvdanixBrowse/Index_browse.aspx), written for this
  project from the site's links to it: it lists the entries of field QF of textbase TN, read from
  the textbase server at XC (AC=VALIDATION_LISTS, with the textbase password ID), and puts the
  chosen one into the opener's box QI (with the prefix QIP and "QI" when QI is a box number):
  Target=edit replaces the box's value, a search adds it to what the box holds, joined by " / ".
--%>
<%@ Import Namespace="System.Xml" %>
<script runat="server">
    protected System.Collections.Generic.List<string> Entries = new System.Collections.Generic.List<string>();
    protected string Box, Label;
    protected bool Edit;

    protected void Page_Load(object sender, EventArgs e)
    {
        string qi = Request["QI"] ?? "";
        int number;
        Box = int.TryParse(qi, out number) ? (Request["QIP"] ?? "") + "QI" + qi : qi;
        Edit = string.Equals(Request["Target"], "edit", StringComparison.OrdinalIgnoreCase);
        Label = Request["QDS"] ?? Request["QF"];
        string url = Request.Url.GetLeftPart(UriPartial.Authority) + Request["XC"] + "?AC=VALIDATION_LISTS&XM=1&TN="
            + Server.UrlEncode(Request["TN"]) + "&FN=" + Server.UrlEncode(Request["QF"]) + "&ID=" + Server.UrlEncode(Request["ID"] ?? "");
        var list = new XmlDocument();
        list.Load(url);
        foreach (XmlNode entry in list.GetElementsByTagName("Entry", "http://www.evdanix.com/webpublisher/query"))
            Entries.Add(entry.InnerText);
    }
</script>
<!DOCTYPE html>
<html>
<head><title><%: Label %></title>
<script>
function pick(value) {
  var box = window.opener && window.opener.document.getElementById(<%= HttpUtility.JavaScriptStringEncode(Box, true) %>);
  if (box) box.value = <%= Edit ? "true" : "false" %> || box.value == "" ? value : box.value + " / " + value;
  window.close();
}
</script>
</head>
<body>
<h3><%: Label %></h3>
<% foreach (string entry in Entries) { %>
<div><a href="#" onclick="pick(<%: HttpUtility.JavaScriptStringEncode(entry, true) %>); return false;"><%: entry %></a></div>
<% } %>
</body>
</html>
