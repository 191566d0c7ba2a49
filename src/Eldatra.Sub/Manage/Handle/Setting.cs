/*
 * Serves the site-settings pages of the admin area, returning XML replies built by
 * Global.Control.XML.HandleBody. Display reads the "Mode" query value and hands the request to one
 * of six private handlers. Five of them work in two phases keyed by the "Job" query value. Without
 * "Post" they read the current values through Core.GetSetting and build a labelled form whose save
 * button calls a client-side script. With "Post" they take the submitted fields and rewrite the
 * matching settings rows in one batch of DELETE/INSERT statements. The Database handler instead
 * dispatches on Job to clear the cache, recount statistics, copy the database file or run posted
 * SQL, and Display evicts cached settings and statistics after any request that carries a Job.
 */
using System;
using System.Web;
using System.Collections;
using Eldatra.Basic;
using Eldatra.Basic.Provider;
namespace Eldatra.Sub.Manage.Handle
{
    /// <summary>
    /// Static and without fields, so nothing carries over between calls except what the handlers
    /// write to the database or the cache.
    /// </summary>
    public static class Setting
    {
        /// <summary>
        /// 呈现系统设置
        /// </summary>
        /// <returns>系统设置XML</returns>
        public static string Display(MyLanguageHashtable lang, MyDatabase db)
        {
            // Starts empty and is replaced by exactly one handler's result; each handler also
            // starts from string.Empty and only appends, so the reply is never null.
            string xml = string.Empty;
            // Mode is matched exactly and case-sensitively, so any other value, an empty one
            // included, shows the basic settings page. Example: Mode=spam in lower case falls
            // through to Basic.
            switch (Function.GET("Mode"))
            {
                case "Parameter":
                    xml = Parameter(lang, db);
                    break;
                case "Plus":
                    xml = PlusParameter(lang, db);
                    break;
                case "Spam":
                    xml = Spam(lang, db);
                    break;
                case "Database":
                    xml = Database(lang, db);
                    break;
                case "Mail":
                    xml = Mail(lang, db);
                    break;
                default:
                    xml = Basic(lang, db);
                    break;
            }
            // Runs after the handler for any non-empty Job, not only "Post". A failed save, a
            // cache clear, a recount, a backup or an SQL run all evict cached entries too, as does
            // a Basic request with some other Job value. A plain form request with no Job leaves
            // the cache alone.
            if (Function.GET("Job") != string.Empty)
            {
                // Evicts cache keys matching any of the four alternatives in the pattern, so later
                // reads do not see setting or statistics values cached before this request.
                MyCache.RemoveByPattern(@"(System_Setting_(.*)|System_Statistics_(.*)|This_(.*)|Append_(.*))");
            }
            return xml;
        }
        /// <summary>
        /// 基本设置
        /// </summary>
        /// <returns>基本设置XML</returns>
        private static string Basic(MyLanguageHashtable lang, MyDatabase db)
        {
            // Each handler builds its reply by appending to this string; on every path exactly one
            // HandleBody result is added.
            string xml = string.Empty;
            // Only the exact Job value "Post" saves. Anything else, including no Job, renders the
            // form with the stored values.
            if (Function.GET("Job") == "Post")
            {
                try
                {
                    // Parallel arrays: keys[i] names the settings row written with vals[i], and
                    // vals[i] is read from the form field "sysSetting" + keys[i]. Adding a setting
                    // means extending both arrays at the same index, and also the form rows and
                    // the BasicSave script arguments below.
                    string[] keys = { "Caption", "URL", "ICP", "Intro", "Keywords", "Affiche", "UploadExt" };
                    // Every value here is free text, so each one goes through
                    // Function.SQLiteEncode before being placed between single quotes in the
                    // statements below. The keys are constants and are inserted as written.
                    string[] vals = {
                                        Function.SQLiteEncode(Function.POST("sysSettingCaption")),
                                        Function.SQLiteEncode(Function.POST("sysSettingURL")),
                                        Function.SQLiteEncode(Function.POST("sysSettingICP")),
                                        Function.SQLiteEncode(Function.POST("sysSettingIntro")),
                                        Function.SQLiteEncode(Function.POST("sysSettingKeywords")),
                                        Function.SQLiteEncode(Function.POST("sysSettingAffiche")),
                                        Function.SQLiteEncode(Function.POST("sysSettingUploadExt"))
                                    };
                    // Builds one batch in which each key gets a DELETE of any existing row
                    // followed by an INSERT of the new value. When the batch runs, a key ends with
                    // a single row whether it had none or several before. With the seven keys here
                    // the batch holds 14 statements.
                    string sql = string.Empty;
                    for (int i = 0; i < keys.Length; i++)
                    {
                        sql += "DELETE FROM [" + Core.T_Setting + "] WHERE [set_Key] = '" + keys[i] + "';";
                        sql += "INSERT INTO [" + Core.T_Setting + "] ([set_Key], [set_Value]) VALUES ('" + keys[i] + "', '" + vals[i] + "');";
                    }
                    // The whole batch goes to the database in one ExecuteNonQuery call and its
                    // return value is not used. An exception skips the success message and lands
                    // in the catch below.
                    db.ExecuteNonQuery(sql);
                    // On success the reply carries only the language message and an empty body, so
                    // this request returns no redrawn form.
                    xml += Global.Control.XML.HandleBody(lang["SuccessSaveSetting"].ToString(), string.Empty);
                }
                catch (Exception error)
                {
                    // The exception's message text becomes the reply message in place of the
                    // success text.
                    xml += Global.Control.XML.HandleBody(error.Message, string.Empty);
                }
            }
            else
            {
                // Form branch: reads all current settings once, then fills two lists row by row.
                // datas holds each row's label and listInput its content. Both lists have eight
                // entries here; the last label is empty because that row holds only the buttons.
                // Body receives the lists together, so keep them equal in length and order.
                MyHashtable setting = Core.GetSetting(db);
                ArrayList datas = new ArrayList();
                datas.Add(lang["SiteName"].ToString());
                datas.Add(lang["SiteURL"].ToString());
                datas.Add(lang["SiteICP"].ToString());
                datas.Add(lang["SiteIntro"].ToString());
                datas.Add(lang["SiteKeywords"].ToString());
                datas.Add(lang["SiteAffiche"].ToString());
                datas.Add(lang["SiteUploadExt"].ToString());
                datas.Add(string.Empty);
                ArrayList listInput = new ArrayList();
                // Stored values are turned into strings by ObjectToString and HTML-encoded before
                // going into the input's value. Quotes or angle brackets in a saved caption
                // therefore show as text rather than breaking the markup. Each input is followed
                // by its language help text.
                listInput.Add(Global.Control.Elements.Input("text", "sysSettingCaption", Function.HTMLEncode(Function.ObjectToString(setting["Caption"])), 30, 255, string.Empty) + lang["IntroWebsiteName"].ToString());
                listInput.Add(Global.Control.Elements.Input("text", "sysSettingURL", Function.HTMLEncode(Function.ObjectToString(setting["URL"])), 60, 255, string.Empty) + lang["IntroWebsiteURL"].ToString());
                listInput.Add(Global.Control.Elements.Input("text", "sysSettingICP", Function.HTMLEncode(Function.ObjectToString(setting["ICP"])), 30, 255, string.Empty) + lang["IntroWebsiteICP"].ToString());
                listInput.Add(Global.Control.Elements.Input("text", "sysSettingIntro", Function.HTMLEncode(Function.ObjectToString(setting["Intro"])), 50, 255, string.Empty) + lang["IntroWebsiteExplain"].ToString());
                listInput.Add(Global.Control.Elements.Input("text", "sysSettingKeywords", Function.HTMLEncode(Function.ObjectToString(setting["Keywords"])), 50, 255, string.Empty) + lang["IntroWebsiteKeywords"].ToString());
                // The notice is edited in an Editor element rather than a text input, which is why
                // the save script reads it through System.Get.EditorXHTML instead of .value.
                listInput.Add(Global.Control.Elements.Editor("sysSettingAffiche", Function.HTMLEncode(Function.ObjectToString(setting["Affiche"])), 0, 200, "Simple"));
                listInput.Add(Global.Control.Elements.Input("text", "sysSettingUploadExt", Function.HTMLEncode(Function.ObjectToString(setting["UploadExt"])), 60, 255, string.Empty) + lang["IntroUploadFileExt"].ToString());
                // The save script passes the seven values in the same order as the keys array. The
                // second button is a plain reset that restores the loaded values in the browser.
                listInput.Add(Global.Control.Elements.Button(string.Empty, string.Empty, lang["ButtonSave"].ToString(), "javascript:System.Setting.BasicSave(this.form.sysSettingCaption.value, this.form.sysSettingURL.value, this.form.sysSettingICP.value, this.form.sysSettingIntro.value, this.form.sysSettingKeywords.value, System.Get.EditorXHTML('sysSettingAffiche'), this.form.sysSettingUploadExt.value);") + Global.Control.Elements.Button(string.Empty, "reset", lang["ButtonReset"].ToString(), string.Empty));
                // The caption and form body are concatenated and sent as the reply body with an
                // empty message, the reverse of the save path.
                string table = Global.Control.Elements.Caption(lang["SetBasic"].ToString());
                table += Global.Control.Elements.Body(string.Empty, string.Empty, string.Empty, "post", datas, listInput, lang["ErrorArray"].ToString());
                xml += Global.Control.XML.HandleBody(string.Empty, table);
            }
            return xml;
        }
        /// <summary>
        /// 系统参数
        /// </summary>
        /// <returns>系统参数XML</returns>
        private static string Parameter(MyLanguageHashtable lang, MyDatabase db)
        {
            string xml = string.Empty;
            // Same save/display split as Basic. The saved keys and the shown rows come in
            // different orders, so match them by name, not by position.
            if (Function.GET("Job") == "Post")
            {
                try
                {
                    // Thirteen keys paired by index with vals. Each posted field is "sysSetting" +
                    // key, although four checkboxes on the page use other ids (see the inputs
                    // below).
                    string[] keys = {
                                        "ArticleNum", "CommentNum", "AppendArticleNum", "AppendHotArticleNum", "AppendRandomArticleNum",
                                        "AppendCommentNum", "AppendTagNum", "WMSeat", "BokeCCID", "AutoVerifyComment", "AutoVerifyTrackback",
                                        "SwitchComment", "SwitchTrackback"
                                    };
                    // All these values are integers: each posted field goes through
                    // Function.IntParse and back to text, so what lands in the quoted literal is
                    // always an integer's decimal form.
                    string[] vals = {
                                        Function.IntParse(Function.POST("sysSettingArticleNum")).ToString(),
                                        Function.IntParse(Function.POST("sysSettingCommentNum")).ToString(),
                                        Function.IntParse(Function.POST("sysSettingAppendArticleNum")).ToString(),
                                        Function.IntParse(Function.POST("sysSettingAppendHotArticleNum")).ToString(),
                                        Function.IntParse(Function.POST("sysSettingAppendRandomArticleNum")).ToString(),
                                        Function.IntParse(Function.POST("sysSettingAppendCommentNum")).ToString(),
                                        Function.IntParse(Function.POST("sysSettingAppendTagNum")).ToString(),
                                        Function.IntParse(Function.POST("sysSettingWMSeat")).ToString(),
                                        Function.IntParse(Function.POST("sysSettingBokeCCID")).ToString(),
                                        Function.IntParse(Function.POST("sysSettingAutoVerifyComment")).ToString(),
                                        Function.IntParse(Function.POST("sysSettingAutoVerifyTrackback")).ToString(),
                                        Function.IntParse(Function.POST("sysSettingSwitchComment")).ToString(),
                                        Function.IntParse(Function.POST("sysSettingSwitchTrackback")).ToString()
                                    };
                    // One DELETE/INSERT pair per key, 26 statements for the 13 keys, run in a
                    // single call.
                    string sql = string.Empty;
                    for (int i = 0; i < keys.Length; i++)
                    {
                        sql += "DELETE FROM [" + Core.T_Setting + "] WHERE [set_Key] = '" + keys[i] + "';";
                        sql += "INSERT INTO [" + Core.T_Setting + "] ([set_Key], [set_Value]) VALUES ('" + keys[i] + "', '" + vals[i] + "');";
                    }
                    db.ExecuteNonQuery(sql);
                    // Shares the SuccessSaveParameter message with PlusParameter.
                    xml += Global.Control.XML.HandleBody(lang["SuccessSaveParameter"].ToString(), string.Empty);
                }
                catch (Exception error)
                {
                    xml += Global.Control.XML.HandleBody(error.Message, string.Empty);
                }
            }
            else
            {
                // Fourteen labels match fourteen input rows. WMSeat takes three rows: its own
                // label, then two empty labels for the second and third rows of radio buttons. The
                // empty label after the auto-verify label belongs to the button row.
                MyHashtable setting = Core.GetSetting(db);
                ArrayList datas = new ArrayList();
                datas.Add(lang["ParameterArticleRows"].ToString());
                datas.Add(lang["ParameterCommentRows"].ToString());
                datas.Add(lang["ParameterAppendArticleNum"].ToString());
                datas.Add(lang["ParameterAppendHotArticleNum"].ToString());
                datas.Add(lang["ParameterAppendRandomArticleNum"].ToString());
                datas.Add(lang["ParameterAppendCommentNum"].ToString());
                datas.Add(lang["ParameterAppendTagNum"].ToString());
                datas.Add(lang["ParameterAppendWMSeat"].ToString());
                datas.Add(string.Empty);
                datas.Add(string.Empty);
                datas.Add(lang["ParameterBokeCCID"].ToString());
                datas.Add(lang["ParameterSwitch"].ToString());
                datas.Add(lang["ParameterAutoVerify"].ToString());
                datas.Add(string.Empty);
                ArrayList listInput = new ArrayList();
                // Numeric settings are redisplayed through IntParse, so the field shows the parsed
                // integer rather than the raw stored text.
                listInput.Add(Global.Control.Elements.Input("text", "sysSettingArticleNum", Function.IntParse(setting["ArticleNum"]).ToString(), 10, 255, string.Empty) + lang["IntroParameterArticleRows"].ToString());
                listInput.Add(Global.Control.Elements.Input("text", "sysSettingCommentNum", Function.IntParse(setting["CommentNum"]).ToString(), 10, 255, string.Empty) + lang["IntroParameterCommentNum"].ToString());
                listInput.Add(Global.Control.Elements.Input("text", "sysSettingAppendArticleNum", Function.IntParse(setting["AppendArticleNum"]).ToString(), 10, 255, string.Empty) + lang["IntroParameterAppendArticleNum"].ToString());
                listInput.Add(Global.Control.Elements.Input("text", "sysSettingAppendHotArticleNum", Function.IntParse(setting["AppendHotArticleNum"]).ToString(), 10, 255, string.Empty) + lang["IntroParameterAppendHotArticleNum"].ToString());
                listInput.Add(Global.Control.Elements.Input("text", "sysSettingAppendRandomArticleNum", Function.IntParse(setting["AppendRandomArticleNum"]).ToString(), 10, 255, string.Empty) + lang["IntroParameterAppendRandomArticleNum"].ToString());
                listInput.Add(Global.Control.Elements.Input("text", "sysSettingAppendCommentNum", Function.IntParse(setting["AppendCommentNum"]).ToString(), 10, 255, string.Empty) + lang["IntroParameterAppendCommentNum"].ToString());
                listInput.Add(Global.Control.Elements.Input("text", "sysSettingAppendTagNum", Function.IntParse(setting["AppendTagNum"]).ToString(), 10, 255, string.Empty) + lang["IntroParameterAppendTagNum"].ToString());
                // Nine radio buttons share the name sysSettingWMSeat, three per row, so only one
                // can be chosen. A button is checked when the stored WMSeat equals its value, so a
                // stored value outside 1 to 9, for example 0, leaves none checked.
                listInput.Add(Global.Control.Elements.Radio("sysSettingWMSeat1", "sysSettingWMSeat", "1", lang["ParameterAppendWMSeat1"].ToString(), Function.IntParse(setting["WMSeat"]) == 1, string.Empty) + " " +
                              Global.Control.Elements.Radio("sysSettingWMSeat2", "sysSettingWMSeat", "2", lang["ParameterAppendWMSeat2"].ToString(), Function.IntParse(setting["WMSeat"]) == 2, string.Empty) + " " +
                              Global.Control.Elements.Radio("sysSettingWMSeat3", "sysSettingWMSeat", "3", lang["ParameterAppendWMSeat3"].ToString(), Function.IntParse(setting["WMSeat"]) == 3, string.Empty));
                listInput.Add(Global.Control.Elements.Radio("sysSettingWMSeat4", "sysSettingWMSeat", "4", lang["ParameterAppendWMSeat4"].ToString(), Function.IntParse(setting["WMSeat"]) == 4, string.Empty) + " " +
                              Global.Control.Elements.Radio("sysSettingWMSeat5", "sysSettingWMSeat", "5", lang["ParameterAppendWMSeat5"].ToString(), Function.IntParse(setting["WMSeat"]) == 5, string.Empty) + " " +
                              Global.Control.Elements.Radio("sysSettingWMSeat6", "sysSettingWMSeat", "6", lang["ParameterAppendWMSeat6"].ToString(), Function.IntParse(setting["WMSeat"]) == 6, string.Empty));
                listInput.Add(Global.Control.Elements.Radio("sysSettingWMSeat7", "sysSettingWMSeat", "7", lang["ParameterAppendWMSeat7"].ToString(), Function.IntParse(setting["WMSeat"]) == 7, string.Empty) + " " +
                              Global.Control.Elements.Radio("sysSettingWMSeat8", "sysSettingWMSeat", "8", lang["ParameterAppendWMSeat8"].ToString(), Function.IntParse(setting["WMSeat"]) == 8, string.Empty) + " " +
                              Global.Control.Elements.Radio("sysSettingWMSeat9", "sysSettingWMSeat", "9", lang["ParameterAppendWMSeat9"].ToString(), Function.IntParse(setting["WMSeat"]) == 9, string.Empty));
                // BokeCCID is stored and shown as an integer, like the counts above.
                listInput.Add(Global.Control.Elements.Input("text", "sysSettingBokeCCID", Function.IntParse(setting["BokeCCID"]).ToString(), 10, 255, string.Empty) + lang["IntroParameterBokeCCID"].ToString());
                // These checkboxes use short ids (sysSwitchComment, sysSwitchTB) that differ from
                // the posted field names; the save script links them by argument order. A box is
                // ticked when the stored value is any non-zero number, so 2 shows the same as 1.
                listInput.Add(Global.Control.Elements.CheckBox("sysSwitchComment", "sysSwitchComment", "1", lang["ParameterSwitchComment"].ToString(), Function.IntParse(setting["SwitchComment"]) != 0, false, string.Empty) + " " +
                              Global.Control.Elements.CheckBox("sysSwitchTB", "sysSwitchTB", "1", lang["ParameterSwitchTrackback"].ToString(), Function.IntParse(setting["SwitchTrackback"]) != 0, false, string.Empty));
                // On screen the auto-verify row comes after the switch row, but in the keys array
                // AutoVerifyComment and AutoVerifyTrackback come before SwitchComment and
                // SwitchTrackback.
                listInput.Add(Global.Control.Elements.CheckBox("sysCommentAV", "sysCommentAV", "1", lang["ParameterAutoVerifyComment"].ToString(), Function.IntParse(setting["AutoVerifyComment"]) != 0, false, string.Empty) + " " +
                              Global.Control.Elements.CheckBox("sysTBAV", "sysTBAV", "1", lang["ParameterAutoVerifyTrackback"].ToString(), Function.IntParse(setting["AutoVerifyTrackback"]) != 0, false, string.Empty));
                // The arguments follow the keys array rather than the screen: the two auto-verify
                // checkbox values come before the two switch values. Keep this call and the keys
                // array in step when reordering either one.
                listInput.Add(Global.Control.Elements.Button(string.Empty, string.Empty, lang["ButtonSave"].ToString(), "javascript:System.Setting.ParameterSave(this.form.sysSettingArticleNum.value, this.form.sysSettingCommentNum.value, this.form.sysSettingAppendArticleNum.value, this.form.sysSettingAppendHotArticleNum.value, this.form.sysSettingAppendRandomArticleNum.value, this.form.sysSettingAppendCommentNum.value, this.form.sysSettingAppendTagNum.value, System.Get.RadioValue('sysSettingWMSeat'), this.form.sysSettingBokeCCID.value, System.Get.CheckBoxValue('sysCommentAV'), System.Get.CheckBoxValue('sysTBAV'), System.Get.CheckBoxValue('sysSwitchComment'), System.Get.CheckBoxValue('sysSwitchTB'));") + Global.Control.Elements.Button(string.Empty, "reset", lang["ButtonReset"].ToString(), string.Empty));
                // Uses the same SetParameters caption as the extended parameters page.
                string table = Global.Control.Elements.Caption(lang["SetParameters"].ToString());
                table += Global.Control.Elements.Body(string.Empty, string.Empty, string.Empty, "post", datas, listInput, lang["ErrorArray"].ToString());
                xml += Global.Control.XML.HandleBody(string.Empty, table);
            }
            return xml;
        }
        /// <summary>
        /// 扩展参数
        /// </summary>
        /// <returns>拓展参数XML</returns>
        private static string PlusParameter(MyLanguageHashtable lang, MyDatabase db)
        {
            string xml = string.Empty;
            // Same save/display split; all six values on this page are integers.
            if (Function.GET("Job") == "Post")
            {
                try
                {
                    // Six keys for the photo and board features, each with a switch, an
                    // auto-verify flag and a count, paired by index with vals.
                    string[] keys = { "PlusPhotoSwitch", "PlusPhotoAutoVerify", "PlusPhotoNum", "PlusBoardSwitch", "PlusBoardAutoVerify", "PlusBoardNum" };
                    string[] vals = {
                                        Function.IntParse(Function.POST("sysSettingPlusPhotoSwitch")).ToString(),
                                        Function.IntParse(Function.POST("sysSettingPlusPhotoAutoVerify")).ToString(),
                                        Function.IntParse(Function.POST("sysSettingPlusPhotoNum")).ToString(),
                                        Function.IntParse(Function.POST("sysSettingPlusBoardSwitch")).ToString(),
                                        Function.IntParse(Function.POST("sysSettingPlusBoardAutoVerify")).ToString(),
                                        Function.IntParse(Function.POST("sysSettingPlusBoardNum")).ToString()
                                    };
                    // Twelve statements, a DELETE and an INSERT per key, in one call.
                    string sql = string.Empty;
                    for (int i = 0; i < keys.Length; i++)
                    {
                        sql += "DELETE FROM [" + Core.T_Setting + "] WHERE [set_Key] = '" + keys[i] + "';";
                        sql += "INSERT INTO [" + Core.T_Setting + "] ([set_Key], [set_Value]) VALUES ('" + keys[i] + "', '" + vals[i] + "');";
                    }
                    db.ExecuteNonQuery(sql);
                    xml += Global.Control.XML.HandleBody(lang["SuccessSaveParameter"].ToString(), string.Empty);
                }
                catch (Exception error)
                {
                    xml += Global.Control.XML.HandleBody(error.Message, string.Empty);
                }
            }
            else
            {
                // Six labels for six rows. PlusParameterAutoVerify labels the row holding both
                // auto-verify checkboxes, and the final empty label is the button row.
                MyHashtable setting = Core.GetSetting(db);
                ArrayList datas = new ArrayList();
                datas.Add(lang["PlusParameterPhotoSwitch"].ToString());
                datas.Add(lang["PlusParameterPhotoNum"].ToString());
                datas.Add(lang["PlusParameterBoardSwitch"].ToString());
                datas.Add(lang["PlusParameterBoardNum"].ToString());
                datas.Add(lang["PlusParameterAutoVerify"].ToString());
                datas.Add(string.Empty);
                ArrayList listInput = new ArrayList();
                // Two radio buttons per switch. "0" is checked when the stored value is 0 and "1"
                // when it is any other number, so a stored 5 shows as on. The two buttons are
                // separated by two non-breaking spaces.
                listInput.Add(Global.Control.Elements.Radio("sysSettingPlusPhotoSwitch0", "sysSettingPlusPhotoSwitch", "0", lang["PlusParameterPhotoSwitchFalse"].ToString(), Function.IntParse(setting["PlusPhotoSwitch"]) == 0, string.Empty) + "&nbsp;&nbsp;" + Global.Control.Elements.Radio("sysSettingPlusPhotoSwitch1", "sysSettingPlusPhotoSwitch", "1", lang["PlusParameterPhotoSwitchTrue"].ToString(), Function.IntParse(setting["PlusPhotoSwitch"]) != 0, string.Empty));
                listInput.Add(Global.Control.Elements.Input("text", "sysSettingPlusPhotoNum", Function.IntParse(setting["PlusPhotoNum"]).ToString(), 10, 255, string.Empty) + lang["IntroPlusParameterPhotoNum"].ToString());
                listInput.Add(Global.Control.Elements.Radio("sysSettingPlusBoardSwitch0", "sysSettingPlusBoardSwitch", "0", lang["PlusParameterBoardSwitchFalse"].ToString(), Function.IntParse(setting["PlusBoardSwitch"]) == 0, string.Empty) + "&nbsp;&nbsp;" + Global.Control.Elements.Radio("sysSettingPlusBoardSwitch1", "sysSettingPlusBoardSwitch", "1", lang["PlusParameterBoardSwitchTrue"].ToString(), Function.IntParse(setting["PlusBoardSwitch"]) != 0, string.Empty));
                listInput.Add(Global.Control.Elements.Input("text", "sysSettingPlusBoardNum", Function.IntParse(setting["PlusBoardNum"]).ToString(), 10, 255, string.Empty) + lang["IntroPlusParameterBoardNum"].ToString());
                // Unlike the switches, the auto-verify flags are checkboxes with value "1", ticked
                // when the stored number is non-zero.
                listInput.Add(Global.Control.Elements.CheckBox("sysSettingPlusPhotoAutoVerify", "sysSettingPlusPhotoAutoVerify", "1", lang["PlusParameterAutoVerifyPhoto"].ToString(), Function.IntParse(setting["PlusPhotoAutoVerify"]) != 0, false, string.Empty) + " " +
                              Global.Control.Elements.CheckBox("sysSettingPlusBoardAutoVerify", "sysSettingPlusBoardAutoVerify", "1", lang["PlusParameterAutoVerifyBoard"].ToString(), Function.IntParse(setting["PlusBoardAutoVerify"]) != 0, false, string.Empty));
                // The script sends photo switch, photo count, board switch, board count, then both
                // auto-verify flags. The keys array instead lists switch, auto-verify and count
                // for each feature, so match arguments to keys by name.
                listInput.Add(Global.Control.Elements.Button(string.Empty, string.Empty, lang["ButtonSave"].ToString(), "javascript:System.Setting.PlusParameterSave(System.Get.RadioValue('sysSettingPlusPhotoSwitch'), this.form.sysSettingPlusPhotoNum.value, System.Get.RadioValue('sysSettingPlusBoardSwitch'), this.form.sysSettingPlusBoardNum.value, System.Get.CheckBoxValue('sysSettingPlusPhotoAutoVerify'), System.Get.CheckBoxValue('sysSettingPlusBoardAutoVerify'));") + Global.Control.Elements.Button(string.Empty, "reset", lang["ButtonReset"].ToString(), string.Empty));
                string table = Global.Control.Elements.Caption(lang["SetParameters"].ToString());
                table += Global.Control.Elements.Body(string.Empty, string.Empty, string.Empty, "post", datas, listInput, lang["ErrorArray"].ToString());
                xml += Global.Control.XML.HandleBody(string.Empty, table);
            }
            return xml;
        }
        /// <summary>
        /// 垃圾信息过滤
        /// </summary>
        /// <returns>垃圾信息过滤XML</returns>
        private static string Spam(MyLanguageHashtable lang, MyDatabase db)
        {
            string xml = string.Empty;
            // Same save/display split, for the single Filter setting.
            if (Function.GET("Job") == "Post")
            {
                try
                {
                    // With one key, the loop below emits one DELETE and one INSERT in the same
                    // shape as the other handlers.
                    string[] keys = { "Filter" };
                    // The filter is free text and goes through SQLiteEncode like the Basic values.
                    string[] vals = { Function.SQLiteEncode(Function.POST("sysSettingFilter")) };
                    string sql = string.Empty;
                    for (int i = 0; i < keys.Length; i++)
                    {
                        sql += "DELETE FROM [" + Core.T_Setting + "] WHERE [set_Key] = '" + keys[i] + "';";
                        sql += "INSERT INTO [" + Core.T_Setting + "] ([set_Key], [set_Value]) VALUES ('" + keys[i] + "', '" + vals[i] + "');";
                    }
                    db.ExecuteNonQuery(sql);
                    // Reports with the same SuccessSaveSetting message as the basic page.
                    xml += Global.Control.XML.HandleBody(lang["SuccessSaveSetting"].ToString(), string.Empty);
                }
                catch (Exception error)
                {
                    xml += Global.Control.XML.HandleBody(error.Message, string.Empty);
                }
            }
            else
            {
                // Three rows: an explanation row whose content is plain language text rather than
                // an input, the textarea row, and the button row.
                MyHashtable setting = Core.GetSetting(db);
                ArrayList datas = new ArrayList();
                datas.Add(lang["SpamFilterIntro"].ToString());
                datas.Add(lang["SpamFilterContent"].ToString());
                datas.Add(string.Empty);
                ArrayList listInput = new ArrayList();
                listInput.Add(lang["SpamFilterIntroContent"].ToString());
                // The stored filter is HTML-encoded into the textarea so its text appears exactly
                // as saved.
                listInput.Add(Global.Control.Elements.Textarea("sysSettingFilter", Function.HTMLEncode(Function.ObjectToString(setting["Filter"])), 80, 20, string.Empty));
                listInput.Add(Global.Control.Elements.Button(string.Empty, string.Empty, lang["ButtonSave"].ToString(), "javascript:System.Setting.SpamSave(this.form.sysSettingFilter.value);") + Global.Control.Elements.Button(string.Empty, "reset", lang["ButtonReset"].ToString(), string.Empty));
                string table = Global.Control.Elements.Caption(lang["SpamFilter"].ToString());
                table += Global.Control.Elements.Body(string.Empty, string.Empty, string.Empty, "post", datas, listInput, lang["ErrorArray"].ToString());
                xml += Global.Control.XML.HandleBody(string.Empty, table);
            }
            return xml;
        }
        /// <summary>
        /// 数据库维护
        /// </summary>
        /// <returns>数据库维护XML</returns>
        private static string Database(MyLanguageHashtable lang, MyDatabase db)
        {
            string xml = string.Empty;
            // Dispatches on Job instead of the Post/display split. Each case performs one
            // maintenance action and the default builds the page of buttons. No settings are read
            // here.
            switch (Function.GET("Job"))
            {
                // Clears the whole cache, not just the keys Display matches. Display then also
                // runs its pattern removal, because Job is non-empty.
                case "CacheClear":
                    try
                    {
                        MyCache.Clear();
                        xml += Global.Control.XML.HandleBody(lang["SuccessCacheClear"].ToString(), string.Empty);
                    }
                    catch (Exception error)
                    {
                        xml += Global.Control.XML.HandleBody(error.Message, string.Empty);
                    }
                    break;
                case "Count":
                    try
                    {
                        // Rebuilds the statistics table. keys and vals are paired by index as
                        // elsewhere, but here the vals are SQL expressions inserted without
                        // quotes, so the database computes each count when the INSERT runs.
                        string[] keys = {
                                            "CategoryCount", "ArticleCount", "CommentCount", "TrackbackCount", "AttachmentCount",
                                            "FellowCount", "PageCount", "TagCount", "UserCount", "VisitCount"
                                        };
                        // Comments and trackbacks share one table and are told apart by cmt_IsTB:
                        // 0 counts as a comment, any other value as a trackback. VisitCount is not
                        // counted from a table. Its current value is read through
                        // Core.GetStatistics before the batch runs and written back as a quoted
                        // integer.
                        string[] vals = {
                                            "(SELECT COUNT(*) FROM [" + Core.T_Category + "])", 
                                            "(SELECT COUNT(*) FROM [" + Core.T_Article + "])", 
                                            "(SELECT COUNT(*) FROM [" + Core.T_Comment + "] WHERE [cmt_IsTB] = 0)", 
                                            "(SELECT COUNT(*) FROM [" + Core.T_Comment + "] WHERE [cmt_IsTB] <> 0)", 
                                            "(SELECT COUNT(*) FROM [" + Core.T_Attach + "])",
                                            "(SELECT COUNT(*) FROM [" + Core.T_Fellow + "])",
                                            "(SELECT COUNT(*) FROM [" + Core.T_Page + "])",
                                            "(SELECT COUNT(*) FROM [" + Core.T_Tag + "])",
                                            "(SELECT COUNT(*) FROM [" + Core.T_User + "])",
                                            "'" + Function.IntParse(Core.GetStatistics(db)["VisitCount"]).ToString() + "'"
                                        };
                        string sql = string.Empty;
                        // Empties the statistics table first, so afterwards it holds exactly these
                        // ten keys and any other statistics rows are gone.
                        sql += "DELETE FROM [" + Core.T_Statistics + "];";
                        for (int i = 0; i < keys.Length; i++)
                        {
                            sql += "INSERT INTO [" + Core.T_Statistics + "] ([stc_Key], [stc_Value]) VALUES ('" + keys[i] + "', " + vals[i] + ");";
                        }
                        // The number ExecuteNonQuery reports for the whole batch is formatted into
                        // the SuccessDatabaseCount text as its first format argument.
                        int count = db.ExecuteNonQuery(sql);
                        xml += Global.Control.XML.HandleBody(string.Format(lang["SuccessDatabaseCount"].ToString(), count), string.Empty);
                    }
                    catch (Exception error)
                    {
                        xml += Global.Control.XML.HandleBody(error.Message, string.Empty);
                    }
                    break;
                case "Backup":
                    // Copies the file named by the DBPath config entry into
                    // Common/Database/Backup. The copy is named after the current date in
                    // yyyy-MM-dd form with a .bak extension, so two backups on one day target the
                    // same file name. The reply depends only on the boolean FileCopy returns.
                    if (Function.FileCopy(Core.GetConfig["DBPath"].ToString(), "Common/Database/Backup/" + DateTime.Now.ToString("yyyy-MM-dd") + ".bak"))
                    {
                        xml += Global.Control.XML.HandleBody(lang["SuccessDatabaseBackup"].ToString(), string.Empty);
                    }
                    else
                    {
                        xml += Global.Control.XML.HandleBody(lang["FailureDatabaseBackup"].ToString(), string.Empty);
                    }
                    break;
                // Runs the text posted in sysDatabaseSQL as given and formats ExecuteNonQuery's
                // result into SuccessSQLExecute. A database error becomes the reply message
                // instead.
                case "SQL":
                    try
                    {
                        string sql = Function.POST("sysDatabaseSQL");
                        xml += Global.Control.XML.HandleBody(string.Format(lang["SuccessSQLExecute"].ToString(), db.ExecuteNonQuery(sql)), string.Empty);
                    }
                    catch (Exception error)
                    {
                        xml += Global.Control.XML.HandleBody(error.Message, string.Empty);
                    }
                    break;
                default:
                    // Maintenance page with five labels for five rows. The SQLExecute label sits
                    // beside the SQL textarea, and the empty final label beside its run button.
                    ArrayList datas = new ArrayList();
                    datas.Add(lang["DatabaseCache"].ToString());
                    datas.Add(lang["DatabaseCount"].ToString());
                    datas.Add(lang["DatabaseBackup"].ToString());
                    datas.Add(lang["SQLExecute"].ToString());
                    datas.Add(string.Empty);
                    ArrayList listInput = new ArrayList();
                    // Each button calls a client-side function by name. Only the SQL run button
                    // passes a value, the textarea's content.
                    listInput.Add(Global.Control.Elements.Button(string.Empty, string.Empty, lang["ButtonCacheClear"].ToString(), "javascript:System.Cache.Clear();"));
                    listInput.Add(Global.Control.Elements.Button(string.Empty, string.Empty, lang["ButtonDatabaseCount"].ToString(), "javascript:System.Database.Count();"));
                    listInput.Add(Global.Control.Elements.Button(string.Empty, string.Empty, lang["ButtonDatabaseBackup"].ToString(), "javascript:System.Database.Backup();") + lang["IntroDatabaseBackup"].ToString());
                    listInput.Add(Global.Control.Elements.Textarea("sysDatabaseSQL", string.Empty, 80, 20, string.Empty));
                    listInput.Add(Global.Control.Elements.Button(string.Empty, string.Empty, lang["ButtonDatabaseSQLExecute"].ToString(), "javascript:System.Database.SQLExecute(this.form.sysDatabaseSQL.value);"));
                    string table = Global.Control.Elements.Caption(lang["ControlDatabase"].ToString());
                    table += Global.Control.Elements.Body(string.Empty, string.Empty, string.Empty, "post", datas, listInput, lang["ErrorArray"].ToString());
                    xml += Global.Control.XML.HandleBody(string.Empty, table);
                    break;
            }
            return xml;
        }
        /// <summary>
        /// 邮件服务
        /// </summary>
        /// <returns>邮件服务XML</returns>
        private static string Mail(MyLanguageHashtable lang, MyDatabase db)
        {
            string xml = string.Empty;
            // Same save/display split, for the mail sender settings.
            if (Function.GET("Job") == "Post")
            {
                try
                {
                    // Five keys paired by index with vals. MailPort is integer-parsed, and the
                    // other four are free text passed through SQLiteEncode.
                    string[] keys = { "MailFrom", "MailHost", "MailPort", "MailUID", "MailPWD" };
                    string[] vals = {
                                        Function.SQLiteEncode(Function.POST("sysSettingMailFrom")),
                                        Function.SQLiteEncode(Function.POST("sysSettingMailHost")),
                                        Function.IntParse(Function.POST("sysSettingMailPort")).ToString(),
                                        Function.SQLiteEncode(Function.POST("sysSettingMailUID")),
                                        Function.SQLiteEncode(Function.POST("sysSettingMailPWD"))
                                    };
                    // Ten statements, a DELETE and an INSERT per key, in one call.
                    string sql = string.Empty;
                    for (int i = 0; i < keys.Length; i++)
                    {
                        sql += "DELETE FROM [" + Core.T_Setting + "] WHERE [set_Key] = '" + keys[i] + "';";
                        sql += "INSERT INTO [" + Core.T_Setting + "] ([set_Key], [set_Value]) VALUES ('" + keys[i] + "', '" + vals[i] + "');";
                    }
                    db.ExecuteNonQuery(sql);
                    // Uses its own SuccessSaveMailService message rather than the shared save
                    // texts.
                    xml += Global.Control.XML.HandleBody(lang["SuccessSaveMailService"].ToString(), string.Empty);
                }
                catch (Exception error)
                {
                    xml += Global.Control.XML.HandleBody(error.Message, string.Empty);
                }
            }
            else
            {
                // Six rows: five settings and the button row.
                MyHashtable setting = Core.GetSetting(db);
                ArrayList datas = new ArrayList();
                datas.Add(lang["MailFrom"].ToString());
                datas.Add(lang["MailHost"].ToString());
                datas.Add(lang["MailPort"].ToString());
                datas.Add(lang["MailUID"].ToString());
                datas.Add(lang["MailPWD"].ToString());
                datas.Add(string.Empty);
                ArrayList listInput = new ArrayList();
                listInput.Add(Global.Control.Elements.Input("text", "sysSettingMailFrom", Function.HTMLEncode(Function.ObjectToString(setting["MailFrom"])), 30, 255, string.Empty) + lang["IntroMailFrom"].ToString());
                listInput.Add(Global.Control.Elements.Input("text", "sysSettingMailHost", Function.HTMLEncode(Function.ObjectToString(setting["MailHost"])), 30, 255, string.Empty) + lang["IntroMailHost"].ToString());
                // The port is redisplayed as a parsed integer, like the numeric parameters.
                listInput.Add(Global.Control.Elements.Input("text", "sysSettingMailPort", Function.IntParse(setting["MailPort"]).ToString(), 5, 255, string.Empty) + lang["IntroMailPort"].ToString());
                listInput.Add(Global.Control.Elements.Input("text", "sysSettingMailUID", Function.HTMLEncode(Function.ObjectToString(setting["MailUID"])), 20, 255, string.Empty) + lang["IntroMailUID"].ToString());
                // Uses the password input type but is prefilled with the stored value,
                // HTML-encoded like the other fields.
                listInput.Add(Global.Control.Elements.Input("password", "sysSettingMailPWD", Function.HTMLEncode(Function.ObjectToString(setting["MailPWD"])), 20, 255, string.Empty) + lang["IntroMailPWD"].ToString());
                // The arguments follow the keys array order: sender, host, port, user, password.
                listInput.Add(Global.Control.Elements.Button(string.Empty, string.Empty, lang["ButtonSave"].ToString(), "javascript:System.Setting.MailSave(this.form.sysSettingMailFrom.value, this.form.sysSettingMailHost.value, this.form.sysSettingMailPort.value, this.form.sysSettingMailUID.value, this.form.sysSettingMailPWD.value);") + Global.Control.Elements.Button(string.Empty, "reset", lang["ButtonReset"].ToString(), string.Empty));
                string table = Global.Control.Elements.Caption(lang["MailService"].ToString());
                table += Global.Control.Elements.Body(string.Empty, string.Empty, string.Empty, "post", datas, listInput, lang["ErrorArray"].ToString());
                xml += Global.Control.XML.HandleBody(string.Empty, table);
            }
            return xml;
        }
    }
}
