<?xml version="1.0" encoding="utf-8"?>
<!-- Raldabex 后台框架：菜单取自 This.Menu，内容取自 This.Content -->
<xsl:stylesheet version="1.0" xmlns:xsl="http://www.w3.org/1999/XSL/Transform">
  <xsl:output method="html" encoding="utf-8" indent="no"/>
  <xsl:template match="/Raldabex.UI">
    <xsl:text disable-output-escaping="yes">&lt;!DOCTYPE html&gt;&#10;</xsl:text>
    <html>
      <head>
        <title>管理 - <xsl:value-of select="Global.Setting/Caption"/></title>
        <link rel="stylesheet" type="text/css" href="../Common/Manage/Skin/Style.css"/>
        <script type="text/javascript" src="../Common/Manage/Skin/System.js"></script>
      </head>
      <body>
        <div id="sysHeader">Raldabex · <xsl:value-of select="Global.Setting/Caption"/></div>
        <ul id="sysMenu">
          <xsl:for-each select="This.Menu/Item">
            <li class="sysMenuItem">
              <a href="{@Link}"><xsl:value-of select="@Caption"/></a>
              <ul>
                <xsl:for-each select="Vassal">
                  <li><a href="{@Link}"><xsl:value-of select="@Caption"/></a></li>
                </xsl:for-each>
              </ul>
            </li>
          </xsl:for-each>
        </ul>
        <div id="sysMain">
          <div id="sysMessage"></div>
          <div id="sysContent"><xsl:value-of select="This.Content" disable-output-escaping="yes"/></div>
        </div>
      </body>
    </html>
  </xsl:template>
</xsl:stylesheet>
