<?xml version="1.0" encoding="utf-8"?>
<!-- 文章列表：首页、分类、搜索、标签 -->
<xsl:stylesheet version="1.0" xmlns:xsl="http://www.w3.org/1999/XSL/Transform"
  xmlns:Date="urn:Date" xmlns:String="urn:String" exclude-result-prefixes="Date String">
  <xsl:import href="Layout.xsl"/>
  <xsl:template name="Main">
    <xsl:for-each select="$UI/This.Articles/Item">
      <div class="Article">
        <h2><xsl:if test="Article.Put != '0'"><span class="Put">[置顶]</span></xsl:if><a><xsl:attribute name="href"><xsl:call-template name="ArticleURL"/></xsl:attribute><xsl:value-of select="Article.Title"/></a></h2>
        <div class="Meta">
          <a href="{$AppPath}Category/{Category.ID}/1.aspx"><xsl:value-of select="Category.Name"/></a>
          <xsl:text> · </xsl:text><xsl:value-of select="Date:Format(Article.Publish, 'yyyy-MM-dd HH:mm')"/>
          <xsl:text> · 阅读 </xsl:text><xsl:value-of select="Article.Reader"/>
          <xsl:text> · 评论 </xsl:text><xsl:value-of select="Article.CommentCount"/>
        </div>
        <div class="Text">
          <xsl:choose>
            <xsl:when test="Article.Password != ''"><p class="Password">这篇文章需要密码才能阅读。</p></xsl:when>
            <xsl:otherwise><xsl:value-of select="Article.Explain" disable-output-escaping="yes"/></xsl:otherwise>
          </xsl:choose>
        </div>
        <xsl:if test="Article.Tags != ''"><div class="Tags">标签：<xsl:value-of select="String:TagsSplit(Article.Tags, ',', ' ')" disable-output-escaping="yes"/></div></xsl:if>
      </div>
    </xsl:for-each>
    <xsl:if test="not($UI/This.Articles/Item)"><p class="Empty">没有找到文章。</p></xsl:if>
    <xsl:apply-templates select="$UI/This.Articles/Pages"/>
  </xsl:template>
</xsl:stylesheet>
