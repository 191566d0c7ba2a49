/*
 * Drives the site as an anonymous visitor over HTTP, after the shared admin Browser from
 * SiteFixture creates categories, articles, pages and links or changes settings. Data.Unique gives
 * each test its own names, so tests sharing one site database don't collide. Assertions match text
 * in returned HTML, in the Message and Content pair from Usual calls, or in raw responses. A test
 * that changes parameters, spam words or plus settings resets them in a finally block, because
 * later tests use the same site.
 */
using System.Net;
using Xunit;

namespace Raldabex.Tests;

/// <summary>访客的各项操作。</summary>
[Collection("Site")]
public class VisitorTests
{
    private readonly SiteFixture site;
    private readonly Browser admin;
    public VisitorTests(SiteFixture site) { this.site = site; admin = site.Admin; }

    /// <summary>
    /// Each call gives a fresh Browser with no earlier requests behind it. Tests reuse one instance
    /// where a verify code or the guest cookie must carry between requests.
    /// </summary>
    private Browser Visitor() => new Browser(site.BaseUrl);

    /// <summary>
    /// Keeps the text from the Main div up to the Side div, so titles shown in the sidebar can't
    /// satisfy list assertions. A page without a Main div makes IndexOf return -1, and Substring
    /// then throws.
    /// </summary>
    private static string MainPart(string page) => page.Substring(page.IndexOf("<div id=\"Main\">")).Split("<div id=\"Side\">")[0];

    [Fact]
    public void HomeListsNewestVerifiedArticlesPinnedFirstInPagesWithSidebar()
    {
        string tag = Data.Unique("t");
        int category = admin.Category(Data.Unique("分类"));
        string pinned = Data.Unique("置顶"), newer = Data.Unique("较新"), draft = Data.Unique("草稿");
        // The pinned article gets an old publish date, so its coming before the newer article
        // shows that pinning beats date order.
        admin.Article(category, pinned, tags: tag, put: "1", publish: "2000-01-01 00:00:00");
        admin.Article(category, newer, tags: tag);
        admin.Article(category, draft, verify: "0");
        string home = Visitor().Get("/");
        Assert.True(MainPart(home).IndexOf(pinned) < MainPart(home).IndexOf(newer));
        Assert.DoesNotContain(draft, home);
        Assert.Contains(tag, home.Split("id=\"SideTags\"")[1]);
        Assert.Contains("分类：", home);
        // With ArticleNum at 1 each list page holds one article, so page 1 of the category shows
        // the pinned one and page 2 the newer one.
        Assert.Equal("参数已保存。", admin.SaveParameters(("ArticleNum", "1")));
        try
        {
            Assert.Contains(pinned, MainPart(Visitor().Get($"/Category/{category}/1.aspx")));
            Assert.Contains(newer, MainPart(Visitor().Get($"/Category/{category}/2.aspx")));
        }
        finally { admin.SaveParameters(); }
    }

    [Fact]
    public void CategoryByLabelOrIdListsOnlyItsArticles()
    {
        string label = Data.Unique("c");
        int category = admin.Category(Data.Unique("分类"), label), other = admin.Category(Data.Unique("分类"));
        string mine = Data.Unique("本类"), theirs = Data.Unique("他类");
        admin.Article(category, mine);
        admin.Article(other, theirs);
        // The same category is reached by its label and by its numeric id, and both must list only
        // its own article.
        foreach (string url in new[] { $"/Category/{label}/1.aspx", $"/Category/{category}/1.aspx" })
        {
            string page = MainPart(Visitor().Get(url));
            Assert.Contains(mine, page);
            Assert.DoesNotContain(theirs, page);
        }
    }

    [Fact]
    public void SearchFindsTitleOrContent()
    {
        string word = Data.Unique("词");
        string byContent = Data.Unique("标题");
        admin.Article(admin.Category(Data.Unique("分类")), byContent, "<p>正文含有" + word + "</p>");
        // The word is only in the body, so a match shows that content is searched; a word that
        // appears nowhere must not return the article.
        Assert.Contains(byContent, MainPart(Visitor().Get("/Search/" + Uri.EscapeDataString(word) + "/1.aspx")));
        Assert.DoesNotContain(byContent, MainPart(Visitor().Get("/Search/" + Uri.EscapeDataString(Data.Unique("无")) + "/1.aspx")));
    }

    [Fact]
    public void TagPagesListTaggedArticlesAndArticleTagsLinkThere()
    {
        string tag = Data.Unique("标签");
        string title = Data.Unique("有标签");
        int category = admin.Category(Data.Unique("分类"));
        admin.Article(category, title, tags: tag + ",其他");
        string link = "/Tag/" + WebUtility.UrlEncode(tag) + ".aspx";
        Assert.Contains(title, MainPart(Visitor().Get(link)));
        Assert.Contains(title, MainPart(Visitor().Get("/Tag/" + Uri.EscapeDataString(tag) + "/1.aspx")));
        Assert.Contains("href=\"" + link.ToLower() + "\"", MainPart(Visitor().Get($"/Category/{category}/1.aspx")).ToLower());
    }

    [Fact]
    public void ArticleShowsContentCountsReadersAndPagesComments()
    {
        string title = Data.Unique("文章");
        // The full article page must still contain the paragraph after the <!--more--> marker.
        int id = admin.Article(admin.Category(Data.Unique("分类")), title, "<p>第一段</p><!--more--><p>第二段</p>");
        // Reads the label the site assigned from the value attribute of the sysArticleLabel input
        // in the admin edit form.
        string label = admin.Handle("Class=Article&Mode=Post&ID=" + id).Content.Split("id=\"sysArticleLabel\" name=\"sysArticleLabel\" value=\"")[1].Split('"')[0];
        string byLabel = MainPart(Visitor().Get($"/Article/{label}.aspx"));
        Assert.Contains("<p>第二段</p>", byLabel);
        // Each view adds one read, so the request by label shows 1 and the following request by id
        // shows 2.
        Assert.Contains("阅读 1", byLabel);
        Assert.Contains("阅读 2", MainPart(Visitor().Get($"/Article/{id}.aspx")));
        string unlabeled = Data.Unique("无标签名");
        int other = admin.Article(admin.Category(Data.Unique("分类")), unlabeled);
        // Blanks art_Label for both articles through the admin SQL box, then checks that an
        // article with an empty label still opens by id.
        admin.Handle("Class=Setting&Mode=Database&Job=SQL", ("sysDatabaseSQL", $"UPDATE [Raldabex_Article] SET [art_Label] = '' WHERE [art_ID] IN ({id}, {other})"));
        Assert.Contains(unlabeled, MainPart(Visitor().Get($"/Article/{other}.aspx")));
        Assert.Equal("参数已保存。", admin.SaveParameters(("CommentNum", "1")));
        try
        {
            var visitor = Visitor();
            foreach (string text in new[] { "第一条评论内容", "第二条评论内容" })
            {
                Thread.Sleep(1100);
                Assert.Equal("", visitor.Usual("Class=Comment&Mode=Post&ArticleID=" + id, ("sysCommentAuthor", "访客"), ("sysCommentMail", "a@b.cn"),
                    ("sysCommentURL", ""), ("sysCommentContent", text), ("sysCommentVC", visitor.VerifyCode())).Message);
            }
            // With CommentNum at 1 each page holds one comment. Page 2 holds the first comment
            // posted, so the newest is listed first, and the page links back to page 1 through
            // System.Comment.SelectPage(id, 1).
            var second = visitor.Usual($"Class=Comment&Mode=List&ArticleID={id}&Page=2");
            Assert.Contains("第一条评论内容", second.Content);
            Assert.DoesNotContain("第二条评论内容", second.Content);
            Assert.Contains($"System.Comment.SelectPage({id}, 1)", second.Content);
        }
        finally { admin.SaveParameters(); }
    }

    /// <summary>
    /// Posts a comment with valid defaults so that a caller overrides only the field under test;
    /// with no code given, it fetches a fresh one for the same visitor.
    /// </summary>
    private static (string Message, string Content) Comment(Browser visitor, int id, string author = "访客", string mail = "a@b.cn", string url = "", string content = "一条正常的评论", string code = null) =>
        visitor.Usual("Class=Comment&Mode=Post&ArticleID=" + id, ("sysCommentAuthor", author), ("sysCommentMail", mail), ("sysCommentURL", url),
            ("sysCommentContent", content), ("sysCommentVC", code ?? visitor.VerifyCode()));

    [Fact]
    public void CommentIsPostedListedAndRemembersTheGuest()
    {
        int id = admin.Article(admin.Category(Data.Unique("分类")), Data.Unique("评论"));
        var visitor = Visitor();
        var answer = Comment(visitor, id, "小明", "ming@example.com", "http://ming.example.com", "这篇文章写得很好");
        Assert.Equal("", answer.Message);
        Assert.Contains("这篇文章写得很好", answer.Content);
        // After a successful post, the guest name is kept in the Usual_GuestUserName cookie.
        Assert.Equal("小明", visitor.Cookie("Usual_GuestUserName"));
        Assert.Contains("这篇文章写得很好", visitor.Get($"/Article/{id}.aspx"));
    }

    [Fact]
    public void CommentRulesRefuseBadFieldsSpamClosedAndHoldUnverified()
    {
        int id = admin.Article(admin.Category(Data.Unique("分类")), Data.Unique("评论规则"));
        var visitor = Visitor();
        // Each field rule is tried alone with all other fields valid, so each message traces to
        // one rule; the one-character body falls below the 5 to 255 range.
        Assert.Equal("请填写昵称。", Comment(visitor, id, author: "").Message);
        Assert.Equal("电子邮箱格式不正确。", Comment(visitor, id, mail: "not-mail").Message);
        Assert.Equal("网址格式不正确。", Comment(visitor, id, url: "javascript:alert(1)").Message);
        Assert.Equal("评论内容应为5到255个字符。", Comment(visitor, id, content: "短").Message);
        Assert.Equal("设置已保存。", admin.SaveSpam("广告词"));
        try { Assert.Equal("内容含有被过滤的词语。", Comment(visitor, id, content: "这里有广告词出现").Message); }
        finally { admin.SaveSpam(""); }
        try
        {
            // With AutoVerifyComment off the comment is held and missing from the returned list.
            // Then SwitchComment off refuses comments outright. The finally undoes both.
            admin.SaveParameters(("AutoVerifyComment", "0"));
            var held = Comment(visitor, id, content: "等待审核的评论");
            Assert.Equal("评论已提交，审核后显示。", held.Message);
            Assert.DoesNotContain("等待审核的评论", held.Content);
            admin.SaveParameters(("SwitchComment", "0"));
            Assert.Equal("评论已关闭。", Comment(visitor, id).Message);
        }
        finally { admin.SaveParameters(); }
    }

    [Fact]
    public void VotingCountsAndPasswordArticleOpensOnlyWithItsPassword()
    {
        int category = admin.Category(Data.Unique("分类"));
        int id = admin.Article(category, Data.Unique("投票"));
        var visitor = Visitor();
        // Each vote returns the new total, 1 then 2, while the id 999999, which has no article,
        // gives the failure message.
        Assert.Equal("1", visitor.Usual("Class=Article&Mode=Voting&ID=" + id).Content);
        Assert.Equal("2", visitor.Usual("Class=Article&Mode=Voting&ID=" + id).Content);
        Assert.Equal("投票失败。", visitor.Usual("Class=Article&Mode=Voting&ID=999999").Message);

        int locked = admin.Article(category, Data.Unique("加密"), "<p>秘密内容</p>", password: "pass123");
        // Without the password the body is absent from the page; the right password returns the
        // body in Content with an empty Message.
        Assert.DoesNotContain("秘密内容", visitor.Get($"/Article/{locked}.aspx"));
        Assert.Equal("密码错误。", visitor.Usual("Class=Article&Mode=PasswordCheck&ID=" + locked, ("sysArticlePassword", "wrong")).Message);
        var open = visitor.Usual("Class=Article&Mode=PasswordCheck&ID=" + locked, ("sysArticlePassword", "pass123"));
        Assert.Equal("", open.Message);
        Assert.Contains("<p>秘密内容</p>", open.Content);
    }

    [Fact]
    public void VerifyCodeImageIsReadableAndAWrongCodeIsRefused()
    {
        int id = admin.Article(admin.Category(Data.Unique("分类")), Data.Unique("验证码"));
        var visitor = Visitor();
        string code = visitor.VerifyCode();
        // The code read from the image is three capital letters or digits.
        Assert.Matches("^[A-Z0-9]{3}$", code);
        // Picks a guess that is sure to differ from the real code.
        string wrong = code == "AAA" ? "BBB" : "AAA";
        Assert.Equal("验证码错误。", Comment(visitor, id, code: wrong).Message);
        // A new code is fetched after the refused post, and sending it in lower case is still
        // accepted.
        code = visitor.VerifyCode();
        Assert.Equal("", Comment(visitor, id, code: code.ToLower()).Message);
    }

    [Fact]
    public void PageIsLinkedFromTheNavAndShown()
    {
        string label = Data.Unique("p"), title = Data.Unique("关于");
        var answer = admin.Handle("Class=Page&Mode=Post&ID=0&Job=Post", ("sysPageTitle", title), ("sysPageLabel", label), ("sysPageContent", "<p>页面正文</p>"),
            ("sysPageSorting", "1"), ("sysPageIsNav", "1"), ("sysPageVerify", "1"));
        Assert.Equal("页面已保存。", answer.Message);
        // Takes the nav from id="Nav" to its first </ul> and expects the page linked by label,
        // with the ampersand escaped as &amp;.
        string nav = Visitor().Get("/").Split("id=\"Nav\"")[1].Split("</ul>")[0];
        Assert.Contains($"href=\"/Default.aspx?Go=Page&amp;Label={label}\">{title}</a>", nav);
        Assert.Contains("<p>页面正文</p>", MainPart(Visitor().Get("/Default.aspx?Go=Page&Label=" + label)));
        string other = Data.Unique("联系");
        admin.Handle("Class=Page&Mode=Post&ID=0&Job=Post", ("sysPageTitle", other), ("sysPageLabel", Data.Unique("p")), ("sysPageContent", $"<p>{other}</p>"),
            ("sysPageSorting", "2"), ("sysPageIsNav", "1"), ("sysPageVerify", "1"));
        string pages = admin.Handle("Class=Page&Mode=List").Content;
        // Reads each page's id from the admin list by matching the Edit call that sits next to the
        // page's title attribute.
        int first = Data.Id(pages, "System\\.Page\\.Edit\\((\\d+)\\);\" title=\"" + title), second = Data.Id(pages, "System\\.Page\\.Edit\\((\\d+)\\);\" title=\"" + other);
        // Blanks both page labels and clears the cache so the home page is rebuilt; the nav then
        // links the second page by ID instead of Label.
        admin.Handle("Class=Setting&Mode=Database&Job=SQL", ("sysDatabaseSQL", $"UPDATE [Raldabex_Page] SET [pg_Label] = '' WHERE [pg_ID] IN ({first}, {second})"));
        admin.Handle("Class=Setting&Mode=Database&Job=CacheClear");
        Assert.Contains($"href=\"/Default.aspx?Go=Page&amp;ID={second}\">{other}</a>", Visitor().Get("/"));
        Assert.Contains($"<p>{other}</p>", MainPart(Visitor().Get("/Default.aspx?Go=Page&ID=" + second)));
    }

    [Fact]
    public void LinksPageShowsVerifiedLinksAndTakesRequestsWithNameRules()
    {
        string name = Data.Unique("链");
        Assert.Equal("链接已保存。", admin.Handle("Class=Fellow&Mode=Post&ID=0&Job=Post", ("sysFellowName", name), ("sysFellowURL", "http://link.example.com"),
            ("sysFellowExplain", "说明"), ("sysFellowStyle", ""), ("sysFellowSorting", "1"), ("sysFellowIsIndex", "1"), ("sysFellowVerify", "1")).Message);
        var visitor = Visitor();
        Assert.Contains("http://link.example.com", MainPart(visitor.Get("/Default.aspx?Go=Fellow")));
        string asked = Data.Unique("申请");
        (string, string)[] Ask(string n) => new[] { ("sysFellowName", n), ("sysFellowURL", "http://asked.example.com"), ("sysFellowExplain", "") };
        Assert.Equal("链接申请已提交，审核后显示。", visitor.Usual("Class=Fellow&Mode=Add", Ask(asked)).Message);
        // A second request with the same name is refused, and so is a 31-character name, one over
        // the limit of 30. The still-pending request is not shown on the links page.
        Assert.Equal("链接名称已存在。", visitor.Usual("Class=Fellow&Mode=Add", Ask(asked)).Message);
        Assert.Equal("链接名称应为1到30个字符。", visitor.Usual("Class=Fellow&Mode=Add", Ask(new string('长', 31))).Message);
        Assert.DoesNotContain(asked, visitor.Get("/Default.aspx?Go=Fellow"));
    }

    [Fact]
    public void TagCloudListsTagsWithCounts()
    {
        string tag = Data.Unique("云");
        int category = admin.Category(Data.Unique("分类"));
        admin.Article(category, Data.Unique("一"), tags: tag);
        admin.Article(category, Data.Unique("二"), tags: tag);
        // Two articles carrying the tag give a count of 2 in the link title.
        Assert.Contains($"title=\"2 篇文章\">{tag}</a>", Visitor().Get("/Default.aspx?Go=Tag"));
    }

    /// <summary>
    /// Posts a guestbook entry with a fixed author and blank URL; with no code given, it fetches a
    /// fresh one for the same visitor.
    /// </summary>
    private static (string Message, string Content) Board(Browser visitor, string content, string mail = "g@b.cn", string code = null) =>
        visitor.Usual("Class=Board&Mode=Post", ("sysBoardAuthor", "留言人"), ("sysBoardMail", mail), ("sysBoardURL", ""),
            ("sysBoardContent", content), ("sysBoardVC", code ?? visitor.VerifyCode()));

    [Fact]
    public void GuestbookTakesPostsWithRulesAndPages()
    {
        var visitor = Visitor();
        string first = Data.Unique("第一条留言"), second = Data.Unique("第二条留言");
        Assert.Equal("留言内容应为5到800个字符。", Board(visitor, "短").Message);
        Assert.Equal("电子邮箱格式不正确。", Board(visitor, first, "bad").Message);
        Assert.Equal("", Board(visitor, first).Message);
        Thread.Sleep(1100);
        Assert.Contains(second, Board(visitor, second).Content);
        Assert.Contains(first, visitor.Get("/Board.aspx"));
        // Setting the third value to 1 leaves one entry per page, so page 2 holds the first post;
        // the finally puts that value back to 10.
        admin.SavePlus("1", "1", "1");
        try
        {
            var page2 = visitor.Usual("Class=Board&Mode=List&Page=2");
            Assert.Contains(first, page2.Content);
            Assert.Contains("System.Board.SelectPage(1)", page2.Content);
        }
        finally
        {
            admin.SavePlus("1", "1", "10");
        }
        // A code works once: reused it is refused, and a new visitor that sends no code is refused
        // too.
        string code = visitor.VerifyCode();
        Assert.Equal("", Board(visitor, Data.Unique("用一次验证码"), code: code).Message);
        Assert.Equal("验证码错误。", Board(visitor, Data.Unique("再用验证码"), code: code).Message);
        Assert.Equal("验证码错误。", Board(Visitor(), Data.Unique("没有验证码"), code: "").Message);
        // The spam list ends with a comma, and the empty entry after it must not block an ordinary
        // message.
        Assert.Equal("设置已保存。", admin.SaveSpam("广告词,"));
        try { Assert.Equal("", Board(visitor, Data.Unique("正常留言")).Message); }
        finally { admin.SaveSpam(""); }
    }

    [Fact]
    public void RssListsArticlesAndOneArticlesComments()
    {
        int category = admin.Category(Data.Unique("分类"));
        string title = Data.Unique("订阅");
        int id = admin.Article(category, title), other = admin.Article(category, Data.Unique("另一篇"));
        var visitor = Visitor();
        Comment(visitor, id, content: "给这篇的评论");
        Comment(visitor, other, content: "给另一篇的评论");
        Assert.Contains(title, visitor.Get("/Default.aspx?Go=Feed"));
        // The per-article comment feed is XML and holds only that article's comments.
        string feed = visitor.Get("/Default.aspx?Go=Feed&Action=Comment&ArticleID=" + id);
        Assert.StartsWith("<?xml", feed);
        Assert.Contains("给这篇的评论", feed);
        Assert.DoesNotContain("给另一篇的评论", feed);
    }

    /// <summary>
    /// Posts a trackback ping with its title, excerpt, url and blog_name fields to the article's
    /// trackback address.
    /// </summary>
    private static string Trackback(Browser sender, int id, string excerpt) =>
        sender.Post("/Default.aspx?Go=Trackback&ArticleID=" + id, ("title", "引用标题"), ("excerpt", excerpt), ("url", "http://other.example.com/1"), ("blog_name", "别的博客"));

    [Fact]
    public void TrackbackIsAddedToCommentsOrRefusedWithItsMessage()
    {
        int id = admin.Article(admin.Category(Data.Unique("分类")), Data.Unique("引用"));
        var sender = Visitor();
        Assert.DoesNotContain("引用的摘要", sender.Get($"/Article/{id}.aspx"));
        // <error>0</error> marks success, and the excerpt then shows on the article; an empty
        // excerpt gives an error message in the XML reply.
        Assert.Contains("<error>0</error>", Trackback(sender, id, "引用的摘要"));
        Assert.Contains("引用的摘要", sender.Get($"/Article/{id}.aspx"));
        Assert.Contains("<message>摘要不能为空。</message>", Trackback(sender, id, ""));
        admin.SaveParameters(("SwitchTrackback", "0"));
        // With SwitchTrackback off the reply carries error 1 and its message, separated by a bare
        // \n.
        try { Assert.Contains("<error>1</error>\n<message>不接收引用通告。</message>", Trackback(sender, id, "摘要")); }
        finally { admin.SaveParameters(); }
    }

    [Fact]
    public void CallWizardWritesTheCategorysArticles()
    {
        int category = admin.Category(Data.Unique("分类"));
        admin.Article(category, "调用向导文章标题");
        string script = Visitor().Get($"/CallWizard.aspx?CategoryID={category}&Rows=5&Length=4");
        Assert.Contains("document.writeln(\"<li><a href='http://127.0.0.1:8080/Article/", script);
        Assert.Contains("'>调用向导...</a></li>\");", script);
        // A title holding a quote and a tag comes out HTML-escaped inside the written string.
        admin.SaveArticle(0, category, "他说\"好\"<b>", Data.Unique("a"), "<p>内容</p>");
        Assert.Contains("'>他说&quot;好&quot;&lt;b&gt;</a></li>\");", Visitor().Get($"/CallWizard.aspx?CategoryID={category}&Rows=5&Length=50"));
    }

    [Fact]
    public void GlobalUploadAnswersAsWritten()
    {
        // Global.aspx with Go=Upload answers with this fixed text as the whole body.
        Assert.Equal("显示上传控件", Visitor().Get("/Global.aspx?Go=Upload&DOM=x"));
    }
}
