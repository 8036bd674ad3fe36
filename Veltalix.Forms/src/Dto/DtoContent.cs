/*
 * Plain data holders for server answers: consent flags, banner contents with the action a banner
 * triggers, a Base64 configuration file and category labels; they carry no logic, and their
 * lowercase property names stand as the field names they hold.
 */
using System;
using System.Collections.Generic;

namespace Veltalix.Forms.Dto
{
    public class DtoConsent
    {
        public string key { get; set; }

        public bool value { get; set; }

        public DateTime date { get; set; }
    }

    public class DtoConsentsRoot
    {
        public List<DtoConsent> data { get; set; }
    }

    public class DtoBannerRoot
    {
        public List<DtoBanner> contents { get; set; }
    }

    public class DtoBanner
    {
        public string title { get; set; }

        public string cta { get; set; }

        public string body { get; set; }

        public string icon { get; set; }

        public string backgroundColor { get; set; }

        public string textColor { get; set; }

        /// <summary>
        /// A double with no default set, so a banner lacking this field reads 0.
        /// </summary>
        public double iconOpacity { get; set; }

        public string iconPosition { get; set; }

        public DtoAction action { get; set; }
    }

    public class DtoAction
    {
        public string type { get; set; }

        public string content { get; set; }

        /// <summary>
        /// Nullable so a missing token flag stays null and can be told apart from an explicit
        /// false.
        /// </summary>
        public bool? token { get; set; }
    }

    /// <summary>
    /// A configuration file; data holds its text in Base64.
    /// </summary>
    public class DtoConfigurationFileRoot
    {
        public string data { get; set; }
    }

    /// <summary>
    /// What the category label file says about one category.
    /// </summary>
    public class DtoCategoryInfo
    {
        public string id { get; set; }

        public string name { get; set; }

        public Dictionary<string, string> translations { get; set; }

        public List<string> icons { get; set; }
    }
}
