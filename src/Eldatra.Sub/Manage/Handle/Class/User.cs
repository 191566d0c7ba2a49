/*
 * Serves the user administration pages. By the Mode query value it shows either an add/edit form
 * with its save step, or a paged user list with batch deletion. Both paths read the same user
 * table and wrap their markup with XML.HandleBody, which takes a message and a body. After a
 * successful save or delete, the reply embeds listCode output, so the caller gets the refreshed
 * list in the same response. Every write appends Core.GetStatisticsSQL to its command text, so
 * statistics run in the same ExecuteNonQuery call.
 */
using System;
using System.Collections;
using System.Data;

using Eldatra.Basic;
using Eldatra.Basic.Provider;
using Eldatra.Sub.Global.Control;

namespace Eldatra.Sub.Manage.Handle.Class {
    public static class User {
        // 入口
        public static string Display(MyLanguageHashtable lang, MyDatabase db) {
            string result = string.Empty;
            // Only Mode=Post reaches the form; any other value, including none, falls to the list,
            // with ID and Page parsed by Function.IntParse.
            switch (Function.GET("Mode")) {
                case "Post":
                    result = Post(lang, Function.IntParse(Function.GET("ID")), db);
                    break;
                default:
                    result = List(lang, Function.IntParse(Function.GET("Page")), db);
                    break;
            }
            return result;
        }
        // 提交
        private static string Post(MyLanguageHashtable lang, int userID, MyDatabase db) {
            // 获得并处理数据
            MyHashtable oldData = new MyHashtable();
            // Loads at most one row (offset 0, count 1) for the given ID, and with ID 0 the form
            // opens blank for adding. Values are HTML-encoded as they are collected because they
            // are later placed into input markup.
            DataSet oldDS = db.GetDS("SELECT * FROM [" + Core.T_User + "] WHERE [usr_ID] = " + userID.ToString(), 0, 1, Core.T_User);
            foreach (DataRow dr in oldDS.Tables[Core.T_User].Rows) {
                for (int i = 0; i < oldDS.Tables[Core.T_User].Columns.Count; i++) { string columnName = oldDS.Tables[Core.T_User].Columns[i].ColumnName; oldData.Add(columnName, Function.HTMLEncode(dr[columnName].ToString())); }
            }
            // 执行添加或编辑
            string returnValue = string.Empty;
            // Job=Post means the form was submitted; otherwise the empty or prefilled form is
            // rendered.
            if (Function.GET("Job") == "Post") {
                try {
                    string Failure = string.Empty;
                    string sysUserUID = Function.POST("sysUserUID");
                    string sysUserPWD = Function.POST("sysUserPWD");
                    string sysUserName = Function.POST("sysUserName");
                    int sysUserVerify = Function.IntParse(Function.POST("sysUserVerify"));

                    // 检测数据重复
                    if (Function.IntParse(db.ExecuteScalar("SELECT COUNT(*) FROM [" + Core.T_User + "] WHERE" + ((userID != 0) ? " [usr_ID] <> " + userID.ToString() + " AND" : string.Empty) + " [usr_UID] = '" + Function.SQLiteEncode(sysUserUID) + "'")) > 0) { Failure = lang["FailureUserUIDRepeat"].ToString(); }
                    // Each check overwrites Failure, so the last failing check wins: a two-letter
                    // UID with an empty name reports FailureUserUID from the length check below,
                    // not the name error.
                    if (sysUserName.Length < 1 || sysUserName.Length > 20) { Failure = lang["FailureUserName"].ToString(); }
                    // A password is required only when adding; on edit an empty password keeps the
                    // stored one, as the UPDATE below leaves that column out.
                    if (userID == 0 && sysUserPWD == string.Empty) { Failure = lang["FailureUserPWDOfEmpty"].ToString(); }

                    // 检测是否重复
                    if (Function.IntParse(db.ExecuteScalar("SELECT COUNT(*) FROM [" + Core.T_User + "] WHERE [usr_UID] = '" + Function.SQLiteEncode(sysUserUID) + "' AND [usr_ID] <> " + userID.ToString())) > 0) { Failure = "帐户已存在！"; }
                    if (sysUserUID.Length < 3 || sysUserUID.Length > 20) { Failure = lang["FailureUserUID"].ToString(); }

                    // 执行
                    if (Failure != string.Empty) {
                        // Nothing is written when any check failed; the message goes back with an
                        // empty body.
                        returnValue += XML.HandleBody(Failure, string.Empty);
                    }
                    else {
                        string SQLComm = string.Empty;
                        // A nonzero ID edits that row, zero inserts a new one. The password column
                        // joins the UPDATE only when a new one was typed, and is stored through
                        // Function.StringEncryption rather than as typed.
                        if (userID != 0) {
                            // 编辑
                            SQLComm += "UPDATE [" + Core.T_User + "] SET [usr_UID] = '" + Function.SQLiteEncode(sysUserUID) + "', [usr_Name] = '" + Function.SQLiteEncode(sysUserName) + "', [usr_Verify] = " + sysUserVerify.ToString() + ((sysUserPWD != string.Empty) ? ", [usr_PWD] = '" + Function.StringEncryption(sysUserPWD) + "'" : string.Empty) + " WHERE [usr_ID] = " + userID.ToString() + ";";
                        }
                        else {
                            // 添加
                            SQLComm += "INSERT INTO [" + Core.T_User + "] ([usr_UID], [usr_PWD], [usr_Name], [usr_Verify]) VALUES ('" + Function.SQLiteEncode(sysUserUID) + "', '" + Function.StringEncryption(sysUserPWD) + "', '" + Function.SQLiteEncode(sysUserName) + "', " + sysUserVerify.ToString() + ");";
                        }

                        // The statistics SQL runs in the same command batch as the write.
                        SQLComm += Core.GetStatisticsSQL;
                        db.ExecuteNonQuery(SQLComm);
                        // Page 0 is passed here and listCode clamps it to the first page.
                        returnValue += XML.HandleBody(lang["SuccessUserSave"].ToString(), listCode(lang, 0, db));
                    }
                }
                catch (Exception e) { returnValue += XML.HandleBody(e.Message, string.Empty); }
            }
            else {
                // Caption and Items are parallel lists: entry n of Caption labels entry n of
                // Items, and the final empty caption sits beside the button row.
                ArrayList Caption = new ArrayList();
                Caption.Add(lang["UserUID"].ToString());
                Caption.Add(lang["UserPWD"].ToString());
                Caption.Add(lang["UserName"].ToString());
                Caption.Add(lang["ArticleVerify"].ToString());
                Caption.Add(string.Empty);
                ArrayList Items = new ArrayList();
                Items.Add(Elements.Input("text", "sysUserUID", Function.ObjectToString(oldData["usr_UID"]), 20, 255, string.Empty) + lang["IntroUserUID"].ToString());
                Items.Add(Elements.Input("text", "sysUserPWD", string.Empty, 30, 255, string.Empty) + lang["IntroUserPWD"].ToString());
                Items.Add(Elements.Input("text", "sysUserName", Function.ObjectToString(oldData["usr_Name"]), 20, 255, string.Empty) + lang["IntroUserName"].ToString());
                // The 0 radio is checked when usr_Verify parses to 0 and the 1 radio for any other
                // value, so exactly one is preselected.
                Items.Add(Elements.Radio("sysUserVerify0", "sysUserVerify", "0", lang["UserVerifyFalse"].ToString(), Function.IntParse(oldData["usr_Verify"]) == 0, string.Empty) + "&nbsp;&nbsp;" + Elements.Radio("sysUserVerify1", "sysUserVerify", "1", lang["UserVerifyTrue"].ToString(), Function.IntParse(oldData["usr_Verify"]) != 0, string.Empty));
                // Saving runs through client script that sends the current ID, the three text
                // fields and the chosen radio value.
                Items.Add(Elements.Button(string.Empty, string.Empty, lang["ButtonSave"].ToString(), "javascript:System.User.Post(" + userID.ToString() + ", this.form.sysUserUID.value, this.form.sysUserPWD.value, this.form.sysUserName.value, System.Get.RadioValue('sysUserVerify'));") + Elements.Button(string.Empty, "reset", lang["ButtonReset"].ToString(), string.Empty));

                string Code = Elements.Caption(lang["InsertUser"].ToString());
                Code += Elements.Body(string.Empty, string.Empty, string.Empty, "post", Caption, Items, lang["ErrorArray"].ToString());
                returnValue += XML.HandleBody(string.Empty, Code);
            }

            // 返回值
            return returnValue;
        }
        // 显示管理页面
        private static string List(MyLanguageHashtable lang, int page, MyDatabase db) {
            string outString = string.Empty;
            switch (Function.GET("Job")) {
                case "Delete":
                    try {
                        // 删除
                        string sysUserItemCheckBox = Function.POST("sysUserItemCheckBox");
                        // With no boxes ticked the value becomes "0" so the IN list below is never
                        // empty.
                        if (sysUserItemCheckBox == string.Empty) { sysUserItemCheckBox = "0"; }
                        string[] itemIDs = sysUserItemCheckBox.Split(',');
                        // Each piece is trimmed and passed through IntParse before being joined
                        // back, so only parsed number text reaches the SQL; "4, 7" becomes "4,7".
                        for (int i = 0; i < itemIDs.Length; i++) { itemIDs[i] = Function.IntParse(itemIDs[i].Trim()).ToString(); }

                        string SQLComm = string.Empty;
                        // The ID in the Manager_ID cookie is excluded, so the signed-in manager's
                        // own row is kept even if its ID was posted.
                        SQLComm += "DELETE FROM [" + Core.T_User + "] WHERE [usr_ID] <> " + Function.IntParse(Function.CookieGet("Manager_ID")).ToString() + " AND [usr_ID] IN (" + string.Join(",", itemIDs) + ");";
                        SQLComm += Core.GetStatisticsSQL;
                        // The returned count fills the placeholder in the success message, and the
                        // same page is then listed again.
                        int rowsAffected = db.ExecuteNonQuery(SQLComm);

                        // 返回之前的列表
                        outString += XML.HandleBody(string.Format(lang["SuccessUserDelete"].ToString(), rowsAffected), listCode(lang, page, db));
                    }
                    catch (Exception e) { outString += XML.HandleBody(e.Message, string.Empty); };
                    break;
                default:
                    // 列表
                    outString += XML.HandleBody(string.Empty, listCode(lang, page, db));
                    break;
            }

            // 返回值
            return outString;
        }
        // 列表
        private static string listCode(MyLanguageHashtable lang, int page, MyDatabase db) {
            // 页数与偏移
            int pageIndex = 0;
            try { pageIndex = page; }
            catch { pageIndex = 1; }
            // Pages below 1, such as the 0 sent after a save, become 1.
            if (pageIndex < 1) { pageIndex = 1; }
            int pageSize = 20;
            // Page 3 with 20 rows per page gives offset 40, so rows 41 to 60 in descending ID
            // order are read.
            int pageOffset = (pageIndex - 1) * pageSize;

            // 定义变量
            ArrayList tempCaption = new ArrayList();
            ArrayList tempItems = new ArrayList();

            // 获取主题列表
            foreach (DataRow dr in db.GetDS("SELECT * FROM [" + Core.T_User + "] ORDER BY [usr_ID] DESC", pageOffset, pageSize, Core.T_User).Tables[Core.T_User].Rows) {
                // One checkbox per user, valued with its ID; the sixth argument is true only on
                // the row whose ID matches the Manager_ID cookie.
                tempCaption.Add(Elements.CheckBox("sysUserItemCheckBox_" + dr["usr_ID"].ToString(), "sysUserItemCheckBox", dr["usr_ID"].ToString(), string.Empty, false, Function.IntParse(Function.CookieGet("Manager_ID")) == Function.IntParse(dr["usr_ID"]), string.Empty));

                string style = string.Empty;
                // Users whose usr_Verify parses to 0 get their name wrapped in a sysRed span;
                // name, UID, last entry and last IP are all HTML-encoded before output.
                if (Function.IntParse(dr["usr_Verify"]) == 0) { style += "sysRed"; }
                tempItems.Add(Elements.Href("javascript:System.User.Edit(" + dr["usr_ID"].ToString() + ");", (style != string.Empty) ? "<span class=\"" + style + "\">" + Function.HTMLEncode(dr["usr_Name"].ToString()) + "</span>" : Function.HTMLEncode(dr["usr_Name"].ToString()), Function.HTMLEncode(dr["usr_Name"].ToString()), false) + " (" + Function.HTMLEncode(dr["usr_UID"].ToString()) + ", " + Function.HTMLEncode(dr["usr_LastEnter"].ToString()) + ", " + Function.HTMLEncode(dr["usr_LastIP"].ToString()) + ")");
            }
            // The trailing empty caption pairs with the button row, keeping both lists the same
            // length.
            tempCaption.Add(string.Empty);
            tempItems.Add(Elements.Button(string.Empty, string.Empty, lang["ButtonReverse"].ToString(), "javascript:System.SelectAll(this.form);") + Elements.Button(string.Empty, string.Empty, lang["ButtonDelete"].ToString(), "javascript:System.User.Delete(System.Get.CheckBoxValue('sysUserItemCheckBox'));") + Elements.Button(string.Empty, "reset", lang["ButtonReset"].ToString(), string.Empty));

            // The pager appended below is given the total user count, the current page, the page
            // size and a script link with a {P} placeholder for the page number.
            string outString = Elements.Caption(lang["ControlUser"].ToString());
            outString += Elements.Body(string.Empty, string.Empty, string.Empty, "post", tempCaption, tempItems, lang["ErrorArray"].ToString());

            // 获取数据条数并显示分页
            outString += Function.GetPages(Function.IntParse(db.ExecuteScalar("SELECT COUNT(*) FROM [" + Core.T_User + "]")), pageIndex, pageSize, "javascript:System.User.SelectPage('{P}');");

            // 返回值
            return outString;
        }
    }
}
