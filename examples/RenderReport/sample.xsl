<?xml version="1.0" encoding="UTF-8"?>
<!-- A sample report template: an HTML table of the report's properties. -->
<xsl:stylesheet version="1.0" xmlns:xsl="http://www.w3.org/1999/XSL/Transform"
  xmlns:report="urn:DevPartner:CustomReports:ReportProperties:2.0"
  exclude-result-prefixes="report">
  <meta:Config xmlns:meta="urn:DevPartner:CustomReports:ReportMetadata:2.0">
    <meta:Title>Sample report</meta:Title>
    <meta:Description>Lists the report's properties.</meta:Description>
    <meta:Property name="author"><meta:Label>Author</meta:Label></meta:Property>
  </meta:Config>
  <xsl:output method="html"/>
  <xsl:param name="locale"/>
  <xsl:template match="/report:Properties">
    <html>
      <body>
        <h1>Sample report (<xsl:value-of select="$locale"/>)</h1>
        <table>
          <xsl:apply-templates select="report:Property"/>
        </table>
      </body>
    </html>
  </xsl:template>
  <xsl:template match="report:Property">
    <tr><td><xsl:value-of select="@name"/></td><td><xsl:value-of select="@value"/></td></tr>
  </xsl:template>
</xsl:stylesheet>
