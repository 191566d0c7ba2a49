<?xml version="1.0" encoding="utf-8"?>
<!-- 相册列表 -->
<xsl:stylesheet version="1.0" xmlns:xsl="http://www.w3.org/1999/XSL/Transform">
  <xsl:import href="Layout.xsl"/>
  <xsl:template name="Main">
    <h2><xsl:value-of select="$UI/This.Title"/></h2>
    <div class="Albums">
      <xsl:for-each select="$UI/This.Albums/Item">
        <div class="Album">
          <a href="{$AppPath}Photo/{Album.ID}/1.aspx">
            <img width="180" height="120" alt="{Album.Name}">
              <xsl:attribute name="src"><xsl:choose><xsl:when test="Album.Cover != ''"><xsl:value-of select="Album.Cover"/></xsl:when><xsl:otherwise><xsl:value-of select="$AppPath"/>Common/Image/no_cover.png</xsl:otherwise></xsl:choose></xsl:attribute>
            </img>
            <br/><xsl:value-of select="Album.Name"/>
          </a>
          <p><xsl:value-of select="Album.Intro"/></p>
        </div>
      </xsl:for-each>
      <xsl:if test="not($UI/This.Albums/Item)"><p class="Empty">还没有相册。</p></xsl:if>
    </div>
  </xsl:template>
</xsl:stylesheet>
