/*
 * Data of one consultation: its room, protocol, state, role and patient, its members, the
 * ultrasound device taking part and that device's per-channel pull URLs. A FISConsultationInfo
 * holds its members in ConsultationMemberInfos and the device in DeviceInfo, and a FISDeviceInfo
 * holds its channels in Channels. All members are plain setters with no checks, so the lists and
 * nested objects may be null.
 */
using System.Collections.Generic;
using FISLib.Remedical;

namespace FISLib.Consultation
{
    /// <summary>
    /// 一次会诊（请求）的信息
    /// </summary>
    public class FISConsultationInfo
    {
        public string ConsultationId { get; set; }

        public string RoomId { get; set; }

        public int LiveProtocol { get; set; }

        /// <summary>
        /// Typed as FISLiveStates, so it may hold a call result such as Error as well as a live
        /// state such as Live.
        /// </summary>
        public FISLiveStates State { get; set; }

        /// <summary>
        /// Integer form of the room, kept beside the string RoomId; nothing here ties the two
        /// together.
        /// </summary>
        public int IntegerRoomId { get; set; }

        public int AppId { get; set; }

        public FISConsultationRoleType ChatRole { get; set; }

        public int LiveTalkingMode { get; set; }

        public List<FISConsultationMemberInfo> ConsultationMemberInfos { get; set; }

        public FISDeviceInfo DeviceInfo { get; set; }

        /// <summary>
        /// 会诊的设备是否为本机
        /// </summary>
        public bool IsCurrentDevice { get; set; }

        public FISvCloudExamInfo PatientInfo { get; set; }
    }

    /// <summary>
    /// 会诊成员
    /// </summary>
    public class FISConsultationMemberInfo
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

        /// <summary>
        /// Pull URLs in the RTMP, FLV and HLS live streaming formats, next to the push URL above.
        /// </summary>
        public string PullRtmpUrl { get; set; }

        public string PullFlvUrl { get; set; }

        public string PullHlsUrl { get; set; }

        public int PushLiveState { get; set; }
    }

    /// <summary>
    /// 会诊中的超声设备
    /// </summary>
    public class FISDeviceInfo
    {
        public string Id { get; set; }

        public bool DeviceLiveEnabled { get; set; }

        public bool CameraLiveEnabled { get; set; }

        public bool IsMergeChannel { get; set; }

        /// <summary>
        /// The device image and the camera image each have their own width and height.
        /// </summary>
        public int DeviceWidth { get; set; }

        public int DeviceHeight { get; set; }

        public int CameraWidth { get; set; }

        public int CameraHeight { get; set; }

        public string Name { get; set; }

        public string Model { get; set; }

        public bool IsSupportRtc { get; set; }

        public int OperationType { get; set; }

        public string DeviceRoomId { get; set; }

        public int IntegerRoomId { get; set; }

        public int DeviceLiveProtocol { get; set; }

        public FISLiveStates State { get; set; }

        public string DeviceUrl { get; set; }

        public string CameraUrl { get; set; }

        /// <summary>
        /// A third room id beside DeviceRoomId and IntegerRoomId; nothing here ties them together.
        /// </summary>
        public int DeviceIntegerRoomId { get; set; }

        public bool IsMultiChannels { get; set; }

        public int PullDataMode { get; set; }

        public List<FISPullChannnelUrl> Channels { get; set; }

        public string CameraId { get; set; }
    }

    /// <summary>
    /// 设备一路视频的拉流地址
    /// </summary>
    public class FISPullChannnelUrl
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
}
