/*
 * Wraps a terminal's remedical feature behind the FIS service interface, keeping two optional
 * backends: one used when FISIMPL.IsConnectWithOldServer is true and a V2 one used otherwise,
 * chosen again on every call. Update and UpdateV2 swap in the feature objects, unhooking and
 * disposing the previous one and hooking the new one's change events; Dispose passes null to both
 * to release them. Upload, re-upload, delete and query calls find scan data in the active backend
 * and forward to it; a new upload creates its record synchronously, returns the record Id, and
 * runs the actual upload on a background task after a one-second pause. Backend events become FIS
 * event args and are either sent as JSON-RPC notifications or raised as this class's own events,
 * depending on FISIMPL.IsRunningJsonRpcMode. Each public method catches its exceptions, logs them,
 * and returns null, false or an empty result instead of throwing.
 */
using FISLib;
using FISLib.FailedReport;
using FISLib.Notification;
using FISLib.Remedical;
using FISLib.Vid;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Alsaren.vCloud.Common.FIS.Remedicals;
using Alsaren.IUS.Common.Log;
using FRemedicals = Alsaren.vCloud.Common.FIS.Remedicals;
using WingInterfaceLibrary.DTO.Comment;
using WingInterfaceLibrary.DTO.Measure;
using Alsaren.vCloud.FIS.CrossPlatform.Common.LiveVideo;

namespace FISIMPL
{
    /// <summary>
    /// Holds at most one feature object per backend; every operation checks the one matching the
    /// current server type and logs and bails out when it is null.
    /// </summary>
    internal class RemedicalService : IRemedicalService
    {
        /// <summary>
        /// Old-server feature; written only by Update, null until a terminal that provides it is
        /// supplied and again after Dispose.
        /// </summary>
        private IRemedical _remedical;
        /// <summary>
        /// V2 feature; written only by UpdateV2, and the only backend whose
        /// UploadReportResultChanged is forwarded.
        /// </summary>
        private Alsaren.vCloud.Common.FIS.Remedicals.IRemedicalV2 _remedicalV2;

        /// <summary>
        /// Raised only when not in JSON-RPC mode; carries the backend change type plus a FISVidData
        /// holding just Id, Status and VidFilePath.
        /// </summary>
        public event EventHandler<FISVidDataChangedEventArgs> FISScanDataChanged;

        /// <summary>
        /// Raised only when not in JSON-RPC mode, both for results from the V2 feature and for
        /// failures synthesized by UploadReportData.
        /// </summary>
        public event EventHandler<FISUploadReportResultEventArgs> FISUploadReportResultChanged;

        /// <summary>
        /// Replaces the old-server feature with the one the given terminal offers; passing null
        /// releases the current feature without taking a new one.
        /// </summary>
        internal void Update(Alsaren.vCloud.Common.FIS.IvCloudTerminal vcloudTerminal)
        {
            try
            {
                // A null terminal makes tmpFeature null through the null-conditional call, which
                // is how Dispose clears the field.
                var tmpFeature = vcloudTerminal?.GetFeature<IRemedical>(Alsaren.vCloud.Common.FIS.TerminalFeatureType.Remedical);
                // Reference comparison: calling Update again with a terminal returning the same
                // instance changes nothing, so the handler is never subscribed twice.
                if (tmpFeature != _remedical)
                {
                    if (_remedical != null)
                    {
                        // The handler is removed before Dispose so the released object no longer
                        // reaches OnScanDataChanged.
                        _remedical.ScanDataChanged -= OnScanDataChanged;
                        _remedical.Dispose();
                        _remedical = null;
                    }

                    // Assigned even when null, so after a terminal without this feature every
                    // old-server call logs "feature is null".
                    _remedical = tmpFeature;
                    if (_remedical != null)
                    {
                        _remedical.ScanDataChanged += OnScanDataChanged;
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.WriteLineError($"RemedicalService Update Error:{ex}");
            }
        }

        /// <summary>
        /// Same swap as Update for the V2 feature, which has two events to move instead of one.
        /// </summary>
        internal void UpdateV2(Alsaren.vCloud.Common.FIS.IvCloudTerminalV2 vcloudTerminalV2)
        {
            try
            {
                var tmpFeature = vcloudTerminalV2?.GetFeature<IRemedicalV2>(Alsaren.vCloud.Common.FIS.TerminalFeatureType.Remedical);
                if (tmpFeature != _remedicalV2)
                {
                    if (_remedicalV2 != null)
                    {
                        // Both events are unhooked before Dispose, in the same pairing they are
                        // hooked below, so subscriptions stay balanced across swaps.
                        _remedicalV2.ScanDataChanged -= OnScanDataChanged;
                        _remedicalV2.UploadReportResultChanged -= OnUploadReportResultChanged;
                        _remedicalV2.Dispose();
                        _remedicalV2 = null;
                    }

                    _remedicalV2 = tmpFeature;
                    if (_remedicalV2 != null)
                    {
                        _remedicalV2.ScanDataChanged += OnScanDataChanged;
                        _remedicalV2.UploadReportResultChanged += OnUploadReportResultChanged;
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.WriteLineError($"RemedicalService UpdateV2 Error:{ex}");
            }
        }

        /// <summary>
        /// Returns the Id of the newly created scan data record, or null on any failure; the Id
        /// comes back before the upload has started, so a non-null result means only that the
        /// record was created and the upload queued.
        /// </summary>
        public string UploadScanData(string patientId, string examId, string workOrderId, string filePath, FISVidType fisVidType, string description, FISPatientScanInfo fisPatientInfo, string examRecordId = null, FISLib.Remedical.FISMeasuredResults fisMeasuredResults = null, FISLib.Remedical.FISCommentResults fisCommentResult = null, bool isScreenShotVersion = false)
        {
            try
            {
                // The old-server path ignores patientId, examRecordId, the measured and comment
                // results and isScreenShotVersion; only exam, work order, file, type, description
                // and patient info reach CreateScanData.
                if (FISIMPL.IsConnectWithOldServer)
                {
                    if (_remedical == null)
                    {
                        Logger.WriteLineError("Upload ScanData error: Remedical feature is null");
                        return null;
                    }
                    var patientInfo = FISConverter.ConvertFISPatientScanInfoToPatientScanInfo(fisPatientInfo);
                    // The record is created on the calling thread with status NotStarted, so its
                    // Id exists before this method returns.
                    var tmpScanData = _remedical.CreateScanData(examId, workOrderId, filePath, fisVidType, description, patientInfo, FRemedicals.UploadStatus.NotStarted);
                    if (tmpScanData == null)
                    {
                        Logger.WriteLineError($"Remedical create scan data is null when upload scan data");
                        return null;
                    }

                    // Copying the field into a local pins the feature instance for the background
                    // task, so an Update that swaps or clears _remedical during the one-second
                    // wait does not change which object uploads.
                    var remedical = _remedical;
                    // Fire-and-forget task: exceptions inside it never reach the outer catch, so
                    // it logs its own.
                    Task.Run(() =>
                    {
                        try
                        {
                            // sleep 1s for check data change
                            System.Threading.Thread.Sleep(1000);
                            // upload scan data
                            remedical.UploadScanData(tmpScanData);
                        }
                        catch (Exception ex)
                        {
                            Logger.WriteLineError($"RemedicalService Task UploadScanData Error:{ex}");
                        }
                    });

                    return tmpScanData.Id;
                }
                else
                {
                    // The V2 path has three cases, tried in order: an active live consultation, no
                    // exam record id, and an explicit exam record id.
                    if (_remedicalV2 == null)
                    {
                        Logger.WriteLineError("Upload ScanData error: RemedicalV2 feature is null");
                        return null;
                    }

                    // The three conversions run before the branch choice, so every V2 case sends
                    // the same converted patient, measure and comment data.
                    var patientInfo = FISConverter.ConvertFISPatientScanInfoToPatientScanInfo(fisPatientInfo);
                    var measuredResults = FISConverter.ConvertFISMeasuredResultsToMeasuredResultsDTO(fisMeasuredResults);
                    var commentResult = FISConverter.ConvertFISCommentResultsToScanImageDTO(fisCommentResult);

                    // A live consultation takes priority over examRecordId: when
                    // IsConsultationLiving is true and the code is non-empty, the consultation
                    // code becomes the record id and the examRecordId argument is ignored.
                    var consultationCode = LiveVideoStatusChecker.Instance.CurrentConsultationCode;
                    // Example: a live consultation with an empty code, such as "", fails this test
                    // and falls through to the examRecordId cases below.
                    if (LiveVideoStatusChecker.Instance.IsConsultationLiving && !string.IsNullOrEmpty(consultationCode))
                    {
                        var examRecord = new FRemedicals.vCloudExamRecord(consultationCode, examId, workOrderId);
                        // This overload takes a vCloudExamRecord and a final flag; the
                        // consultation branch passes true where the explicit-record branch below
                        // passes false.
                        var tmpScanData = _remedicalV2.CreateScanData(patientId, examRecord, filePath, fisVidType, description, patientInfo, FRemedicals.UploadStatus.NotStarted,
                            measuredResults, commentResult, isScreenShotVersion, true);
                        if (tmpScanData == null)
                        {
                            Logger.WriteLineError($"Remedical create scan data is null when upload scan data");
                            return null;
                        }

                        // Same local capture as the old-server path, so the queued upload keeps
                        // using this V2 instance.
                        var remedicalV2 = _remedicalV2;
                        Task.Run(() =>
                        {
                            try
                            {
                                // sleep 1s for check data change
                                System.Threading.Thread.Sleep(1000);
                                // upload scan data
                                remedicalV2.UploadScanData(tmpScanData);
                            }
                            catch (Exception ex)
                            {
                                Logger.WriteLineError($"RemedicalServiceV2 Task UploadScanData Error:{ex}");
                            }
                        });

                        return tmpScanData.Id;
                    }
                    else
                    {
                        // A null, empty or whitespace-only examRecordId selects the overload that
                        // takes examId and workOrderId directly, with no exam record object.
                        if (string.IsNullOrWhiteSpace(examRecordId))
                        {
                            var tmpScanData = _remedicalV2.CreateScanData(patientId, examId, workOrderId, filePath, fisVidType, description, patientInfo, FRemedicals.UploadStatus.NotStarted,
                              measuredResults, commentResult, isScreenShotVersion);
                            if (tmpScanData == null)
                            {
                                Logger.WriteLineError($"Remedical create scan data is null when upload scan data");
                                return null;
                            }

                            var remedicalV2 = _remedicalV2;
                            Task.Run(() =>
                            {
                                try
                                {
                                    // sleep 1s for check data change
                                    System.Threading.Thread.Sleep(1000);
                                    // upload scan data
                                    remedicalV2.UploadScanData(tmpScanData);
                                }
                                catch (Exception ex)
                                {
                                    Logger.WriteLineError($"RemedicalServiceV2 Task UploadScanData Error:{ex}");
                                }
                            });

                            return tmpScanData.Id;
                        }
                        else
                        {
                            // Here the caller's examRecordId, together with examId and
                            // workOrderId, forms the record, and the flag is false.
                            var examRecord = new FRemedicals.vCloudExamRecord(examRecordId, examId, workOrderId);
                            var tmpScanData = _remedicalV2.CreateScanData(patientId, examRecord, filePath, fisVidType, description, patientInfo, FRemedicals.UploadStatus.NotStarted,
                               measuredResults, commentResult, isScreenShotVersion, false);
                            if (tmpScanData == null)
                            {
                                Logger.WriteLineError($"Remedical create scan data is null when upload scan data");
                                return null;
                            }

                            var remedicalV2 = _remedicalV2;
                            Task.Run(() =>
                            {
                                try
                                {
                                    // sleep 1s for check data change
                                    System.Threading.Thread.Sleep(1000);
                                    // upload scan data
                                    remedicalV2.UploadScanData(tmpScanData);
                                }
                                catch (Exception ex)
                                {
                                    Logger.WriteLineError($"RemedicalServiceV2 Task UploadScanData Error:{ex}");
                                }
                            });

                            return tmpScanData.Id;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Synchronous failures, such as an exception in conversion or CreateScanData, end
                // here and return null like the other failure paths.
                Logger.WriteLineError($"RemedicalService UploadScanData Error:{ex}");

                return null;
            }
        }

        /// <summary>
        /// Re-queues existing scan data found by file path; paths with no match are skipped
        /// silently, and a null list throws inside the try and is only logged.
        /// </summary>
        public void ReUploadScanData(IEnumerable<string> fisVidDataFilePathList)
        {
            try
            {
                if (FISIMPL.IsConnectWithOldServer)
                {
                    if (_remedical == null)
                    {
                        Logger.WriteLineError("Reupload ScanData error: Remedical feature is null");
                        return;
                    }

                    // The scan data list is read once, before the loop, and each path is then
                    // searched within that snapshot.
                    var scanDatas = _remedical.GetScanDatas();
                    foreach (var vidDataFilePath in fisVidDataFilePathList)
                    {
                        // Case-insensitive match taking only the first hit: if two records share
                        // "C:\A.vid" and "c:\a.vid" is passed, only the first is re-uploaded.
                        var tmpScanData = scanDatas.FirstOrDefault((x) => string.Compare(x.VidFilePath, vidDataFilePath, StringComparison.OrdinalIgnoreCase) == 0);
                        if (tmpScanData != null)
                        {
                            // Status is forced to Waiting before UploadScanData; unlike a new
                            // upload, the call runs directly on the caller's thread with no
                            // background task or delay.
                            tmpScanData.ForceUpdateStaus(FRemedicals.UploadStatus.Waiting);
                            _remedical.UploadScanData(tmpScanData);
                        }
                    }
                }
                else
                {
                    if (_remedicalV2 == null)
                    {
                        Logger.WriteLineError("Reupload ScanData error: RemedicalV2 feature is null");
                        return;
                    }

                    var scanDatas = _remedicalV2.GetScanDatas();
                    foreach (var vidDataFilePath in fisVidDataFilePathList)
                    {
                        var tmpScanData = scanDatas.FirstOrDefault((x) => string.Compare(x.VidFilePath, vidDataFilePath, StringComparison.OrdinalIgnoreCase) == 0);
                        if (tmpScanData != null)
                        {
                            tmpScanData.ForceUpdateStaus(FRemedicals.UploadStatus.Waiting);
                            _remedicalV2.UploadScanData(tmpScanData);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.WriteLineError($"RemedicalService ReUploadScanData Error:{ex}");
            }
        }

        /// <summary>
        /// Same re-queue as ReUploadScanData, but each id is matched with string ==, an exact
        /// ordinal comparison.
        /// </summary>
        public void ReUploadScanDataByIds(IEnumerable<string> fisVidDataIds)
        {
            try
            {
                if (FISIMPL.IsConnectWithOldServer)
                {
                    if (_remedical == null)
                    {
                        Logger.WriteLineError("Reupload ScanData error: Remedical feature is null");
                        return;
                    }

                    var scanDatas = _remedical.GetScanDatas();
                    foreach (var vidDataId in fisVidDataIds)
                    {
                        // Only the first record with a given Id is re-uploaded; ids not found are
                        // skipped without logging.
                        var tmpScanData = scanDatas.FirstOrDefault((x) => x.Id == vidDataId);
                        if (tmpScanData != null)
                        {
                            tmpScanData.ForceUpdateStaus(FRemedicals.UploadStatus.Waiting);
                            _remedical.UploadScanData(tmpScanData);
                        }
                    }
                }
                else
                {
                    if (_remedicalV2 == null)
                    {
                        Logger.WriteLineError("Reupload ScanData error: RemedicalV2 feature is null");
                        return;
                    }

                    var scanDatas = _remedicalV2.GetScanDatas();
                    foreach (var vidDataId in fisVidDataIds)
                    {
                        var tmpScanData = scanDatas.FirstOrDefault((x) => x.Id == vidDataId);
                        if (tmpScanData != null)
                        {
                            tmpScanData.ForceUpdateStaus(FRemedicals.UploadStatus.Waiting);
                            _remedicalV2.UploadScanData(tmpScanData);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.WriteLineError($"RemedicalService ReUploadScanDataByIds Error:{ex}");
            }
        }

        /// <summary>
        /// Deletes the first scan data whose VidFilePath matches ignoring case; when nothing
        /// matches the call does nothing and logs nothing.
        /// </summary>
        public void DeleteScanData(string vidDataFilePath)
        {
            try
            {
                if (FISIMPL.IsConnectWithOldServer)
                {
                    if (_remedical == null)
                    {
                        Logger.WriteLineError("DeleteScanData error: Remedical feature is null");
                        return;
                    }

                    var scanDatas = _remedical.GetScanDatas();
                    var needDeleteScanData = scanDatas.FirstOrDefault((x) => string.Compare(x.VidFilePath, vidDataFilePath, StringComparison.OrdinalIgnoreCase) == 0);
                    if (needDeleteScanData != null)
                    {
                        needDeleteScanData.Delete();
                    }
                }
                else
                {
                    if (_remedicalV2 == null)
                    {
                        Logger.WriteLineError("DeleteScanData error: RemedicalV2 feature is null");
                        return;
                    }

                    var scanDatas = _remedicalV2.GetScanDatas();
                    var needDeleteScanData = scanDatas.FirstOrDefault((x) => string.Compare(x.VidFilePath, vidDataFilePath, StringComparison.OrdinalIgnoreCase) == 0);
                    if (needDeleteScanData != null)
                    {
                        needDeleteScanData.Delete();
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.WriteLineError($"RemedicalService DeleteScanData Error:{ex}");
            }
        }

        /// <summary>
        /// Deletes the first scan data whose Id equals the argument exactly; an unknown or null id
        /// leaves everything unchanged.
        /// </summary>
        public void DeleteScanDataById(string fisVidDataId)
        {
            try
            {
                if (FISIMPL.IsConnectWithOldServer)
                {
                    if (_remedical == null)
                    {
                        Logger.WriteLineError("DeleteScanDataById error: Remedical feature is null");
                        return;
                    }

                    var scanDatas = _remedical.GetScanDatas();
                    var needDeleteScanData = scanDatas.FirstOrDefault((x) => x.Id == fisVidDataId);
                    if (needDeleteScanData != null)
                    {
                        needDeleteScanData.Delete();
                    }
                }
                else
                {
                    if (_remedicalV2 == null)
                    {
                        Logger.WriteLineError("DeleteScanDataById error: RemedicalV2 feature is null");
                        return;
                    }

                    var scanDatas = _remedicalV2.GetScanDatas();
                    var needDeleteScanData = scanDatas.FirstOrDefault((x) => x.Id == fisVidDataId);
                    if (needDeleteScanData != null)
                    {
                        needDeleteScanData.Delete();
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.WriteLineError($"RemedicalService DeleteScanDataById Error:{ex}");
            }
        }

        /// <summary>
        /// Projects every record returned by GetScanDatas into FISVidData with Id, path and status,
        /// with no filtering by status in this method, and returns null when the feature is
        /// missing, GetScanDatas returns null, or an exception is caught.
        /// </summary>
        public IEnumerable<FISVidData> LoadFailedScanDatas()
        {
            try
            {
                if (FISIMPL.IsConnectWithOldServer)
                {
                    if (_remedical == null)
                    {
                        Logger.WriteLineError("Load Failed ScanDatas error: Remedical feature is null");
                        return null;
                    }

                    var scanDatas = _remedical.GetScanDatas();
                    // Select is deferred LINQ, so the projection runs when the caller enumerates
                    // the result, outside this method's try block.
                    return scanDatas?.Select(d => new FISVidData { Id = d.Id, VidFilePath = d.VidFilePath, Status = d.Status });
                }
                else
                {
                    if (_remedicalV2 == null)
                    {
                        Logger.WriteLineError("Load Failed ScanDatas error: Remedical feature is null");
                        return null;
                    }

                    var scanDatas = _remedicalV2.GetScanDatas();
                    return scanDatas?.Select(d => new FISVidData { Id = d.Id, VidFilePath = d.VidFilePath, Status = d.Status });
                }
            }
            catch (Exception ex)
            {
                Logger.WriteLineError($"RemedicalService LoadFailedScanDatas Error:{ex}");

                return null;
            }
        }

        /// <summary>
        /// Shared handler for the ScanDataChanged events of both backends; it forwards the change
        /// type unchanged and copies only Id, Status and VidFilePath from the scan data.
        /// </summary>
        private void OnScanDataChanged(object sender, ScanDataChangedEventArgs e)
        {
            try
            {
                var vidData = new FISVidData
                {
                    Id = e.ScanData.Id,
                    Status = e.ScanData.Status,
                    VidFilePath = e.ScanData.VidFilePath
                };

                var args = new FISVidDataChangedEventArgs(e.ChangeType, vidData);
                // In JSON-RPC mode the change goes out only as a RemedicalScanDataChanged
                // notification and FISScanDataChanged is not raised; otherwise only the event is
                // raised.
                if (FISIMPL.IsRunningJsonRpcMode)
                {
                    var tmpArgs = new FISNotificationArgs
                    {
                        Params = args,
                        NotificationType = FISNotificationType.RemedicalScanDataChanged
                    };
                    NotificationSender.SendNotification(tmpArgs);
                }
                else
                {
                    FISScanDataChanged?.Invoke(this, args);
                }
            }
            catch (Exception ex)
            {
                Logger.WriteLineError($"RemedicalService OnScanDataChanged Error:{ex}");
            }
        }

        /// <summary>
        /// Forwards report upload results from the V2 feature, and the failure results
        /// UploadReportData builds itself, using the same JSON-RPC-or-event routing as scan data
        /// changes.
        /// </summary>
        private void OnUploadReportResultChanged(object sender, FRemedicals.UploadReportResultEventArgs e)
        {
            try
            {
                // The success flag, report id and exam id are copied as they are; null ids from
                // the UploadReportData catch path pass through unchanged.
                var tmpArgs = new FISUploadReportResultEventArgs(e.IsSuccess, e.ReportId, e.ExamId);
                if (FISIMPL.IsRunningJsonRpcMode)
                {
                    var args = new FISNotificationArgs
                    {
                        Params = tmpArgs,
                        NotificationType = FISNotificationType.UploadReportResultChanged
                    };
                    NotificationSender.SendNotification(args);
                }
                else
                {
                    FISUploadReportResultChanged?.Invoke(this, tmpArgs);
                }
            }
            catch (Exception ex)
            {
                Logger.WriteLineError($"RemedicalService OnUploadReportResultChanged Error:{ex}");
            }
        }

        /// <summary>
        /// Forwards to the active backend's ClearExamRecorderCache; a missing feature is logged and
        /// nothing is cleared.
        /// </summary>
        public void ClearExamRecorderCache()
        {
            try
            {
                if (FISIMPL.IsConnectWithOldServer)
                {
                    if (_remedical == null)
                    {
                        Logger.WriteLineError("Clear Exam Recorder Cache error: Remedical feature is null");
                        return;
                    }

                    _remedical.ClearExamRecorderCache();
                }
                else
                {
                    if (_remedicalV2 == null)
                    {
                        Logger.WriteLineError("Clear Exam Recorder Cache error: RemedicalV2 feature is null");
                        return;
                    }

                    _remedicalV2.ClearExamRecorderCache();
                }
            }
            catch (Exception ex)
            {
                Logger.WriteLineError($"RemedicalService ClearExamRecorderCache Error:{ex}");
            }
        }

        /// <summary>
        /// Releases both features through the normal swap logic, which unhooks their events and
        /// disposes them; Update and UpdateV2 each catch their own errors, so a failure in the
        /// first does not stop the second.
        /// </summary>
        public void Dispose()
        {
            try
            {
                Update(null);
                UpdateV2(null);
            }
            catch (Exception ex)
            {
                Logger.WriteLineError($"RemedicalService Dispose Error:{ex}");
            }
        }

        /// <summary>
        /// V2-only; against an old server, or without a V2 feature, it logs and returns false;
        /// otherwise the V2 result is returned unchanged.
        /// </summary>
        public bool FinishvCloudExam(string examId)
        {
            try
            {
                if (FISIMPL.IsConnectWithOldServer)
                {
                    Logger.WriteLineError("Old Server doen't support FinishvCloudExam");
                    return false;
                }
                if (_remedicalV2 == null)
                {
                    Logger.WriteLineError("FinishvCloudExam error: Remedical feature is null");
                    return false;
                }

                return _remedicalV2.FinishvCloudExam(examId);
            }
            catch (Exception ex)
            {
                Logger.WriteLineError($"RemedicalService FinishvCloudExam Error:{ex}");

                return false;
            }
        }

        /// <summary>
        /// The result list is created before the try so every early return yields an empty list
        /// rather than null.
        /// </summary>
        public List<FISvCloudExamInfo> GetvCloudExamList()
        {
            var result = new List<FISvCloudExamInfo>();
            try
            {
                if (FISIMPL.IsConnectWithOldServer)
                {
                    Logger.WriteLineError("Old Server doen't support GetvCloudExamList");
                    return result;
                }
                if (_remedicalV2 == null)
                {
                    Logger.WriteLineError("GetvCloudExamList error: Remedical feature is null");
                    return result;
                }

                var examInfos = _remedicalV2.GetvCloudExamList();
                if (examInfos == null)
                {
                    return result;
                }

                // Entries the converter turns into null are dropped, so the list can be shorter
                // than what the backend returned.
                foreach (var examInfo in examInfos)
                {
                    var tmpExamInfoDTO = FISConverter.ConvertvCloudExamInfoToFISvCloudExamInfo(examInfo);
                    if (tmpExamInfoDTO != null)
                    {
                        result.Add(tmpExamInfoDTO);
                    }
                }

                return result;
            }
            catch (Exception ex)
            {
                Logger.WriteLineError($"RemedicalService GetvCloudExamList Error:{ex}");

                // A new empty list is returned here, so a partially filled result is discarded
                // after an exception.
                return new List<FISvCloudExamInfo>();
            }
        }

        /// <summary>
        /// V2-only; the backend result is passed straight to the converter, null included, and any
        /// failure yields null.
        /// </summary>
        public FISvCloudExamInfo GetvCloudExamInfo(string examRecordId)
        {
            try
            {
                if (FISIMPL.IsConnectWithOldServer)
                {
                    Logger.WriteLineError("Old Server doen't support GetvCloudExamInfo");
                    return null;
                }
                if (_remedicalV2 == null)
                {
                    Logger.WriteLineError("GetvCloudExamInfo error: RemedicalV2 feature is null");
                    return null;
                }

                return FISConverter.ConvertvCloudExamInfoToFISvCloudExamInfo(_remedicalV2.GetvCloudExamInfo(examRecordId));
            }
            catch (Exception ex)
            {
                Logger.WriteLineError($"RemedicalService GetvCloudExamInfo Error:{ex}");

                return null;
            }
        }

        /// <summary>
        /// V2-only pass-through of the backend's code, or null on an old server, a missing feature
        /// or an exception.
        /// </summary>
        public string GetCollcetingRecordCode()
        {
            try
            {
                if (FISIMPL.IsConnectWithOldServer)
                {
                    Logger.WriteLineError("Old Server doen't support GetCollcetingRecordCode");
                    return null;
                }
                if (_remedicalV2 == null)
                {
                    Logger.WriteLineError("GetCollcetingRecordCode error: RemedicalV2 feature is null");
                    return null;
                }

                return _remedicalV2.GetCollcetingRecordCode();
            }
            catch (Exception ex)
            {
                Logger.WriteLineError($"RemedicalService GetCollcetingRecordCode Error:{ex}");

                return null;
            }
        }

        /// <summary>
        /// Returns false without calling the backend for an old server (with no log), a missing V2
        /// feature, or a null or empty list.
        /// </summary>
        public bool UpdateExamPairInfo(List<FISExamPairInfo> fisExamPairInfos)
        {
            try
            {
                if (FISIMPL.IsConnectWithOldServer)
                {
                    return false;
                }
                if (_remedicalV2 == null)
                {
                    Logger.WriteLineError("UpdateExamIdInfo error: RemedicalV2 feature is null");
                    return false;
                }

                if (fisExamPairInfos == null || fisExamPairInfos.Count == 0)
                {
                    return false;
                }

                var vCloudExamPair = new List<FRemedicals.ExamPairInfo>();
                // Items the converter maps to null are left out; if every item is dropped, an
                // empty list is still passed to UpdateExamPairInfo.
                foreach (var item in fisExamPairInfos)
                {
                    var tmpVCloudExamPair = FISConverter.ConvertFISExamPairInfoToExamPairInfo(item);
                    if (tmpVCloudExamPair != null)
                    {
                        vCloudExamPair.Add(tmpVCloudExamPair);
                    }
                }

                return _remedicalV2.UpdateExamPairInfo(vCloudExamPair);
            }
            catch (Exception ex)
            {
                Logger.WriteLineError($"RemedicalService GetCollcetingRecordCode Error:{ex}");

                return false;
            }
        }

        /// <summary>
        /// The lookup key depends on the server: the old server searches by patientId and ignores
        /// examId, while V2 searches by examId and ignores patientId.
        /// </summary>
        public List<FISReportImageInfo> GetReportImages(string patientId, string examId)
        {
            var result = new List<FISReportImageInfo>();
            try
            {
                if (FISIMPL.IsConnectWithOldServer)
                {
                    if (_remedical == null)
                    {
                        Logger.WriteLineError("GetReportImages error: Remedical feature is null");
                        return new List<FISReportImageInfo>();
                    }

                    var needConvertReportImageInfos = _remedical.GetReportImagesByPatientId(patientId);
                    // When the backend returns null the branch is skipped and control falls
                    // through to the final return of the empty result.
                    if (needConvertReportImageInfos != null)
                    {
                        foreach (var item in needConvertReportImageInfos)
                        {
                            var tmpReportImageInfo = FISConverter.ConvertReportImageInfoToFISReportImageInfo(item);
                            if (tmpReportImageInfo != null)
                            {
                                result.Add(tmpReportImageInfo);
                            }
                        }

                        return result;
                    }
                }
                else
                {
                    if (_remedicalV2 == null)
                    {
                        Logger.WriteLineError("GetReportImages error: RemedicalV2 feature is null");
                        return new List<FISReportImageInfo>();
                    }

                    var needConvertReportImageInfos = _remedicalV2.GetReportImagesByExamId(examId);
                    if (needConvertReportImageInfos != null)
                    {
                        foreach (var item in needConvertReportImageInfos)
                        {
                            var tmpReportImageInfo = FISConverter.ConvertReportImageInfoToFISReportImageInfo(item);
                            if (tmpReportImageInfo != null)
                            {
                                result.Add(tmpReportImageInfo);
                            }
                        }

                        return result;
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.WriteLineError($"RemedicalService ReUploadScanDataByIds Error:{ex}");
            }

            // After a caught exception the result is returned as it stands, so entries added
            // before the failure are kept.
            return result;
        }

        /// <summary>
        /// Returns nothing; the outcome comes back only through the report-result notification or
        /// event.
        /// </summary>
        public void UploadReportData(FISReportInfoDTO fisReportInfoDTO)
        {
            try
            {
                // An old server cannot take reports, so a failure result is raised at once for
                // this report.
                if (FISIMPL.IsConnectWithOldServer)
                {
                    // If fisReportInfoDTO is null, reading ReportId here throws; the catch below
                    // then raises the failure with null ids.
                    OnUploadReportResultChanged(this, new FRemedicals.UploadReportResultEventArgs(false, fisReportInfoDTO.ReportId, fisReportInfoDTO.ExamId));
                    return;
                }

                if (_remedicalV2 == null)
                {
                    Logger.WriteLineError("UploadReportData error: RemedicalV2 feature is null");
                    OnUploadReportResultChanged(this, new FRemedicals.UploadReportResultEventArgs(false, fisReportInfoDTO.ReportId, fisReportInfoDTO.ExamId));
                    return;
                }

                // On success no event is raised here; any result for this upload comes from the V2
                // feature's UploadReportResultChanged, which is forwarded through
                // OnUploadReportResultChanged.
                var convertedReportDTO = FISConverter.ConvertFISReportInfoDTOToReportInfoDTO(fisReportInfoDTO);
                _remedicalV2.UploadReport(convertedReportDTO);
            }
            catch (Exception ex)
            {
                Logger.WriteLineError($"RemedicalService UploadReportData Error:{ex}");
                // Null-conditional access lets the failure result go out even when the DTO itself
                // was null.
                OnUploadReportResultChanged(this, new FRemedicals.UploadReportResultEventArgs(false, fisReportInfoDTO?.ReportId, fisReportInfoDTO?.ExamId));
            }
        }
    }
}
