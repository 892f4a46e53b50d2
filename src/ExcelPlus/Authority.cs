/*
 * Represents one item's rights as a flag set. Authority pairs an item value with an AuthorityEnum
 * combination, and each Can* property tests one bit through Has.
 */
using System;

namespace ExcelPlus
{
    /// <summary>
    /// 权限.
    /// </summary>
    [Flags]
    public enum AuthorityEnum
    {
        None = 0,
        Read = 1,
        Write = 2,
        Copy = 4,
        Audit = 8,
        ReAudit = 16,
        Exe = 32,
        Layout = 1024,
        /// <summary>
        /// All adds up the seven named flags to 1087, which leaves the bits 64 to 512 outside it.
        /// </summary>
        All = Read | Write | Copy | Audit | ReAudit | Exe | Layout
    }

    /// <summary>
    /// 一个项目的权限.
    /// </summary>
    public class Authority
    {
        public Authority(int item, AuthorityEnum value)
        {
            Item = item;
            Value = value;
        }

        /// <summary>
        /// 项目值.
        /// </summary>
        public int Item { get; private set; }

        public AuthorityEnum Value { get; private set; }

        public bool CanRead { get { return Has(AuthorityEnum.Read); } }
        public bool CanWrite { get { return Has(AuthorityEnum.Write); } }
        public bool CanCopy { get { return Has(AuthorityEnum.Copy); } }
        public bool CanAudit { get { return Has(AuthorityEnum.Audit); } }
        public bool CanReAudit { get { return Has(AuthorityEnum.ReAudit); } }
        public bool CanExe { get { return Has(AuthorityEnum.Exe); } }
        public bool CanLayout { get { return Has(AuthorityEnum.Layout); } }

        private bool Has(AuthorityEnum flag)
        {
            // Every bit of flag must be set, so Has(None) is always true. With Value = Read|Audit
            // (9), Has(Write) gives 9 & 2 = 0, which is false.
            return (Value & flag) == flag;
        }
    }
}
