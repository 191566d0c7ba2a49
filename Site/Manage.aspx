<%@ Page Language="C#" %><%
    // 后台入口
    Eldatra.Basic.Provider.MyDatabase db = new Eldatra.Basic.Provider.MyDatabase();
    try { Eldatra.Sub.Manage.Main.Display(db); } finally { db.Close(); }
%>