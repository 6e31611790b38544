<?xml version="1.0" encoding="utf-8"?>
<!-- Catalog results as a numbered title list (XSLReportControl): each record links to its full
     display (one record per page) and adds to or removes from the info cart through CartMethods. -->
<xsl:stylesheet version="1.0" xmlns:xsl="http://www.w3.org/1999/XSL/Transform"
    xmlns:inm="http://www.evdanix.com/webpublisher/query"
    xmlns:url="urn:xsltExtension-UrlCode" xmlns:cart="urn:xsltExtension-Cart"
    exclude-result-prefixes="inm url cart">
  <xsl:output method="html" />
  <xsl:param name="QueryString" />
  <xsl:template match="/">
    <table>
      <xsl:for-each select="inm:Results/inm:Recordset/inm:Record">
        <xsl:variable name="id" select="string(inm:CatID)" />
        <tr>
          <td valign="top"><xsl:value-of select="@setEntry + 1" />.</td>
          <td>
            <b><xsl:value-of select="inm:CatTitle" /></b>
            <xsl:for-each select="inm:CatAuthor"><br /><xsl:value-of select="." /></xsl:for-each>
            <xsl:if test="inm:CatPublisher"><br /><xsl:value-of select="inm:CatPublisher" /><xsl:text> </xsl:text><xsl:value-of select="inm:CatDatePublished" /></xsl:if>
            <xsl:if test="inm:CatCallNumber"><br /><xsl:value-of select="inm:CatCallNumber" /></xsl:if>
            <br />
            <a href="{$QueryString}&amp;SP={@setEntry + 1}&amp;ReportName=CatalogList.xslt">Full display</a>
            <xsl:text> | </xsl:text>
            <xsl:choose>
              <xsl:when test="cart:IsInCart($id)">
                <a href="CartMethods.aspx?action=remove&amp;id={url:GetEncodedString($id)}&amp;Return=catalog_report.aspx&amp;ReportName=CatalogList.xslt">Remove from Cart</a>
              </xsl:when>
              <xsl:otherwise>
                <a href="CartMethods.aspx?action=add&amp;id={url:GetEncodedString($id)}&amp;Return=catalog_report.aspx&amp;ReportName=CatalogList.xslt">Add to Cart</a>
              </xsl:otherwise>
            </xsl:choose>
          </td>
        </tr>
      </xsl:for-each>
    </table>
  </xsl:template>
</xsl:stylesheet>
