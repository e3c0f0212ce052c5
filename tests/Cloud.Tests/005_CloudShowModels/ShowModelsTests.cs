using System.Collections.Generic;
using System.Linq;
using Cloud.ShowModels;
using Cloud.ShowModels.Json;
using Cloud.ShowModels.local;
using Xunit;

namespace Cloud.Tests.ShowModels
{
    public class ShowModelsTests
    {
        /// <summary>
        /// 通过子类调用 ShowSinger 受保护的校验
        /// </summary>
        private class CheckedSinger : ShowSinger
        {
            public string Check(string property)
            {
                return ValidatedProperties().Contains(property) ? GetValidationError(property) : null;
            }
        }

        [Theory]
        [InlineData("Singer_Name", "刘德华", "")]
        [InlineData("Singer_Name", "", "歌星姓名不能为空")]
        [InlineData("Singer_Name", "jay", "只能输入中文名、英文名(首字母大写)")]
        [InlineData("Singer_PinYin", "Cheng_Long", "")]
        [InlineData("Singer_PinYin", "Cheng__Long", "歌星全拼格式不正确 Cheng_Long或cheng_long")]
        [InlineData("Singer_PinYin", null, "歌星全拼不能为空")]
        [InlineData("Singer_JianPin", "LDH", "")]
        [InlineData("Singer_JianPin", "ldh", "只能输入大写字母一次或多次")]
        public void ShowSinger_validation_rules(string property, string value, string expected)
        {
            CheckedSinger singer = new CheckedSinger();
            typeof(ShowSinger).GetProperty(property).SetValue(singer, value);
            Assert.Equal(expected, singer.Check(property));
        }

        [Fact]
        public void MsgModel_escapes_xml_ampersand_first()
        {
            MsgModel msg = new MsgModel("a<b>&\"c'", "x&lt;", "admin");
            Assert.Equal("a&lt;b&gt;&amp;&quot;c&apos;", msg.Title);
            Assert.Equal("x&amp;lt;", msg.Content);
            Assert.Equal("1", msg.CmdType);
        }

        [Fact]
        public void MediaOrder_comparers_sort_by_order_then_mediaid()
        {
            List<MediaOrder> list = new List<MediaOrder>
            {
                new MediaOrder { order = 2, mediaid = 1 },
                new MediaOrder { order = 5, mediaid = 9 },
                new MediaOrder { order = 5, mediaid = 3 }
            };
            list.Sort(new DescComparer());
            Assert.Equal(new[] { "5/3", "5/9", "2/1" }, list.Select(m => m.order + "/" + m.mediaid));
            list.Sort(new AscComparer());
            Assert.Equal(new[] { "2/1", "5/3", "5/9" }, list.Select(m => m.order + "/" + m.mediaid));
        }

        [Fact]
        public void ListToDataTable_takes_columns_from_first_row()
        {
            var rows = new List<Dictionary<string, object>>
            {
                new Dictionary<string, object> { { "no", 1 }, { "name", "a" } },
                new Dictionary<string, object> { { "no", 2 } }
            };
            var table = JsonOperate.ListToDataTable(rows);
            Assert.Equal(2, table.Columns.Count);
            Assert.Equal(2, table.Rows.Count);
            Assert.Equal(2, table.Rows[1]["no"]);
            Assert.Equal(System.Data.DataRowState.Unchanged, table.Rows[0].RowState);
            Assert.Equal(0, JsonOperate.ListToDataTable(null).Rows.Count);
        }
    }
}
