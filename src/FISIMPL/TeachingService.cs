/*
 * Wraps the terminal's teaching feature behind ITeachingService. Update attaches to the feature
 * object obtained from the terminal, and each public method forwards to it. When no feature is
 * attached or a call throws, a method logs and returns null, FISStudentAccountState.Null or
 * nothing. Changes reported by the feature are converted into FIS types and then either sent as
 * JSON-RPC notifications or raised as this class's own events, depending on
 * FISIMPL.IsRunningJsonRpcMode. The _teaching field is the only shared state, so Update must run
 * before the other methods do anything; Dispose detaches and disposes the feature through
 * Update(null).
 */
using System;
using System.Collections.Generic;
using System.Linq;
using FISLib;
using FISLib.Notification;
using FISLib.Remedical;
using FISLib.Teaching;
using Alsaren.IUS.Common.Log;
using Alsaren.vCloud.Common.FIS;
using Alsaren.vCloud.Common.FIS.Remedicals;
using Alsaren.vCloud.Common.FIS.Teaching;
using FISStudentAccountState = FISLib.Teaching.FISStudentAccountState;

namespace FISIMPL
{
    internal class TeachingService : ITeachingService
    {
        /// <summary>
        /// Feature attached by Update. It is null until Update receives a terminal that provides
        /// one, and again after Dispose; every public method checks it before use.
        /// </summary>
        private ITeaching _teaching;

        public event EventHandler<FISStudentAccountState> StudentAccountStateChanged;
        public event EventHandler<FISVidDataChangedEventArgs> CaptureDataChanged;

        /// <summary>
        /// Swaps the attached feature when the terminal yields a different instance. Passing null,
        /// or a terminal without the feature, detaches and disposes the current one. Failures are
        /// logged, not thrown.
        /// </summary>
        internal void Update(IvCloudTerminal vcloudTerminal)
        {
            try
            {
                var newTeaching = vcloudTerminal?.GetFeature<ITeaching>(TerminalFeatureType.Teaching);

                // Reference comparison: if the terminal returns the same object again, the
                // subscriptions stay as they are, so the handlers are never attached twice.
                if (!ReferenceEquals(newTeaching, _teaching))
                {
                    if (_teaching != null)
                    {
                        // Handlers are removed before Dispose so the replaced feature cannot call
                        // back into this service.
                        _teaching.CaptureDataChanged -= OnCaptureDataChanged;
                        _teaching.StudentAccountStateChanged -= OnStudentAccountStateChanged;
                        _teaching.Dispose();
                        _teaching = null;
                    }

                    _teaching = newTeaching;

                    if (_teaching != null)
                    {
                        _teaching.CaptureDataChanged += OnCaptureDataChanged;
                        _teaching.StudentAccountStateChanged += OnStudentAccountStateChanged;
                    }
                }
            }
            catch (Exception exc)
            {
                Logger.WriteLineError($"TeachingService Update Error:{exc}");
            }
        }

        private void OnStudentAccountStateChanged(object sender, Alsaren.vCloud.Common.FIS.Teaching.StudentAccountState e)
        {
            try
            {
                // Converts the feature's state value to the FIS type by cast before forwarding it.
                var accountState = (FISStudentAccountState)e;

                // In JSON-RPC mode the change goes out only as a notification and
                // StudentAccountStateChanged is not raised; otherwise only the event fires.
                if (FISIMPL.IsRunningJsonRpcMode)
                {
                    Logger.WriteLineDebug($"TeachingService OnCaptureDataChanged. FISStudentAccountState: {accountState}");

                    var args = new FISNotificationArgs()
                    {
                        Params = accountState,
                        NotificationType = FISNotificationType.NOTIFY_TEST_TEACHING_Student_Account_StateChanged
                    };
                    NotificationSender.SendNotification(args);
                }
                else
                {
                    StudentAccountStateChanged?.Invoke(this, accountState);
                }
            }
            catch (Exception exc)
            {
                Logger.WriteLineError($"TeachingService OnStudentAccountStateChanged Error:{exc}");
            }
        }

        private void OnCaptureDataChanged(object sender, CaptureDataChangedArgs e)
        {
            try
            {
                // Copies only Status, VidFilePath and Id into a new FISVidData; the change type
                // travels separately in the event args.
                var vidData = new FISVidData
                {
                    Status = e.CaptureData.Status,
                    VidFilePath = e.CaptureData.VidFilePath,
                    Id = e.CaptureData.Id,
                };

                var captureDataChangedEventArgs = new FISVidDataChangedEventArgs(e.ChangeType, vidData);

                // Same routing as for account state: the notification and the event are exclusive.
                if (FISIMPL.IsRunningJsonRpcMode)
                {
                    Logger.WriteLineDebug($"TeachingService OnCaptureDataChanged. FISVidDataChangedEventArgs: {captureDataChangedEventArgs}");

                    var args = new FISNotificationArgs()
                    {
                        Params = captureDataChangedEventArgs,
                        NotificationType = FISNotificationType.NOTIFY_TEST_Teaching_Capture_Data_Changed
                    };
                    NotificationSender.SendNotification(args);
                }
                else
                {
                    CaptureDataChanged?.Invoke(this, captureDataChangedEventArgs);
                }

            }
            catch (Exception exc)
            {
                Logger.WriteLineError($"TeachingService OnCaptureDataChanged Error:{exc}");
            }
        }

        public FISStudentAccountState StudentLogin(string accountName, string password)
        {
            try
            {
                // Logs only whether a non-empty password was supplied, as true or false, never the
                // password text.
                Logger.WriteLineInfo($"TeachingService StudentLogin, accountName:{accountName},password:{(!string.IsNullOrEmpty(password) ? "true" : "false")}");
                if (_teaching == null)
                {
                    Logger.WriteLineError("Student Login error: Teaching feature is null");
                    // FISStudentAccountState.Null is the failure result both here and when the
                    // feature throws.
                    return FISStudentAccountState.Null;
                }

                return _teaching.StudentLogin(accountName, password);
            }
            catch (Exception exc)
            {
                Logger.WriteLineError($"TeachingService StudentLogin Error:{exc}");
                return FISStudentAccountState.Null;
            }
        }

        public void StudentLogOff()
        {
            try
            {
                if (_teaching == null)
                {
                    Logger.WriteLineError("Student Log off error: Teaching feature is null");
                    return;
                }

                _teaching.StudentLogOff();
            }
            catch (Exception exc)
            {
                Logger.WriteLineError($"TeachingService StudentLogOff Error:{exc}");
            }
        }

        public void UploadCaptureData(string filePath, FISUploadStatus status)
        {
            try
            {
                if (_teaching == null)
                {
                    Logger.WriteLineError("Upload Capture Data error: Teaching feature is null");
                    return;
                }

                Logger.WriteLineDebug("Upload Capture Data: " + filePath);
                // The feature builds the capture-data object from the path and status. A null
                // result means nothing is uploaded.
                var captureData = _teaching.CreateCaptureData(filePath, status);
                if (captureData == null)
                {
                    Logger.WriteLineError("Remedical create scan data is null when upload scan data");
                    return;
                }

                _teaching.UploadCaptureData(captureData);
            }
            catch (Exception exc)
            {
                Logger.WriteLineError($"TeachingService UploadCaptureData Error:{exc}");
            }
        }

        /// <summary>
        /// Re-uploads only paths that match capture data the feature already holds; paths with no
        /// match are skipped without a log entry.
        /// </summary>
        public void ReUploadCaptureData(IEnumerable<string> captureDataFilePathList)
        {
            try
            {
                if (_teaching == null)
                {
                    Logger.WriteLineError("Reupload Capture Data error: Teaching feature is null");
                    return;
                }

                var existedCaptureDataList = _teaching.GetCaptureDatas();

                foreach (var captureDataFilePath in captureDataFilePathList)
                {
                    // Matching is ordinal and case-insensitive, so Scan.vid and scan.VID select
                    // the same item. Only the first match is used.
                    var captureData = existedCaptureDataList.FirstOrDefault(x => string.Compare(x.VidFilePath, captureDataFilePath, StringComparison.OrdinalIgnoreCase) == 0);

                    if (captureData != null)
                    {
                        // The status is forced to UploadStatus.Old before each upload of an
                        // existing item.
                        captureData.ForceUpdateStaus(UploadStatus.Old);
                        _teaching.UploadCaptureData(captureData);
                    }
                }
            }
            catch (Exception exc)
            {
                Logger.WriteLineError($"TeachingService ReUploadCaptureData Error:{exc}");
            }
        }

        public string GetUniqueCode()
        {
            try
            {
                if (_teaching == null)
                {
                    Logger.WriteLineError("Get Unique Code error: Teaching feature is null");
                    return null;
                }

                return _teaching.GetUniqueCode();
            }
            catch (Exception exc)
            {
                Logger.WriteLineError($"TeachingService GetUniqueCode Error:{exc}");
                return null;
            }
        }

        public FISStudentInfo GetCurrentStudentInfo()
        {
            try
            {
                if (_teaching == null)
                {
                    Logger.WriteLineError("GetCurrentStudentInfo error: Teaching feature is null");
                    return null;
                }

                // Builds a new FISStudentInfo from the feature's current student id and name on
                // every call.
                return new FISStudentInfo(_teaching.StudentId, _teaching.StudentName);
            }
            catch (Exception exc)
            {
                Logger.WriteLineError($"TeachingService GetCurrentStudentInfo Error:{exc}");
                return null;
            }
        }

        /// <summary>
        /// Deletes the first capture data whose path matches filePath case-insensitively; if
        /// nothing matches, it does nothing.
        /// </summary>
        public void DeleteCaptureData(string filePath)
        {
            try
            {
                if (_teaching == null)
                {
                    Logger.WriteLineError("DeleteCaptureData error: Teaching feature is null");
                    return;
                }

                var captureDataList = _teaching.GetCaptureDatas().ToList();
                var captureData = captureDataList.FirstOrDefault(x => string.Compare(x.VidFilePath, filePath, StringComparison.OrdinalIgnoreCase) == 0);

                if (captureData != null)
                {
                    captureData.Delete();
                }
            }
            catch (Exception exc)
            {
                Logger.WriteLineError($"TeachingService DeleteCaptureData Error:{exc}");
            }
        }

        /// <summary>
        /// Routes through Update(null), which unsubscribes, disposes and clears the feature. A
        /// second call finds nothing to release.
        /// </summary>
        public void Dispose()
        {
            try
            {
                Update(null);
            }
            catch (Exception exc)
            {
                Logger.WriteLineError($"TeachingService Dispose Error:{exc}");
            }
        }
    }
}
