-- 云端存储过程 (dbtype 2). CreateDatabase.CreateProcedure 先执行 MySqldropproc, 再把本文件按大写的批分隔符切开,
-- 一批一个 create procedure, 一次 ExecuteSql (不用 delimiter). 参数名就是调用方 MySqlParameter 的名字 (不带前缀).
-- 过程里不加限定的名字是参数, 表的列一律带别名.
-- 歌星导入: ImportActors 中转表里本地还没有的歌星加入 actors
create procedure Cloud_Sp_ImportedActors()
begin
  insert into actors (Actor_Name, Actor_No, Actor_TypeName, Actor_JianPin)
  select i.ImportActor_Name, min(i.ImportActor_No), min(i.ImportActor_TypeName), min(i.ImportActor_JianPin)
  from ImportActors i
  where i.ImportActor_Name is not null and i.ImportActor_Name <> ''
    and not exists (select 1 from actors a where a.Actor_Name = i.ImportActor_Name)
  group by i.ImportActor_Name;
end
GO
-- 媒体资料导入: ImprotMediaMeta 中转表的记录替换 Media_meta 中同编号的记录
create procedure Cloud_sp_ImportMedaiMeta()
begin
  delete m from Media_meta m join ImprotMediaMeta i on i.media_serialno = m.media_serialno;
  insert into Media_meta (media_serialno, media_info, media_islocal)
  select i.media_serialno, max(i.media_info), max(i.media_islocal)
  from ImprotMediaMeta i
  group by i.media_serialno;
end
GO
-- 修改歌星资料: 按名字找, 有则更新, 没有则新增 (actor_id 不用, 编号由 actors 生成)
create procedure cloud_sp_modifyactor(in actor_no varchar(32), in actor_name varchar(255), in actor_typename varchar(50),
  in actor_photo varchar(500), in actor_jianpin varchar(100), in actor_pinyin varchar(500), in actor_id varchar(500))
begin
  if exists (select 1 from actors a where a.Actor_Name = actor_name) then
    update actors a
    set a.Actor_No = actor_no, a.Actor_TypeName = actor_typename, a.Actor_PictureFilePath = actor_photo,
        a.Actor_JianPin = actor_jianpin, a.Actor_PinYin = actor_pinyin
    where a.Actor_Name = actor_name;
  else
    insert into actors (Actor_No, Actor_Name, Actor_TypeName, Actor_PictureFilePath, Actor_JianPin, Actor_PinYin)
    values (actor_no, actor_name, actor_typename, actor_photo, actor_jianpin, actor_pinyin);
  end if;
end
GO
-- 黑名单分页: 表 0 为当页 (musicno, name, singer), 表 1 为总数 Record
create procedure Cloud_Sp_GetBlacklist(in pageindex int, in pagesize int, in blacktype int)
begin
  declare v_skip int default (greatest(pageindex, 1) - 1) * pagesize;
  select b.musicno, b.name, b.singer
  from Cloud_BlackList b
  where b.blacktype = blacktype
  order by b.id desc
  limit v_skip, pagesize;
  select count(*) as Record from Cloud_BlackList b where b.blacktype = blacktype;
end
GO
-- 下载记录分页. 筛选: 下载时间在 btime..etime 之间 (空则不限), 语种 lname, 主题 theme (空则不限),
-- addstate 0 全部, 1 已加入点播库, 2 未加入. 表 0: 第 1 页 15 个固定列, 以后各页多一个行号列,
-- 其后每台文件服务器一列 (列名为其 IP, 1 = 已加到该服务器, 0 = 未加); 表 1 为总数 Record
create procedure Cloud_Sp_GetUserDownHis(in pageindex int, in pagesize int, in btime datetime, in etime datetime,
  in lname varchar(50), in theme varchar(100), in addstate int)
begin
  declare v_skip int default (greatest(pageindex, 1) - 1) * pagesize;
  declare v_cols text default '';
  drop temporary table if exists tmp_downhis;
  create temporary table tmp_downhis as
  select d.id, d.Music_Id, d.Music_No, d.Music_Caption, d.Music_LanguageType, d.Music_Language, d.Music_Singer,
         d.Music_Theme1, d.Music_Theme2, d.Music_Version, d.Music_VersionDate, d.AddTime, d.DownTime,
         d.Music_IsReplace, d.SavePath
  from Cloud_DownLoad d
  where (btime is null or d.DownTime >= btime)
    and (etime is null or d.DownTime <= etime)
    and (lname is null or lname = '' or d.Music_Language = lname)
    and (theme is null or theme = '' or d.Music_Theme1 = theme or d.Music_Theme2 = theme)
    and (addstate is null or addstate = 0 or (addstate = 1 and d.AddTime is not null) or (addstate = 2 and d.AddTime is null));
  select group_concat(concat(', (select count(*) from Cloud_ServerImport s where s.Import_MId = t.Music_Id and s.Import_Ip = ',
           quote(f.FileServer_IpAddress), ') as `', replace(f.FileServer_IpAddress, '`', ''), '`')
         order by f.FileServer_ID separator '')
  into v_cols
  from FileServers f;
  set @downhis_sql = concat('select t.*',
    if(pageindex > 1, ', row_number() over (order by t.DownTime desc, t.id desc) as RowNo', ''),
    ifnull(v_cols, ''),
    ' from tmp_downhis t order by t.DownTime desc, t.id desc limit ', v_skip, ', ', greatest(pagesize, 0));
  prepare downhis_stmt from @downhis_sql;
  execute downhis_stmt;
  deallocate prepare downhis_stmt;
  select count(*) as Record from tmp_downhis;
  drop temporary table tmp_downhis;
end
GO
-- 下载统计: 下载记录数, 其中已加入点播库的数, 下载任务中已下完的数
create procedure Cloud_Sp_GetDownInfo()
begin
  select (select count(*) from Cloud_DownLoad) as download,
         (select count(*) from Cloud_DownLoad d where d.AddTime is not null) as added,
         (select count(*) from Cloud_DownFile f where f.downtime is not null) as success;
end
GO
-- 云端删除歌曲分页: type 0 待删除, 1 已删除, 其他值全部. 表 0 (musicno, state, name, actor, version), 表 1 为总数 Record
create procedure Cloud_Sp_GetDeleteMedia(in pageIndex int, in pageSize int, in type int)
begin
  declare v_skip int default (greatest(pageIndex, 1) - 1) * pageSize;
  select d.musicno, d.state, d.name, d.actor, d.version
  from Cloud_DeleteMusic d
  where type not in (0, 1) or d.state = type
  order by d.id desc
  limit v_skip, pageSize;
  select count(*) as Record from Cloud_DeleteMusic d where type not in (0, 1) or d.state = type;
end
GO
-- 从点播库删除歌曲 (媒体与文件记录), 本地歌曲改回未下载, 删除记录标为已删除.
-- 最后一句的行数即返回值: 有该删除记录时 >0
create procedure Cloud_Sp_DeleteMedias(in no varchar(64))
begin
  delete f from mediafiles f join medias m on m.Media_Manage_ID = f.MediaFile_MediaManage_ID where m.Media_SerialNo = no;
  delete m from medias m where m.Media_SerialNo = no;
  delete v from Cloud_MusicVerison v where v.Music_No = no;
  update Cloud_MusicInfo c set c.Music_Operation = 0 where c.Music_No = no;
  update Cloud_DeleteMusic d set d.state = 1 where d.musicno = no or d.musicno like concat(no, '.%');
end
GO
-- 同步一条云端删除记录 (serverId 为服务器上的编号); 本地点播库有这首歌时待删除 (state 0), 否则记为已删除 (1)
create procedure Cloud_Sp_SyncDeleteMusic(in no varchar(64), in serverId int, in name varchar(255), in actor varchar(255),
  in version varchar(20), in type int)
begin
  declare v_state int default 1;
  if exists (select 1 from medias m where m.Media_SerialNo = substring_index(no, '.', 1)) then
    set v_state = 0;
  end if;
  delete d from Cloud_DeleteMusic d where d.id = serverId;
  insert into Cloud_DeleteMusic (id, musicno, state, name, actor, version, type)
  values (serverId, no, v_state, name, actor, version, type);
end
GO
-- 下载目录里可删的文件: 已加入点播库且文件还没删的下载记录 (filetype 0 歌曲); 列出后标为已删
create procedure Cloud_Sp_GetCanDelete()
begin
  select 0 as filetype, d.Music_Id, d.Music_No
  from Cloud_DownLoad d
  where d.AddTime is not null and d.IsDel = 0;
  update Cloud_DownLoad d set d.IsDel = 1 where d.AddTime is not null and d.IsDel = 0;
end
GO
-- 歌曲已装好: 下载记录记上加入时间, 换成新的版本记录, 歌曲状态改为已下载 (2)
create procedure Cloud_sp_UpdateMusicState(in musicid varchar(32), in version varchar(20), in date datetime)
begin
  update Cloud_DownLoad d set d.AddTime = now() where d.Music_Id = musicid and d.AddTime is null;
  delete v from Cloud_MusicVerison v where v.Music_No = musicid;
  insert into Cloud_MusicVerison (Music_No, Music_Version, Music_VersionDate) values (musicid, version, date);
  update Cloud_MusicInfo c set c.Music_Operation = 2 where c.Music_No = musicid;
end
GO
-- 已在点播库的歌曲关联到一个组: 歌曲归该组, 文件记录指向新路径 (组内每台文件服务器一条), 记下加到了哪些服务器
create procedure cloud_sp_modifymediainfo(in groupid int, in serialno int, in filepath varchar(500))
begin
  declare v_manage int default null;
  select m.Media_Manage_ID into v_manage from medias m where m.Media_SerialNo = serialno order by m.Media_ID limit 1;
  if v_manage is not null then
    update medias m set m.Media_IsReserved4 = groupid where m.Media_SerialNo = serialno;
    delete f from mediafiles f join FileServers s on s.FileServer_ID = f.MediaFile_ServerID
    where f.MediaFile_MediaManage_ID = v_manage and s.FileServer_Group_ID = groupid;
    insert into mediafiles (MediaFile_Name, MediaFile_SerialNo, MediaFile_MediaManage_ID, MediaFile_ServerID, MediaFile_RegisterTime)
    select filepath, concat(serialno, '00'), v_manage, s.FileServer_ID, now() from FileServers s where s.FileServer_Group_ID = groupid;
    delete i from Cloud_ServerImport i where i.Import_MId = serialno;
    insert into Cloud_ServerImport (Import_MId, Import_No, Import_Ip, Import_Type)
    select serialno, serialno, s.FileServer_IpAddress, 0 from FileServers s where s.FileServer_Group_ID = groupid;
  end if;
end
