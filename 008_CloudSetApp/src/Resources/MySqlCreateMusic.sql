-- 云端表 (dbtype 2: MySQL / MariaDB, lower_case_table_names=1). CreateDatabase.CreateTable 每次安装都执行,
-- 按大写的批分隔符切开、一批一次 ExecuteSql, 所以每批只建一张表且可以重复执行 (if not exists).
-- 歌曲列表 (云端公共歌库同步到本地); 批量导入按列的顺序对应, 前 19 列的顺序不能改
create table if not exists Cloud_MusicInfo (
  Music_Id int null,
  Music_No int not null,
  Music_Name varchar(255) null,
  Music_Singer varchar(255) null,
  Music_3D1 varchar(100) null,
  Music_3D2 varchar(100) null,
  Music_DownLoadCount int not null default 0,
  Music_IsHD int not null default 0,
  Music_IsNew int not null default 0,
  Music_IsOften int not null default 0,
  Music_IsReplace int not null default 0,
  Music_State int not null default 1,
  Music_LastVersion varchar(20) null,
  Music_Lname varchar(50) null,
  Music_Normal1 varchar(100) null,
  Music_Normal2 varchar(100) null,
  Music_Operation int not null default 0,
  Music_LastVersionDate datetime null,
  Music_UnixTime bigint not null default 0,
  Music_IsOftenNew int null,
  Music_Count int not null default 0,
  unique key ux_musicinfo_no (Music_No),
  key ix_musicinfo_operation (Music_Operation, Music_State)
) default charset=utf8mb4;
GO
-- 已加歌曲的详细资料
create table if not exists Cloud_Music (
  Music_Id int null,
  Music_No int not null,
  Music_Caption varchar(255) null,
  sid1 int null,
  sid2 int null,
  sid3 int null,
  sid4 int null,
  sname1 varchar(255) null,
  sname2 varchar(255) null,
  sname3 varchar(255) null,
  sname4 varchar(255) null,
  Music_PinYin varchar(500) null,
  Music_JianPin varchar(100) null,
  lname varchar(50) null,
  normal1 varchar(100) null,
  normal2 varchar(100) null,
  3d1 varchar(100) null,
  3d2 varchar(100) null,
  Music_VideoFormat varchar(50) null,
  Music_VideoType int null,
  Music_AudioFormat varchar(50) null,
  Music_Ztrack varchar(20) null,
  Music_Ytrack varchar(20) null,
  Music_Volume int null,
  Music_Stroke varchar(100) null,
  Music_Bihua int null,
  Music_Zwf varchar(50) null,
  Music_CreateDate datetime null,
  Music_IsNew int null,
  Music_LastVersion varchar(20) null,
  Music_LastVersionDate datetime null,
  Music_isoften int null,
  Music_Humming varchar(50) null,
  Music_DownPath varchar(500) null,
  Music_LanguageType int null,
  Music_Lyric text null,
  Music_info text null,
  key ix_music_no (Music_No)
) default charset=utf8mb4;
GO
create table if not exists Cloud_Singer (
  Singer_Id int not null,
  Singer_Name varchar(255) null,
  Singer_Name2 varchar(255) null,
  Singer_PinYin varchar(500) null,
  Singer_JianPin varchar(100) null,
  Singer_CreateDate datetime null,
  Singer_TypeName varchar(50) null,
  Singer_Head varchar(500) null,
  key ix_singer_id (Singer_Id)
) default charset=utf8mb4;
GO
-- 本地已装歌曲的版本
create table if not exists Cloud_MusicVerison (
  Music_No int not null,
  Music_Version varchar(20) null,
  Music_VersionDate datetime null,
  key ix_musicversion_no (Music_No)
) default charset=utf8mb4;
GO
-- 下载记录: AddTime 为空 = 还没加入点播库, IsDel = 下载目录里的文件已删
create table if not exists Cloud_DownLoad (
  id int not null auto_increment primary key,
  Music_Id int not null,
  Music_No varchar(64) null,
  Music_Version varchar(20) null,
  Music_VersionDate datetime null,
  DownTime datetime null,
  IsDel int not null default 0,
  AddTime datetime null,
  SavePath varchar(500) null,
  Music_Caption varchar(255) null,
  Music_Singer varchar(255) null,
  Music_Language varchar(50) null,
  Music_Theme1 varchar(100) null,
  Music_Theme2 varchar(100) null,
  Music_Star varchar(20) null,
  Music_Lid varchar(20) null,
  Music_IsReplace int null,
  Music_LanguageType int null,
  key ix_download_mid (Music_Id)
) default charset=utf8mb4;
GO
-- 歌曲已加到哪台文件服务器
create table if not exists Cloud_ServerImport (
  Import_Id int not null auto_increment primary key,
  Import_MId int not null,
  Import_No varchar(64) null,
  Import_Ip varchar(64) null,
  Import_Type int not null default 0,
  key ix_serverimport_mid (Import_MId)
) default charset=utf8mb4;
GO
-- 黑名单: blacktype 1 歌曲, 2 歌手
create table if not exists Cloud_BlackList (
  id int not null auto_increment primary key,
  musicno varchar(32) null,
  name varchar(255) null,
  singer varchar(255) null,
  blacktype int not null default 1
) default charset=utf8mb4;
GO
-- 点歌屏素材
create table if not exists Cloud_Material (
  mid int not null,
  filename varchar(255) null,
  name varchar(255) null,
  savePath varchar(500) null,
  sourcePath varchar(500) null,
  version varchar(20) null,
  type int not null default 0,
  createdate datetime null,
  state int not null default 0,
  operation int not null default 0
) default charset=utf8mb4;
GO
-- 云端删除的歌曲; id 是服务器上的编号 (max(id) 为同步进度), state 0 待删除, 1 已删除
create table if not exists Cloud_DeleteMusic (
  id int not null primary key,
  musicno varchar(64) null,
  state int not null default 0,
  name varchar(255) null,
  actor varchar(255) null,
  version varchar(20) null,
  type int not null default 0,
  groupID int null,
  FilePath varchar(500) null
) default charset=utf8mb4;
GO
-- 录歌记录
create table if not exists Cloud_MusicRecord (
  R_Id int not null auto_increment primary key,
  R_No varchar(32) null,
  R_State int not null default 0,
  R_MusicSavePath varchar(500) null,
  R_GroupId int null
) default charset=utf8mb4;
GO
create table if not exists Cloud_SpaceRemind (
  DriveInfo varchar(50) null,
  ServerIp varchar(64) null,
  SpaceSize bigint not null default 0
) default charset=utf8mb4;
GO
create table if not exists Cloud_SongVersion (
  url varchar(500) null,
  version varchar(20) null
) default charset=utf8mb4;
GO
create table if not exists Cloud_ServerOs (
  osip varchar(64) not null,
  osver varchar(50) null,
  osaw varchar(50) null,
  osplat varchar(50) null
) default charset=utf8mb4;
GO
-- 客户端设置 (名称 -> 值)
create table if not exists Cloud_AppSetting (
  Setting_Name varchar(100) not null primary key,
  Setting_Value varchar(500) null
) default charset=utf8mb4;
GO
create table if not exists Cloud_TaskList (
  taskid int not null,
  tasksavepath varchar(500) null,
  fileserver int null,
  taskfiletype int null,
  taskstate int null,
  taskname varchar(255) null,
  tasktype int null,
  md5 varchar(64) null
) default charset=utf8mb4;
GO
create table if not exists Cloud_MusicShadow (
  id int not null auto_increment primary key,
  shadow_no int not null,
  savepath varchar(500) null,
  music_type varchar(20) null
) default charset=utf8mb4;
GO
create table if not exists Cloud_MusicLinkMD5 (
  music_no int not null,
  md5 varchar(64) null,
  Coding_Standard varchar(50) null,
  key ix_linkmd5_no (music_no)
) default charset=utf8mb4;
GO
-- 下载任务 (id 为 Guid)
create table if not exists Cloud_DownFile (
  id char(36) not null primary key,
  musicno varchar(64) null,
  caption varchar(255) null,
  singer varchar(255) null,
  language varchar(50) null,
  theme varchar(100) null,
  version varchar(20) null,
  musicid int null,
  versiondate datetime null,
  downpath varchar(500) null,
  url varchar(1000) null,
  addtime datetime null,
  filesize bigint not null default 0,
  hot varchar(20) null,
  isreplace int null,
  recsize bigint not null default 0,
  tstatus int null,
  musictype int not null default 0,
  musicsize bigint not null default 0,
  md5 varchar(64) null,
  filetype varchar(10) null,
  movietype int not null default 0,
  music_optype int not null default 0,
  downtime datetime null
) default charset=utf8mb4;
GO
create table if not exists Cloud_AlwayDownload (
  Music_No int not null,
  Music_AddTime datetime null,
  Music_SavePath varchar(500) null,
  Music_GroupID int null
) default charset=utf8mb4;
GO
-- 待加入点播库的歌曲
create table if not exists Cloud_CanAdd (
  mid int not null,
  savepath varchar(500) null,
  state int not null default 0,
  GroupId int null,
  musicno varchar(64) null,
  name varchar(255) null,
  actor varchar(255) null,
  isreplace int not null default 0
) default charset=utf8mb4;
GO
-- 待在主从组之间移动的歌曲 (order 是保留字, 用反引号)
create table if not exists Cloud_CanMove (
  mid int not null,
  no varchar(64) null,
  name varchar(255) null,
  filepath varchar(500) null,
  savepath varchar(500) null,
  type int not null default 0,
  state int not null default 0,
  time datetime null,
  `order` int not null default 0,
  groupid int null,
  isdel int not null default 0
) default charset=utf8mb4;
GO
create table if not exists Cloud_MoveLog (
  ip varchar(64) null,
  mid int null,
  mno varchar(64) null,
  time datetime null
) default charset=utf8mb4;
GO
-- 整首丢失的文件 (mediafile_state 0 待恢复, 1 已恢复)
create table if not exists Cloud_AllLose (
  mediafile_id int not null auto_increment primary key,
  mediafile_no varchar(32) null,
  mediafile_filename varchar(500) null,
  mediafile_addtime datetime null,
  mediafile_servergroupid int null,
  mediafile_state int not null default 0,
  mediafile_order int not null default 0
) default charset=utf8mb4;
GO
-- 部分文件服务器上丢失的文件
create table if not exists Cloud_PartLose (
  mediafile_id int not null auto_increment primary key,
  mediafile_no varchar(32) null,
  mediafile_filename varchar(500) null,
  mediafile_filedownpath varchar(500) null,
  mediafile_servergroupid int null,
  mediafile_state int not null default 0,
  mediafile_order int not null default 0
) default charset=utf8mb4;
GO
-- 主题 (type 1) 与语种 (type 2)
create table if not exists Cloud_Theme (
  showId int not null auto_increment primary key,
  name varchar(100) null,
  type varchar(10) null
) default charset=utf8mb4;
GO
create table if not exists movie (
  id int not null primary key,
  moviename varchar(255) null,
  movie_pic_2 varchar(500) null,
  directors varchar(255) null,
  movietype varchar(100) null,
  actors varchar(500) null,
  trailer_time varchar(50) null,
  introduce text null
) default charset=utf8mb4;
GO
create table if not exists movie_path (
  id int not null primary key,
  trailer_path varchar(500) null,
  movie_path varchar(500) null
) default charset=utf8mb4;
GO
-- 媒体资料 (音视频格式的 json)
create table if not exists Media_meta (
  media_serialno int not null primary key,
  media_info text null,
  media_islocal int null
) default charset=utf8mb4;
GO
-- 媒体资料的导入中转表, 由 Cloud_sp_ImportMedaiMeta 并入 Media_meta
create table if not exists ImprotMediaMeta (
  media_serialno int not null,
  media_info text null,
  media_islocal int null
) default charset=utf8mb4;
GO
create table if not exists errormusicno (
  music_no int not null
) default charset=utf8mb4;
GO
-- 内容包
create table if not exists ktvcloud_content (
  Content_id int not null primary key,
  Content_name varchar(255) not null default '',
  Content_author varchar(100) not null default '',
  Content_desc varchar(500) not null default '',
  Content_ver varchar(20) not null default '',
  Content_path varchar(500) not null default '',
  Content_unpath varchar(500) not null default '',
  Content_isuse int not null default 0,
  Content_isdown int not null default 0,
  Content_bagtype int not null default 0,
  Content_type int not null default 0,
  Content_time datetime not null default current_timestamp
) default charset=utf8mb4;
