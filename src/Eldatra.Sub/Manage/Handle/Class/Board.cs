/*
 * Serves the admin pages for guestbook messages as XML responses: a paged list with bulk delete,
 * and a per-message form for replying, setting the verify flag and optionally mailing the author.
 * Display routes on the Mode query value to Reply or List. Each of those branches on Job: it
 * either renders a form or applies a posted change and then re-renders the list. Every result is
 * wrapped by XML.HandleBody, with the visible HTML in Content and a status or exception text in
 * Message. Any request carrying a non-empty Job also drops the cached board entries.
 */
using System;
using System.Collections;
using System.Data;

using Eldatra.Basic;
using Eldatra.Basic.Provider;
using Eldatra.Sub.Global.Control;

namespace Eldatra.Sub.Manage.Handle.Class
{
    /// <summary>留言板</summary>
    public static class Board
    {
        /// <summary>显示</summary>
        /// <param name="lang">语言</param>
        /// <param name="db">数据库访问类</param>
        /// <returns>HTML</returns>
        public static string Display(MyLanguageHashtable lang, MyDatabase db)
        {
            string html = string.Empty;
            switch (Function.GET("Mode"))
            {
                case "Reply":
                    // The ID and Page strings go through Function.IntParse first, so the handlers
                    // receive only int values.
                    html = Reply(lang, Function.IntParse(Function.GET("ID")), db);
                    break;
                default:
                    html = List(lang, Function.IntParse(Function.GET("Page")), db);
                    break;
            }

            // This runs after the handler, so matching cache entries are removed once a reply,
            // verify flag or delete has been written. A plain view without Job leaves the cache
            // alone.
            if (Function.GET("Job") != string.Empty) MyCache.RemoveByPattern("This_Boards_(.*)");

            return html;
        }

        /// <summary>回复</summary>
        /// <param name="lang">语言</param>
        /// <param name="BoardID">留言板编号</param>
        /// <param name="db">数据库访问类</param>
        /// <returns>HTML</returns>
        static string Reply(MyLanguageHashtable lang, int BoardID, MyDatabase db)
        {
            MyHashtable ht = new MyHashtable();
            // Loads at most one row for this ID and copies each column into ht under its column
            // name, HTML-encoded. Later reads such as brd_Author, brd_Mail and brd_Content
            // therefore get encoded text. If no row matches, ht stays empty.
            DataSet ds = db.GetDS("SELECT * FROM [" + Core.T_Board + "] WHERE [brd_ID] = " + BoardID.ToString(), 0, 1, Core.T_Board);
            foreach (DataRow dr in ds.Tables[Core.T_Board].Rows)
            {
                for (int i = 0; i < ds.Tables[Core.T_Board].Columns.Count; i++)
                {
                    string Caption = ds.Tables[Core.T_Board].Columns[i].ColumnName;
                    ht.Add(Caption, Function.HTMLEncode(dr[Caption].ToString()));
                }
            }

            string html = string.Empty;
            // Job=Post applies the values sent by the form's ReplyPost button built below. Any
            // other Job value, or none, renders that form instead.
            if (Function.GET("Job") == "Post")
            {
                // 提交回复
                try
                {
                    string sysBoardReply = Function.POST("sysBoardReply");
                    // These two values come from the sysBoardVerify and sysBoardToMail radio
                    // groups, whose options carry 0 or 1.
                    int sysBoardVerify = Function.IntParse(Function.POST("sysBoardVerify"));
                    int sysBoardToMail = Function.IntParse(Function.POST("sysBoardToMail"));
                    string SQL = string.Empty;
                    // ID 0 is treated as no message: nothing is written and FailureBoardReply is
                    // returned with empty Content.
                    if (BoardID != 0)
                    {
                        // The reply and verify flag are saved before any mail is attempted. If
                        // sending then throws, the catch below reports the exception, but the
                        // update has already been written.
                        SQL += "UPDATE [" + Core.T_Board + "] SET [brd_Reply] = '" + Function.SQLiteEncode(sysBoardReply) + "', [brd_Verify] = " + sysBoardVerify.ToString() + " WHERE [brd_ID] = " + BoardID.ToString() + ";";
                        db.ExecuteNonQuery(SQL);

                        // Mail goes out only when the admin picked yes. The recipient is brd_Mail
                        // as read into ht. MailBody's {0}, {1} and {2} receive the author, the
                        // posted reply and the site URL followed by /Board.aspx. On success the
                        // list is re-rendered from page 0, which listCode clamps to 1.
                        if (sysBoardToMail != 0)
                        {
                            // 读取配置
                            MyHashtable setting = Basic.Core.GetSetting(db);

                            // 发送邮件
                            Function.SendMail(
                                Function.ObjectToString(setting["MailFrom"]),// 发信人邮箱
                                Function.ObjectToString(ht["brd_Mail"]),// 收信人邮箱
                                lang["MailSubject"].ToString(),// 邮件标题
                                string.Format(
                                    lang["MailBody"].ToString(),
                                    Function.ObjectToString(ht["brd_Author"]),
                                    sysBoardReply,
                                    Function.ObjectToString(setting["URL"]) + "/Board.aspx"
                                ),// 邮件正文
                                Function.ObjectToString(setting["MailHost"]),// SMTP服务器
                                Function.IntParse(setting["MailPort"]),// SMTP端口
                                Function.ObjectToString(setting["MailUID"]),// SMTP登录名
                                Function.ObjectToString(setting["MailPWD"])// SMTP密码
                            );
                        }

                        // XML创建内容
                        html += XML.HandleBody(lang["SuccessBoardReply"].ToString(), listCode(lang, 0, db));
                    }
                    else
                    {
                        html += XML.HandleBody(lang["FailureBoardReply"].ToString(), string.Empty);// 失败
                    }
                }
                catch (Exception ex)
                {
                    // Any exception from the update, the settings read or the mail send becomes
                    // the Message, with empty Content.
                    html += XML.HandleBody(ex.Message, string.Empty);
                }
            }
            else
            {
                // 回复
                ArrayList labelArray = new ArrayList();
                // Labels and inputs are paired by position, so both lists hold six entries in the
                // same order: contact links, content, reply editor, verify choice, mail choice and
                // buttons.
                labelArray.Add(lang["BoardReturnVisit"].ToString());
                // The author's name serves as the label beside the message content rather than as
                // a field of its own.
                labelArray.Add(Function.Pre(ht["brd_Author"]));
                labelArray.Add(lang["BoardReply"].ToString());
                labelArray.Add(lang["BoardVerify"].ToString());
                labelArray.Add(lang["BoardToMail"].ToString());
                labelArray.Add(string.Empty);
                ArrayList inputArray = new ArrayList();
                // The mail and homepage links use the stored values. An empty mail or URL passes
                // an empty href to Elements.Href.
                inputArray.Add(
                    Elements.Href(
                        Function.ObjectToString(ht["brd_Mail"]) != string.Empty ? "mailto:" + Function.ObjectToString(ht["brd_Mail"]) : string.Empty,
                        lang["BoardReturnVisitMail"].ToString(),
                        string.Empty,
                        true
                    ) + ", " +
                    Elements.Href(
                        Function.ObjectToString(ht["brd_URL"]) != string.Empty ? Function.ObjectToString(ht["brd_URL"]) : string.Empty,
                        lang["BoardReturnVisitURL"].ToString(),
                        string.Empty,
                        true
                    )
                );
                inputArray.Add(Function.Pre(ht["brd_Content"]));
                // The editor is named sysBoardReply, the same field the Post branch reads, and is
                // prefilled with any earlier reply.
                inputArray.Add(
                    Elements.Editor(
                        "sysBoardReply",
                        Function.ObjectToString(ht["brd_Reply"]),
                        0, 200,
                        "Basic"
                    )
                );
                // The verify choice is preselected from the stored brd_Verify: 0 checks the false
                // option, and any other number checks the true option.
                inputArray.Add(
                    Elements.Radio(
                        "sysBoardVerify0",
                        "sysBoardVerify",
                        "0",
                        lang["BoardVerifyFalse"].ToString(),
                        Function.IntParse(ht["brd_Verify"]) == 0,
                        string.Empty
                    ) + "&nbsp;&nbsp;" +
                    Elements.Radio(
                        "sysBoardVerify1",
                        "sysBoardVerify",
                        "1",
                        lang["BoardVerifyTrue"].ToString(),
                        Function.IntParse(ht["brd_Verify"]) != 0,
                        string.Empty
                    )
                );
                // Mailing the author defaults to no each time the form is shown, so it must be
                // chosen again for every reply.
                inputArray.Add(
                    Elements.Radio(
                        "sysBoardToMail0",
                        "sysBoardToMail",
                        "0",
                        lang["BoardToMailFalse"].ToString(),
                        true,
                        string.Empty
                    ) + "&nbsp;&nbsp;" +
                    Elements.Radio(
                        "sysBoardToMail1",
                        "sysBoardToMail",
                        "1",
                        lang["BoardToMailTrue"].ToString(),
                        false,
                        string.Empty
                    )
                );
                // The reply button hands the ID, the editor's XHTML and both radio values to the
                // client-side ReplyPost, which sends the fields the Post branch reads.
                inputArray.Add(
                    Elements.Button(
                        string.Empty,
                        string.Empty,
                        lang["ButtonReply"].ToString(),
                        "javascript:System.Board.ReplyPost(" + BoardID.ToString() + ", System.Get.EditorXHTML('sysBoardReply'), System.Get.RadioValue('sysBoardVerify'), System.Get.RadioValue('sysBoardToMail'));"
                    ) +
                    Elements.Button(
                        string.Empty,
                        "reset",
                        lang["ButtonReset"].ToString(),
                        string.Empty
                    )
                );

                html = Elements.Caption(lang["BoardReply"].ToString());
                html += Elements.Body(string.Empty, string.Empty, string.Empty, "post", labelArray, inputArray, lang["ErrorArray"].ToString());
                // The form goes into Content with an empty Message.
                html = XML.HandleBody(string.Empty, html);
            }

            return html;
        }

        /// <summary>留言板列表</summary>
        /// <param name="lang">语言</param>
        /// <param name="page">页数</param>
        /// <param name="db">数据库访问类</param>
        /// <returns>HTML</returns>
        static string List(MyLanguageHashtable lang, int page, MyDatabase db)
        {
            string html = string.Empty;
            switch (Function.GET("Job"))
            {
                case "Delete":
                    // 删除留言
                    try
                    {
                        string sysBoardItemCheckBox = Function.POST("sysBoardItemCheckBox");
                        if (sysBoardItemCheckBox == string.Empty) sysBoardItemCheckBox = "0";
                        // The checked IDs arrive as a comma list. Each piece is trimmed, run
                        // through Function.IntParse and turned back into text, so ' 3, 7' becomes
                        // '3,7'. An empty post becomes 0, giving IN (0).
                        string[] ids = sysBoardItemCheckBox.Split(',');
                        for (int i = 0; i < ids.Length; i++) ids[i] = Function.IntParse(ids[i].Trim()).ToString();
                        sysBoardItemCheckBox = string.Join(",", ids);

                        string SQL = string.Empty;
                        SQL += "DELETE FROM [" + Core.T_Board + "] WHERE [brd_ID] IN (" + Function.HTMLEncode(sysBoardItemCheckBox) + ");";
                        // res, the number of deleted rows, fills {0} of SuccessBoardDelete, and
                        // the same page is then listed again.
                        int res = db.ExecuteNonQuery(SQL);

                        // XML创建内容
                        html += XML.HandleBody(string.Format(lang["SuccessBoardDelete"].ToString(), res), listCode(lang, page, db));
                    }
                    catch (Exception ex)
                    {
                        html += XML.HandleBody(ex.Message, string.Empty);
                    }
                    break;
                default:
                    // With no Job, or any Job other than Delete, the list is shown with an empty
                    // Message.
                    html += XML.HandleBody(string.Empty, listCode(lang, page, db));
                    break;
            }
            return html;
        }
        /// <summary>留言板列表代码</summary>
        /// <param name="lang">语言</param>
        /// <param name="page">页数</param>
        /// <returns>HTML</returns>
        static string listCode(MyLanguageHashtable lang, int page, MyDatabase db)
        {
            int p = 0;
            try { p = page; }
            catch { p = 1; }
            // Page numbers below 1, including the 0 passed after a reply, are clamped to 1.
            if (p < 1) p = 1;
            int length = 20;
            // Pages hold twenty rows. m counts the rows before page p (page 3 gives m = 40) and is
            // passed to GetDS with length to fetch that slice, ordered newest first.
            int m = (p - 1) * length;
            ArrayList labelArray = new ArrayList();
            ArrayList inputArray = new ArrayList();

            // 构建查询字符串
            string queryStr = string.Empty;
            if (queryStr != string.Empty) queryStr = " WHERE" + queryStr;

            foreach (DataRow dr in db.GetDS("SELECT * FROM [" + Core.T_Board + "]" + queryStr + " ORDER BY [brd_Publish] DESC", m, length, Core.T_Board).Tables[Core.T_Board].Rows)
            {
                // Each message gets a checkbox named sysBoardItemCheckBox whose value is its ID.
                // The delete button below collects these values for the Delete branch.
                labelArray.Add(
                    Elements.CheckBox(
                        "sysBoardItemCheckBox_" + dr["brd_ID"].ToString(),
                        "sysBoardItemCheckBox",
                        dr["brd_ID"].ToString(),
                        string.Empty,
                        false,
                        false,
                        string.Empty
                    )
                );

                string style = string.Empty;
                // Messages with brd_Verify 0 are shown in sysRed, and messages with an empty reply
                // get a red BoardNoReply note. Author and publish time appear both as the link
                // title and in brackets.
                if (Function.IntParse(dr["brd_Verify"]) == 0) style = "sysRed";
                inputArray.Add(
                    Elements.Href(
                        "javascript:System.Board.Reply(" + dr["brd_ID"].ToString() + ");",
                        style == string.Empty ? Function.HTMLEncode(dr["brd_Content"].ToString()) : "<span class=\"" + style + "\">" + Function.HTMLEncode(dr["brd_Content"].ToString()) + "</span>",
                        Function.HTMLEncode(dr["brd_Author"].ToString()) + ", " + Function.HTMLEncode(dr["brd_Publish"].ToString()),
                        false
                    ) + " (" + Function.HTMLEncode(dr["brd_Author"].ToString()) + ", " + Function.HTMLEncode(dr["brd_Publish"].ToString()) + ")" + (dr["brd_Reply"].ToString() == string.Empty ? " <span class=\"sysRed\">" + lang["BoardNoReply"].ToString() + "</span>" : string.Empty)
                );
            }
            // One extra row with an empty label holds the select-all, delete and reset buttons,
            // keeping both lists the same length.
            labelArray.Add(string.Empty);
            inputArray.Add(
                Elements.Button(
                    string.Empty,
                    string.Empty,
                    lang["ButtonReverse"].ToString(),
                    "javascript:System.SelectAll(this.form);"
                ) +
                Elements.Button(
                    string.Empty,
                    string.Empty,
                    lang["ButtonDelete"].ToString(),
                    "javascript:System.Board.Delete(System.Get.CheckBoxValue('sysBoardItemCheckBox'));"
                ) +
                Elements.Button(
                    string.Empty,
                    "reset",
                    lang["ButtonReset"].ToString(),
                    string.Empty
                )
            );

            string html = Elements.Caption(lang["PlusBoard"].ToString());
            html += Elements.Body(string.Empty, string.Empty, string.Empty, "post", labelArray, inputArray, lang["ErrorArray"].ToString());
            // The pager takes the full row count and the same 20-row length. Each page link
            // replaces {P} with its page number in the SelectPage call.
            html += Function.GetPages(Function.IntParse(db.ExecuteScalar("SELECT COUNT(*) FROM [" + Core.T_Board + "]" + queryStr)),
                    p, length, "javascript:System.Board.SelectPage('{P}');");

            return html;
        }
    }
}
