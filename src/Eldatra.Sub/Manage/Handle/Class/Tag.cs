/*
 * Shows and edits the tag list in the management area. Display builds the page through List and,
 * when any Job is given, then clears cached tag and statistics entries. In List, "Post" renames
 * checked tags and inserts a new one through TagOperate, "Delete" removes checked tags, and both
 * then rebuild the list through listCode; any exception becomes the returned message instead.
 * listCode pages tags twenty at a time, most-used first, and emits parallel name and value lists
 * for the form.
 */
using System;
using System.Collections;
using System.Data;
using Eldatra.Basic;
using Eldatra.Basic.Provider;

namespace Eldatra.Sub.Manage.Handle.Class {
    /// <summary>
    /// Raldabex 标签管理
    /// </summary>
    public static class Tag {
        /// <summary>
        /// 标签处理
        /// </summary>
        public static string Display(MyLanguageHashtable lang, MyDatabase db) {
            string result = string.Empty;
            result = List(lang, Function.IntParse(Function.GET("Page")), db);
            // This runs after List for every non-empty Job, unknown values included; the regex
            // removes Append_Tags, This_Tags and every System_Statistics_ key.
            if (Function.GET("Job") != string.Empty) { MyCache.RemoveByPattern(@"(Append_Tags|This_Tags|System_Statistics_(.*))"); }
            return result;
        }
        /// <summary>
        /// 标签列表
        /// </summary>
        private static string List(MyLanguageHashtable lang, int page, MyDatabase db) {
            string result = string.Empty;
            string[] _postTagCheckBox;
            string[] _postTagName;
            string _postTagName_Add;
            switch (Function.GET("Job")) {
                case "Post":
                    try {
                        // Checkbox values are each tag's current name, so Update gets old names
                        // alongside the edited names from every sysTagName input in page order.
                        // Split on an empty post still yields one empty entry, so the Length check
                        // passes.
                        _postTagCheckBox = Function.POST("sysTagItemCheckBox").Split(',');
                        _postTagName = Function.POST("sysTagName").Split(',');
                        _postTagName_Add = Function.POST("sysTagName_Add");
                        /*
                         首先更新标签
                         */
                        if (_postTagCheckBox.Length > 0) { TagOperate.Update(_postTagCheckBox, _postTagName, db); }
                        /*
                         再更新添加的标签
                         */
                        if (_postTagName_Add != string.Empty) { TagOperate.Insert(_postTagName_Add, db); }
                        // On success the message and a freshly built list go back together, so the
                        // page shows the saved state.
                        result += Eldatra.Sub.Global.Control.XML.HandleBody(lang["SuccessTagSave"].ToString(), listCode(lang, page, db));
                    } catch (Exception e) {
                        // A failure in Update, Insert or listCode ends up here, and only the
                        // exception text is returned, with no list body.
                        result += Eldatra.Sub.Global.Control.XML.HandleBody(e.Message, string.Empty);
                    }
                    break;
                case "Delete":
                    try {
                        _postTagCheckBox = Function.POST("sysTagItemCheckBox").Split(',');
                        if (_postTagCheckBox.Length > 0) { TagOperate.Delete(_postTagCheckBox, db); }
                        result += Eldatra.Sub.Global.Control.XML.HandleBody(lang["SuccessTagDelete"].ToString(), listCode(lang, page, db));
                    } catch (Exception e) {
                        result += Eldatra.Sub.Global.Control.XML.HandleBody(e.Message, string.Empty);
                    }
                    break;
                default:
                    result += Eldatra.Sub.Global.Control.XML.HandleBody(string.Empty, listCode(lang, page, db));
                    break;
            }
            return result;
        }

        /// <summary>
        /// 构造界面
        /// </summary>
        private static string listCode(MyLanguageHashtable lang, int page, MyDatabase db) {
            int _nowPage = 0;
            try { _nowPage = page; } catch { _nowPage = 1; }
            // Page numbers below 1, such as 0 or negatives, are clamped to 1; page 3 gives
            // _SelectStart = (3 - 1) * 20 = 40.
            if (_nowPage < 1) { _nowPage = 1; }
            int CTagListNumber = 20;
            int _SelectStart = (_nowPage - 1) * CTagListNumber;
            int _Count = 0;
            ArrayList _name = new ArrayList();
            ArrayList _value = new ArrayList();
            string _Where = string.Empty;
            if (_Where != string.Empty) { _Where = " WHERE" + _Where; }
            // GetDS takes the start offset and row count, so each call loads at most 20 tags,
            // highest tag_ArticleCount first.
            foreach (DataRow _r in db.GetDS(@"SELECT * FROM [" + Core.T_Tag + @"]" + _Where + @" ORDER BY [tag_ArticleCount] DESC", _SelectStart, CTagListNumber, Core.T_Tag).Tables[Core.T_Tag].Rows) {
                _Count++;
                // _Count numbers the checkbox IDs from 1, while every checkbox shares the name
                // sysTagItemCheckBox so the client can collect them as one list.
                _name.Add(Eldatra.Sub.Global.Control.Elements.CheckBox(@"sysTagItemCheckBox_" + _Count, @"sysTagItemCheckBox",Function.HTMLEncode(_r["tag_Name"].ToString()), string.Empty, false, false, string.Empty));
                _value.Add(Eldatra.Sub.Global.Control.Elements.Input(@"text", @"sysTagName", Function.HTMLEncode(_r["tag_Name"].ToString()), 20, 255, string.Empty) + string.Format(lang["TagArticleCount"].ToString(), _r["tag_ArticleCount"]));
            }
            // The add row and the button row go after the tag rows, so _name and _value stay the
            // same length.
            _name.Add(lang["TagAdd"].ToString());
            _name.Add(string.Empty);
            _value.Add(Eldatra.Sub.Global.Control.Elements.Input(@"text", @"sysTagName_Add", string.Empty, 20, 255, string.Empty));
            _value.Add(Eldatra.Sub.Global.Control.Elements.Button(string.Empty, string.Empty, lang["ButtonReverse"].ToString(), @"javascript:System.SelectAll(this.form);") + Eldatra.Sub.Global.Control.Elements.Button(string.Empty, string.Empty, lang["ButtonSave"].ToString(), @"javascript:System.Tag.Post(System.Get.ListValue('sysTagItemCheckBox'), System.Get.ListValue('sysTagName'), this.form.sysTagName_Add.value);") + Eldatra.Sub.Global.Control.Elements.Button(string.Empty, string.Empty, lang["ButtonDelete"].ToString(), @"javascript:System.Tag.Delete(System.Get.CheckBoxValue('sysTagItemCheckBox'));") + Eldatra.Sub.Global.Control.Elements.Button(string.Empty, @"reset", lang["ButtonReset"].ToString(), string.Empty));
            string result = Eldatra.Sub.Global.Control.Elements.Caption(lang["ControlTag"].ToString());
            result += Eldatra.Sub.Global.Control.Elements.Body(string.Empty, string.Empty, string.Empty, "post", _name, _value, lang["ErrorArray"].ToString());
            // The pager is given the full tag count and 20 per page; its link calls
            // System.Tag.SelectPage with the {P} placeholder.
            result += Function.GetPages(Function.IntParse(db.ExecuteScalar(@"SELECT COUNT(*) FROM [" + Core.T_Tag + @"]" + _Where)), _nowPage, CTagListNumber, @"javascript:System.Tag.SelectPage('{P}');");
            return result;
        }
    }
}
