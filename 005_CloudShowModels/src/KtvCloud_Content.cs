/*
 * A plain data holder for one cloud content record. Each protected field is exposed through a
 * public property whose getter and setter read and write it directly, with no validation and no
 * change notification. Because the fields are protected, subclasses can reach the values without
 * going through the properties.
 */
using System;

namespace Cloud.ShowModels
{
    public class KtvCloud_Content
    {
            /// <summary>
        /// 内容ID
        /// </summary>
             protected int content_id;
             /// <summary>
             /// 内容名称
             /// </summary>
             protected string content_name;
             /// <summary>
             /// 上传时间
             /// </summary>
             protected DateTime content_time;
             /// <summary>
             /// 上传人
             /// </summary>
             protected string content_author;
             /// <summary>
             /// 版本号
             /// </summary>
             protected string content_ver;
             /// <summary>
             /// 描写述
             /// </summary>
             protected string content_desc;
             /// <summary>
             /// 类型
             /// </summary>
             protected int content_type;
             /// <summary>
             /// 文件路径
             /// </summary>
             protected string content_path;
             /// <summary>
             /// 解压路径
             /// </summary>
             protected string content_unpath;
             /// <summary>
             /// 是否启用
             /// </summary>
             protected int content_isuse;
             /// <summary>
             /// 是否下载
             /// </summary>
             protected int content_isdown;

             /// <summary>
             /// 背景类型
             /// </summary>
             protected int content_bgtype;

             /// <summary>
             /// The default constructor leaves the int fields at 0, content_time at
             /// DateTime.MinValue and the string fields null until the properties are set.
             /// </summary>
             public KtvCloud_Content()
             {
             }


             public int Content_id
             {
                 set { this.content_id = value; }
                 get { return this.content_id; }
             }
             public string Content_name
             {
                 set { this.content_name = value; }
                 get { return this.content_name; }
             }
             /// <summary>
             /// Content_time is a non-nullable DateTime, so an unset record reports
             /// DateTime.MinValue rather than null. Code that needs "no time" has to test for that
             /// value.
             /// </summary>
             public DateTime Content_time
             {
                 set { this.content_time = value; }
                 get { return this.content_time; }
             }
             public string Content_author
             {
                 set { this.content_author = value; }
                 get { return this.content_author; }
             }
             public string Content_ver
             {
                 set { this.content_ver = value; }
                 get { return this.content_ver; }
             }
             public string Content_desc
             {
                 set { this.content_desc = value; }
                 get { return this.content_desc; }
             }
             public int Content_type
             {
                 set { this.content_type = value; }
                 get { return this.content_type; }
             }
             public string Content_path
             {
                 set { this.content_path = value; }
                 get { return this.content_path; }
             }
             public string Content_unpath
             {
                 set { this.content_unpath = value; }
                 get { return this.content_unpath; }
             }
             /// <summary>
             /// Content_isuse and Content_isdown are ints rather than bools. Nothing here limits
             /// them to 0 and 1, so any int is stored and returned unchanged.
             /// </summary>
             public int Content_isuse
             {
                 set { this.content_isuse = value; }
                 get { return this.content_isuse; }
             }
             public int Content_isdown
             {
                 set { this.content_isdown = value; }
                 get { return this.content_isdown; }
             }
             /// <summary>
             /// The property name Content_bagtype differs from its backing field content_bgtype.
             /// Any code that binds or serializes by property name must use Content_bagtype;
             /// renaming either one changes nothing in the other.
             /// </summary>
             public int Content_bagtype
             {
                 set { this.content_bgtype = value; }
                 get { return this.content_bgtype; }
             }
    }
}
