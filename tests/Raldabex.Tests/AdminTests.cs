/*
 * xUnit tests that drive the admin area of a running site over HTTP through Browser objects and
 * check the messages and pages it returns. All tests share the 'Site' collection fixture, and the
 * admin Browser comes from it already logged in, so its session carries across tests. Tests that
 * change settings, theme or parameters set them back in a finally block, because later tests read
 * the same site. Data.Unique names keep categories and articles from different tests apart.
 */
using System.IO.Compression;
using System.Net;
using System.Text;
using Xunit;

namespace Raldabex.Tests;

/// <summary>后台框架、登录、设置、数据库、主题、引用通告、调用向导与检查更新。</summary>
[Collection("Site")]
public class AdminTests
{
    private readonly SiteFixture site;
    private readonly Browser admin;
    public AdminTests(SiteFixture site) { this.site = site; admin = site.Admin; }

    [Fact]
    public void FrameShowsLoginFormOrMenuAndSystemState()
    {
        // A new Browser starts without cookies, so it sees the site as a guest.
        var guest = new Browser(site.BaseUrl);
        string frame = guest.Get("/Manage/Default.aspx");
        Assert.Contains("管理员登录", frame);
        Assert.Contains("System.Login(this.form.sysUserUID.value", frame);
        Assert.DoesNotContain("System.Get.Page('Setting', 'Basic')", frame);
        // The handler itself, not only the frame page, answers a guest with the login form.
        Assert.Contains("管理员登录", guest.Get("/Manage/Handle.aspx?Class=Setting&Mode=Basic"));
        string panel = admin.Get("/Manage/Default.aspx");
        Assert.Contains("javascript:System.Get.Page('Setting', 'Basic');", panel);
        Assert.Contains("Raldabex v4.0", panel);
        Assert.DoesNotContain("管理员登录", panel);
    }

    [Fact]
    public void LoginRefusesWrongPasswordOrCodeAndLogsOut()
    {
        var user = new Browser(site.BaseUrl);
        string code = user.VerifyCode();
        Assert.Equal("用户名或密码错误。", user.Handle("Class=Entry&Mode=Login&Job=Post", ("sysUserUID", "admin"), ("sysUserPWD", "bad"), ("sysVerifyCode", code)).Message);
        // The same code is sent again; the first check already removed it from the session, so
        // this attempt fails on the code although the password is just as wrong.
        Assert.Equal("验证码错误。", user.Handle("Class=Entry&Mode=Login&Job=Post", ("sysUserUID", "admin"), ("sysUserPWD", "bad"), ("sysVerifyCode", code)).Message);
        user.VerifyCode();
        // A fresh code is in the session, but empty input can never match it.
        Assert.Equal("验证码错误。", user.Handle("Class=Entry&Mode=Login&Job=Post", ("sysUserUID", "admin"), ("sysUserPWD", "admin"), ("sysVerifyCode", "")).Message);
        user.Login("admin", "admin");
        // The password cookie must not hold the plain password.
        Assert.NotEqual("admin", user.Cookie("Manager_PWD"));
        Assert.Contains("系统状态", user.Get("/Manage/Default.aspx"));
        Assert.Equal("已退出。", user.Handle("Class=Entry&Mode=Exit").Message);
        Assert.Contains("管理员登录", user.Get("/Manage/Default.aspx"));
    }

    /// <summary>
    /// Only caption and notice vary; the other basic fields are fixed, so the restoring call in
    /// finally resets them as well.
    /// </summary>
    private (string, string)[] Basic(string caption, string affiche) => new[] { ("sysSettingCaption", caption), ("sysSettingURL", "http://127.0.0.1:8080"),
        ("sysSettingICP", "ICP-1"), ("sysSettingIntro", "介绍"), ("sysSettingKeywords", "k"), ("sysSettingAffiche", affiche), ("sysSettingUploadExt", ".jpg,.png,.gif,.txt") };

    [Fact]
    public void SettingsAreSavedReadBackAndInForce()
    {
        // Two articles exist so that the one-article limit below has something to cut.
        int category = admin.Category(Data.Unique("分类"));
        admin.Article(category, Data.Unique("第一篇"));
        admin.Article(category, Data.Unique("第二篇"));
        Assert.Equal("设置已保存。", admin.Handle("Class=Setting&Mode=Basic&Job=Post", Basic("新的博客名", "<p>新的公告</p>")).Message);
        // The saved notice comes back HTML-encoded in the form value, while the home page below
        // shows it as raw markup.
        Assert.Contains("value=\"&lt;p&gt;新的公告&lt;/p&gt;\"", admin.Handle("Class=Setting&Mode=Basic").Content);
        string home = new Browser(site.BaseUrl).Get("/");
        Assert.Contains("<title>新的博客名</title>", home);
        Assert.Contains("<p>新的公告</p>", home);
        Assert.Equal("参数已保存。", admin.SaveParameters(("ArticleNum", "1")));
        // With ArticleNum 1 the home page must show exactly one article block; finally saves the
        // parameters again without overrides.
        try { Assert.Single(System.Text.RegularExpressions.Regex.Matches(new Browser(site.BaseUrl).Get("/"), "<div class=\"Article\">")); }
        finally { admin.SaveParameters(); }

        Assert.Equal("邮件服务已保存。", admin.Handle("Class=Setting&Mode=Mail&Job=Post", ("sysSettingMailFrom", "me@blog.cn"), ("sysSettingMailHost", "127.0.0.1"),
            ("sysSettingMailPort", "2525"), ("sysSettingMailUID", ""), ("sysSettingMailPWD", "")).Message);
        Assert.Contains("id=\"sysSettingMailPort\" name=\"sysSettingMailPort\" value=\"2525\"", admin.Handle("Class=Setting&Mode=Mail").Content);

        // With these values the visitor side must lose the photo link and refuse board posts;
        // finally saves '1', '1', '10' back.
        Assert.Equal("参数已保存。", admin.SavePlus("0", "0", "10"));
        try
        {
            var visitor = new Browser(site.BaseUrl);
            Assert.DoesNotContain("Go=Photo", visitor.Get("/"));
            Assert.Equal("留言板已关闭。", visitor.Usual("Class=Board&Mode=Post", ("sysBoardAuthor", "a"), ("sysBoardMail", "a@b.cn"), ("sysBoardURL", ""),
                ("sysBoardContent", "一条留言内容"), ("sysBoardVC", visitor.VerifyCode())).Message);
        }
        finally
        {
            admin.SavePlus("1", "1", "10");
            admin.Handle("Class=Setting&Mode=Basic&Job=Post", Basic("Raldabex", "<p>欢迎</p>"));
        }
    }

    [Fact]
    public void DatabaseCacheCountBackupAndSql()
    {
        Assert.Equal("缓存已清除。", admin.Handle("Class=Setting&Mode=Database&Job=CacheClear").Message);
        admin.Category(Data.Unique("统计"));
        // The expected count is fixed at 20 items.
        Assert.Equal("统计完成，共 20 项。", admin.Handle("Class=Setting&Mode=Database&Job=Count").Message);
        Assert.Equal("数据库已备份。", admin.Handle("Class=Setting&Mode=Database&Job=Backup").Message);
        // The backup file is named by today's date.
        Assert.True(File.Exists(Path.Combine(site.SiteDir, "Common/Database/Backup", DateTime.Now.ToString("yyyy-MM-dd") + ".bak")));
        // The statement goes straight to the database and must change one row; the cache is
        // cleared next so the home page reads the new value.
        Assert.Equal("执行完成，影响 1 行。", admin.Handle("Class=Setting&Mode=Database&Job=SQL", ("sysDatabaseSQL", "UPDATE [Raldabex_Setting] SET [set_Value] = 'SQL备案' WHERE [set_Key] = 'ICP'")).Message);
        admin.Handle("Class=Setting&Mode=Database&Job=CacheClear");
        Assert.Contains("SQL备案", new Browser(site.BaseUrl).Get("/"));
        // The database's own error text is passed back as the message.
        Assert.Contains("syntax error", admin.Handle("Class=Setting&Mode=Database&Job=SQL", ("sysDatabaseSQL", "NOT SQL")).Message);
    }

    [Fact]
    public void ThemeIsInstalledChosenAndEdited()
    {
        var zip = new MemoryStream();
        // The archive is disposed before zip.ToArray so its central directory is written;
        // leaveOpen keeps the memory stream usable afterwards.
        using (var archive = new ZipArchive(zip, ZipArchiveMode.Create, true))
            foreach (string file in Directory.GetFiles(Path.Combine(site.Root, "Site/Theme/Mono.Plus"), "*", SearchOption.AllDirectories))
            {
                // Text is rewritten so the installed copy shows 'Powered by Demo' and refers to
                // Theme/Demo, telling it apart from Mono.Plus; entries sit under a top folder
                // 'Demo/'.
                string text = File.ReadAllText(file).Replace("Powered by Raldabex", "Powered by Demo").Replace("Theme/Mono.Plus/", "Theme/Demo/");
                using var entry = new StreamWriter(archive.CreateEntry("Demo/" + Path.GetRelativePath(Path.Combine(site.Root, "Site/Theme/Mono.Plus"), file)).Open());
                entry.Write(text);
            }
        Assert.Contains("alert(\"主题已安装。\")", admin.Upload("/Manage/Handle.aspx?Class=Theme&Mode=Install&Job=Post", "Demo.theme", zip.ToArray()));
        Assert.Contains("<option value=\"Demo\">Demo</option>", admin.Handle("Class=Theme&Mode=Set").Content);
        Assert.Equal("主题已保存。", admin.Handle("Class=Theme&Mode=Set&Job=Post", ("sysSettingTheme", "Demo")).Message);
        try
        {
            Assert.Contains("Powered by Demo", new Browser(site.BaseUrl).Get("/"));
            Assert.Contains("Demo/Layout.xsl", admin.Handle("Class=Theme&Mode=Edit").Content);
            // The editor's textarea content is cut out and HTML-decoded to get the file text as it
            // is stored.
            string code = WebUtility.HtmlDecode(admin.Handle("Class=Theme&Mode=Edit&File=Demo/Layout.xsl").Content.Split("<textarea")[1].Split('>', 2)[1].Split("</textarea>")[0]);
            // The file path is sent in URL-encoded form.
            Assert.Contains("alert(\"已保存。\")", admin.Post("/Manage/Handle.aspx?Class=Theme&Mode=Edit&Job=Post", ("sysFilePath", "Demo%2fLayout.xsl"),
                ("sysFileCode", code.Replace("Powered by Demo", "Powered by Edited"))));
            Assert.Contains("Powered by Edited", new Browser(site.BaseUrl).Get("/"));
        }
        finally { admin.Handle("Class=Theme&Mode=Set&Job=Post", ("sysSettingTheme", "Mono.Plus")); }
    }

    [Fact]
    public void SentTrackbacksAreListedAndDeleted()
    {
        int category = admin.Category(Data.Unique("分类"));
        int target = admin.Article(category, Data.Unique("被引用"));
        // The trackback targets an article on the same site, so sending and receiving both happen
        // here.
        string address = site.BaseUrl + "/Default.aspx?Go=Trackback&ArticleID=" + target;
        var saved = admin.SaveArticle(0, category, Data.Unique("引用别人"), Data.Unique("tb"), "<p>发出引用的文章摘要</p>", trackbacks: address);
        Assert.Equal("文章已保存。", saved.Message);
        Assert.Contains("发出引用的文章摘要", new Browser(site.BaseUrl).Get($"/Article/{target}.aspx"));
        string list = admin.Handle("Class=Global&Mode=Trackback").Content;
        // The id is the checkbox value on the line just before the link to this address.
        int id = Data.Id(list, "value=\"(\\d+)\"[^\\n]*\\n[^\\n]*href=\"" + System.Text.RegularExpressions.Regex.Escape(address) + "\"");
        // The list shows the reply message returned by the receiving side.
        Assert.Contains("(引用通告已接收。)", list);
        Assert.Equal("已删除 1 条记录。", admin.Handle("Class=Global&Mode=Trackback&Job=Delete", ("sysTBItemCheckBox", id.ToString())).Message);
    }

    [Fact]
    public void CallWizardMakesCodeThatLoadsTheScript()
    {
        int category = admin.Category(Data.Unique("分类"));
        string content = admin.Handle("Class=Global&Mode=Mix").Content;
        Assert.Contains($"<option value=\"{category}\">", content);
        // Quotes are escaped because the generated code sits inside a JavaScript string in the
        // page.
        Assert.Contains("src=\\'http://127.0.0.1:8080/CallWizard.aspx?CategoryID='+this.form.sysCategoryID.value+'&amp;Rows='", content);
        admin.Article(category, "向导生成的代码");
        // The script the wizard points to must list the new article's title for that category.
        Assert.Contains("向导生成的代码", new Browser(site.BaseUrl).Get($"/CallWizard.aspx?CategoryID={category}&Rows=10&Length=30"));
    }

    [Fact]
    public void CheckUpdateReadsTheUpdateList()
    {
        string content = admin.Handle("Class=Global&Mode=CheckUpdate").Content;
        // The update list is read from the site's own Service path.
        Assert.Contains(site.BaseUrl + "/Service/Raldabex_Update_List.xml", content);
        // The running version is marked in red, and the newer listed one appears with its message.
        Assert.Contains("<span class=\"sysRed\">Raldabex v4.0</span>", content);
        Assert.Contains("Raldabex v4.1", content);
        Assert.Contains("System.MsgBox.Show('4.1 尚未发布。');", content);
    }
}
