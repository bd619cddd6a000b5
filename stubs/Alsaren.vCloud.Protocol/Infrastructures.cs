// Stand-in for the vCloud protocol library (Alsaren.vCloud.Protocol.Infrastructures): shared enums of the vCloud messages.
using FISLib.Consultation;

namespace Alsaren.vCloud.Protocol.Infrastructures
{
    /// <summary>
    /// 日志上传通道
    /// </summary>
    public enum LogChannel
    {
        Http,
        Tcp
    }

    /// <summary>
    /// 客户端操作系统
    /// </summary>
    public enum ClientOSType
    {
        Windows,
        Android,
        OSX64
    }

    /// <summary>
    /// 会诊直播状态：与FISLib的FISLiveStates是同一组值（src把两者直接比较和返回）
    /// </summary>
    public static class LiveStates
    {
        public const FISLiveStates Live = FISLiveStates.Live;

        public const FISLiveStates TutorLive = FISLiveStates.TutorLive;

        public const FISLiveStates EmergencyLive = FISLiveStates.EmergencyLive;

        public const FISLiveStates MultiPointLive = FISLiveStates.MultiPointLive;

        public const FISLiveStates SubscriberHangup = FISLiveStates.SubscriberHangup;

        public const FISLiveStates Logged = FISLiveStates.Logged;

        public const FISLiveStates PublisherEntering = FISLiveStates.PublisherEntering;

        public const FISLiveStates PublisherAlreadyJoined = FISLiveStates.PublisherAlreadyJoined;
    }
}
