/*
 * Defines property-only classes for a response made of a status block and a list of account
 * records, with the root class holding both.
 */
using System;
using System.Collections.Generic;

namespace TalvoTia.Dto
{
    public class DtoWalletsMeta
    {
        public string status { get; set; }
        /// <summary>
        /// Entries are untyped objects, so callers must cast them.
        /// </summary>
        public List<object> messages { get; set; }
    }

    public class DtoAccount
    {
        public decimal initial_amount { get; set; }
        public string service_description { get; set; }
        public DateTime expire_date { get; set; }
        public string circuit { get; set; }
        public string service_code { get; set; }
        public bool flg_default { get; set; }
        public decimal residual_amount { get; set; }
        /// <summary>
        /// The @ prefix lets the C# keyword ref serve as the property name, which is stored as
        /// plain ref.
        /// </summary>
        public int @ref { get; set; }
        public string service { get; set; }
        public string campaign { get; set; }
    }

    public class DtoAccountsRoot
    {
        public DtoWalletsMeta meta { get; set; }
        public List<DtoAccount> data { get; set; }
    }
}
