-- 云端存储过程 (dbtype 2), 重建前先删: CreateDatabase.CreateProcedure 整个文件一次执行
drop procedure if exists Cloud_Sp_ImportedActors;
drop procedure if exists Cloud_sp_ImportMedaiMeta;
drop procedure if exists cloud_sp_modifyactor;
drop procedure if exists Cloud_Sp_GetBlacklist;
drop procedure if exists Cloud_Sp_GetUserDownHis;
drop procedure if exists Cloud_Sp_GetDownInfo;
drop procedure if exists Cloud_Sp_GetDeleteMedia;
drop procedure if exists Cloud_Sp_DeleteMedias;
drop procedure if exists Cloud_Sp_SyncDeleteMusic;
drop procedure if exists Cloud_Sp_GetCanDelete;
drop procedure if exists Cloud_sp_UpdateMusicState;
drop procedure if exists cloud_sp_modifymediainfo;
