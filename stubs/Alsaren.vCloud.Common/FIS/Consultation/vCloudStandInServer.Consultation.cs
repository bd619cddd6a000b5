// Stand-in for the vCloud server's consultation and live side (part of the in-process vCloudStandInServer): hospitals, doctors and
// experts, consultation users and Flutter tokens, consultation records, consultation rooms (calls, members, board data, patient) and
// the terminals' live streams. Its public methods are what the remote side does (a doctor calling in, joining, rejecting, hanging up,
// drawing on the board, muting video, a record changing, a phone scan login) and raise the events on the terminals' consultation features.
using System;
using System.Collections.Generic;
using System.Linq;
using Alsaren.vCloud.Common.FIS.Consultation;
using Alsaren.vCloud.Common.FIS.Remedicals;

namespace Alsaren.vCloud.Common.FIS
{
    public partial class vCloudStandInServer
    {
        /// <summary>
        /// 会诊记录状态：已申请、已安排、已撤消
        /// </summary>
        public const int RecordApplied = 0;
        public const int RecordArranged = 1;
        public const int RecordWithdrawn = 2;

        private readonly List<ConsultationHospital> _hospitals = new List<ConsultationHospital>();
        private readonly List<ConsultationDoctor> _doctors = new List<ConsultationDoctor>();
        private readonly List<ConsultationRecord> _consultationRecords = new List<ConsultationRecord>();
        private readonly Dictionary<string, string> _consultationTokens = new Dictionary<string, string>();
        private readonly List<ConsultationRoom> _rooms = new List<ConsultationRoom>();
        private readonly Dictionary<string, LiveStream> _liveStreams = new Dictionary<string, LiveStream>();
        private int _consultationNumber;

        #region Hospitals, doctors, tokens

        public class ConsultationHospital
        {
            public string Id { get; internal set; }

            public string Name { get; internal set; }

            public List<string> SuperiorHospitalIds { get; internal set; }
        }

        public class ConsultationDoctor
        {
            public string Id { get; internal set; }

            public string Name { get; internal set; }

            public string FullName { get; internal set; }

            public string HospitalId { get; internal set; }

            public bool IsExpert { get; internal set; }

            internal string Password { get; set; }

            internal DoctorInfo ToDoctorInfo()
            {
                return new DoctorInfo { Id = Id, Name = Name, FullName = FullName };
            }
        }

        /// <summary>
        /// 远端新建医院（可指定上级医院）
        /// </summary>
        public ConsultationHospital AddConsultationHospital(string name, params string[] superiorHospitalIds)
        {
            var hospital = new ConsultationHospital { Id = Guid.NewGuid().ToString("N"), Name = name, SuperiorHospitalIds = superiorHospitalIds?.ToList() ?? new List<string>() };
            lock (_lock)
            {
                _hospitals.Add(hospital);
            }
            return hospital;
        }

        /// <summary>
        /// 远端新建医院的医生（会诊用户）或专家；医院不存在或账号重名时为null
        /// </summary>
        public ConsultationDoctor AddConsultationDoctor(string hospitalId, string name, string fullName, string password, bool isExpert)
        {
            lock (_lock)
            {
                if (_hospitals.All(h => h.Id != hospitalId) || string.IsNullOrWhiteSpace(name) || FindDoctorByName(name) != null)
                {
                    return null;
                }
                var doctor = new ConsultationDoctor { Id = Guid.NewGuid().ToString("N"), Name = name, FullName = fullName, HospitalId = hospitalId, IsExpert = isExpert, Password = password };
                _doctors.Add(doctor);
                return doctor;
            }
        }

        /// <summary>
        /// Flutter页面登录会诊账号得到的token；账号或密码不对时为null
        /// </summary>
        public string IssueConsultationToken(string doctorName, string password)
        {
            var doctor = CheckConsultationUser(doctorName, password);
            if (doctor == null)
            {
                return null;
            }
            var token = Guid.NewGuid().ToString("N");
            lock (_lock)
            {
                _consultationTokens[token] = doctor.Id;
            }
            return token;
        }

        internal ConsultationDoctor CheckConsultationUser(string name, string password)
        {
            lock (_lock)
            {
                var doctor = FindDoctorByName(name);
                return doctor != null && doctor.Password == password ? doctor : null;
            }
        }

        internal ConsultationDoctor FindDoctor(string doctorId)
        {
            lock (_lock)
            {
                return _doctors.FirstOrDefault(d => d.Id == doctorId);
            }
        }

        internal ConsultationDoctor FindDoctorByName(string name)
        {
            lock (_lock)
            {
                return _doctors.FirstOrDefault(d => string.Equals(d.Name, name, StringComparison.OrdinalIgnoreCase));
            }
        }

        internal ConsultationDoctor FindDoctorByToken(string token)
        {
            lock (_lock)
            {
                return token != null && _consultationTokens.TryGetValue(token, out var doctorId) ? FindDoctor(doctorId) : null;
            }
        }

        internal List<ConsultationDoctor> GetExperts(string hospitalId)
        {
            lock (_lock)
            {
                return _doctors.Where(d => d.IsExpert && d.HospitalId == hospitalId).ToList();
            }
        }

        /// <summary>
        /// 可接紧急会诊的专家：先找上级医院的，再找其他医院的
        /// </summary>
        internal ConsultationDoctor FindEmergencyExpert(ConsultationDoctor requester)
        {
            lock (_lock)
            {
                var superiors = _hospitals.FirstOrDefault(h => h.Id == requester.HospitalId)?.SuperiorHospitalIds ?? new List<string>();
                return _doctors.Where(d => d.IsExpert && d.Id != requester.Id).OrderBy(d => superiors.Contains(d.HospitalId) ? 0 : 1).FirstOrDefault();
            }
        }

        /// <summary>
        /// 医院信息，带一层上级和下级医院
        /// </summary>
        internal OrganizationInfo GetHospital(string hospitalId, bool withRelations = true)
        {
            lock (_lock)
            {
                var hospital = _hospitals.FirstOrDefault(h => h.Id == hospitalId);
                if (hospital == null)
                {
                    return null;
                }
                var info = new OrganizationInfo { Id = hospital.Id, Name = hospital.Name };
                if (withRelations)
                {
                    info.SuperiorHospitals = hospital.SuperiorHospitalIds.Select(id => GetHospital(id, false)).Where(h => h != null).ToList();
                    info.LowerHospitals = _hospitals.Where(h => h.SuperiorHospitalIds.Contains(hospitalId)).Select(h => GetHospital(h.Id, false)).ToList();
                }
                return info;
            }
        }

        #endregion

        #region Records

        /// <summary>
        /// 保存新申请的会诊记录（编号、创建时间、排队号由服务器给出）
        /// </summary>
        internal ConsultationRecord AddConsultationRecord(ConsultationRecord record)
        {
            lock (_lock)
            {
                record.Id = Guid.NewGuid().ToString("N");
                record.ConsultationNumber = "CN" + (++_consultationNumber).ToString("D6");
                record.CreateTime = DateTime.Now;
                record.State = RecordApplied;
                record.QueuingNumber = _consultationRecords.Count(r => r.State == RecordApplied && r.CentralHospital?.Id == record.CentralHospital?.Id) + 1;
                _consultationRecords.Add(record.Copy());
            }
            NotifyRecords(record, null);
            return record;
        }

        internal ConsultationRecord FindConsultationRecord(string consultationId)
        {
            lock (_lock)
            {
                return _consultationRecords.FirstOrDefault(r => r.Id == consultationId)?.Copy();
            }
        }

        /// <summary>
        /// 用change修改服务器上的记录并通知；记录不存在或change拒绝时为false
        /// </summary>
        internal bool ChangeConsultationRecord(string consultationId, Func<ConsultationRecord, bool> change)
        {
            ConsultationRecord changed;
            lock (_lock)
            {
                var record = _consultationRecords.FirstOrDefault(r => r.Id == consultationId);
                if (record == null || !change(record))
                {
                    return false;
                }
                changed = record.Copy();
            }
            foreach (var feature in ConsultationFeatures(null))
            {
                feature.OnConsultationRecordUpdated(changed);
            }
            return true;
        }

        internal bool RemoveConsultationRecord(string consultationId, Func<ConsultationRecord, bool> allowed)
        {
            ConsultationRecord removed;
            lock (_lock)
            {
                removed = _consultationRecords.FirstOrDefault(r => r.Id == consultationId);
                if (removed == null || !allowed(removed))
                {
                    return false;
                }
                _consultationRecords.Remove(removed);
            }
            NotifyRecords(null, removed);
            return true;
        }

        internal List<ConsultationRecord> GetConsultationRecords(Func<ConsultationRecord, bool> match)
        {
            lock (_lock)
            {
                return _consultationRecords.Where(match).OrderByDescending(r => r.CreateTime).Select(r => r.Copy()).ToList();
            }
        }

        /// <summary>
        /// 远端（中心医院）修改会诊记录：状态、专家、预约时间
        /// </summary>
        public bool ChangeConsultationRecord(string consultationId, int state, string expertId = null, DateTime? appointmentTime = null)
        {
            var expert = expertId == null ? null : FindDoctor(expertId);
            if (expertId != null && expert == null)
            {
                return false;
            }
            return ChangeConsultationRecord(consultationId, r =>
            {
                r.State = state;
                r.ExpertInfo = expert?.ToDoctorInfo() ?? r.ExpertInfo;
                r.AppointmentTime = appointmentTime ?? r.AppointmentTime;
                return true;
            });
        }

        /// <summary>
        /// 远端给会诊记录加一张报告图像
        /// </summary>
        public bool AddConsultationReportImage(string consultationId, byte[] imageData)
        {
            var token = StoreFile(consultationId, "report.png", imageData ?? new byte[0]);
            return ChangeConsultationRecord(consultationId, r =>
            {
                r.ImageTokens = (r.ImageTokens ?? new List<string>()).Concat(new[] { token }).ToList();
                return true;
            });
        }

        private void NotifyRecords(ConsultationRecord added, ConsultationRecord removed)
        {
            foreach (var feature in ConsultationFeatures(null))
            {
                feature.OnConsultationRecordsChanged(added, removed);
            }
        }

        #endregion

        #region Rooms

        /// <summary>
        /// 会诊房间：一次会诊通话或新服务器的一次实时会诊
        /// </summary>
        public class ConsultationRoom
        {
            public string Code { get; internal set; }

            public string RoomId { get; internal set; }

            public int IntegerRoomId { get; internal set; }

            public bool IsEmergency { get; internal set; }

            public List<ConsultationMemberInfo> Members { get; } = new List<ConsultationMemberInfo>();

            public List<string> BoardData { get; } = new List<string>();

            public vCloudExamInfo PatientInfo { get; internal set; }

            public string RtmpPushingUrl { get; internal set; }
        }

        /// <summary>
        /// 按会诊码或房间号找房间；create时没有就新建
        /// </summary>
        internal ConsultationRoom GetRoom(string code, bool create)
        {
            lock (_lock)
            {
                var room = FindConsultationRoom(code);
                if (room == null && create)
                {
                    var number = _rooms.Count + 1001;
                    room = new ConsultationRoom { Code = code ?? Guid.NewGuid().ToString("N"), RoomId = "Room" + number, IntegerRoomId = number };
                    _rooms.Add(room);
                }
                return room;
            }
        }

        public ConsultationRoom FindConsultationRoom(string codeOrRoomId)
        {
            lock (_lock)
            {
                return _rooms.FirstOrDefault(r => r.Code == codeOrRoomId || r.RoomId == codeOrRoomId);
            }
        }

        /// <summary>
        /// 远端设置实时会诊的病人
        /// </summary>
        public void SetLiveConsultationPatient(string consultationCode, vCloudExamInfo patientInfo)
        {
            GetRoom(consultationCode, true).PatientInfo = patientInfo;
        }

        /// <summary>
        /// 远端医生向终端发起会诊（或邀请加入新服务器的实时会诊）；终端没有登录会诊或正忙时为null
        /// </summary>
        public ConsultationInfo RequestConsultationFromDoctor(string uniqueId, string doctorId, bool isEmergency = false, string consultationCode = null)
        {
            var doctor = FindDoctor(doctorId);
            var feature = ConsultationFeatures(uniqueId).FirstOrDefault();
            return doctor == null || feature == null ? null : feature.OnRequestFromDoctor(doctor, isEmergency, consultationCode);
        }

        /// <summary>
        /// 远端医生接受终端的会诊请求，或加入终端正在进行的实时会诊
        /// </summary>
        public bool DoctorJoinConsultation(string uniqueId, string doctorId)
        {
            var doctor = FindDoctor(doctorId);
            return doctor != null && ConsultationFeatures(uniqueId).Any(f => f.OnDoctorJoined(doctor));
        }

        /// <summary>
        /// 远端医生拒绝终端的会诊请求
        /// </summary>
        public bool DoctorRejectConsultation(string uniqueId, string doctorId)
        {
            return ConsultationFeatures(uniqueId).Any(f => f.OnDoctorRejected(doctorId));
        }

        /// <summary>
        /// 远端医生挂断（最后一个远端成员挂断时会诊结束）
        /// </summary>
        public bool DoctorHangupConsultation(string uniqueId, string doctorId)
        {
            return ConsultationFeatures(uniqueId).Any(f => f.OnDoctorHangup(doctorId));
        }

        /// <summary>
        /// 远端医生在互动白板上画
        /// </summary>
        public bool DrawOnInteractiveBoard(string uniqueId, string doctorId, string jsonData)
        {
            return ConsultationFeatures(uniqueId).Any(f => f.OnBoardFromDoctor(doctorId, jsonData));
        }

        /// <summary>
        /// 远端医生清除互动白板
        /// </summary>
        public bool ClearInteractiveBoard(string uniqueId, string doctorId)
        {
            return ConsultationFeatures(uniqueId).Any(f => f.OnBoardFromDoctor(doctorId, null));
        }

        /// <summary>
        /// 远端关闭这些用户的视频
        /// </summary>
        public bool MuteVideoUsers(string uniqueId, List<string> userIds)
        {
            return ConsultationFeatures(uniqueId).Any(f => f.OnMuteVideoUsers(userIds));
        }

        /// <summary>
        /// 手机扫终端的二维码登录会诊账号
        /// </summary>
        public bool ScanLoginConsultationUser(string qrCodeInfo, string doctorName)
        {
            var doctor = FindDoctorByName(doctorName);
            return doctor != null && ConsultationFeatures(null).Any(f => f.OnScanLogin(qrCodeInfo, doctor));
        }

        private List<ConsultationFeature> ConsultationFeatures(string uniqueId)
        {
            return FeaturesOf<ConsultationFeature>(TerminalFeatureType.Consultation, uniqueId);
        }

        #endregion

        #region Live streams

        /// <summary>
        /// 终端推的直播流
        /// </summary>
        public class LiveStream
        {
            public bool IsLive { get; internal set; }

            public int Width { get; internal set; }

            public int Height { get; internal set; }

            /// <summary>
            /// 推流收到的超声图像数
            /// </summary>
            public int ImageCount { get; internal set; }

            public string CameraSources { get; internal set; }

            public string MicId { get; internal set; }

            public bool IsMute { get; internal set; }
        }

        public LiveStream GetLiveStream(string uniqueId)
        {
            lock (_liveStreams)
            {
                return uniqueId != null && _liveStreams.TryGetValue(uniqueId, out var stream) ? stream : null;
            }
        }

        internal void SetLiveSources(string uniqueId, string cameraSources, string micId, bool isMute)
        {
            var stream = LiveStreamOf(uniqueId);
            stream.CameraSources = cameraSources;
            stream.MicId = micId;
            stream.IsMute = isMute;
        }

        internal void SetLiveStatus(string uniqueId, bool isLive, int width, int height, bool imageTaken)
        {
            var stream = LiveStreamOf(uniqueId);
            lock (_liveStreams)
            {
                stream.IsLive = isLive;
                stream.Width = width;
                stream.Height = height;
                stream.ImageCount += imageTaken ? 1 : 0;
            }
        }

        private LiveStream LiveStreamOf(string uniqueId)
        {
            lock (_liveStreams)
            {
                var key = uniqueId ?? string.Empty;
                if (!_liveStreams.TryGetValue(key, out var stream))
                {
                    stream = new LiveStream();
                    _liveStreams.Add(key, stream);
                }
                return stream;
            }
        }

        #endregion
    }
}
