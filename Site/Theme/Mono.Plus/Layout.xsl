<?xml version="1.0" encoding="utf-8"?>
<!-- Mono.Plus 主题：页面框架与公用部分，各页面模板导入本文件并定义 Main -->
<xsl:stylesheet version="1.0" xmlns:xsl="http://www.w3.org/1999/XSL/Transform"
  xmlns:Date="urn:Date" xmlns:String="urn:String" xmlns:URL="urn:URL" exclude-result-prefixes="Date String URL">
  <xsl:output method="html" encoding="utf-8" indent="no"/>
  <xsl:variable name="UI" select="/Raldabex.UI"/>
  <xsl:variable name="AppPath" select="$UI/Global.Config/AppPath"/>
  <xsl:variable name="Setting" select="$UI/Global.Setting"/>

  <xsl:template match="/">
    <xsl:text disable-output-escaping="yes">&lt;!DOCTYPE html&gt;&#10;</xsl:text>
    <html>
      <head>
        <meta name="keywords" content="{$Setting/Keywords}"/>
        <meta name="description" content="{$Setting/Intro}"/>
        <title><xsl:if test="$UI/This.Title != ''"><xsl:value-of select="$UI/This.Title"/> - </xsl:if><xsl:value-of select="$Setting/Caption"/></title>
        <link rel="stylesheet" type="text/css" href="{$AppPath}Theme/Mono.Plus/Style.css"/>
        <link rel="alternate" type="application/rss+xml" title="RSS" href="{$AppPath}Default.aspx?Go=Feed"/>
        <script type="text/javascript">var AppPath = '<xsl:value-of select="$AppPath"/>';</script>
        <script type="text/javascript" src="{$AppPath}Theme/Mono.Plus/Script.js"></script>
      </head>
      <body>
        <div id="Header">
          <h1><a href="{$AppPath}"><xsl:value-of select="$Setting/Caption"/></a></h1>
          <p><xsl:value-of select="$Setting/Intro"/></p>
          <form id="SearchForm" action="{$AppPath}Default.aspx" method="get" onsubmit="return System.Search(this);">
            <input type="text" name="Key" size="20"/><input type="submit" value="搜索"/>
          </form>
          <ul id="Nav">
            <li><a href="{$AppPath}">首页</a></li>
            <xsl:for-each select="$UI/Append.Pages/Item">
              <li><a><xsl:attribute name="href"><xsl:value-of select="$AppPath"/>Default.aspx?Go=Page&amp;<xsl:choose><xsl:when test="Page.Label != ''">Label=<xsl:value-of select="URL:Encode(Page.Label)"/></xsl:when><xsl:otherwise>ID=<xsl:value-of select="Page.ID"/></xsl:otherwise></xsl:choose></xsl:attribute><xsl:value-of select="Page.Title"/></a></li>
            </xsl:for-each>
            <li><a href="{$AppPath}Default.aspx?Go=Tag">标签云</a></li>
            <xsl:if test="$Setting/PlusPhotoSwitch != '0'"><li><a href="{$AppPath}Default.aspx?Go=Photo">相册</a></li></xsl:if>
            <xsl:if test="$Setting/PlusBoardSwitch != '0'"><li><a href="{$AppPath}Board.aspx">留言板</a></li></xsl:if>
            <li><a href="{$AppPath}Default.aspx?Go=Fellow">友情链接</a></li>
            <li><a href="{$AppPath}Default.aspx?Go=Feed">RSS</a></li>
          </ul>
        </div>
        <div id="Main"><xsl:call-template name="Main"/></div>
        <div id="Side"><xsl:call-template name="Side"/></div>
        <div id="Footer">
          <xsl:value-of select="$Setting/Caption"/><xsl:text> </xsl:text><xsl:value-of select="$Setting/ICP"/>
          <xsl:text> · Powered by Raldabex</xsl:text>
        </div>
      </body>
    </html>
  </xsl:template>

  <!-- 主体，由各页面模板定义 -->
  <xsl:template name="Main"/>

  <!-- 侧栏：Global.GetXML 的各个列表 -->
  <xsl:template name="Side">
    <div class="Box"><h3>公告</h3><xsl:value-of select="$Setting/Affiche" disable-output-escaping="yes"/></div>
    <div class="Box" id="SideCategorys"><h3>分类</h3><ul>
      <xsl:for-each select="$UI/Append.Categorys/Item">
        <li><a href="{$AppPath}Category/{Category.ID}/1.aspx"><xsl:value-of select="Category.Name"/></a> (<xsl:value-of select="Category.ArticleCount"/>)</li>
      </xsl:for-each>
    </ul></div>
    <div class="Box" id="SideHot"><h3>热门文章</h3><ul><xsl:apply-templates select="$UI/Append.HotArticles/Item" mode="Link"/></ul></div>
    <div class="Box" id="SideRandom"><h3>随机文章</h3><ul><xsl:apply-templates select="$UI/Append.RandomArticles/Item" mode="Link"/></ul></div>
    <div class="Box" id="SideComments"><h3>最新评论</h3><ul>
      <xsl:for-each select="$UI/Append.Comments/Item">
        <li><xsl:value-of select="Comment.Author"/>：<a><xsl:attribute name="href"><xsl:call-template name="ArticleURL"/></xsl:attribute><xsl:value-of select="String:Cut(Comment.Content, 20)"/></a></li>
      </xsl:for-each>
    </ul></div>
    <div class="Box" id="SideTags"><h3>标签</h3>
      <xsl:for-each select="$UI/Append.Tags/Item">
        <a href="{$AppPath}Tag/{URL:Encode(Tag.Name)}.aspx"><xsl:value-of select="Tag.Name"/></a><xsl:text> </xsl:text>
      </xsl:for-each>
    </div>
    <div class="Box" id="SideFellows"><h3>友情链接</h3><ul>
      <xsl:for-each select="$UI/Append.Fellows/Item">
        <li><a href="{Fellow.URL}" title="{Fellow.Explain}" style="{Fellow.Style}" target="_blank"><xsl:value-of select="Fellow.Name"/></a></li>
      </xsl:for-each>
    </ul></div>
    <div class="Box" id="SideStatistics"><h3>统计</h3><ul>
      <li>分类：<xsl:value-of select="$UI/Global.Statistics/CategoryCount"/></li>
      <li>文章：<xsl:value-of select="$UI/Global.Statistics/ArticleCount"/></li>
      <li>评论：<xsl:value-of select="$UI/Global.Statistics/CommentCount"/></li>
      <li>引用：<xsl:value-of select="$UI/Global.Statistics/TrackbackCount"/></li>
      <li>标签：<xsl:value-of select="$UI/Global.Statistics/TagCount"/></li>
      <li>链接：<xsl:value-of select="$UI/Global.Statistics/FellowCount"/></li>
    </ul></div>
  </xsl:template>

  <!-- 文章链接 -->
  <xsl:template match="Item" mode="Link">
    <li><a><xsl:attribute name="href"><xsl:call-template name="ArticleURL"/></xsl:attribute><xsl:value-of select="Article.Title"/></a></li>
  </xsl:template>

  <!-- 文章网址：有标签名用标签名，否则用编号 -->
  <xsl:template name="ArticleURL">
    <xsl:value-of select="$AppPath"/>Article/<xsl:choose><xsl:when test="Article.Label != ''"><xsl:value-of select="Article.Label"/></xsl:when><xsl:otherwise><xsl:value-of select="Article.ID"/></xsl:otherwise></xsl:choose>.aspx</xsl:template>

  <!-- 分页 -->
  <xsl:template match="Pages">
    <xsl:if test="Total &gt; 1">
      <div class="Pages">
        <xsl:for-each select="Item">
          <xsl:choose>
            <xsl:when test="Number = ../Page"><b><xsl:value-of select="Number"/></b></xsl:when>
            <xsl:otherwise><a href="{URL}"><xsl:value-of select="Number"/></a></xsl:otherwise>
          </xsl:choose>
          <xsl:text> </xsl:text>
        </xsl:for-each>
      </div>
    </xsl:if>
  </xsl:template>

  <!-- 评论列表（文章页与 Ajax 共用） -->
  <xsl:template match="This.Comments">
    <ol class="Comments">
      <xsl:for-each select="Item">
        <li id="Comment{Comment.ID}">
          <div class="Meta">
            <xsl:choose>
              <xsl:when test="Comment.URL != ''"><a href="{Comment.URL}" rel="nofollow" target="_blank"><xsl:value-of select="Comment.Author"/></a></xsl:when>
              <xsl:otherwise><xsl:value-of select="Comment.Author"/></xsl:otherwise>
            </xsl:choose>
            <xsl:if test="Comment.IsTB != '0'"> [引用] <xsl:value-of select="Comment.Title"/></xsl:if>
            <xsl:text> </xsl:text><xsl:value-of select="Date:Format(Comment.Publish, 'yyyy-MM-dd HH:mm')"/>
          </div>
          <div class="Text"><xsl:value-of select="Comment.Content"/></div>
          <xsl:if test="Comment.Reply != ''"><div class="Reply"><xsl:value-of select="Comment.Reply" disable-output-escaping="yes"/></div></xsl:if>
        </li>
      </xsl:for-each>
    </ol>
    <xsl:apply-templates select="Pages"/>
  </xsl:template>

  <!-- 留言列表（留言板与 Ajax 共用） -->
  <xsl:template match="This.Boards">
    <ol class="Comments">
      <xsl:for-each select="Item">
        <li id="Board{Board.ID}">
          <div class="Meta">
            <xsl:choose>
              <xsl:when test="Board.URL != ''"><a href="{Board.URL}" rel="nofollow" target="_blank"><xsl:value-of select="Board.Author"/></a></xsl:when>
              <xsl:otherwise><xsl:value-of select="Board.Author"/></xsl:otherwise>
            </xsl:choose>
            <xsl:text> </xsl:text><xsl:value-of select="Date:Format(Board.Publish, 'yyyy-MM-dd HH:mm')"/>
          </div>
          <div class="Text"><xsl:value-of select="Board.Content"/></div>
          <xsl:if test="Board.Reply != ''"><div class="Reply"><xsl:value-of select="Board.Reply" disable-output-escaping="yes"/></div></xsl:if>
        </li>
      </xsl:for-each>
    </ol>
    <xsl:apply-templates select="Pages"/>
  </xsl:template>

  <!-- 访客表单的公用字段：昵称、邮箱、网址、验证码 -->
  <xsl:template name="GuestFields">
    <xsl:param name="Prefix"/>
    <p><label>昵称 <input type="text" name="sys{$Prefix}Author" size="20" maxlength="50"/></label></p>
    <p><label>邮箱 <input type="text" name="sys{$Prefix}Mail" size="30" maxlength="100"/></label></p>
    <p><label>网址 <input type="text" name="sys{$Prefix}URL" size="40" maxlength="255"/></label></p>
    <p><label>内容<br/><textarea name="sys{$Prefix}Content" cols="60" rows="6"></textarea></label></p>
    <p><label>验证码 <input type="text" name="sys{$Prefix}VC" size="3" maxlength="3"/></label>
      <img class="Verifycode" src="{$AppPath}Global/Verifycode.aspx" alt="验证码" title="看不清，换一张" onclick="System.Verifycode(this);"/></p>
  </xsl:template>

  <!-- Ajax 片段的消息 -->
  <xsl:template name="Message">
    <div class="Message"><xsl:value-of select="$UI/This.Message"/></div>
  </xsl:template>
</xsl:stylesheet>
