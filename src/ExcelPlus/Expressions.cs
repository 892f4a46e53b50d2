/*
 * Evaluates an arithmetic expression string with DataTable.Compute and an empty filter and returns
 * the boxed result; for example, "2*3+1" gives 7.
 */
using System.Data;

namespace ExcelPlus
{
    /// <summary>
    /// 算术表达式求值.
    /// </summary>
    internal static class Expressions
    {
        public static object Calculate(string expression)
        {
            return new DataTable().Compute(expression, string.Empty);
        }
    }
}
