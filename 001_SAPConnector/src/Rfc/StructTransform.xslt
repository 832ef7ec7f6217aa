<?xml version="1.0"?>
<!-- Turns the rows of an XMLDATA table, the item elements under the parameter's element, into
     elements named after the row type (parameter item), the form XmlSerializer reads a typed
     list in. Everything else is copied as it is. -->
<xsl:stylesheet version="1.0" xmlns:xsl="http://www.w3.org/1999/XSL/Transform">
  <xsl:param name="item"/>
  <xsl:template match="/*/item">
    <xsl:element name="{$item}">
      <xsl:apply-templates select="@*|node()"/>
    </xsl:element>
  </xsl:template>
  <xsl:template match="@*|node()">
    <xsl:copy>
      <xsl:apply-templates select="@*|node()"/>
    </xsl:copy>
  </xsl:template>
</xsl:stylesheet>
