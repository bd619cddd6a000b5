// Stand-in for the vCloud terminal SDK's consultation data (Alsaren.vCloud.Common.FIS.Consultation): consultation records,
// doctors, hospitals, calls and their members, terminal live info, and the new server's Flutter DTOs, exchanged with the
// in-process vCloudStandInServer.
using System;
using System.Collections.Generic;
using System.Text.Json;
using System.Text.Json.Serialization;
using FISLib.Consultation;
using Alsaren.vCloud.Common.FIS.Remedicals;
using Alsaren.vCloud.FIS.CrossPlatform.Common.LiveVideo;

namespace Alsaren.vCloud.Common.FIS.Consultation
{
    /// <summary>
    /// 紧急会诊请求结果
    /// </summary>
    public enum EnumEmergencyConsultationResult
    {
        Nothing,
        Success,
        Failure,
        ErrorInProgress,
        ErrorNoUserFound,
        NoLocalDeviceError,
        NoRemoteDeviceError,
        LocalDeviceStatusError,
        RemoteDeviceStatusError,
        NoAvailable,
        InternalError,
        Repeat,
        ParameterNull,
        StreamingPathNull,
        StreamPathRepeat
    }

    /// <summary>
    /// 会诊断开的原因
    /// </summary>
    public enum ConsultationDisconnectedType
    {
        LocalHangup,
        RemoteHangup
    }

    public class DoctorInfo
    {
        public string Id { get; set; }

        public string Name { get; set; }

        public string FullName { get; set; }
    }

    public class OrganizationInfo
    {
        public string Id { get; set; }

        public string Name { get; set; }

        public IEnumerable<OrganizationInfo> SuperiorHospitals { get; set; }

        public IEnumerable<OrganizationInfo> LowerHospitals { get; set; }
    }

    public class PullChannnelUrl
    {
        public bool Enable { get; set; }

        public string Name { get; set; }

        public string UserId { get; set; }

        public int Width { get; set; }

        public int Height { get; set; }

        public string RtmpUrl { get; set; }

        public string FlvUrl { get; set; }

        public string HlsUrl { get; set; }
    }

    /// <summary>
    /// 终端的直播信息
    /// </summary>
    public class TerminalInfo
    {
        public string Id { get; set; }

        public bool TerminalLiveEnabled { get; set; }

        public bool CameraLiveEnabled { get; set; }

        public bool IsMergeChannel { get; set; }

        public int TerminalWidth { get; set; }

        public int TerminalHeight { get; set; }

        public int CameraWidth { get; set; }

        public int CameraHeight { get; set; }

        public string Name { get; set; }

        public string Model { get; set; }

        public bool IsSupportRtc { get; set; }

        public int OperationType { get; set; }

        public string TerminalRoomId { get; set; }

        public int IntegerRoomId { get; set; }

        public int TerminalLiveProtocol { get; set; }

        public FISLiveStates State { get; set; }

        public string TerminalUrl { get; set; }

        public string CameraUrl { get; set; }

        public int TerminalIntegerRoomId { get; set; }

        public bool IsMultiChannels { get; set; }

        public int PullDataMode { get; set; }

        public List<PullChannnelUrl> Channels { get; set; }

        public string CameraId { get; set; }
    }

    /// <summary>
    /// 会诊成员
    /// </summary>
    public class ConsultationMemberInfo
    {
        public int OperationType { get; set; }

        public FISConsultationRoleType RoleType { get; set; }

        public string RoomId { get; set; }

        public string LoginSource { get; set; }

        public FISLiveStates State { get; set; }

        public string Id { get; set; }

        public string Name { get; set; }

        public string DisplayName { get; set; }

        public string Avatar { get; set; }

        public string UserSign { get; set; }

        public string PushUrl { get; set; }

        public string PullRtmpUrl { get; set; }

        public string PullFlvUrl { get; set; }

        public string PullHlsUrl { get; set; }

        public int PushLiveState { get; set; }
    }

    /// <summary>
    /// 一次会诊通话
    /// </summary>
    public class ConsultationInfo
    {
        public string ConsultationId { get; set; }

        public string RoomId { get; set; }

        public int LiveProtocol { get; set; }

        public FISLiveStates State { get; set; }

        public int IntegerRoomId { get; set; }

        public int AppId { get; set; }

        public FISConsultationRoleType ChatRole { get; set; }

        public int LiveTalkingMode { get; set; }

        public List<ConsultationMemberInfo> ConsultationMemberInfos { get; set; }

        public TerminalInfo TerminalInfo { get; set; }

        public bool IsCurrentTerminal { get; set; }

        public vCloudExamInfo PatientInfo { get; set; }
    }

    /// <summary>
    /// 会诊记录（申请、安排、撤消）
    /// </summary>
    public class ConsultationRecord
    {
        public string Id { get; set; }

        public string PatientName { get; set; }

        public int PatientGenderType { get; set; }

        public string PatientAge { get; set; }

        public string PatientID { get; set; }

        public DateTime? PatientBirthday { get; set; }

        public string DeviceModel { get; set; }

        public string ScanDoctor { get; set; }

        public string PatientContactInfo { get; set; }

        public string PatientPastHistory { get; set; }

        public string PatientDiagnosis { get; set; }

        public DoctorInfo DoctorInfo { get; set; }

        public DoctorInfo ExpertInfo { get; set; }

        public OrganizationInfo PrimaryHosptial { get; set; }

        public OrganizationInfo CentralHospital { get; set; }

        public DateTime? AppointmentTime { get; set; }

        public DateTime CreateTime { get; set; }

        public string CheckPoint { get; set; }

        public int State { get; set; }

        public int QueuingNumber { get; set; }

        public TerminalInfo TerminalInfo { get; set; }

        public string ConsultationNumber { get; set; }

        public int QualityType { get; set; }

        public List<string> ImageTokens { get; set; }

        public string PatientUniqueKey { get; set; }

        internal ConsultationRecord Copy()
        {
            var copy = (ConsultationRecord)MemberwiseClone();
            copy.ImageTokens = ImageTokens == null ? new List<string>() : new List<string>(ImageTokens);
            return copy;
        }
    }

    public class ConsultationRecordFilter
    {
        public DateTime? StartDateTime { get; set; }

        public DateTime? EndDateTime { get; set; }

        public bool IsCreateTime { get; set; }

        public string Keyword { get; set; }

        public IEnumerable<OrganizationInfo> LowerHospitals { get; set; }

        public IEnumerable<OrganizationInfo> SuperiorHospitals { get; set; }
    }

    public class ConsultationVideoFrameData
    {
        public ConsultationMemberInfo ConsultationMemberInfo { get; set; }

        public CPVideoFrameData VideoFrameData { get; set; }
    }

    /// <summary>
    /// 会诊成员变化通知
    /// </summary>
    public class ConsultationMemberNotificaiton
    {
        public string RoomId { get; set; }

        public List<ConsultationMemberInfo> Members { get; set; }

        public List<TerminalInfo> LiveTerminals { get; set; }
    }

    /// <summary>
    /// 互动白板数据
    /// </summary>
    public class InteractiveBoardInfo
    {
        public string SubscriberId { get; set; }

        public string RecipientId { get; set; }

        public string JsonData { get; set; }
    }

    /// <summary>
    /// 拒绝会诊的一方
    /// </summary>
    public class ConsultationSubscriberInfo
    {
        public string Id { get; set; }

        public string RoomId { get; set; }
    }

    public class ResultInfoDTO
    {
        public bool IsSuccess { get; set; }

        public string FailMessage { get; set; }

        public int ErrorCode { get; set; }

        internal static ResultInfoDTO Success()
        {
            return new ResultInfoDTO { IsSuccess = true };
        }

        internal static ResultInfoDTO Fail(int errorCode, string failMessage)
        {
            return new ResultInfoDTO { IsSuccess = false, ErrorCode = errorCode, FailMessage = failMessage };
        }
    }

    public class LiveConsultationRequestDTO
    {
        public string ConsultationCode { get; set; }

        public string Token { get; set; }

        public bool IsEmergency { get; set; }

        public bool IsInvite { get; set; }

        public bool IsJoin { get; set; }
    }

    public class StartOnlyForRtmpPushingDTO
    {
        public string ConsultationCode { get; set; }

        public string Token { get; set; }

        public string RtmpPushingUrl { get; set; }
    }

    public class ChangeLiveConsultationRequestDTO
    {
        public string ConsultationCode { get; set; }

        public string Token { get; set; }

        public List<ConsultationMemberInfo> Members { get; set; }
    }

    public class SwitchToLocalPatientRequestDTO
    {
        public string Token { get; set; }

        public string ConsultationCode { get; set; }
    }

    public class ConsultationMemberChangeDTO
    {
        public string ConsultationCode { get; set; }

        public ConsultationMemberInfo MemberInfo { get; set; }
    }

    /// <summary>
    /// Flutter白板数据（JSON）：会诊码、画的人，其余内容原样保留
    /// </summary>
    public class WhiteBoardDataDTO
    {
        public string ConsultationCode { get; set; }

        public string UserId { get; set; }

        [JsonExtensionData]
        public Dictionary<string, JsonElement> BoardData { get; set; }
    }

    public class FlutterLiveConsultationInfo
    {
        public bool IsStartLiveConsultation { get; set; }

        public string LiveConsultationFlutterUrl { get; set; }

        public string ConsulationId { get; set; }

        public string Token { get; set; }
    }

    public class ChangeLiveConsultationrResult
    {
        public string ConsultationId { get; set; }

        public vCloudExamInfo PatientInfo { get; set; }
    }
}
