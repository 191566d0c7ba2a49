/* Raldabex 后台脚本：System 对象，函数名由 C# 写入后台页面 */
var System = {
    /* 请求 Handle.aspx：有字段时 POST；回答为 <Response> 时显示 Message，把 Content 放进 target（默认内容区），未登录时回答为登录页 HTML */
    Request: function (query, fields, target, done) {
        var xhr = new XMLHttpRequest();
        xhr.open(fields ? 'POST' : 'GET', 'Handle.aspx?' + query, true);
        if (fields) {
            xhr.setRequestHeader('Content-Type', 'application/x-www-form-urlencoded; charset=utf-8');
        }
        xhr.onreadystatechange = function () {
            if (xhr.readyState != 4) { return; }
            var message = '', content = xhr.responseText;
            if (/^\s*<\?xml/.test(content)) {
                var doc = new DOMParser().parseFromString(content, 'text/xml');
                message = doc.getElementsByTagName('Message')[0].textContent;
                content = doc.getElementsByTagName('Content')[0].textContent;
            }
            System.MsgBox.Show(message);
            if (content !== '' || target) {
                document.getElementById(target || 'sysContent').innerHTML = content;
            }
            if (done) { done(message, content); }
        };
        var data = [];
        for (var name in fields) {
            data.push(name + '=' + encodeURIComponent(fields[name]));
        }
        xhr.send(fields ? data.join('&') : null);
    },
    /* 生成按位置把参数对应到字段名并提交的函数；withID 为真时第一个参数是编号 */
    Post: function (query, names, withID) {
        return function () {
            var args = Array.prototype.slice.call(arguments), fields = {};
            var q = withID ? query + '&ID=' + args.shift() : query;
            for (var i = 0; i < names.length; i++) {
                fields[names[i]] = args[i] === undefined ? '' : args[i];
            }
            System.Request(q, fields);
        };
    },
    Get: {
        Page: function (className, mode, query) {
            System.Request('Class=' + className + '&Mode=' + mode + (query || ''));
        },
        CheckBoxValue: function (name) {
            return System.Get.Values(name, true);
        },
        ListValue: function (name) {
            return System.Get.Values(name, false);
        },
        Values: function (name, checkedOnly) {
            var items = document.getElementsByName(name), values = [];
            for (var i = 0; i < items.length; i++) {
                if (!checkedOnly || items[i].checked) { values.push(items[i].value); }
            }
            return values.join(',');
        },
        RadioValue: function (name) {
            return System.Get.CheckBoxValue(name);
        },
        Editor: function (id) {
            var frame = document.getElementById(id + '___Frame');
            return frame && frame.contentWindow.Editor;
        },
        EditorXHTML: function (id) {
            var editor = System.Get.Editor(id);
            return editor ? editor.GetXHTML() : document.getElementById(id).value;
        },
        ImageHTML: function (path) {
            return '<img src="' + path + '" alt="" />';
        },
        FileHTML: function (path, text) {
            return '<a href="' + path + '">' + text + '</a>';
        }
    },
    Set: {
        Value: function (element, value) {
            element.value = value;
        },
        EditorInsert: function (id, html) {
            System.Get.Editor(id).InsertHtml(html);
        }
    },
    MsgBox: {
        Show: function (message) {
            document.getElementById('sysMessage').textContent = message;
        }
    },
    /* 反选表单中的复选框 */
    SelectAll: function (form) {
        for (var i = 0; i < form.elements.length; i++) {
            if (form.elements[i].type == 'checkbox' && !form.elements[i].disabled) { form.elements[i].checked = !form.elements[i].checked; }
        }
    },
    Login: function (uid, pwd, verifyCode) {
        System.Request('Class=Entry&Mode=Login&Job=Post', { sysUserUID: uid, sysUserPWD: pwd, sysVerifyCode: verifyCode }, null, function () {
            if (/(^|; )Manager_UID=[^;]/.test(document.cookie)) {
                location.reload();
            } else {
                document.getElementById('VC_Image').src = '../Global/Verifycode.aspx?' + Math.random();
            }
        });
    },
    Exit: function () {
        System.Request('Class=Entry&Mode=Exit', null, null, function () { location.reload(); });
    }
};

System.Trackback = {
    Delete: System.Post('Class=Global&Mode=Trackback&Job=Delete', ['sysTBItemCheckBox']),
    SelectPage: function (page) { System.Get.Page('Global', 'Trackback', '&Page=' + page); }
};
System.Setting = {
    BasicSave: System.Post('Class=Setting&Mode=Basic&Job=Post', ['sysSettingCaption', 'sysSettingURL', 'sysSettingICP', 'sysSettingIntro', 'sysSettingKeywords', 'sysSettingAffiche', 'sysSettingUploadExt']),
    ParameterSave: System.Post('Class=Setting&Mode=Parameter&Job=Post', ['sysSettingArticleNum', 'sysSettingCommentNum', 'sysSettingAppendArticleNum', 'sysSettingAppendHotArticleNum', 'sysSettingAppendRandomArticleNum', 'sysSettingAppendCommentNum', 'sysSettingAppendTagNum', 'sysSettingWMSeat', 'sysSettingBokeCCID', 'sysSettingAutoVerifyComment', 'sysSettingAutoVerifyTrackback', 'sysSettingSwitchComment', 'sysSettingSwitchTrackback']),
    PlusParameterSave: System.Post('Class=Setting&Mode=Plus&Job=Post', ['sysSettingPlusPhotoSwitch', 'sysSettingPlusPhotoNum', 'sysSettingPlusBoardSwitch', 'sysSettingPlusBoardNum', 'sysSettingPlusPhotoAutoVerify', 'sysSettingPlusBoardAutoVerify']),
    SpamSave: System.Post('Class=Setting&Mode=Spam&Job=Post', ['sysSettingFilter']),
    MailSave: System.Post('Class=Setting&Mode=Mail&Job=Post', ['sysSettingMailFrom', 'sysSettingMailHost', 'sysSettingMailPort', 'sysSettingMailUID', 'sysSettingMailPWD'])
};
System.Cache = {
    Clear: System.Post('Class=Setting&Mode=Database&Job=CacheClear', [])
};
System.Database = {
    Count: System.Post('Class=Setting&Mode=Database&Job=Count', []),
    Backup: System.Post('Class=Setting&Mode=Database&Job=Backup', []),
    SQLExecute: System.Post('Class=Setting&Mode=Database&Job=SQL', ['sysDatabaseSQL'])
};
System.Theme = {
    Save: System.Post('Class=Theme&Mode=Set&Job=Post', ['sysSettingTheme']),
    Edit: function (file) { System.Get.Page('Theme', 'Edit', '&File=' + encodeURIComponent(file)); }
};
