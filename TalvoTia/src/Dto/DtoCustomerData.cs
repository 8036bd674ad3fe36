/*
 * Customer profile response: meta status and messages, then the customer's names, email, mobile
 * phone, greeting and terms-accepted flag, with a nested portal information block. Every type here
 * is a plain property bag with a public parameterless constructor, so a serializer can create it
 * and fill each property by name.
 */
using System.Collections.Generic;
using Newtonsoft.Json;

namespace TalvoTia.Dto
{
    public class DtoCustomerDataMeta
    {
        public string status { get; set; }
        public List<object> messages { get; set; }

        public DtoCustomerDataMeta()
        {
        }
    }

    public class DtoPortalInformation
    {
        public string username { get; set; }
        public string user_profile_id { get; set; }
        public bool mandatory_information_evaluation_flg { get; set; }
        /// <summary>
        /// Completion of the personal data is held as a whole number, and nothing here checks its
        /// range.
        /// </summary>
        public int personal_data_percentage_completion { get; set; }
        public bool view_wizard_flg { get; set; }
        public string web_view_token { get; set; }

        public DtoPortalInformation()
        {
        }
    }

    public class DtoCustomerData
    {
        public DtoPortalInformation portal_information { get; set; }
        public string last_name { get; set; }
        public string email { get; set; }
        public string greetings { get; set; }
        public string mobile_phone { get; set; }
        public string first_name { get; set; }
        public bool has_term_and_use_accepted { get; set; }

        public DtoCustomerData()
        {
        }
    }

    public class DtoCustomerDataRoot
    {
        public DtoCustomerDataMeta meta { get; set; }
        public DtoCustomerData data { get; set; }

        public DtoCustomerDataRoot()
        {
        }
    }

}
