-- 替身: KTV 主机上点播系统自己的库表 (karaok 库, MySQL 模式即 Linux 点播盒子的库).
-- 云端程序只读写其中这些表的这些列; 表结构与少量样例数据按云端代码的读法写成.
-- start-mariadb.sh 在装入 008 的云端表和存储过程之前用 mariadb 客户端执行本文件.

-- 文件服务器: 127.0.0.1 为 1 组 (主组)
create table fileservers (
  FileServer_ID int not null primary key,
  FileServer_Group_ID int not null,
  FileServer_IpAddress varchar(64) not null,
  FileServer_IsMainGroup int not null default 0
) default charset=utf8mb4;
insert into fileservers values (1, 1, '127.0.0.1', 1);

-- 歌曲: Media_IsReserved4 为所在组, Media_Manage_ID 关联 mediafiles
create table medias (
  Media_ID int not null auto_increment primary key,
  Media_SerialNo varchar(20) not null,
  Media_Name varchar(255) null,
  Media_Lyric text null,
  Media_Manage_ID int null,
  Media_IsReserved4 int not null default 0,
  Media_IsKaraok int not null default 1,
  key ix_medias_serialno (Media_SerialNo)
) default charset=utf8mb4;
insert into medias (Media_ID, Media_SerialNo, Media_Name, Media_Lyric, Media_Manage_ID, Media_IsReserved4, Media_IsKaraok) values
  (1, '6000001', '月亮代表我的心', '', 1, 1, 1),
  (2, '6000002', '甜蜜蜜', '', 2, 1, 1),
  (3, '6000003', '朋友', '', 3, 1, 1);

-- 歌曲文件: 文件编号为歌曲编号后加 00
create table mediafiles (
  MediaFile_ID int not null auto_increment primary key,
  MediaFile_Name varchar(500) null,
  MediaFile_SerialNo varchar(22) null,
  MediaFile_MediaManage_ID int null,
  MediaFile_ServerID int null,
  MediaFile_RegisterTime datetime null,
  key ix_mediafiles_manage (MediaFile_MediaManage_ID)
) default charset=utf8mb4;
insert into mediafiles (MediaFile_Name, MediaFile_SerialNo, MediaFile_MediaManage_ID, MediaFile_ServerID, MediaFile_RegisterTime) values
  ('/video/disk-01/1/6000001.ts', '600000100', 1, 1, now() - interval 30 day),
  ('/video/disk-01/1/6000002.ts', '600000200', 2, 1, now() - interval 30 day),
  ('/video/disk-01/1/6000003.ts', '600000300', 3, 1, now() - interval 30 day);

create view mediadetails as select Media_ID, Media_SerialNo, Media_Name from medias;

-- 点播次数 (按天), 与历史
create table mediasorder (
  MediaOrder_Media_ID int not null,
  MediasOrder_MediasOrderCount int not null default 0,
  MediaOrder_Time datetime not null
) default charset=utf8mb4;
insert into mediasorder values
  (1, 12, curdate() - interval 1 day + interval 20 hour),
  (2, 5, curdate() - interval 1 day + interval 21 hour),
  (1, 8, curdate() - interval 12 day + interval 20 hour);
create table mediasorderhistory like mediasorder;
insert into mediasorderhistory values (1, 30, curdate() - interval 40 day), (3, 4, curdate() - interval 40 day);

-- 系统设置: 中转服务器 (Redis/memcached) 在本机
create table systemsettinginfo (
  SettingInfo_ID int not null primary key,
  SettingInfo_Name varchar(100) not null,
  SettingInfo_Value varchar(500) null
) default charset=utf8mb4;
insert into systemsettinginfo values
  (1, '中转服务器IP', '127.0.0.1'),
  (2, '新增歌曲加载', '0'),
  (3, 'version', '5.0.1.2'),
  (4, 'erpversion', '5.0.1.2');

-- 点播系统版本 (一行)
create table configures (
  Configure_Version varchar(20) null
) default charset=utf8mb4;
insert into configures values ('5.0.1.2');

-- 歌星 (名字不重复)
create table actors (
  Actor_ID int not null auto_increment primary key,
  Actor_No varchar(32) null,
  Actor_Name varchar(255) not null,
  Actor_TypeName varchar(50) null,
  Actor_PictureFilePath varchar(500) null,
  Actor_JianPin varchar(100) null,
  Actor_PinYin varchar(500) null,
  unique key ux_actors_name (Actor_Name)
) default charset=utf8mb4;
insert into actors (Actor_No, Actor_Name, Actor_TypeName, Actor_PictureFilePath, Actor_JianPin, Actor_PinYin) values
  ('10001', '邓丽君', '港台女歌星', '', 'DLJ', 'denglijun'),
  ('10002', '周华健', '港台男歌星', '', 'ZHJ', 'zhouhuajian');

-- 类型表: 载体, 音轨, 语种, 媒体类型
create table carriers (Carrier_Id int not null primary key, Carrier_Name varchar(50) not null) default charset=utf8mb4;
insert into carriers values (1, 'MTV'), (2, '演唱会');
create table audios (Audio_Id int not null primary key, Audio_Name varchar(50) not null) default charset=utf8mb4;
insert into audios values (11, 'AAC'), (12, 'MP3');
create table languages (Language_Id int not null primary key, Language_Name varchar(50) not null) default charset=utf8mb4;
insert into languages values (21, '国语'), (22, '粤语'), (23, '英语');
create table mediatypes (MediaType_Id int not null primary key, MediaType_Name varchar(50) not null) default charset=utf8mb4;
insert into mediatypes values (31, '情歌'), (32, '流行');

-- 导入中转表: 批量导入的歌曲 (云端程序只读其列) 与歌星 (由 Cloud_Sp_ImportedActors 并入 actors)
create table importmedias (
  ImportMedia_Name varchar(255) null,
  ImportMedia_SerialNo varchar(20) null,
  ImportMedia_Language varchar(50) null,
  ImportMedia_Actor1 varchar(255) null,
  ImportMedia_Actor2 varchar(255) null,
  ImportMedia_Actor3 varchar(255) null,
  ImportMedia_Actor4 varchar(255) null,
  ImportMedia_Type1 varchar(50) null,
  ImportMedia_Type2 varchar(50) null,
  ImportMedia_Carrier varchar(50) null,
  ImportMedia_GroupId int null,
  ImportMedia_FileName varchar(500) null
) default charset=utf8mb4;
create table importactors (
  ImportActor_ID int not null auto_increment primary key,
  ImportActor_Name varchar(255) null,
  ImportActor_No varchar(32) null,
  ImportActor_TypeName varchar(50) null,
  ImportActor_JianPin varchar(100) null
) default charset=utf8mb4;

-- 点播系统的序号整理: 还没有管理号的歌曲以其 Media_ID 为管理号
delimiter //
create procedure sp_sequence()
begin
  update medias m set m.Media_Manage_ID = m.Media_ID where m.Media_Manage_ID is null or m.Media_Manage_ID = 0;
end//

-- 点播系统 (机顶盒) 的版本: 一行, 列 KaraokVersion
create procedure sp_ReadNewKaraokVersion()
begin
  select Configure_Version as KaraokVersion from configures limit 1;
end//
delimiter ;
