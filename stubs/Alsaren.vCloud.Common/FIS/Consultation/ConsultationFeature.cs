// Stand-in for the vCloud terminal SDK's consultation feature (Alsaren.vCloud.Common.FIS.Consultation: IConsultation for the old
// server, IConsultationV2 for the new server's Flutter pages) over the in-process vCloudStandInServer. The consultation user, the
// records, hospitals and experts live on the server; a call's state (FISLiveStates) follows the requests, answers and hang-ups of both
// sides, and while a call is on the stand-in TRTC video gives frames of computed pixels: the local camera, each remote doctor, the
// ultrasound image (the last one handed to ImageDataCapturer, else computed) and the ultrasound camera.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json;
using System.Threading;
using FISLib.Consultation;
using Alsaren.IUS.Common.Args;
using Alsaren.vCloud.Common.FIS.FLYINSONOLogin;
using Alsaren.vCloud.Common.FIS.LiveVideos;
using Alsaren.vCloud.Common.FIS.Remedicals;
using Alsaren.vCloud.FIS.CrossPlatform.Common;
using Alsaren.vCloud.FIS.CrossPlatform.Common.Enum;
using Alsaren.vCloud.FIS.CrossPlatform.Common.LiveVideo;
using Alsaren.vCloud.Protocol.Messages.Live;
using Server = Alsaren.vCloud.Common.FIS.vCloudStandInServer;

namespace Alsaren.vCloud.Common.FIS.Consultation
{
    /// <summary>
    /// 远程会诊（旧服务器）
    /// </summary>
    public interface IConsultation : IDisposable
    {
        event EventHandler<FLYINSONOUserLoginStatusArgs> UserStatusChanged;

        event EventHandler<CollectionChangedArgs<ConsultationRecord>> ConsultationRecordsChanged;

        event EventHandler<ConsultationRecord> ConsultationRecordUpdated;

        event EventHandler<ConsultationDisconnectedType> ConsultationDisconnected;

        event EventHandler<ConsultationInfo> ConsultationRequestArrived;

        event EventHandler<ConsultationInfo> JoinConsultationNotifyArrived;

        event EventHandler<ConsultationSubscriberInfo> RejectConsultationNotifyArrived;

        event EventHandler<ConsultationVideoFrameData> ConsultationLocalVideoFrameArrived;

        event EventHandler<ConsultationVideoFrameData> ConsultationRemoteVideoFrameArrived;

        event EventHandler<CPVideoFrameData> UltrasoundImageFrameArrived;

        event EventHandler<CPVideoFrameData> UltrasoundCameraFrameArrived;

        event EventHandler<ConsultationMemberNotificaiton> ConsultationMemberChangedNotificationArrived;

        event EventHandler<InteractiveBoardInfo> InteractiveBoardInfoArrived;

        event EventHandler<string> ClearInteractiveBoardArrived;

        event EventHandler<DoctorInfo> EmergencyConsultationRequestArrived;

        event EventHandler<List<string>> MuteVideoUserListNotifyArrived;

        void Login(string userName, string password, bool isScanLogin);

        void LogOff();

        string GetQRCodeInfoForScanLogin();

        FISLiveStates AcceptConsultation(string cameraHardwareId, string micHardwareId, string speakerHardwareId);

        FISLiveStates RejectConsultation();

        FISLiveStates HangupConsultation();

        FISLiveStates RequestConsultation(List<RecipientInfo> recipientInfos, string cameraHardwareId, string micHardwareId, string speakerHardwareId);

        FISLiveStates CancelConsultationRequest(bool forceClosed);

        bool ApplyConsultationRecord(ConsultationRecord consultationRecord);

        bool DeleteConsultationRecord(string consultationId);

        bool WithDrawConsultationRecord(string consultationId);

        bool UpdateConsultationRecord(ConsultationRecord consultationRecord);

        bool ArrangeConsultationRecord(ConsultationRecord consultationRecord);

        OrganizationInfo GetHospitalInfo();

        IEnumerable<DoctorInfo> GetExperts(string hospitalId);

        FISLiveStates GetCurrentConsultationLiveStates();

        void SetCurrentConsultationRecord(string consultationId);

        bool SendInteractiveBoardData(string jsonData);

        bool ClearInteractiveBoardData();

        IEnumerable<byte[]> GetCurrentConsultationRecordReportImage();

        bool GetConsultationRecordList(int startIndex, int pageSize, ConsultationRecordFilter consultationRecordFilter);

        EnumEmergencyConsultationResult RequestEmergencyConsultation(string cameraId, string micId, string speakerId);

        FISLiveStates CancelEmergencyConsultation();

        FISLiveStates AcceptEmergencyConsultation(string cameraId, string micId, string speakerId);

        FISLiveStates RejectEmergencyConsultation();
    }

    /// <summary>
    /// 实时会诊（新服务器，Flutter页面发起）
    /// </summary>
    public interface IConsultationV2 : IDisposable
    {
        event EventHandler<ConsultationDisconnectedType> ConsultationDisconnected;

        event EventHandler<ConsultationInfo> ConsultationRequestArrived;

        event EventHandler<ConsultationVideoFrameData> ConsultationLocalVideoFrameArrived;

        event EventHandler<ConsultationVideoFrameData> ConsultationRemoteVideoFrameArrived;

        event EventHandler<CPVideoFrameData> UltrasoundImageFrameArrived;

        event EventHandler<CPVideoFrameData> UltrasoundCameraFrameArrived;

        event EventHandler<ConsultationMemberNotificaiton> ConsultationMemberChangedNotificationArrived;

        event EventHandler<InteractiveBoardInfo> InteractiveBoardInfoArrived;

        event EventHandler<string> ClearInteractiveBoardArrived;

        event EventHandler<List<string>> MuteVideoUserListNotifyArrived;

        event EventHandler<vCloudExamInfo> SwitchToLocalPatientEvent;

        event EventHandler<string> StartWebConsultationEvent;

        event EventHandler<ChangeLiveConsultationrResult> ChangeLiveConsultationEvent;

        event EventHandler<TerminalInfo> TerminalInfoChangedEvent;

        string ConsultationUrl { get; }

        string GetUserInfo(string token);

        FISLiveStates GetCurrentConsultationLiveStates();

        ResultInfoDTO StartLiveConsultationFromFlutter(LiveConsultationRequestDTO liveConsultationRequestDTO, string cameraHardwareId, string micHardwareId, string speakerHardwareId);

        ResultInfoDTO StartLiveConsultationFromFlutter(StartOnlyForRtmpPushingDTO startOnlyForRtmpPushingDTO, string cameraHardwareId, string micHardwareId);

        ResultInfoDTO HangupLiveConsultationFromFlutter(bool isInitiativeExit);

        ResultInfoDTO LiveConsultationMemberChangedFromFlutter(ConsultationMemberChangeDTO consultationMemberChangeDTO);

        ResultInfoDTO ChangeLiveConsultationFromFlutter(ChangeLiveConsultationRequestDTO changeLiveConsultationRequestDTO);

        ResultInfoDTO SwitchToLocalPatientFromFlutter(SwitchToLocalPatientRequestDTO switchToLocalPatientRequestDTO);

        ResultInfoDTO ReceiveWhiteBoardDataFromFlutter(WhiteBoardDataDTO whiteBoardDataDTO);

        bool UpdatePatientPairInfo(PatientPairInfo patientPairInfo);

        ResultInfoDTO SendFlutterLiveConsultationInfo(FlutterLiveConsultationInfo flutterLiveConsultationInfo);

        ResultInfoDTO SwitchVideoPlayFromFlutter(string userId, bool isVideoOpen);

        bool CheckLiveConsultationState();
    }

    /// <summary>
    /// 会诊功能替身（旧、新服务器共用）
    /// </summary>
    public class ConsultationFeature : TerminalFeature, IConsultation, IConsultationV2
    {
        /// <summary>
        /// 成员变化的操作类型：离开
        /// </summary>
        public const int MemberLeave = 1;
        private const int RemoteWidth = 320;
        private const int RemoteHeight = 240;

        private readonly object _lock = new object();
        private readonly Timer _timer;
        private Server.ConsultationDoctor _user;
        private string _qrCode;
        private Server.ConsultationRoom _room;
        private FISLiveStates _state;
        private bool _isEmergency;
        private List<string> _pendingDoctorIds = new List<string>();
        private string _cameraId;
        private ImageSize _cameraSize;
        private string _currentRecordId;
        private List<ConsultationRecord> _listedRecords = new List<ConsultationRecord>();
        private List<string> _mutedUsers = new List<string>();
        private CaptureDataInfo _lastImage;
        private int _frameNumber;
        private int _ticking;

        public ConsultationFeature(vCloudTerminalBase terminal) : base(terminal, TerminalFeatureType.Consultation)
        {
            _state = terminal.IsOldServer ? FISLiveStates.LiveAccountIdNull : FISLiveStates.Logged;
            _timer = new Timer(OnTick, null, Timeout.Infinite, Timeout.Infinite);
            ImageDataCapturer.ImageDataCaptured += OnImageDataCaptured;
        }

        public event EventHandler<FLYINSONOUserLoginStatusArgs> UserStatusChanged;

        public event EventHandler<CollectionChangedArgs<ConsultationRecord>> ConsultationRecordsChanged;

        public event EventHandler<ConsultationRecord> ConsultationRecordUpdated;

        public event EventHandler<ConsultationDisconnectedType> ConsultationDisconnected;

        public event EventHandler<ConsultationInfo> ConsultationRequestArrived;

        public event EventHandler<ConsultationInfo> JoinConsultationNotifyArrived;

        public event EventHandler<ConsultationSubscriberInfo> RejectConsultationNotifyArrived;

        public event EventHandler<ConsultationVideoFrameData> ConsultationLocalVideoFrameArrived;

        public event EventHandler<ConsultationVideoFrameData> ConsultationRemoteVideoFrameArrived;

        public event EventHandler<CPVideoFrameData> UltrasoundImageFrameArrived;

        public event EventHandler<CPVideoFrameData> UltrasoundCameraFrameArrived;

        public event EventHandler<ConsultationMemberNotificaiton> ConsultationMemberChangedNotificationArrived;

        public event EventHandler<InteractiveBoardInfo> InteractiveBoardInfoArrived;

        public event EventHandler<string> ClearInteractiveBoardArrived;

        public event EventHandler<DoctorInfo> EmergencyConsultationRequestArrived;

        public event EventHandler<List<string>> MuteVideoUserListNotifyArrived;

        public event EventHandler<vCloudExamInfo> SwitchToLocalPatientEvent;

        public event EventHandler<string> StartWebConsultationEvent;

        public event EventHandler<ChangeLiveConsultationrResult> ChangeLiveConsultationEvent;

        public event EventHandler<TerminalInfo> TerminalInfoChangedEvent;

        public string ConsultationUrl => string.IsNullOrEmpty(Terminal.Url) ? null : Terminal.Url.TrimEnd('/') + "/consultation/";

        private bool InCall => _state == FISLiveStates.Live || _state == FISLiveStates.EmergencyLive;

        private bool IsBusy => InCall || _state == FISLiveStates.Calling || _state == FISLiveStates.PublisherEntering;

        #region User

        public void Login(string userName, string password, bool isScanLogin)
        {
            var doctor = Server.Instance.CheckConsultationUser(userName, password);
            if (doctor == null)
            {
                UserStatusChanged?.Invoke(this, new FLYINSONOUserLoginStatusArgs(FISConsultationUserLoginStatus.LogonFailed, null, userName, isScanLogin));
                return;
            }
            DoLogin(doctor, isScanLogin);
        }

        public void LogOff()
        {
            Server.ConsultationDoctor user;
            lock (_lock)
            {
                user = _user;
            }
            if (user == null)
            {
                return;
            }
            EndCall(ConsultationDisconnectedType.LocalHangup, FISLiveStates.LiveAccountIdNull);
            lock (_lock)
            {
                _user = null;
                _room = null;
                _state = FISLiveStates.LiveAccountIdNull;
            }
            UserStatusChanged?.Invoke(this, new FLYINSONOUserLoginStatusArgs(FISConsultationUserLoginStatus.Logoff, user.Id, user.Name, false));
        }

        /// <summary>
        /// 手机扫码登录用的二维码内容（每次重新生成）
        /// </summary>
        public string GetQRCodeInfoForScanLogin()
        {
            lock (_lock)
            {
                _qrCode = $"{Terminal.Url}/consultation/scanlogin?terminal={Terminal.UniqueId}&code={Guid.NewGuid():N}";
                return _qrCode;
            }
        }

        internal bool OnScanLogin(string qrCodeInfo, Server.ConsultationDoctor doctor)
        {
            lock (_lock)
            {
                if (_qrCode == null || qrCodeInfo != _qrCode)
                {
                    return false;
                }
                _qrCode = null;
            }
            DoLogin(doctor, true);
            return true;
        }

        private void DoLogin(Server.ConsultationDoctor doctor, bool isScanLogin)
        {
            lock (_lock)
            {
                _user = doctor;
                if (!IsBusy)
                {
                    _state = FISLiveStates.Logged;
                }
            }
            UserStatusChanged?.Invoke(this, new FLYINSONOUserLoginStatusArgs(FISConsultationUserLoginStatus.Logon, doctor.Id, doctor.Name, isScanLogin));
        }

        #endregion

        #region Hospitals and records

        public OrganizationInfo GetHospitalInfo()
        {
            var user = _user;
            return user == null ? null : Server.Instance.GetHospital(user.HospitalId);
        }

        public IEnumerable<DoctorInfo> GetExperts(string hospitalId)
        {
            return Server.Instance.GetExperts(hospitalId).Select(d => d.ToDoctorInfo()).ToList();
        }

        public bool ApplyConsultationRecord(ConsultationRecord consultationRecord)
        {
            var user = _user;
            if (user == null || consultationRecord == null || !IsKnown(consultationRecord))
            {
                return false;
            }
            var record = consultationRecord.Copy();
            record.DoctorInfo = user.ToDoctorInfo();
            record.PrimaryHosptial = Server.Instance.GetHospital(user.HospitalId, false);
            record.TerminalInfo = BuildTerminalInfo();
            Server.Instance.AddConsultationRecord(record);
            return true;
        }

        public bool UpdateConsultationRecord(ConsultationRecord consultationRecord)
        {
            var user = _user;
            if (user == null || consultationRecord == null || !IsKnown(consultationRecord))
            {
                return false;
            }
            return Server.Instance.ChangeConsultationRecord(consultationRecord.Id, r =>
            {
                if (r.DoctorInfo?.Id != user.Id || r.State != Server.RecordApplied)
                {
                    return false;
                }
                r.PatientName = consultationRecord.PatientName;
                r.PatientGenderType = consultationRecord.PatientGenderType;
                r.PatientAge = consultationRecord.PatientAge;
                r.PatientID = consultationRecord.PatientID;
                r.PatientBirthday = consultationRecord.PatientBirthday;
                r.DeviceModel = consultationRecord.DeviceModel;
                r.ScanDoctor = consultationRecord.ScanDoctor;
                r.PatientContactInfo = consultationRecord.PatientContactInfo;
                r.PatientPastHistory = consultationRecord.PatientPastHistory;
                r.PatientDiagnosis = consultationRecord.PatientDiagnosis;
                r.CheckPoint = consultationRecord.CheckPoint;
                r.QualityType = consultationRecord.QualityType;
                r.PatientUniqueKey = consultationRecord.PatientUniqueKey;
                r.CentralHospital = consultationRecord.CentralHospital;
                r.ExpertInfo = consultationRecord.ExpertInfo;
                r.AppointmentTime = consultationRecord.AppointmentTime;
                return true;
            });
        }

        public bool ArrangeConsultationRecord(ConsultationRecord consultationRecord)
        {
            if (_user == null || consultationRecord == null || !IsKnown(consultationRecord))
            {
                return false;
            }
            return Server.Instance.ChangeConsultationRecord(consultationRecord.Id, r =>
            {
                if (r.State == Server.RecordWithdrawn)
                {
                    return false;
                }
                r.ExpertInfo = consultationRecord.ExpertInfo ?? r.ExpertInfo;
                r.AppointmentTime = consultationRecord.AppointmentTime ?? r.AppointmentTime;
                r.State = Server.RecordArranged;
                return true;
            });
        }

        public bool DeleteConsultationRecord(string consultationId)
        {
            var user = _user;
            return user != null && Server.Instance.RemoveConsultationRecord(consultationId, r => r.DoctorInfo?.Id == user.Id);
        }

        public bool WithDrawConsultationRecord(string consultationId)
        {
            var user = _user;
            return user != null && Server.Instance.ChangeConsultationRecord(consultationId, r =>
            {
                if (r.DoctorInfo?.Id != user.Id || r.State == Server.RecordWithdrawn)
                {
                    return false;
                }
                r.State = Server.RecordWithdrawn;
                return true;
            });
        }

        public void SetCurrentConsultationRecord(string consultationId)
        {
            lock (_lock)
            {
                _currentRecordId = consultationId;
            }
        }

        public IEnumerable<byte[]> GetCurrentConsultationRecordReportImage()
        {
            var record = Server.Instance.FindConsultationRecord(_currentRecordId);
            return (record?.ImageTokens ?? new List<string>()).Select(t => Server.Instance.FindFile(t)?.Data).Where(d => d != null).ToList();
        }

        /// <summary>
        /// 按过滤条件取一页看得到的记录，经ConsultationRecordsChanged给出（上次给出的作为移除项）
        /// </summary>
        public bool GetConsultationRecordList(int startIndex, int pageSize, ConsultationRecordFilter consultationRecordFilter)
        {
            var user = _user;
            if (user == null)
            {
                return false;
            }
            var page = Server.Instance.GetConsultationRecords(r => IsVisible(user, r) && Matches(r, consultationRecordFilter))
                .Skip(Math.Max(0, startIndex)).Take(pageSize > 0 ? pageSize : int.MaxValue).ToList();
            List<ConsultationRecord> removed;
            lock (_lock)
            {
                removed = _listedRecords;
                _listedRecords = page;
            }
            ConsultationRecordsChanged?.Invoke(this, new CollectionChangedArgs<ConsultationRecord>(page, removed));
            return true;
        }

        internal void OnConsultationRecordUpdated(ConsultationRecord record)
        {
            var user = _user;
            if (user != null && IsVisible(user, record))
            {
                ConsultationRecordUpdated?.Invoke(this, record);
            }
        }

        internal void OnConsultationRecordsChanged(ConsultationRecord added, ConsultationRecord removed)
        {
            var user = _user;
            var addedItems = new[] { added }.Where(r => r != null && user != null && IsVisible(user, r)).ToList();
            var removedItems = new[] { removed }.Where(r => r != null && user != null && IsVisible(user, r)).ToList();
            if (addedItems.Count + removedItems.Count > 0)
            {
                ConsultationRecordsChanged?.Invoke(this, new CollectionChangedArgs<ConsultationRecord>(addedItems, removedItems));
            }
        }

        /// <summary>
        /// 记录里的中心医院和专家必须是服务器上有的
        /// </summary>
        private static bool IsKnown(ConsultationRecord record)
        {
            return (record.CentralHospital?.Id == null || Server.Instance.GetHospital(record.CentralHospital.Id, false) != null)
                && (record.ExpertInfo?.Id == null || Server.Instance.FindDoctor(record.ExpertInfo.Id)?.IsExpert == true);
        }

        private static bool IsVisible(Server.ConsultationDoctor user, ConsultationRecord record)
        {
            return record.DoctorInfo?.Id == user.Id || record.ExpertInfo?.Id == user.Id
                || record.PrimaryHosptial?.Id == user.HospitalId || record.CentralHospital?.Id == user.HospitalId;
        }

        private static bool Matches(ConsultationRecord record, ConsultationRecordFilter filter)
        {
            if (filter == null)
            {
                return true;
            }
            var keyword = filter.Keyword;
            var time = filter.IsCreateTime ? record.CreateTime : record.AppointmentTime;
            var lower = filter.LowerHospitals?.Select(h => h.Id).ToList() ?? new List<string>();
            var superior = filter.SuperiorHospitals?.Select(h => h.Id).ToList() ?? new List<string>();
            return (string.IsNullOrEmpty(keyword) || new[] { record.PatientName, record.PatientID, record.ConsultationNumber }.Any(t => t != null && t.IndexOf(keyword, StringComparison.OrdinalIgnoreCase) >= 0))
                && (filter.StartDateTime == null || (time != null && time >= filter.StartDateTime))
                && (filter.EndDateTime == null || (time != null && time <= filter.EndDateTime))
                && (lower.Count == 0 || lower.Contains(record.PrimaryHosptial?.Id))
                && (superior.Count == 0 || superior.Contains(record.CentralHospital?.Id));
        }

        #endregion

        #region Calls (old server)

        public FISLiveStates GetCurrentConsultationLiveStates()
        {
            lock (_lock)
            {
                return _state;
            }
        }

        public FISLiveStates RequestConsultation(List<RecipientInfo> recipientInfos, string cameraHardwareId, string micHardwareId, string speakerHardwareId)
        {
            if (recipientInfos == null || recipientInfos.Count == 0 || recipientInfos.Any(r => string.IsNullOrEmpty(r?.Id)))
            {
                return FISLiveStates.InvalidParam;
            }
            var doctors = recipientInfos.Select(r => Server.Instance.FindDoctor(r.Id)).ToList();
            lock (_lock)
            {
                if (_user == null)
                {
                    return FISLiveStates.LiveAccountIdNull;
                }
                if (IsBusy)
                {
                    return FISLiveStates.Calling;
                }
                if (doctors.Any(d => d == null))
                {
                    return FISLiveStates.DataIllegal;
                }
                if (!SelectDevices(cameraHardwareId, micHardwareId, speakerHardwareId))
                {
                    return FISLiveStates.NoLocalDeviceError;
                }
                StartCalling(doctors, false);
                return FISLiveStates.Success;
            }
        }

        public FISLiveStates CancelConsultationRequest(bool forceClosed)
        {
            if (forceClosed && InCall)
            {
                return HangupConsultation();
            }
            return CancelCalling(false);
        }

        public EnumEmergencyConsultationResult RequestEmergencyConsultation(string cameraId, string micId, string speakerId)
        {
            lock (_lock)
            {
                if (_user == null)
                {
                    return EnumEmergencyConsultationResult.Failure;
                }
                if (IsBusy)
                {
                    return EnumEmergencyConsultationResult.ErrorInProgress;
                }
                if (!SelectDevices(cameraId, micId, speakerId))
                {
                    return EnumEmergencyConsultationResult.NoLocalDeviceError;
                }
                var expert = Server.Instance.FindEmergencyExpert(_user);
                if (expert == null)
                {
                    return EnumEmergencyConsultationResult.ErrorNoUserFound;
                }
                StartCalling(new List<Server.ConsultationDoctor> { expert }, true);
                return EnumEmergencyConsultationResult.Success;
            }
        }

        public FISLiveStates CancelEmergencyConsultation()
        {
            return CancelCalling(true);
        }

        public FISLiveStates AcceptConsultation(string cameraHardwareId, string micHardwareId, string speakerHardwareId)
        {
            return Accept(false, cameraHardwareId, micHardwareId, speakerHardwareId);
        }

        public FISLiveStates AcceptEmergencyConsultation(string cameraId, string micId, string speakerId)
        {
            return Accept(true, cameraId, micId, speakerId);
        }

        public FISLiveStates RejectConsultation()
        {
            return Reject(false);
        }

        public FISLiveStates RejectEmergencyConsultation()
        {
            return Reject(true);
        }

        /// <summary>
        /// 挂断：没有通话时为Error
        /// </summary>
        public FISLiveStates HangupConsultation()
        {
            return EndCall(ConsultationDisconnectedType.LocalHangup, FISLiveStates.Logged) ? FISLiveStates.Success : FISLiveStates.Error;
        }

        public bool SendInteractiveBoardData(string jsonData)
        {
            lock (_lock)
            {
                if (!InCall || string.IsNullOrEmpty(jsonData))
                {
                    return false;
                }
                _room.BoardData.Add(jsonData);
                return true;
            }
        }

        public bool ClearInteractiveBoardData()
        {
            lock (_lock)
            {
                if (!InCall)
                {
                    return false;
                }
                _room.BoardData.Clear();
                return true;
            }
        }

        internal ConsultationInfo OnRequestFromDoctor(Server.ConsultationDoctor doctor, bool isEmergency, string consultationCode)
        {
            ConsultationInfo info;
            lock (_lock)
            {
                if (IsDisposed || IsBusy || (Terminal.IsOldServer && _user == null))
                {
                    return null;
                }
                _room = Server.Instance.GetRoom(consultationCode, true);
                _room.IsEmergency = isEmergency;
                _isEmergency = isEmergency;
                _pendingDoctorIds = new List<string> { doctor.Id };
                _state = FISLiveStates.PublisherEntering;
                SetMember(DoctorMember(doctor, FISLiveStates.Live));
                info = BuildInfo();
            }
            if (isEmergency && Terminal.IsOldServer)
            {
                EmergencyConsultationRequestArrived?.Invoke(this, doctor.ToDoctorInfo());
            }
            else
            {
                ConsultationRequestArrived?.Invoke(this, info);
            }
            return info;
        }

        internal bool OnDoctorJoined(Server.ConsultationDoctor doctor)
        {
            ConsultationInfo info;
            lock (_lock)
            {
                var answered = _state == FISLiveStates.Calling && _pendingDoctorIds.Remove(doctor.Id);
                if (!answered && !InCall)
                {
                    return false;
                }
                if (answered)
                {
                    _pendingDoctorIds.Clear();
                    StartCall();
                }
                SetMember(DoctorMember(doctor, FISLiveStates.Live));
                info = BuildInfo();
            }
            JoinConsultationNotifyArrived?.Invoke(this, info);
            RaiseMemberChanged();
            return true;
        }

        internal bool OnDoctorRejected(string doctorId)
        {
            string roomId;
            lock (_lock)
            {
                if (_state != FISLiveStates.Calling || !_pendingDoctorIds.Remove(doctorId))
                {
                    return false;
                }
                roomId = _room.RoomId;
                _room.Members.RemoveAll(m => m.Id == doctorId);
                if (_pendingDoctorIds.Count == 0)
                {
                    _room = null;
                    _state = FISLiveStates.Logged;
                }
            }
            RejectConsultationNotifyArrived?.Invoke(this, new ConsultationSubscriberInfo { Id = doctorId, RoomId = roomId });
            return true;
        }

        internal bool OnDoctorHangup(string doctorId)
        {
            bool lastOne;
            lock (_lock)
            {
                if (_room == null || _room.Members.RemoveAll(m => m.Id == doctorId) == 0)
                {
                    return false;
                }
                _pendingDoctorIds.Remove(doctorId);
                lastOne = _room.Members.All(m => m.Id == Terminal.UniqueId);
                if (lastOne && !InCall)
                {
                    _room = null;
                    _state = _user == null && Terminal.IsOldServer ? FISLiveStates.LiveAccountIdNull : FISLiveStates.Logged;
                }
            }
            if (lastOne)
            {
                EndCall(ConsultationDisconnectedType.RemoteHangup, FISLiveStates.SubscriberHangup, true);
            }
            else
            {
                RaiseMemberChanged();
            }
            return true;
        }

        internal bool OnBoardFromDoctor(string doctorId, string jsonData)
        {
            lock (_lock)
            {
                if (!InCall || _room.Members.All(m => m.Id != doctorId))
                {
                    return false;
                }
                if (jsonData == null)
                {
                    _room.BoardData.Clear();
                }
                else
                {
                    _room.BoardData.Add(jsonData);
                }
            }
            if (jsonData == null)
            {
                ClearInteractiveBoardArrived?.Invoke(this, doctorId);
            }
            else
            {
                InteractiveBoardInfoArrived?.Invoke(this, new InteractiveBoardInfo { SubscriberId = doctorId, RecipientId = Terminal.UniqueId, JsonData = jsonData });
            }
            return true;
        }

        internal bool OnMuteVideoUsers(List<string> userIds)
        {
            List<string> muted;
            lock (_lock)
            {
                if (!InCall)
                {
                    return false;
                }
                _mutedUsers = userIds?.ToList() ?? new List<string>();
                muted = _mutedUsers.ToList();
            }
            MuteVideoUserListNotifyArrived?.Invoke(this, muted);
            return true;
        }

        private void StartCalling(List<Server.ConsultationDoctor> doctors, bool isEmergency)
        {
            _room = Server.Instance.GetRoom(null, true);
            _room.IsEmergency = isEmergency;
            _isEmergency = isEmergency;
            _pendingDoctorIds = doctors.Select(d => d.Id).ToList();
            _state = FISLiveStates.Calling;
            SetMember(SelfMember());
            foreach (var doctor in doctors)
            {
                SetMember(DoctorMember(doctor, FISLiveStates.Calling));
            }
        }

        private FISLiveStates CancelCalling(bool isEmergency)
        {
            lock (_lock)
            {
                if (_state != FISLiveStates.Calling || _isEmergency != isEmergency)
                {
                    return FISLiveStates.Error;
                }
                _room = null;
                _pendingDoctorIds.Clear();
                _state = FISLiveStates.Logged;
                return FISLiveStates.Success;
            }
        }

        private FISLiveStates Accept(bool isEmergency, string cameraId, string micId, string speakerId)
        {
            lock (_lock)
            {
                if (_state != FISLiveStates.PublisherEntering || _isEmergency != isEmergency)
                {
                    return FISLiveStates.Error;
                }
                if (!SelectDevices(cameraId, micId, speakerId))
                {
                    return FISLiveStates.NoLocalDeviceError;
                }
                _pendingDoctorIds.Clear();
                StartCall();
            }
            RaiseMemberChanged();
            return FISLiveStates.Success;
        }

        private FISLiveStates Reject(bool isEmergency)
        {
            lock (_lock)
            {
                if (_state != FISLiveStates.PublisherEntering || _isEmergency != isEmergency)
                {
                    return FISLiveStates.Error;
                }
                _room.Members.RemoveAll(m => _pendingDoctorIds.Contains(m.Id));
                _pendingDoctorIds.Clear();
                _room = null;
                _state = FISLiveStates.Logged;
                return FISLiveStates.Success;
            }
        }

        #endregion

        #region Live consultation (new server)

        public string GetUserInfo(string token)
        {
            return Server.Instance.FindDoctorByToken(token)?.Id;
        }

        public ResultInfoDTO StartLiveConsultationFromFlutter(LiveConsultationRequestDTO liveConsultationRequestDTO, string cameraHardwareId, string micHardwareId, string speakerHardwareId)
        {
            var doctor = Server.Instance.FindDoctorByToken(liveConsultationRequestDTO?.Token);
            if (doctor == null || string.IsNullOrEmpty(liveConsultationRequestDTO.ConsultationCode))
            {
                return ResultInfoDTO.Fail(1, doctor == null ? "Invalid token" : "ConsultationCode is null");
            }
            var room = Server.Instance.GetRoom(liveConsultationRequestDTO.ConsultationCode, !liveConsultationRequestDTO.IsJoin);
            if (room == null)
            {
                return ResultInfoDTO.Fail(2, "Consultation not found");
            }
            return StartLive(doctor, room, liveConsultationRequestDTO.IsEmergency, null, cameraHardwareId, micHardwareId, speakerHardwareId);
        }

        public ResultInfoDTO StartLiveConsultationFromFlutter(StartOnlyForRtmpPushingDTO startOnlyForRtmpPushingDTO, string cameraHardwareId, string micHardwareId)
        {
            var doctor = Server.Instance.FindDoctorByToken(startOnlyForRtmpPushingDTO?.Token);
            if (doctor == null || string.IsNullOrEmpty(startOnlyForRtmpPushingDTO.ConsultationCode) || string.IsNullOrEmpty(startOnlyForRtmpPushingDTO.RtmpPushingUrl))
            {
                return ResultInfoDTO.Fail(1, doctor == null ? "Invalid token" : "ConsultationCode or RtmpPushingUrl is null");
            }
            var room = Server.Instance.GetRoom(startOnlyForRtmpPushingDTO.ConsultationCode, true);
            return StartLive(doctor, room, false, startOnlyForRtmpPushingDTO.RtmpPushingUrl, cameraHardwareId, micHardwareId, null);
        }

        public ResultInfoDTO HangupLiveConsultationFromFlutter(bool isInitiativeExit)
        {
            Server.ConsultationRoom room;
            lock (_lock)
            {
                room = _room;
            }
            if (!EndCall(ConsultationDisconnectedType.LocalHangup, FISLiveStates.Logged))
            {
                return ResultInfoDTO.Fail(3, "No live consultation");
            }
            if (!isInitiativeExit)
            {
                room.Members.Clear();
                room.RtmpPushingUrl = null;
            }
            return ResultInfoDTO.Success();
        }

        public ResultInfoDTO LiveConsultationMemberChangedFromFlutter(ConsultationMemberChangeDTO consultationMemberChangeDTO)
        {
            var member = consultationMemberChangeDTO?.MemberInfo;
            lock (_lock)
            {
                if (!InCall || member == null || consultationMemberChangeDTO.ConsultationCode != _room.Code)
                {
                    return ResultInfoDTO.Fail(4, "Not the current live consultation");
                }
                if (member.OperationType == MemberLeave)
                {
                    _room.Members.RemoveAll(m => m.Id == member.Id);
                }
                else
                {
                    member.RoomId = _room.RoomId;
                    SetMember(member);
                }
            }
            RaiseMemberChanged();
            return ResultInfoDTO.Success();
        }

        public ResultInfoDTO ChangeLiveConsultationFromFlutter(ChangeLiveConsultationRequestDTO changeLiveConsultationRequestDTO)
        {
            if (Server.Instance.FindDoctorByToken(changeLiveConsultationRequestDTO?.Token) == null || string.IsNullOrEmpty(changeLiveConsultationRequestDTO.ConsultationCode))
            {
                return ResultInfoDTO.Fail(1, "Invalid token or ConsultationCode");
            }
            var room = Server.Instance.GetRoom(changeLiveConsultationRequestDTO.ConsultationCode, true);
            lock (_lock)
            {
                if (!InCall)
                {
                    return ResultInfoDTO.Fail(3, "No live consultation");
                }
                _room.Members.RemoveAll(m => m.Id == Terminal.UniqueId);
                room.RtmpPushingUrl = _room.RtmpPushingUrl;
                _room = room;
                SetMember(SelfMember());
                foreach (var member in changeLiveConsultationRequestDTO.Members ?? new List<ConsultationMemberInfo>())
                {
                    member.RoomId = room.RoomId;
                    SetMember(member);
                }
            }
            LiveVideoStatusChecker.Instance.SetConsultationStatus(true, room.Code);
            ChangeLiveConsultationEvent?.Invoke(this, new ChangeLiveConsultationrResult { ConsultationId = room.Code, PatientInfo = room.PatientInfo });
            RaiseMemberChanged();
            return ResultInfoDTO.Success();
        }

        public ResultInfoDTO SwitchToLocalPatientFromFlutter(SwitchToLocalPatientRequestDTO switchToLocalPatientRequestDTO)
        {
            if (Server.Instance.FindDoctorByToken(switchToLocalPatientRequestDTO?.Token) == null)
            {
                return ResultInfoDTO.Fail(1, "Invalid token");
            }
            var patient = Server.Instance.FindConsultationRoom(switchToLocalPatientRequestDTO.ConsultationCode)?.PatientInfo;
            if (patient == null)
            {
                return ResultInfoDTO.Fail(5, "The consultation has no patient");
            }
            SwitchToLocalPatientEvent?.Invoke(this, patient);
            return ResultInfoDTO.Success();
        }

        public ResultInfoDTO ReceiveWhiteBoardDataFromFlutter(WhiteBoardDataDTO whiteBoardDataDTO)
        {
            lock (_lock)
            {
                if (!InCall || whiteBoardDataDTO == null || (whiteBoardDataDTO.ConsultationCode != null && whiteBoardDataDTO.ConsultationCode != _room.Code))
                {
                    return ResultInfoDTO.Fail(4, "Not the current live consultation");
                }
                _room.BoardData.Add(JsonSerializer.Serialize(whiteBoardDataDTO));
                return ResultInfoDTO.Success();
            }
        }

        /// <summary>
        /// 把本机病人与当前实时会诊病人配对（服务器上的病人Id必须一致）
        /// </summary>
        public bool UpdatePatientPairInfo(PatientPairInfo patientPairInfo)
        {
            lock (_lock)
            {
                var pair = _room?.PatientInfo?.ExamPairInfo;
                if (pair == null || patientPairInfo == null || pair.PatientIdInServer != patientPairInfo.PatientIdInServer)
                {
                    return false;
                }
                pair.PatientIdInUSMachine = patientPairInfo.PatientIdInUSMachine;
                return true;
            }
        }

        public ResultInfoDTO SendFlutterLiveConsultationInfo(FlutterLiveConsultationInfo flutterLiveConsultationInfo)
        {
            if (Server.Instance.FindDoctorByToken(flutterLiveConsultationInfo?.Token) == null)
            {
                return ResultInfoDTO.Fail(1, "Invalid token");
            }
            if (flutterLiveConsultationInfo.IsStartLiveConsultation)
            {
                if (string.IsNullOrEmpty(flutterLiveConsultationInfo.LiveConsultationFlutterUrl))
                {
                    return ResultInfoDTO.Fail(6, "LiveConsultationFlutterUrl is null");
                }
                StartWebConsultationEvent?.Invoke(this, flutterLiveConsultationInfo.LiveConsultationFlutterUrl);
            }
            return ResultInfoDTO.Success();
        }

        public ResultInfoDTO SwitchVideoPlayFromFlutter(string userId, bool isVideoOpen)
        {
            List<string> muted;
            lock (_lock)
            {
                if (!InCall || _room.Members.All(m => m.Id != userId))
                {
                    return ResultInfoDTO.Fail(7, "No such member in the live consultation");
                }
                _mutedUsers.Remove(userId);
                if (!isVideoOpen)
                {
                    _mutedUsers.Add(userId);
                }
                muted = _mutedUsers.ToList();
            }
            MuteVideoUserListNotifyArrived?.Invoke(this, muted);
            return ResultInfoDTO.Success();
        }

        public bool CheckLiveConsultationState()
        {
            lock (_lock)
            {
                return InCall;
            }
        }

        private ResultInfoDTO StartLive(Server.ConsultationDoctor doctor, Server.ConsultationRoom room, bool isEmergency, string rtmpPushingUrl, string cameraId, string micId, string speakerId)
        {
            lock (_lock)
            {
                if (InCall)
                {
                    return ResultInfoDTO.Fail(3, "Already in a live consultation");
                }
                if (!SelectDevices(cameraId, micId, speakerId))
                {
                    return ResultInfoDTO.Fail(5, "No such local device");
                }
                _user = doctor;
                _room = room;
                _room.RtmpPushingUrl = rtmpPushingUrl;
                _isEmergency = isEmergency;
                _pendingDoctorIds.Clear();
                StartCall();
            }
            LiveVideoStatusChecker.Instance.SetConsultationStatus(true, room.Code);
            TerminalInfoChangedEvent?.Invoke(this, BuildTerminalInfo());
            RaiseMemberChanged();
            return ResultInfoDTO.Success();
        }

        #endregion

        #region Call and video

        public override void Dispose()
        {
            if (IsDisposed)
            {
                return;
            }
            ImageDataCapturer.ImageDataCaptured -= OnImageDataCaptured;
            base.Dispose();
            _timer.Dispose();
            if (InCall && !Terminal.IsOldServer)
            {
                LiveVideoStatusChecker.Instance.SetConsultationStatus(false, null);
            }
            _room?.Members.RemoveAll(m => m.Id == Terminal.UniqueId);
        }

        /// <summary>
        /// 进入通话状态并开始视频（调用时持有锁）
        /// </summary>
        private void StartCall()
        {
            _state = _isEmergency ? FISLiveStates.EmergencyLive : FISLiveStates.Live;
            _mutedUsers.Clear();
            SetMember(SelfMember());
            foreach (var member in _room.Members)
            {
                member.State = _state;
            }
            _timer.Change(StandInVideo.FrameIntervalMs, StandInVideo.FrameIntervalMs);
        }

        /// <summary>
        /// 结束通话（没有通话且不force时返回false）并通知断开
        /// </summary>
        private bool EndCall(ConsultationDisconnectedType disconnectedType, FISLiveStates stateAfter, bool force = false)
        {
            bool wasInCall;
            lock (_lock)
            {
                wasInCall = InCall;
                if (!wasInCall && !force)
                {
                    return false;
                }
                if (wasInCall)
                {
                    if (!IsDisposed)
                    {
                        _timer.Change(Timeout.Infinite, Timeout.Infinite);
                    }
                    _room.Members.RemoveAll(m => m.Id == Terminal.UniqueId);
                    _room = null;
                    _mutedUsers.Clear();
                    _state = stateAfter;
                }
            }
            if (wasInCall && !Terminal.IsOldServer)
            {
                LiveVideoStatusChecker.Instance.SetConsultationStatus(false, null);
                TerminalInfoChangedEvent?.Invoke(this, BuildTerminalInfo());
            }
            ConsultationDisconnected?.Invoke(this, disconnectedType);
            return true;
        }

        /// <summary>
        /// 选定通话用的设备：给了Id的设备必须存在；摄像头为空时用当前摄像头（调用时持有锁）
        /// </summary>
        private bool SelectDevices(string cameraId, string micId, string speakerId)
        {
            if (!DeviceExists(EnumHardwareType.Camera, cameraId) || !DeviceExists(EnumHardwareType.Mic, micId) || !DeviceExists(EnumHardwareType.Speaker, speakerId))
            {
                return false;
            }
            _cameraId = StandInVideo.FindCamera(cameraId)?.Id;
            _cameraSize = StandInVideo.CameraSize(_cameraId);
            return true;
        }

        private static bool DeviceExists(EnumHardwareType type, string id)
        {
            return string.IsNullOrEmpty(id) || CrossPlatformHelper.Instance.HardwareDetector?.GetHardwareList(type)?.Any(d => d.Id == id || d.HardwareId == id) == true;
        }

        private void OnImageDataCaptured(object sender, CaptureDataInfo e)
        {
            if (e?.Data != null)
            {
                _lastImage = e;
            }
        }

        private void OnTick(object state)
        {
            if (Interlocked.Exchange(ref _ticking, 1) == 1)
            {
                return;
            }
            try
            {
                RaiseFrames();
            }
            finally
            {
                Interlocked.Exchange(ref _ticking, 0);
            }
        }

        private void RaiseFrames()
        {
            var remote = new List<ConsultationVideoFrameData>();
            ConsultationVideoFrameData local = null;
            CPVideoFrameData ultrasound;
            lock (_lock)
            {
                if (IsDisposed || !InCall)
                {
                    return;
                }
                _frameNumber++;
                if (_cameraSize != null)
                {
                    var frame = new CPVideoFrameData(_cameraSize.Width, _cameraSize.Height, StandInVideo.MakeFrame(_cameraSize.Width, _cameraSize.Height, _frameNumber, 2));
                    local = new ConsultationVideoFrameData { ConsultationMemberInfo = SelfMember(), VideoFrameData = frame };
                }
                foreach (var member in _room.Members.Where(m => m.Id != Terminal.UniqueId && m.State == _state && !_mutedUsers.Contains(m.Id)))
                {
                    var frame = new CPVideoFrameData(RemoteWidth, RemoteHeight, StandInVideo.MakeFrame(RemoteWidth, RemoteHeight, _frameNumber, 3 + remote.Count));
                    remote.Add(new ConsultationVideoFrameData { ConsultationMemberInfo = member, VideoFrameData = frame });
                }
                var image = _lastImage;
                ultrasound = image != null ? new CPVideoFrameData(image.Width, image.Height, image.Data) : new CPVideoFrameData(640, 480, StandInVideo.MakeFrame(640, 480, _frameNumber, 0));
            }
            if (local != null)
            {
                ConsultationLocalVideoFrameArrived?.Invoke(this, local);
                UltrasoundCameraFrameArrived?.Invoke(this, local.VideoFrameData);
            }
            foreach (var frame in remote)
            {
                ConsultationRemoteVideoFrameArrived?.Invoke(this, frame);
            }
            UltrasoundImageFrameArrived?.Invoke(this, ultrasound);
        }

        private void RaiseMemberChanged()
        {
            ConsultationMemberNotificaiton notification;
            lock (_lock)
            {
                if (_room == null)
                {
                    return;
                }
                notification = new ConsultationMemberNotificaiton { RoomId = _room.RoomId, Members = _room.Members.ToList(), LiveTerminals = new List<TerminalInfo> { BuildTerminalInfo() } };
            }
            ConsultationMemberChangedNotificationArrived?.Invoke(this, notification);
        }

        /// <summary>
        /// 加入或替换房间成员（调用时持有锁）
        /// </summary>
        private void SetMember(ConsultationMemberInfo member)
        {
            _room.Members.RemoveAll(m => m.Id == member.Id);
            _room.Members.Add(member);
        }

        private ConsultationMemberInfo SelfMember()
        {
            return Member(Terminal.UniqueId, Terminal.AccountName, Terminal.AccountName, FISConsultationRoleType.Terminal, _state);
        }

        private ConsultationMemberInfo DoctorMember(Server.ConsultationDoctor doctor, FISLiveStates state)
        {
            return Member(doctor.Id, doctor.Name, doctor.FullName, doctor.IsExpert ? FISConsultationRoleType.Expert : FISConsultationRoleType.Doctor, state);
        }

        private ConsultationMemberInfo Member(string id, string name, string displayName, FISConsultationRoleType roleType, FISLiveStates state)
        {
            return new ConsultationMemberInfo
            {
                Id = id,
                Name = name,
                DisplayName = displayName,
                RoleType = roleType,
                State = state,
                RoomId = _room?.RoomId,
                LoginSource = roleType == FISConsultationRoleType.Terminal ? "Terminal" : "Web",
                PushUrl = StreamUrl("rtmp", id, string.Empty),
                PullRtmpUrl = StreamUrl("rtmp", id, string.Empty),
                PullFlvUrl = StreamUrl("http", id, ".flv"),
                PullHlsUrl = StreamUrl("http", id, ".m3u8")
            };
        }

        private string StreamUrl(string scheme, string id, string extension)
        {
            var host = Uri.TryCreate(Terminal.Url ?? string.Empty, UriKind.Absolute, out var uri) ? uri.Host : Terminal.Url;
            return $"{scheme}://{host}/live/{_room?.RoomId}_{id}{extension}";
        }

        private ConsultationInfo BuildInfo()
        {
            return new ConsultationInfo
            {
                ConsultationId = _room.Code,
                RoomId = _room.RoomId,
                IntegerRoomId = _room.IntegerRoomId,
                State = _state,
                ChatRole = FISConsultationRoleType.Terminal,
                ConsultationMemberInfos = _room.Members.ToList(),
                TerminalInfo = BuildTerminalInfo(),
                IsCurrentTerminal = true,
                PatientInfo = _room.PatientInfo
            };
        }

        private TerminalInfo BuildTerminalInfo()
        {
            var image = _lastImage;
            return new TerminalInfo
            {
                Id = Terminal.UniqueId,
                Name = Terminal.AccountName,
                Model = Terminal.ConnectionInfo?.DeviceMode,
                TerminalLiveEnabled = InCall,
                CameraLiveEnabled = InCall && _cameraSize != null,
                TerminalWidth = image?.Width ?? 640,
                TerminalHeight = image?.Height ?? 480,
                CameraWidth = _cameraSize?.Width ?? 0,
                CameraHeight = _cameraSize?.Height ?? 0,
                IsSupportRtc = true,
                TerminalRoomId = _room?.RoomId,
                IntegerRoomId = _room?.IntegerRoomId ?? 0,
                TerminalIntegerRoomId = _room?.IntegerRoomId ?? 0,
                State = _state,
                TerminalUrl = _room == null ? null : StreamUrl("rtmp", Terminal.UniqueId, string.Empty),
                CameraUrl = _room == null || _cameraSize == null ? null : StreamUrl("rtmp", Terminal.UniqueId + "_camera", string.Empty),
                CameraId = _cameraId,
                Channels = new List<PullChannnelUrl>()
            };
        }

        #endregion
    }
}
