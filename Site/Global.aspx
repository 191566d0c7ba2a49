<%@ Page Language="C#" %><%
    // 公用组件入口（验证码、上传）
    Eldatra.Sub.Global.Main.Display();
%>