/* Raldabex 后台脚本：System 对象，函数名由 C# 写入后台页面 */
var System = {
    /* 请求 Handle.aspx：有字段时 POST（数组值提交为多个同名字段）；回答为 <Response> 时显示 Message，把 Content 放进 target（默认内容区），未登录时回答为登录页 HTML */
    Request: function (query, fields, target, done) {
        var xhr = new XMLHttpRequest();
        xhr.open(fields ? 'POST' : 'GET', 'Handle.aspx?' + query, true);
        if (fields) {
            xhr.setRequestHeader('Content-Type', 'application/x-www-form-urlencoded; charset=utf-8');
        }
        xhr.onreadystatechange = function () {
            if (xhr.readyState != 4 || xhr.status == 0) { return; }
            var message = '', content = xhr.responseText;
            if (/^\s*<\?xml/.test(content)) {
                var doc = new DOMParser().parseFromString(content, 'text/xml');
                message = doc.getElementsByTagName('Message')[0].textContent;
                content = doc.getElementsByTagName('Content')[0].textContent;
            }
            System.MsgBox.Show(message);
            var box = document.getElementById(target || 'sysContent');
            if (box && (content !== '' || target)) {
                box.innerHTML = content;
            }
            if (done) { done(message, content); }
        };
        var data = [];
        for (var name in fields) {
            [].concat(fields[name]).forEach(function (value) { data.push(name + '=' + encodeURIComponent(value)); });
        }
        xhr.send(fields ? data.join('&') : null);
        return xhr;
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
            return System.Get.Values(name, true).join(',');
        },
        ListValue: function (name) {
            return System.Get.Values(name, false).join(',');
        },
        Values: function (name, checkedOnly) {
            var items = document.getElementsByName(name), values = [];
            for (var i = 0; i < items.length; i++) {
                if (!checkedOnly || items[i].checked) { values.push(items[i].value); }
            }
            return values;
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
System.Category = {
    Post: System.Post('Class=Category&Mode=List&Job=Post', ['sysCategoryItemCheckBox', 'sysCategoryName', 'sysCategoryLabel', 'sysCategorySorting', 'sysCategoryName_Add', 'sysCategoryLabel_Add', 'sysCategorySorting_Add']),
    Delete: System.Post('Class=Category&Mode=List&Job=Delete', ['sysCategoryItemCheckBox']),
    LotMove: System.Post('Class=Category&Mode=LotMove&Job=Post', ['sysCategoryFrom', 'sysCategoryTo'])
};
System.Tag = {
    Post: System.Post('Class=Tag&Mode=List&Job=Post', ['sysTagItemCheckBox', 'sysTagName', 'sysTagName_Add']),
    Delete: System.Post('Class=Tag&Mode=List&Job=Delete', ['sysTagItemCheckBox']),
    SelectPage: function (page) { System.Get.Page('Tag', 'List', '&Page=' + page); }
};
System.Article = {
    Post: System.Post('Class=Article&Mode=Post&Job=Post', ['sysArticleCategoryID', 'sysArticleTitle', 'sysArticleTags', 'sysArticleLabel', 'sysArticleContent', 'sysArticlePublish', 'sysArticleVerify', 'sysArticlePut', 'sysArticlePassword', 'sysArticleTrackbackList'], true),
    Edit: function (id) { System.Get.Page('Article', 'Post', '&ID=' + id); },
    SelectPage: function (categoryID, key, page) { System.Get.Page('Article', 'List', '&CategoryID=' + categoryID + '&Key=' + encodeURIComponent(key) + '&Page=' + page); },
    Delete: System.Post('Class=Article&Mode=List&Job=Delete', ['sysArticleItemCheckBox']),
    Verify: System.Post('Class=Article&Mode=List&Job=Verify&State=1', ['sysArticleItemCheckBox']),
    /* 输入标签时提示已有标签 */
    TagsSelectStart: function () {
        var input = document.getElementById('sysArticleTags');
        input.oninput = function () {
            /* 只显示最后一次请求的回答 */
            if (System.Article.TagsXHR) { System.Article.TagsXHR.abort(); }
            System.Article.TagsXHR = System.Request('Class=Article&Mode=SelectTags', { sysTag: input.value.split(',').pop() }, 'sysArticleTagsCue');
        };
    },
    TagsSelectEnd: function () {
        setTimeout(function () {
            var cue = document.getElementById('sysArticleTagsCue');
            if (cue) { cue.innerHTML = ''; }
        }, 300);
    },
    TagsSelectInsert: function (tag) {
        var input = document.getElementById('sysArticleTags'), tags = input.value.split(',');
        tags[tags.length - 1] = tag;
        input.value = tags.join(',');
    }
};
System.Comment = {
    Reply: function (id) { System.Get.Page('Comment', 'Reply', '&ID=' + id); },
    ReplyPost: System.Post('Class=Comment&Mode=Reply&Job=Post', ['sysCommentReply', 'sysCommentVerify', 'sysCommentToMail'], true),
    Delete: System.Post('Class=Comment&Mode=List&Job=Delete', ['sysCommentItemCheckBox']),
    SelectPage: function (page) { System.Get.Page('Comment', 'List', '&Page=' + page); }
};
System.Page = {
    Post: System.Post('Class=Page&Mode=Post&Job=Post', ['sysPageTitle', 'sysPageLabel', 'sysPageContent', 'sysPageSorting', 'sysPageIsNav', 'sysPageVerify'], true),
    Edit: function (id) { System.Get.Page('Page', 'Post', '&ID=' + id); },
    Delete: System.Post('Class=Page&Mode=List&Job=Delete', ['sysPageItemCheckBox']),
    SelectPage: function (page) { System.Get.Page('Page', 'List', '&Page=' + page); }
};
System.User = {
    Post: System.Post('Class=User&Mode=Post&Job=Post', ['sysUserUID', 'sysUserPWD', 'sysUserName', 'sysUserVerify'], true),
    Edit: function (id) { System.Get.Page('User', 'Post', '&ID=' + id); },
    Delete: System.Post('Class=User&Mode=List&Job=Delete', ['sysUserItemCheckBox']),
    SelectPage: function (page) { System.Get.Page('User', 'List', '&Page=' + page); }
};
System.Fellow = {
    Post: System.Post('Class=Fellow&Mode=Post&Job=Post', ['sysFellowName', 'sysFellowURL', 'sysFellowExplain', 'sysFellowStyle', 'sysFellowSorting', 'sysFellowIsIndex', 'sysFellowVerify'], true),
    Edit: function (id) { System.Get.Page('Fellow', 'Post', '&ID=' + id); },
    Delete: System.Post('Class=Fellow&Mode=List&Job=Delete', ['sysFellowItemCheckBox']),
    SelectPage: function (page) { System.Get.Page('Fellow', 'List', '&Page=' + page); }
};
System.Attach = {
    Delete: System.Post('Class=Attach&Mode=List&Job=Delete', ['sysAttachItemCheckBox']),
    SelectPage: function (page) { System.Get.Page('Attach', 'List', '&Page=' + page); }
};
System.Album = {
    This: function (id) { System.Get.Page('Photo', 'List', '&AlbumID=' + id); },
    Edit: function (id) { System.Get.Page('Photo', 'Album', '&ID=' + id); },
    Post: System.Post('Class=Photo&Mode=Album&Job=Post', ['sysAlbumName', 'sysAlbumIntro', 'sysAlbumSorting', 'sysAlbumVerify'], true),
    Lock: function (id, state) { System.Get.Page('Photo', 'List', '&Job=AlbumLock&ID=' + id + '&LockState=' + state); },
    Delete: function (id) { System.Get.Page('Photo', 'List', '&Job=AlbumDelete&ID=' + id); }
};
System.Photo = {
    ToCover: function (id, albumID) { System.Get.Page('Photo', 'List', '&Job=PhotoToCover&ID=' + id + '&AlbumID=' + albumID); },
    Edit: function (id) { System.Get.Page('Photo', 'Edit', '&ID=' + id); },
    Post: System.Post('Class=Photo&Mode=Edit&Job=Post', ['sysPhotoName', 'sysPhotoIntro', 'sysPhotoVerify'], true),
    Delete: function (albumID, ids) { System.Request('Class=Photo&Mode=List&Job=PhotoDelete&AlbumID=' + albumID, { sysPhotoItemCheckBox: ids }); },
    SelectPage: function (albumID, page) { System.Get.Page('Photo', 'List', '&AlbumID=' + albumID + '&Page=' + page); }
};
System.Board = {
    Reply: function (id) { System.Get.Page('Board', 'Reply', '&ID=' + id); },
    ReplyPost: System.Post('Class=Board&Mode=Reply&Job=Post', ['sysBoardReply', 'sysBoardVerify', 'sysBoardToMail'], true),
    Delete: System.Post('Class=Board&Mode=List&Job=Delete', ['sysBoardItemCheckBox']),
    SelectPage: function (page) { System.Get.Page('Board', 'List', '&Page=' + page); }
};
