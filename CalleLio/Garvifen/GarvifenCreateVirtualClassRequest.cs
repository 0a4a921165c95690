using System.Collections.Generic;
using System.Net.Http;
using System.Text.Json.Serialization;
using Sytazo.Net.Http;
using CalleLio.Garvifen.Models;
using CalleLio.HttpService;

namespace CalleLio.Garvifen;

/// <summary>
/// Posts to the create-virtual-class endpoint; the response data carries the classroom result the
/// later start, end and health requests need.
/// </summary>
internal class GarvifenCreateVirtualClassRequest : HttpJsonRequest<GarvifenCreateVirtualClassResponse> {
    /// <summary>
    /// The path is fixed, so every field below travels in the JSON body under its JsonPropertyName
    /// rather than in the URL.
    /// </summary>
    public GarvifenCreateVirtualClassRequest() : base("/api/analyse/course/create_virtual_class") {
        Method = HttpMethod.Post;
    }

    /// <summary>
    /// 教师 ID
    /// </summary>
    [JsonPropertyName("teacherId")]
    public string TeacherId { get; set; }

    /// <summary>
    /// 教师姓名
    /// </summary>
    [JsonPropertyName("teacherName")]
    public string TeacherName { get; set; }

    /// <summary>
    /// 学校 ID
    /// </summary>
    [JsonPropertyName("schoolId")]
    public string SchoolId { get; set; }

    /// <summary>
    /// 学校名
    /// </summary>
    [JsonPropertyName("schoolName")]
    public string SchoolName { get; set; }

    /// <summary>
    /// 科目
    /// </summary>
    [JsonPropertyName("subjectCode")]
    public string SubjectCode { get; set; }

    /// <summary>
    /// 学段
    /// </summary>
    [JsonPropertyName("stageCode")]
    public string StageCode { get; set; }
    
    /// <summary>
    /// 录制教室信息
    /// </summary>
    [JsonPropertyName("classroomConfigDto")]
    public GarvifenClassroomConfigDto RecordingClassroomInfo { get; set; }

    /// <summary>
    /// 教室业务编码
    /// <para>
    /// 如果使用系统正式账号, 可为 null; 否则必须使用由 Garvifen 统一下发的业务编码.
    /// </para>
    /// </summary>
    [JsonPropertyName("bizCode")]
    [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
    public string BizCode { get; set; }
    
    /// <summary>
    /// 附加参数
    /// </summary>
    [JsonPropertyName("extraParam")]
    [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
    public Dictionary<string, object> ExtraParam { get; set; }
}

/// <summary>
/// Wraps the common Garvifen response; the created classroom comes back under the "data" field and
/// may be absent if the call fails.
/// </summary>
internal class GarvifenCreateVirtualClassResponse : GarvifenResponse
{
    /// <summary>
    /// 课堂 ID 和门户地址
    /// </summary>
    [JsonPropertyName("data")]
    public GarvifenCreateClassroomResult Data { get; set; }
}
