/*
 * Enumerations for consultations. FISLiveStates mixes operation results (success and many kinds of
 * error) with the live states of a consultation or member, so one type can report both a failed
 * call and where a session stands. The other two enumerations give a FLYINSONO user's login status
 * and a member's role.
 */
namespace FISLib.Consultation
{
    /// <summary>
    /// 会诊操作的结果与会诊的直播状态
    /// </summary>
    public enum FISLiveStates
    {
        Success,
        Error,
        UnkownError,
        DeviceError,
        NotSupport,
        InvalidParam,
        FeatureNotExist,
        LiveAccountIdNull,
        InvokeFailed,
        InternalError,
        RepeatDoctor,
        DataIllegal,
        StreamPathNull,
        StreamPathIllegal,
        ExistsMessageBlock,
        Calling,
        LiveRequestSuccess,
        NoLocalDeviceError,
        NoRemoteDeviceError,
        LocalDeviceStatusError,
        RemoteDeviceStatusError,

        /// <summary>
        /// 已登录，未在会诊中
        /// </summary>
        Logged,
        PublisherEntering,
        PublisherAlreadyJoined,
        Live,
        TutorLive,
        EmergencyLive,
        MultiPointLive,
        SubscriberHangup,
    }

    /// <summary>
    /// FLYINSONO用户的登录状态
    /// </summary>
    public enum FISConsultationUserLoginStatus
    {
        Logoff,
        Logon,
        LogonFailed,
        NotSupport,
    }

    /// <summary>
    /// 会诊中的角色
    /// </summary>
    public enum FISConsultationRoleType
    {
        Terminal,
        Doctor,
        Expert,
    }
}
