<?xml version="1.0" encoding="utf-8"?>
<!-- 留言板 -->
<xsl:stylesheet version="1.0" xmlns:xsl="http://www.w3.org/1999/XSL/Transform">
  <xsl:import href="Layout.xsl"/>
  <xsl:template name="Main">
    <h2><xsl:value-of select="$UI/This.Title"/></h2>
    <div id="Boards"><xsl:apply-templates select="$UI/This.Boards"/></div>
    <xsl:choose>
      <xsl:when test="$Setting/PlusBoardSwitch != '0'">
        <form class="GuestForm" id="BoardForm" action="#" onsubmit="return System.Board.Post(this);">
          <h3>签写留言</h3>
          <xsl:call-template name="GuestFields"><xsl:with-param name="Prefix">Board</xsl:with-param></xsl:call-template>
          <p><input type="submit" value="提交留言"/></p>
        </form>
      </xsl:when>
      <xsl:otherwise><p class="Empty">留言板已关闭。</p></xsl:otherwise>
    </xsl:choose>
  </xsl:template>
</xsl:stylesheet>
