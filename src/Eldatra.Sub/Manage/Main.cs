/*
 * Renders the management back end. Display picks a route from the Go query value: it either hands
 * the request to Handle.Main or builds one XML document from configuration, settings, a menu and a
 * content pane, which an XSL skin turns into the page. Login state comes from CheckManager, which
 * matches the Manager_UID and Manager_PWD cookies against the user table; InitMenu and the content
 * pane each call it separately. Display also fills the static oLang and sThisLanguageName fields
 * that CheckManager and SystemState read, so it must run first in a request.
 */
using System;
using System.Collections;
using System.Web;
using Eldatra.Basic;
using Eldatra.Basic.Provider;

namespace Eldatra.Sub.Manage
{
    public static class Main
    {
        /// <summary>
        /// Language table loaded by Display and passed by CheckManager to Entry.Exit when a login
        /// check fails. Because it is static it is shared by every caller in the process, holds
        /// whatever the latest Display call loaded, and is null until the first call.
        /// </summary>
        private static MyLanguageHashtable oLang = null;

        /// <summary>
        /// 输出 Raldabex 后台的框架页面。
        /// </summary>
        /// <param name="db">数据库</param>
        public static void Display(MyDatabase db)
        {
            //实例化语言片段
            Language oLanguage = new Language();
            // Loaded before any branch, because both the Handle route and CheckManager (called
            // from InitMenu and the content pane) depend on oLang being set; the folder comes from
            // the LanguageFolder config entry.
            oLang = oLanguage.GetLanguageList("Common/Language/" + Function.ObjectToString(Core.GetConfig["LanguageFolder"]) + "/Elements.xml");
            // Kept for SystemState, which shows it in the software status table.
            sThisLanguageName = oLanguage.Type;

            // Handle skips the frame page and returns at once; every other Go value, including
            // none, builds the frame.
            switch (Function.GET("Go"))
            {
                case "Handle":
                    Handle.Main.Display(oLang, db);
                    return;
                default:
                    String oXML = String.Empty;
                    oXML += "<?xml version=\"1.0\" encoding=\"utf-8\"?>\n";
                    oXML += "<Raldabex.UI>\n";
                    // Config and settings are embedded so the XSL skin can read them next to the
                    // menu and content.
                    oXML += "<Global.Config>\n" + Core.GetConfigToXML + "</Global.Config>\n";
                    oXML += "<Global.Setting>\n" + Core.GetSettingToXML(db) + "</Global.Setting>\n";
                    oXML += "<This.Menu>\n" + InitMenu(oLang, db) + "</This.Menu>\n";
                    // The content is the system status tables for a valid manager and the login
                    // form otherwise, wrapped in CDATA so its markup passes through the XML
                    // unparsed.
                    oXML += "<This.Content><![CDATA[" + (CheckManager(db, Function.CookieGet("Manager_UID"), Function.CookieGet("Manager_PWD")) ? SystemState(oLang) : Handle.Class.Entry.Login(oLang, db)) + "]]></This.Content>\n";
                    oXML += "</Raldabex.UI>";

                    Template Skin = new Template("Common/Manage/Skin/Element.xsl");
                    Skin.Print(oXML, false);
                    break;
            }
        }

        /// <summary>
        /// 拼合菜单。
        /// </summary>
        /// <returns>返回菜单XML</returns>
        private static String InitMenu(MyLanguageHashtable lang, MyDatabase db)
        {
            // This is a separate login check from the one Display runs for the content pane, so
            // one request queries the user table twice; the result is reduced to 1 or 0.
            Int32 isLogin = CheckManager(db, Function.CookieGet("Manager_UID"), Function.CookieGet("Manager_PWD")) ? 1 : 0;
            String sXML = String.Empty;

            if (isLogin == 0)
            {
                //如果没有登陆，则显示登陆菜单
                sXML += Global.Control.XML.MenuItem(lang["NoLogin"].ToString(), String.Empty, lang["ErrorArray"].ToString());
            }
            else
            {
                //登陆用户菜单如下
                ArrayList oMenuTitleList = new ArrayList();
                oMenuTitleList.Add(lang["BackHome"].ToString());
                oMenuTitleList.Add(lang["Exit"].ToString());
                ArrayList oMenuJumpList = new ArrayList();
                oMenuJumpList.Add("../");
                oMenuJumpList.Add("javascript:System.Exit();");
                // The first menu is titled with the manager name from the Manager_Name cookie
                // rather than a language string.
                sXML += Global.Control.XML.MenuItem(Function.CookieGet("Manager_Name"), String.Empty, oMenuTitleList, oMenuJumpList, lang["ErrorArray"].ToString());

                //系统设置菜单如下
                oMenuTitleList = new ArrayList();
                oMenuTitleList.Add(lang["TrackBack"].ToString());
                oMenuTitleList.Add(lang["CallWizard"].ToString());
                oMenuTitleList.Add(lang["CheckUpdate"].ToString());
                oMenuJumpList = new ArrayList();
                oMenuJumpList.Add("javascript:System.Get.Page('Global', 'Trackback');");
                oMenuJumpList.Add("javascript:System.Get.Page('Global', 'Mix');");
                oMenuJumpList.Add("javascript:System.Get.Page('Global', 'CheckUpdate');");
                // Only this menu has a link of its own, Default.aspx; every other menu passes an
                // empty string.
                sXML += Global.Control.XML.MenuItem(lang["ControlDefault"].ToString(), "Default.aspx", oMenuTitleList, oMenuJumpList, lang["ErrorArray"].ToString());

                oMenuTitleList = new ArrayList();
                oMenuTitleList.Add(lang["SetBasic"].ToString());
                oMenuTitleList.Add(lang["SetParameters"].ToString());
                oMenuTitleList.Add(lang["SpamFilter"].ToString());
                oMenuTitleList.Add(lang["ControlDatabase"].ToString());
                oMenuTitleList.Add(lang["MailService"].ToString());
                oMenuJumpList = new ArrayList();
                oMenuJumpList.Add("javascript:System.Get.Page('Setting', 'Basic');");
                oMenuJumpList.Add("javascript:System.Get.Page('Setting', 'Parameter');");
                oMenuJumpList.Add("javascript:System.Get.Page('Setting', 'Spam');");
                oMenuJumpList.Add("javascript:System.Get.Page('Setting', 'Database');");
                oMenuJumpList.Add("javascript:System.Get.Page('Setting', 'Mail');");
                sXML += Global.Control.XML.MenuItem(lang["ControlBasic"].ToString(), String.Empty, oMenuTitleList, oMenuJumpList, lang["ErrorArray"].ToString());

                //文章菜单如下
                oMenuTitleList = new ArrayList();
                oMenuTitleList.Add(lang["InsertArticle"].ToString());
                oMenuTitleList.Add(lang["ControlArticle"].ToString());
                oMenuTitleList.Add(lang["InsertPage"].ToString());
                oMenuTitleList.Add(lang["ControlPage"].ToString());
                oMenuTitleList.Add(lang["ControlComment"].ToString());
                oMenuJumpList = new ArrayList();
                oMenuJumpList.Add("javascript:System.Get.Page('Article', 'Post');");
                oMenuJumpList.Add("javascript:System.Get.Page('Article', 'List');");
                oMenuJumpList.Add("javascript:System.Get.Page('Page', 'Post');");
                oMenuJumpList.Add("javascript:System.Get.Page('Page', 'List');");
                oMenuJumpList.Add("javascript:System.Get.Page('Comment', 'List');");
                sXML += Global.Control.XML.MenuItem(lang["ControlContent"].ToString(), String.Empty, oMenuTitleList, oMenuJumpList, lang["ErrorArray"].ToString());

                //分类菜单如下
                oMenuTitleList = new ArrayList();
                oMenuTitleList.Add(lang["SetCategory"].ToString());
                oMenuTitleList.Add(lang["MoveLot"].ToString());
                oMenuTitleList.Add(lang["ControlTag"].ToString());
                oMenuJumpList = new ArrayList();
                oMenuJumpList.Add("javascript:System.Get.Page('Category', 'List');");
                oMenuJumpList.Add("javascript:System.Get.Page('Category', 'LotMove');");
                oMenuJumpList.Add("javascript:System.Get.Page('Tag', 'List');");
                sXML += Global.Control.XML.MenuItem(lang["ControlCategory"].ToString(), String.Empty, oMenuTitleList, oMenuJumpList, lang["ErrorArray"].ToString());

                //外观菜单如下
                oMenuTitleList = new ArrayList();
                oMenuTitleList.Add(lang["SetTheme"].ToString());
                oMenuTitleList.Add(lang["ThemeFileEdit"].ToString());
                oMenuTitleList.Add(lang["InstallTheme"].ToString());
                oMenuJumpList = new ArrayList();
                oMenuJumpList.Add("javascript:System.Get.Page('Theme', 'Set');");
                oMenuJumpList.Add("javascript:System.Get.Page('Theme', 'Edit');");
                oMenuJumpList.Add("javascript:System.Get.Page('Theme', 'Install');");
                sXML += Global.Control.XML.MenuItem(lang["ControlTheme"].ToString(), String.Empty, oMenuTitleList, oMenuJumpList, lang["ErrorArray"].ToString());

                //首页菜单如下
                oMenuTitleList = new ArrayList();
                oMenuTitleList.Add(lang["PlusSetting"].ToString());
                oMenuTitleList.Add(lang["PlusPhoto"].ToString());
                oMenuTitleList.Add(lang["PlusBoard"].ToString());
                oMenuJumpList = new ArrayList();
                oMenuJumpList.Add("javascript:System.Get.Page('Setting', 'Plus');");
                oMenuJumpList.Add("javascript:System.Get.Page('Photo', 'List');");
                oMenuJumpList.Add("javascript:System.Get.Page('Board', 'List');");
                sXML += Global.Control.XML.MenuItem(lang["ControlPlus"].ToString(), String.Empty, oMenuTitleList, oMenuJumpList, lang["ErrorArray"].ToString());

                //其余菜单如下
                oMenuTitleList = new ArrayList();
                oMenuTitleList.Add(lang["ControlUser"].ToString());
                oMenuTitleList.Add(lang["InsertUser"].ToString());
                oMenuTitleList.Add(lang["ControlLink"].ToString());
                oMenuTitleList.Add(lang["InsertLink"].ToString());
                oMenuTitleList.Add(lang["ControlAttachment"].ToString());
                oMenuJumpList = new ArrayList();
                oMenuJumpList.Add("javascript:System.Get.Page('User', 'List');");
                oMenuJumpList.Add("javascript:System.Get.Page('User', 'Post');");
                oMenuJumpList.Add("javascript:System.Get.Page('Fellow', 'List');");
                oMenuJumpList.Add("javascript:System.Get.Page('Fellow', 'Post');");
                oMenuJumpList.Add("javascript:System.Get.Page('Attach', 'List');");
                sXML += Global.Control.XML.MenuItem(lang["ControlOther"].ToString(), String.Empty, oMenuTitleList, oMenuJumpList, lang["ErrorArray"].ToString());
            }
            // Menus appear in the order they were appended.
            return sXML;
        }

        /// <summary>
        /// 显示系统状态
        /// </summary>
        /// <returns>系统状态表</returns>
        public static String SystemState(MyLanguageHashtable lang)
        {
            // Builds two sections, each a caption followed by a table made from parallel label and
            // value lists whose positions must line up.
            String sXML = String.Empty;

            //--------------- 系统状态 ---------------//
            sXML += Global.Control.Elements.Caption(lang["SoftwareState"].ToString());

            //基本系统信息数组
            ArrayList oSystemList = new ArrayList();
            oSystemList.Add(lang["SoftwareVersion"].ToString());
            oSystemList.Add(lang["ThisLanguage"].ToString());
            oSystemList.Add(lang["SoftwareAuthorization"].ToString());

            //数组值
            ArrayList oSystemValue = new ArrayList();
            // Values follow the label order above: version, language name, authorization.
            oSystemValue.Add(Core.Name + " v" + Core.Version);
            // Empty until Display has run in this process.
            oSystemValue.Add(sThisLanguageName);
            // An empty authorization string is replaced by the SoftwareNoAuthorization text.
            oSystemValue.Add(Core.Authorization != String.Empty ? Core.Authorization : lang["SoftwareNoAuthorization"].ToString());

            //基本信息表
            sXML += Global.Control.Elements.Body(String.Empty, String.Empty, String.Empty, String.Empty, oSystemList, oSystemValue, lang["ErrorArray"].ToString());

            //--------------- 服务器状态 ---------------//
            sXML += Global.Control.Elements.Caption(lang["ServerState"].ToString());

            //服务器环境数组
            ArrayList oServerList = new ArrayList();
            oServerList.Add(lang["ServerMachineName"].ToString());
            oServerList.Add(lang["ServerOS"].ToString());
            oServerList.Add(lang["ServerRunTime"].ToString());
            oServerList.Add(lang["ServerTimeout"].ToString());
            oServerList.Add(lang["ServerMapPath"].ToString());
            oServerList.Add(lang["ResponseEncode"].ToString());
            oServerList.Add(lang["BrowserData"].ToString());
            oServerList.Add(lang["CookieData"].ToString());
            //数组值
            ArrayList oServerValue = new ArrayList();
            // Every value here reads HttpContext.Current, so this method only works while a web
            // request is being served.
            oServerValue.Add(HttpContext.Current.Server.MachineName);
            oServerValue.Add(Function.GetServerOS);
            oServerValue.Add(Function.GetServerRunTime(lang["RunTimeFormat"].ToString()));
            // ScriptTimeout is in seconds.
            oServerValue.Add(HttpContext.Current.Server.ScriptTimeout.ToString());
            oServerValue.Add(HttpContext.Current.Server.MapPath("~"));
            oServerValue.Add(HttpContext.Current.Response.HeaderEncoding.EncodingName + " (" + HttpContext.Current.Response.HeaderEncoding.CodePage.ToString() + ")");
            oServerValue.Add(HttpContext.Current.Request.Browser.Browser + " " + HttpContext.Current.Request.Browser.Version);
            // The browser cookie capability flag is shown as localized supported or not-supported
            // text.
            oServerValue.Add(HttpContext.Current.Request.Browser.Cookies ? lang["CookieSupport"].ToString() : lang["CookieNotSupport"].ToString());
            //基本信息表
            sXML += Global.Control.Elements.Body(String.Empty, String.Empty, String.Empty, String.Empty, oServerList, oServerValue, lang["ErrorArray"].ToString());

            return sXML;
        }

        /// <summary>
        /// 根据 Cookies 登陆信息验证登陆状态
        /// </summary>
        /// <param name="db">数据库</param>
        /// <param name="userName">用户名</param>
        /// <param name="password">密码的散列</param>
        /// <returns>满足条件返回 true，否则返回 false</returns>
        public static Boolean CheckManager(MyDatabase db, string userName, string password)
        {
            // Counts users whose UID and PWD equal the given strings exactly and whose usr_Verify
            // is nonzero; any count above zero is a valid login. Both values go through
            // SQLiteEncode before being placed inside the quoted literals, and the password is
            // compared as stored, so the cookie must hold the same value as usr_PWD.
            if (Function.IntParse(db.ExecuteScalar(@"SELECT COUNT(*) FROM [" + Core.T_User + "] WHERE [usr_UID] = '" + Function.SQLiteEncode(userName) + "' AND [usr_PWD] = '" + Function.SQLiteEncode(password) + "' AND [usr_Verify] <> 0").ToString()) > 0)
                return true;

            // Every failed check, including one with empty cookies, calls Entry.Exit with the
            // shared language table before returning false.
            Handle.Class.Entry.Exit(oLang);
            return false;
        }

        /// <summary>
        /// Language name set by Display from the loaded language file and shown by SystemState;
        /// like oLang it is static and shared.
        /// </summary>
        public static String sThisLanguageName = String.Empty;
    }
}
