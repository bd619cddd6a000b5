/*
 * Contract of the remote consultation service the host drives. It covers account login and logoff,
 * live calls opened with chosen camera, microphone and speaker ids, appointment record management,
 * emergency calls, and a group of FromFlutter methods that pass Flutter UI events in. Call-control
 * methods return an FISLiveStates value, record edits return a bool, and Flutter-facing methods
 * return an FISResultInfoDTO carrying failure details. The service is disposable and should be
 * disposed when no longer needed.
 */
using System;
using System.Collections.Generic;

namespace FISLib.Consultation
{
    /// <summary>
    /// 远程会诊服务。旧服务器走会诊功能（FLYINSONO登录、会诊记录、紧急会诊），新服务器走Flutter实时会诊
    /// </summary>
    public interface IConsultationService : IService, IDisposable
    {
        void Login(string userName, string password);

        void Logoff();

        string GetQRCodeInfoForScanLogin();

        /// <summary>
        /// Takes the ids of the three devices to use, so device selection happens per call rather
        /// than through separate state.
        /// </summary>
        FISLiveStates AcceptConsultation(string cameraHardwareId, string micHardwareId, string speakerHardwareId);

        FISLiveStates RejectConsultation();

        FISLiveStates HangupConsultation();

        /// <summary>
        /// Recipients are given as a list, each with its own role type, so one request can reach
        /// several parties.
        /// </summary>
        FISLiveStates RequestConsultation(List<FISRecipientInfo> fisRecipientIds, string cameraHardwareId, string micHardwareId, string speakerHardwareId);

        /// <summary>
        /// The flag lets callers choose a forced close; its exact effect is up to the
        /// implementation.
        /// </summary>
        FISLiveStates CancelConsultationRequest(bool forceClosed);

        /// <summary>
        /// Record edits take the whole record object, while delete and withdraw need only its id.
        /// </summary>
        bool ApplyConsultationRecord(FISConsultationRecord fisConsultationRecord);

        bool DeleteConsultationRecord(string consultationId);

        bool WithDrawConsultationRecord(string consultationId);

        bool UpdateConsultationRecord(FISConsultationRecord fisConsultationRecord);

        bool ArrangeConsultationRecord(FISConsultationRecord fisConsultationRecord);

        FISOrganizationInfo GetHospitalInfo();

        IEnumerable<FISDoctorInfo> GetExperts(string hospitalId);

        FISLiveStates GetCurrentConsultationLiveStates();

        /// <summary>
        /// Sets the record by id; the method returns nothing, so success is not reported here.
        /// </summary>
        void SetCurrentConsultationRecord(string consultationId);

        bool SendInteractiveBoardData(string jsonData);

        bool ClearInteractiveBoardData();

        /// <summary>
        /// Each report image comes back as its own byte array.
        /// </summary>
        IEnumerable<byte[]> GetCurrentConsultationRecordReportImage();

        /// <summary>
        /// 请求会诊记录列表，结果经会诊记录改变通知送达
        /// </summary>
        bool GetConsultationRecordList(int startIndex, int pageSize, FISConsultationRecordFilter fisConsultationRecordFilter);

        /// <summary>
        /// Emergency calls mirror the normal call methods but take the device ids as cameraId,
        /// micId and speakerId.
        /// </summary>
        FISLiveStates RequestEmergencyConsultation(string cameraId, string micId, string speakerId);

        FISLiveStates CancelEmergencyConsultation();

        FISLiveStates AcceptEmergencyConsultation(string cameraId, string micId, string speakerId);

        FISLiveStates RejectEmergencyConsultation();

        /// <summary>
        /// Each Flutter-facing method takes one DTO and reports the outcome in FISResultInfoDTO
        /// rather than by throwing a bool.
        /// </summary>
        FISResultInfoDTO StartLiveConsultationFromFlutter(FISLiveConsultationRequestDTO fisLiveConsultationRequestDTO);

        FISResultInfoDTO HangupLiveConsultationFromFlutter(FISHangupLiveConsultationDTO fisHangupLiveConsultationDTO);

        FISResultInfoDTO LiveConsultationMemberChangedFromFlutter(FISConsultationMemberChangeDTO fisConsultationMemberChangeDTO);

        FISResultInfoDTO ChangeLiveConsultationFromFlutter(FISChangeLiveConsultationDTO fisChangeLiveConsultationDTO);

        FISResultInfoDTO SwitchToLocalPatientFromFlutter(FISSwitchToLocalPatientRequestDTO fisSwitchToLocalPatientRequestDTO);

        FISResultInfoDTO ReceiveWhiteBoardDataFromFlutter(FISWhiteBoardDataDTO fisWhiteBoardDataDTO);

        bool UpdatePatientPairInfo(FISPatientPairInfo fisPatientPairInfo);

        FISResultInfoDTO SendFlutterLiveConsultationInfo(FISFlutterLiveConsultationInfo fisFlutterLiveConsultationInfo);

        FISResultInfoDTO SwitchVideoPlayFromFlutter(FISSwtichVideoPlayDTO fisVideoPlayChangedDTO);

        FISResultInfoDTO StartOnlyForRtmpPushingFromFlutter(FISStartOnlyForRtmpPushingDTO fisStartOnlyForRtmpPushingDTO);

        /// <summary>
        /// Takes no argument, unlike the other RTMP methods.
        /// </summary>
        FISResultInfoDTO StopOnlyForRtmpPushingFromFlutter();

        /// <summary>
        /// Reuses the DTO type of ChangeLiveConsultationFromFlutter.
        /// </summary>
        FISResultInfoDTO ChangeConsultationCodeOnlyForRtmpPushingFromFlutter(FISChangeLiveConsultationDTO fisChangeLiveConsultationDTO);

        /// <summary>
        /// Returns FISLiveConsultationState, a different type from the FISLiveStates returned by
        /// the call-control methods.
        /// </summary>
        FISLiveConsultationState CheckLiveConsultationState();

        /// <summary>
        /// 实时咨询业务的URL（带语言与主题）
        /// </summary>
        string GetConsultationUrl();

        /// <summary>
        /// Receives the position of the control that the soft keyboard acts on.
        /// </summary>
        FISResultInfoDTO OperateSoftKeyBoard(FISControlPositionInfo fisControlPosition);

        FISResultInfoDTO SwitchToFlyinsonoPage();

        FISResultInfoDTO InformUserStatusFormFlutter(FISUserLoginStatusArgs userLoginStatusArgs);
    }
}
