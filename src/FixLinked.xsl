<?xml version="1.0" encoding="utf-8"?>
<!-- Copies the results unchanged; the code appends templates renaming linked fields (X.Y) -->
<xsl:stylesheet version="1.0" xmlns:xsl="http://www.w3.org/1999/XSL/Transform"
    xmlns:inm="http://www.evdanix.com/webpublisher/query"
    xmlns:inmr0="http://www.evdanix.com/webpublisher/schemas/Textbase_recordset">
  <xsl:template match="@*|node()">
    <xsl:copy><xsl:apply-templates select="@*" /><xsl:apply-templates select="node()" /></xsl:copy>
  </xsl:template>
</xsl:stylesheet>
