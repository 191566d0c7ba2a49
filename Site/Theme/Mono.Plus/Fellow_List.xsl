<?xml version="1.0" encoding="utf-8"?>
<!-- 友情链接与链接申请 -->
<xsl:stylesheet version="1.0" xmlns:xsl="http://www.w3.org/1999/XSL/Transform">
  <xsl:import href="Layout.xsl"/>
  <xsl:template name="Main">
    <h2><xsl:value-of select="$UI/This.Title"/></h2>
    <ul class="Fellows">
      <xsl:for-each select="$UI/This.Fellows/Item">
        <li><a href="{Fellow.URL}" style="{Fellow.Style}" target="_blank"><xsl:value-of select="Fellow.Name"/></a><xsl:text> </xsl:text><xsl:value-of select="Fellow.Explain"/></li>
      </xsl:for-each>
    </ul>
    <form class="GuestForm" id="FellowForm" action="#" onsubmit="return System.Fellow.Add(this);">
      <h3>申请链接</h3>
      <p><label>名称 <input type="text" name="sysFellowName" size="20" maxlength="30"/></label></p>
      <p><label>网址 <input type="text" name="sysFellowURL" size="40" maxlength="255" value="http://"/></label></p>
      <p><label>说明 <input type="text" name="sysFellowExplain" size="40" maxlength="255"/></label></p>
      <p><input type="submit" value="提交申请"/></p>
    </form>
  </xsl:template>
</xsl:stylesheet>
