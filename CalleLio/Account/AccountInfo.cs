using System.Runtime.Serialization;
using System.Text.Json.Serialization;

namespace CalleLio.Account;

/// <summary>
/// 教师账户信息 <br/>
/// 服务间传输使用 DataContract 特性
/// </summary>
[DataContract]
public class AccountInfo
{
    /// <summary>
    /// 教师id
    /// </summary>
    [DataMember(Name = "uid")]
    [JsonPropertyName("uid")]
    public string? UserId { get; set; }

    /// <summary>
    /// 用户昵称
    /// </summary>
    [DataMember(Name = "nickname")]
    [JsonPropertyName("nickname")]
    public string? Nickname { get; set; }

    /// <summary>
    /// 用户真实姓名
    /// </summary>
    [DataMember(Name = "realName")]
    [JsonPropertyName("realName")]
    public string? RealName { get; set; }

    /// <summary>
    /// 用户学校id
    /// </summary>
    [DataMember(Name = "unitId")]
    [JsonPropertyName("unitId")]
    public string? UnitId { get; set; }

    /// <summary>
    /// 用户学校名称
    /// </summary>
    [DataMember(Name = "unitName")]
    [JsonPropertyName("unitName")]
    public string? UnitName { get; set; }

    /// <summary>
    /// 阶段id (1小学 2初中 3高中 4其他 5学前)
    /// </summary>
    [DataMember(Name = "stageId")]
    [JsonPropertyName("stageId")]
    public string? StageId { get; set; }

    /// <summary>
    /// 阶段名称
    /// </summary>
    [DataMember(Name = "stageName")]
    [JsonPropertyName("stageName")]
    public string? StageName { get; set; }

    /// <summary>
    /// 科目id
    /// </summary>
    [DataMember(Name = "subjectId")]
    [JsonPropertyName("subjectId")]
    public string? SubjectId { get; set; }

    /// <summary>
    /// 科目名称
    /// </summary>
    [DataMember(Name = "subjectName")]
    [JsonPropertyName("subjectName")]
    public string? SubjectName { get; set; }

    /// <summary>
    /// 用户token
    /// </summary>
    [DataMember(Name = "token")]
    [JsonPropertyName("token")]
    public string? Token { get; set; }

    /// <summary>
    /// 用户头像，不是Token的构成部分
    /// </summary>
    [DataMember(Name = "photoUrl")]
    [JsonPropertyName("photoUrl")]
    public string? PhotoUrl { get; set; }

    /// <summary>
    /// 用户的手机号，不是Token的构成部分
    /// </summary>
    [DataMember(Name = "phone")]
    [JsonPropertyName("phone")]
    public string? Phone { get; set; }

    /// <summary>
    /// 是否为新用户
    /// </summary>
    [JsonIgnore]
    [IgnoreDataMember]
    public bool? IsNewUser { get; set; }
}
