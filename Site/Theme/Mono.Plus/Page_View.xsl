<?xml version="1.0" encoding="utf-8"?>
<!-- 独立页面 -->
<xsl:stylesheet version="1.0" xmlns:xsl="http://www.w3.org/1999/XSL/Transform">
  <xsl:import href="Layout.xsl"/>
  <xsl:template name="Main">
    <xsl:choose>
      <xsl:when test="$UI/This.Page/Page.ID">
        <div class="Article" id="Page">
          <h2><xsl:value-of select="$UI/This.Page/Page.Title"/></h2>
          <div class="Text"><xsl:value-of select="$UI/This.Page/Page.Content" disable-output-escaping="yes"/></div>
        </div>
      </xsl:when>
      <xsl:otherwise><p class="Empty">页面不存在。</p></xsl:otherwise>
    </xsl:choose>
  </xsl:template>
</xsl:stylesheet>
