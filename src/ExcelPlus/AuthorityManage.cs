/*
 * Maps permission item names to item values and converts a rights list to and from its stored byte
 * form, a flat Int32 sequence of item/flags pairs. The static constructor fills DicNameValue from
 * itemNames, so an item's value is its index in that array: 系统管理 is 0 and 账户管理 is 1.
 * TranslateToAuts reads pairs in the same order GetAutsBytes writes them, item first and then its
 * flags. GetAuthorityIndex finds an item by name within such an array.
 */
using System.Collections.Generic;

namespace ExcelPlus
{
    /// <summary>
    /// 权限项目及权限数据（项目值、权限值成对的Int32）的转换.
    /// </summary>
    internal static class AuthorityManage
    {
        // 项目名称，按显示顺序，下标即项目值.
        private static readonly string[] itemNames = {
            "系统管理",
            "账户管理", "权限设置", "服务器设置", "数据备份",
            "工作簿", "工作表", "公式", "图表", "模板",
            "导入", "导出", "打印", "报表", "查询",
            "客户资料", "供应商资料", "商品资料", "仓库资料", "员工资料", "部门资料",
            "单据", "凭证", "审核", "批注",
            "采购订单", "采购入库", "销售订单", "销售出库", "库存盘点", "库存调拨", "其他入库", "其他出库",
            "应收", "应付", "收款", "付款", "费用", "工资", "考勤", "固定资产",
            "日志", "消息", "文件传输", "远程关机", "数据恢复" };

        /// <summary>
        /// 项目名称对应项目值.
        /// </summary>
        public static readonly Dictionary<string, int> DicNameValue = new Dictionary<string, int>();

        static AuthorityManage()
        {
            for (int i = 0; i < itemNames.Length; i++)
            {
                // Dictionary.Add throws on a duplicate key, so a repeated name in itemNames would
                // make type initialization fail. The 46 names get the values 0 to 45.
                DicNameValue.Add(itemNames[i], i);
            }
        }

        /// <summary>
        /// 按显示顺序的项目.
        /// </summary>
        public static Dictionary<string, int> AuthoryityDictionry
        {
            get { return DicNameValue; }
        }

        /// <summary>
        /// 读取保存的权限，没有权限数据时返回null.
        /// </summary>
        public static Authority[] TranslateToAuts(byte[] buffer)
        {
            if (buffer == null || buffer.Length == 0)
            {
                return null;
            }
            int[] values = Ins.GetInt32Array(buffer);
            // Ints are consumed two at a time, so an odd count drops the last one: 5 ints give 2
            // Authority objects.
            Authority[] auts = new Authority[values.Length / 2];
            for (int i = 0; i < auts.Length; i++)
            {
                // For the values {2, 2}, this builds item 2 (权限设置) with the flags value 2, Write.
                auts[i] = new Authority(values[2 * i], (AuthorityEnum)values[2 * i + 1]);
            }
            return auts;
        }

        /// <summary>
        /// 查找项目在权限中的索引.
        /// </summary>
        public static bool GetAuthorityIndex(Authority[] auts, string name, out int index)
        {
            int item;
            if (DicNameValue.TryGetValue(name, out item))
            {
                // The out parameter is the loop variable, so on a match it already holds the
                // position. auts is only touched when the name is known, and then it must not be
                // null.
                for (index = 0; index < auts.Length; index++)
                {
                    if (auts[index].Item == item)
                    {
                        return true;
                    }
                }
            }
            // Reached for an unknown name or for an item not present in auts. The out parameter
            // must be assigned on this path as well.
            index = -1;
            return false;
        }

        /// <summary>
        /// 权限转为保存的数据.
        /// </summary>
        public static byte[] GetAutsBytes(List<Authority> auts)
        {
            // The layout is item0, flags0, item1, flags1, and so on. A single Authority(2, Write)
            // becomes {2, 2} before it is turned into bytes.
            int[] values = new int[auts.Count * 2];
            for (int i = 0; i < auts.Count; i++)
            {
                values[2 * i] = auts[i].Item;
                values[2 * i + 1] = (int)auts[i].Value;
            }
            return Ins.GetByteArray(values);
        }
    }
}
