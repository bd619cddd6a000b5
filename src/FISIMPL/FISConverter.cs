/*
 * Maps data in both directions between the FIS-facing model types and the service, protocol,
 * WingInterfaceLibrary and Vid2 types. The methods are grouped by area: after-sales, consultation,
 * hardware, live video, logs, patient scans and reports, tests, Vid images and upgrades. Each
 * method builds a new target object from the source's fields and calls smaller private converters
 * for nested objects, lists, enums and polymorphic visuals, so one public call can walk a whole
 * tree. Nearly every method returns null when given null, and that null ends up in the parent
 * field. The class holds no state. Order matters only in the Vid paths, where image visuals and
 * tag/value pairs are split for transport and must be rejoined the same way.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using FISLib;
using FISLib.Test;
using FISLib.Log;
using FISLib.Vid;
using FISLib.Remedical;
using FISLib.Vid.Visuals;
using FISLib.Vid.TransVid;
using FISLib.LiveVideo;
using FISLib.Hardware;
using FISLib.AfterSales;
using FISLib.Consultation;
using FISLib.Upgrade;

using Alsaren.vCloud.Common.FIS.LiveVideos;
using Alsaren.vCloud.Common.FIS.Engines;
using Alsaren.vCloud.Common.FIS.Upgraders;
using Alsaren.vCloud.Common.FIS.Log;
using Alsaren.vCloud.Common.FIS.Remedicals;
using Alsaren.vCloud.Common.FIS.Consultation;
using Alsaren.vCloud.Common.Vid2;
using Alsaren.vCloud.Common.Vid2.Visuals;
using Alsaren.vCloud.Common.FIS.Test;

using Alsaren.vCloud.Protocol.Infrastructures;
using Alsaren.vCloud.Protocol.Messages.Client.AfterSales;

using Alsaren.vCloud.FIS.CrossPlatform.Common.Hardware;
using Alsaren.vCloud.FIS.CrossPlatform.Common.Enum;
using Alsaren.vCloud.FIS.CrossPlatform.Common.LiveVideo;
using Alsaren.vCloud.Protocol.Messages.Live;

namespace FISIMPL
{
    /// <summary>
    /// FIS对象与其他原对象转化类
    /// </summary>
    internal static class FISConverter
    {
        #region AfterSales
        /// <summary>
        /// Passes name, type name and value to the FIS constructor in that order. A null parameter
        /// gives null rather than an exception.
        /// </summary>
        internal static FISAdditionParameter ConvertAdditionParameterToFISAdditionParameter(Alsaren.vCloud.Common.FIS.AfterSales.Model.AdditionParameter parameter)
        {
            if (parameter == null)
            {
                return null;
            }
            var name = parameter.Name;
            var typeName = parameter.TypeName;
            var value = parameter.Value;
            return new FISAdditionParameter(name, typeName, value);
        }

        /// <summary>
        /// Keeps only the user id and user name of the master record, passed to the FIS constructor
        /// in that order.
        /// </summary>
        internal static FISMasterInfo ConvertMasterInfoToFISMasterInfo(Alsaren.vCloud.Common.FIS.AfterSales.Model.MasterInfo masterInfo)
        {
            if (masterInfo == null)
            {
                return null;
            }

            var userId = masterInfo.UserId;
            var userName = masterInfo.UserName;
            return new FISMasterInfo(userId, userName);
        }

        /// <summary>
        /// Copies progress percent, status and detail type by position into the FIS constructor, so
        /// this argument order must match that constructor's parameter order.
        /// </summary>
        internal static FISProcessInfo ConvertProcessInfoToFISProcessInfo(Alsaren.vCloud.Common.FIS.AfterSales.Model.ProcessInfo processInfo)
        {
            if (processInfo == null)
            {
                return null;
            }

            var percent = processInfo.Percent;
            var status = processInfo.Status;
            var detailType = processInfo.DetailType;
            return new FISProcessInfo(percent, status, detailType);
        }

        /// <summary>
        /// Turns an FIS remote-maintenance result into the request object sent back to the service.
        /// Every scalar field is copied under the same name, and only FileData changes shape.
        /// </summary>
        internal static TerminalProcessResultRequest ConvertFISRemoteMaintenanceResultToTerminalProcessResultRequest(FISRemoteMaintenanceResult fisRemoteMaintenanceResult)
        {
            if (fisRemoteMaintenanceResult == null)
            {
                return null;
            }
            var targetId = fisRemoteMaintenanceResult.TargetId;
            var content = fisRemoteMaintenanceResult.Content;
            var isSuccess = fisRemoteMaintenanceResult.IsSuccess;
            var result = fisRemoteMaintenanceResult.Result;
            var remoteMaintenanceType = fisRemoteMaintenanceResult.RemoteMaintenanceType;
            // The raw file bytes are wrapped in a ByteBuffer only when present. A null FileData
            // stays null in the request instead of becoming an empty buffer.
            var fileData = fisRemoteMaintenanceResult.FileData == null ? null : new Alsaren.IUS.Common.IO.ByteBuffer(fisRemoteMaintenanceResult.FileData);
            return new TerminalProcessResultRequest()
            {
                TargetId = targetId,
                Content = content,
                IsSuccess = isSuccess,
                Result = result,
                RemoteMaintenanceType = remoteMaintenanceType,
                FileData = fileData
            };
        }

        /// <summary>
        /// Maps an FIS process result onto ProcessReslut, copying target id, task type and status,
        /// detail, percent, source and file token one to one. The target type name is used exactly
        /// as declared.
        /// </summary>
        internal static ProcessReslut ConvertFISProcessResultToProcessResult(FISProcessResult fisProcessResult)
        {
            if (fisProcessResult == null)
            {
                return null;
            }
            var targetId = fisProcessResult.TargetId;
            var runTaskType = fisProcessResult.RunTaskType;
            var runTaskStatus = fisProcessResult.RunTaskStatus;
            var detail = fisProcessResult.Detail;
            var percent = fisProcessResult.Percent;
            var source = fisProcessResult.Source;
            var fileToken = fisProcessResult.FileToken;
            return new ProcessReslut()
            {
                TargetId = targetId,
                RunTaskStatus = runTaskStatus,
                RunTaskType = runTaskType,
                Detail = detail,
                Percent = percent,
                Source = source,
                FileToken = fileToken
            };
        }
        #endregion

        #region Consultation

        /// <summary>
        /// Converts a consultation from the service model to its FIS form, including its member
        /// list, its terminal (exposed as DeviceInfo) and the patient exam data, each through its
        /// own converter. Because it is an extension method it can also be called as
        /// consultationInfo.ConvertConsultationInfoToFISConsultationInfo().
        /// </summary>
        internal static FISConsultationInfo ConvertConsultationInfoToFISConsultationInfo(this Alsaren.vCloud.Common.FIS.Consultation.ConsultationInfo consultationInfo)
        {
            if (consultationInfo == null)
            {
                return null;
            }

            List<FISConsultationMemberInfo> fisConsultationMemberInfos = new List<FISConsultationMemberInfo>();
            // A null member collection is passed on as a null list, not an empty one. The terminal
            // channel handling further down differs: there a null source becomes an empty list.
            if (consultationInfo.ConsultationMemberInfos == null)
            {
                fisConsultationMemberInfos = null;
            }
            else
            {
                // Members are converted in order and null entries are kept. The member converter
                // returns null for a null member and that null is still added, so three input
                // slots give three output slots.
                foreach (var item in consultationInfo.ConsultationMemberInfos)
                {
                    FISConsultationMemberInfo fisConsult = ConvertConsultationMemberInfoToFISConsultationMemberInfo(item);
                    fisConsultationMemberInfos.Add(fisConsult);
                }
            }

            // Patient data goes through the exam converter, which also converts the scan info and
            // the exam pair ids. A null PatientInfo simply leaves the FIS PatientInfo null.
            var patintInfo = ConvertvCloudExamInfoToFISvCloudExamInfo(consultationInfo.PatientInfo);

            // TerminalInfo becomes DeviceInfo and IsCurrentTerminal becomes IsCurrentDevice. All
            // other properties keep their names.
            return new FISConsultationInfo()
            {
                ConsultationId = consultationInfo.ConsultationId,
                RoomId = consultationInfo.RoomId,
                LiveProtocol = consultationInfo.LiveProtocol,
                State = consultationInfo.State,
                IntegerRoomId = consultationInfo.IntegerRoomId,
                AppId = consultationInfo.AppId,
                ChatRole = consultationInfo.ChatRole,
                LiveTalkingMode = consultationInfo.LiveTalkingMode,
                ConsultationMemberInfos = fisConsultationMemberInfos,
                DeviceInfo = ConvertTerminalInfoToFISDeviceInfo(consultationInfo.TerminalInfo),
                IsCurrentDevice = consultationInfo.IsCurrentTerminal,
                PatientInfo = patintInfo,
            };
        }
        
        /// <summary>
        /// Copies a consultation member field by field, including the push URL, the three pull
        /// stream URLs (RTMP, FLV, HLS) and the push live state.
        /// ConvertFISConsultationMemberInfoToConsultationMemberInfo near the end of the class is
        /// its exact reverse, so a property added here belongs there too.
        /// </summary>
        private static FISConsultationMemberInfo ConvertConsultationMemberInfoToFISConsultationMemberInfo(Alsaren.vCloud.Common.FIS.Consultation.ConsultationMemberInfo consultationMemberInfo)
        {
            if (consultationMemberInfo == null)
            {
                return null;
            }

            return new FISConsultationMemberInfo()
            {
                OperationType = consultationMemberInfo.OperationType,
                RoleType = consultationMemberInfo.RoleType,
                RoomId = consultationMemberInfo.RoomId,
                LoginSource = consultationMemberInfo.LoginSource,
                State = consultationMemberInfo.State,
                Id = consultationMemberInfo.Id,
                Name = consultationMemberInfo.Name,
                DisplayName = consultationMemberInfo.DisplayName,
                Avatar = consultationMemberInfo.Avatar,
                UserSign = consultationMemberInfo.UserSign,
                PushUrl = consultationMemberInfo.PushUrl,
                PullRtmpUrl = consultationMemberInfo.PullRtmpUrl,
                PullFlvUrl = consultationMemberInfo.PullFlvUrl,
                PullHlsUrl = consultationMemberInfo.PullHlsUrl,
                PushLiveState = consultationMemberInfo.PushLiveState,
            };
        }

        /// <summary>
        /// Converts a stored consultation record to FIS form. Doctor and expert share the doctor
        /// converter, primary and central hospital share the organization converter, and the
        /// terminal becomes DeviceInfo. ConvertFISConsultationRecordToConsultationRecord is the
        /// mirror, and the two property lists need to stay in step.
        /// </summary>
        internal static FISConsultationRecord ConvertConsultationRecordToFISConsultationRecord(this Alsaren.vCloud.Common.FIS.Consultation.ConsultationRecord consultationRecord)
        {
            if (consultationRecord == null)
            {
                return null;
            }

            return new FISConsultationRecord()
            {
                Id = consultationRecord.Id,
                PatientName = consultationRecord.PatientName,
                PatientGenderType = consultationRecord.PatientGenderType,
                PatientAge = consultationRecord.PatientAge,
                PatientID = consultationRecord.PatientID,
                PatientBirthday = consultationRecord.PatientBirthday,
                DeviceModel = consultationRecord.DeviceModel,
                ScanDoctor = consultationRecord.ScanDoctor,
                PatientContactInfo = consultationRecord.PatientContactInfo,
                PatientPastHistory = consultationRecord.PatientPastHistory,
                PatientDiagnosis = consultationRecord.PatientDiagnosis,
                DoctorInfo = ConvertDoctorInfoToFISDoctorInfo(consultationRecord.DoctorInfo),
                ExpertInfo = ConvertDoctorInfoToFISDoctorInfo(consultationRecord.ExpertInfo),
                PrimaryHosptial = ConvertOrganizationToFISOrganizationInfo(consultationRecord.PrimaryHosptial),
                CentralHospital = ConvertOrganizationToFISOrganizationInfo(consultationRecord.CentralHospital),
                AppointmentTime = consultationRecord.AppointmentTime,
                CreateTime = consultationRecord.CreateTime,
                CheckPoint = consultationRecord.CheckPoint,
                State = consultationRecord.State,
                QueuingNumber = consultationRecord.QueuingNumber,
                DeviceInfo = ConvertTerminalInfoToFISDeviceInfo(consultationRecord.TerminalInfo),
                ConsultationNumber = consultationRecord.ConsultationNumber,
                QualityType = consultationRecord.QualityType,
                ImageTokens = consultationRecord.ImageTokens,
                PatientUniqueKey = consultationRecord.PatientUniqueKey
            };
        }

        /// <summary>
        /// Converts a terminal description to FISDeviceInfo. Every Terminal* property is renamed to
        /// Device*, for example TerminalRoomId to DeviceRoomId and TerminalUrl to DeviceUrl. Camera
        /// fields keep their names.
        /// </summary>
        internal static FISDeviceInfo ConvertTerminalInfoToFISDeviceInfo(this Alsaren.vCloud.Common.FIS.Consultation.TerminalInfo terminalInfo)
        {
            if (terminalInfo == null)
            {
                return null;
            }

            // Channels is never null in the result: a null source list gives an empty list and
            // null entries are skipped. An input of [a, null, b] gives two channels.
            var fisChannels = new List<FISPullChannnelUrl>();
            if (terminalInfo.Channels != null)
            {
                foreach (var channel in terminalInfo.Channels)
                {
                    var fisChannel = ConverPullChannelUrlToFISPullChannelUrl(channel);
                    if (fisChannel != null)
                    {
                        fisChannels.Add(fisChannel);
                    }
                }
            }

            return new FISDeviceInfo()
            {
                Id = terminalInfo.Id,
                DeviceLiveEnabled = terminalInfo.TerminalLiveEnabled,
                CameraLiveEnabled = terminalInfo.CameraLiveEnabled,
                IsMergeChannel = terminalInfo.IsMergeChannel,
                DeviceWidth = terminalInfo.TerminalWidth,
                DeviceHeight = terminalInfo.TerminalHeight,
                CameraWidth = terminalInfo.CameraWidth,
                CameraHeight = terminalInfo.CameraHeight,
                Name = terminalInfo.Name,
                Model = terminalInfo.Model,
                IsSupportRtc = terminalInfo.IsSupportRtc,
                OperationType = terminalInfo.OperationType,
                DeviceRoomId = terminalInfo.TerminalRoomId,
                IntegerRoomId = terminalInfo.IntegerRoomId,
                DeviceLiveProtocol = terminalInfo.TerminalLiveProtocol,
                State = terminalInfo.State,
                DeviceUrl = terminalInfo.TerminalUrl,
                CameraUrl = terminalInfo.CameraUrl,
                DeviceIntegerRoomId = terminalInfo.TerminalIntegerRoomId,
                IsMultiChannels = terminalInfo.IsMultiChannels,
                PullDataMode = terminalInfo.PullDataMode,
                Channels = fisChannels,
                CameraId = terminalInfo.CameraId
            };
        }

        /// <summary>
        /// Copies one pull channel: enable flag, width, height, name, user id and its FLV, HLS and
        /// RTMP URLs. Its only caller is the terminal converter, which filters out null results.
        /// </summary>
        private static FISPullChannnelUrl ConverPullChannelUrlToFISPullChannelUrl(Alsaren.vCloud.Common.FIS.Consultation.PullChannnelUrl channelInfo)
        {
            if (channelInfo == null)
            {
                return null;
            }

            return new FISPullChannnelUrl()
            {
                Enable = channelInfo.Enable,
                FlvUrl = channelInfo.FlvUrl,
                Height = channelInfo.Height,
                HlsUrl = channelInfo.HlsUrl,
                Name = channelInfo.Name,
                RtmpUrl = channelInfo.RtmpUrl,
                UserId = channelInfo.UserId,
                Width = channelInfo.Width
            };
        }

        /// <summary>
        /// Copies only id, name and full name. The same converter fills both DoctorInfo and
        /// ExpertInfo of a consultation record.
        /// </summary>
        internal static FISDoctorInfo ConvertDoctorInfoToFISDoctorInfo(this Alsaren.vCloud.Common.FIS.Consultation.DoctorInfo doctorInfo)
        {
            if (doctorInfo == null)
            {
                return null;
            }

            return new FISDoctorInfo()
            {
                Id = doctorInfo.Id,
                Name = doctorInfo.Name,
                FullName = doctorInfo.FullName,
            };
        }

        /// <summary>
        /// Converts an organization and, recursively, its superior and lower hospitals. Id and name
        /// are copied at once, and each hospital list stays null when its source list is null.
        /// </summary>
        internal static FISOrganizationInfo ConvertOrganizationToFISOrganizationInfo(this Alsaren.vCloud.Common.FIS.Consultation.OrganizationInfo organizationInfo)
        {
            if (organizationInfo == null)
            {
                return null;
            }
            var resultOrganizationInfo = new FISOrganizationInfo()
            {
                Id = organizationInfo.Id,
                Name = organizationInfo.Name,
            };
            if (organizationInfo.SuperiorHospitals != null)
            {
                // Select is lazy, so no child is converted here. Conversion runs only when the
                // resulting sequence is enumerated, and each enumeration converts the children
                // again into new objects. Later changes to the source list show up in the result.
                resultOrganizationInfo.SuperiorHospitals = organizationInfo.SuperiorHospitals.Select(c =>
                {
                    return ConvertOrganizationToFISOrganizationInfo(c);
                });
            }
            if (organizationInfo.LowerHospitals != null)
            {
                resultOrganizationInfo.LowerHospitals = organizationInfo.LowerHospitals.Select(c =>
                {
                    return ConvertOrganizationToFISOrganizationInfo(c);
                });
            }
            return resultOrganizationInfo;
        }

        /// <summary>
        /// Mirror of ConvertConsultationRecordToFISConsultationRecord, turning an FIS record back
        /// into the service model. Unlike its neighbours it has no null guard, so the caller must
        /// pass a non-null record. Its nested doctor, hospital and device fields may still be null.
        /// </summary>
        internal static Alsaren.vCloud.Common.FIS.Consultation.ConsultationRecord ConvertFISConsultationRecordToConsultationRecord(this FISConsultationRecord fisConsultationRecord)
        {
            return new Alsaren.vCloud.Common.FIS.Consultation.ConsultationRecord()
            {
                Id = fisConsultationRecord.Id,
                PatientName = fisConsultationRecord.PatientName,
                PatientGenderType = fisConsultationRecord.PatientGenderType,
                PatientAge = fisConsultationRecord.PatientAge,
                PatientID = fisConsultationRecord.PatientID,
                PatientBirthday = fisConsultationRecord.PatientBirthday,
                DeviceModel = fisConsultationRecord.DeviceModel,
                ScanDoctor = fisConsultationRecord.ScanDoctor,
                PatientContactInfo = fisConsultationRecord.PatientContactInfo,
                PatientPastHistory = fisConsultationRecord.PatientPastHistory,
                PatientDiagnosis = fisConsultationRecord.PatientDiagnosis,
                DoctorInfo = ConvertFISDoctorInfoToDoctorInfo(fisConsultationRecord.DoctorInfo),
                ExpertInfo = ConvertFISDoctorInfoToDoctorInfo(fisConsultationRecord.ExpertInfo),
                PrimaryHosptial = ConvertFISOrganizationInfoToOrganizationInfo(fisConsultationRecord.PrimaryHosptial),
                CentralHospital = ConvertFISOrganizationInfoToOrganizationInfo(fisConsultationRecord.CentralHospital),
                AppointmentTime = fisConsultationRecord.AppointmentTime,
                CreateTime = fisConsultationRecord.CreateTime,
                CheckPoint = fisConsultationRecord.CheckPoint,
                State = fisConsultationRecord.State,
                QueuingNumber = fisConsultationRecord.QueuingNumber,
                TerminalInfo = ConvertFISDeviceInfoToTerminalInfo(fisConsultationRecord.DeviceInfo),
                ConsultationNumber = fisConsultationRecord.ConsultationNumber,
                QualityType = fisConsultationRecord.QualityType,
                ImageTokens = fisConsultationRecord.ImageTokens,
                PatientUniqueKey = fisConsultationRecord.PatientUniqueKey
            };
        }

        /// <summary>
        /// Reverse of ConvertTerminalInfoToFISDeviceInfo. Device* properties go back to Terminal*,
        /// for example DeviceIntegerRoomId to TerminalIntegerRoomId and DeviceLiveProtocol to
        /// TerminalLiveProtocol.
        /// </summary>
        private static Alsaren.vCloud.Common.FIS.Consultation.TerminalInfo ConvertFISDeviceInfoToTerminalInfo(FISDeviceInfo fisTerminalInfo)
        {
            if (fisTerminalInfo == null)
            {
                return null;
            }

            // As in the forward direction, a null channel list becomes an empty list and null
            // channels are dropped, so Channels in the result is never null.
            var channels = new List<Alsaren.vCloud.Common.FIS.Consultation.PullChannnelUrl>();
            if (fisTerminalInfo.Channels != null)
            {
                foreach (var fisChannel in fisTerminalInfo.Channels)
                {
                    var channel = ConvertFISPullChannnelUrlToPullChannnelUrl(fisChannel);
                    if (channel != null)
                    {
                        channels.Add(channel);
                    }
                }
            }

            return new Alsaren.vCloud.Common.FIS.Consultation.TerminalInfo()
            {
                Id = fisTerminalInfo.Id,
                TerminalLiveEnabled = fisTerminalInfo.DeviceLiveEnabled,
                CameraLiveEnabled = fisTerminalInfo.CameraLiveEnabled,
                IsMergeChannel = fisTerminalInfo.IsMergeChannel,
                TerminalWidth = fisTerminalInfo.DeviceWidth,
                TerminalHeight = fisTerminalInfo.DeviceHeight,
                CameraWidth = fisTerminalInfo.CameraWidth,
                CameraHeight = fisTerminalInfo.CameraHeight,
                Name = fisTerminalInfo.Name,
                Model = fisTerminalInfo.Model,
                State = fisTerminalInfo.State,
                IsSupportRtc = fisTerminalInfo.IsSupportRtc,
                CameraUrl = fisTerminalInfo.CameraUrl,
                IntegerRoomId = fisTerminalInfo.IntegerRoomId,
                IsMultiChannels = fisTerminalInfo.IsMultiChannels,
                OperationType = fisTerminalInfo.OperationType,
                TerminalIntegerRoomId = fisTerminalInfo.DeviceIntegerRoomId,
                TerminalLiveProtocol = fisTerminalInfo.DeviceLiveProtocol,
                TerminalRoomId = fisTerminalInfo.DeviceRoomId,
                TerminalUrl = fisTerminalInfo.DeviceUrl,
                PullDataMode = fisTerminalInfo.PullDataMode,
                Channels = channels,
                CameraId = fisTerminalInfo.CameraId
            };
        }

        /// <summary>
        /// Copies the same eight channel fields as the forward converter. Its only caller is
        /// ConvertFISDeviceInfoToTerminalInfo, which drops null results.
        /// </summary>
        private static Alsaren.vCloud.Common.FIS.Consultation.PullChannnelUrl ConvertFISPullChannnelUrlToPullChannnelUrl(FISPullChannnelUrl channelInfo)
        {
            if (channelInfo == null)
            {
                return null;
            }
            return new Alsaren.vCloud.Common.FIS.Consultation.PullChannnelUrl()
            {
                Enable = channelInfo.Enable,
                FlvUrl = channelInfo.FlvUrl,
                Height = channelInfo.Height,
                HlsUrl = channelInfo.HlsUrl,
                Name = channelInfo.Name,
                RtmpUrl = channelInfo.RtmpUrl,
                UserId = channelInfo.UserId,
                Width = channelInfo.Width
            };
        }

        /// <summary>
        /// Copies id, name and full name back for both doctor and expert of a record.
        /// </summary>
        private static Alsaren.vCloud.Common.FIS.Consultation.DoctorInfo ConvertFISDoctorInfoToDoctorInfo(FISDoctorInfo doctorInfo)
        {
            if (doctorInfo == null)
            {
                return null;
            }

            return new Alsaren.vCloud.Common.FIS.Consultation.DoctorInfo()
            {
                Id = doctorInfo.Id,
                Name = doctorInfo.Name,
                FullName = doctorInfo.FullName,
            };
        }

        /// <summary>
        /// Reverse of ConvertOrganizationToFISOrganizationInfo, with the same lazy Select over
        /// superior and lower hospitals. The nested conversion happens only when those sequences
        /// are enumerated.
        /// </summary>
        private static Alsaren.vCloud.Common.FIS.Consultation.OrganizationInfo ConvertFISOrganizationInfoToOrganizationInfo(FISOrganizationInfo fisOrganizationInfo)
        {
            if (fisOrganizationInfo == null)
            {
                return null;
            }
            var organizationInfo = new Alsaren.vCloud.Common.FIS.Consultation.OrganizationInfo()
            {
                Id = fisOrganizationInfo.Id,
                Name = fisOrganizationInfo.Name,
            };
            if (fisOrganizationInfo.SuperiorHospitals != null)
            {
                organizationInfo.SuperiorHospitals = fisOrganizationInfo.SuperiorHospitals.Select(c =>
                {
                    return ConvertFISOrganizationInfoToOrganizationInfo(c);
                });
            }
            if (fisOrganizationInfo.LowerHospitals != null)
            {
                organizationInfo.LowerHospitals = fisOrganizationInfo.LowerHospitals.Select(c =>
                {
                    return ConvertFISOrganizationInfoToOrganizationInfo(c);
                });
            }
            return organizationInfo;
        }

        /// <summary>
        /// Pairs one decoded video frame with the member it belongs to. The two parts are converted
        /// independently, so either can be null in the result while the wrapper itself is present.
        /// </summary>
        internal static FISConsultationVideoFrameData ConvertConsultationVideoFrameDataToFISConsultationVideoFrameData(Alsaren.vCloud.Common.FIS.Consultation.ConsultationVideoFrameData consultationVideoFrameData)
        {
            if (consultationVideoFrameData == null)
            {
                return null;
            }
            var fisVideoFrameData = ConvertVideoFrameDataToFISVideoFrameData(consultationVideoFrameData.VideoFrameData);
            var fisMemberInfo = ConvertConsultationMemberInfoToFISConsultationMemberInfo(consultationVideoFrameData.ConsultationMemberInfo);
            return new FISConsultationVideoFrameData()
            {
                ConsultationMemberInfo = fisMemberInfo,
                VideoFrameData = fisVideoFrameData
            };
        }

        /// <summary>
        /// Passes the cross-platform frame's width, height and data to the FIS constructor in that
        /// order.
        /// </summary>
        internal static FISVideoFrameData ConvertVideoFrameDataToFISVideoFrameData(Alsaren.vCloud.FIS.CrossPlatform.Common.LiveVideo.CPVideoFrameData videoFrameData)
        {
            if (videoFrameData == null)
            {
                return null;
            }

            return new FISVideoFrameData(videoFrameData.Width, videoFrameData.Height, videoFrameData.Data);
        }

        /// <summary>
        /// Turns an FIS search filter into the service filter: the date range, a flag for whether
        /// the range applies to creation time, the keyword and the two hospital lists.
        /// </summary>
        internal static Alsaren.vCloud.Common.FIS.Consultation.ConsultationRecordFilter ConvertFISConsultationRecordFilterToConsultationRecordFilter(this FISConsultationRecordFilter fisConsultationRecordFilter)
        {
            if (fisConsultationRecordFilter == null)
            {
                return null;
            }
            // Both hospital lists are built as List instances here, so nothing is deferred, unlike
            // the organization converter. Null lists become empty and null entries are skipped.
            var lowerHospitals = new List<Alsaren.vCloud.Common.FIS.Consultation.OrganizationInfo>();
            if (fisConsultationRecordFilter.LowerHospitals != null)
            {
                foreach (var item in fisConsultationRecordFilter.LowerHospitals)
                {
                    var organization = ConvertFISOrganizationInfoToOrganizationInfo(item);
                    if (organization != null)
                    {
                        lowerHospitals.Add(organization);
                    }
                }
            }
            var superiorHospitals = new List<Alsaren.vCloud.Common.FIS.Consultation.OrganizationInfo>();
            if (fisConsultationRecordFilter.SuperiorHospitals != null)
            {
                foreach (var item in fisConsultationRecordFilter.SuperiorHospitals)
                {
                    var organization = ConvertFISOrganizationInfoToOrganizationInfo(item);
                    if (organization != null)
                    {
                        superiorHospitals.Add(organization);
                    }
                }
            }
            return new Alsaren.vCloud.Common.FIS.Consultation.ConsultationRecordFilter()
            {
                StartDateTime = fisConsultationRecordFilter.StartDateTime,
                EndDateTime = fisConsultationRecordFilter.EndDateTime,
                IsCreateTime = fisConsultationRecordFilter.IsCreateTime,
                Keyword = fisConsultationRecordFilter.Keyword,
                LowerHospitals = lowerHospitals,
                SuperiorHospitals = superiorHospitals
            };
        }

        /// <summary>
        /// Keeps only the id and role type of a recipient for the live protocol message.
        /// </summary>
        internal static Alsaren.vCloud.Protocol.Messages.Live.RecipientInfo ConvertFISRecipientInfoToRecipientInfo(this FISRecipientInfo fisRecipient)
        {
            if (fisRecipient == null)
            {
                return null;
            }
            return new Alsaren.vCloud.Protocol.Messages.Live.RecipientInfo()
            {
                Id = fisRecipient.Id,
                RoleType = fisRecipient.RoleType,
            };
        }

        /// <summary>
        /// Builds the FIS notice for a room's members and its live terminals. Both lists are always
        /// present in the result, because null sources give empty lists. Null entries are not
        /// filtered, so a null member or terminal stays as a null element.
        /// </summary>
        internal static FISConsultationMemberNotification ConvertConsultationMemberNotificaitonToFISConsultationMemberNotification(this Alsaren.vCloud.Common.FIS.Consultation.ConsultationMemberNotificaiton consultationMemberNotification)
        {
            if (consultationMemberNotification == null)
            {
                return null;
            }

            var members = new List<FISConsultationMemberInfo>();
            if (consultationMemberNotification.Members != null)
            {
                foreach (var member in consultationMemberNotification.Members)
                {
                    var fisMember = ConvertConsultationMemberInfoToFISConsultationMemberInfo(member);
                    members.Add(fisMember);
                }
            }
            var fisLiveDeveis = new List<FISDeviceInfo>();
            if (consultationMemberNotification.LiveTerminals != null)
            {
                foreach (var device in consultationMemberNotification.LiveTerminals)
                {
                    var fisDevice = ConvertTerminalInfoToFISDeviceInfo(device);
                    fisLiveDeveis.Add(fisDevice);
                }
            }
            return new FISConsultationMemberNotification()
            {
                RoomId = consultationMemberNotification.RoomId,
                Members = members,
                LiveDevices = fisLiveDeveis
            };
        }

        /// <summary>
        /// Copies the success flag, failure message and error code unchanged.
        /// </summary>
        internal static FISResultInfoDTO ConvertResultInfoToFISResultInfo(this Alsaren.vCloud.Common.FIS.Consultation.ResultInfoDTO result)
        {
            if (result == null)
            {
                return null;
            }
            return new FISResultInfoDTO()
            {
                IsSuccess = result.IsSuccess,
                FailMessage = result.FailMessage,
                ErrorCode = result.ErrorCode
            };
        }

        /// <summary>
        /// Maps the FIS live-consultation settings used by the Flutter page to the service type.
        /// ConsultationCode on the FIS side goes into the property spelled ConsulationId on the
        /// service side.
        /// </summary>
        internal static Alsaren.vCloud.Common.FIS.Consultation.FlutterLiveConsultationInfo ConvertFISFlutterLiveConsultationInfoToFlutterLiveConsultationInfo(this FISFlutterLiveConsultationInfo fisFlutterLiveConsultationInfo)
        {
            if (fisFlutterLiveConsultationInfo == null)
            {
                return null;
            }
            return new Alsaren.vCloud.Common.FIS.Consultation.FlutterLiveConsultationInfo()
            {
                IsStartLiveConsultation = fisFlutterLiveConsultationInfo.IsStartLiveConsultation,
                LiveConsultationFlutterUrl = fisFlutterLiveConsultationInfo.LiveConsultationFlutterUrl,
                ConsulationId = fisFlutterLiveConsultationInfo.ConsultationCode,
                Token = fisFlutterLiveConsultationInfo.Token
            };
        }

        /// <summary>
        /// Builds the result of changing a live consultation from its id and the converted patient
        /// exam info. The constructor takes the id first.
        /// </summary>
        internal static FISChangeLiveConsultationResult ConvertChangeLiveConsultationrResultToFISChangeLiveConsultationrResult(this Alsaren.vCloud.Common.FIS.Consultation.ChangeLiveConsultationrResult changeLiveConsultationrResult)
        {
            if (changeLiveConsultationrResult == null)
            {
                return null;
            }
            var fisPatientInfo = ConvertvCloudExamInfoToFISvCloudExamInfo(changeLiveConsultationrResult.PatientInfo);
            return new FISChangeLiveConsultationResult(changeLiveConsultationrResult.ConsultationId, fisPatientInfo);
        }

        #endregion

        #region Hardware
        /// <summary>
        /// Converts a camera hardware description into FISCameraInfo. The FIS constructor takes id,
        /// name, hardware id, while the HardwareInfo constructor takes type, id, hardware id, name,
        /// so the argument order differs between the two directions.
        /// </summary>
        internal static FISCameraInfo ConvertHardwareInfoToFISCameraInfo(HardwareInfo hardware)
        {
            if (hardware == null)
            {
                return null;
            }
            var id = hardware.Id;
            var name = hardware.Name;
            var hardwareId = hardware.HardwareId;
            // Each capability is rebuilt as (width, height, framerate), and a null collection
            // gives an empty list. For example, an entry 1280 wide and 720 high at 30 fps arrives
            // as FISCameraCaptureCapability(1280, 720, 30).
            var fisCaptureCapabilities = new List<FISCameraCaptureCapability>();
            var captureCapabilities = hardware.Capabilities;
            if (captureCapabilities != null)
            {
                foreach (var item in captureCapabilities)
                {
                    var height = item.Height;
                    var width = item.Width;
                    var framerate = item.Framerate;
                    fisCaptureCapabilities.Add(new FISCameraCaptureCapability(width, height, framerate));
                }
            }

            return new FISCameraInfo(id, name, hardwareId, fisCaptureCapabilities);
        }

        /// <summary>
        /// Reverse of the camera conversion, tagging the HardwareInfo as EnumHardwareType.Camera.
        /// The capability list is rebuilt the same way and is empty when the FIS list is null.
        /// </summary>
        internal static HardwareInfo ConvertFISCamearaInfoToHardwareInfo(FISCameraInfo camera)
        {
            if (camera == null)
            {
                return null;
            }

            var id = camera.Id;
            var name = camera.Name;
            var hardwareId = camera.HardwareId;
            var captureCapabilities = new List<CameraCaptureCapability>();
            var fisCaptureCapabilities = camera.Capabilities;
            if (fisCaptureCapabilities != null)
            {
                foreach (var item in fisCaptureCapabilities)
                {
                    var height = item.Height;
                    var width = item.Width;
                    var framerate = item.Framerate;
                    captureCapabilities.Add(new CameraCaptureCapability(width, height, framerate));
                }
            }
            return new HardwareInfo(Alsaren.vCloud.FIS.CrossPlatform.Common.Enum.EnumHardwareType.Camera, id, hardwareId, name, captureCapabilities);
        }

        /// <summary>
        /// Reads id, name, hardware id, volume and mute state into FISMicInfo. Capabilities play no
        /// part for microphones.
        /// </summary>
        internal static FISMicInfo ConvertHardwareInfoToFISMicInfo(HardwareInfo hardware)
        {
            if (hardware == null)
            {
                return null;
            }
            var id = hardware.Id;
            var name = hardware.Name;
            var hardwareId = hardware.HardwareId;
            var volume = hardware.Volume;
            var isMute = hardware.IsMute;
            return new FISMicInfo(id, name, hardwareId, volume, isMute);
        }

        /// <summary>
        /// Rebuilds a HardwareInfo of type Mic. An empty camera capability list fills the
        /// capability parameter, and volume and mute fill the trailing ones.
        /// </summary>
        internal static HardwareInfo ConvertFISMicInfoToHardwareInfo(FISMicInfo mic)
        {
            if (mic == null)
            {
                return null;
            }
            var id = mic.Id;
            var name = mic.Name;
            var hardwareId = mic.HardwareId;
            var captureCapabilities = new List<CameraCaptureCapability>();
            var volume = mic.Volume;
            var isMute = mic.IsMute;
            return new HardwareInfo(Alsaren.vCloud.FIS.CrossPlatform.Common.Enum.EnumHardwareType.Mic, id, hardwareId, name, captureCapabilities, volume, isMute);
        }

        /// <summary>
        /// Same shape as the microphone conversion: id, name, hardware id, volume and mute go into
        /// FISSpeakerInfo.
        /// </summary>
        internal static FISSpeakerInfo ConvertHardwareInfoToFISSpeakerInfo(HardwareInfo hardware)
        {
            if (hardware == null)
            {
                return null;
            }
            var id = hardware.Id;
            var name = hardware.Name;
            var hardwareId = hardware.HardwareId;
            var volume = hardware.Volume;
            var isMute = hardware.IsMute;
            return new FISSpeakerInfo(id, name, hardwareId, volume, isMute);
        }

        /// <summary>
        /// Rebuilds a HardwareInfo of type Speaker with an empty capability list, followed by
        /// volume and mute, in the same argument order as the microphone case.
        /// </summary>
        internal static HardwareInfo ConvertFISSpeakerInfoToHardwareInfo(FISSpeakerInfo speaker)
        {
            if (speaker == null)
            {
                return null;
            }
            var id = speaker.Id;
            var name = speaker.Name;
            var hardwareId = speaker.HardwareId;
            var captureCapabilities = new List<CameraCaptureCapability>();
            var volume = speaker.Volume;
            var isMute = speaker.IsMute;
            return new HardwareInfo(Alsaren.vCloud.FIS.CrossPlatform.Common.Enum.EnumHardwareType.Speaker, id, hardwareId, name, captureCapabilities, volume, isMute);
        }

        #endregion

        #region LiveVideo

        /// <summary>
        /// Converts a device brand and its recommended-resolution models. A null model list gives
        /// an empty list, and a null model becomes a null entry because the model converter returns
        /// null for it.
        /// </summary>
        internal static FISDeviceBrandInfo ConvertDeviceBrandInfoToFISDeviceBrandInfo(DeviceBrandInfo deviceBrandInfo)
        {
            if (deviceBrandInfo == null)
            {
                return null;
            }
            var models = new List<FISLib.LiveVideo.FISDeviceRecommandResolution>();
            if (deviceBrandInfo.Models != null)
            {
                foreach (var model in deviceBrandInfo.Models)
                {
                    var fisModel = ConvertDeviceRecommandResolutionToFISDeviceRecommandResolution(model);
                    models.Add(fisModel);
                }
            }
            return new FISDeviceBrandInfo(deviceBrandInfo.Brand, models);
        }

        /// <summary>
        /// Passes brand, model id, model name, width and height to the FIS constructor in that
        /// order.
        /// </summary>
        internal static FISDeviceRecommandResolution ConvertDeviceRecommandResolutionToFISDeviceRecommandResolution(DeviceRecommandResolution model)
        {
            if (model == null)
            {
                return null;
            }

            return new FISDeviceRecommandResolution(model.Brand, model.ModelId, model.Model, model.Width, model.Height);
        }

        /// <summary>
        /// Copies every capture-device property into the cross-platform CPVideoDeviceInfo:
        /// category, id, name, size, frame rate, bitrate, the enable and availability flags, and
        /// the brand and model identifiers.
        /// </summary>
        internal static Alsaren.vCloud.FIS.CrossPlatform.Common.LiveVideo.CPVideoDeviceInfo ConvertFISVideoDeviceInfoToCPVideoDeviceInfo(FISVideoDeviceInfo fisVideoDeviceInfo)
        {
            if (fisVideoDeviceInfo == null)
            {
                return null;
            }

            return new CPVideoDeviceInfo()
            {
                Category = fisVideoDeviceInfo.Category,
                Id = fisVideoDeviceInfo.Id,
                Name = fisVideoDeviceInfo.Name,
                Width = fisVideoDeviceInfo.Width,
                Height = fisVideoDeviceInfo.Height,
                FrameRate = fisVideoDeviceInfo.FrameRate,
                Bitrate = fisVideoDeviceInfo.Bitrate,
                IsEnable = fisVideoDeviceInfo.IsEnable,
                Brand = fisVideoDeviceInfo.Brand,
                Model = fisVideoDeviceInfo.Model,
                ModelId = fisVideoDeviceInfo.ModelId,
                IsAvailable = fisVideoDeviceInfo.IsAvailable
            };
        }

        /// <summary>
        /// Copies the rainbow-image detection switch, its four interval settings and the capture
        /// card list into the live-video config type. Interval values are passed through with no
        /// unit change.
        /// </summary>
        internal static Alsaren.vCloud.Common.FIS.LiveVideos.RainbowImageDetectConfig ConvertFISRainbowImageDetectConfigToRainbowImageDetectConfig(FISRainbowImageDetectConfig fisRainbowImageDetectConfig)
        {
            if (fisRainbowImageDetectConfig == null)
            {
                return null;
            }
            return new Alsaren.vCloud.Common.FIS.LiveVideos.RainbowImageDetectConfig()
            {
                IsDetectRainbowImage = fisRainbowImageDetectConfig.IsDetectRainbowImage,
                BeforeDisableIntervalTime = fisRainbowImageDetectConfig.BeforeDisableIntervalTime,
                BeforeEnableIntervalTime = fisRainbowImageDetectConfig.BeforeEnableIntervalTime,
                AfterEnableIntervalTime = fisRainbowImageDetectConfig.AfterEnableIntervalTime,
                ScanIntervalTime = fisRainbowImageDetectConfig.ScanIntervalTime,
                CaptureCardList = fisRainbowImageDetectConfig.CaptureCardList,
            };
        }

        #endregion

        #region Log

        /// <summary>
        /// Builds the FIS upload rule from status, rule type and the category list. Only the rule
        /// itself is null-checked, so its LogCategories must be non-null because it is enumerated
        /// directly.
        /// </summary>
        internal static FISUploadLogRule ConvertUploadLogRuleToFISUploadLogRule(UploadLogRule uploadLogRule)
        {
            if (uploadLogRule == null)
            {
                return null;
            }
            var fisDeviceLogCategories = new List<FISDeviceLogCategory>();
            // Categories are added in source order without conversion into a new list owned by the
            // result.
            foreach (var category in uploadLogRule.LogCategories)
            {
                fisDeviceLogCategories.Add(category);
            }
            return new FISUploadLogRule(uploadLogRule.UploadLogStatus, uploadLogRule.RuleType, fisDeviceLogCategories);
        }

        #endregion

        #region Remedical

        /// <summary>
        /// Converts FIS patient scan data into the WingInterfaceLibrary model. It covers identity,
        /// contact, body measures, the age breakdown, staff names, the OB, GYN, urology and heart
        /// sub-records, animal details and exam time. ConvertPatientScanInfoToFISPatientScanInfo is
        /// the reverse.
        /// </summary>
        internal static PatientScanInfo ConvertFISPatientScanInfoToPatientScanInfo(FISPatientScanInfo fisPatientScanInfo)
        {
            if (fisPatientScanInfo == null)
            {
                return null;
            }
            // AgeUnit is converted by an explicit enum cast, which keeps the numeric value: a FIS
            // unit with underlying value 2 becomes the Wing unit with value 2. The two enums must
            // therefore keep the same numbering. Null stays null.
            var patientScanInfo = new PatientScanInfo()
            {
                PatientId = fisPatientScanInfo.PatientId,
                FirstName = fisPatientScanInfo.FirstName,
                LastName = fisPatientScanInfo.LastName,
                Phone = fisPatientScanInfo.Phone,
                IdentityCard = fisPatientScanInfo.IdentityCard,
                InsuranceCode = fisPatientScanInfo.InsuranceCode,
                Birthday = fisPatientScanInfo.Birthday,
                IsMale = fisPatientScanInfo.IsMale,
                Height = fisPatientScanInfo.Height,
                Weight = fisPatientScanInfo.Weight,
                CreateTime = fisPatientScanInfo.CreateTime,
                Age = fisPatientScanInfo.Age,
                AgeUnit = fisPatientScanInfo.AgeUnit == null ? default(WingInterfaceLibrary.Enum.AgeUnitsEnum?) : (WingInterfaceLibrary.Enum.AgeUnitsEnum)fisPatientScanInfo.AgeUnit,
                AgeYears = fisPatientScanInfo.AgeYears,
                AgeMonths = fisPatientScanInfo.AgeMonths,
                AgeWeeks = fisPatientScanInfo.AgeWeeks,
                AgeDays = fisPatientScanInfo.AgeDays,
                Operator = fisPatientScanInfo.Operator,
                AttendingDoctor = fisPatientScanInfo.AttendingDoctor,
                RefDr = fisPatientScanInfo.RefDr,
                PatientObInfo = ConvertFISPatientObInfoToPatientObInfo(fisPatientScanInfo.PatientObInfo),
                PatientGynInfo = ConvertFISPatientGYNScanInfoToPatientGYNScanInfo(fisPatientScanInfo.PatientGynInfo),
                PatientUrInfo = ConvertFISPatientURScanInfoToPatientURScanInfo(fisPatientScanInfo.PatientUrInfo),
                PatientHeartInfo = ConvertFISPatientHeartInfoToPatientHeartInfo(fisPatientScanInfo.PatientHeartInfo),
                AnimalDetail = ConvertFISAnimalDetailToAnimalDetail(fisPatientScanInfo.AnimalDetail),
                ExamTime = fisPatientScanInfo.ExamTime
            };
            return patientScanInfo;
        }

        /// <summary>
        /// Copies high and low PR and HR. ConvertPatientHeartInfoToFISPatientHeartInfo is the exact
        /// reverse.
        /// </summary>
        private static PatientHeartInfo ConvertFISPatientHeartInfoToPatientHeartInfo(FISPatientHeartInfo patientHeartInfo)
        {
            if (patientHeartInfo == null)
            {
                return null;
            }
            return new PatientHeartInfo()
            {
                HighPR = patientHeartInfo.HighPR,
                LowPR = patientHeartInfo.LowPR,
                HR = patientHeartInfo.HR
            };
        }

        /// <summary>
        /// Converts obstetric scan data. Besides copying the raw GestationalAgeOrigin number, it
        /// derives the typed GestationalAgeOriginEnum from it.
        /// </summary>
        private static PatientOBScanInfo ConvertFISPatientObInfoToPatientObInfo(FISPatientOBScanInfo fisPatientOBScanInfo)
        {
            if (fisPatientOBScanInfo == null)
            {
                return null;
            }

            // The enum starts as null, and only the codes 0, 1, 2, 4 and 5 are mapped. A code of 3
            // or any other value leaves it null while the raw number is still copied. For example,
            // origin 4 gives IVF and origin 3 gives nothing.
            WingInterfaceLibrary.Enum.GestationalAgeOriginEnum? gestationalAgeOriginEnum = null;
            //2022.05.10修改，解决fis跟内核映射出错的问题
            if (fisPatientOBScanInfo.GestationalAgeOrigin != null)
            {
                // Codes are matched one at a time rather than cast, so the result does not depend
                // on the numeric values behind GestationalAgeOriginEnum.
                if (fisPatientOBScanInfo.GestationalAgeOrigin == 0)
                {
                    gestationalAgeOriginEnum = WingInterfaceLibrary.Enum.GestationalAgeOriginEnum.Onset;
                }
                else if (fisPatientOBScanInfo.GestationalAgeOrigin == 1)
                {
                    gestationalAgeOriginEnum = WingInterfaceLibrary.Enum.GestationalAgeOriginEnum.VascularWarning;
                }
                else if (fisPatientOBScanInfo.GestationalAgeOrigin == 2)
                {
                    gestationalAgeOriginEnum = WingInterfaceLibrary.Enum.GestationalAgeOriginEnum.SuctionEmbryo;
                }
                else if (fisPatientOBScanInfo.GestationalAgeOrigin == 4)
                {
                    gestationalAgeOriginEnum = WingInterfaceLibrary.Enum.GestationalAgeOriginEnum.IVF;
                }
                else if (fisPatientOBScanInfo.GestationalAgeOrigin == 5)
                {
                    gestationalAgeOriginEnum = WingInterfaceLibrary.Enum.GestationalAgeOriginEnum.SelfDefinition;
                }
            }
            

            // Both the raw origin code and the derived enum go into the result. The reverse
            // converter reads back only the raw code.
            return new PatientOBScanInfo()
            {
                FetusNumber = fisPatientOBScanInfo.FetusNumber,
                BBT = fisPatientOBScanInfo.BBT,
                EstimateDueDate = fisPatientOBScanInfo.EstimateDueDate,
                GestationalAge = fisPatientOBScanInfo.GestationalAge,
                GestationalAgeOrigin = fisPatientOBScanInfo.GestationalAgeOrigin,
                GestationalAgeOriginEnum = gestationalAgeOriginEnum,
                AB = fisPatientOBScanInfo.AB,
                Ectopic = fisPatientOBScanInfo.Ectopic,
                Gravida = fisPatientOBScanInfo.Gravida,
                LMP = fisPatientOBScanInfo.LMP,
                Para = fisPatientOBScanInfo.Para,
                LastExamDate = fisPatientOBScanInfo.LastExamDate,
                IVF = fisPatientOBScanInfo.IVF,
                LGA = fisPatientOBScanInfo.LGA,
                OospermForm = fisPatientOBScanInfo.OospermForm,
            };
        }

        /// <summary>
        /// Copies the five gynaecological history fields (AB, Ectopic, Gravida, LMP, Para)
        /// unchanged.
        /// </summary>
        private static PatientGYNScanInfo ConvertFISPatientGYNScanInfoToPatientGYNScanInfo(FISPatientGYNScanInfo fisPatientGYNScanInfo)
        {
            if (fisPatientGYNScanInfo == null)
            {
                return null;
            }
            return new PatientGYNScanInfo()
            {
                AB = fisPatientGYNScanInfo.AB,
                Ectopic = fisPatientGYNScanInfo.Ectopic,
                Gravida = fisPatientGYNScanInfo.Gravida,
                LMP = fisPatientGYNScanInfo.LMP,
                Para = fisPatientGYNScanInfo.Para
            };
        }

        /// <summary>
        /// Copies the PPSA coefficient and PSA value unchanged.
        /// </summary>
        private static PatientURScanInfo ConvertFISPatientURScanInfoToPatientURScanInfo(FISPatientURScanInfo fisPatientURScanInfo)
        {
            if (fisPatientURScanInfo == null)
            {
                return null;
            }
            return new PatientURScanInfo()
            {
                PPSACoefficient = fisPatientURScanInfo.PPSACoefficient,
                PSA = fisPatientURScanInfo.PSA
            };
        }

        /// <summary>
        /// Species is written twice: as the FIS enum's name through ToString, and as the Wing enum
        /// through a numeric cast. Both enums need matching numbering for SpeciesEnum to agree with
        /// the name stored in Species.
        /// </summary>
        private static AnimalDetail ConvertFISAnimalDetailToAnimalDetail(FISAnimalDetail fisAnimalDetail)
        {
            if (fisAnimalDetail == null)
            {
                return null;
            }

            return new AnimalDetail()
            {
                Species = fisAnimalDetail.Species == null ? null : fisAnimalDetail.Species.ToString(),
                SpeciesEnum = fisAnimalDetail.Species == null ? default(WingInterfaceLibrary.Enum.AnimalSpeciesEnum?) : (WingInterfaceLibrary.Enum.AnimalSpeciesEnum)fisAnimalDetail.Species,
                Owner = fisAnimalDetail.Owner,
                Breed = fisAnimalDetail.Breed
            };
        }

        /// <summary>
        /// Reverse of ConvertFISPatientScanInfoToPatientScanInfo. The exam-info converter also
        /// calls it, and that converter supplies patient data for consultations.
        /// </summary>
        internal static FISPatientScanInfo ConvertPatientScanInfoToFISPatientScanInfo(PatientScanInfo patientScanInfo)
        {
            if (patientScanInfo == null)
            {
                return null;
            }
            // AgeUnit goes back by a numeric enum cast, with the same numbering rule as the
            // forward direction.
            var fisPatientScanInfo = new FISPatientScanInfo
            {
                PatientId = patientScanInfo.PatientId,
                FirstName = patientScanInfo.FirstName,
                LastName = patientScanInfo.LastName,
                Phone = patientScanInfo.Phone,
                IdentityCard = patientScanInfo.IdentityCard,
                InsuranceCode = patientScanInfo.InsuranceCode,
                Birthday = patientScanInfo.Birthday,
                IsMale = patientScanInfo.IsMale,
                Height = patientScanInfo.Height,
                Weight = patientScanInfo.Weight,
                CreateTime = patientScanInfo.CreateTime,
                Age = patientScanInfo.Age,
                AgeUnit = patientScanInfo.AgeUnit == null ? default(FISAgeUnit?) : (FISAgeUnit)patientScanInfo.AgeUnit,
                AgeYears = patientScanInfo.AgeYears,
                AgeMonths = patientScanInfo.AgeMonths,
                AgeWeeks = patientScanInfo.AgeWeeks,
                AgeDays = patientScanInfo.AgeDays,
                Operator = patientScanInfo.Operator,
                AttendingDoctor = patientScanInfo.AttendingDoctor,
                RefDr = patientScanInfo.RefDr,
                PatientObInfo = ConvertPatientObInfoToFISPatientObInfo(patientScanInfo.PatientObInfo),
                PatientGynInfo = ConvertPatientGYNScanInfoToFISPatientGYNScanInfo(patientScanInfo.PatientGynInfo),
                PatientUrInfo = ConvertPatientURScanInfoToFISPatientURScanInfo(patientScanInfo.PatientUrInfo),
                PatientHeartInfo = ConvertPatientHeartInfoToFISPatientHeartInfo(patientScanInfo.PatientHeartInfo),
                AnimalDetail = ConvertAnimalDetailToFISAnimalDetail(patientScanInfo.AnimalDetail),
                ExamTime = patientScanInfo.ExamTime
            };
            return fisPatientScanInfo;
        }

        /// <summary>
        /// Copies the OB fields back to FIS. Only the raw GestationalAgeOrigin code is read; the
        /// typed enum on the source is ignored.
        /// </summary>
        private static FISPatientOBScanInfo ConvertPatientObInfoToFISPatientObInfo(PatientOBScanInfo patientObInfo)
        {
            if (patientObInfo == null)
            {
                return null;
            }
            return new FISPatientOBScanInfo()
            {
                FetusNumber = patientObInfo.FetusNumber,
                BBT = patientObInfo.BBT,
                EstimateDueDate = patientObInfo.EstimateDueDate,
                GestationalAge = patientObInfo.GestationalAge,
                GestationalAgeOrigin = patientObInfo.GestationalAgeOrigin,
                AB = patientObInfo.AB,
                Ectopic = patientObInfo.Ectopic,
                Gravida = patientObInfo.Gravida,
                LMP = patientObInfo.LMP,
                Para = patientObInfo.Para,
                LastExamDate = patientObInfo.LastExamDate,
                IVF = patientObInfo.IVF,
                LGA = patientObInfo.LGA,
                OospermForm = patientObInfo.OospermForm
            };
        }

        /// <summary>
        /// Copies the five gynaecological history fields back unchanged.
        /// </summary>
        private static FISPatientGYNScanInfo ConvertPatientGYNScanInfoToFISPatientGYNScanInfo(PatientGYNScanInfo patientGynInfo)
        {
            if (patientGynInfo == null)
            {
                return null;
            }
            return new FISPatientGYNScanInfo()
            {
                AB = patientGynInfo.AB,
                Ectopic = patientGynInfo.Ectopic,
                Gravida = patientGynInfo.Gravida,
                LMP = patientGynInfo.LMP,
                Para = patientGynInfo.Para
            };
        }

        /// <summary>
        /// Copies the PPSA coefficient and PSA back unchanged.
        /// </summary>
        private static FISPatientURScanInfo ConvertPatientURScanInfoToFISPatientURScanInfo(PatientURScanInfo patientUrInfo)
        {
            if (patientUrInfo == null)
            {
                return null;
            }
            return new FISPatientURScanInfo()
            {
                PPSACoefficient = patientUrInfo.PPSACoefficient,
                PSA = patientUrInfo.PSA
            };
        }

        /// <summary>
        /// Copies HighPR, LowPR and HR back unchanged.
        /// </summary>
        private static FISPatientHeartInfo ConvertPatientHeartInfoToFISPatientHeartInfo(PatientHeartInfo patientHeartInfo)
        {
            if (patientHeartInfo == null)
            {
                return null;
            }
            return new FISPatientHeartInfo()
            {
                HighPR = patientHeartInfo.HighPR,
                LowPR = patientHeartInfo.LowPR,
                HR = patientHeartInfo.HR
            };
        }

        /// <summary>
        /// The FIS Species comes only from SpeciesEnum by numeric cast. The string Species on the
        /// source is not read.
        /// </summary>
        private static FISAnimalDetail ConvertAnimalDetailToFISAnimalDetail(AnimalDetail animalDetail)
        {
            if (animalDetail == null)
            {
                return null;
            }

            return new FISAnimalDetail()
            {
                Species = animalDetail.SpeciesEnum == null ? default(FISAnimalSpecies?) : (FISAnimalSpecies)animalDetail.SpeciesEnum,
                Owner = animalDetail.Owner,
                Breed = animalDetail.Breed
            };
        }

        /// <summary>
        /// Converts measurement results to the DTO tree, where results hold fetus nodes and fetus
        /// nodes hold child nodes.
        /// </summary>
        internal static WingInterfaceLibrary.DTO.Measure.MeasuredResultsDTO ConvertFISMeasuredResultsToMeasuredResultsDTO(FISMeasuredResults fisMeasuredResults)
        {
            if (fisMeasuredResults == null)
            {
                return null;
            }

            // A null node list keeps FetusNodes null in the DTO, which is distinct from an empty
            // list. A non-null list is rebuilt with null nodes dropped, so [n1, null, n2] gives
            // two DTO nodes.
            if (fisMeasuredResults.FetusNodes == null)
            {
                return new WingInterfaceLibrary.DTO.Measure.MeasuredResultsDTO()
                {
                    Version = fisMeasuredResults.Version,
                    FetusNodes = null
                };
            }

            var fetusNodes = new List<WingInterfaceLibrary.DTO.Measure.FetusNodeDTO>();
            foreach (FISFetusNode item in fisMeasuredResults.FetusNodes)
            {
                WingInterfaceLibrary.DTO.Measure.FetusNodeDTO dto = ConvertFISFetusNodeToFetusNodeDTO(item);
                if (dto != null)
                {
                    fetusNodes.Add(dto);
                }
            }
            return new WingInterfaceLibrary.DTO.Measure.MeasuredResultsDTO()
            {
                Version = fisMeasuredResults.Version,
                FetusNodes = fetusNodes
            };
        }

        /// <summary>
        /// Converts one fetus node with its type name and fetus index. Its children follow the same
        /// rule: a null list stays null and null entries are dropped.
        /// </summary>
        private static WingInterfaceLibrary.DTO.Measure.FetusNodeDTO ConvertFISFetusNodeToFetusNodeDTO(FISFetusNode fisFetusNode)
        {
            if (fisFetusNode == null)
            {
                return null;
            }

            if (fisFetusNode.Children == null)
            {
                return new WingInterfaceLibrary.DTO.Measure.FetusNodeDTO()
                {
                    TypeName = fisFetusNode.TypeName,
                    FetusIndex = fisFetusNode.FetusIndex,
                    Children = null
                };
            }
            var children = new List<WingInterfaceLibrary.DTO.Measure.ChildrenFetusNodeDTO>();
            foreach (FISChildrenFetusNode item in fisFetusNode.Children)
            {
                WingInterfaceLibrary.DTO.Measure.ChildrenFetusNodeDTO dto = ConvertFISChildrenFetusNodeToChildrenFetusNodeDTO(item);
                if (dto != null)
                {
                    children.Add(dto);
                }
            }
            return new WingInterfaceLibrary.DTO.Measure.FetusNodeDTO()
            {
                TypeName = fisFetusNode.TypeName,
                FetusIndex = fisFetusNode.FetusIndex,
                Children = children
            };
        }

        /// <summary>
        /// Leaf of the measure tree: copies the names, folder details, mode, application id and
        /// application. Its own Children is assigned unchanged rather than converted.
        /// </summary>
        private static WingInterfaceLibrary.DTO.Measure.ChildrenFetusNodeDTO ConvertFISChildrenFetusNodeToChildrenFetusNodeDTO(FISChildrenFetusNode fisChildrenFetusNode)
        {
            if (fisChildrenFetusNode == null)
            {
                return null;
            }
            return new WingInterfaceLibrary.DTO.Measure.ChildrenFetusNodeDTO()
            {
                TypeName = fisChildrenFetusNode.TypeName,
                FolderName = fisChildrenFetusNode.FolderName,
                FolderDescription = fisChildrenFetusNode.FolderDescription,
                ModeName = fisChildrenFetusNode.ModeName,
                ApplicationId = fisChildrenFetusNode.ApplicationId,
                Application = fisChildrenFetusNode.Application,
                Children = fisChildrenFetusNode.Children
            };
        }

        /// <summary>
        /// Wraps the converted visual in a ScanImageDTO. Below it the tree runs Visual, VisualKey,
        /// VisualArea, BaseArea and Adorner, down to the top-left point.
        /// </summary>
        internal static WingInterfaceLibrary.DTO.Comment.ScanImageDTO ConvertFISCommentResultsToScanImageDTO(FISCommentResults fisCommentResult)
        {
            if (fisCommentResult == null)
            {
                return null;
            }

            var visual = ConvertFISVisualToVisualDTO(fisCommentResult.Visual);
            return new WingInterfaceLibrary.DTO.Comment.ScanImageDTO()
            {
                Visual = visual,
            };
        }

        /// <summary>
        /// A visual with null Children keeps null. Otherwise null keys are dropped and the order of
        /// the rest is kept.
        /// </summary>
        private static WingInterfaceLibrary.DTO.Comment.VisualDTO ConvertFISVisualToVisualDTO(FISVisual fisVisual)
        {
            if (fisVisual == null)
            {
                return null;
            }

            if (fisVisual.Children == null)
            {
                return new WingInterfaceLibrary.DTO.Comment.VisualDTO()
                {
                    Children = null
                };
            }

            var visualKeys = new List<WingInterfaceLibrary.DTO.Comment.VisualKeyDTO>();
            foreach (FISVisualKey item in fisVisual.Children)
            {
                WingInterfaceLibrary.DTO.Comment.VisualKeyDTO vk = ConvertFISVisualKeyToVisualKeyDTO(item);
                if (vk != null)
                {
                    visualKeys.Add(vk);
                }
            }
            return new WingInterfaceLibrary.DTO.Comment.VisualDTO()
            {
                Children = visualKeys,
            };
        }

        /// <summary>
        /// Carries the key's type name and its converted area. A null area stays null.
        /// </summary>
        private static WingInterfaceLibrary.DTO.Comment.VisualKeyDTO ConvertFISVisualKeyToVisualKeyDTO(FISVisualKey fisVisualKey)
        {
            if (fisVisualKey == null)
            {
                return null;
            }
            WingInterfaceLibrary.DTO.Comment.VisualAreaDTO visualArea = ConvertFISVisualAreaToVisualAreaDTO(fisVisualKey.VisualArea);
            return new WingInterfaceLibrary.DTO.Comment.VisualKeyDTO()
            {
                VisualKeyTypeName = fisVisualKey.VisualKeyTypeName,
                VisualArea = visualArea
            };
        }

        /// <summary>
        /// An area with null Children keeps null. Otherwise each base area is converted in order
        /// and null results are left out.
        /// </summary>
        private static WingInterfaceLibrary.DTO.Comment.VisualAreaDTO ConvertFISVisualAreaToVisualAreaDTO(FISVisualArea fisVisualArea)
        {
            if (fisVisualArea == null)
            {
                return null;
            }

            if (fisVisualArea.Children == null)
            {
                return new WingInterfaceLibrary.DTO.Comment.VisualAreaDTO()
                {
                    Children = null
                };
            }

            var bitchildren = new List<WingInterfaceLibrary.DTO.Comment.BaseAreaDTO>();
            foreach (FISBaseArea item in fisVisualArea.Children)
            {
                var bitchild = ConvertFISVisualAreaToBaseAreaDTO(item);
                if (bitchild != null)
                {
                    bitchildren.Add(bitchild);
                }
            }
            return new WingInterfaceLibrary.DTO.Comment.VisualAreaDTO()
            {
                Children = bitchildren,
            };
        }

        /// <summary>
        /// Each base area keeps its type name. The adorner list follows the same rule as the rest
        /// of this tree: a null list stays null and null entries are dropped.
        /// </summary>
        private static WingInterfaceLibrary.DTO.Comment.BaseAreaDTO ConvertFISVisualAreaToBaseAreaDTO(FISBaseArea fisBaseArea)
        {
            if (fisBaseArea == null)
            {
                return null;
            }

            if (fisBaseArea.Adorner == null)
            {
                return new WingInterfaceLibrary.DTO.Comment.BaseAreaDTO()
                {
                    VisualAreaTypeName = fisBaseArea.VisualAreaTypeName,
                    Adorner = null
                };
            }

            var adorners = new List<WingInterfaceLibrary.DTO.Comment.AdornerDTO>();
            foreach (FISAdorner item in fisBaseArea.Adorner)
            {
                WingInterfaceLibrary.DTO.Comment.AdornerDTO ad = ConvertFISAdornerToAdornerDTO(item);
                if (ad != null)
                {
                    adorners.Add(ad);
                }
            }
            return new WingInterfaceLibrary.DTO.Comment.BaseAreaDTO()
            {
                VisualAreaTypeName = fisBaseArea.VisualAreaTypeName,
                Adorner = adorners
            };
        }

        /// <summary>
        /// Copies the adorner's type name and content, and converts its top-left corner into the
        /// PointDTO type that the measurement DTOs also use.
        /// </summary>
        private static WingInterfaceLibrary.DTO.Comment.AdornerDTO ConvertFISAdornerToAdornerDTO(FISAdorner fisAdorner)
        {
            if (fisAdorner == null)
            {
                return null;
            }

            WingInterfaceLibrary.DTO.Measure.PointDTO topLeft = ConvertFISPointToPointDTO(fisAdorner.TopLeft);
            return new WingInterfaceLibrary.DTO.Comment.AdornerDTO()
            {
                AdornerTypeName = fisAdorner.AdornerTypeName,
                TopLeft = topLeft,
                Content = fisAdorner.Content
            };
        }

        /// <summary>
        /// Copies the lower-case x and y coordinates unchanged.
        /// </summary>
        private static WingInterfaceLibrary.DTO.Measure.PointDTO ConvertFISPointToPointDTO(FISPoint topLeft)
        {
            if (topLeft == null)
            {
                return null;
            }
            return new WingInterfaceLibrary.DTO.Measure.PointDTO()
            {
                x = topLeft.x,
                y = topLeft.y
            };
        }

        /// <summary>
        /// Passes the exam and patient ids on the ultrasound machine, then those on the server, by
        /// position. ConvertExamPairInfoToFISExamPairInfo uses the same order.
        /// </summary>
        internal static Alsaren.vCloud.Common.FIS.Remedicals.ExamPairInfo ConvertFISExamPairInfoToExamPairInfo(FISExamPairInfo fisExamPairInfo)
        {
            if (fisExamPairInfo == null)
            {
                return null;
            }
            return new Alsaren.vCloud.Common.FIS.Remedicals.ExamPairInfo(fisExamPairInfo.ExamIdInUSMachine, fisExamPairInfo.PatientIdInUSMachine, fisExamPairInfo.ExamIdInServer, fisExamPairInfo.PatientIdInServer);

        }
        /// <summary>
        /// Passes the patient id on the ultrasound machine first, then the server's, to the service
        /// constructor.
        /// </summary>
        internal static Alsaren.vCloud.Common.FIS.Remedicals.PatientPairInfo ConvertFISPatientPairInfoToPatientPairInfo(this FISPatientPairInfo fisPatientPairInfo)
        {
            if (fisPatientPairInfo == null)
            {
                return null;
            }
            return new Alsaren.vCloud.Common.FIS.Remedicals.PatientPairInfo(fisPatientPairInfo.PatientIdInUSMachine, fisPatientPairInfo.PatientIdInServer);
        }

        /// <summary>
        /// Builds the FIS exam info from converted patient scan data, converted exam pair ids and
        /// the record status, which is copied as is. Consultation info and live-consultation
        /// results reuse it for their patient data.
        /// </summary>
        internal static FISvCloudExamInfo ConvertvCloudExamInfoToFISvCloudExamInfo(this vCloudExamInfo vCloudExam)
        {
            if (vCloudExam == null)
            {
                return null;
            }
            var patientScan = ConvertPatientScanInfoToFISPatientScanInfo(vCloudExam.PatientScanInfo);
            var pairInfo = ConvertExamPairInfoToFISExamPairInfo(vCloudExam.ExamPairInfo);
            var recordStatus = vCloudExam.RecordStatus;
            return new FISvCloudExamInfo(patientScan, pairInfo, recordStatus);
        }

        /// <summary>
        /// Same four-id argument order as ConvertFISExamPairInfoToExamPairInfo: machine exam,
        /// machine patient, server exam, server patient.
        /// </summary>
        private static FISExamPairInfo ConvertExamPairInfoToFISExamPairInfo(Alsaren.vCloud.Common.FIS.Remedicals.ExamPairInfo examPairInfo)
        {
            if (examPairInfo == null)
            {
                return null;
            }
            return new FISExamPairInfo(examPairInfo.ExamIdInUSMachine, examPairInfo.PatientIdInUSMachine, examPairInfo.ExamIdInServer, examPairInfo.PatientIdInServer);
        }

        /// <summary>
        /// Passes the report images and the share URL to the FIS constructor in that order.
        /// </summary>
        internal static FISReportImageInfo ConvertReportImageInfoToFISReportImageInfo(Alsaren.vCloud.Common.FIS.Remedicals.ReportImageInfo reportImageInfo)
        {
            if (reportImageInfo == null)
            {
                return null;
            }
            return new FISReportImageInfo(reportImageInfo.ReportImages, reportImageInfo.ShareUrl);
        }

        /// <summary>
        /// Converts the FIS report descriptor for the service. It passes patient, exam and report
        /// ids, the PDF and JSON paths, organ, report type, language code and the converted patient
        /// info to the constructor in that order.
        /// </summary>
        internal static Alsaren.vCloud.Common.FIS.Remedicals.ReportInfoDTO ConvertFISReportInfoDTOToReportInfoDTO(FISReportInfoDTO reportInfoDTO)
        {
            if (reportInfoDTO == null)
            {
                return null;
            }
            var patientInfo = ConvertFISPatientScanInfoToPatientScanInfo(reportInfoDTO.PatientInfo);
            return new Alsaren.vCloud.Common.FIS.Remedicals.ReportInfoDTO(reportInfoDTO.PatientId, reportInfoDTO.ExamId, reportInfoDTO.ReportId, reportInfoDTO.PdfFilePath, reportInfoDTO.JsonFilePath, reportInfoDTO.Organ, reportInfoDTO.ReportType, reportInfoDTO.LanguageCode, patientInfo);
        }
        #endregion

        #region Test
        /// <summary>
        /// Unlike most converters here, this one has no null check, so e must be non-null. The test
        /// item id, status, error message and message parameter go by position to the FIS
        /// constructor.
        /// </summary>
        internal static FISVCloudServiceTestResult ConvertToFISVCloudServiceTestResult(VCloudServiceTestResult e)
        {
            return new FISVCloudServiceTestResult(e.TestItemId, e.Status, e.ErrorMessage, e.MessageParam);
        }
        #endregion

        #region Vid 
        /// <summary>
        /// Builds the FIS view of Vid image data from its header: version, image count, converted
        /// probe, image format and extended data, plus the caller's id and operation mode.
        /// alsarenImageData must be non-null.
        /// </summary>
        internal static FISAlsarenImageData ConvertAlsarenImageDataToFISAlsarenImageData(AlsarenImageData alsarenImageData, FISOperationMode fisOperationMode, string id, IVidService vidService)
        {
            var version = alsarenImageData.Version;
            var imageCount = alsarenImageData.ImageCount;
            var fisProbe = ConvertAlsarenProbeToFISAlsarenProbe(alsarenImageData.Probe);
            var fisVidImageFormat = alsarenImageData.ImageFormat;
            var extendedData = alsarenImageData.ExtendedData;
            // Both branches create the same object. The Vid service is attached with SetVidService
            // only when one is supplied, so a null service gives an object without one.
            if (vidService == null)
            {
                return new FISAlsarenImageData(id, version, imageCount, fisProbe, fisVidImageFormat, extendedData, fisOperationMode);
            }
            var fisData = new FISAlsarenImageData(id, version, imageCount, fisProbe, fisVidImageFormat, extendedData, fisOperationMode);
            fisData.SetVidService(vidService);
            return fisData;
        }

        /// <summary>
        /// Builds the camera extended-data view from the image count, the caller's id and the
        /// operation mode. As with image data, the Vid service is attached only when present, and
        /// the source must be non-null.
        /// </summary>
        internal static FISAlsarenCameraExtendedData ConvertAlsarenCameraExtendedDataToFISAlsarenCameraExtendedData(AlsarenCameraExtendedData alsarenCameraExtendedData, FISOperationMode operationMode, string id, IVidService vidService)
        {
            var imageCount = alsarenCameraExtendedData.ImageCount;
            if (vidService == null)
            {
                return new FISAlsarenCameraExtendedData(id, imageCount, operationMode);
            }
            var extendedData = new FISAlsarenCameraExtendedData(id, imageCount, operationMode);
            extendedData.SetVidService(vidService);
            return extendedData;
        }

        /// <summary>
        /// Converts an FIS image back to a Vid2 image. Index, size and image data go to the
        /// constructor, then each visual is appended in order. A null visual converts to null and
        /// is still added.
        /// </summary>
        internal static AlsarenImage ConvertFISAlsarenImageToAlsarenImage(FISAlsarenImage fisAlsarenImage)
        {
            if (fisAlsarenImage == null)
            {
                return null;
            }
            var alsarenImage = new AlsarenImage(fisAlsarenImage.Index, fisAlsarenImage.Width, fisAlsarenImage.Height, fisAlsarenImage.ImageData);
            foreach (var item in fisAlsarenImage.Visuals)
            {
                var visual = ConvertFISAlsarenVisualToAlsarenVisual(item);
                alsarenImage.Visuals.Add(visual);
            }
            return alsarenImage;
        }

        /// <summary>
        /// Chooses the Vid2 visual subclass from the runtime type. 2D visuals get their logical and
        /// physical coordinates, 3D visuals get their tissue areas, and anything else becomes a
        /// plain AlsarenVisual. The shared display fields and modes are then copied for every kind.
        /// </summary>
        private static Alsaren.vCloud.Common.Vid2.Visuals.AlsarenVisual ConvertFISAlsarenVisualToAlsarenVisual(FISAlsarenVisual visual)
        {
            if (visual == null)
            {
                return null;
            }
            Alsaren.vCloud.Common.Vid2.Visuals.AlsarenVisual alsarenResult = null;
            if (visual is FISAlsaren2DVisual)
            {
                var fisV2D = visual as FISAlsaren2DVisual;
                var alsarenV2D = new Alsaren.vCloud.Common.Vid2.Visuals.Alsaren2DVisual();
                foreach (var item in fisV2D.LogicalCoordinates)
                {
                    var type = item.Key;
                    var logicalCoordinate = ConvertFISAlsarenLogicalCoordinateToAlsarenLogicalCoordinate(item.Value);
                    alsarenV2D.LogicalCoordinates.Add(type, logicalCoordinate);
                }
                // A physical coordinate with no Vid2 counterpart (None, Normal or a mismatched
                // runtime type) converts to null and is still added under its key, so the result
                // can hold null values.
                foreach (var item in fisV2D.PhysicalCoordinates)
                {
                    var type = item.Key;
                    var physicalCoordinate = ConvertFISAlsarenPhysicalCoordinateToAlsarenPhysicalCoordinate(item.Value);
                    alsarenV2D.PhysicalCoordinates.Add(type, physicalCoordinate);
                }
                alsarenResult = alsarenV2D;
            }
            else if (visual is FISAlsaren3DVisual)
            {
                var fisV3D = visual as FISAlsaren3DVisual;
                var alsarenV3D = new Alsaren.vCloud.Common.Vid2.Visuals.Alsaren3DVisual();
                // Each tissue area is rebuilt from its converted bounds, its centimetres-per-pixel
                // scale, its converted global offset and its indicator, passed in that order.
                foreach (var item in fisV3D.Tissue3DAreas)
                {
                    var rect = ConvertFISAlsarenRectToAlsarenRect(item.Bounds);
                    var cmPerPixel = item.CmPerPixel;
                    var globalOffset = ConvertFISAlsarenPointToAlsarenPoint(item.GlobalOffset);
                    var areaIndicator = item.Indicator;
                    alsarenV3D.Tissue3DAreas.Add(new Alsaren.vCloud.Common.Vid2.Visuals.AlsarenTissue3DArea(rect, cmPerPixel, globalOffset, areaIndicator));
                }
                alsarenResult = alsarenV3D;
            }
            else
            {
                alsarenResult = new Alsaren.vCloud.Common.Vid2.Visuals.AlsarenVisual();
            }
            // The shared fields are set after the subclass branch because only then does
            // alsarenResult refer to the chosen object.
            alsarenResult.DisplayMode = visual.DisplayMode;
            alsarenResult.Indicator = visual.Indicator;
            alsarenResult.ActiveModeType = visual.ActiveModeType;
            // Modes are rebuilt as (name, display name, type) and appended in source order to the
            // result's own Modes collection.
            foreach (var item in visual.Modes)
            {
                var name = item.Name;
                var displayName = item.DisplayName;
                var alsarenModeType = item.Type;
                alsarenResult.Modes.Add(new Alsaren.vCloud.Common.Vid2.Visuals.AlsarenMode(name, displayName, alsarenModeType));
            }
            return alsarenResult;
        }

        /// <summary>
        /// Rebuilds a Vid2 image from the transport form plus its pixel bytes, which travel
        /// separately. The transport image carries only the byte count; see
        /// ConvertAlsarenImageToTransAlsarenImage.
        /// </summary>
        internal static AlsarenImage ConvertTransAlsarenImageToAlsarenImage(TransAlsarenImage transAlsarenImage, byte[] imageData)
        {
            if (transAlsarenImage == null)
            {
                return null;
            }
            var alsarenImage = new AlsarenImage(transAlsarenImage.Index, transAlsarenImage.Width, transAlsarenImage.Height, imageData);
            // The three transport lists are appended in a fixed order: plain visuals first, then
            // 2D, then 3D. The original interleaving is therefore not restored, so [3D, plain, 2D]
            // comes back as [plain, 2D, 3D].
            foreach (var item in transAlsarenImage.Visuals)
            {
                var visual = ConvertTransAlsarenVisualToAlsarenVisual(item);
                alsarenImage.Visuals.Add(visual);
            }
            foreach (var item in transAlsarenImage.V2DVisuals)
            {
                var visual = ConvertTransAlsarenVisualToAlsarenVisual(item);
                alsarenImage.Visuals.Add(visual);
            }
            foreach (var item in transAlsarenImage.V3DVisuals)
            {
                var visual = ConvertTransAlsarenVisualToAlsarenVisual(item);
                alsarenImage.Visuals.Add(visual);
            }
            return alsarenImage;
        }
        /// <summary>
        /// Same shape as the FIS visual converter, except that the transport 2D visual stores its
        /// physical coordinates in eight typed dictionaries. They are merged back here into the
        /// single PhysicalCoordinates dictionary.
        /// </summary>
        private static Alsaren.vCloud.Common.Vid2.Visuals.AlsarenVisual ConvertTransAlsarenVisualToAlsarenVisual(TransAlsarenVisual transAlsarenVisual)
        {
            if (transAlsarenVisual == null)
            {
                return null;
            }
            Alsaren.vCloud.Common.Vid2.Visuals.AlsarenVisual alsarenResult = null;
            if (transAlsarenVisual is TransAlsaren2DVisual)
            {
                var fisV2D = transAlsarenVisual as TransAlsaren2DVisual;
                var alsarenV2D = new Alsaren.vCloud.Common.Vid2.Visuals.Alsaren2DVisual();
                foreach (var item in fisV2D.LogicalCoordinates)
                {
                    var type = item.Key;
                    var logicalCoordinate = ConvertFISAlsarenLogicalCoordinateToAlsarenLogicalCoordinate(item.Value);
                    alsarenV2D.LogicalCoordinates.Add(type, logicalCoordinate);
                }
                // Entries from several typed dictionaries are added into one.
                // ConvertAlsarenVisualToTransAlsarenVisual filled them by splitting one source
                // dictionary, so each key appears in only one of them. A repeated key would make
                // Dictionary.Add throw.
                foreach (var item in fisV2D.ConvexTissuePhysicalCoordinates)
                {
                    var type = item.Key;
                    var physicalCoordinate = ConvertFISAlsarenPhysicalCoordinateToAlsarenPhysicalCoordinate(item.Value);
                    alsarenV2D.PhysicalCoordinates.Add(type, physicalCoordinate);
                }
                foreach (var item in fisV2D.AlsarenLinearTissuePhysicalCoordinates)
                {
                    var type = item.Key;
                    var physicalCoordinate = ConvertFISAlsarenPhysicalCoordinateToAlsarenPhysicalCoordinate(item.Value);
                    alsarenV2D.PhysicalCoordinates.Add(type, physicalCoordinate);
                }
                foreach (var item in fisV2D.AlsarenConvexTVTissuePhysicalCoordinates)
                {
                    var type = item.Key;
                    var physicalCoordinate = ConvertFISAlsarenPhysicalCoordinateToAlsarenPhysicalCoordinate(item.Value);
                    alsarenV2D.PhysicalCoordinates.Add(type, physicalCoordinate);
                }
                foreach (var item in fisV2D.AlsarenLinearTVTissuePhysicalCoordinates)
                {
                    var type = item.Key;
                    var physicalCoordinate = ConvertFISAlsarenPhysicalCoordinateToAlsarenPhysicalCoordinate(item.Value);
                    alsarenV2D.PhysicalCoordinates.Add(type, physicalCoordinate);
                }
                foreach (var item in fisV2D.AlsarenDopplerPhysicalCoordinates)
                {
                    var type = item.Key;
                    var physicalCoordinate = ConvertFISAlsarenPhysicalCoordinateToAlsarenPhysicalCoordinate(item.Value);
                    alsarenV2D.PhysicalCoordinates.Add(type, physicalCoordinate);
                }
                foreach (var item in fisV2D.AlsarenTissueTimeMotionPhysicalCoordinates)
                {
                    var type = item.Key;
                    var physicalCoordinate = ConvertFISAlsarenPhysicalCoordinateToAlsarenPhysicalCoordinate(item.Value);
                    alsarenV2D.PhysicalCoordinates.Add(type, physicalCoordinate);
                }
                foreach (var item in fisV2D.AlsarenMAMPhysicalCoordinates)
                {
                    var type = item.Key;
                    var physicalCoordinate = ConvertFISAlsarenPhysicalCoordinateToAlsarenPhysicalCoordinate(item.Value);
                    alsarenV2D.PhysicalCoordinates.Add(type, physicalCoordinate);
                }
                foreach (var item in fisV2D.AlsarenPWVPhysicalCoordinates)
                {
                    var type = item.Key;
                    var physicalCoordinate = ConvertFISAlsarenPhysicalCoordinateToAlsarenPhysicalCoordinate(item.Value);
                    alsarenV2D.PhysicalCoordinates.Add(type, physicalCoordinate);
                }
                alsarenResult = alsarenV2D;
            }
            else if (transAlsarenVisual is TransAlsaren3DVisual)
            {
                var fisV3D = transAlsarenVisual as TransAlsaren3DVisual;
                var alsarenV3D = new Alsaren.vCloud.Common.Vid2.Visuals.Alsaren3DVisual();
                // Rebuilds each transported tissue area from its bounds, scale, offset and
                // indicator, in the same order as the FIS path.
                foreach (var item in fisV3D.Tissue3DAreas)
                {
                    var rect = ConvertFISAlsarenRectToAlsarenRect(item.Bounds);
                    var cmPerPixel = item.CmPerPixel;
                    var globalOffset = ConvertFISAlsarenPointToAlsarenPoint(item.GlobalOffset);
                    var areaIndicator = item.Indicator;
                    alsarenV3D.Tissue3DAreas.Add(new Alsaren.vCloud.Common.Vid2.Visuals.AlsarenTissue3DArea(rect, cmPerPixel, globalOffset, areaIndicator));
                }
                alsarenResult = alsarenV3D;
            }
            else
            {
                alsarenResult = new Alsaren.vCloud.Common.Vid2.Visuals.AlsarenVisual();
            }
            // The display fields and modes are copied for every kind, after the subclass branch
            // has chosen the object.
            alsarenResult.DisplayMode = transAlsarenVisual.DisplayMode;
            alsarenResult.Indicator = transAlsarenVisual.Indicator;
            alsarenResult.ActiveModeType = transAlsarenVisual.ActiveModeType;
            foreach (var item in transAlsarenVisual.Modes)
            {
                var name = item.Name;
                var displayName = item.DisplayName;
                var alsarenModeType = item.Type;
                alsarenResult.Modes.Add(new Alsaren.vCloud.Common.Vid2.Visuals.AlsarenMode(name, displayName, alsarenModeType));
            }
            return alsarenResult;
        }

        /// <summary>
        /// Maps each FIS physical coordinate to its Vid2 class from the Type tag, then checks the
        /// runtime type with as. Convex and linear tissue, their TV variants, Doppler, motion-mode
        /// tissue, MAM and PWV are mapped. None and Normal give null.
        /// </summary>
        private static Alsaren.vCloud.Common.Vid2.Visuals.AlsarenPhysicalCoordinate ConvertFISAlsarenPhysicalCoordinateToAlsarenPhysicalCoordinate(FISAlsarenPhysicalCoordinate fisAlsarenPhysicalCoordinate)
        {
            if (fisAlsarenPhysicalCoordinate == null)
            {
                return null;
            }
            switch (fisAlsarenPhysicalCoordinate.Type)
            {
                case FISPhysicalCoordinateType.None:
                    return null;
                case FISPhysicalCoordinateType.Normal:
                    return null;
                case FISPhysicalCoordinateType.ConvexTissue:
                    // If the tag says ConvexTissue but the object is some other class, the as-cast
                    // gives null, the case breaks and the method ends with null. The tag and the
                    // class must agree for a value to come through.
                    var convex = fisAlsarenPhysicalCoordinate as FISAlsarenConvexTissuePhysicalCoordinate;
                    if (convex != null)
                    {
                        var depthEnd = convex.DepthEnd;
                        var depthStart = convex.DepthStart;
                        var width = convex.Width;
                        var beamPosition = convex.BeamPosition;
                        var zeroRadius = convex.ZeroRadius;
                        // The constructor order is depth end, depth start, width, beam position,
                        // zero radius, so depth end comes before depth start.
                        return new Alsaren.vCloud.Common.Vid2.Visuals.AlsarenConvexTissuePhysicalCoordinate(depthEnd, depthStart, width, beamPosition, zeroRadius);
                    }
                    break;
                case FISPhysicalCoordinateType.LinearTissue:
                    var linear = fisAlsarenPhysicalCoordinate as FISAlsarenLinearTissuePhysicalCoordinate;
                    if (linear != null)
                    {
                        var depthEnd = linear.DepthEnd;
                        var depthStart = linear.DepthStart;
                        var width = linear.Width;
                        var beamPosition = linear.BeamPosition;
                        var steer = linear.Steer;
                        // Linear tissue passes steer in the slot where convex passes zero radius.
                        return new Alsaren.vCloud.Common.Vid2.Visuals.AlsarenLinearTissuePhysicalCoordinate(depthEnd, depthStart, width, beamPosition, steer);
                    }
                    break;
                case FISPhysicalCoordinateType.ConvexTVTissue:
                    var convexTv = fisAlsarenPhysicalCoordinate as FISAlsarenConvexTVTissuePhysicalCoordinate;
                    if (convexTv != null)
                    {
                        var depthEnd = convexTv.DepthEnd;
                        var depthStart = convexTv.DepthStart;
                        var width = convexTv.Width;
                        var beamPosition = convexTv.BeamPosition;
                        var zeroRadius = convexTv.ZeroRadius;
                        var originalZeroRadius = convexTv.OriginalZeroRadius;
                        var originalRocx = convexTv.OriginalRocx;
                        // The convex TV variant adds the original zero radius and original Rocx
                        // after the five convex fields.
                        return new Alsaren.vCloud.Common.Vid2.Visuals.AlsarenConvexTVTissuePhysicalCoordinate(depthEnd, depthStart, width, beamPosition, zeroRadius, originalZeroRadius, originalRocx);
                    }
                    break;
                case FISPhysicalCoordinateType.LinearTVTissue:
                    var linearTv = fisAlsarenPhysicalCoordinate as FISAlsarenLinearTVTissuePhysicalCoordinate;
                    if (linearTv != null)
                    {
                        var depthEnd = linearTv.DepthEnd;
                        var depthStart = linearTv.DepthStart;
                        var width = linearTv.Width;
                        var beamPosition = linearTv.BeamPosition;
                        var zeroRadius = linearTv.ZeroRadius;
                        // The linear TV variant uses the convex layout with zero radius, not the
                        // linear layout with steer.
                        return new Alsaren.vCloud.Common.Vid2.Visuals.AlsarenLinearTVTissuePhysicalCoordinate(depthEnd, depthStart, width, beamPosition, zeroRadius);
                    }
                    break;
                case FISPhysicalCoordinateType.Doppler:
                    var dop = fisAlsarenPhysicalCoordinate as FISAlsarenDopplerPhysicalCoordinate;
                    if (dop != null)
                    {
                        var sweepSpeed = dop.SweepSpeed;
                        var max = dop.Max;
                        var min = dop.Min;
                        var baseLine = dop.BaseLine;
                        // Doppler carries sweep speed, max, min and base line, and has no depth
                        // range.
                        return new Alsaren.vCloud.Common.Vid2.Visuals.AlsarenDopplerPhysicalCoordinate(sweepSpeed, max, min, baseLine);
                    }
                    break;
                case FISPhysicalCoordinateType.MotionModeTissue:
                    var motion = fisAlsarenPhysicalCoordinate as FISAlsarenTissueTimeMotionPhysicalCoordinate;
                    if (motion != null)
                    {
                        var sweepSpeed = motion.SweepSpeed;
                        var max = motion.Max;
                        var min = motion.Min;
                        var depthStart = motion.DepthStart;
                        var depthEnd = motion.DepthEnd;
                        // Motion-mode, MAM and PWV share one layout: sweep speed, max, min, depth
                        // start, depth end. Here depth start comes before depth end, the opposite
                        // of the tissue types.
                        return new Alsaren.vCloud.Common.Vid2.Visuals.AlsarenTissueTimeMotionPhysicalCoordinate(sweepSpeed, max, min, depthStart, depthEnd);
                    }
                    break;
                case FISPhysicalCoordinateType.MAM:
                    var mAM = fisAlsarenPhysicalCoordinate as FISAlsarenMAMPhysicalCoordinate;
                    if (mAM != null)
                    {
                        var sweepSpeed = mAM.SweepSpeed;
                        var max = mAM.Max;
                        var min = mAM.Min;
                        var depthStart = mAM.DepthStart;
                        var depthEnd = mAM.DepthEnd;
                        return new Alsaren.vCloud.Common.Vid2.Visuals.AlsarenMAMPhysicalCoordinate(sweepSpeed, max, min, depthStart, depthEnd);
                    }
                    break;
                case FISPhysicalCoordinateType.PWV:
                    var pWV = fisAlsarenPhysicalCoordinate as FISAlsarenPWVPhysicalCoordinate;
                    if (pWV != null)
                    {
                        var sweepSpeed = pWV.SweepSpeed;
                        var max = pWV.Max;
                        var min = pWV.Min;
                        var depthStart = pWV.DepthStart;
                        var depthEnd = pWV.DepthEnd;
                        return new Alsaren.vCloud.Common.Vid2.Visuals.AlsarenPWVPhysicalCoordinate(sweepSpeed, max, min, depthStart, depthEnd);
                    }
                    break;
                // Any tag not listed gives null directly. A listed tag whose runtime type does not
                // match falls through to the final return null.
                default:
                    return null;
            }
            return null;
        }

        /// <summary>
        /// Copies a tag's group and element. The resulting VidTag serves as a dictionary key in the
        /// extended-data converters.
        /// </summary>
        private static VidTag ConvertFISVidTagToVidTag(FISVidTag fisVidTag)
        {
            if (fisVidTag == null)
            {
                return null;
            }
            var group = fisVidTag.Group;
            var element = fisVidTag.Element;
            return new VidTag(group, element);
        }

        /// <summary>
        /// Copies the horizontal and vertical flip flags, the converted region rectangle and the X
        /// and Y units.
        /// </summary>
        private static Alsaren.vCloud.Common.Vid2.Visuals.AlsarenLogicalCoordinate ConvertFISAlsarenLogicalCoordinateToAlsarenLogicalCoordinate(FISAlsarenLogicalCoordinate fisAlsarenLogicalCoordinate)
        {
            if (fisAlsarenLogicalCoordinate == null)
            {
                return null;
            }
            var isFlipHorizontal = fisAlsarenLogicalCoordinate.IsFlipHorizontal;
            var isFlipVertical = fisAlsarenLogicalCoordinate.IsFlipVertical;
            var region = ConvertFISAlsarenRectToAlsarenRect(fisAlsarenLogicalCoordinate.Region);
            var xUnit = fisAlsarenLogicalCoordinate.XUnit;
            var yUnit = fisAlsarenLogicalCoordinate.YUnit;
            return new Alsaren.vCloud.Common.Vid2.Visuals.AlsarenLogicalCoordinate(isFlipHorizontal, isFlipVertical, region, xUnit, yUnit);
        }

        /// <summary>
        /// Copies X and Y into a new Vid2 point.
        /// </summary>
        private static Alsaren.vCloud.Common.Vid2.Visuals.AlsarenPoint ConvertFISAlsarenPointToAlsarenPoint(FISAlsarenPoint fisGlobalOffset)
        {
            if (fisGlobalOffset == null)
            {
                return null;
            }
            var x = fisGlobalOffset.X;
            var y = fisGlobalOffset.Y;
            return new Alsaren.vCloud.Common.Vid2.Visuals.AlsarenPoint(x, y);
        }

        /// <summary>
        /// Builds a Vid2 rectangle from left, top, width and height, in that order.
        /// </summary>
        private static Alsaren.vCloud.Common.Vid2.Visuals.AlsarenRect ConvertFISAlsarenRectToAlsarenRect(FISAlsarenRect fisBounds)
        {
            if (fisBounds == null)
            {
                return null;
            }
            var left = fisBounds.Left;
            var top = fisBounds.Top;
            var width = fisBounds.Width;
            var height = fisBounds.Height;
            return new Alsaren.vCloud.Common.Vid2.Visuals.AlsarenRect(left, top, width, height);
        }
        /// <summary>
        /// Rejoins the transport form of extended data, which keeps tags and values in two parallel
        /// lists matched by index. If the counts differ, the pairing is unknown and the method
        /// returns null.
        /// </summary>
        internal static Alsaren.vCloud.Common.Vid2.VidExtendedData ConvertTransVidExtendedDataToVidExtendedData(TransVidExtendedData transVidExtendedData)
        {
            if (transVidExtendedData == null || transVidExtendedData.FISVidTagList.Count != transVidExtendedData.TransVidValueList.Count)
            {
                return null;
            }
            Dictionary<VidTag, IVidValue> dic = new Dictionary<VidTag, IVidValue>();
            // Pairs are read by index, and a pair is kept only when both the tag and the value
            // convert to non-null, so a value of unknown type drops its tag too. Two tags that
            // compare equal make Dictionary.Add throw.
            for (int i = 0; i < transVidExtendedData.FISVidTagList.Count; i++)
            {
                VidTag vidTag = ConvertFISVidTagToVidTag(transVidExtendedData.FISVidTagList[i]);
                IVidValue value = ConvertTransVidValueToIVidValue(transVidExtendedData.TransVidValueList[i]);
                if (vidTag != null && value != null)
                {
                    dic.Add(vidTag, value);
                }
            }
            return new VidExtendedData(dic);
        }

        /// <summary>
        /// Parses the transported text back into the typed Vid value named by Type. The numeric
        /// parses use the current culture and throw on bad text or out-of-range numbers: a Byte of
        /// "300" throws OverflowException. Unknown types give null.
        /// </summary>
        private static IVidValue ConvertTransVidValueToIVidValue(TransVidValue transVidValue)
        {
            if (transVidValue == null)
            {
                return null;
            }

            string value = transVidValue.Value;
            switch (transVidValue.Type)
            {
                case FISValueType.String:
                    return new VidStringValueElement(value);
                case FISValueType.Int:
                    return new VidIntegerValueElement(int.Parse(value));
                case FISValueType.Double:
                    return new VidDoubleValueElement(double.Parse(value));
                case FISValueType.Float:
                    return new VidFloatValueElement(float.Parse(value));
                case FISValueType.Uint:
                    return new VidUintValueElement(uint.Parse(value));
                case FISValueType.Short:
                    return new VidShortValueElement(short.Parse(value));
                case FISValueType.Ushort:
                    return new VidUshortValueElement(ushort.Parse(value));
                case FISValueType.Long:
                    return new VidLongValueElement(long.Parse(value));
                case FISValueType.Ulong:
                    return new VidUlongValueElement(ulong.Parse(value));
                case FISValueType.Byte:
                    return new VidByteValueElement(byte.Parse(value));
                default:
                    return null;
            }
        }

        /// <summary>
        /// Converts FIS extended data to Vid2. Unlike the transport path, entries are not filtered:
        /// a null value is stored as null, and a null or repeated key makes Dictionary.Add throw.
        /// </summary>
        internal static Alsaren.vCloud.Common.Vid2.VidExtendedData ConvertFISVidExtendedDataToVidExtendedData(FISVidExtendedData fisVidExtendedData)
        {
            if (fisVidExtendedData == null)
            {
                return null;
            }

            Dictionary<VidTag, IVidValue> dic = new Dictionary<VidTag, IVidValue>();
            if (fisVidExtendedData.Data != null)
            {
                foreach (var item in fisVidExtendedData.Data)
                {
                    var tag = ConvertFISVidTagToVidTag(item.Key);
                    var value = ConvertIFISVidValueToIVidValue(item.Value);
                    dic.Add(tag, value);
                }
            }
            return new VidExtendedData(dic);
        }

        /// <summary>
        /// Turns the FIS value into text with ToString and parses it again as the matching Vid
        /// type, so the value crosses between libraries in its string form. For example, an Int of
        /// 42 becomes "42" and then 42 again.
        /// </summary>
        private static IVidValue ConvertIFISVidValueToIVidValue(IFISVidValue fisVidValue)
        {
            if (fisVidValue == null)
            {
                return null;
            }
            var value = fisVidValue.GetValue().ToString();
            switch (fisVidValue.Type)
            {
                case FISValueType.String:
                    return new VidStringValueElement(value);
                case FISValueType.Int:
                    return new VidIntegerValueElement(int.Parse(value));
                case FISValueType.Double:
                    return new VidDoubleValueElement(double.Parse(value));
                case FISValueType.Float:
                    return new VidFloatValueElement(float.Parse(value));
                case FISValueType.Uint:
                    return new VidUintValueElement(uint.Parse(value));
                case FISValueType.Short:
                    return new VidShortValueElement(short.Parse(value));
                case FISValueType.Ushort:
                    return new VidUshortValueElement(ushort.Parse(value));
                case FISValueType.Long:
                    return new VidLongValueElement(long.Parse(value));
                case FISValueType.Ulong:
                    return new VidUlongValueElement(ulong.Parse(value));
                case FISValueType.Byte:
                    return new VidByteValueElement(byte.Parse(value));
                default:
                    return null;
            }
        }

        /// <summary>
        /// Copies name and probe type, converts the application, then copies the frame rate,
        /// passing them in that order.
        /// </summary>
        internal static Alsaren.vCloud.Common.Vid2.AlsarenProbe ConvertFISAlsarenProbeToAlsarenProbe(FISAlsarenProbe fisAlsarenProbe)
        {
            if (fisAlsarenProbe == null)
            {
                return null;
            }

            var name = fisAlsarenProbe.Name;
            var alsarenProbeType = fisAlsarenProbe.Type;
            var alsarenApplication = ConvertFISAlsarenApplicationToAlsarenApplication(fisAlsarenProbe.Application);
            var frameRate = fisAlsarenProbe.FrameRate;
            return new Alsaren.vCloud.Common.Vid2.AlsarenProbe(name, alsarenProbeType, alsarenApplication, frameRate);
        }

        /// <summary>
        /// Passes application id, original id, name, category name and the user-defined flag in
        /// that order.
        /// </summary>
        private static Alsaren.vCloud.Common.Vid2.AlsarenApplication ConvertFISAlsarenApplicationToAlsarenApplication(FISAlsarenApplication fisAlsarenApplication)
        {
            if (fisAlsarenApplication == null)
            {
                return null;
            }

            var applicationId = fisAlsarenApplication.ApplicationId;
            var applicationOriginalId = fisAlsarenApplication.ApplicationOriginalId;
            var applicationName = fisAlsarenApplication.ApplicationName;
            var applicationCategoryName = fisAlsarenApplication.ApplicationCategoryName;
            var isUserDefined = fisAlsarenApplication.IsUserDefined;
            return new Alsaren.vCloud.Common.Vid2.AlsarenApplication(applicationId, applicationOriginalId, applicationName, applicationCategoryName, isUserDefined);
        }
        /// <summary>
        /// Builds the transport form of carotid 3D data: carotid type, converted probe, and the
        /// visuals split by runtime type into plain, 2D and 3D lists. Null visuals are dropped
        /// here, unlike in ConvertAlsarenImageToTransAlsarenImage.
        /// </summary>
        internal static TransAlsarenCarotid3DPhysicalData ConvertAlsarenCarotid3DPhysicalDataToTransAlsarenCarotid3DPhysicalData(Alsaren.vCloud.Common.Vid2.AlsarenCarotid3DPhysicalData alsarenCarotid3DPhysicalData)
        {
            if (alsarenCarotid3DPhysicalData == null)
            {
                return null;
            }
            var carotidType = alsarenCarotid3DPhysicalData.CarotidType;
            var alsarenProbe = ConvertAlsarenProbeToFISAlsarenProbe(alsarenCarotid3DPhysicalData.AlsarenProbe);
            var normalTransVisuals = new List<TransAlsarenVisual>();
            var v2DTransVisuals = new List<TransAlsaren2DVisual>();
            var v3DTransVisuals = new List<TransAlsaren3DVisual>();
            foreach (var item in alsarenCarotid3DPhysicalData.AlsarenVisuals)
            {
                var transVisual = ConvertAlsarenVisualToTransAlsarenVisual(item);
                if (transVisual is TransAlsaren2DVisual)
                {
                    v2DTransVisuals.Add((TransAlsaren2DVisual)transVisual);
                }
                else if (transVisual is TransAlsaren3DVisual)
                {
                    v3DTransVisuals.Add((TransAlsaren3DVisual)transVisual);
                }
                else if (transVisual != null)
                {
                    normalTransVisuals.Add(transVisual);
                }
            }

            return new TransAlsarenCarotid3DPhysicalData(carotidType, alsarenProbe, normalTransVisuals, v2DTransVisuals, v3DTransVisuals);
        }
        /// <summary>
        /// Splits extended data into parallel tag and value lists for transport. A tag and its
        /// value are added together or not at all, which keeps both lists the same length so
        /// ConvertTransVidExtendedDataToVidExtendedData can pair them by index.
        /// </summary>
        internal static TransVidExtendedData ConvertVidExtendedDataToTransVidExtendData(VidExtendedData vidExtendedData)
        {
            if (vidExtendedData == null)
            {
                return null;
            }
            List<FISVidTag> fisTags = new List<FISVidTag>();
            List<TransVidValue> fisValues = new List<TransVidValue>();
            foreach (var item in vidExtendedData.Data)
            {
                var tag = ConvertVidTagToFISVidTag(item.Key);
                var value = ConvertIVidValueToTransVidValue(item.Value);
                if (tag != null && value != null)
                {
                    fisTags.Add(tag);
                    fisValues.Add(value);

                }
            }
            return new TransVidExtendedData(fisTags, fisValues);
        }

        /// <summary>
        /// Builds the FIS dictionary form without filtering, so a null value is stored as null.
        /// </summary>
        internal static FISVidExtendedData ConvertVidExtendedDataToFISVidExtendData(VidExtendedData vidExtendedData)
        {
            if (vidExtendedData == null)
            {
                return null;
            }
            var dic = new Dictionary<FISVidTag, IFISVidValue>();
            foreach (var item in vidExtendedData.Data)
            {
                var tag = ConvertVidTagToFISVidTag(item.Key);
                var value = ConvertIVidValueToIFISVidValue(item.Value);
                dic.Add(tag, value);
            }
            return new FISVidExtendedData(dic);
        }

        /// <summary>
        /// Same string round trip as ConvertIFISVidValueToIVidValue, in the opposite direction,
        /// with the same current-culture parsing and the same exceptions for bad text.
        /// </summary>
        private static IFISVidValue ConvertIVidValueToIFISVidValue(IVidValue vidValue)
        {
            if (vidValue == null)
            {
                return null;
            }
            var value = vidValue.GetValue().ToString();
            switch (vidValue.Type)
            {
                case Alsaren.vCloud.Common.Vid2.ValueType.String:
                    return new FISVidStringValueElement(value);
                case Alsaren.vCloud.Common.Vid2.ValueType.Int:
                    return new FISVidIntegerValueElement(int.Parse(value));
                case Alsaren.vCloud.Common.Vid2.ValueType.Double:
                    return new FISVidDoubleValueElement(double.Parse(value));
                case Alsaren.vCloud.Common.Vid2.ValueType.Float:
                    return new FISVidFloatValueElement(float.Parse(value));
                case Alsaren.vCloud.Common.Vid2.ValueType.Uint:
                    return new FISVidUintValueElement(uint.Parse(value));
                case Alsaren.vCloud.Common.Vid2.ValueType.Short:
                    return new FISVidShortValueElement(short.Parse(value));
                case Alsaren.vCloud.Common.Vid2.ValueType.Ushort:
                    return new FISVidUshortValueElement(ushort.Parse(value));
                case Alsaren.vCloud.Common.Vid2.ValueType.Long:
                    return new FISVidLongValueElement(long.Parse(value));
                case Alsaren.vCloud.Common.Vid2.ValueType.Ulong:
                    return new FISVidUlongValueElement(ulong.Parse(value));
                case Alsaren.vCloud.Common.Vid2.ValueType.Byte:
                    return new FISVidByteValueElement(byte.Parse(value));
                default:
                    return null;
            }
        }

        /// <summary>
        /// Copies group and element into a new FIS tag. A null tag gives null, which the transport
        /// path then filters out.
        /// </summary>
        private static FISVidTag ConvertVidTagToFISVidTag(VidTag vidTag)
        {
            if (vidTag == null)
            {
                return null;
            }

            var group = vidTag.Group;
            var element = vidTag.Element;
            return new FISVidTag(group, element);
        }



        /// <summary>
        /// A transport value holds the type tag plus the value's text, which
        /// ConvertTransVidValueToIVidValue parses back. For example, an Int of 42 travels as its
        /// type and "42".
        /// </summary>
        private static TransVidValue ConvertIVidValueToTransVidValue(IVidValue vidValue)
        {
            if (vidValue == null)
            {
                return null;
            }

            return new TransVidValue(vidValue.Type, vidValue.GetValue().ToString());
        }

        /// <summary>
        /// Reverse of ConvertFISAlsarenProbeToAlsarenProbe, used for carotid transport data.
        /// </summary>
        private static FISAlsarenProbe ConvertAlsarenProbeToFISAlsarenProbe(AlsarenProbe probe)
        {
            if (probe == null)
            {
                return null;
            }

            var name = probe.Name;
            var alsarenProbeType = probe.Type;
            var alsarenApplication = ConvertAlsarenApplicationToFISAlsarenApplication(probe.Application);
            var frameRate = probe.FrameRate;
            return new FISAlsarenProbe(name, alsarenProbeType, alsarenApplication, frameRate);
        }

        /// <summary>
        /// Copies the five application fields into the FIS constructor, in the same order as the
        /// forward converter.
        /// </summary>
        private static FISAlsarenApplication ConvertAlsarenApplicationToFISAlsarenApplication(AlsarenApplication application)
        {
            if (application == null)
            {
                return null;
            }
            var applicationId = application.ApplicationId;
            var applicationOriginalId = application.ApplicationOriginalId;
            var applicationName = application.ApplicationName;
            var applicationCategoryName = application.ApplicationCategoryName;
            var isUserDefined = application.IsUserDefined;
            return new FISAlsarenApplication(applicationId, applicationOriginalId, applicationName, applicationCategoryName, isUserDefined);
        }

        /// <summary>
        /// Builds the FIS image from index, size and the image data, then appends each converted
        /// visual in order. Null visuals become null entries.
        /// </summary>
        internal static FISAlsarenImage ConvertAlsarenImageToFISAlsarenImage(AlsarenImage alsarenImage)
        {
            if (alsarenImage == null)
            {
                return null;
            }
            var fisAlsarenImage = new FISAlsarenImage(alsarenImage.Index, alsarenImage.Width, alsarenImage.Height, alsarenImage.ImageData);
            foreach (var item in alsarenImage.Visuals)
            {
                var visual = ConvertAlsarenVisualToFISAlsarenVisual(item);
                fisAlsarenImage.Visuals.Add(visual);
            }
            return fisAlsarenImage;
        }

        /// <summary>
        /// Chooses the FIS visual subclass by runtime type, like the opposite converter. 2D
        /// coordinate entries are kept even when their physical coordinate converts to null.
        /// </summary>
        private static FISAlsarenVisual ConvertAlsarenVisualToFISAlsarenVisual(Alsaren.vCloud.Common.Vid2.Visuals.AlsarenVisual alsarenVisual)
        {
            if (alsarenVisual == null)
            {
                return null;
            }
            FISAlsarenVisual fisResult;
            if (alsarenVisual is Alsaren.vCloud.Common.Vid2.Visuals.Alsaren2DVisual)
            {
                var alsarenV2D = alsarenVisual as Alsaren.vCloud.Common.Vid2.Visuals.Alsaren2DVisual;
                var fisV2D = new FISAlsaren2DVisual();
                foreach (var item in alsarenV2D.LogicalCoordinates)
                {
                    var type = item.Key;
                    var logicalCoordinate = ConvertAlsarenLogicalCoordinateToFISAlsarenLogicalCoordinate(item.Value);
                    fisV2D.LogicalCoordinates.Add(type, logicalCoordinate);
                }
                foreach (var item in alsarenV2D.PhysicalCoordinates)
                {
                    var type = item.Key;
                    var physicalCoordinate = ConvertAlsarenPhysicalCoordinateToFISAlsarenPhysicalCoordinate(item.Value);
                    fisV2D.PhysicalCoordinates.Add(type, physicalCoordinate);
                }
                fisResult = fisV2D;
            }
            else if (alsarenVisual is Alsaren.vCloud.Common.Vid2.Visuals.Alsaren3DVisual)
            {
                var alsarenV3D = alsarenVisual as Alsaren.vCloud.Common.Vid2.Visuals.Alsaren3DVisual;
                var fisV3D = new FISAlsaren3DVisual();
                foreach (var item in alsarenV3D.Tissue3DAreas)
                {
                    var rect = ConvertAlsarenRectToFISAlsarenRect(item.Bounds);
                    var cmPerPixel = item.CmPerPixel;
                    var globalOffset = ConvertAlsarenPointToFISAlsarenPoint(item.GlobalOffset);
                    var areaIndicator = item.Indicator;
                    fisV3D.Tissue3DAreas.Add(new FISAlsarenTissue3DArea(rect, cmPerPixel, globalOffset, areaIndicator));
                }
                fisResult = fisV3D;
            }
            else
            {
                fisResult = new FISAlsarenVisual();
            }
            fisResult.DisplayMode = alsarenVisual.DisplayMode;
            fisResult.Indicator = alsarenVisual.Indicator;
            fisResult.ActiveModeType = alsarenVisual.ActiveModeType;
            foreach (var item in alsarenVisual.Modes)
            {
                var name = item.Name;
                var displayName = item.DisplayName;
                var alsarenModeType = item.Type;
                fisResult.Modes.Add(new FISAlsarenMode(name, displayName, alsarenModeType));
            }
            return fisResult;
        }

        /// <summary>
        /// Builds the transport image without pixel data. Only ImageData.Length is sent, and the
        /// bytes reach ConvertTransAlsarenImageToAlsarenImage separately. Visuals are split by
        /// runtime type into V2DVisuals, V3DVisuals and Visuals.
        /// </summary>
        internal static TransAlsarenImage ConvertAlsarenImageToTransAlsarenImage(AlsarenImage alsarenImage)
        {
            if (alsarenImage == null)
            {
                return null;
            }
            var fisAlsarenImage = new TransAlsarenImage(alsarenImage.Index, alsarenImage.Width, alsarenImage.Height, alsarenImage.ImageData.Length);
            foreach (var item in alsarenImage.Visuals)
            {
                var visual = ConvertAlsarenVisualToTransAlsarenVisual(item);
                if (visual is TransAlsaren2DVisual)
                {
                    fisAlsarenImage.V2DVisuals.Add((TransAlsaren2DVisual)visual);
                }
                else if (visual is TransAlsaren3DVisual)
                {
                    fisAlsarenImage.V3DVisuals.Add((TransAlsaren3DVisual)visual);
                }
                else
                {
                    // Plain visuals and null results both land here, so a null input visual
                    // becomes a null entry in Visuals.
                    fisAlsarenImage.Visuals.Add(visual);
                }
            }
            return fisAlsarenImage;
        }
        /// <summary>
        /// Produces the transport visual. For 2D visuals it spreads the physical coordinates over
        /// eight typed dictionaries; 3D and plain visuals are handled as in the FIS converter.
        /// </summary>
        private static TransAlsarenVisual ConvertAlsarenVisualToTransAlsarenVisual(Alsaren.vCloud.Common.Vid2.Visuals.AlsarenVisual alsarenVisual)
        {
            if (alsarenVisual == null)
            {
                return null;
            }
            TransAlsarenVisual fisResult;
            if (alsarenVisual is Alsaren.vCloud.Common.Vid2.Visuals.Alsaren2DVisual)
            {
                var alsarenV2D = alsarenVisual as Alsaren.vCloud.Common.Vid2.Visuals.Alsaren2DVisual;
                var fisV2D = new TransAlsaren2DVisual();
                foreach (var item in alsarenV2D.LogicalCoordinates)
                {
                    var type = item.Key;
                    var logicalCoordinate = ConvertAlsarenLogicalCoordinateToFISAlsarenLogicalCoordinate(item.Value);
                    fisV2D.LogicalCoordinates.Add(type, logicalCoordinate);
                }
                foreach (var item in alsarenV2D.PhysicalCoordinates)
                {
                    var type = item.Key;
                    var physicalCoordinate = ConvertAlsarenPhysicalCoordinateToFISAlsarenPhysicalCoordinate(item.Value);
                    // The switch uses the converted coordinate's own Type. A null coordinate gives
                    // a null Type, matches no case and is dropped, so None and Normal entries
                    // vanish from the transport form. For example, {A: Doppler, B: None} sends
                    // only A, in AlsarenDopplerPhysicalCoordinates.
                    switch (physicalCoordinate?.Type)
                    {
                        case FISPhysicalCoordinateType.ConvexTissue:
                            fisV2D.ConvexTissuePhysicalCoordinates.Add(type, (FISAlsarenConvexTissuePhysicalCoordinate)physicalCoordinate);
                            break;
                        case FISPhysicalCoordinateType.LinearTissue:
                            fisV2D.AlsarenLinearTissuePhysicalCoordinates.Add(type, (FISAlsarenLinearTissuePhysicalCoordinate)physicalCoordinate);
                            break;
                        case FISPhysicalCoordinateType.ConvexTVTissue:
                            fisV2D.AlsarenConvexTVTissuePhysicalCoordinates.Add(type, (FISAlsarenConvexTVTissuePhysicalCoordinate)physicalCoordinate);
                            break;
                        case FISPhysicalCoordinateType.LinearTVTissue:
                            fisV2D.AlsarenLinearTVTissuePhysicalCoordinates.Add(type, (FISAlsarenLinearTVTissuePhysicalCoordinate)physicalCoordinate);
                            break;
                        case FISPhysicalCoordinateType.Doppler:
                            fisV2D.AlsarenDopplerPhysicalCoordinates.Add(type, (FISAlsarenDopplerPhysicalCoordinate)physicalCoordinate);
                            break;
                        case FISPhysicalCoordinateType.MotionModeTissue:
                            fisV2D.AlsarenTissueTimeMotionPhysicalCoordinates.Add(type, (FISAlsarenTissueTimeMotionPhysicalCoordinate)physicalCoordinate);
                            break;
                        case FISPhysicalCoordinateType.MAM:
                            fisV2D.AlsarenMAMPhysicalCoordinates.Add(type, (FISAlsarenMAMPhysicalCoordinate)physicalCoordinate);
                            break;
                        case FISPhysicalCoordinateType.PWV:
                            fisV2D.AlsarenPWVPhysicalCoordinates.Add(type, (FISAlsarenPWVPhysicalCoordinate)physicalCoordinate);
                            break;
                    }
                }
                fisResult = fisV2D;
            }
            else if (alsarenVisual is Alsaren.vCloud.Common.Vid2.Visuals.Alsaren3DVisual)
            {
                var alsarenV3D = alsarenVisual as Alsaren.vCloud.Common.Vid2.Visuals.Alsaren3DVisual;
                var fisV3D = new TransAlsaren3DVisual();
                foreach (var item in alsarenV3D.Tissue3DAreas)
                {
                    var rect = ConvertAlsarenRectToFISAlsarenRect(item.Bounds);
                    var cmPerPixel = item.CmPerPixel;
                    var globalOffset = ConvertAlsarenPointToFISAlsarenPoint(item.GlobalOffset);
                    var areaIndicator = item.Indicator;
                    fisV3D.Tissue3DAreas.Add(new FISAlsarenTissue3DArea(rect, cmPerPixel, globalOffset, areaIndicator));
                }
                fisResult = fisV3D;
            }
            else
            {
                fisResult = new TransAlsarenVisual();
            }
            // The shared display fields and modes are copied for every kind once the subclass is
            // chosen.
            fisResult.DisplayMode = alsarenVisual.DisplayMode;
            fisResult.Indicator = alsarenVisual.Indicator;
            fisResult.ActiveModeType = alsarenVisual.ActiveModeType;
            foreach (var item in alsarenVisual.Modes)
            {
                var name = item.Name;
                var displayName = item.DisplayName;
                var alsarenModeType = item.Type;
                fisResult.Modes.Add(new FISAlsarenMode(name, displayName, alsarenModeType));
            }
            return fisResult;
        }
        /// <summary>
        /// Mirror of the FIS-to-Vid2 coordinate mapper. It uses the same tag-then-runtime-type
        /// check, gives the same null for None, Normal or a mismatch, and uses the same constructor
        /// argument orders.
        /// </summary>
        private static FISAlsarenPhysicalCoordinate ConvertAlsarenPhysicalCoordinateToFISAlsarenPhysicalCoordinate(Alsaren.vCloud.Common.Vid2.Visuals.AlsarenPhysicalCoordinate alsarenPhysicalCoordinate)
        {
            if (alsarenPhysicalCoordinate == null)
            {
                return null;
            }
            switch (alsarenPhysicalCoordinate.Type)
            {
                case Alsaren.vCloud.Common.Vid2.Visuals.PhysicalCoordinateType.None:
                    return null;
                case Alsaren.vCloud.Common.Vid2.Visuals.PhysicalCoordinateType.Normal:
                    return null;
                case Alsaren.vCloud.Common.Vid2.Visuals.PhysicalCoordinateType.ConvexTissue:
                    var convex = alsarenPhysicalCoordinate as Alsaren.vCloud.Common.Vid2.Visuals.AlsarenConvexTissuePhysicalCoordinate;
                    if (convex != null)
                    {
                        var depthEnd = convex.DepthEnd;
                        var depthStart = convex.DepthStart;
                        var width = convex.Width;
                        var beamPosition = convex.BeamPosition;
                        var zeroRadius = convex.ZeroRadius;
                        return new FISAlsarenConvexTissuePhysicalCoordinate(depthEnd, depthStart, width, beamPosition, zeroRadius);
                    }
                    break;
                case Alsaren.vCloud.Common.Vid2.Visuals.PhysicalCoordinateType.LinearTissue:
                    var linear = alsarenPhysicalCoordinate as Alsaren.vCloud.Common.Vid2.Visuals.AlsarenLinearTissuePhysicalCoordinate;
                    if (linear != null)
                    {
                        var depthEnd = linear.DepthEnd;
                        var depthStart = linear.DepthStart;
                        var width = linear.Width;
                        var beamPosition = linear.BeamPosition;
                        var steer = linear.Steer;
                        return new FISAlsarenLinearTissuePhysicalCoordinate(depthEnd, depthStart, width, beamPosition, steer);
                    }
                    break;
                case Alsaren.vCloud.Common.Vid2.Visuals.PhysicalCoordinateType.ConvexTVTissue:
                    var convexTv = alsarenPhysicalCoordinate as Alsaren.vCloud.Common.Vid2.Visuals.AlsarenConvexTVTissuePhysicalCoordinate;
                    if (convexTv != null)
                    {
                        var depthEnd = convexTv.DepthEnd;
                        var depthStart = convexTv.DepthStart;
                        var width = convexTv.Width;
                        var beamPosition = convexTv.BeamPosition;
                        var zeroRadius = convexTv.ZeroRadius;
                        var originalZeroRadius = convexTv.OriginalZeroRadius;
                        var originalRocx = convexTv.OriginalRocx;
                        return new FISAlsarenConvexTVTissuePhysicalCoordinate(depthEnd, depthStart, width, beamPosition, zeroRadius, originalZeroRadius, originalRocx);
                    }
                    break;
                case Alsaren.vCloud.Common.Vid2.Visuals.PhysicalCoordinateType.LinearTVTissue:
                    var linearTv = alsarenPhysicalCoordinate as Alsaren.vCloud.Common.Vid2.Visuals.AlsarenLinearTVTissuePhysicalCoordinate;
                    if (linearTv != null)
                    {
                        var depthEnd = linearTv.DepthEnd;
                        var depthStart = linearTv.DepthStart;
                        var width = linearTv.Width;
                        var beamPosition = linearTv.BeamPosition;
                        var zeroRadius = linearTv.ZeroRadius;
                        return new FISAlsarenLinearTVTissuePhysicalCoordinate(depthEnd, depthStart, width, beamPosition, zeroRadius);
                    }
                    break;
                case Alsaren.vCloud.Common.Vid2.Visuals.PhysicalCoordinateType.Doppler:
                    var dop = alsarenPhysicalCoordinate as Alsaren.vCloud.Common.Vid2.Visuals.AlsarenDopplerPhysicalCoordinate;
                    if (dop != null)
                    {
                        var sweepSpeed = dop.SweepSpeed;
                        var max = dop.Max;
                        var min = dop.Min;
                        var baseLine = dop.BaseLine;
                        return new FISAlsarenDopplerPhysicalCoordinate(sweepSpeed, max, min, baseLine);
                    }
                    break;
                case Alsaren.vCloud.Common.Vid2.Visuals.PhysicalCoordinateType.MotionModeTissue:
                    var motion = alsarenPhysicalCoordinate as AlsarenTissueTimeMotionPhysicalCoordinate;
                    if (motion != null)
                    {
                        var sweepSpeed = motion.SweepSpeed;
                        var max = motion.Max;
                        var min = motion.Min;
                        var depthStart = motion.DepthStart;
                        var depthEnd = motion.DepthEnd;
                        return new FISAlsarenTissueTimeMotionPhysicalCoordinate(sweepSpeed, max, min, depthStart, depthEnd);
                    }
                    break;
                case Alsaren.vCloud.Common.Vid2.Visuals.PhysicalCoordinateType.MAM:
                    var mAM = alsarenPhysicalCoordinate as AlsarenMAMPhysicalCoordinate;
                    if (mAM != null)
                    {
                        var sweepSpeed = mAM.SweepSpeed;
                        var max = mAM.Max;
                        var min = mAM.Min;
                        var depthStart = mAM.DepthStart;
                        var depthEnd = mAM.DepthEnd;
                        return new FISAlsarenMAMPhysicalCoordinate(sweepSpeed, max, min, depthStart, depthEnd);
                    }
                    break;
                case Alsaren.vCloud.Common.Vid2.Visuals.PhysicalCoordinateType.PWV:
                    var pWV = alsarenPhysicalCoordinate as AlsarenPWVPhysicalCoordinate;
                    if (pWV != null)
                    {
                        var sweepSpeed = pWV.SweepSpeed;
                        var max = pWV.Max;
                        var min = pWV.Min;
                        var depthStart = pWV.DepthStart;
                        var depthEnd = pWV.DepthEnd;
                        return new FISAlsarenPWVPhysicalCoordinate(sweepSpeed, max, min, depthStart, depthEnd);
                    }
                    break;
                default:
                    return null;
            }
            return null;
        }

        /// <summary>
        /// Copies the flip flags, the converted region and the X and Y units into the FIS logical
        /// coordinate.
        /// </summary>
        private static FISAlsarenLogicalCoordinate ConvertAlsarenLogicalCoordinateToFISAlsarenLogicalCoordinate(Alsaren.vCloud.Common.Vid2.Visuals.AlsarenLogicalCoordinate alsarenLogicalCoordinate)
        {
            if (alsarenLogicalCoordinate == null)
            {
                return null;
            }
            var isFlipHorizontal = alsarenLogicalCoordinate.IsFlipHorizontal;
            var isFlipVertical = alsarenLogicalCoordinate.IsFlipVertical;
            var region = ConvertAlsarenRectToFISAlsarenRect(alsarenLogicalCoordinate.Region);
            var xUnit = alsarenLogicalCoordinate.XUnit;
            var yUnit = alsarenLogicalCoordinate.YUnit;
            return new FISAlsarenLogicalCoordinate(isFlipHorizontal, isFlipVertical, region, xUnit, yUnit);
        }

        /// <summary>
        /// Copies X and Y into a new FIS point.
        /// </summary>
        private static FISAlsarenPoint ConvertAlsarenPointToFISAlsarenPoint(Alsaren.vCloud.Common.Vid2.Visuals.AlsarenPoint globalOffset)
        {
            if (globalOffset == null)
            {
                return null;
            }
            var x = globalOffset.X;
            var y = globalOffset.Y;
            return new FISAlsarenPoint(x, y);
        }

        /// <summary>
        /// Builds an FIS rectangle from left, right, top and bottom, passed in that order. The Vid2
        /// rectangle is read through its Right and Bottom properties.
        /// </summary>
        private static FISAlsarenRect ConvertAlsarenRectToFISAlsarenRect(Alsaren.vCloud.Common.Vid2.Visuals.AlsarenRect bounds)
        {
            if (bounds == null)
            {
                return null;
            }
            var left = bounds.Left;
            var right = bounds.Right;
            var top = bounds.Top;
            var bottom = bounds.Bottom;
            return new FISAlsarenRect(left, right, top, bottom);
        }

        /// <summary>
        /// Rejoins carotid 3D data from its transport form. Visuals are appended plain first, then
        /// 2D, then 3D, the same grouping as for images.
        /// </summary>
        internal static Alsaren.vCloud.Common.Vid2.AlsarenCarotid3DPhysicalData ConvertTransAlsarenCarotid3DPhysicalDataToAlsarenCarotid3DPhysicalData(TransAlsarenCarotid3DPhysicalData transAlsarenCarotid3DPhysicalData)
        {
            if (transAlsarenCarotid3DPhysicalData == null)
            {
                return null;
            }
            var carotidType = transAlsarenCarotid3DPhysicalData.CarotidType;
            var alsarenProbe = ConvertFISAlsarenProbeToAlsarenProbe(transAlsarenCarotid3DPhysicalData.AlsarenProbe);
            var alsarenVisuals = new List<Alsaren.vCloud.Common.Vid2.Visuals.AlsarenVisual>();
            foreach (var item in transAlsarenCarotid3DPhysicalData.AlsarenVisuals)
            {
                var visual = ConvertTransAlsarenVisualToAlsarenVisual(item);
                alsarenVisuals.Add(visual);
            }
            foreach (var item in transAlsarenCarotid3DPhysicalData.V2DVisuals)
            {
                var visual = ConvertTransAlsarenVisualToAlsarenVisual(item);
                alsarenVisuals.Add(visual);
            }
            foreach (var item in transAlsarenCarotid3DPhysicalData.V3DVisuals)
            {
                var visual = ConvertTransAlsarenVisualToAlsarenVisual(item);
                alsarenVisuals.Add(visual);
            }
            return new Alsaren.vCloud.Common.Vid2.AlsarenCarotid3DPhysicalData(carotidType, alsarenProbe, alsarenVisuals);
        }

        #endregion

        /// <summary>
        /// Copies the patch type, version, file URL and description into the FIS patch info, in
        /// that order.
        /// </summary>
        internal static FISUpgradePatchInfo ConvertToFISPatchInfo(UpgradePatchInfo patchInfo)
        {
            if (patchInfo==null)
            {
                return null;
            }
            var patchType=patchInfo.PatchType;
            var version = patchInfo.Version;
            var fileUrl = patchInfo.FileUrl;
            var description =patchInfo.Description;
            return new FISUpgradePatchInfo(patchType, version, fileUrl, description);
        }

        #region Consultation
        /// <summary>
        /// Wraps the consultation code and the converted member for the service. A null member
        /// stays null.
        /// </summary>
        internal static Alsaren.vCloud.Common.FIS.Consultation.ConsultationMemberChangeDTO ConvertFISConsultationMemberChangeDTOToConsultationMemberChangeDTO(this FISConsultationMemberChangeDTO fisConsultationMemberChangeDTO)
        {
            if (fisConsultationMemberChangeDTO == null)
            {
                return null;
            }

            return new Alsaren.vCloud.Common.FIS.Consultation.ConsultationMemberChangeDTO()
            {
                ConsultationCode = fisConsultationMemberChangeDTO.ConsultationCode,
                MemberInfo = ConvertFISConsultationMemberInfoToConsultationMemberInfo(fisConsultationMemberChangeDTO.MemberInfo),
            };
        }

        /// <summary>
        /// Exact reverse of ConvertConsultationMemberInfoToFISConsultationMemberInfo. As an
        /// extension method it can be called directly on an FIS member.
        /// </summary>
        internal static Alsaren.vCloud.Common.FIS.Consultation.ConsultationMemberInfo ConvertFISConsultationMemberInfoToConsultationMemberInfo(this FISConsultationMemberInfo consultationMemberInfo)
        {
            if (consultationMemberInfo == null)
            {
                return null;
            }

            return new Alsaren.vCloud.Common.FIS.Consultation.ConsultationMemberInfo()
            {
                OperationType = consultationMemberInfo.OperationType,
                RoleType = consultationMemberInfo.RoleType,
                RoomId = consultationMemberInfo.RoomId,
                LoginSource = consultationMemberInfo.LoginSource,
                State = consultationMemberInfo.State,
                Id = consultationMemberInfo.Id,
                Name = consultationMemberInfo.Name,
                DisplayName = consultationMemberInfo.DisplayName,
                Avatar = consultationMemberInfo.Avatar,
                UserSign = consultationMemberInfo.UserSign,
                PushUrl = consultationMemberInfo.PushUrl,
                PullRtmpUrl = consultationMemberInfo.PullRtmpUrl,
                PullFlvUrl = consultationMemberInfo.PullFlvUrl,
                PullHlsUrl = consultationMemberInfo.PullHlsUrl,
                PushLiveState = consultationMemberInfo.PushLiveState,
            };
        }

        #endregion

        #region Upgrade
        /// <summary>
        /// Copies the upgrade package's description, times, code, name, size, token, unique code,
        /// uploader and version one to one into the FIS type.
        /// </summary>
        internal static FISUpgradePackageInfo ConvertUpgradePackageInfoToFISUpgradePackageInfo(UpgradePackageInfo upgradePackageInfo)
        {
            if (upgradePackageInfo == null)
            {
                return null;
            }
            return new FISUpgradePackageInfo()
            {
                Description = upgradePackageInfo.Description,
                CreateTime = upgradePackageInfo.CreateTime,
                PackageCode = upgradePackageInfo.PackageCode,
                PackageName = upgradePackageInfo.PackageName,
                PackageSize = upgradePackageInfo.PackageSize,
                PackageToken = upgradePackageInfo.PackageToken,
                UniqueCode = upgradePackageInfo.UniqueCode,
                UpdateTime = upgradePackageInfo.UpdateTime,
                UploadUserCode = upgradePackageInfo.UploadUserCode,
                UploadUserName = upgradePackageInfo.UploadUserName,
                Version = upgradePackageInfo.Version
            };
        }
        #endregion
    }
}
