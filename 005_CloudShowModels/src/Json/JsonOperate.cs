/*
 * Converts a list of string-keyed dictionaries into a DataTable. Columns come from the first
 * dictionary's keys, each dictionary becomes one row, and a null list yields an empty table.
 */
using Cloud.ShowModels;
using System;
using System.Collections.Generic;
using System.Data;


namespace Cloud.ShowModels.Json
{
    public class JsonOperate
    {

        public static DataTable ListToDataTable(List<Dictionary<string, object>> paraList)
        {
            DataTable dtSource = new DataTable();
            if (paraList == null)
            {
                return dtSource;
            }
            else
            {
                // Columns come only from the first dictionary, so a later key it lacks makes the
                // row assignment throw. For example, [{a:1,b:2},{a:3}] gives columns a and b, and
                // the second row's b stays DBNull.
                foreach (Dictionary<string, object> dic in paraList.ToArray())
                {
                    if (paraList.IndexOf(dic) == 0)// 对第一条数据添加柱子
                    {
                        // dic的key作为dtb的columns
                        foreach (KeyValuePair<String, object> pair in dic)
                        {
                            dtSource.Columns.Add(pair.Key, typeof(Object));
                        }
                    }
                    DataRow _DataRow = dtSource.NewRow();
                    foreach (KeyValuePair<String, object> pair in dic)
                    {
                        _DataRow[pair.Key] = pair.Value;
                    }
                    dtSource.Rows.Add(_DataRow);
                }

                // AcceptChanges marks the new rows Unchanged instead of Added.
                dtSource.AcceptChanges();
            }
            return dtSource;
        }
    }
}
