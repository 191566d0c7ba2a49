<?xml version="1.0" encoding="utf-8"?>
<!-- 文章页：内容、投票、密码、引用地址、评论与评论表单 -->
<xsl:stylesheet version="1.0" xmlns:xsl="http://www.w3.org/1999/XSL/Transform"
  xmlns:Date="urn:Date" xmlns:String="urn:String" exclude-result-prefixes="Date String">
  <xsl:import href="Layout.xsl"/>
  <xsl:template name="Main">
    <xsl:variable name="Article" select="$UI/This.Article"/>
    <xsl:choose>
      <xsl:when test="$Article/Article.ID">
        <div class="Article" id="Article">
          <h2><xsl:value-of select="$Article/Article.Title"/></h2>
          <div class="Meta">
            <a href="{$AppPath}Category/{$Article/Category.ID}/1.aspx"><xsl:value-of select="$Article/Category.Name"/></a>
            <xsl:text> · </xsl:text><xsl:value-of select="$Article/Article.Author"/>
            <xsl:text> · </xsl:text><xsl:value-of select="Date:Format($Article/Article.Publish, 'yyyy-MM-dd HH:mm')"/>
            <xsl:text> · 阅读 </xsl:text><xsl:value-of select="$Article/Article.Reader"/>
          </div>
          <div class="Text" id="ArticleContent">
            <xsl:choose>
              <xsl:when test="$Article/Article.Password != ''">
                <form class="PasswordForm" action="#" onsubmit="return System.Article.PasswordCheck({$Article/Article.ID}, this);">
                  这篇文章需要密码才能阅读：<input type="password" name="sysArticlePassword" size="20"/><input type="submit" value="确定"/>
                </form>
              </xsl:when>
              <xsl:otherwise><xsl:value-of select="$Article/Article.Content" disable-output-escaping="yes"/></xsl:otherwise>
            </xsl:choose>
          </div>
          <xsl:if test="$Article/Article.Tags != ''"><div class="Tags">标签：<xsl:value-of select="String:TagsSplit($Article/Article.Tags, ',', ' ')" disable-output-escaping="yes"/></div></xsl:if>
          <div class="Tools">
            <a href="#" onclick="return System.Article.Voting({$Article/Article.ID});">推荐</a> (<span id="ArticleVote"><xsl:value-of select="$Article/Article.Vote"/></span>)
            <xsl:text> · 引用地址：</xsl:text><code><xsl:value-of select="$Setting/URL"/>/Default.aspx?Go=Trackback&amp;ArticleID=<xsl:value-of select="$Article/Article.ID"/></code>
            <xsl:text> · </xsl:text><a href="{$AppPath}Default.aspx?Go=Feed&amp;Action=Comment&amp;ArticleID={$Article/Article.ID}">评论 RSS</a>
          </div>
        </div>
        <h3>评论 (<xsl:value-of select="$Article/Article.CommentCount"/>)</h3>
        <div id="Comments"><xsl:apply-templates select="$UI/This.Comments"/></div>
        <xsl:choose>
          <xsl:when test="$Setting/SwitchComment != '0'">
            <form class="GuestForm" id="CommentForm" action="#" onsubmit="return System.Comment.Post({$Article/Article.ID}, this);">
              <h3>发表评论</h3>
              <xsl:call-template name="GuestFields"><xsl:with-param name="Prefix">Comment</xsl:with-param></xsl:call-template>
              <p><input type="submit" value="提交评论"/></p>
            </form>
          </xsl:when>
          <xsl:otherwise><p class="Empty">评论已关闭。</p></xsl:otherwise>
        </xsl:choose>
      </xsl:when>
      <xsl:otherwise><p class="Empty">文章不存在。</p></xsl:otherwise>
    </xsl:choose>
  </xsl:template>
</xsl:stylesheet>
