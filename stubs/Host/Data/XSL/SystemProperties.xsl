<?xml version="1.0" encoding="utf-8"?>
<!-- Stand-in for the host's SystemProperties.xsl: the system's name and its options as a list. -->
<xsl:stylesheet version="1.0" xmlns:xsl="http://www.w3.org/1999/XSL/Transform">
  <xsl:output method="html" omit-xml-declaration="yes" />
  <xsl:template match="SystemProperties">
    <b><xsl:value-of select="System/@name" /></b>
    <ul>
      <xsl:for-each select="Options/Option">
        <li><xsl:value-of select="@name" /></li>
      </xsl:for-each>
    </ul>
  </xsl:template>
</xsl:stylesheet>
