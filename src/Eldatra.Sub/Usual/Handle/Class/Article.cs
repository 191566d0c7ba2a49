/*
 * Serves visitor-side article and comment requests and returns markup rendered through the current
 * theme's XSL files. Article.Display handles the "PasswordCheck" and "Voting" modes and
 * Comment.Display handles "Post" and "List"; any other Mode returns an empty string. Each handler
 * builds an XML fragment of This.Message and This.Content elements, wraps it with Global.GetXML
 * and transforms it with a Template chosen by the Theme setting. Votes and posted comments are
 * written with SQL on the shared MyDatabase, and matching cache entries are then removed so cached
 * article, comment and statistics fragments get rebuilt.
 */
using System;
using System.Web;
using Eldatra.Basic;
using Eldatra.Basic.Provider;

namespace Eldatra.Sub.Usual.Handle.Class {
    /// <summary>
    /// 博文处理方法
    /// </summary>
    public static class Article { 
        /// <summary>
        /// 博文处理
        /// </summary>
        public static string Display(MyLanguageHashtable lang, MyDatabase db) {
            string result = string.Empty;
            switch (Function.GET("Mode")) {
                case "PasswordCheck":
                    result = PasswordCheck(Function.IntParse(Function.GET("ID")), lang, db);
                    break;
                case "Voting":
                    result = Voting(Function.IntParse(Function.GET("ID")), lang, db);
                    break;
            }
            return result;
        }
        /// <summary>
        /// 博文投票
        /// </summary>
        private static string Voting(int id, MyLanguageHashtable lang, MyDatabase db) {
            MyHashtable settings = Core.GetSetting(db);
            string result = string.Empty;
            string resultBody = string.Empty;
            // The UPDATE and SELECT run as one batch, and ExecuteScalar reads the new count from
            // the SELECT; any exception leaves vote at 0, which the next lines treat as failure.
            int vote = 0; try { vote = Function.IntParse(db.ExecuteScalar(@"UPDATE [" + Core.T_Article + @"] SET [art_Vote] = [art_Vote] + 1 WHERE [art_ID] = " + id + @";SELECT [art_Vote] FROM [" + Core.T_Article + @"] WHERE [art_ID] = " + id + @";")); } catch { }
            // A count of 0 puts the failure text in This.Message and leaves This.Content empty;
            // otherwise the message is empty and the content holds the new count, for example 7.
            resultBody += @"<This.Message><![CDATA[" + (vote == 0 ? lang["FailureArticleVoting"].ToString() : String.Empty) + @"]]></This.Message>\n";
            resultBody += @"<This.Content><![CDATA[" + (vote == 0 ? String.Empty : vote.ToString()) + @"]]></This.Content>\n";
            Template display = new Template(@"Theme/" + Function.ObjectToString(settings["Theme"]) + @"/XML/Article_Voting.xsl");
            result = display.GetContent(Global.GetXML(resultBody, db));
            // Every This_Article_ cache entry is removed after the vote is rendered.
            MyCache.RemoveByPattern("This_Article_(.*)");
            return result;
        }
    /// <summary>
        /// 博文访问密码验证
        /// </summary>
        private static string PasswordCheck(int id, MyLanguageHashtable lang, MyDatabase db) {
            MyHashtable settings = Core.GetSetting(db);
            string postPassword = Function.POST("sysArticlePassword");
            string result = string.Empty;
            string resultBody = string.Empty;
            string content = string.Empty;
            // Content is read only when both the ID and the posted password match. If the query
            // throws, content stays empty, and empty content of any cause is reported as a failed
            // password check.
            try { content = db.ExecuteScalar(@"SELECT [art_Content] FROM [" + Core.T_Article + @"] WHERE [art_ID] = " + id + @" AND [art_Password] = '" + Function.SQLiteEncode(postPassword) + @"'").ToString(); } catch { }
            resultBody += @"<This.Message><![CDATA[" + (content == string.Empty ? lang["FailureArticlePasswordCheck"].ToString() : String.Empty) + @"]]></This.Message>\n";
            resultBody += @"<This.Content><![CDATA[" + content + @"]]></This.Content>\n";
            // The finished fragment, success or failure, is cached under
            // This_Article_Password_Check_ plus the ID, a key matched by the This_Article_ pattern
            // that Voting and comment posting remove.
            MyCache.Insert("This_Article_Password_Check_" + id, resultBody);
            Template display = new Template(@"Theme/" + Function.ObjectToString(settings["Theme"]) + @"/XML/Article_PasswordCheck.xsl");
            result = display.GetContent(Global.GetXML(resultBody, db));
            return result;
        }
    }

    /// <summary>
    /// 留言处理方法
    /// </summary>
    public static class Comment {

        /// <summary>
        /// 留言处理
        /// </summary>
        public static string Display(MyLanguageHashtable lang, MyDatabase db) {
            string result = string.Empty;
            switch (Function.GET("Mode")) {
                case "Post":
                    result = Post(Function.IntParse(Function.GET("ArticleID")), lang, db);
                    break;
                case "List":
                    result = List(Function.IntParse(Function.GET("ArticleID")), Function.IntParse(Function.GET("Page")), db);
                    break;
            }
            return result;
        }
        /// <summary>
        /// 留言发表
        /// </summary>
        private static string Post(int articleID, MyLanguageHashtable lang, MyDatabase db) {
            MyHashtable settings = Core.GetSetting(db);
            string postCommentAuthor = Function.POST("sysCommentAuthor");
            string postCommentMail = Function.POST("sysCommentMail");
            string postCommentURL = Function.POST("sysCommentURL");
            string postCommentContent = Function.POST("sysCommentContent");
            string postCommentVC = Function.POST("sysCommentVC");
            string result = string.Empty;
            string resultError = string.Empty;
            try {
                // Checks nest: comments switched off or a wrong verification code stop early with
                // their own message. Otherwise every field check below runs and the last failing
                // one sets resultError, so an empty author wins over a bad mail, URL, filter word
                // or length.
                if (Function.IntParse(settings["SwitchComment"]) != 0) {
                    if (Function.VerifyCodeCheck(postCommentVC)) {
                        // Content must be 5 to 255 characters: 4 fails, 5 and 255 pass, 256 fails.
                        if (postCommentContent.Length < 5 || postCommentContent.Length > 255) {
                            resultError = lang["FailureCommentContent"].ToString();
                        }
                        if (Function.ObjectToString(settings["Filter"]) != string.Empty) {
                            // Filter is a comma-separated word list. Empty entries, such as one
                            // left by a trailing comma, are skipped, and a match is a plain
                            // case-sensitive substring test.
                            string[] _Filter = Function.ObjectToString(settings["Filter"]).Split(',');
                            foreach (string _f in _Filter) {
                                if (_f != string.Empty && postCommentContent.Contains(_f)) { resultError = lang["FailureFilter"].ToString(); }
                            }
                        }
                        if (postCommentURL != string.Empty && !System.Text.RegularExpressions.Regex.IsMatch(postCommentURL, Core.URLRegular)) {
                            resultError = lang["FailureCommentURL"].ToString();
                        }
                        // Mail is always tested against MailRegular, even when empty, while the
                        // URL is tested only when one is given.
                        if (!System.Text.RegularExpressions.Regex.IsMatch(postCommentMail, Core.MailRegular)) {
                            resultError = lang["FailureCommentMail"].ToString();
                        }
                        if (postCommentAuthor.Length < 1 ) {
                            resultError = lang["FailureCommentAuthor"].ToString();
                        }
                        if (resultError.Length == 0) {
                            // The comment is stored with an empty title, IsTB 0 and the
                            // AutoVerifyComment setting as its verify flag. When that setting is 0
                            // the comment awaits approval, and the poster gets a message saying so
                            // even though the post succeeded.
                            Insert(articleID, postCommentAuthor, string.Empty, postCommentMail, postCommentURL, postCommentContent, 0, Function.IntParse(settings["AutoVerifyComment"]), db);
                            if (Function.IntParse(settings["AutoVerifyComment"]) == 0) {
                                resultError = lang["SuccessCommentPostNoVerify"].ToString();
                            }
                            /*
                              跟留言相关的缓存：留言列表（Append_Comments），留言摘要（Feed_Comments），文章（This_Article_Page_ID_Password），系统统计（System_Statistics_Article_Comment_UserName_Admin_UserName），文章留言列表（This_Comments_ArticleID_Page）
                             */
                            MyCache.RemoveByPattern("(Append_Comments|Feed_Comments|This_Article_(.*)|System_Statistics_(.*)|This_Comments_(.*))");
                        }
                    } else {
                        resultError = lang["FailureVerifyCode"].ToString();
                    }
                } else {
                    resultError = lang["CommentNotToReceive"].ToString();
                }
            } catch (Exception e) {
                resultError = e.Message;
            }
            // The response is built whatever happened above, so errors also come back with the
            // comment list that GetComment builds for page 0.
            string resultBody = string.Empty;
            resultBody += @"<This.Message><![CDATA[" + resultError + @"]]></This.Message>\n";
            resultBody += Global.GetComment(articleID, 0, settings, db);
            Template display = new Template(@"Theme/" + Function.ObjectToString(settings["Theme"]) + @"/XML/Comment_Post.xsl");
            // The posted author, mail and URL are stored in Usual_GuestUser cookies, with 999
            // passed to CookieSet, whether or not the post succeeded.
            Function.CookieSet("Usual_GuestUserName", postCommentAuthor, 999);
            Function.CookieSet("Usual_GuestUserMail", postCommentMail, 999);
            Function.CookieSet("Usual_GuestUserURL", postCommentURL, 999);
            result = display.GetContent(Global.GetXML(resultBody, db));
            return result;
        }

        /// <summary>
        /// 留言列表
        /// </summary>
        private static string List(int articleID, int page, MyDatabase db) {
            // Listing needs no checks or writes: an empty message plus the requested page of
            // comments from GetComment.
            MyHashtable settings = Core.GetSetting(db);
            string result = string.Empty;
            string resultBody = string.Empty;
            resultBody += @"<This.Message><![CDATA[]]></This.Message>\n";
            resultBody += Global.GetComment(articleID, page, settings, db);
            Template display = new Template(@"Theme/" + Function.ObjectToString(settings["Theme"]) + @"/XML/Comment_List.xsl");
            result = display.GetContent(Global.GetXML(resultBody, db));
            return result;
        }

        /// <summary>
        /// 添加留言
        /// </summary>
        public static void Insert(int articleID, string author, string title, string mail, string url, string content, int istb, int verify, MyDatabase db) {
            // Insert removes no cache entries itself; Post clears them after calling it.
            string sql = string.Empty;
            // All three statements are joined into one batch for a single ExecuteNonQuery call:
            // insert the comment, recount art_CommentCount from the comment table instead of
            // incrementing it, then append Core.GetStatisticsSQL.
            sql += "INSERT INTO [" + Core.T_Comment + "] ([cmt_ArticleID], [cmt_Author], [cmt_Title], [cmt_Mail], [cmt_URL], [cmt_Content], [cmt_Publish], [cmt_IsTB], [cmt_Verify]) VALUES (" + articleID + ", '" + Function.SQLiteEncode(author) + "', '" + Function.SQLiteEncode(title) + "', '" + Function.SQLiteEncode(mail) + "', '" + Function.SQLiteEncode(url) + "', '" + Function.SQLiteEncode(content) + "', '" + Function.SQLiteEncode(Function.GetNow()) + "', " + istb + ", " + verify + ");";
            /*
              更新留言统计
             */
            sql += "UPDATE [" + Core.T_Article + "] SET [art_CommentCount] = (SELECT COUNT(*) FROM [" + Core.T_Comment + "] WHERE [cmt_ArticleID] = " + articleID + ") WHERE [art_ID] = " + articleID + ";";
            sql += Core.GetStatisticsSQL;
            db.ExecuteNonQuery(sql);
        }
    }
}
