/*
 * FisHost runs FIS and plays the ultrasound software, while the static
 * vCloudStandInServer.Instance plays the remote doctors and holds hospitals, doctors, tokens and
 * records for the whole test run. Each test first adds its own centre, clinic, user and expert
 * through AddDoctors under a random name, so tests never see each other's data on the shared
 * server. A test calls a service method, asserts the returned FISLiveStates or result, triggers
 * the remote side through the server, then waits for the matching notification. Video arrives as
 * the ultrasound software would get it, through a named pipe on Windows or a transfer folder on
 * Android. Port 9096 covers the old-server flow (login, calls, records) and 8303 the new-server
 * flow (Flutter live consultation, RTMP pushing).
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Alsaren.vCloud.Common.FIS;
using FISLib;
using FISLib.Consultation;
using FISLib.Hardware;
using FISLib.Notification;
using Xunit;

namespace FIS.Tests
{
    public class ConsultationTests
    {
        /// <summary>
        /// 320 × 240 × 4 = 307,200 bytes. The 320 is also the Width that the remote-size
        /// notification is checked for.
        /// </summary>
        private const int RemoteFrameLength = 320 * 240 * 4;
        /// <summary>
        /// The one static instance outlives every test. Tests never run in parallel, so its state
        /// changes only from the running test.
        /// </summary>
        private static vCloudStandInServer Server => vCloudStandInServer.Instance;

        [Theory]
        [InlineData(FISPlatform.Windows)]
        [InlineData(FISPlatform.Android)]
        public void DoctorCallsInTheCallIsAcceptedAndTheDoctorsVideoReachesTheUltrasoundSoftwareUntilHangup(FISPlatform platform)
        {
            var (user, expert) = AddDoctors(out _);
            using (var host = new FisHost(platform))
            {
                var consultation = host.Service<IConsultationService>();
                // Naming the device account after the doctor gives each test its own device
                // account on the shared server.
                var uniqueId = host.Connect(9096, "cons-" + user.Name).UniqueId;
                consultation.Login(user.Name, "pw");
                host.WaitForNotification(FISNotificationType.UserStatusChanged, p => p.GetProperty("UserId").GetString() == user.Id && p.GetProperty("Status").GetInt32() == (int)FISConsultationUserLoginStatus.Logon);

                Assert.NotNull(Server.RequestConsultationFromDoctor(uniqueId, expert.Id));
                host.WaitForNotification(FISNotificationType.ConsultationRequestArrived, p => p.GetProperty("ConsultationMemberInfos")[0].GetProperty("Id").GetString() == expert.Id);
                var camera = host.Service<IHardwareService>().GetCameraList().First().Id;
                Assert.Equal(FISLiveStates.Success, consultation.AcceptConsultation(camera, null, null));
                Assert.Equal(FISLiveStates.Live, consultation.GetCurrentConsultationLiveStates());
                // While a call is Live, a new emergency request is refused with Error and the
                // state is left as it was.
                Assert.Equal(FISLiveStates.Error, consultation.RequestEmergencyConsultation(camera, null, null));

                Assert.Equal(RemoteFrameLength, ReceiveFrame(host, platform, expert.Id).Length);
                // Windows and Android report the remote image size under two different
                // notification types, so the awaited type is picked from the platform.
                var sizeChanged = platform == FISPlatform.Windows ? FISNotificationType.RemoteImageSizeChagned : FISNotificationType.RemoteImageSizeChanged;
                host.WaitForNotification(sizeChanged, p => p.GetProperty("UserId").GetString() == expert.Id && p.GetProperty("Width").GetInt32() == 320);
                host.WaitForNotification(FISNotificationType.LocalImageSizeChanged);

                Assert.Equal(FISLiveStates.Success, consultation.HangupConsultation());
                // The disconnect param is 0 after the local hangup here, while the doctor hanging
                // up in CallAnswersFollowTheCallState gives 1.
                host.WaitForNotification(FISNotificationType.ConsultationDisconnected, p => p.GetInt32() == 0);
                Assert.Equal(FISLiveStates.Logged, consultation.GetCurrentConsultationLiveStates());
            }
        }

        [Fact]
        public void CallAnswersFollowTheCallState()
        {
            var (user, expert) = AddDoctors(out _);
            using (var host = new FisHost())
            {
                var consultation = host.Service<IConsultationService>();
                var uniqueId = host.Connect(9096, "cons-" + user.Name).UniqueId;
                var recipients = new List<FISRecipientInfo> { new FISRecipientInfo { Id = expert.Id, RoleType = FISConsultationRoleType.Expert } };
                // Before Login, a request with valid recipients is still refused with
                // LiveAccountIdNull.
                Assert.Equal(FISLiveStates.LiveAccountIdNull, consultation.RequestConsultation(recipients, null, null, null));

                consultation.Login(user.Name, "pw");
                Assert.Equal(FISLiveStates.Error, consultation.HangupConsultation());
                Assert.Equal(FISLiveStates.Error, consultation.AcceptConsultation(null, null, null));
                // After Login each request is rejected by what it lacks: null recipients give
                // ExistsMessageBlock, an unknown id gives DataIllegal, and an unknown camera name
                // gives NoLocalDeviceError. A null camera is accepted, as the next request shows.
                Assert.Equal(FISLiveStates.ExistsMessageBlock, consultation.RequestConsultation(null, null, null, null));
                Assert.Equal(FISLiveStates.DataIllegal, consultation.RequestConsultation(new List<FISRecipientInfo> { new FISRecipientInfo { Id = "nobody" } }, null, null, null));
                Assert.Equal(FISLiveStates.NoLocalDeviceError, consultation.RequestConsultation(recipients, "no-camera", null, null));

                Assert.Equal(FISLiveStates.Success, consultation.RequestConsultation(recipients, null, null, null));
                // A second request while the first is still ringing returns Calling and does not
                // start a new call.
                Assert.Equal(FISLiveStates.Calling, consultation.RequestConsultation(recipients, null, null, null));
                Assert.True(Server.DoctorRejectConsultation(uniqueId, expert.Id));
                host.WaitForNotification(FISNotificationType.RejectConsultationNotifyArrived, p => p.GetProperty("Id").GetString() == expert.Id);
                // After the doctor rejects, the state falls back to Logged, the same state that
                // follows a hangup.
                Assert.Equal(FISLiveStates.Logged, consultation.GetCurrentConsultationLiveStates());

                // An emergency request from a doctor, answered in the emergency form only; the doctor hanging up ends the call.
                Assert.NotNull(Server.RequestConsultationFromDoctor(uniqueId, expert.Id, true));
                host.WaitForNotification(FISNotificationType.EmergencyConsultationRequestArrived, p => p.GetProperty("Id").GetString() == expert.Id);
                // An emergency request pending cannot be answered by the normal
                // AcceptConsultation; it returns Error and leaves the request open for
                // AcceptEmergencyConsultation.
                Assert.Equal(FISLiveStates.Error, consultation.AcceptConsultation(null, null, null));
                Assert.Equal(FISLiveStates.Success, consultation.AcceptEmergencyConsultation(null, null, null));
                Assert.Equal(FISLiveStates.EmergencyLive, consultation.GetCurrentConsultationLiveStates());
                // The board payload reaches the ultrasound software unchanged as the JsonData
                // string of the notification.
                Assert.True(Server.DrawOnInteractiveBoard(uniqueId, expert.Id, "{\"line\":[1,2]}"));
                host.WaitForNotification(FISNotificationType.InteractiveBoardInfoArrived, p => p.GetProperty("JsonData").GetString() == "{\"line\":[1,2]}");
                Assert.True(Server.DoctorHangupConsultation(uniqueId, expert.Id));
                host.WaitForNotification(FISNotificationType.ConsultationDisconnected, p => p.GetInt32() == 1);
                // Once the doctor has hung up, sending board data fails.
                Assert.False(consultation.SendInteractiveBoardData("{}"));
            }
        }

        [Fact]
        public void RecordsAreAppliedListedChangedRemotelyAndMissingRecordsAreRefused()
        {
            var (user, expert) = AddDoctors(out var centre);
            using (var host = new FisHost())
            {
                var consultation = host.Service<IConsultationService>();
                host.Connect(9096, "cons-" + user.Name);
                consultation.Login(user.Name, "pw");
                // The user's clinic was created under the centre, so the centre is its single
                // superior hospital. The centre is new to this test, so its only expert is the one
                // just added.
                Assert.Equal(centre.Id, consultation.GetHospitalInfo().SuperiorHospitals.Single().Id);
                Assert.Equal(expert.Id, consultation.GetExperts(centre.Id).Single().Id);

                var record = new FISConsultationRecord { PatientName = "Ann " + user.Name, PatientID = "P-1", CentralHospital = new FISOrganizationInfo { Id = centre.Id } };
                Assert.True(consultation.ApplyConsultationRecord(record));
                // The host is new, so the first ConsultationRecordsChanged is this record's
                // addition. Its DoctorInfo is the logged-in user.
                var added = host.WaitForNotification(FISNotificationType.ConsultationRecordsChanged).GetProperty("AddedItems")[0];
                var id = added.GetProperty("Id").GetString();
                Assert.Equal(user.Id, added.GetProperty("DoctorInfo").GetProperty("Id").GetString());

                // A state and expert changed on the server side reach FIS as
                // ConsultationRecordUpdated, with both values in the params.
                Assert.True(Server.ChangeConsultationRecord(id, vCloudStandInServer.RecordArranged, expert.Id));
                var updated = host.WaitForNotification(FISNotificationType.ConsultationRecordUpdated);
                Assert.Equal(expert.Id, updated.GetProperty("ExpertInfo").GetProperty("Id").GetString());
                Assert.Equal(vCloudStandInServer.RecordArranged, updated.GetProperty("State").GetInt32());

                Assert.True(Server.AddConsultationReportImage(id, new byte[] { 1, 2, 3 }));
                // The report image is read for the current record, so the record is made current
                // first.
                consultation.SetCurrentConsultationRecord(id);
                Assert.Equal(new byte[] { 1, 2, 3 }, consultation.GetCurrentConsultationRecordReportImage().Single());

                // The list call returns only true; the page itself arrives later as a
                // ConsultationRecordsChanged notification.
                Assert.True(consultation.GetConsultationRecordList(0, 10, new FISConsultationRecordFilter { Keyword = "Ann " + user.Name }));
                // WaitForNotification also matches notifications that arrived earlier, so without
                // this predicate it would return the addition notification from above. Only the
                // page has an item in the Arranged state.
                var page = host.WaitForNotification(FISNotificationType.ConsultationRecordsChanged, p => p.GetProperty("AddedItems").EnumerateArray().Any(r => r.GetProperty("State").GetInt32() == vCloudStandInServer.RecordArranged));
                Assert.Equal(id, page.GetProperty("AddedItems").EnumerateArray().Single().GetProperty("Id").GetString());

                // Update, withdraw and delete on an id the server does not hold all return false.
                Assert.False(consultation.UpdateConsultationRecord(new FISConsultationRecord { Id = "no-such-record" }));
                Assert.False(consultation.WithDrawConsultationRecord("no-such-record"));
                Assert.False(consultation.DeleteConsultationRecord("no-such-record"));
                Assert.True(consultation.WithDrawConsultationRecord(id));
                // A record can be withdrawn only once; the second try fails, yet deleting the
                // withdrawn record still succeeds.
                Assert.False(consultation.WithDrawConsultationRecord(id));
                Assert.True(consultation.DeleteConsultationRecord(id));
                // RemovedItems of length 1 tells the deletion apart from the earlier
                // ConsultationRecordsChanged notifications that are still in the host's list.
                host.WaitForNotification(FISNotificationType.ConsultationRecordsChanged, p => p.GetProperty("RemovedItems").GetArrayLength() == 1);
            }
        }

        [Fact]
        public void FlutterLiveConsultationOnTheNewServerCarriesTheJoinedDoctorsVideoUntilHangup()
        {
            var (user, expert) = AddDoctors(out _);
            // The token comes from the server for the user's name and password. The Flutter calls
            // below need it, and "stale" is refused.
            var token = Server.IssueConsultationToken(user.Name, "pw");
            var code = "live-" + user.Name;
            using (var host = new FisHost())
            {
                var consultation = host.Service<IConsultationService>();
                var uniqueId = host.Connect(8303, "cons-" + user.Name).UniqueId;
                // The "en" and "Dark" parts of the URL come from the UltrasoundMachineInfo that
                // FisHost sends at start-up.
                Assert.EndsWith("/consultation/en/Dark", consultation.GetConsultationUrl());
                Assert.Equal(FISLiveStates.Error, consultation.HangupConsultation());

                // An unknown token makes the start fail with the message "Account Id is null".
                Assert.Equal("Account Id is null", consultation.StartLiveConsultationFromFlutter(new FISLiveConsultationRequestDTO { ConsultationCode = code, Token = "stale" }).FailMessage);
                Assert.True(consultation.StartLiveConsultationFromFlutter(new FISLiveConsultationRequestDTO { ConsultationCode = code, Token = token }).IsSuccess);
                host.WaitForNotification(FISNotificationType.FlutterConsultationCurrentUserInfo, p => p.GetString() == user.Id);
                Assert.True(consultation.CheckLiveConsultationState().IsConsultingOrSecondWindowMode);

                Assert.True(Server.DoctorJoinConsultation(uniqueId, expert.Id));
                // The host runs on its default platform, Android, so the doctor's frame is read
                // from the transfer folder.
                Assert.Equal(RemoteFrameLength, ReceiveFrame(host, FISPlatform.Android, expert.Id).Length);
                Assert.True(consultation.SwitchVideoPlayFromFlutter(new FISSwtichVideoPlayDTO { UserId = expert.Id, IsVideoOpen = false }).IsSuccess);
                // Closing one member's video is reported as the list of muted users, with the
                // expert first.
                host.WaitForNotification(FISNotificationType.MuteVideoUserListNotifyArrived, p => p[0].GetString() == expert.Id);
                Assert.True(consultation.SendFlutterLiveConsultationInfo(new FISFlutterLiveConsultationInfo { IsStartLiveConsultation = true, LiveConsultationFlutterUrl = "https://live/" + code, Token = token }).IsSuccess);
                host.WaitForNotification(FISNotificationType.StartWebConsultationEvent, p => p.GetString() == "https://live/" + code);

                Assert.True(consultation.HangupLiveConsultationFromFlutter(new FISHangupLiveConsultationDTO { IsInitiativeExit = true }).IsSuccess);
                host.WaitForNotification(FISNotificationType.ConsultationDisconnected);
                Assert.False(consultation.CheckLiveConsultationState().IsConsultingOrSecondWindowMode);
                // After the live consultation ended, a second Flutter hangup fails.
                Assert.False(consultation.HangupLiveConsultationFromFlutter(new FISHangupLiveConsultationDTO()).IsSuccess);
            }
        }

        [Fact]
        public void RtmpPushingOnTheNewServerCarriesTheUltrasoundImageAndStopsOnce()
        {
            var (user, _) = AddDoctors(out _);
            var token = Server.IssueConsultationToken(user.Name, "pw");
            using (var host = new FisHost(FISPlatform.Windows))
            {
                var consultation = host.Service<IConsultationService>();
                host.Connect(8303, "cons-" + user.Name);
                // On the new server the emergency call returns NotSupport.
                Assert.Equal(FISLiveStates.NotSupport, consultation.RequestEmergencyConsultation(null, null, null));
                // Without RtmpPushingUrl the start fails; the same request with a URL succeeds
                // next.
                Assert.False(consultation.StartOnlyForRtmpPushingFromFlutter(new FISStartOnlyForRtmpPushingDTO { ConsultationCode = "rtmp-" + user.Name, Token = token }).IsSuccess);

                Assert.True(consultation.StartOnlyForRtmpPushingFromFlutter(new FISStartOnlyForRtmpPushingDTO { ConsultationCode = "rtmp-" + user.Name, Token = token, RtmpPushingUrl = "rtmp://push/" + user.Name }).IsSuccess);
                host.WaitForNotification(FISNotificationType.ConsultationTerminalInfoChanged, p => p.GetProperty("DeviceLiveEnabled").GetBoolean());
                // Here the test is the pipe server, and FIS writes the ultrasound image into the
                // pipe: 640 × 480 × 4 = 1,228,800 bytes. The 640 is the Width awaited after the
                // using block.
                using (var pipe = new PipeServer("PipeForConsultationUltrasoundImageData"))
                {
                    Assert.True(pipe.Start(10000));
                    Assert.Equal(640 * 480 * 4, pipe.ReceiveBytes().Length);
                }

                host.WaitForNotification(FISNotificationType.UltrasoundImageSizeChagned, p => p.GetProperty("Width").GetInt32() == 640);
                // Changing the consultation code is reported as LiveConsultationStateUpdated, with
                // the new code as ConsultationId.
                Assert.True(consultation.ChangeConsultationCodeOnlyForRtmpPushingFromFlutter(new FISChangeLiveConsultationDTO { ConsultationCode = "rtmp2-" + user.Name, Token = token, Members = new List<FISConsultationMemberInfo>() }).IsSuccess);
                host.WaitForNotification(FISNotificationType.LiveConsultationStateUpdated, p => p.GetProperty("ConsultationId").GetString() == "rtmp2-" + user.Name);
                Assert.True(consultation.StopOnlyForRtmpPushingFromFlutter().IsSuccess);
                // Pushing stops only once; the second stop fails, and a later HangupConsultation
                // with no call returns UnkownError.
                Assert.False(consultation.StopOnlyForRtmpPushingFromFlutter().IsSuccess);
                Assert.Equal(FISLiveStates.UnkownError, consultation.HangupConsultation());
            }
        }

        /// <summary>
        /// The first 8 hex characters of a new GUID name every entity, for example "Centre
        /// 1a2b3c4d" and user "u1a2b3c4d". The centre has no parent, and the clinic gets the centre
        /// as its parent. Both doctors use the password "pw". The last argument is false for the
        /// user placed in the clinic and true for the expert placed in the centre. The centre is
        /// handed back through the out parameter for the record test.
        /// </summary>
        private static (vCloudStandInServer.ConsultationDoctor User, vCloudStandInServer.ConsultationDoctor Expert) AddDoctors(out vCloudStandInServer.ConsultationHospital centre)
        {
            var name = Guid.NewGuid().ToString("N").Substring(0, 8);
            centre = Server.AddConsultationHospital("Centre " + name);
            var hospital = Server.AddConsultationHospital("Clinic " + name, centre.Id);
            return (Server.AddConsultationDoctor(hospital.Id, "u" + name, "User " + name, "pw", false), Server.AddConsultationDoctor(centre.Id, "e" + name, "Expert " + name, "pw", true));
        }

        /// <summary>
        /// Plays the ultrasound software's side of one remote member's video: its pipe (Windows) or transfer folder (Android).
        /// </summary>
        private static byte[] ReceiveFrame(FisHost host, FISPlatform platform, string userId)
        {
            if (platform == FISPlatform.Windows)
            {
                // The pipe name carries the member's user id, so each remote member gets its own
                // pipe. Start(10000) must return true before one frame is read.
                using (var pipe = new PipeServer("PipeForConsultationRemoteVideoFrameData_" + userId))
                {
                    Assert.True(pipe.Start(10000));
                    return pipe.ReceiveBytes();
                }
            }

            // TrySetResult keeps only the first frame that arrives; later files from the
            // continuous read are ignored. If none comes within 10 s, the assertion fails.
            var frame = new TaskCompletionSource<byte[]>();
            using (var reader = new FileTransferReader("RemoteVideoImageTransferFolderForConsultation_" + userId, "ConsultationDataTransferFolder", host.Folder))
            {
                reader.DataReceived += (s, data) => frame.TrySetResult(data);
                reader.StartContinuousRead();
                Assert.True(frame.Task.Wait(10000), "No remote video frame in the transfer folder");
                return frame.Task.Result;
            }
        }
    }
}
