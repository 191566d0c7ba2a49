/*
 * Builds the HTML for admin pages as plain strings. Most methods join one element (a form, field,
 * list box, button, image, script block or editor frame) from their arguments and return the
 * markup. None of them HTML-encodes its input, so any encoding is up to the caller; Theme.Edit,
 * for example, encodes file text before passing it in. Body and UploadBody lay out forms as paired
 * name and control cells, and UploadBody calls Button for its optional submit button. NewPage
 * wraps a finished fragment in the skin page, read from disk on every call. No state is shared;
 * the only outside inputs are the current HttpContext and the configured AppPath.
 */
using System;
using System.IO;
using System.Web;
using System.Collections;
using System.Text.RegularExpressions;
using Eldatra.Basic;
using Eldatra.Basic.Provider;

namespace Eldatra.Sub.Global.Control {
	public static class Elements {

		/// <summary>
		/// Handle.NewPage
		/// </summary>
		/// <param name="body">body</param>
		/// <returns>body</returns>
		public static string NewPage(string body) {
			string html = string.Empty;
			// The skin path is relative, so MapPath resolves it against the folder of the current
			// request. The file is read again on every call, with no caching.
			html = File.ReadAllText(HttpContext.Current.Server.MapPath(@"Common/Manage/Skin/Page.htm"));
			// Regex.Replace treats "$" in a replacement as a group reference, so each "$" in body
			// is doubled to "$$" to come out as a literal dollar sign. The new content sits
			// between newlines inside the body tags.
			html = Regex.Replace(html, @"<body>[.\s|^</body>]*</body>"
				, @"<body>" + "\n" +
					body.Replace("$", "$$")
				+ "\n" + "</body>" + "\n");
			return html;
		}

		/// <summary>
		/// Caption
		/// </summary>
		/// <param name="title">title</param>
		/// <returns>xml</returns>
		public static string Caption(string title) {
			string xmlBody = string.Empty;
			// The title goes in unchanged, so any markup in it is rendered.
			xmlBody += "<h1 class=\"sysTitle\">" + title + "</h1>" + "\n";
			return xmlBody;
		}

		/// <summary>
		/// Body
		/// </summary>
		/// <param name="formID">FormID</param>
		/// <param name="action">action</param>
		/// <param name="method">method</param>
		/// <param name="target">target</param>
		/// <param name="name">name</param>
		/// <param name="control">control</param>
		/// <param name="errmsg">errmsg</param>
		/// <returns>xml</returns>
		public static string Body(string formID, string action, string target, string method, ArrayList name, ArrayList control, string errmsg) {
			string xmlBody = string.Empty;
			// An empty action becomes javascript:void(0);, so a plain submit goes nowhere and the
			// form depends on script. formID fills both id and name, so the form can be found by
			// getElementById. The target attribute is written only when non-empty; Theme.Edit
			// passes a hidden iframe name here.
			xmlBody += "<form action=\"" + (action != string.Empty ? action : "javascript:void(0);") + "\""
				+ (formID != string.Empty ? " id=\"" + formID + "\" name=\"" + formID + "\"" : string.Empty)
				+ " method=\"" + method + "\""
				+ (target != string.Empty ? " target=\"" + target + "\"" : string.Empty)
				+ ">" + "\n";
			xmlBody += "<ul " + "class=\"sysBox\"" + ">" + "\n";
			// name and control are parallel lists: entry i of each forms row i. If their counts
			// differ, no rows are drawn, and the list holds a single item with errmsg instead.
			if (name.Count == control.Count) {
				for (int i = 0; i < name.Count; i++) {
					xmlBody += "<li " + "class=\"sysList\"" + ">" + "\n";
					// A null entry gives an empty cell, an empty string gives a single space, and
					// anything else is written through ToString. The control cell on the next line
					// follows the same rule.
					xmlBody += "\t" + "<div " + "class=\"sysListName\"" + ">" + (name[i] != null ? (name[i].ToString() != "" ? name[i].ToString() : " ") : string.Empty) + "</div>" + "\n";
					xmlBody += "\t" + "<div " + "class=\"sysListControl\"" + ">" + (control[i] != null ? (control[i].ToString() != "" ? control[i].ToString() : " ") : string.Empty) + "</div>" + "\n";
					xmlBody += "</li>" + "\n";
				}
			} else {
				xmlBody += "<li>" + errmsg + "</li>" + "\n";
			}
			xmlBody += "</ul>" + "\n";
			xmlBody += "</form>" + "\n";
			return xmlBody;
		}

		/// <summary>
		/// IFrame
		/// </summary>
		/// <param name="frameID">FrameID</param>
		/// <returns>xml</returns>
		public static string IFrame(string frameID) {
			string xmlBody = string.Empty;
			// Hidden iframe with equal id and name, meant to be a form target so that a post's
			// response loads out of sight.
			xmlBody += "<iframe src=\"\" id=\"" + frameID + "\" name=\"" + frameID + "\" style=\"display:none;\">" + "</iframe>" + "\n";
			return xmlBody;
		}

		/// <summary>
		/// Upload && FormBody
		/// </summary>
		/// <param name="formID">formID</param>
		/// <param name="name">name</param>
		/// <param name="caption">caption</param>
		/// <param name="target">target</param>
		/// <param name="action">action</param>
		/// <param name="buttonText"></param>
		/// <returns>xml</returns>
		public static string UploadBody(string formID, string name, string caption, string action, string target, string buttonText) {
			string xmlBody = string.Empty;
			// Unlike in Body, action is used as given. The form always posts as
			// multipart/form-data, which file inputs need for their content to be sent.
			xmlBody += "<form action=\"" + action + "\""
				+ (target != string.Empty ? " target=\"" + target + "\"" : string.Empty)
				+ (formID != string.Empty ? " id=\"" + formID + "\" name=\"" + formID + "\"" : string.Empty)
				+ " method=\"post\" enctype=\"multipart/form-data\">" + "\n";
			xmlBody += "<ul " + "class=\"sysBox\"" + ">" + "\n";
			xmlBody += "<li " + "class=\"sysList\"" + ">" + "\n";
			xmlBody += "\t" + "<div " + "class=\"sysListName\"" + ">" + caption + "</div>" + "\n";
			// The first span starts empty and collects copies; the second holds the one real file
			// input. Clicking "+" appends the second span's innerHTML plus a line break to the
			// first, adding another file input with the same name each time. Returning false keeps
			// the browser from following "#". Button is called only when buttonText is non-empty,
			// and it submits the enclosing form.
			xmlBody += "\t" + "<div " + "class=\"sysListControl\"" + ">" +
				"<span " + "id=\"" + formID + "_AttachControl\"" + ">" + "</span>" +
				"<span " + "id=\"" + formID + "_MainControl\"" + ">" +
				"<input type=\"file\" name=\"" + name + "\"/>" +
				"</span>"
				+ (buttonText != string.Empty ? " " + Elements.Button(string.Empty, string.Empty, buttonText, "javascript:this.form.submit();") : string.Empty)
				+ " " + "<a href=\"#\" onclick=\"javascript:document.getElementById('" + formID + "_AttachControl" + "').innerHTML+=document.getElementById('" + formID + "_MainControl" + "').innerHTML+'" + "<br/>" + "';return false;" + "\"" + ">" +
				"+" + "</a>" + "</div>" + "\n";
			xmlBody += "</li>" + "\n";
			xmlBody += "</ul>" + "\n";
			xmlBody += "</form>" + "\n";
			// The hidden iframe is named after target, so the form's response lands inside it.
			// With an empty target, the form gets no target attribute and the iframe gets an empty
			// name.
			xmlBody += "<iframe " + "src=\"\" name=\"" + target + "\" style=\"display:none;\">" + "</iframe>" + "\n";
			return xmlBody;
		}

		/// <summary>
		/// XmlHref
		/// </summary>
		/// <param name="link">link</param>
		/// <param name="title">title</param>
		/// <param name="newWindow">newWindow</param>
		/// <returns>xml</returns>
		public static string Href(string link, string txt, string title, bool newWindow) {
			string xmlBody = string.Empty;
			// An empty link returns txt alone, with no anchor around it.
			if (link != string.Empty) {
				xmlBody += "<a href=\"" + link + "\""
					+ (title != string.Empty ? " title=\"" + title + "\"" : string.Empty)
					+ (newWindow ? " target=\"_blank\"" : string.Empty)
					+ ">" + txt + "</a>";
			} else {
				xmlBody += txt;
			}
			return xmlBody;
		}

		/// <summary>
		/// XmlInput
		/// </summary>
		/// <param name="type">type</param>
		/// <param name="id">id</param>
		/// <param name="value">value</param>
		/// <param name="size">size</param>
		/// <param name="maxlength">maxlength</param>
		/// <returns>body</returns>
		public static string Input(string type, string id, string value, int size, int maxlength, string attPar) {
			string body = string.Empty;
			// id is used for both id and name, so the value posts under that key. attPar is
			// appended raw, for extra attributes such as a style.
			body += "<input type=\"" + type + "\" id=\"" + id + "\" name=\"" + id + "\" value=\"" + value + "\" size=\"" + size.ToString() + "\" maxlength=\"" + maxlength.ToString() + "\" class=\"sysInput\" " + attPar + "/>";
			return body;
		}

		/// <summary>
		/// VerifyCode
		/// </summary>
		/// <param name="id">id</param>
		/// <param name="lang">lang</param>
		/// <returns>body</returns>
		public static string VerifyCode(string id, MyLanguageHashtable lang) {
			string body = string.Empty;
			// Three parts: a three-character text box, the code image served by
			// Global/Verifycode.aspx under the configured AppPath, and a reload link captioned
			// from lang. Clicking the image or the link sets the image src to the same URL plus
			// "?" and Math.random(). Each click therefore requests a new image rather than reusing
			// a cached one.
			body += "<input type=\"text\" id=\"" + id + "\" name=\"" + id + "\" size=\"3\" maxlength=\"3\" class=\"sysInput\"/>" + " " + "<img id=\"" + id + "_Image" + "\" src=\"" + Function.ObjectToString(Core.GetConfig["AppPath"]) + "Global/Verifycode.aspx\" style=\"cursor:pointer;\" onclick=\"javascript:this.src='" + Function.ObjectToString(Core.GetConfig["AppPath"]) + "Global/Verifycode.aspx?'+Math.random();\"/>" + " " + "<a style=\"cursor:pointer;\" onclick=\"javascript:document.getElementById('" + id + "_Image" + "').src='" + Function.ObjectToString(Core.GetConfig["AppPath"]) + "Global/Verifycode.aspx?'+Math.random();\">" + lang["VerifyCodeReload"].ToString() + "</a>";
			return body;
		}
		/// <summary>
		/// XmlRadio
		/// </summary>
		/// <param name="name">name</param>
		/// <param name="value">value</param>
		/// <param name="txt">text</param>
		/// <param name="isSelected">bool</param>
		/// <returns>body</returns>
		public static string Radio(string id, string name, string value, string txt, bool isSelected, string attPar) {
			string body = string.Empty;
			// The label's for attribute points at id, so clicking txt selects the button. name is
			// separate from id so that several radios can share one group.
			body += "<label for=\"" + id + "\"><input type=\"radio\" id=\"" + id + "\" name=\"" + name + "\" value=\"" + value + "\" class=\"sysRadio\" " + attPar
				+ (isSelected ? " checked=\"checked\"" : string.Empty)
				+ "/>" + txt + "</label>";
			return body;
		}

		/// <summary>
		/// XmlCheckBox
		/// </summary>
		/// <param name="id">id</param>
		/// <param name="name">name</param>
		/// <param name="value">value</param>
		/// <param name="txt">text</param>
		/// <param name="isSelected">bool</param>
		/// <param name="isDisabled">bool</param>
		/// <returns></returns>
		public static string CheckBox(string id, string name, string value, string txt, bool isSelected, bool isDisabled, string attPar) {
			string body = string.Empty;
			// Same layout as Radio, plus the disabled flag. A browser does not post a disabled
			// box.
			body += "<label for=\"" + id + "\"><input type=\"checkbox\" id=\"" + id + "\" name=\"" + name + "\" value=\"" + value + "\" class=\"sysCheckBox\" " + attPar
				+ (isSelected ? " checked=\"checked\"" : string.Empty)
				+ (isDisabled ? " disabled=\"disabled\"" : string.Empty)
				+ "/>" + txt + "</label>";
			return body;
		}

		/// <summary>
		/// XmlTextarea
		/// </summary>
		/// <param name="controlID">controlID</param>
		/// <param name="value">value</param>
		/// <param name="cols">cols</param>
		/// <param name="rows">rows</param>
		/// <param name="attPar">attPar</param>
		/// <returns></returns>
		public static string Textarea(string id, string value, int cols, int rows, string attPar) {
			string body = string.Empty;
			// attPar gets a leading space only when non-empty. value goes between the tags
			// unchanged, so a caller showing file text HTML-encodes it first, as Theme.Edit does.
			body += "<textarea id=\"" + id + "\" name=\"" + id + "\" cols=\"" + cols.ToString() + "\" rows=\"" + rows.ToString() + "\" class=\"sysTextarea\"" + (attPar != string.Empty ? " " + attPar : string.Empty) + ">"
				+ value + "</textarea>";
			return body;
		}

		/// <summary>
		/// XmlImage
		/// </summary>
		/// <param name="src">src</param>
		/// <param name="width">width</param>
		/// <param name="height">height</param>
		/// <returns>body</returns>
		public static string Image(string id, string src, int width, int height, string attPar) {
			string body = string.Empty;
			// id is left out when empty, and width and height when 0, so the browser uses the
			// image's natural size. attPar always follows a single space.
			body += "<img src=\"" + src + "\""
				+ (id != string.Empty ? " id=\"" + id + "\" name=\"" + id + "\"" : string.Empty)
				+ (width != 0 ? " width=\"" + width.ToString() + "\"" : string.Empty)
				+ (height != 0 ? " height=\"" + height.ToString() + "\"" : string.Empty)
				+ " " + attPar
				+ "/>";
			return body;
		}

		/// <summary>
		/// XmlSelect
		/// </summary>
		/// <param name="size">size</param>
		/// <param name="selID">selID</param>
		/// <param name="selName">selName</param>
		/// <param name="idLook">idLook</param>
		/// <param name="onchange">onchange</param>
		/// <returns></returns>
		public static string Select(string id, int size, ArrayList selID, ArrayList selName, string idLook, string onchange) {
			string xmlBody = string.Empty;
			// A size of 0 leaves out the attribute, which gives a drop-down rather than a list
			// box. onchange is written only when non-empty.
			xmlBody += "<select id=" + "\"" + id + "\"" + " name=\"" + id + "\""
				+ (size != 0 ? " size=\"" + size.ToString() + "\"" : string.Empty)
				+ (onchange != string.Empty ? " onchange=\"" + onchange + "\"" : string.Empty)
				+ ">" + "\n";
			// Options are written only when selID and selName have equal counts; otherwise the
			// select stays empty. An option is marked selected, and drawn white on black, when its
			// value's text equals idLook. For example, with selID ["Blue","Red"] and idLook "Red",
			// the second option is selected; with no match the browser shows the first.
			if (selID.Count == selName.Count) {
				for (int i = 0; i < selID.Count; i++) {
					xmlBody += "<option value=\"" + selID[i].ToString() + "\""
						+ (selID[i].ToString() == idLook ? " selected=\"selected\" style=\"background-color:#000000;color:#FFFFFF;\"" : string.Empty)
						+ ">" + selName[i].ToString() + "</option>" + "\n";
				}
			}
			xmlBody += "</select>" + "\n";
			return xmlBody;
		}

		/// <summary>
		/// XmlButton
		/// </summary>
		/// <param name="type">type</param>
		/// <param name="text">text</param>
		/// <param name="onclick">onclick</param>
		/// <returns>body</returns>
		public static string Button(string id, string type, string text, string onclick) {
			string body = string.Empty;
			// A type of "disabled" adds the disabled attribute and falls back to type button. An
			// empty type also gives button, and any other value, such as "reset", is used
			// directly. The id and name pair and onclick are written only when non-empty.
			body += "<input" + (type == "disabled" ? " disabled=\"disabled\"" : string.Empty) + " type=\"" + (type != string.Empty ? (type != "disabled" ? type : "button") : "button") + "\""
				+ (id != string.Empty ? " id=\"" + id + "\" name=\"" + id + "\"" : string.Empty)
				+ " value=\"" + text + "\" class=\"sysButton\""
				+ (onclick != string.Empty ? " onclick=\"" + onclick + "\"" : string.Empty)
				+ " />";
			return body;
		}

		/// <summary>
		/// XmlScript
		/// </summary>
		/// <param name="body">body</param>
		/// <returns>xmlBody</returns>
		public static string Script(string body) {
			string xmlBody = string.Empty;
			// body is written between the script tags unchanged, on its own line.
			xmlBody += "<script type=\"text/javascript\">" + "\n";
			xmlBody += body + "\n";
			xmlBody += "</script>";
			return xmlBody;
		}

		/// <summary>
		/// Editor
		/// </summary>
		/// <param name="controlID">controlID</param>
		/// <param name="content">content</param>
		/// <param name="width">width</param>
		/// <param name="height">height</param>
		/// <param name="toolBar">toolbar</param>
		/// <returns>xmlBody</returns>
		public static string Editor(string controlID, string content, int width, int height, string toolBar) {
			string xmlBody = string.Empty;
			// The hidden input named controlID holds the content and is what the form posts. The
			// iframe, with id controlID plus "___Frame", loads the FCKeditor page and passes it
			// the toolbar name and an InstanceName equal to that input's id. The src starts with
			// ../, so it resolves against the current page's folder. A width or height of 0
			// becomes 100%.
			xmlBody += "<input type=\"hidden\" id=\"" + controlID + "\" name=\"" + controlID + "\" value=\"" + content + "\" style=\"display:none\" />"
				+ "<iframe id=\"" + controlID + "___Frame"
				+ "\" src=\"../Common/Editor/FCKeditor/editor/fckeditor.html?InstanceName=" + controlID + "&amp;Toolbar=" + toolBar
				+ "\" width=\"" + (width != 0 ? width.ToString() : "100%")
				+ "\" height=\"" + (height != 0 ? height.ToString() : "100%")
				+ "\" frameborder=\"0\" scrolling=\"no\">"
				+ "</iframe>";
			return xmlBody;
		}

	}
}
