/*
 * Saves files uploaded with the current request into year-month folders under AppPath and records
 * each one in the database. The result is a page of script blocks that report each outcome by
 * alert and, when a StateID is given, append a link to that element in the parent window. Display
 * picks photo upload (Mode "Photo"), which needs an album and accepts only image extensions, or
 * attachment upload, which is checked against the UploadExt setting. Each posted file is handled
 * on its own, so a rejected file only adds an alert, but an exception ends the loop and its
 * message is alerted. When WMSeat is positive, images are saved as a .tmp file and
 * CreateCopyRightImage writes the watermarked copy at the final path.
 */
using System;
using System.IO;
using System.Web;
using Eldatra.Basic;
using Eldatra.Basic.Provider;
using Eldatra.Sub.Global.Control;
namespace Eldatra.Sub.Manage.Handle.Class
{
    public static class Upload
    {
        /// <summary>
        /// 上传
        /// </summary>
        /// <param name="lang"></param>
        /// <param name="db"></param>
        /// <returns></returns>
        public static string Display(MyLanguageHashtable lang, MyDatabase db)
        {
            string html = string.Empty;
            // AlbumID, StateID and EditorID are taken from the query string; any Mode other than
            // "Photo" goes to attachment upload.
            switch (Function.GET("Mode"))
            {
                case "Photo":
                    html = UpPhoto(lang, Function.IntParse(Function.GET("AlbumID")), Function.GET("StateID"), db);
                    break;
                default:
                    html = Post(lang, Function.GET("EditorID"), Function.GET("StateID"), db);
                    break;
            }
            return html;
        }
        private static string UpPhoto(MyLanguageHashtable lang, int albumID, string stateID, MyDatabase db)
        {
            string html = string.Empty;
            // Without Job "Post", nothing is processed and an empty page is returned.
            if (Function.GET("Job") == "Post")
            {
                try
                {
                    MyHashtable config = Core.GetConfig;
                    MyHashtable setting = Core.GetSetting(db);
                    HttpFileCollection files = HttpContext.Current.Request.Files;
                    for (int i = 0; i < files.Count; i++)
                    {
                        // The album is checked for each file, so with albumID 0 every file
                        // produces its own album alert.
                        if (albumID != 0)
                        {
                            if (files[i] != null && files[i].ContentLength > 0)
                            {
                                // The "yyyyMM" format gives a six-digit year-month folder name,
                                // and the folder is created the first time it is needed.
                                string appPath = config["AppPath"].ToString() + "Attach/Photo/" + DateTime.Now.ToString("yyyyMM") + "/";
                                if (!Directory.Exists(HttpContext.Current.Server.MapPath(appPath)))
                                {
                                    Directory.CreateDirectory(HttpContext.Current.Server.MapPath(appPath));
                                }
                                string fileName = Function.GetBaseName(files[i].FileName);
                                // The Ticks prefix keeps stored names distinct when the same file
                                // name is uploaded again. The extension is unchanged: "cat.png"
                                // becomes "<ticks>_cat.png" with extension ".png".
                                string newFileName = DateTime.Now.Ticks + "_" + fileName;
                                string fileExt = Path.GetExtension(newFileName);
                                if (CheckIsImage(fileExt))
                                {
                                    string filepath = appPath + newFileName;
                                    int wmSeat = Function.IntParse(setting["WMSeat"]);
                                    // When wmSeat is positive the upload goes to filepath +
                                    // ".tmp", so the watermark step can write its output at
                                    // filepath itself.
                                    files[i].SaveAs(HttpContext.Current.Server.MapPath(filepath + (wmSeat > 0 ? ".tmp" : string.Empty)));
                                    if (wmSeat > 0)
                                    {
                                        Function.CreateCopyRightImage(filepath + ".tmp", filepath, "Common/Image/watermark.png", wmSeat, true);
                                    }
                                    if (stateID != string.Empty)
                                    {
                                        string param = string.Empty;
                                        // stateID names an element in the parent document. The
                                        // path and name are HTML-encoded and then escaped for the
                                        // JavaScript string, because the text ends up in
                                        // innerHTML.
                                        param = param + "window.parent.document.getElementById(\"" + ScriptString(stateID) + "\").innerHTML+=\"<a href=\\\"" + HtmlScriptString(filepath) + "\\\" target=\\\"_blank\\\">" + HtmlScriptString(fileName) + "</a><br/>\";";
                                        html = html + Elements.Script(param);
                                    }
                                    // pht_Verify takes the PlusPhotoAutoVerify setting. Unlike
                                    // attachments, no statistics SQL is appended here.
                                    db.ExecuteNonQuery("INSERT INTO [" + Core.T_Photo + "] ([pht_AlbumID], [pht_Name], [pht_Path], [pht_Publish], [pht_Verify]) VALUES (" + albumID + ", \'" + Function.SQLiteEncode(fileName) + "\', \'" + Function.SQLiteEncode(filepath) + "\', \'" + Function.GetNow() + "\', " + Function.IntParse(setting["PlusPhotoAutoVerify"]) + ")");
                                    html = html + Elements.Script("alert(\"" + ScriptString(string.Format(lang["SuccessFilesUpload"].ToString(), fileName)) + "\");");
                                }
                                else
                                {
                                    html = html + Elements.Script("alert(\"" + lang["FailureUploadFileType"].ToString() + "\");");
                                }
                            }
                            else
                            {
                                html = html + Elements.Script("alert(\"" + lang["FailureUploadFileLength"].ToString() + "\");");
                            }
                        }
                        else
                        {
                            html = html + Elements.Script("alert(\"" + lang["FailureUploadAlbum"].ToString() + "\");");
                        }
                    }
                }
                catch (Exception e)
                {
                    html = html + Elements.Script("alert(\"" + ScriptString(e.Message) + "\");");
                }
            }
            // NewPage wraps the collected script blocks into the page returned to the upload
            // frame.
            return Elements.NewPage(html);
        }
        private static string Post(MyLanguageHashtable lang, string editorID, string stateID, MyDatabase db)
        {
            string html = string.Empty;
            if (Function.GET("Job") == "Post")
            {
                try
                {
                    MyHashtable config = Core.GetConfig;
                    MyHashtable setting = Core.GetSetting(db);
                    HttpFileCollection files = HttpContext.Current.Request.Files;
                    for (int i = 0; i < files.Count; i++)
                    {
                        if (files[i] != null && files[i].ContentLength > 0)
                        {
                            // Attachments go under Attach/Matter rather than Attach/Photo, with
                            // the same year-month folder and Ticks naming as photos.
                            string appPath = config["AppPath"].ToString() + "Attach/Matter/" + DateTime.Now.ToString("yyyyMM") + "/";
                            if (!Directory.Exists(HttpContext.Current.Server.MapPath(appPath)))
                            {
                                Directory.CreateDirectory(HttpContext.Current.Server.MapPath(appPath));
                            }
                            string fileName = Function.GetBaseName(files[i].FileName);
                            string newFileName = DateTime.Now.Ticks + "_" + fileName;
                            string fileExt = Path.GetExtension(newFileName);
                            if (CheckFileExt(fileExt, setting))
                            {
                                string filepath = appPath + newFileName;
                                int wmSeat = Function.IntParse(setting["WMSeat"]);

                                // Only images with a positive wmSeat go through the .tmp copy and
                                // watermark; all other allowed files are saved directly at
                                // filepath.
                                if (CheckIsImage(fileExt) && wmSeat > 0)
                                {
                                    files[i].SaveAs(HttpContext.Current.Server.MapPath(filepath + ".tmp"));
                                }
                                else
                                {
                                    files[i].SaveAs(HttpContext.Current.Server.MapPath(filepath));
                                }

                                if (CheckIsImage(fileExt) && wmSeat > 0)
                                {
                                    Function.CreateCopyRightImage(filepath + ".tmp", filepath, "Common/Image/watermark.png", wmSeat, true);
                                }

                                if (stateID != string.Empty)
                                {
                                    string param = string.Empty;
                                    param = param + "window.parent.document.getElementById(\"" + ScriptString(stateID) + "\").innerHTML+=\"";
                                    // With an editorID, the link's onclick inserts image HTML or a
                                    // download link into that editor. ScriptString is applied
                                    // twice because these values sit in a single-quoted string
                                    // inside the onclick, which itself sits in the double-quoted
                                    // string of the outer script. Without an editorID, only the
                                    // name and size are appended.
                                    if (editorID != string.Empty)
                                    {
                                        param = param + "<a href=\\\"#\\\" onclick=\\\"javascript:System.Set.EditorInsert('" + ScriptString(ScriptString(editorID)) + "',";
                                        if (CheckIsImage(fileExt))
                                        {
                                            param = param + "System.Get.ImageHTML('" + ScriptString(ScriptString(filepath)) + "')";
                                        }
                                        else
                                        {
                                            param = param + "System.Get.FileHTML('" + ScriptString(ScriptString(filepath)) + "', '" + ScriptString(ScriptString(string.Format(lang["UploadClickDownload"].ToString(), fileName))) + "')";
                                        }
                                        // The size is ContentLength in bytes, formatted through
                                        // the UploadFileSize text.
                                        param = param + ");return false;\\\">" + HtmlScriptString(fileName) + "</a> (" + string.Format(lang["UploadFileSize"].ToString(), files[i].ContentLength) + ")";
                                    }
                                    else
                                    {
                                        param = param + HtmlScriptString(fileName) + " (" + string.Format(lang["UploadFileSize"].ToString(), files[i].ContentLength) + ")";
                                    }
                                    param = param + "<br/>\";";
                                    html = html + Elements.Script(param);
                                }

                                string sql = string.Empty;
                                // The attachment row and the statistics SQL run as one batch.
                                sql = sql + "INSERT INTO [" + Core.T_Attach + "] ([att_Name], [att_Path], [att_Type], [att_Size], [att_Publish]) VALUES ('" + Function.SQLiteEncode(fileName) + "', '" + Function.SQLiteEncode(filepath) + "', '" + Function.SQLiteEncode(files[i].ContentType) + "', '" + files[i].ContentLength + "', '" + Function.GetNow() + "');";
                                sql = sql + Core.GetStatisticsSQL;
                                db.ExecuteNonQuery(sql);

                                html = html + Elements.Script("alert(\"" + ScriptString(string.Format(lang["SuccessFilesUpload"].ToString(), fileName)) + "\");");
                            }
                            else
                            {
                                html = html + Elements.Script("alert(\"" + lang["FailureUploadFileType"].ToString() + "\");");
                            }
                        }
                        else
                        {
                            html = html + Elements.Script("alert(\"" + lang["FailureUploadFileLength"].ToString() + "\");");
                        }
                    }
                }
                catch (Exception e)
                {
                    html = html + Elements.Script("alert(\"" + ScriptString(e.Message) + "\");");
                }
            }
            return Elements.NewPage(html);
        }
        /// <summary>
        /// 检查上传文件类型
        /// </summary>
        /// <param name="fileExt"></param>
        /// <param name="setting"></param>
        /// <returns></returns>
        private static bool CheckFileExt(string fileExt, MyHashtable setting)
        {
            bool flag = false;
            string[] strExt = Function.ObjectToString(setting["UploadExt"]).Split(',');
            foreach (string str in strExt)
            {
                if (fileExt.ToUpper() == str.ToUpper())
                {
                    flag = true;
                    break;
                }
            }
            return flag;
        }
        /// <summary>
        /// Uses a fixed list of image extensions with the same case-insensitive comparison as
        /// CheckFileExt.
        /// </summary>
        private static bool CheckIsImage(string fileExt)
        {
            bool flag = false;
            string[] strExt = ".JPG,.JPEG,.PNG,.GIF,.BMP,.TIFF,.WMF".Split(',');
            foreach (string str in strExt)
            {
                if (fileExt.ToUpper() == str.ToUpper())
                {
                    flag = true;
                    break;
                }
            }
            return flag;
        }
        private static string ScriptString(string value)
        {
            // Escapes the value for use inside a JavaScript string literal.
            return HttpUtility.JavaScriptStringEncode(value);
        }
        private static string HtmlScriptString(string value)
        {
            // HTML-encodes first, so text inserted through innerHTML shows as text, and then
            // escapes the result for the JavaScript string.
            return HttpUtility.JavaScriptStringEncode(HttpUtility.HtmlEncode(value));
        }
    }
}
