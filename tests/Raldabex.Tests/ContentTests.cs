/*
 * Exercises the admin content screens end to end against the site from SiteFixture. Each test
 * works through the fixture's Admin browser with Handle and Upload, asserting the exact Message
 * text and scraping IDs or counts out of the Content HTML. It then uses a fresh browser from
 * Visitor, which starts with no cookies, to check what the public pages show. Names, labels and
 * texts come from Data.Unique so tests sharing the site's data find only their own rows. Mail
 * replies are checked by pointing the mail settings at an SmtpListener opened inside the test.
 */
using System.Net;
using System.Text.RegularExpressions;
using Xunit;

namespace Raldabex.Tests;

/// <summary>后台的内容管理：分类、标签、文章、评论、页面、用户、链接、附件、相册、留言。</summary>
[Collection("Site")]
public class ContentTests
{
    private readonly SiteFixture site;
    private readonly Browser admin;
    public ContentTests(SiteFixture site) { this.site = site; admin = site.Admin; }

    private Browser Visitor() => new Browser(site.BaseUrl);

    /// <summary>
    /// Reads one category's article count from the list: the checkbox line with its ID, the next
    /// line, then the number before 篇文章. It returns "" when the row is absent.
    /// </summary>
    private string Count(int category) =>
        Regex.Match(admin.Handle("Class=Category&Mode=List").Content, $"value=\"{category}\"[^\\n]*\\n[^\\n]*value=\"-?\\d+\"[^/]*/> (\\d+) 篇文章").Groups[1].Value;

    [Fact]
    public void CategoriesAreAddedRenamedOrderedMovedAndDeleted()
    {
        string toName = Data.Unique("新类");
        int from = admin.Category(Data.Unique("旧类")), to = admin.Category(toName);
        admin.Article(from, Data.Unique("要转移"));
        Assert.Equal("1", Count(from));
        string rename = Data.Unique("改名,"), label = Data.Unique("r");
        // Each sysCategoryItemCheckBox starts a group of name, label and sorting fields for that
        // row, matched by position. The first row gets a new name, label and sorting -5, the
        // second keeps its values, and the _Add fields are left blank.
        Assert.Equal("分类已保存。", admin.Handle("Class=Category&Mode=List&Job=Post", ("sysCategoryItemCheckBox", from.ToString()), ("sysCategoryName", rename),
            ("sysCategoryLabel", label), ("sysCategorySorting", "-5"), ("sysCategoryItemCheckBox", to.ToString()), ("sysCategoryName", toName), ("sysCategoryLabel", ""),
            ("sysCategorySorting", "0"), ("sysCategoryName_Add", ""), ("sysCategoryLabel_Add", ""), ("sysCategorySorting_Add", "0")).Message);
        // Only the first item of the public sidebar is captured, so the test expects the renamed
        // category, at sorting -5, to be listed first.
        Assert.Contains(rename, Regex.Match(Visitor().Get($"/Category/{label}/1.aspx"), "id=\"SideCategorys\"><h3>分类</h3><ul><li>(.*?)</li>").Groups[1].Value);
        // An all-digit label such as 123 on the add row is rejected.
        Assert.Equal("分类标签名只能由字母、数字、下划线和连字符组成，不能全为数字，也不能重复。", admin.Handle("Class=Category&Mode=List&Job=Post",
            ("sysCategoryItemCheckBox", ""), ("sysCategoryName", ""), ("sysCategoryLabel", ""), ("sysCategorySorting", ""),
            ("sysCategoryName_Add", "x"), ("sysCategoryLabel_Add", "123"), ("sysCategorySorting_Add", "0")).Message);

        // The category still holds an article, so nothing is deleted until the article is moved
        // below.
        Assert.Equal("已删除 0 个分类（有文章的分类需先转移文章）。", admin.Handle("Class=Category&Mode=List&Job=Delete", ("sysCategoryItemCheckBox", from.ToString())).Message);
        Assert.Equal("请选择两个不同的分类。", admin.Handle("Class=Category&Mode=LotMove&Job=Post", ("sysCategoryFrom", from.ToString()), ("sysCategoryTo", from.ToString())).Message);
        Assert.Equal("已转移 1 篇文章。", admin.Handle("Class=Category&Mode=LotMove&Job=Post", ("sysCategoryFrom", from.ToString()), ("sysCategoryTo", to.ToString())).Message);
        Assert.Equal("0", Count(from));
        Assert.Equal("1", Count(to));
        Assert.Equal("已删除 1 个分类（有文章的分类需先转移文章）。", admin.Handle("Class=Category&Mode=List&Job=Delete", ("sysCategoryItemCheckBox", from.ToString())).Message);
        Assert.DoesNotContain(rename, admin.Handle("Class=Category&Mode=List").Content);
    }

    /// <summary>
    /// Decodes entities before matching so a tag is compared as plain text; "" means there is no
    /// row for that tag.
    /// </summary>
    private string TagCount(string tag) =>
        Regex.Match(WebUtility.HtmlDecode(admin.Handle("Class=Tag&Mode=List").Content), "name=\"sysTagName\" value=\"" + tag + "\"[^/]*/> (\\d+) 篇文章").Groups[1].Value;

    [Fact]
    public void TagsAreRenamedAddedAndDeletedWithArticleCounts()
    {
        string tag = Data.Unique("标"), renamed = Data.Unique("新标"), added = Data.Unique("加标");
        int category = admin.Category(Data.Unique("分类"));
        int id = admin.Article(category, Data.Unique("有标签的文章"), tags: tag + ",共同");
        // The second article also carries a tag that merely contains tag as a substring, so the
        // count of 2 and the later checks show that only the exact tag is counted, renamed and
        // removed.
        int near = admin.Article(category, Data.Unique("相近标签的文章"), tags: "前" + tag + ",共同," + tag);
        Assert.Equal("2", TagCount(tag));
        // One post renames the checked tag and adds a new one, which starts with 0 articles.
        Assert.Equal("标签已保存。", admin.Handle("Class=Tag&Mode=List&Job=Post", ("sysTagItemCheckBox", tag), ("sysTagName", renamed), ("sysTagName_Add", added)).Message);
        Assert.Equal("2", TagCount(renamed));
        Assert.Equal("0", TagCount(added));
        Assert.Contains(renamed + ",共同", admin.Handle("Class=Article&Mode=Post&ID=" + id).Content);
        Assert.Contains($"value=\"前{tag},共同,{renamed}\"", admin.Handle("Class=Article&Mode=Post&ID=" + near).Content);
        Assert.Equal("标签已删除。", admin.Handle("Class=Tag&Mode=List&Job=Delete", ("sysTagItemCheckBox", renamed)).Message);
        // After deletion the tag row is gone, so TagCount finds nothing.
        Assert.Equal("", TagCount(renamed));
        Assert.Contains("value=\"共同\"", admin.Handle("Class=Article&Mode=Post&ID=" + id).Content);
        Assert.Contains($"value=\"前{tag},共同\"", admin.Handle("Class=Article&Mode=Post&ID=" + near).Content);
    }

    [Fact]
    public void ArticlesAreWrittenEditedListedVerifiedAndDeletedWithCounts()
    {
        int first = admin.Category(Data.Unique("甲")), second = admin.Category(Data.Unique("乙"));
        string title = Data.Unique("新文章"), tag = Data.Unique("文'标");
        Assert.Equal("标题应为3到100个字符。", admin.SaveArticle(0, first, "短", "short-label", "x").Message);
        Assert.Equal("标签名只能由字母、数字、下划线和连字符组成，且不能全为数字。", admin.SaveArticle(0, first, title, "12345", "x").Message);
        Assert.Equal("请选择分类。", admin.SaveArticle(0, 0, title, Data.Unique("l"), "x").Message);
        int id = admin.Article(first, title, "<p>草稿内容</p>", tags: tag, verify: "0");
        Assert.Contains($"System.Article.TagsSelectInsert('{tag.Replace("'", "\\u0027")}')", admin.Handle("Class=Article&Mode=SelectTags", ("sysTag", tag.Substring(0, 4))).Content);
        Assert.Equal("1", Count(first));
        // verify 0 keeps the article off the public home page.
        Assert.DoesNotContain(title, Visitor().Get("/"));

        string label = Data.Unique("edited");
        // Saving under another category moves the count from first to second.
        Assert.Equal("文章已保存。", admin.SaveArticle(id, second, title, label, "<p>改过的内容</p>", tag, "0").Message);
        Assert.Equal("0", Count(first));
        Assert.Equal("1", Count(second));
        Assert.Contains(title, admin.Handle($"Class=Article&Mode=List&CategoryID={second}").Content);
        Assert.DoesNotContain(title, admin.Handle($"Class=Article&Mode=List&CategoryID={first}").Content);
        Assert.Contains(title, admin.Handle("Class=Article&Mode=List&Key=" + Uri.EscapeDataString("改过的")).Content);
        // A key with a backslash must come back doubled inside the JavaScript string of the pager
        // call.
        Assert.Contains("System.Article.SelectPage(0, 'C:\\\\', '1')", admin.Handle("Class=Article&Mode=List&Key=" + Uri.EscapeDataString("C:\\") + "&Page=2").Content);

        // Verifying the article makes it reachable at its new label.
        Assert.Equal("已审核 1 篇文章。", admin.Handle("Class=Article&Mode=List&Job=Verify&State=1", ("sysArticleItemCheckBox", id.ToString())).Message);
        Assert.Contains("<p>改过的内容</p>", Visitor().Get($"/Article/{label}.aspx"));
        Assert.StartsWith("已删除", admin.Handle("Class=Article&Mode=List&Job=Delete", ("sysArticleItemCheckBox", id.ToString())).Message);
        Assert.Equal("0", Count(second));
        // The tag row remains after the only article using it is deleted, now showing 0.
        Assert.Equal("0", TagCount(tag));
        Assert.DoesNotContain(title, admin.Handle("Class=Article&Mode=List").Content);
    }

    /// <summary>
    /// Points the site's mail settings at a local port with no credentials, so replies go to the
    /// test's SmtpListener.
    /// </summary>
    private void SetMail(int port) => admin.Handle("Class=Setting&Mode=Mail&Job=Post", ("sysSettingMailFrom", "blog@example.com"),
        ("sysSettingMailHost", "127.0.0.1"), ("sysSettingMailPort", port.ToString()), ("sysSettingMailUID", ""), ("sysSettingMailPWD", ""));

    [Fact]
    public void CommentsAreListedRepliedByMailVerifiedAndDeleted()
    {
        int id = admin.Article(admin.Category(Data.Unique("分类")), Data.Unique("待回复"));
        var visitor = Visitor();
        string text = Data.Unique("需要回复的评论");
        // The verify code is read by the same visitor that posts, so the image request and the
        // post share that browser's cookies.
        visitor.Usual("Class=Comment&Mode=Post&ArticleID=" + id, ("sysCommentAuthor", "读者"), ("sysCommentMail", "reader@example.com"), ("sysCommentURL", ""),
            ("sysCommentContent", text), ("sysCommentVC", visitor.VerifyCode()));
        // The comment ID is taken from the Reply link whose text is this comment.
        int comment = Data.Id(admin.Handle("Class=Comment&Mode=List").Content, "System\\.Comment\\.Reply\\((\\d+)\\);\"[^>]*>" + text);
        Assert.Contains(text, admin.Handle("Class=Comment&Mode=Reply&ID=" + comment).Content);
        // The listener is disposed when the test method ends.
        using var smtp = new SmtpListener();
        SetMail(smtp.Port);
        // ToMail 1 mails the commenter, and Verify 0 keeps the comment off the article page.
        Assert.Equal("回复已保存。", admin.Handle("Class=Comment&Mode=Reply&ID=" + comment + "&Job=Post", ("sysCommentReply", "<p>谢谢支持</p>"),
            ("sysCommentVerify", "0"), ("sysCommentToMail", "1")).Message);
        string mail = smtp.WaitForMessage();
        Assert.Contains("To: reader@example.com", mail);
        Assert.DoesNotContain(text, visitor.Get($"/Article/{id}.aspx"));
        // Posting the same reply with Verify 1 and ToMail 0 makes it public without sending mail.
        admin.Handle("Class=Comment&Mode=Reply&ID=" + comment + "&Job=Post", ("sysCommentReply", "<p>谢谢支持</p>"), ("sysCommentVerify", "1"), ("sysCommentToMail", "0"));
        Assert.Contains("<div class=\"Reply\"><p>谢谢支持</p></div>", visitor.Get($"/Article/{id}.aspx"));
        Assert.StartsWith("已删除", admin.Handle("Class=Comment&Mode=List&Job=Delete", ("sysCommentItemCheckBox", comment.ToString())).Message);
        Assert.DoesNotContain(text, visitor.Get($"/Article/{id}.aspx"));
    }

    private (string Message, string Content) SavePage(int id, string title, string label, string verify = "1") =>
        admin.Handle($"Class=Page&Mode=Post&ID={id}&Job=Post", ("sysPageTitle", title), ("sysPageLabel", label), ("sysPageContent", "<p>页面</p>"),
            ("sysPageSorting", "0"), ("sysPageIsNav", "0"), ("sysPageVerify", verify));

    [Fact]
    public void PagesAreWrittenEditedListedAndDeleted()
    {
        string title = Data.Unique("页面"), label = Data.Unique("pg");
        Assert.Equal("页面已保存。", SavePage(0, title, label).Message);
        // A second page with the same label is rejected.
        Assert.Equal("标签名已被其他页面使用。", SavePage(0, Data.Unique("页面"), label).Message);
        int id = Data.Id(admin.Handle("Class=Page&Mode=List").Content, "System\\.Page\\.Edit\\((\\d+)\\);\" title=\"" + title);
        Assert.Contains($"value=\"{label}\"", admin.Handle("Class=Page&Mode=Post&ID=" + id).Content);
        Assert.Equal("页面已保存。", SavePage(id, title + "改", label, "0").Message);
        // After the page is saved with verify 0, the public URL reports that it does not exist.
        Assert.Contains("页面不存在。", Visitor().Get("/Default.aspx?Go=Page&Label=" + label));
        Assert.StartsWith("已删除", admin.Handle("Class=Page&Mode=List&Job=Delete", ("sysPageItemCheckBox", id.ToString())).Message);
        Assert.DoesNotContain(title, admin.Handle("Class=Page&Mode=List").Content);
    }

    private (string Message, string Content) SaveUser(int id, string uid, string pwd, string name, string verify = "1") =>
        admin.Handle($"Class=User&Mode=Post&ID={id}&Job=Post", ("sysUserUID", uid), ("sysUserPWD", pwd), ("sysUserName", name), ("sysUserVerify", verify));

    [Fact]
    public void UsersAreAddedEditedListedAndDeletedButNotOneself()
    {
        string uid = Data.Unique("u");
        // A two-character user name falls below the 3 to 20 range.
        Assert.Equal("用户名应为3到20个字符。", SaveUser(0, "ab", "pw", "名").Message);
        Assert.Equal("请填写密码。", SaveUser(0, uid, "", "名").Message);
        Assert.Equal("用户已保存。", SaveUser(0, uid, "secret", "编辑").Message);
        Assert.Equal("帐户已存在！", SaveUser(0, uid, "secret", "编辑").Message);
        // A separate browser logs in as the new user; Login throws if that fails.
        new Browser(site.BaseUrl).Login(uid, "secret");
        int id = Data.Id(admin.Handle("Class=User&Mode=List").Content, "System\\.User\\.Edit\\((\\d+)\\);\"[^>]*>编辑</a> \\(" + uid);
        // Re-saves the user with verify 0 and an empty password; the login below must then fail
        // with the generic error.
        Assert.Equal("用户已保存。", SaveUser(id, uid, "", "停用的编辑", "0").Message);
        var user = new Browser(site.BaseUrl);
        Assert.Equal("用户名或密码错误。", user.Handle("Class=Entry&Mode=Login&Job=Post", ("sysUserUID", uid), ("sysUserPWD", "secret"), ("sysVerifyCode", user.VerifyCode())).Message);
        // ID 1 is sent along with the new user, and the test expects the "(admin," entry to
        // survive this delete.
        Assert.StartsWith("已删除", admin.Handle("Class=User&Mode=List&Job=Delete", ("sysUserItemCheckBox", id + ",1")).Message);
        Assert.Contains("(admin,", admin.Handle("Class=User&Mode=List").Content);
        Assert.DoesNotContain(uid, admin.Handle("Class=User&Mode=List").Content);
    }

    [Fact]
    public void LinksAreManagedAndVisitorRequestsVerified()
    {
        string asked = Data.Unique("友链");
        var visitor = Visitor();
        // Submits a visitor's link request; its ID is then found by the sysRed span that precedes
        // the name in the admin list.
        visitor.Usual("Class=Fellow&Mode=Add", ("sysFellowName", asked), ("sysFellowURL", "http://friend.example.com"), ("sysFellowExplain", "朋友"));
        int id = Data.Id(admin.Handle("Class=Fellow&Mode=List").Content, "System\\.Fellow\\.Edit\\((\\d+)\\);\"[^>]*><span class=\"sysRed\">" + asked);
        Assert.Contains("value=\"http://friend.example.com\"", admin.Handle("Class=Fellow&Mode=Post&ID=" + id).Content);
        // IsIndex 1 and Verify 1 are expected to put the link on the links page with its style,
        // and in the home page's SideFellows block.
        Assert.Equal("链接已保存。", admin.Handle($"Class=Fellow&Mode=Post&ID={id}&Job=Post", ("sysFellowName", asked), ("sysFellowURL", "http://friend.example.com"),
            ("sysFellowExplain", "朋友"), ("sysFellowStyle", "color:red"), ("sysFellowSorting", "0"), ("sysFellowIsIndex", "1"), ("sysFellowVerify", "1")).Message);
        Assert.Contains("style=\"color:red\" target=\"_blank\">" + asked, visitor.Get("/Default.aspx?Go=Fellow"));
        // Split throws IndexOutOfRangeException if the home page has no SideFellows block.
        Assert.Contains(asked, visitor.Get("/").Split("id=\"SideFellows\"")[1]);
        Assert.StartsWith("已删除", admin.Handle("Class=Fellow&Mode=List&Job=Delete", ("sysFellowItemCheckBox", id.ToString())).Message);
        Assert.DoesNotContain(asked, visitor.Get("/Default.aspx?Go=Fellow"));
    }

    /// <summary>
    /// A small PNG kept inline as base64 for the upload tests.
    /// </summary>
    private static byte[] Png() => Convert.FromBase64String("iVBORw0KGgoAAAANSUhEUgAAAGQAAABkCAIAAAD/gAIDAAAAoklEQVR42u3QMQ0AAAgDsMlBIhKRhQU+niZV0EwXR1EgS5YsWbJkKZAlS5YsWbIUyJIlS5YsWQpkyZIlS5YsBbJkyZIlS5YCWbJkyZIlS4EsWbJkyZKlQJYsWbJkyVIgS5YsWbJkKZAlS5YsWbIUyJIlS5YsWQpkyZIlS5YsBbJkyZIlS5YCWbJkyZIlS4EsWbJkyZKlQJYsWbJkyVIgS9a3BVXN8aurHpJVAAAAAElFTkSuQmCC");

    [Fact]
    public void AttachmentsAreUploadedWatermarkedListedAndDeleted()
    {
        const string url = "/Manage/Handle.aspx?Class=Upload&Mode=Attach&Job=Post&EditorID=sysArticleContent&StateID=sysUploadFilesList";
        // A file named .exe is refused by type.
        Assert.Contains("alert(\"不允许上传这种类型的文件。\")", admin.Upload(url, "run.exe", new byte[] { 1, 2 }));
        string answer = admin.Upload(url, "photo.png", Png());
        Assert.Contains("alert(\"文件 photo.png 已上传。\")", answer);
        string path = Regex.Match(answer, "System.Get.ImageHTML\\('(/Attach/Matter/[^']+)'\\)").Groups[1].Value;
        Assert.Contains("System.Set.EditorInsert('sysArticleContent',", answer);
        byte[] image = Visitor().Send(HttpMethod.Get, path).Content.ReadAsByteArrayAsync().Result;
        // The stored file keeps the 8-byte PNG signature but differs from the upload, so the site
        // rewrote the image.
        Assert.Equal(Png().Take(8), image.Take(8));
        Assert.NotEqual(Png(), image);
        // No temporary .tmp copy may remain next to the stored file.
        Assert.False(File.Exists(Path.Combine(site.SiteDir, path.TrimStart('/') + ".tmp")));
        // The attachment ID sits on the line before the link to the stored path, which is
        // regex-escaped here.
        int id = Data.Id(admin.Handle("Class=Attach&Mode=List").Content, "value=\"(\\d+)\"[^\\n]*\\n[^\\n]*href=\"" + Regex.Escape(path));
        Assert.Equal("文件已删除。", admin.Handle("Class=Attach&Mode=List&Job=Delete", ("sysAttachItemCheckBox", id.ToString())).Message);
        // Deleting the record also removes the file from the site directory.
        Assert.False(File.Exists(Path.Combine(site.SiteDir, path.TrimStart('/'))));
    }

    [Fact]
    public void AlbumsAndPhotosAreManagedAndShown()
    {
        string album = Data.Unique("相册");
        // An empty album name fails the 1 to 50 character rule.
        Assert.Equal("相册名称应为1到50个字符。", admin.Handle("Class=Photo&Mode=Album&ID=0&Job=Post", ("sysAlbumName", ""), ("sysAlbumIntro", ""), ("sysAlbumSorting", "0"), ("sysAlbumVerify", "1")).Message);
        Assert.Equal("相册已保存。", admin.Handle("Class=Photo&Mode=Album&ID=0&Job=Post", ("sysAlbumName", album), ("sysAlbumIntro", "介绍"), ("sysAlbumSorting", "0"), ("sysAlbumVerify", "1")).Message);
        int id = Data.Id(admin.Handle("Class=Photo&Mode=List").Content, "System\\.Album\\.This\\((\\d+)\\);\"><img[^>]*/></a><br/>" + album);
        // Uploading with AlbumID=0 is refused; the real album ID is used next.
        Assert.Contains("alert(\"请先选择相册。\")", admin.Upload("/Manage/Handle.aspx?Class=Upload&Mode=Photo&Job=Post&AlbumID=0&StateID=sysUploadFilesList", "p.png", Png()));
        Assert.Contains("alert(\"文件 p.png 已上传。\")", admin.Upload($"/Manage/Handle.aspx?Class=Upload&Mode=Photo&Job=Post&AlbumID={id}&StateID=sysUploadFilesList", "p.png", Png()));
        string list = admin.Handle($"Class=Photo&Mode=List&AlbumID={id}").Content;
        // The first Edit link in the album's list belongs to the only photo uploaded into it.
        int photo = Data.Id(list, "System\\.Photo\\.Edit\\((\\d+)\\)");
        Assert.Equal("图片已保存。", admin.Handle($"Class=Photo&Mode=Edit&ID={photo}&Job=Post", ("sysPhotoName", "风景"), ("sysPhotoIntro", "山水"), ("sysPhotoVerify", "1")).Message);
        // The cover answer must show an image under /Attach/Photo/ for this album.
        string cover = admin.Handle($"Class=Photo&Mode=List&Job=PhotoToCover&ID={photo}&AlbumID={id}").Content;
        Assert.Matches($"System\\.Album\\.This\\({id}\\);\"><img src=\"/Attach/Photo/", cover);

        var visitor = Visitor();
        Assert.Contains($"href=\"/Photo/{id}/1.aspx\"", visitor.Get("/Default.aspx?Go=Photo"));
        Assert.Contains("风景", visitor.Get($"/Photo/{id}/1.aspx"));
        // LockState 0 removes the album from the public photo index.
        admin.Handle($"Class=Photo&Mode=List&Job=AlbumLock&ID={id}&LockState=0");
        Assert.DoesNotContain($"/Photo/{id}/1.aspx", visitor.Get("/Default.aspx?Go=Photo"));
        // The photo is deleted first, then the album itself.
        Assert.Equal("文件已删除。", admin.Handle($"Class=Photo&Mode=List&Job=PhotoDelete&AlbumID={id}", ("sysPhotoItemCheckBox", photo.ToString())).Message);
        Assert.Equal("相册已删除。", admin.Handle($"Class=Photo&Mode=List&Job=AlbumDelete&ID={id}").Message);
        Assert.DoesNotContain(album, admin.Handle("Class=Photo&Mode=List").Content);
    }

    [Fact]
    public void GuestbookIsRepliedByMailVerifiedAndDeleted()
    {
        var visitor = Visitor();
        string text = Data.Unique("请回复这条留言");
        visitor.Usual("Class=Board&Mode=Post", ("sysBoardAuthor", "来客"), ("sysBoardMail", "guest@example.com"), ("sysBoardURL", ""),
            ("sysBoardContent", text), ("sysBoardVC", visitor.VerifyCode()));
        // The message ID is taken from the Reply link showing this text.
        int id = Data.Id(admin.Handle("Class=Board&Mode=List").Content, "System\\.Board\\.Reply\\((\\d+)\\);\"[^>]*>" + text);
        Assert.Contains(text, admin.Handle("Class=Board&Mode=Reply&ID=" + id).Content);
        using var smtp = new SmtpListener();
        SetMail(smtp.Port);
        Assert.Equal("回复已保存。", admin.Handle($"Class=Board&Mode=Reply&ID={id}&Job=Post", ("sysBoardReply", "<p>已收到</p>"), ("sysBoardVerify", "0"), ("sysBoardToMail", "1")).Message);
        Assert.Contains("To: guest@example.com", smtp.WaitForMessage());
        Assert.DoesNotContain(text, visitor.Get("/Board.aspx"));
        admin.Handle($"Class=Board&Mode=Reply&ID={id}&Job=Post", ("sysBoardReply", "<p>已收到</p>"), ("sysBoardVerify", "1"), ("sysBoardToMail", "0"));
        Assert.Contains("<div class=\"Reply\"><p>已收到</p></div>", visitor.Get("/Board.aspx"));
        // Deleting by ID must report exactly one removed message.
        Assert.Equal("已删除 1 条留言。", admin.Handle("Class=Board&Mode=List&Job=Delete", ("sysBoardItemCheckBox", id.ToString())).Message);
        Assert.DoesNotContain(text, visitor.Get("/Board.aspx"));
    }
}
