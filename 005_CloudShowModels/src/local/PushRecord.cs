/*
 * Serializable push state: two string lists that stay null until assigned, three long counters and
 * a download permission flag.
 */
using System;
using System.Collections.Generic;

namespace Cloud.ShowModels.local
{
    [Serializable]
    public class PushRecord
    {
        public List<string> incer_record; //术语记录字段
        public List<string> incer_down;//增量文本文档
        public long full_record; //全量的记录字段
        public long test_record; //在线样本记录
        public long meta_record; //元数据样本记录
        public bool allowdown; //启动文件下载许可
    }
}
