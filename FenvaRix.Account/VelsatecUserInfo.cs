/*
 * Data contract for user account info that maps serialized names with a pt_ prefix onto
 * properties, and adds a helper that reads the first system icon URL.
 */
using System.Runtime.Serialization;

namespace FenvaRix.Account
{
    [DataContract]
    public class VelsatecUserInfo
    {
        [DataMember(Name = "pt_appid")]
        public string AppId { get; set; } = "";

        /// <summary>
        /// Initialized to an empty list, so FirstSysIcoUrl returns null instead of throwing when
        /// nothing was assigned.
        /// </summary>
        [DataMember(Name = "pt_sysicourl")]
        public IList<string> SysIcoUrl { get; set; } = new List<string>();

        [DataMember(Name = "pt_nickname")]
        public string Nickname { get; set; } = "";

        [DataMember(Name = "pt_username")]
        public string UserName { get; set; } = "";

        [DataMember(Name = "pt_userid")]
        public string UserId { get; set; } = "";

        [DataMember(Name = "pt_photourl")]
        public string PhotoUrl { get; set; } = "";

        [DataMember(Name = "pt_type")]
        public string Type { get; set; } = "";

        /// <summary>
        /// Has no initializer, so it stays 0 unless a value is set.
        /// </summary>
        [DataMember(Name = "pt_timestamp")]
        public long TimeStamp { get; set; }

        /// <summary>
        /// The null-conditional also covers SysIcoUrl set to null; a null or empty list gives null,
        /// otherwise the first entry.
        /// </summary>
        public string? FirstSysIcoUrl => SysIcoUrl?.FirstOrDefault();
    }
}
