-- Raldabex 数据库结构与初始数据（SQLite）
CREATE TABLE [Raldabex_Category] ([cate_ID] INTEGER PRIMARY KEY AUTOINCREMENT, [cate_Name] TEXT NOT NULL DEFAULT '', [cate_Label] TEXT NOT NULL DEFAULT '', [cate_Sorting] INTEGER NOT NULL DEFAULT 0, [cate_ArticleCount] INTEGER NOT NULL DEFAULT 0);
CREATE TABLE [Raldabex_Article] ([art_ID] INTEGER PRIMARY KEY AUTOINCREMENT, [art_CategoryID] INTEGER NOT NULL DEFAULT 0, [art_Title] TEXT NOT NULL DEFAULT '', [art_Tags] TEXT NOT NULL DEFAULT '', [art_Label] TEXT NOT NULL DEFAULT '', [art_Content] TEXT NOT NULL DEFAULT '', [art_Explain] TEXT NOT NULL DEFAULT '', [art_Author] TEXT NOT NULL DEFAULT '', [art_Publish] TEXT NOT NULL DEFAULT '', [art_Verify] INTEGER NOT NULL DEFAULT 0, [art_Put] INTEGER NOT NULL DEFAULT 0, [art_Password] TEXT NOT NULL DEFAULT '', [art_Reader] INTEGER NOT NULL DEFAULT 0, [art_Vote] INTEGER NOT NULL DEFAULT 0, [art_CommentCount] INTEGER NOT NULL DEFAULT 0);
CREATE TABLE [Raldabex_Comment] ([cmt_ID] INTEGER PRIMARY KEY AUTOINCREMENT, [cmt_ArticleID] INTEGER NOT NULL DEFAULT 0, [cmt_Author] TEXT NOT NULL DEFAULT '', [cmt_Title] TEXT NOT NULL DEFAULT '', [cmt_Mail] TEXT NOT NULL DEFAULT '', [cmt_URL] TEXT NOT NULL DEFAULT '', [cmt_Content] TEXT NOT NULL DEFAULT '', [cmt_Reply] TEXT NOT NULL DEFAULT '', [cmt_Publish] TEXT NOT NULL DEFAULT '', [cmt_IsTB] INTEGER NOT NULL DEFAULT 0, [cmt_Verify] INTEGER NOT NULL DEFAULT 0);
CREATE TABLE [Raldabex_Tag] ([tag_ID] INTEGER PRIMARY KEY AUTOINCREMENT, [tag_Name] TEXT NOT NULL DEFAULT '', [tag_ArticleCount] INTEGER NOT NULL DEFAULT 0);
CREATE TABLE [Raldabex_User] ([usr_ID] INTEGER PRIMARY KEY AUTOINCREMENT, [usr_UID] TEXT NOT NULL DEFAULT '', [usr_PWD] TEXT NOT NULL DEFAULT '', [usr_Name] TEXT NOT NULL DEFAULT '', [usr_Verify] INTEGER NOT NULL DEFAULT 0, [usr_LastEnter] TEXT NOT NULL DEFAULT '', [usr_LastIP] TEXT NOT NULL DEFAULT '');
CREATE TABLE [Raldabex_Album] ([abm_ID] INTEGER PRIMARY KEY AUTOINCREMENT, [abm_Name] TEXT NOT NULL DEFAULT '', [abm_Intro] TEXT NOT NULL DEFAULT '', [abm_Cover] TEXT NOT NULL DEFAULT '', [abm_Sorting] INTEGER NOT NULL DEFAULT 0, [abm_Publish] TEXT NOT NULL DEFAULT '', [abm_Verify] INTEGER NOT NULL DEFAULT 0);
CREATE TABLE [Raldabex_Photo] ([pht_ID] INTEGER PRIMARY KEY AUTOINCREMENT, [pht_AlbumID] INTEGER NOT NULL DEFAULT 0, [pht_Name] TEXT NOT NULL DEFAULT '', [pht_Path] TEXT NOT NULL DEFAULT '', [pht_Intro] TEXT NOT NULL DEFAULT '', [pht_Publish] TEXT NOT NULL DEFAULT '', [pht_Verify] INTEGER NOT NULL DEFAULT 0);
CREATE TABLE [Raldabex_Fellow] ([flw_ID] INTEGER PRIMARY KEY AUTOINCREMENT, [flw_Name] TEXT NOT NULL DEFAULT '', [flw_URL] TEXT NOT NULL DEFAULT '', [flw_Explain] TEXT NOT NULL DEFAULT '', [flw_Style] TEXT NOT NULL DEFAULT '', [flw_Sorting] INTEGER NOT NULL DEFAULT 0, [flw_IsIndex] INTEGER NOT NULL DEFAULT 0, [flw_Verify] INTEGER NOT NULL DEFAULT 0);
CREATE TABLE [Raldabex_Page] ([pg_ID] INTEGER PRIMARY KEY AUTOINCREMENT, [pg_Title] TEXT NOT NULL DEFAULT '', [pg_Label] TEXT NOT NULL DEFAULT '', [pg_Content] TEXT NOT NULL DEFAULT '', [pg_Sorting] INTEGER NOT NULL DEFAULT 0, [pg_IsNav] INTEGER NOT NULL DEFAULT 0, [pg_Verify] INTEGER NOT NULL DEFAULT 0);
CREATE TABLE [Raldabex_Board] ([brd_ID] INTEGER PRIMARY KEY AUTOINCREMENT, [brd_Author] TEXT NOT NULL DEFAULT '', [brd_Mail] TEXT NOT NULL DEFAULT '', [brd_URL] TEXT NOT NULL DEFAULT '', [brd_Content] TEXT NOT NULL DEFAULT '', [brd_Reply] TEXT NOT NULL DEFAULT '', [brd_Publish] TEXT NOT NULL DEFAULT '', [brd_Verify] INTEGER NOT NULL DEFAULT 0);
CREATE TABLE [Raldabex_Attach] ([att_ID] INTEGER PRIMARY KEY AUTOINCREMENT, [att_Name] TEXT NOT NULL DEFAULT '', [att_Path] TEXT NOT NULL DEFAULT '', [att_Type] TEXT NOT NULL DEFAULT '', [att_Size] INTEGER NOT NULL DEFAULT 0, [att_Publish] TEXT NOT NULL DEFAULT '');
CREATE TABLE [Raldabex_Trackback] ([tb_ID] INTEGER PRIMARY KEY AUTOINCREMENT, [tb_Error] INTEGER NOT NULL DEFAULT 0, [tb_Message] TEXT NOT NULL DEFAULT '', [tb_URL] TEXT NOT NULL DEFAULT '', [tb_Publish] TEXT NOT NULL DEFAULT '');
CREATE TABLE [Raldabex_Setting] ([set_Key] TEXT NOT NULL DEFAULT '', [set_Value] TEXT NOT NULL DEFAULT '');
CREATE TABLE [Raldabex_Statistics] ([stc_Key] TEXT NOT NULL DEFAULT '', [stc_Value] TEXT NOT NULL DEFAULT '');

INSERT INTO [Raldabex_Setting] ([set_Key], [set_Value]) VALUES
('Caption', 'Raldabex'), ('URL', 'http://127.0.0.1:8080'), ('ICP', ''), ('Intro', '又一个 Raldabex 博客'), ('Keywords', 'Raldabex,博客'),
('Affiche', '<p>欢迎光临本博客！</p>'), ('UploadExt', '.jpg,.jpeg,.png,.gif,.bmp,.txt,.zip,.rar,.pdf'), ('Theme', 'Mono.Plus'),
('ArticleNum', '10'), ('CommentNum', '10'), ('AppendArticleNum', '10'), ('AppendHotArticleNum', '10'), ('AppendRandomArticleNum', '5'),
('AppendCommentNum', '10'), ('AppendTagNum', '30'), ('AppendFellowNum', '20'), ('WMSeat', '9'), ('BokeCCID', '0'),
('AutoVerifyComment', '1'), ('AutoVerifyTrackback', '1'), ('SwitchComment', '1'), ('SwitchTrackback', '1'), ('Filter', ''),
('PlusPhotoSwitch', '1'), ('PlusPhotoAutoVerify', '1'), ('PlusPhotoNum', '12'), ('PlusBoardSwitch', '1'), ('PlusBoardAutoVerify', '1'), ('PlusBoardNum', '10'),
('MailFrom', 'blog@localhost'), ('MailHost', '127.0.0.1'), ('MailPort', '25'), ('MailUID', ''), ('MailPWD', '');

INSERT INTO [Raldabex_Statistics] ([stc_Key], [stc_Value]) VALUES
('CategoryCount', '0'), ('ArticleCount', '0'), ('CommentCount', '0'), ('TrackbackCount', '0'), ('AttachmentCount', '0'),
('FellowCount', '0'), ('PageCount', '0'), ('TagCount', '0'), ('UserCount', '1'), ('VisitCount', '0');

-- 管理员：admin / admin（密码为 SHA-256）
INSERT INTO [Raldabex_User] ([usr_UID], [usr_PWD], [usr_Name], [usr_Verify]) VALUES ('admin', '8c6976e5b5410415bde908bd4dee15dfb167a9c873fc4bb8a81f6f2ab448a918', '管理员', 1);
