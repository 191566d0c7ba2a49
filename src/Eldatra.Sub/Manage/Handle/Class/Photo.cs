/*
 * Serves the photo administration pages, choosing an album form, a photo edit form or the album
 * and photo listing from the "Mode" query value and returning markup wrapped by XML.HandleBody.
 * Album and PhotoPost either render a form or, when "Job" is "Post", save the posted fields and
 * return a fresh listing from listCode. List first runs any action named by "Job" (lock, delete,
 * set cover, delete photos) and then renders listCode. DeletePhoto removes photo files from disk
 * together with their rows. Every request that carries a non-empty "Job" clears the cached album
 * and photo entries after the work is done.
 */
using System;
using System.IO;
using System.Web;
using System.Data;
using System.Collections;
using Eldatra.Basic;
using Eldatra.Basic.Provider;
using Eldatra.Sub.Global.Control;

namespace Eldatra.Sub.Manage.Handle.Class
{
    /// <summary>
    /// Holds no state of its own; each call reads the current request through Function.GET and
    /// Function.POST and works on the MyDatabase it is given.
    /// </summary>
    public static class Photo
    {
        /// <summary>
        /// 显示操作结果
        /// </summary>
        /// <param name="lang">多语言对象</param>
        /// <param name="db">数据库对象</param>
        public static string Display(MyLanguageHashtable lang, MyDatabase db)
        {
            string str = string.Empty;
            // Any Mode other than "Album" or "Edit", including a missing one, falls through to the
            // listing, which reads its album and page from the query string.
            switch (Function.GET("Mode"))
            {
                case "Album"      : str = Album(lang, Function.IntParse(Function.GET("ID")), db);
                                    break;
                case "Edit"       : str = PhotoPost(lang, Function.IntParse(Function.GET("ID")), db);
                                    break;
                default           : str = List(lang, Function.IntParse(Function.GET("AlbumID")), Function.IntParse(Function.GET("Page")), db);
                                    break;
            }
            // This runs after the dispatch whatever its outcome, so even a failed action or a
            // plain form request that carries "Job" drops the cache.
            if (Function.GET("Job") != string.Empty)
            {
                // The pattern matches the "This_Albums" key and any key starting with
                // "This_Photos_", so album and photo lists are rebuilt on their next read.
                MyCache.RemoveByPattern(@"(This_Albums|This_Photos_(.*))");
            }
            return str;
        }

        /// <summary>
        /// 相册操作
        /// </summary>
        /// <param name="lang">多语言对象</param>
        /// <param name="id">相册ID(0代表插入)</param>
        /// <param name="db">数据库对象</param>
        private static string Album(MyLanguageHashtable lang, int id, MyDatabase db)
        {
            MyHashtable ht = new MyHashtable();
            // Asks for at most one row (offset 0, count 1, the same argument shape listCode uses
            // for paging); when nothing matches, such as id 0 for a new album, ht stays empty and
            // the form is built from absent entries.
            DataSet ds = db.GetDS("SELECT * FROM [" + Core.T_Album + "] WHERE [abm_ID] = " + id.ToString(), 0, 1, Core.T_Album);
            foreach (DataRow dr in ds.Tables[Core.T_Album].Rows)
            {
                for (int i = 0; i < ds.Tables[Core.T_Album].Columns.Count; i++)
                {
                    string columnName = ds.Tables[Core.T_Album].Columns[i].ColumnName;
                    // Values are HTML-encoded once here so they can be placed straight into the
                    // input fields below.
                    ht.Add(columnName, Function.HTMLEncode(dr[columnName].ToString()));
                }
            }
            string html = string.Empty;
            // "Post" saves the submitted values; any other Job value, or none, shows the edit form
            // filled from ht.
            if (Function.GET("Job") == "Post")
            {
                try
                {
                    string message = string.Empty;
                    string AlbumName = Function.POST("sysAlbumName");
                    string AlbumIntro = Function.POST("sysAlbumIntro");
                    int AlbumSorting = Function.IntParse(Function.POST("sysAlbumSorting"));
                    int AlbumVerify = Function.IntParse(Function.POST("sysAlbumVerify"));
                    // The name must be 1 to 50 characters long; a failure returns only the message
                    // and writes nothing.
                    if (AlbumName.Length < 1 || AlbumName.Length > 50)
                    {
                        message = lang["FailureAlbumName"].ToString();
                    }
                    if (message != string.Empty)
                    {
                        html += XML.HandleBody(message, string.Empty);
                    }
                    else
                    {
                        string sql = string.Empty;
                        // A non-zero id updates that album, while id 0 inserts a new one stamped
                        // with the current time in abm_Publish.
                        if (id != 0)
                        {
                            sql += "UPDATE [" + Core.T_Album + "] SET [abm_Name] = '" + Function.SQLiteEncode(AlbumName) + "', [abm_Intro] = '" + Function.SQLiteEncode(AlbumIntro) + "', [abm_Sorting] = " + AlbumSorting.ToString() + ", [abm_Verify] = " + AlbumVerify.ToString() + " WHERE [abm_ID] = " + id.ToString() + ";";
                        }
                        else
                        {
                            sql += "INSERT INTO [" + Core.T_Album + "] ([abm_Name], [abm_Intro], [abm_Sorting], [abm_Publish], [abm_Verify]) VALUES ('" + Function.SQLiteEncode(AlbumName) + "', '" + Function.SQLiteEncode(AlbumIntro) + "', " + AlbumSorting.ToString() + ", '" + Function.SQLiteEncode(Function.GetNow()) + "', " + AlbumVerify.ToString() + ");";
                        }
                        // After saving, the listing is rebuilt with album 0 and page 0, which
                        // listCode treats as all photos on page 1.
                        db.ExecuteNonQuery(sql);
                        html += XML.HandleBody(lang["SuccessAlbumSave"].ToString(), listCode(lang, 0, 0, db));
                    }
                }
                catch (Exception e)
                {
                    // Any failure while reading the form or writing the database is reported as
                    // the exception text with no body.
                    html += XML.HandleBody(e.Message, string.Empty);
                }
            }
            else
            {
                // labelArray and inputArray are paired by position, so each label must be added in
                // the same order as its input; the empty label sits beside the button row.
                ArrayList labelArray = new ArrayList();
                ArrayList inputArray = new ArrayList();
                labelArray.Add(lang["AlbumName"].ToString());
                labelArray.Add(lang["AlbumIntro"].ToString());
                labelArray.Add(lang["AlbumSorting"].ToString());
                labelArray.Add(lang["AlbumVerify"].ToString());
                labelArray.Add(string.Empty);
                inputArray.Add(Elements.Input("text", "sysAlbumName", Function.ObjectToString(ht["abm_Name"]), 20, 255, string.Empty)
                      +
                      lang["IntroAlbumName"].ToString());
                inputArray.Add(Elements.Input("text", "sysAlbumIntro", Function.ObjectToString(ht["abm_Intro"]), 60, 255, string.Empty)
                      +
                      lang["IntroAlbumIntro"].ToString());
                inputArray.Add(Elements.Input("text", "sysAlbumSorting", Function.IntParse(ht["abm_Sorting"]).ToString(), 5, 255, string.Empty)
                      +
                      lang["IntroAlbumSorting"].ToString());
                // The two radios share the name sysAlbumVerify, and exactly one is checked: value
                // 0 when abm_Verify is 0 (or missing), value 1 otherwise.
                inputArray.Add(Elements.Radio("sysAlbumVerify0", "sysAlbumVerify", "0", lang["AlbumVerifyFalse"].ToString(), Function.IntParse(ht["abm_Verify"]) == 0, string.Empty)
                      +
                      "&nbsp;&nbsp;"
                      +
                      Elements.Radio("sysAlbumVerify1", "sysAlbumVerify", "1", lang["AlbumVerifyTrue"].ToString(), Function.IntParse(ht["abm_Verify"]) != 0, string.Empty));
                // The save button sends the id and the current field values through the client
                // script rather than a normal form submit, which is how this method is reached
                // again with Job "Post".
                inputArray.Add(Elements.Button(string.Empty, string.Empty, lang["ButtonSave"].ToString(), "javascript:System.Album.Post(" + id.ToString() + ", this.form.sysAlbumName.value, this.form.sysAlbumIntro.value, this.form.sysAlbumSorting.value, System.Get.RadioValue('sysAlbumVerify'));")
                      +
                      Elements.Button(string.Empty, "reset", lang["ButtonReset"].ToString(), string.Empty));
                string htmlCode = Elements.Caption(lang["InsertAlbum"].ToString());
                htmlCode += Elements.Body(string.Empty, string.Empty, string.Empty, "post", labelArray, inputArray, lang["ErrorArray"].ToString());
                html += XML.HandleBody(string.Empty, htmlCode);
            }
            return html;
        }

        /// <summary>
        /// 图片编辑
        /// </summary>
        /// <param name="lang">多语言对象</param>
        /// <param name="id">图片ID</param>
        /// <param name="db">数据库对象</param>
        private static string PhotoPost(MyLanguageHashtable lang, int id, MyDatabase db)
        {
            MyHashtable ht = new MyHashtable();
            // Same single-row load as in Album; an unknown id leaves ht empty.
            DataSet ds = db.GetDS("SELECT * FROM [" + Core.T_Photo + "] WHERE [pht_ID] = " + id.ToString(), 0, 1, Core.T_Photo);
            foreach (DataRow dr in ds.Tables[Core.T_Photo].Rows)
            {
                for (int i = 0; i < ds.Tables[Core.T_Photo].Columns.Count; i++)
                {
                    string columnName = ds.Tables[Core.T_Photo].Columns[i].ColumnName;
                    ht.Add(columnName, Function.HTMLEncode(dr[columnName].ToString()));
                }
            }
            string html = string.Empty;
            if (Function.GET("Job") == "Post")
            {
                try
                {
                    string message = string.Empty;
                    string PhotoName = Function.POST("sysPhotoName");
                    string PhotoIntro = Function.POST("sysPhotoIntro");
                    int PhotoVerify = Function.IntParse(Function.POST("sysPhotoVerify"));
                    // Photo names follow the same 1 to 50 character rule as album names.
                    if (PhotoName.Length < 1 || PhotoName.Length > 50)
                    {
                        message = lang["FailurePhotoName"].ToString();
                    }
                    if (message != string.Empty)
                    {
                        html += XML.HandleBody(message, string.Empty);
                    }
                    else
                    {
                        string sql = string.Empty;
                        // Only an UPDATE is built here; photos are added through the upload
                        // handler, not through this form.
                        if (id != 0)
                        {
                            sql += "UPDATE [" + Core.T_Photo + "] SET [pht_Name] = '" + Function.SQLiteEncode(PhotoName) + "', [pht_Intro] = '" + Function.SQLiteEncode(PhotoIntro) + "', [pht_Verify] = " + PhotoVerify.ToString() + " WHERE [pht_ID] = " + id.ToString() + ";";
                        }
                        db.ExecuteNonQuery(sql);
                        // Like Album, a successful save returns to the full photo list on page 1.
                        html += XML.HandleBody(lang["SuccessPhotoSave"].ToString(), listCode(lang, 0, 0, db));
                    }
                }
                catch (Exception e)
                {
                    html += XML.HandleBody(e.Message, string.Empty);
                }
            }
            else
            {
                ArrayList labelArray = new ArrayList();
                ArrayList inputArray = new ArrayList();
                labelArray.Add(lang["PhotoName"].ToString());
                labelArray.Add(lang["PhotoIntro"].ToString());
                labelArray.Add(lang["PhotoVerify"].ToString());
                labelArray.Add(string.Empty);
                inputArray.Add(Elements.Input("text", "sysPhotoName", Function.ObjectToString(ht["pht_Name"]), 20, 255, string.Empty)
                      +
                      lang["IntroPhotoName"].ToString());
                inputArray.Add(Elements.Input("text", "sysPhotoIntro", Function.ObjectToString(ht["pht_Intro"]), 60, 255, string.Empty)
                      +
                      lang["IntroPhotoIntro"].ToString());
                // The verify radios work like the album ones: "0" is checked only when pht_Verify
                // is 0.
                inputArray.Add(Elements.Radio("sysPhotoVerify0", "sysPhotoVerify", "0", lang["PhotoVerifyFalse"].ToString(), Function.IntParse(ht["pht_Verify"]) == 0, string.Empty)
                      +
                      "&nbsp;&nbsp;"
                      +
                      Elements.Radio("sysPhotoVerify1", "sysPhotoVerify", "1", lang["PhotoVerifyTrue"].ToString(), Function.IntParse(ht["pht_Verify"]) != 0, string.Empty));
                // The id is embedded in the script call so the client posts back to the same
                // photo.
                inputArray.Add(Elements.Button(string.Empty, string.Empty, lang["ButtonSave"].ToString(), "javascript:System.Photo.Post(" + id.ToString() + ", this.form.sysPhotoName.value, this.form.sysPhotoIntro.value, System.Get.RadioValue('sysPhotoVerify'));")
                      +
                      Elements.Button(string.Empty, "reset", lang["ButtonReset"].ToString(), string.Empty));
                string htmlCode = Elements.Caption(lang["PhotoEdit"].ToString());
                htmlCode += Elements.Body(string.Empty, string.Empty, string.Empty, "post", labelArray, inputArray, lang["ErrorArray"].ToString());
                html += XML.HandleBody(string.Empty, htmlCode);
            }
            return html;
        }

        /// <summary>
        /// 列出图片
        /// </summary>
        /// <param name="lang">多语言对象</param>
        /// <param name="albumID">ID</param>
        /// <param name="page">页码</param>
        /// <param name="db">数据库对象</param>
        private static string List(MyLanguageHashtable lang, int albumID, int page, MyDatabase db)
        {
            string html = string.Empty;
            // Each action below is followed by a fresh listing for the same album and page so the
            // admin sees the result at once.
            switch (Function.GET("Job"))
            {
                // Sets abm_Verify to the LockState value from the query string; the links built in
                // listCode send 0 to lock a verified album and 1 to unlock it.
                case "AlbumLock"    : try
                                      {
                                          int ID = Function.IntParse(Function.GET("ID"));
                                          int LockState = Function.IntParse(Function.GET("LockState"));
                                          db.ExecuteNonQuery("UPDATE [" + Core.T_Album + "] SET [abm_Verify] = " + LockState.ToString() + " WHERE [abm_ID] = " + ID.ToString());
                                      }
                                      catch
                                      {
                                          //滥数据，不处理
                                      }
                                      // The listing is rendered even when the update threw, with
                                      // no message.
                                      html += XML.HandleBody(string.Empty, listCode(lang, albumID, page, db));
                                      break;
                // Photos of the album are removed first, by album id alone, and only then the
                // album row; if DeletePhoto throws, the album row stays and the error text is
                // shown.
                case "AlbumDelete"  : try
                                      {
                                          int ID = Function.IntParse(Function.GET("ID"));
                                          DeletePhoto(ID, string.Empty, db);
                                          db.ExecuteNonQuery("DELETE FROM [" + Core.T_Album + "] WHERE [abm_ID] = " + ID.ToString());
                                          html += XML.HandleBody(lang["SuccessAlbumDelete"].ToString(), listCode(lang, albumID, page, db));
                                      }
                                      catch (Exception e)
                                      {
                                          html += XML.HandleBody(e.Message, string.Empty);
                                      }
                                      break;
                // Setting a cover needs a selected album, because the album to update comes from
                // AlbumID, not from the photo.
                case "PhotoToCover" : if (albumID != 0)
                                      {
                                          try
                                          {
                                              int ID = Function.IntParse(Function.GET("ID"));
                                              // The subquery copies the chosen photo's path into
                                              // abm_Cover; a photo id with no match yields NULL,
                                              // which listCode then shows as the default cover
                                              // image.
                                              db.ExecuteNonQuery("UPDATE [" + Core.T_Album + "] SET [abm_Cover] = (SELECT [pht_Path] FROM [" + Core.T_Photo + "] WHERE [pht_ID] = " + ID.ToString() + ") WHERE [abm_ID] = " + albumID.ToString());
                                          }
                                          catch
                                          {
                                              //滥数据，不处理
                                          }
                                          html += XML.HandleBody(string.Empty, listCode(lang, albumID, page, db));
                                      }
                                      else
                                      {
                                          // With no album selected, only the failure message is
                                          // returned and no listing is rendered.
                                          html += XML.HandleBody(lang["FailureNoSelectAlbum"].ToString(), string.Empty);
                                      }
                                      break;
                case "PhotoDelete"  : try
                                      {
                                          // The checked boxes all share the name
                                          // sysPhotoItemCheckBox, so the posted value is their ids
                                          // joined by commas, for example "3,7".
                                          string ID = Function.POST("sysPhotoItemCheckBox");
                                          // Album id 0 means the delete is limited only by the id
                                          // list; with nothing checked, no rows are selected and
                                          // nothing is removed.
                                          DeletePhoto(0, ID, db);
                                          html += XML.HandleBody(lang["SuccessFilesDelete"].ToString(), listCode(lang, albumID, page, db));
                                      }
                                      catch (Exception e)
                                      {
                                          html += XML.HandleBody(e.Message, string.Empty);
                                      }
                                      break;
                default             : html += XML.HandleBody(string.Empty, listCode(lang, albumID, page, db));
                                      break;
            }
            return html;
        }

        //*******************************************************
        //相册
        //*******************************************************

        /// <summary>
        /// 生成相册列表
        /// </summary>
        /// <param name="lang">多语言对象</param>
        /// <param name="albumID">当前相册ID</param>
        /// <param name="page">页码</param>
        /// <param name="db">数据库对象</param>
        private static string listCode(MyLanguageHashtable lang, int albumID, int page, MyDatabase db)
        {
            // The page number is clamped to at least 1, so 0 or a negative page shows the first
            // page.
            int p = 0;
            try
            {
                p = page;
            }
            catch
            {
                p = 1;
            }
            if (p < 1)
            {
                p = 1;
            }
            // Twenty photos per page; page 3 gives seek = (3 - 1) * 20 = 40, so rows 41 to 60 are
            // shown.
            int num = 20;
            int seek = (p - 1) * num;
            ArrayList arrleft = new ArrayList();
            ArrayList arrright = new ArrayList();
            string arrleftOutput = string.Empty;
            // All albums are listed, unpaged, in ascending abm_Sorting order and collected into
            // one HTML block shown in the first row.
            foreach (DataRow dr in db.GetDS("SELECT * FROM [" + Core.T_Album + "] ORDER BY [abm_Sorting] ASC", Core.T_Album).Tables[Core.T_Album].Rows)
            {
                arrleftOutput += "<div class=\"sysPhotoAlbumItem\">";
                // Albums with an empty cover show the default image, and the album matching
                // albumID gets the sysAlbumThis class to mark it as current.
                arrleftOutput += "<a href=\"javascript:System.Album.This(" + dr["abm_ID"].ToString() + ");\"><img src=\"" + (dr["abm_Cover"].ToString() != string.Empty ? Function.HTMLEncode(dr["abm_Cover"].ToString()) : "../Common/Image/no_cover.png") + "\" width=\"180\" height=\"120\" border=\"0\"" + (Function.IntParse(dr["abm_ID"]) == albumID ? " class=\"sysAlbumThis\"" : string.Empty) + "/></a><br/>";
                // Unverified albums (abm_Verify 0) have their names wrapped in the sysRed span.
                arrleftOutput += (Function.IntParse(dr["abm_Verify"]) != 0 ? Function.HTMLEncode(dr["abm_Name"].ToString()) : "<span class=\"sysRed\">" + Function.HTMLEncode(dr["abm_Name"].ToString()) + "</span>") + "<br/>";
                // The lock link toggles state: a verified album offers Lock with 0, an unverified
                // one offers Unlock with 1.
                arrleftOutput += "<a href=\"javascript:System.Album.Edit(" + dr["abm_ID"].ToString() + ");\">" + lang["AlbumEdit"].ToString() + "</a>" + (Function.IntParse(dr["abm_Verify"]) != 0 ? ("<a href=\"javascript:System.Album.Lock(" + dr["abm_ID"].ToString() + ", 0);\">" + lang["AlbumLock"].ToString()) : ("<a href=\"javascript:System.Album.Lock(" + dr["abm_ID"].ToString() + ", 1);\">" + lang["AlbumUnlock"].ToString())) + "</a>" + "<a href=\"javascript:System.Album.Delete(" + dr["abm_ID"].ToString() + ");\">" + lang["AlbumDelete"].ToString() + "</a>";
                arrleftOutput += "</div>";
            }
            // The left cell of the album row holds the caption and the link that opens the empty
            // Album form.
            arrleft.Add(lang["AlbumHaveNow"].ToString() + " <a href=\"javascript:System.Get.Page('Photo', 'Album');\">" + lang["AlbumAdd"].ToString() + "</a>");
            arrright.Add(arrleftOutput);

            //*******************************************************
            //图片
            //*******************************************************
            string where = string.Empty;
            // With albumID 0 no filter is added, so photos of every album are listed and counted.
            if (albumID != 0)
            {
                where += " [pht_AlbumID] = " + albumID.ToString();
            }
            if (where != string.Empty)
            {
                where = " WHERE" + where;
            }
            // An empty label beside the sysUploadFilesList container, which the upload form below
            // names as its StateID target.
            arrleft.Add(string.Empty);
            arrright.Add("<div id=\"sysUploadFilesList\"></div>");
            // Photos are newest first by pht_Publish and fetched in pages of num rows starting at
            // seek.
            foreach (DataRow dr in db.GetDS("SELECT * FROM [" + Core.T_Photo + "]" + where + " ORDER BY [pht_Publish] DESC", seek, num, Core.T_Photo).Tables[Core.T_Photo].Rows)
            {
                // Each checkbox carries the photo id as its value, which is what PhotoDelete later
                // reads back from the posted form.
                arrleft.Add(Elements.CheckBox("sysPhotoItemCheckBox_" + dr["pht_ID"].ToString(), "sysPhotoItemCheckBox", dr["pht_ID"].ToString(), string.Empty, false, false, string.Empty));
                // The photo name links to its file path, in red when unverified, followed by its
                // intro and the cover and edit links; the cover link passes the current albumID,
                // so it only works while an album is selected.
                arrright.Add(Elements.Href(dr["pht_Path"].ToString(), Function.IntParse(dr["pht_Verify"]) != 0 ? Function.HTMLEncode(dr["pht_Name"].ToString()) : "<span class=\"sysRed\">" + Function.HTMLEncode(dr["pht_Name"].ToString()) + "</span>", Function.HTMLEncode(dr["pht_Name"].ToString()), true) + " (" + Function.HTMLEncode(dr["pht_Intro"].ToString()) + ") " + "<a href=\"javascript:System.Photo.ToCover(" + dr["pht_ID"].ToString() + ", " + albumID.ToString() + ");\">" + lang["PhotoToCover"].ToString() + "</a> " + "<a href=\"javascript:System.Photo.Edit(" + dr["pht_ID"].ToString() + ");\">" + lang["PhotoEdit"].ToString() + "</a>");
            }
            arrleft.Add(string.Empty);
            // The delete button passes the current album id and the checked ids to the client
            // script, which posts them with Job "PhotoDelete".
            arrright.Add(Elements.Button(string.Empty, string.Empty, lang["ButtonReverse"].ToString(), "javascript:System.SelectAll(this.form);") + Elements.Button(string.Empty, string.Empty, lang["ButtonDelete"].ToString(), "javascript:System.Photo.Delete(" + albumID.ToString() + ", System.Get.CheckBoxValue('sysPhotoItemCheckBox'));") + Elements.Button(string.Empty, "reset", lang["ButtonReset"].ToString(), string.Empty));
            string html = Elements.Caption(lang["PlusPhoto"].ToString());
            html += Elements.Body(string.Empty, string.Empty, string.Empty, "post", arrleft, arrright, lang["ErrorArray"].ToString());
            // Uploads go to the Upload handler with the current AlbumID, so new photos land in the
            // album being viewed.
            html += Elements.UploadBody("sysFilesUploadForm", "sysFilesUpload", lang["UploadPhoto"].ToString(), "Handle.aspx?Class=Upload&Mode=Photo&Job=Post&AlbumID=" + albumID.ToString() + "&StateID=sysUploadFilesList", "hiddenFilesUploadTarget", lang["ButtonUpload"].ToString());
            // The count uses the same where clause as the list, so the page links cover exactly
            // the photos shown.
            html += Function.GetPages(Function.IntParse(db.ExecuteScalar("SELECT COUNT(*) FROM [" + Core.T_Photo + "]" + where)), p, num, "javascript:System.Photo.SelectPage('" + albumID.ToString() + "', '{P}');");
            return html;
        }

        /// <summary>
        /// 删除附件
        /// </summary>
        /// <param name="albumID">相册ID</param>
        /// <param name="photoIDList">图片ID列表(空为不限)</param>
        /// <param name="db">数据库对象</param>
        private static void DeletePhoto(int albumID, string photoIDList, MyDatabase db)
        {
            // An empty list is turned into the "0" marker, meaning no id filter.
            if (photoIDList == string.Empty)
            {
                photoIDList = "0";
            }
            string sql = string.Empty;
            string filter = string.Empty;
            // The album and id conditions are combined with AND when both are given; with neither,
            // filter stays empty.
            if (albumID != 0)
            {
                filter += " [pht_AlbumID] = " + albumID.ToString();
            }
            // Only the exact string "0" skips the id filter; a list such as "0,5" is still parsed.
            if (photoIDList != "0")
            {
                ArrayList ids = new ArrayList();
                foreach (string item in (photoIDList ?? string.Empty).Split(','))
                {
                    // Each item passes through IntParse and back to text, so only numbers reach
                    // the IN list; " 3, 7" becomes "3,7".
                    ids.Add(Function.IntParse(item.Trim()).ToString());
                }
                filter += (albumID != 0 ? " AND" : string.Empty) + " [pht_ID] IN (" + string.Join(",", (string[])ids.ToArray(typeof(string))) + ")";
            }
            if (filter != string.Empty)
            {
                filter = " WHERE" + filter;
            }
            // With no filter nothing is selected and sql stays empty, so an unfiltered call never
            // deletes every photo.
            if (filter != string.Empty)
            {
                foreach (DataRow dr in db.GetDS("SELECT * FROM [" + Core.T_Photo + "]" + filter, Core.T_Photo).Tables[Core.T_Photo].Rows)
                {
                    // File paths are stored as virtual paths and mapped to disk through the
                    // current request.
                    if (File.Exists(HttpContext.Current.Server.MapPath(dr["pht_Path"].ToString())))
                    {
                        File.Delete(HttpContext.Current.Server.MapPath(dr["pht_Path"].ToString()));
                    }
                    // The row is queued for deletion only when the file is gone afterwards,
                    // whether just deleted or already missing, so a row never outlives only its
                    // file record while the file remains.
                    if (!File.Exists(HttpContext.Current.Server.MapPath(dr["pht_Path"].ToString())))
                    {
                        sql += "DELETE FROM [" + Core.T_Photo + "] WHERE [pht_ID] = " + dr["pht_ID"].ToString() + ";";
                    }
                }
            }
            // All queued DELETE statements run as one batch after the loop, so an exception from a
            // file delete stops the whole batch and no row is removed.
            db.ExecuteNonQuery(sql);
        }
    }
}
