<?xml version="1.0" encoding="utf-8"?>
<!-- 文章推荐（Ajax 片段：Message 与 Content） -->
<xsl:stylesheet version="1.0" xmlns:xsl="http://www.w3.org/1999/XSL/Transform">
  <xsl:import href="../Layout.xsl"/>
  <xsl:template match="/">
    <xsl:call-template name="Message"/>
    <div class="Content"><xsl:value-of select="$UI/This.Content"/></div>
  </xsl:template>
</xsl:stylesheet>
