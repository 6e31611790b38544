<?xml version="1.0" encoding="utf-8"?>
<!-- Copies the query reply; Utils.BuildReportDataTransform appends templates renaming linked
     fields (X.Y). Attributes are copied with copy-of, as Mono's XmlDataDocument navigator
     does not return them ahead of the child nodes in a @*|node() union. -->
<xsl:stylesheet version="1.0" xmlns:xsl="http://www.w3.org/1999/XSL/Transform"
    xmlns:inm="http://www.evdanix.com/webpublisher/query"
    xmlns:inmr0="http://www.evdanix.com/webpublisher/schemas/Textbase_recordset">
  <xsl:template match="node()"><xsl:copy><xsl:copy-of select="@*"/><xsl:apply-templates/></xsl:copy></xsl:template>
</xsl:stylesheet>
