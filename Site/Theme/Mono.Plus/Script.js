/* Mono.Plus 主题脚本：评论、留言、推荐、文章密码、链接申请与搜索 */
var System = {
    /* 向 Default.aspx?Go=Handle 发送请求，回调得到消息与内容 */
    Handle: function (query, data, done) {
        var xhr = new XMLHttpRequest();
        xhr.open(data === null ? 'GET' : 'POST', AppPath + 'Default.aspx?Go=Handle&' + query, true);
        if (data !== null) {
            xhr.setRequestHeader('Content-Type', 'application/x-www-form-urlencoded; charset=utf-8');
        }
        xhr.onreadystatechange = function () {
            if (xhr.readyState != 4) { return; }
            var box = document.createElement('div');
            box.innerHTML = xhr.responseText;
            var message = box.querySelector('.Message'), content = box.querySelector('.Content');
            done(message ? message.textContent : '', content ? content.innerHTML : '');
        };
        xhr.send(data);
    },
    /* 表单字段编码 */
    Fields: function (form, names) {
        var data = [];
        for (var i = 0; i < names.length; i++) {
            data.push(names[i] + '=' + encodeURIComponent(form.elements[names[i]].value));
        }
        return data.join('&');
    },
    Alert: function (message) {
        if (message) { alert(message); }
    },
    Verifycode: function (image) {
        image.src = AppPath + 'Global/Verifycode.aspx?' + Math.random();
    },
    Search: function (form) {
        var key = form.Key.value.replace(/^\s+|\s+$/g, '');
        if (key) { location.href = AppPath + 'Search/' + encodeURIComponent(key) + '/1.aspx'; }
        return false;
    },
    Cookie: function (name) {
        var match = document.cookie.match(new RegExp('(?:^|; )' + name + '=([^;]*)'));
        return match ? decodeURIComponent(match[1]) : '';
    },
    /* 访客表单：用 Cookie 填写昵称、邮箱、网址，提交后更换验证码 */
    Guest: {
        Fill: function (form, prefix) {
            if (!form) { return; }
            form.elements['sys' + prefix + 'Author'].value = System.Cookie('Usual_GuestUserName');
            form.elements['sys' + prefix + 'Mail'].value = System.Cookie('Usual_GuestUserMail');
            form.elements['sys' + prefix + 'URL'].value = System.Cookie('Usual_GuestUserURL');
        },
        Post: function (form, prefix, query, target) {
            var names = ['Author', 'Mail', 'URL', 'Content', 'VC'];
            for (var i = 0; i < names.length; i++) { names[i] = 'sys' + prefix + names[i]; }
            System.Handle(query, System.Fields(form, names), function (message, content) {
                System.Alert(message);
                document.getElementById(target).innerHTML = content;
                form.elements['sys' + prefix + 'VC'].value = '';
                System.Verifycode(form.querySelector('img.Verifycode'));
            });
            return false;
        }
    },
    Comment: {
        SelectPage: function (articleID, page) {
            System.Handle('Class=Comment&Mode=List&ArticleID=' + articleID + '&Page=' + page, null, function (message, content) {
                document.getElementById('Comments').innerHTML = content;
            });
        },
        Post: function (articleID, form) {
            return System.Guest.Post(form, 'Comment', 'Class=Comment&Mode=Post&ArticleID=' + articleID, 'Comments');
        }
    },
    Board: {
        SelectPage: function (page) {
            System.Handle('Class=Board&Mode=List&Page=' + page, null, function (message, content) {
                document.getElementById('Boards').innerHTML = content;
            });
        },
        Post: function (form) {
            return System.Guest.Post(form, 'Board', 'Class=Board&Mode=Post', 'Boards');
        }
    },
    Article: {
        Voting: function (id) {
            System.Handle('Class=Article&Mode=Voting&ID=' + id, null, function (message, content) {
                System.Alert(message);
                if (content) { document.getElementById('ArticleVote').innerHTML = content; }
            });
            return false;
        },
        PasswordCheck: function (id, form) {
            System.Handle('Class=Article&Mode=PasswordCheck&ID=' + id, System.Fields(form, ['sysArticlePassword']), function (message, content) {
                System.Alert(message);
                if (content) { document.getElementById('ArticleContent').innerHTML = content; }
            });
            return false;
        }
    },
    Fellow: {
        Add: function (form) {
            System.Handle('Class=Fellow&Mode=Add', System.Fields(form, ['sysFellowName', 'sysFellowURL', 'sysFellowExplain']), function (message) {
                System.Alert(message);
            });
            return false;
        }
    }
};

window.onload = function () {
    System.Guest.Fill(document.getElementById('CommentForm'), 'Comment');
    System.Guest.Fill(document.getElementById('BoardForm'), 'Board');
};
