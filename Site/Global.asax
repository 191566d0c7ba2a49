<%@ Application Language="C#" %>
<%@ Import Namespace="System.Text.RegularExpressions" %>
<script runat="server">
    // 把代码写出的各种网址改写到网站根目录的入口页面
    void Application_BeginRequest(object sender, EventArgs e)
    {
        string path = Request.AppRelativeCurrentExecutionFilePath.Substring(1);
        string query = Request.Url.Query.TrimStart('?');
        string[,] forms = {
            { @"^/Article/(\d+)\.aspx$", "Default.aspx", "Action=View&ID=$1" },
            { @"^/Article/([^/]+)\.aspx$", "Default.aspx", "Action=View&Label=$1" },
            { @"^/Category/(\d+)/(\d+)\.aspx$", "Default.aspx", "CategoryID=$1&Page=$2" },
            { @"^/Category/([^/]+)/(\d+)\.aspx$", "Default.aspx", "CategoryLabel=$1&Page=$2" },
            { @"^/Search/([^/]+)/(\d+)\.aspx$", "Default.aspx", "Key=$1&Page=$2" },
            { @"^/Tag/([^/]+)/(\d+)\.aspx$", "Default.aspx", "Tag=$1&Page=$2" },
            { @"^/Tag/([^/]+)\.aspx$", "Default.aspx", "Tag=$1" },
            { @"^/Photo/(\d+)/(\d+)\.aspx$", "Default.aspx", "Go=Photo&Action=Album&ID=$1&Page=$2" },
            { @"^/Board\.aspx$", "Default.aspx", "Go=Board" },
            { @"^/CallWizard\.aspx$", "Default.aspx", "Go=CallWizard" },
            { @"^/Global/Verifycode\.aspx$", "Global.aspx", "Go=Verifycode" },
            { @"^/Manage/(Default\.aspx)?$", "Manage.aspx", "" },
            { @"^/Manage/Handle\.aspx$", "Manage.aspx", "Go=Handle" }
        };
        for (int i = 0; i < forms.GetLength(0); i++)
        {
            Match match = Regex.Match(path, forms[i, 0]);
            if (match.Success)
            {
                string target = forms[i, 2];
                for (int g = 1; g < match.Groups.Count; g++)
                {
                    target = target.Replace("$" + g, HttpUtility.UrlEncode(match.Groups[g].Value));
                }
                Context.RewritePath("~/" + forms[i, 1], string.Empty, target + (target != string.Empty && query != string.Empty ? "&" : string.Empty) + query);
                return;
            }
        }
    }
</script>
