<?xml version="1.0" encoding="utf-8"?>
<!-- 相册中的图片 -->
<xsl:stylesheet version="1.0" xmlns:xsl="http://www.w3.org/1999/XSL/Transform">
  <xsl:import href="Layout.xsl"/>
  <xsl:template name="Main">
    <h2><xsl:value-of select="$UI/This.Title"/></h2>
    <p><xsl:value-of select="$UI/This.Photos/Item[1]/Album.Intro"/></p>
    <div class="Photos">
      <xsl:for-each select="$UI/This.Photos/Item">
        <div class="Photo">
          <a href="{Photo.Path}" target="_blank"><img src="{Photo.Path}" width="180" height="120" alt="{Photo.Name}"/></a>
          <br/><xsl:value-of select="Photo.Name"/>
          <p><xsl:value-of select="Photo.Intro"/></p>
        </div>
      </xsl:for-each>
      <xsl:if test="not($UI/This.Photos/Item)"><p class="Empty">这个相册里还没有图片。</p></xsl:if>
    </div>
    <xsl:apply-templates select="$UI/This.Photos/Pages"/>
  </xsl:template>
</xsl:stylesheet>
