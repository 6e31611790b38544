<%@ Page Language="C#" AutoEventWireup="false" Inherits="Evdanix.Genie.PopHelpForIE" %>
<!DOCTYPE html>
<html>
<head><title>Help</title></head>
<body>
<!-- helpFile is "{help folder}/GenieWebHelp.htm>{window}"; the frame opens the file at topic hid -->
<iframe id="HelpFrame" src="<%= helpFile.Split('>')[0] %>#<%= helpId %>" title="<%= helpTopic %>" style="width:100%;height:95vh;border:0"></iframe>
</body>
</html>
