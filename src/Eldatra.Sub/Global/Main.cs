/*
 * Dispatches shared front-end component requests on the "Go" query value: "Upload" and
 * "Verifycode" each hand off to their own Display, and any other value writes nothing to the
 * response.
 */
using Eldatra.Basic;
using Eldatra.Basic.Provider;

namespace Eldatra.Sub.Global {
    /// <summary>
    /// Raldabex 辅助Ajax功能
    /// </summary>
    public static class Main {
        /// <summary>
        /// 公用组件前端解析
        /// </summary>
        public static void Display() {
            string go = Function.GET("Go");
            switch (go) {
                case "Upload":
                    Upload.Display();
                    break;
                case "Verifycode":
                    Verifycode.Display();
                    break;
            }
        }
    }

    /// <summary>
    /// 异步上传方法
    /// </summary>
    public static class Upload {
        public static void Display() {
            string _domName = Function.GET("DOM");
            // Any Reload value that IntParse turns into a nonzero number, such as "1" or "5",
            // gives true; "0" gives false.
            bool _reload = Function.IntParse(Function.GET("Reload")) != 0;
            DisplayControl(_domName, _reload);
        }
        private static void DisplayControl(string domName,bool reload) {
            System.Web.HttpContext.Current.Response.Write("显示上传控件");
        }
    }
}
