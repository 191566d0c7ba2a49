<%@ Page Language="C#" %><%
    // 前台入口
    Eldatra.Basic.Provider.MyDatabase db = new Eldatra.Basic.Provider.MyDatabase();
    try { Eldatra.Sub.Usual.Main.Display(db); } finally { db.Close(); }
%>