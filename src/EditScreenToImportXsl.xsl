<?xml version="1.0" encoding="utf-8"?>
<!-- Writes MarcImport/MarcToGenieImport.xsl from the edit screen ScreenName (About > Reset, see
     MarcSupport in Genie.config): each Field with MarcTag="245a" (tag and subfield codes, several
     separated by spaces, e.g. "050ab 090ab") gets the text of those MARC subfields, one entry per
     datafield. The written stylesheet turns MARCXML into Textbase_recordset records. -->
<xsl:stylesheet version="1.0" xmlns:xsl="http://www.w3.org/1999/XSL/Transform"
    xmlns:out="urn:out" xmlns:gen="www.evdanix.com/genie"
    xmlns:marc="http://www.loc.gov/MARC21/slim"
    xmlns:inmr0="http://www.evdanix.com/webpublisher/schemas/Textbase_recordset"
    exclude-result-prefixes="gen">
  <xsl:namespace-alias stylesheet-prefix="out" result-prefix="xsl"/>
  <xsl:output method="xml" indent="yes"/>
  <xsl:param name="ScreenName" select="'catalog_edit'"/>
  <!-- Not used in this form -->
  <xsl:param name="CreateCatMarcXml" select="'false'"/>

  <xsl:template match="/">
    <out:stylesheet version="1.0">
      <out:template match="/">
        <inmr0:Textbase_recordset>
          <out:for-each select="//marc:record">
            <inmr0:record>
              <xsl:for-each select="//gen:EditScreen[@Name=$ScreenName]//gen:Field[@MarcTag]">
                <out:for-each select="marc:datafield[contains(' {@MarcTag} ', concat(' ', @tag))]">
                  <xsl:element name="inmr0:{@Name}" namespace="http://www.evdanix.com/webpublisher/schemas/Textbase_recordset">
                    <out:for-each select="marc:subfield[contains(substring-before(substring-after(' {@MarcTag} ', concat(' ', ../@tag)), ' '), @code)]">
                      <out:if test="position() &gt; 1"><out:value-of select="' '"/></out:if>
                      <out:value-of select="."/>
                    </out:for-each>
                  </xsl:element>
                </out:for-each>
              </xsl:for-each>
            </inmr0:record>
          </out:for-each>
        </inmr0:Textbase_recordset>
      </out:template>
    </out:stylesheet>
  </xsl:template>
</xsl:stylesheet>
