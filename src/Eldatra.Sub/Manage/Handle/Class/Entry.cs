/*
 * Handles administrator sign-in and sign-out for the management area. Display picks Exit when the
 * "Mode" query value is "Exit" and Login for anything else. Login either renders the sign-in form
 * or, when "Job" is "Post", checks the posted user ID, password and verification code against the
 * user table and copies the matching row into Manager_* cookies. Exit blanks the same six cookies.
 * Both return strings built by the shared XML and Elements helpers, and the caller writes them
 * out.
 */
using System;
using System.Collections;
using Eldatra.Basic;
using Eldatra.Basic.Provider;

namespace Eldatra.Sub.Manage.Handle.Class {
    /// <summary>
    /// 进入
    /// </summary>
    public static class Entry {
        /// <summary>
        /// 进入
        /// </summary>
        public static string Display(MyLanguageHashtable lang, MyDatabase db) {
            string result = string.Empty;
            switch (Function.GET("Mode")) {
                case "Exit":
                    result = Exit(lang);
                    break;
                default:
                    result = Login(lang, db);
                    break;
            }
            return result;
        }

        /// <summary>
        /// 退出
        /// </summary>
        public static string Exit(MyLanguageHashtable lang) {
            string result = string.Empty;
            // These six names are the ones Login sets, so blanking all of them undoes a sign-in;
            // the management dispatcher reads Manager_UID and Manager_PWD to decide whether a
            // request is signed in.
            Function.CookieSet("Manager_ID", string.Empty);
            Function.CookieSet("Manager_UID", string.Empty);
            Function.CookieSet("Manager_PWD", string.Empty);
            Function.CookieSet("Manager_Name", string.Empty);
            Function.CookieSet("Manager_LastEnter", string.Empty);
            Function.CookieSet("Manager_LastIP", string.Empty);
            result += Eldatra.Sub.Global.Control.XML.HandleBody(lang["SuccessManageExit"].ToString(), string.Empty);
            return result;
        }
        /// <summary>
        /// 登录
        /// </summary>
        public static string Login(MyLanguageHashtable lang, MyDatabase db) {
            string result = string.Empty;
            if (Function.GET("Job") == @"Post") {
                string _post_uid = Function.POST("sysUserUID");
                string _post_pwd = Function.POST("sysUserPWD");
                string _verifycode = Function.POST("sysVerifyCode");
                string _post_error = string.Empty;
                // Each later failing check overwrites the message, so a bad verification code is
                // reported ahead of an empty user ID, and an empty user ID ahead of an empty
                // password.
                if (_post_pwd == string.Empty) { _post_error = lang["FailureManagePWDLength"].ToString(); }
                if (_post_uid == string.Empty) { _post_error = lang["FailureManageUIDLength"].ToString(); }
                if (!Function.VerifyCodeCheck(_verifycode)) { _post_error = lang["FailureVerifyCode"].ToString(); }
                if (_post_error != string.Empty) {
                    result += Eldatra.Sub.Global.Control.XML.HandleBody(_post_error, string.Empty);
                } else {
                    bool _ok = false;
                    int _id = 0;
                    // The password is compared in its StringEncryption form, so usr_PWD holds that
                    // form. Only rows with nonzero usr_Verify match, and GetDS is given start 0
                    // and count 1, so at most one row is read.
                    foreach (System.Data.DataRow _r in db.GetDS(@"SELECT * FROM [" + Core.T_User + @"] WHERE [usr_UID] = '" + Function.SQLiteEncode(_post_uid) + @"' AND [usr_PWD] = '" + Function.StringEncryption(_post_pwd) + @"' AND [usr_Verify] <> 0", 0, 1, Core.T_User).Tables[Core.T_User].Rows) {
                        _id = Function.IntParse(_r["usr_ID"]);
                        Function.CookieSet("Manager_ID", _r["usr_ID"].ToString());
                        Function.CookieSet("Manager_UID", _post_uid);
                        // The cookie keeps the stored, encrypted password, not the posted text;
                        // that is the value the dispatcher later passes to CheckManager.
                        Function.CookieSet("Manager_PWD", _r["usr_PWD"].ToString());
                        Function.CookieSet("Manager_Name", _r["usr_Name"].ToString());
                        Function.CookieSet("Manager_LastEnter", _r["usr_LastEnter"].ToString());
                        Function.CookieSet("Manager_LastIP", _r["usr_LastIP"].ToString());
                        _ok = true; break;
                    }
                    // This update runs after the cookies are set, so the cookies carry the
                    // previous usr_LastEnter and usr_LastIP while the table gets the current time
                    // and IP.
                    string _Sql = string.Empty;
                    _Sql += @"UPDATE [" + Core.T_User + @"] SET [usr_LastEnter] = '" + Function.GetNow() + @"', [usr_LastIP] = '" + Function.SQLiteEncode(Function.GetIPAddress) + @"' WHERE [usr_ID] = " + _id + @"";
                    db.ExecuteNonQuery(_Sql);
                    if (_ok) {
                        result += Eldatra.Sub.Global.Control.XML.HandleBody(lang["SuccessManageEntry"].ToString(), string.Empty);
                    } else {
                        result += Eldatra.Sub.Global.Control.XML.HandleBody(lang["FailureManageEntry"].ToString(), string.Empty);
                    }
                }
            } else {
                // Without Job=Post the form is rendered. _name and _value are parallel lists, one
                // label per field row and an empty label for the button row. The check button
                // calls the client-side System.Login with the three field values.
                result += Eldatra.Sub.Global.Control.Elements.Caption(lang["ManageLogIn"].ToString());
                ArrayList _name = new ArrayList();
                _name.Add(lang["ManageUID"].ToString());
                _name.Add(lang["ManagePWD"].ToString());
                _name.Add(lang["VerifyCode"].ToString());
                _name.Add(string.Empty);
                ArrayList _value = new ArrayList();
                _value.Add(Eldatra.Sub.Global.Control.Elements.Input(@"text", @"sysUserUID", string.Empty, 20, 20, string.Empty) + lang["IntroUserUID"].ToString());
                _value.Add(Eldatra.Sub.Global.Control.Elements.Input(@"password", @"sysUserPWD", string.Empty, 20, 36, string.Empty) + lang["IntroUserPWD"].ToString());
                _value.Add(Eldatra.Sub.Global.Control.Elements.VerifyCode(@"VC", lang));
                _value.Add(Eldatra.Sub.Global.Control.Elements.Button(@"sysUserLoginSubmit", string.Empty, lang["ButtonCheck"].ToString(), @"javascript:System.Login(this.form.sysUserUID.value, this.form.sysUserPWD.value, this.form.VC.value);") + Eldatra.Sub.Global.Control.Elements.Button(string.Empty, @"reset", lang["ButtonReset"].ToString(), string.Empty));
                result += Eldatra.Sub.Global.Control.Elements.Body(string.Empty, string.Empty, string.Empty, string.Empty, _name, _value, lang["ErrorArray"].ToString());
            }
            return result;
        }
    }
}
