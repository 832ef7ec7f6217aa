<?xml version="1.0"?>
<!-- Turns XMLDATA of a table into the form XmlSerializer reads a typed list in: the rows, the item
     elements under the parameter's element, become elements named after the row type (parameter
     item), and the rows of a table nested in a row become elements named as that table, one per
     row. Everything else is copied as it is. -->
<xsl:stylesheet version="1.0" xmlns:xsl="http://www.w3.org/1999/XSL/Transform">
  <xsl:param name="item"/>
  <xsl:template match="/*/item">
    <xsl:element name="{$item}">
      <xsl:apply-templates select="@*|node()"/>
    </xsl:element>
  </xsl:template>
  <xsl:template match="*[item][parent::*/parent::*]">
    <xsl:variable name="table" select="."/>
    <xsl:for-each select="item">
      <xsl:element name="{name($table)}" namespace="{namespace-uri($table)}">
        <xsl:apply-templates select="@*|node()"/>
      </xsl:element>
    </xsl:for-each>
  </xsl:template>
  <xsl:template match="@*|node()">
    <xsl:copy>
      <xsl:apply-templates select="@*|node()"/>
    </xsl:copy>
  </xsl:template>
</xsl:stylesheet>
