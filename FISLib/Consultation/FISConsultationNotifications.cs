/*
 * Payloads passed around during consultations: a user's login status change, a room's members and
 * live devices, one member's video frame, whiteboard data exchanged as raw JSON, the result of
 * changing a live consultation, and the pairing of a patient id on the machine with one on the
 * server. All are plain property holders whose constructors copy their arguments in order.
 */
using System.Collections.Generic;
using FISLib.LiveVideo;
using FISLib.Remedical;

namespace FISLib.Consultation
{
    /// <summary>
    /// FLYINSONO用户登录状态改变的参数
    /// </summary>
    public class FISUserLoginStatusArgs
    {
        public FISUserLoginStatusArgs()
        {
        }

        public FISUserLoginStatusArgs(FISConsultationUserLoginStatus status, string userId, string userName, bool isScanLogin)
        {
            Status = status;
            UserId = userId;
            UserName = userName;
            IsScanLogin = isScanLogin;
        }

        public FISConsultationUserLoginStatus Status { get; set; }

        public string UserId { get; set; }

        public string UserName { get; set; }

        /// <summary>
        /// 是否扫码登录
        /// </summary>
        public bool IsScanLogin { get; set; }
    }

    /// <summary>
    /// 会诊成员变化通知
    /// </summary>
    public class FISConsultationMemberNotification
    {
        public string RoomId { get; set; }

        /// <summary>
        /// Members and LiveDevices come together for one RoomId, so a receiver can refresh both
        /// from a single notification.
        /// </summary>
        public List<FISConsultationMemberInfo> Members { get; set; }

        public List<FISDeviceInfo> LiveDevices { get; set; }
    }

    /// <summary>
    /// 会诊成员的一帧视频
    /// </summary>
    public class FISConsultationVideoFrameData
    {
        public FISConsultationMemberInfo ConsultationMemberInfo { get; set; }

        /// <summary>
        /// Pairs the frame with the member it belongs to, so the receiver knows whose video it is.
        /// </summary>
        public FISVideoFrameData VideoFrameData { get; set; }
    }

    /// <summary>
    /// 白板数据
    /// </summary>
    public class FISInteractiveBoardInfo
    {
        public FISInteractiveBoardInfo()
        {
        }

        /// <summary>
        /// Argument order is subscriber, recipient, then JSON; both ids are strings, so swapping
        /// them still compiles but changes who receives.
        /// </summary>
        public FISInteractiveBoardInfo(string subscriberId, string recipientId, string jsonData)
        {
            SubscriberId = subscriberId;
            RecipientId = recipientId;
            JsonData = jsonData;
        }

        public string SubscriberId { get; set; }

        public string RecipientId { get; set; }

        /// <summary>
        /// The whiteboard content stays a JSON string here and is neither parsed nor checked.
        /// </summary>
        public string JsonData { get; set; }
    }

    /// <summary>
    /// 实时会诊变更的结果：会诊Id与会诊的病人
    /// </summary>
    public class FISChangeLiveConsultationResult
    {
        public FISChangeLiveConsultationResult()
        {
        }

        public FISChangeLiveConsultationResult(string consultationId, FISvCloudExamInfo patientInfo)
        {
            ConsultationId = consultationId;
            PatientInfo = patientInfo;
        }

        public string ConsultationId { get; set; }

        public FISvCloudExamInfo PatientInfo { get; set; }
    }

    /// <summary>
    /// 超声机上的病人与服务器上的病人的对应关系
    /// </summary>
    public class FISPatientPairInfo
    {
        public FISPatientPairInfo()
        {
        }

        /// <summary>
        /// Machine-side id first, server-side id second; both are strings, so swapping them is not
        /// caught.
        /// </summary>
        public FISPatientPairInfo(string patientIdInUSMachine, string patientIdInServer)
        {
            PatientIdInUSMachine = patientIdInUSMachine;
            PatientIdInServer = patientIdInServer;
        }

        public string PatientIdInUSMachine { get; set; }

        public string PatientIdInServer { get; set; }
    }
}
