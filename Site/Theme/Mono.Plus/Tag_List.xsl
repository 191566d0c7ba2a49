<?xml version="1.0" encoding="utf-8"?>
<!-- 标签云 -->
<xsl:stylesheet version="1.0" xmlns:xsl="http://www.w3.org/1999/XSL/Transform"
  xmlns:URL="urn:URL" exclude-result-prefixes="URL">
  <xsl:import href="Layout.xsl"/>
  <xsl:template name="Main">
    <h2><xsl:value-of select="$UI/This.Title"/></h2>
    <div class="TagCloud">
      <xsl:for-each select="$UI/This.Tags/Item">
        <a href="{$AppPath}Tag/{URL:Encode(Tag.Name)}.aspx" style="font-size:{12 + 2 * (Tag.ArticleCount &gt; 1) + 2 * (Tag.ArticleCount &gt; 4) + 4 * (Tag.ArticleCount &gt; 9)}px;" title="{Tag.ArticleCount} 篇文章"><xsl:value-of select="Tag.Name"/></a>
        <xsl:text> </xsl:text>
      </xsl:for-each>
    </div>
  </xsl:template>
</xsl:stylesheet>
