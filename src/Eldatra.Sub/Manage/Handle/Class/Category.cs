/*
 * Admin handler for blog categories: Display routes on the Mode query value to LotMove or to List,
 * and List reads Job to save, add or delete categories or just show the list. The field names
 * built by listCode and the LotMove form are the names List and LotMove read back from the post.
 * Edits are gathered into one SQL batch that runs only when CheckCategory reports no error, and
 * changes are followed by the statistics SQL from Core. Results are wrapped by XML.HandleBody as a
 * message plus page content.
 */
using System;
using System.Collections;
using System.Data;
using System.Text.RegularExpressions;
using Eldatra.Basic;
using Eldatra.Basic.Provider;
using Eldatra.Sub.Global.Control;

namespace Eldatra.Sub.Manage.Handle.Class {
    /// <summary>
    /// Raldabex 分类管理
    /// </summary>
    public static class Category {
        /// <summary>
        /// 分类处理
        /// </summary>
        public static string Display(MyLanguageHashtable lang, MyDatabase db) {
            string result = string.Empty;
            switch (Function.GET("Mode")) {
                case "LotMove":
                    result = LotMove(lang, db);
                    break;
                default:
                    result = List(lang, db);
                    break;
            }
            // Any request carrying a Job clears cache entries matching this pattern, even when the
            // job failed, so front-end lists and statistics are rebuilt from the database.
            if (Function.GET("Job") != string.Empty) { MyCache.RemoveByPattern(@"(Append_Categorys|Append_HotArticles|Feed_Articles|This_Article(.*)|System_Statistics_(.*))"); }
            return result;
        }

        /// <summary>
        /// 分类列表：保存、添加、删除
        /// </summary>
        private static string List(MyLanguageHashtable lang, MyDatabase db) {
            string result = string.Empty;
            switch (Function.GET("Job")) {
                case "Post":
                    try {
                        string[] _ids = Function.POSTValues("sysCategoryItemCheckBox");
                        string[] _names = Function.POSTValues("sysCategoryName");
                        string[] _labels = Function.POSTValues("sysCategoryLabel");
                        string[] _sortings = Function.POSTValues("sysCategorySorting");
                        string _nameAdd = Function.POST("sysCategoryName_Add");
                        string _labelAdd = Function.POST("sysCategoryLabel_Add");
                        string _error = string.Empty;
                        string _sql = string.Empty;
                        ArrayList _allLabels = new ArrayList();
                        // The four arrays are paired by index and the loop stops at the shortest,
                        // so rows beyond a field that came up short are dropped.
                        for (int i = 0; i < _ids.Length && i < _names.Length && i < _labels.Length && i < _sortings.Length; i++) {
                            // Rows whose id parses to 0, empty or not a number, are skipped.
                            if (Function.IntParse(_ids[i]) == 0) { continue; }
                            // Errors from every row pile up; _allLabels is shared so a label used
                            // twice in one submission is rejected.
                            _error += CheckCategory(lang, _names[i], _labels[i], _allLabels);
                            // Text goes through SQLiteEncode inside quotes and numbers through
                            // IntParse, so each statement is built from quoted text and plain
                            // integers.
                            _sql += "UPDATE [" + Core.T_Category + "] SET [cate_Name] = '" + Function.SQLiteEncode(_names[i]) + "', [cate_Label] = '" + Function.SQLiteEncode(_labels[i]) + "', [cate_Sorting] = " + Function.IntParse(_sortings[i]) + " WHERE [cate_ID] = " + Function.IntParse(_ids[i]) + ";";
                        }
                        // A new category is added only when its name field is filled; its label is
                        // checked against the labels of the rows above.
                        if (_nameAdd != string.Empty) {
                            _error += CheckCategory(lang, _nameAdd, _labelAdd, _allLabels);
                            _sql += "INSERT INTO [" + Core.T_Category + "] ([cate_Name], [cate_Label], [cate_Sorting], [cate_ArticleCount]) VALUES ('" + Function.SQLiteEncode(_nameAdd) + "', '" + Function.SQLiteEncode(_labelAdd) + "', " + Function.IntParse(Function.POST("sysCategorySorting_Add")) + ", 0);";
                        }
                        // One failing check stops the whole batch, updates included.
                        if (_error != string.Empty) {
                            result += XML.HandleBody(_error, string.Empty);
                        } else {
                            // Updates, the insert and the statistics SQL reach the database in a
                            // single call.
                            db.ExecuteNonQuery(_sql + Core.GetStatisticsSQL);
                            result += XML.HandleBody(lang["SuccessCategorySave"].ToString(), listCode(lang, db));
                        }
                    } catch (Exception e) {
                        result += XML.HandleBody(e.Message, string.Empty);
                    }
                    break;
                case "Delete":
                    try {
                        ArrayList _ids = new ArrayList();
                        // POST joins the checked boxes with commas, so splitting recovers them;
                        // each goes through IntParse, e.g. '3,x,7' becomes '3,0,7', and an empty
                        // post becomes '0'.
                        foreach (string _id in Function.POST("sysCategoryItemCheckBox").Split(',')) { _ids.Add(Function.IntParse(_id).ToString()); }
                        /*
                         只删除没有文章的分类，有文章的分类需先转移文章
                         */
                        int _rows = db.ExecuteNonQuery("DELETE FROM [" + Core.T_Category + "] WHERE [cate_ID] IN (" + string.Join(",", (string[])_ids.ToArray(typeof(string))) + ") AND (SELECT COUNT(*) FROM [" + Core.T_Article + "] WHERE [art_CategoryID] = [cate_ID]) = 0;");
                        // Statistics are recomputed after the delete even when no row was removed.
                        db.ExecuteNonQuery(Core.GetStatisticsSQL);
                        // _rows counts only categories actually deleted, not those kept because
                        // they still hold articles.
                        result += XML.HandleBody(string.Format(lang["SuccessCategoryDelete"].ToString(), _rows), listCode(lang, db));
                    } catch (Exception e) {
                        result += XML.HandleBody(e.Message, string.Empty);
                    }
                    break;
                default:
                    // Without a Job only the list is shown, with no message.
                    result += XML.HandleBody(string.Empty, listCode(lang, db));
                    break;
            }
            return result;
        }

        /// <summary>
        /// 检查分类名称与标签，返回错误信息
        /// </summary>
        private static string CheckCategory(MyLanguageHashtable lang, string name, string label, ArrayList labels) {
            // The name must be 1 to 50 characters, the input's maxlength; the name is checked
            // before the label and only the first error is returned.
            if (name.Length < 1 || name.Length > 50) { return lang["FailureCategoryName"].ToString(); }
            // An empty label skips the checks, so any number of categories may lack one; a
            // non-empty label must match Core.LabelRegular and not repeat within this submission.
            if (label != string.Empty && (!Regex.IsMatch(label, Core.LabelRegular) || labels.Contains(label))) { return lang["FailureCategoryLabel"].ToString(); }
            // Empty labels are recorded too but never compared, since the check above skips them.
            labels.Add(label);
            return string.Empty;
        }

        /// <summary>
        /// 构造列表界面
        /// </summary>
        private static string listCode(MyLanguageHashtable lang, MyDatabase db) {
            // _name and _value are parallel: one row per category ordered by cate_Sorting, then
            // the add row, then a row with an empty caption holding the buttons.
            ArrayList _name = new ArrayList();
            ArrayList _value = new ArrayList();
            foreach (DataRow _r in db.GetDS(@"SELECT * FROM [" + Core.T_Category + @"] ORDER BY [cate_Sorting] ASC", Core.T_Category).Tables[Core.T_Category].Rows) {
                // Each checkbox carries the category id, which List reads back from
                // sysCategoryItemCheckBox.
                _name.Add(Elements.CheckBox(@"sysCategoryItemCheckBox_" + _r["cate_ID"], @"sysCategoryItemCheckBox", _r["cate_ID"].ToString(), string.Empty, false, false, string.Empty));
                // Stored names and labels are HTML-encoded before going into the input values.
                _value.Add(Elements.Input(@"text", @"sysCategoryName", Function.HTMLEncode(_r["cate_Name"].ToString()), 20, 50, string.Empty)
                    + Elements.Input(@"text", @"sysCategoryLabel", Function.HTMLEncode(_r["cate_Label"].ToString()), 20, 255, string.Empty)
                    + Elements.Input(@"text", @"sysCategorySorting", _r["cate_Sorting"].ToString(), 5, 10, string.Empty)
                    + string.Format(lang["CategoryArticleCount"].ToString(), _r["cate_ArticleCount"]));
            }
            _name.Add(lang["CategoryAdd"].ToString());
            _name.Add(string.Empty);
            _value.Add(Elements.Input(@"text", @"sysCategoryName_Add", string.Empty, 20, 50, string.Empty)
                + Elements.Input(@"text", @"sysCategoryLabel_Add", string.Empty, 20, 255, string.Empty)
                + Elements.Input(@"text", @"sysCategorySorting_Add", "0", 5, 10, string.Empty) + lang["IntroCategory"].ToString());
            _value.Add(Elements.Button(string.Empty, string.Empty, lang["ButtonReverse"].ToString(), @"javascript:System.SelectAll(this.form);")
                + Elements.Button(string.Empty, string.Empty, lang["ButtonSave"].ToString(), @"javascript:System.Category.Post(System.Get.Values('sysCategoryItemCheckBox', false), System.Get.Values('sysCategoryName', false), System.Get.Values('sysCategoryLabel', false), System.Get.Values('sysCategorySorting', false), this.form.sysCategoryName_Add.value, this.form.sysCategoryLabel_Add.value, this.form.sysCategorySorting_Add.value);")
                + Elements.Button(string.Empty, string.Empty, lang["ButtonDelete"].ToString(), @"javascript:System.Category.Delete(System.Get.CheckBoxValue('sysCategoryItemCheckBox'));")
                + Elements.Button(string.Empty, @"reset", lang["ButtonReset"].ToString(), string.Empty));
            string result = Elements.Caption(lang["SetCategory"].ToString());
            result += Elements.Body(string.Empty, string.Empty, string.Empty, "post", _name, _value, lang["ErrorArray"].ToString());
            return result;
        }

        /// <summary>
        /// 把一个分类的全部文章转移到另一个分类
        /// </summary>
        private static string LotMove(MyLanguageHashtable lang, MyDatabase db) {
            string result = string.Empty;
            if (Function.GET("Job") == "Post") {
                try {
                    int _from = Function.IntParse(Function.POST("sysCategoryFrom"));
                    int _to = Function.IntParse(Function.POST("sysCategoryTo"));
                    // Moving is refused when source and target are equal or the target id does not
                    // exist; the source is not checked, so an unknown source just moves 0
                    // articles.
                    if (_from == _to || Function.IntParse(db.ExecuteScalar("SELECT COUNT(*) FROM [" + Core.T_Category + "] WHERE [cate_ID] = " + _to)) == 0) {
                        result += XML.HandleBody(lang["FailureMoveLot"].ToString(), string.Empty);
                    } else {
                        // Counted before the update so the message can report how many articles
                        // move.
                        int _rows = Function.IntParse(db.ExecuteScalar("SELECT COUNT(*) FROM [" + Core.T_Article + "] WHERE [art_CategoryID] = " + _from));
                        string _sql = "UPDATE [" + Core.T_Article + "] SET [art_CategoryID] = " + _to + " WHERE [art_CategoryID] = " + _from + ";";
                        // Both categories get cate_ArticleCount recomputed from the article table
                        // after the move.
                        _sql += "UPDATE [" + Core.T_Category + "] SET [cate_ArticleCount] = (SELECT COUNT(*) FROM [" + Core.T_Article + "] WHERE [art_CategoryID] = [cate_ID]) WHERE [cate_ID] IN (" + _from + ", " + _to + ");";
                        db.ExecuteNonQuery(_sql);
                        result += XML.HandleBody(string.Format(lang["SuccessMoveLot"].ToString(), _rows), string.Empty);
                    }
                } catch (Exception e) {
                    result += XML.HandleBody(e.Message, string.Empty);
                }
            } else {
                ArrayList _ids = new ArrayList();
                ArrayList _captions = new ArrayList();
                // Without Job=Post the same category rows fill both drop-downs, each caption
                // showing the name and its article count.
                foreach (DataRow _r in db.GetDS(@"SELECT * FROM [" + Core.T_Category + @"] ORDER BY [cate_Sorting] ASC", Core.T_Category).Tables[Core.T_Category].Rows) {
                    _ids.Add(_r["cate_ID"].ToString());
                    _captions.Add(Function.HTMLEncode(_r["cate_Name"].ToString()) + " (" + _r["cate_ArticleCount"] + ")");
                }
                ArrayList _name = new ArrayList();
                _name.Add(lang["MoveLotFrom"].ToString());
                _name.Add(lang["MoveLotTo"].ToString());
                _name.Add(string.Empty);
                ArrayList _value = new ArrayList();
                _value.Add(Elements.Select("sysCategoryFrom", 0, _ids, _captions, string.Empty, string.Empty));
                _value.Add(Elements.Select("sysCategoryTo", 0, _ids, _captions, string.Empty, string.Empty));
                _value.Add(Elements.Button(string.Empty, string.Empty, lang["ButtonSubmit"].ToString(), @"javascript:System.Category.LotMove(this.form.sysCategoryFrom.value, this.form.sysCategoryTo.value);"));
                result += XML.HandleBody(string.Empty, Elements.Caption(lang["MoveLot"].ToString()) + Elements.Body(string.Empty, string.Empty, string.Empty, "post", _name, _value, lang["ErrorArray"].ToString()));
            }
            return result;
        }
    }
}
