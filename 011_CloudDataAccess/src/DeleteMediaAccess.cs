/*
 * Reads and changes the local deleted-music records that the karaoke client shows. The paged
 * listing, deletions and syncs run through stored procedures, using SqlParameter objects when
 * DataBaseCommon.Int.dbtype is 1 and MySqlParameter objects otherwise. The full listing uses a
 * plain query on Cloud_DeleteMusic. Both listings pass their rows through GetList, which turns
 * each row into a ShowDeleteMusic with a running display number.
 */
using System;
using System.Data;
using Cloud.ShowModels;
using System.Collections.ObjectModel;
using System.Data.SqlClient;
using MySql.Data.MySqlClient;

namespace Cloud.DataAccess
{
    public class DeleteMediaAccess
    {
        public ObservableCollection<ShowDeleteMusic> Karaok_GetDeleteMedia(int pageIndex, int pageSize, int type, out int pageCount)
        {
            pageCount = 0;
            DataSet ds = new DataSet();
            if (DataBaseCommon.Int.dbtype == 1)
            {
                SqlParameter[] parameters = {   
                                    new SqlParameter("@pageIndex", pageIndex),
                                    new SqlParameter("@pageSize", pageSize),
                                    new SqlParameter("@type", type)
                                    };
                // The procedure's first table holds the page of rows; a second table, when
                // present, carries the Record value used as pageCount.
                ds = DataBaseCommon.Int.RunProcedure("Cloud_Sp_GetDeleteMedia", parameters, "music");
            }
            else
            {
                MySqlParameter[] parameters = {   
                                    new MySqlParameter("@pageIndex", pageIndex),
                                    new MySqlParameter("@pageSize", pageSize),
                                    new MySqlParameter("@type", type)
                                    };
                ds = DataBaseCommon.Int.RunProcedure("Cloud_Sp_GetDeleteMedia", parameters, "music");
            }

            if (ds != null && ds.Tables.Count > 0)
            {
                if (ds.Tables.Count > 1 && ds.Tables[1].Rows.Count > 0)
                {
                    // pageCount stays 0 unless the second table has a row; int.Parse throws if
                    // Record is not integer text.
                    pageCount = int.Parse(ds.Tables[1].Rows[0]["Record"].ToString());
                }

                return GetList(ds.Tables[0], pageIndex, pageSize);
            }
            // Returns null, not an empty collection, when the procedure returned no tables.
            return null;
        }

        private ObservableCollection<ShowDeleteMusic> GetList(DataTable dt, int pageIndex, int pageSize)
        {
            ObservableCollection<ShowDeleteMusic> list = new ObservableCollection<ShowDeleteMusic>();
            // Id is a display number that continues across pages: pageIndex 3 with pageSize 20
            // gives 20 * 2 + 1 = 41, so the rows are numbered 41 to 60. Karaok_GetAllMeidas passes
            // 0 and 0, which gives 0 * -1 + 1 = 1.
            int index = pageSize * (pageIndex - 1) + 1;
            foreach (DataRow dr in dt.Rows)
            {
                ShowDeleteMusic music = new ShowDeleteMusic {
                    Id = index, MusicNo = dr["musicno"].ToString(), State = Convert.ToInt32(dr["state"].ToString()),
                    Name=dr["name"].ToString(),Actor=dr["actor"].ToString(),Version=dr["version"].ToString()};
                list.Add(music);
                index++;
            }
            return list;
        }
        /// <summary>
        /// Runs Cloud_Sp_DeleteMedias for the given number and returns RunProcedure's result; the
        /// affected-row count it outputs is discarded.
        /// </summary>
        public int Karaok_DeleteMedia(string no)
        {
            if (DataBaseCommon.Int.dbtype == 1)
            {
                SqlParameter[] parameters = {   
                                    new SqlParameter("@no", no)
                                    };
                int rowAffect;
                return DataBaseCommon.Int.RunProcedure("Cloud_Sp_DeleteMedias", parameters, out rowAffect);
            }
            else
            {
                MySqlParameter[] parameters = {   
                                    new MySqlParameter("@no", no)
                                    };
                int rowAffect;
                return DataBaseCommon.Int.RunProcedure("Cloud_Sp_DeleteMedias", parameters, out rowAffect);
            }
        }
        /// <summary>
        /// Same call shape as Karaok_DeleteMedia, but runs cloud_sp_delmedia instead.
        /// </summary>
        public int Karaok_DelMedia(string no)
        {
            if (DataBaseCommon.Int.dbtype == 1)
            {
                SqlParameter[] parameters = {   
                                    new SqlParameter("@no", no)
                                    };
                int rowAffect;
                return DataBaseCommon.Int.RunProcedure("cloud_sp_delmedia", parameters, out rowAffect);
            }
            else
            {
                MySqlParameter[] parameters = {   
                                    new MySqlParameter("@no", no)
                                    };
                int rowAffect;
                return DataBaseCommon.Int.RunProcedure("cloud_sp_delmedia", parameters, out rowAffect);
            }
        }

        public ObservableCollection<ShowDeleteMusic> Karaok_GetAllMeidas()
        {
            // Lists only rows with state 0, all in one collection numbered from 1.
            string sql = "select musicno,state,name,actor,version  from Cloud_DeleteMusic where state=0";
            DataSet ds = DataBaseCommon.Int.Query(sql);
            if (ds != null && ds.Tables.Count > 0)
            {
                return GetList(ds.Tables[0], 0, 0);
            }
            return null;
        }

        public int SyncDeleteMusic(DeleteMusic del)
        {
            if (DataBaseCommon.Int.dbtype == 1)
            {
                SqlParameter[] parameters = {   
                                    new SqlParameter("@no", del.no),
                                     new SqlParameter("@serverId", del.id),
                                    new SqlParameter("@name", del.name),
                                    new SqlParameter("@actor", del.actor),
                                    new SqlParameter("@version", del.version),
                                    new SqlParameter("@type", del.type)
                                    };
                int rowAffect;
                return DataBaseCommon.Int.RunProcedure("Cloud_Sp_SyncDeleteMusic", parameters, out rowAffect);
            }
            else
            {
                MySqlParameter[] parameters = {   
                                new MySqlParameter("@no", del.no),
                                 new MySqlParameter("@serverId", del.id),
                                new MySqlParameter("@name", del.name),
                                new MySqlParameter("@actor", del.actor),
                                new MySqlParameter("@version", del.version),
                                new MySqlParameter("@type", del.type)
                                    };
                int rowAffect;
                return DataBaseCommon.Int.RunProcedure("Cloud_Sp_SyncDeleteMusic", parameters, out rowAffect);
            }
        }
    }
}
