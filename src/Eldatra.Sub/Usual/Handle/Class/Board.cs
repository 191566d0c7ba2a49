/*
 * Handles the public message board: Mode=Post checks and stores a visitor message, Mode=List
 * renders a page of messages, and any other mode yields an empty string. Both paths build a small
 * XML fragment holding a message element and Global.GetBoardList output. They then transform it
 * with an XSL file from the configured theme. Settings from Core.GetSetting decide whether posting
 * is open, which words are filtered and whether new messages are stored as verified.
 */
using System;
using System.Text.RegularExpressions;

using Eldatra.Basic;
using Eldatra.Basic.Provider;
using Eldatra.Sub.Global.Control;

namespace Eldatra.Sub.Usual.Handle.Class {
    public static class Board {
        // 入口
        public static string Display(MyLanguageHashtable lang, MyDatabase db) {
            string outString = string.Empty;

            switch (Function.GET("Mode")) {
                case "Post":
                    outString = Post(lang, db);
                    break;
                case "List":
                    outString = List(Function.IntParse(Function.GET("Page")), db);
                    break;
            }

            // 返回值
            return outString;
        }
        // 提交留言
        private static string Post(MyLanguageHashtable lang, MyDatabase db) {
            // 变量
            MyHashtable hashtableSetting = Core.GetSetting(db);
            string author = Function.POST("sysBoardAuthor");
            string mail = Function.POST("sysBoardMail");
            string url = Function.POST("sysBoardURL");
            string content = Function.POST("sysBoardContent");
            string vc = Function.POST("sysBoardVC");

            string failure = string.Empty;

            // 检测
            try {
                // Checks nest: posting must be switched on, then the verification code must pass,
                // and only then are the fields checked.
                if (Function.IntParse(hashtableSetting["PlusBoardSwitch"]) != 0) {
                    if (Function.VerifyCodeCheck(vc)) {
                        // Each field check overwrites failure, so the last failing one is
                        // reported; a post with bad mail and no author shows the author error.
                        if (content.Length < 5 || content.Length > 800) {
                            failure = lang["FailureBoardContent"].ToString();
                        }
                        if (Function.ObjectToString(hashtableSetting["Filter"]) != string.Empty) {
                            // The filter setting is a comma-separated list; empty entries are
                            // skipped because Contains with an empty string would match every
                            // post.
                            string[] filter = Function.ObjectToString(hashtableSetting["Filter"]).Split(',');
                            foreach (string item in filter) {
                                if (item != string.Empty && content.Contains(item)) {
                                    failure = lang["FailureFilter"].ToString(); // 这里不需要显示具体把什么内容过滤了
                                }
                            }
                        }
                        // A URL is optional, but mail is always checked against Core.MailRegular,
                        // empty or not.
                        if (url != string.Empty && !Regex.IsMatch(url, Core.URLRegular)) {
                            failure = lang["FailureBoardURL"].ToString();
                        }
                        if (!Regex.IsMatch(mail, Core.MailRegular)) {
                            failure = lang["FailureBoardMail"].ToString();
                        }
                        if (author.Length < 1) {
                            failure = lang["FailureBoardAuthor"].ToString();
                        }

                        // 插入
                        if (failure.Length == 0) {
                            // PlusBoardAutoVerify becomes the row's verify flag; when it is 0 a
                            // pending-verification notice is shown, otherwise the message stays
                            // empty on success.
                            Insert(author, mail, url, content, Function.IntParse(hashtableSetting["PlusBoardAutoVerify"]), db);
                            if (Function.IntParse(hashtableSetting["PlusBoardAutoVerify"]) == 0) { failure = lang["SuccessBoardPostNoVerify"].ToString(); }
                            // Cached entries matching This_Boards_ are dropped so the new message
                            // appears on the next read.
                            MyCache.RemoveByPattern("This_Boards_(.*)");
                        }
                    }
                    else {
                        failure = lang["FailureVerifyCode"].ToString();
                    }
                }
                else {
                    failure = lang["BoardNotToReceive"].ToString();
                }
            }
            catch (Exception e) { failure = e.Message; }
            
            // 处理XML
            string tempOutString = string.Empty;
            // The success or failure text goes inside CDATA, followed by the board list for page
            // argument 0.
            tempOutString += "<This.Message><![CDATA[" + failure + "]]></This.Message>\n";
            tempOutString += Global.GetBoardList(0, hashtableSetting, db);

            // 加载模板
            Template tempTemplate = new Template("Theme/" + Function.ObjectToString(hashtableSetting["Theme"]) + "/XML/Board_Post.xsl");
            // The visitor's name, mail and URL are stored in cookies with 999 as the lifetime
            // argument, whether or not the post succeeded.
            Function.CookieSet("Usual_GuestUserName", author, 999);
            Function.CookieSet("Usual_GuestUserMail", mail, 999);
            Function.CookieSet("Usual_GuestUserURL", url, 999);
            return tempTemplate.GetContent(Global.GetXML(tempOutString, db), false);
        }
        // 显示列表
        private static string List(int page, MyDatabase db) {
            // 配置参数
            MyHashtable hashtableSetting = Core.GetSetting(db);

            // 返回值
            string outString = string.Empty;

            // 处理XML
            string tempOutString = string.Empty;
            // Uses the same XML shape as Post with an empty message, so both templates read the
            // same elements.
            tempOutString += "<This.Message><![CDATA[]]></This.Message>\n";
            tempOutString += Global.GetBoardList(page, hashtableSetting, db);

            // 加载模板
            Template tempTemplate = new Template("Theme/" + Function.ObjectToString(hashtableSetting["Theme"]) + "/XML/Board_List.xsl");
            outString = tempTemplate.GetContent(Global.GetXML(tempOutString, db), false);

            return outString;
        }
        // 插入留言
        public static void Insert(string author, string mail, string url, string content, int verify, MyDatabase db) {
            string SQLComm = string.Empty;
            // Publish time comes from Function.GetNow, text fields go through
            // Function.SQLiteEncode, and verify is written as a bare number.
            SQLComm += "INSERT INTO [" + Core.T_Board + "] ([brd_Author], [brd_Mail], [brd_URL], [brd_Content], [brd_Publish], [brd_Verify]) VALUES ('" + Function.SQLiteEncode(author) + "', '" + Function.SQLiteEncode(mail) + "', '" + Function.SQLiteEncode(url) + "', '" + Function.SQLiteEncode(content) + "', '" + Function.SQLiteEncode(Function.GetNow()) + "', " + verify.ToString() + ");";
            db.ExecuteNonQuery(SQLComm);
        }
    }
}
