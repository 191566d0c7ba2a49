<?xml version="1.0" encoding="utf-8"?>
<!-- 发表评论（Ajax 片段：Message 与 Content） -->
<xsl:stylesheet version="1.0" xmlns:xsl="http://www.w3.org/1999/XSL/Transform">
  <xsl:import href="../Layout.xsl"/>
  <xsl:template match="/">
    <xsl:call-template name="Message"/>
    <div class="Content"><xsl:apply-templates select="$UI/This.Comments"/></div>
  </xsl:template>
</xsl:stylesheet>
