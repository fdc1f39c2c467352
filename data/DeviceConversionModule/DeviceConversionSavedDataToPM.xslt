<?xml version="1.0" encoding="utf-8"?>
<!-- Turns the saved values of one model (<ModelData modelId><Value path="CFG#a|PRM#b|ATB#c" value="v"/>*</ModelData>)
     into a parameters model of that id whose elements follow the value paths (CFG: Configuration, PRM: Parameter,
     GRP: Group, ATB: a String attribute with the saved value as default). Used by ImportConversionData. -->
<xsl:stylesheet version="1.0" xmlns:xsl="http://www.w3.org/1999/XSL/Transform">
  <xsl:template match="/">
    <ParametersModels>
      <xsl:for-each select="ModelData">
        <Model id="{@modelId}">
          <xsl:for-each select="Value">
            <xsl:call-template name="Element">
              <xsl:with-param name="path" select="@path"/>
              <xsl:with-param name="value" select="@value"/>
            </xsl:call-template>
          </xsl:for-each>
        </Model>
      </xsl:for-each>
    </ParametersModels>
  </xsl:template>

  <xsl:template name="Element">
    <xsl:param name="path"/>
    <xsl:param name="value"/>
    <xsl:variable name="node" select="substring-before(concat($path, '|'), '|')"/>
    <xsl:variable name="kind" select="substring-before($node, '#')"/>
    <xsl:variable name="id" select="substring-after($node, '#')"/>
    <xsl:choose>
      <xsl:when test="$kind = 'ATB'">
        <Attribute id="{$id}" type="String" default="{$value}"/>
      </xsl:when>
      <xsl:when test="$kind = 'CFG' or $kind = 'PRM' or $kind = 'GRP'">
        <xsl:variable name="name">
          <xsl:choose>
            <xsl:when test="$kind = 'CFG'">Configuration</xsl:when>
            <xsl:when test="$kind = 'PRM'">Parameter</xsl:when>
            <xsl:otherwise>Group</xsl:otherwise>
          </xsl:choose>
        </xsl:variable>
        <xsl:element name="{$name}">
          <xsl:attribute name="id">
            <xsl:value-of select="$id"/>
          </xsl:attribute>
          <xsl:call-template name="Element">
            <xsl:with-param name="path" select="substring-after($path, '|')"/>
            <xsl:with-param name="value" select="$value"/>
          </xsl:call-template>
        </xsl:element>
      </xsl:when>
    </xsl:choose>
  </xsl:template>
</xsl:stylesheet>
