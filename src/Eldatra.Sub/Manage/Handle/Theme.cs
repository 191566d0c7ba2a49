/*
 * Serves the theme admin screens, chosen by the Mode query value. Set picks the active theme and
 * saves it to the settings table; Install unpacks uploaded .theme archives into Theme/; Edit lists
 * the active theme's files, or loads one into a text area and writes it back. Each mode has a
 * display branch, which builds forms with Elements and wraps them through XML.HandleBody, and a
 * Job=Post branch that acts on the submitted data. Install and Edit post into hidden iframes, so
 * their replies are whole pages carrying an alert script. Whenever Job is present, Display then
 * clears the cached settings and templates.
 */
using System;
using System.IO;
using System.Web;
using System.Collections;
using Eldatra.Basic;
using Eldatra.Basic.Provider;
using Eldatra.Sub.Global.Control;

namespace Eldatra.Sub.Manage.Handle {
	public static class Theme {
		/// <summary>
		/// Handle.aspx?Class=Theme &
		/// </summary>
		/// <param name="lang">MyLanguageHashtable</param>
		/// <returns>body</returns>
		public static string Display(MyLanguageHashtable lang, MyDatabase db) {
			string body = string.Empty;
			// Mode
			switch (Function.GET("Mode")) {
				case "Install":
					body = Install(lang, db);
					break;
				case "Edit":
					body = Edit(lang, db, Function.GET("File"));
					break;
				default:
					body = Set(lang, db);
					break;
			}
			// Clear Cache
			if (Function.GET("Job") != string.Empty) {
				// Runs after the handler for any non-empty Job, whether it succeeded or not. It
				// drops the cache entries that match the System_Setting_ and System_Template_
				// patterns, so later requests read the setting and templates again.
				MyCache.RemoveByPattern("(System_Setting_(.*)|System_Template_(.*))");
			}
			return body;
		}



		#region "Private Methods"
		/// <summary>
		/// Sub:Theme:Set
		/// </summary>
		/// <param name="lang">MyLanguageHashtable</param>
		/// <returns>body</returns>
		private static string Set(MyLanguageHashtable lang, MyDatabase db) {
			string body = string.Empty;
			if (Function.GET("Job") == "Post") {
				try {
					string sysSettingTheme = Function.POST("sysSettingTheme");
					string sql = string.Empty;
					// The delete and insert run as one batch and replace the Theme row, so
					// repeated saves keep a single row. The chosen name goes through SQLiteEncode
					// before being placed in the literal.
					sql += "DELETE FROM [" + Core.T_Setting + "] WHERE [set_Key] = 'Theme';";
					sql += "INSERT INTO [" + Core.T_Setting + "] ([set_Key], [set_Value]) VALUES ('Theme', '" + Function.SQLiteEncode(sysSettingTheme) + "');";
					db.ExecuteNonQuery(sql);
					// Success and failure are both reported through HandleBody's message argument,
					// with no form body.
					body += Global.Control.XML.HandleBody(lang["SuccessSaveTheme"].ToString(), string.Empty);
				} catch (Exception ex) {
					body += Global.Control.XML.HandleBody(ex.Message, string.Empty);
				}
			} else {
				string theme = string.Empty;
				try {
					// A missing setting makes ToString throw; the empty catch then leaves theme
					// empty.
					theme = Core.GetSetting(db)["Theme"].ToString();
				} catch { }
				// Three names match the three controls added below, so Body draws three rows:
				// preview image, theme list and buttons.
				ArrayList names = new ArrayList();
				names.Add(lang["ThemePreview"].ToString());
				names.Add(lang["ThemeSelect"].ToString());
				names.Add(string.Empty);
				ArrayList controls = new ArrayList();
				controls.Add(Elements.Image("sysThemePreview", "../Theme/" + theme + "/Preview.png", 300, 180, string.Empty));
				ArrayList selName = new ArrayList();
				// Each folder directly under Theme/ counts as one theme. Its folder name serves as
				// both the option value and the label.
				foreach (string themePath in Directory.GetDirectories(HttpContext.Current.Server.MapPath("Theme/"))) {
					selName.Add(Function.GetBaseName(themePath));
				}
				// The current theme is preselected. On change, the preview image is pointed at the
				// chosen folder's Preview.png without a round trip to the server.
				controls.Add(Elements.Select("sysSettingTheme", 0, selName, selName, theme, "javascript:document.getElementById('sysThemePreview').src='../Theme/' + this.value + '/Preview.png';"));
				// Saving goes through the client-side System.Theme.Save with the selected value
				// rather than a form submit, because Body is given no action.
				controls.Add(Elements.Button(string.Empty, string.Empty, lang["ButtonSave"].ToString(), "javascript:System.Theme.Save(this.form.sysSettingTheme.value);")
					+ Elements.Button(string.Empty, "reset", lang["ButtonReset"].ToString(), string.Empty));
				string xmlBody = Elements.Caption(lang["SetTheme"].ToString());
				xmlBody += Elements.Body(string.Empty, string.Empty, string.Empty, "post", names, controls, lang["ErrorArray"].ToString());
				body += Global.Control.XML.HandleBody(string.Empty, xmlBody);
			}
			return body;
		}
		/// <summary>
		/// Sub:Theme:Install
		/// </summary>
		/// <param name="lang">MyLanguageHashtable</param>
		/// <returns>body</returns>
		private static string Install(MyLanguageHashtable lang, MyDatabase db) {
			string body = string.Empty;
			if (Function.GET("Job") == "Post") {
				try {
					string themeInstallReceive = "Common/Temp/ThemeInstall.tmp";
					HttpFileCollection files = HttpContext.Current.Request.Files;
					bool successZip = false;
					// Only non-empty uploads whose extension is .theme, in any letter case, are
					// handled. Each one is saved to the same temp file and extracted into Theme/
					// before the next overwrites it. The first failed extraction stops the loop
					// and leaves the temp file in place.
					for (int i = 0; i < files.Count; i++) {
						if (files[i] != null) {
							if (files[i].ContentLength > 0) {
								if (Path.GetExtension(files[i].FileName).ToUpper() == ".THEME") {
									files[i].SaveAs(HttpContext.Current.Server.MapPath(themeInstallReceive));
									successZip = Function.ZipSetFree(themeInstallReceive, "Theme/");
									if (!successZip) break;
									File.Delete(HttpContext.Current.Server.MapPath(themeInstallReceive));
								}
							}
						}
					}
					// successZip holds the result of the last archive tried, so it stays false
					// when no .theme file arrived.
					if (successZip) {
						// The form posted into a hidden iframe, so the reply is a whole page whose
						// script shows the result.
						body += Elements.NewPage(Elements.Script("alert(\"" + lang["SuccessThemeInstall"].ToString() + "\");"));
					} else {
						body += Elements.NewPage(Elements.Script("alert(\"" + lang["FailureThemeInstall"].ToString() + "\");"));
					}
				} catch (Exception ex) {
					// The exception text is encoded as a JavaScript string, so quotes or line
					// breaks in it cannot end the alert string early.
					body += Elements.NewPage("<script>alert(\"" + HttpUtility.JavaScriptStringEncode(ex.Message) + "\");</script>");
				}
			} else {
				ArrayList names = new ArrayList();
				names.Add(lang["ThemeInstallIntro"].ToString());
				names.Add(string.Empty);
				ArrayList controls = new ArrayList();
				controls.Add(lang["IntroThemeInstall"].ToString());
				// The install button sits in a second form and submits the upload form by its id,
				// because UploadBody was given no button text of its own.
				controls.Add(Elements.Button(string.Empty, string.Empty, lang["ButtonInstall"].ToString(), "javascript:document.getElementById('sysThemeInstall').submit();")
					+ Elements.Button(string.Empty, "reset", lang["ButtonReset"].ToString(), string.Empty));
				string xmlBody = Elements.Caption(lang["InstallTheme"].ToString());
				// The upload form posts back to Install with Job=Post, into the hidden iframe
				// sysThemeInstallTarget that UploadBody adds.
				xmlBody += Elements.UploadBody("sysThemeInstall", "sysFilesUpload", lang["ThemeInstallFile"].ToString(), "Handle.aspx?Class=Theme&Mode=Install&Job=Post", "sysThemeInstallTarget", string.Empty);
				xmlBody += Elements.Body(string.Empty, string.Empty, string.Empty, "post", names, controls, lang["ErrorArray"].ToString());
				body += Global.Control.XML.HandleBody(string.Empty, xmlBody);
			}
			return body;
		}
		/// <summary>
		/// Sub:Theme:Edit
		/// </summary>
		/// <param name="lang">MyLanguageHashtable</param>
		/// <param name="filePath">FilePath</param>
		/// <returns>body</returns>
		private static string Edit(MyLanguageHashtable lang, MyDatabase db, string filePath) {
			// Perfect
			filePath = ThemeFile(filePath.Replace("..\\", string.Empty).Replace("../", string.Empty));
			// Main
			string body = string.Empty;
			// By now filePath, taken from the File query value, has had ../ and ..\ removed, and
			// ThemeFile has emptied it if it does not lie under Theme/.
			if (Function.GET("Job") == "Post") {
				try {
					// File Path
					string sysFileCode = Function.POST("sysFileCode");
					string sysFilePath = Function.POST("sysFilePath");
					// The posted path was URL-encoded into the hidden sysFilePath field. It is
					// stripped of parent-folder steps, decoded, checked by ThemeFile again and
					// written below Theme/. A path that fails the check becomes Theme/ alone.
					sysFilePath = sysFilePath.Replace("..\\", string.Empty).Replace("../", string.Empty);
					Function.FileWrite("Theme/" + ThemeFile(Function.URLDecode(sysFilePath)), sysFileCode, true);
					body += Elements.NewPage(Elements.Script("alert(\"" + lang["SuccessSave"].ToString() + "\");"));
				} catch (Exception ex) {
					body += Elements.NewPage("<script>alert(\"" + HttpUtility.JavaScriptStringEncode(ex.Message) + "\");</script>");
				}
			} else {
				string theme = string.Empty;
				try {
					// theme stays empty when the setting cannot be read.
					theme = Core.GetSetting(db)["Theme"].ToString();
				} catch { }
				ArrayList names = new ArrayList();
				ArrayList controls = new ArrayList();
				string xmlBody = Elements.Caption(lang["FileEdit"].ToString());
				// With a file chosen the screen is a save form; without one it lists the active
				// theme's files.
				if (filePath != string.Empty) {
					names.Add(lang["File"].ToString());
					// The path travels URL-encoded in a hidden input and is shown beside it
					// HTML-encoded. The file text is HTML-encoded for the textarea, so its markup
					// appears as text.
					controls.Add(Elements.Input("text", "sysFilePath", Function.URLEncode(filePath), 50, 255, "style=\"display:none;\"")
						+ Function.HTMLEncode(filePath));
					names.Add(lang["Code"].ToString());
					controls.Add(Elements.Textarea("sysFileCode", Function.HTMLEncode(Function.GetFileContent("Theme/" + filePath)), 80, 20, string.Empty));
					// The hidden iframe fills the name cell of the button row and is the form's
					// target, so the save reply runs its alert out of sight.
					names.Add(Elements.IFrame("sysHiddleSaveControlFrame"));
					controls.Add(Elements.Button(string.Empty, string.Empty, lang["ButtonSave"].ToString(), "javascript:document.getElementById('sysHiddleSaveControlForm').submit();")
						+ Elements.Button(string.Empty, "reset", lang["ButtonReset"].ToString(), string.Empty));
					xmlBody += Elements.Body("sysHiddleSaveControlForm", "Handle.aspx?Class=Theme&Mode=Edit&Job=Post", "sysHiddleSaveControlFrame", "post", names, controls, lang["ErrorArray"].ToString());
				} else {
					// LotGetPath adds the files in subfolders first, then the loop below adds the
					// files directly in the theme folder. Each row holds an Edit link and the path
					// relative to Theme/.
					string rootPath = "Theme/" + theme + "/";
					// Main
					LotGetPath(HttpContext.Current.Server.MapPath(rootPath), names, controls, lang);
					// AccessNames
					foreach (string filename in Directory.GetFiles(HttpContext.Current.Server.MapPath(rootPath))) {
						// Removing the mapped Theme/ prefix and turning backslashes into slashes
						// gives a path such as Default/Style.css. System.Theme.Edit sends that
						// path back as File.
						names.Add("<a href=\"javascript:System.Theme.Edit('" + filename.Replace(HttpContext.Current.Server.MapPath("Theme/"), string.Empty).Replace("\\", "/") + "');\">" + lang["Edit"].ToString() + "</a>");
						controls.Add(filename.Replace(HttpContext.Current.Server.MapPath("Theme/"), string.Empty).Replace("\\", "/"));
					}
					// Each file adds one name and one control, so the counts always match and
					// errmsg can stay empty.
					xmlBody += Elements.Body(string.Empty, string.Empty, string.Empty, "post", names, controls, string.Empty);
				}
				body += Global.Control.XML.HandleBody(string.Empty, xmlBody);
			}
			return body;
		}
		/// <summary>
		/// ThemeFile: the path if it stays inside Theme/, else empty
		/// </summary>
		/// <param name="filePath">FilePath</param>
		/// <returns>filePath</returns>
		private static string ThemeFile(string filePath) {
			// The slash-converted form is used only for the InFolder check; when it passes, the
			// original string is returned.
			return Function.InFolder("Theme/", filePath.Replace('\\', '/')) ? filePath : string.Empty;
		}
		/// <summary>
		/// LotGetPath
		/// </summary>
		/// <param name="rootPath"></param>
		/// <param name="names"></param>
		/// <param name="controls"></param>
		/// <param name="lang"></param>
		private static void LotGetPath(string rootPath, ArrayList names, ArrayList controls, MyLanguageHashtable lang) {
			// Depth-first walk. Each subfolder's own files are added, then its subfolders in turn,
			// appending to the shared names and controls in step. With css/a.css and
			// css/img/b.png, the rows come out as a.css and then b.png; folders with no files add
			// nothing.
			string[] folders = Directory.GetDirectories(rootPath);
			for (int i = 0; i < folders.Length; i++) {
				// Main
				string[] filenames = Directory.GetFiles(folders[i]);
				for (int j = 0; j < filenames.Length; j++) {
					names.Add("<a href=\"javascript:System.Theme.Edit('" + filenames[j].Replace(HttpContext.Current.Server.MapPath("Theme/"), string.Empty).Replace("\\", "/") + "');\">" + lang["Edit"].ToString() + "</a>");
					controls.Add(filenames[j].Replace(HttpContext.Current.Server.MapPath("Theme/"), string.Empty).Replace("\\", "/"));
				}
				LotGetPath(folders[i], names, controls, lang);
			}
		}
		#endregion
	}
}
