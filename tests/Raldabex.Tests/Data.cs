/*
 * Builds test data through the same admin Handle requests that the admin scripts send. The Browser
 * extension methods post a full form, then recover the new record's ID by matching the returned or
 * listed HTML with Id. Id HTML-decodes first and throws when nothing matches. Unique keeps names
 * distinct so those patterns hit only the record just made. The settings helpers post fixed
 * default values plus any overrides.
 */
using System.Net;
using System.Text.RegularExpressions;

namespace Raldabex.Tests;

/// <summary>通过后台处理（与后台脚本提交的字段相同）准备测试数据。</summary>
public static class Data
{
    /// <summary>
    /// The "N" Guid format is 32 lowercase hex digits without hyphens, so "u" becomes "u" plus 8 of
    /// them.
    /// </summary>
    public static string Unique(string prefix) => prefix + Guid.NewGuid().ToString("N").Substring(0, 8);

    public static int Category(this Browser admin, string name, string label = "")
    {
        // Existing rows are sent as one blank group, and only the _Add fields carry the new
        // category.
        var answer = admin.Handle("Class=Category&Mode=List&Job=Post", ("sysCategoryItemCheckBox", ""), ("sysCategoryName", ""), ("sysCategoryLabel", ""),
            ("sysCategorySorting", ""), ("sysCategoryName_Add", name), ("sysCategoryLabel_Add", label), ("sysCategorySorting_Add", "0"));
        // The ID is the checkbox value on the line before the input holding this name.
        return Id(answer.Content, "name=\"sysCategoryItemCheckBox\" value=\"(\\d+)\"[^\\n]*\\n[^\\n]*name=\"sysCategoryName\" value=\"" + Regex.Escape(name) + "\"");
    }

    public static (string Message, string Content) SaveArticle(this Browser admin, int id, int category, string title, string label, string content,
        string tags = "", string verify = "1", string put = "0", string password = "", string trackbacks = "", string publish = "")
    {
        return admin.Handle("Class=Article&Mode=Post&ID=" + id + "&Job=Post", ("sysArticleCategoryID", category.ToString()), ("sysArticleTitle", title),
            ("sysArticleTags", tags), ("sysArticleLabel", label), ("sysArticleContent", content), ("sysArticlePublish", publish), ("sysArticleVerify", verify),
            ("sysArticlePut", put), ("sysArticlePassword", password), ("sysArticleTrackbackList", trackbacks));
    }

    public static int Article(this Browser admin, int category, string title, string content = "<p>内容</p>", string tags = "", string verify = "1",
        string put = "0", string password = "", string publish = "")
    {
        string label = Unique("a");
        // Each article gets a fresh random label; any message other than the saved text throws.
        var answer = admin.SaveArticle(0, category, title, label, content, tags, verify, put, password, "", publish);
        if (answer.Message != "文章已保存。") throw new Exception(answer.Message);
        return ArticleId(admin, title);
    }

    /// <summary>
    /// Searches the list by title and takes the first Edit link whose title attribute equals it.
    /// </summary>
    public static int ArticleId(this Browser admin, string title) =>
        Id(admin.Handle("Class=Article&Mode=List&Key=" + Uri.EscapeDataString(title)).Content, "System\\.Article\\.Edit\\((\\d+)\\);\" title=\"" + Regex.Escape(title) + "\"");

    public static readonly Dictionary<string, string> Parameters = new()
    {
        ["sysSettingArticleNum"] = "10", ["sysSettingCommentNum"] = "10", ["sysSettingAppendArticleNum"] = "10", ["sysSettingAppendHotArticleNum"] = "10",
        ["sysSettingAppendRandomArticleNum"] = "5", ["sysSettingAppendCommentNum"] = "10", ["sysSettingAppendTagNum"] = "30", ["sysSettingWMSeat"] = "9",
        ["sysSettingBokeCCID"] = "0", ["sysSettingAutoVerifyComment"] = "1", ["sysSettingAutoVerifyTrackback"] = "1", ["sysSettingSwitchComment"] = "1",
        ["sysSettingSwitchTrackback"] = "1"
    };

    /// <summary>保存系统参数：默认值加上改动</summary>
    public static string SaveParameters(this Browser admin, params (string, string)[] changes)
    {
        // The defaults are copied so Parameters itself never changes; ("ArticleNum", "5")
        // overrides sysSettingArticleNum, and unknown keys are added.
        var fields = new Dictionary<string, string>(Parameters);
        foreach (var (key, value) in changes) fields["sysSetting" + key] = value;
        return admin.Handle("Class=Setting&Mode=Parameter&Job=Post", fields.Select(f => (f.Key, f.Value)).ToArray()).Message;
    }

    /// <summary>保存扩展参数：相册与留言板开关、留言每页条数，其余为默认值</summary>
    public static string SavePlus(this Browser admin, string photoSwitch = "1", string boardSwitch = "1", string boardNum = "10") =>
        admin.Handle("Class=Setting&Mode=Plus&Job=Post", ("sysSettingPlusPhotoSwitch", photoSwitch), ("sysSettingPlusPhotoNum", "12"), ("sysSettingPlusBoardSwitch", boardSwitch),
            ("sysSettingPlusBoardNum", boardNum), ("sysSettingPlusPhotoAutoVerify", "1"), ("sysSettingPlusBoardAutoVerify", "1")).Message;

    public static string SaveSpam(this Browser admin, string filter) => admin.Handle("Class=Setting&Mode=Spam&Job=Post", ("sysSettingFilter", filter)).Message;

    public static int Id(string html, string pattern)
    {
        // Patterns are written against decoded text; int.Parse throws if group 1 is not a number.
        var match = Regex.Match(WebUtility.HtmlDecode(html), pattern);
        if (!match.Success) throw new Exception("没有找到：" + pattern);
        return int.Parse(match.Groups[1].Value);
    }
}
