/*
 * Connects an after-sales terminal feature to its clients, in both directions. Update and UpdateV2
 * attach to whichever IAfterSales or IAfterSalesV2 instance the terminal exposes. The private
 * handlers convert that feature's model objects with FISConverter and pass them on, either as a
 * JSON-RPC notification through NotificationSender or as a .NET event of this class, chosen by
 * FISIMPL.IsRunningJsonRpcMode when each one fires. The public operations go the other way: each
 * picks the V1 or V2 feature from FISIMPL.IsConnectWithOldServer, logs and returns (or reports
 * result code 2 for transfers) when that feature is null, and otherwise forwards the call. File
 * transfers run under Task.Run and report progress and a final result through the same two routes,
 * while the shared _downloadCTS and _uploadCTS fields let StopDownload and StopUpload cancel the
 * most recently started transfer.
 */
using System;
using System.Collections.Generic;
using Alsaren.IUS.Common.Log;
using FISLib;
using Alsaren.vCloud.Common.FIS.AfterSales.Model;
using FISLib.AfterSales;
using Alsaren.vCloud.Common.FIS.AfterSales;
using System.Threading.Tasks;
using Alsaren.vCloud.Common.FIS;
using System.Threading;
using System.IO;
using Alsaren.vCloud.FIS.CrossPlatform.Common.Helper;
using FISLib.Notification;

namespace FISIMPL
{
    /// <summary>
    /// Holds at most one V1 and one V2 feature, and both may be held at once with all their events
    /// subscribed; outgoing calls, however, go only to the one that IsConnectWithOldServer selects
    /// at the moment of the call. Every member catches and logs its own exceptions instead of
    /// throwing to the caller.
    /// </summary>
    internal class AfterSalesService : IAfterSalesService
    {
        /// <summary>
        /// V1 feature, used for outgoing calls when IsConnectWithOldServer is true; it is replaced
        /// and disposed only inside Update, so the four handlers below are subscribed exactly while
        /// it is held.
        /// </summary>
        private IAfterSales _afterSales;
        /// <summary>
        /// V2 feature, used when IsConnectWithOldServer is false; UpdateV2 also wires its
        /// FISSDKPatchDownloadFinished event, which has no V1 counterpart here.
        /// </summary>
        private IAfterSalesV2 _afterSalesV2;
        /// <summary>
        /// Source of the most recently started download, shared by DownloadFile and
        /// DownloadLargeFile in both branches. Each new download overwrites it, so StopDownload
        /// reaches only the latest one, while an earlier task keeps checking the source it captured
        /// in its own local.
        /// </summary>
        private CancellationTokenSource _downloadCTS = null;
        /// <summary>
        /// Source of the most recently started upload; overwritten by each UploadFile call in the
        /// same way as _downloadCTS, and read only by StopUpload.
        /// </summary>
        private CancellationTokenSource _uploadCTS = null;

        /// <summary>
        /// Raised only outside JSON-RPC mode; in JSON-RPC mode the feature's restart event is
        /// dropped and no notification replaces it.
        /// </summary>
        public event EventHandler RestartEventForSonopost;

        /// <summary>
        /// Receives master info already converted by FISConverter, never the feature's own model
        /// object.
        /// </summary>
        public event EventHandler<FISMasterInfo> MasterChanged;

        /// <summary>
        /// Receives the converted remote-maintenance info whose parameter list is built in
        /// OnRemoteMaintenanceEvent.
        /// </summary>
        public event EventHandler<FISRemoteMaintenanceInfo> RemoteMaintenanceEvent;

        public event EventHandler<FISProcessInfo> ProcessChanged;

        /// <summary>
        /// Carries the integer codes set below: 1 when a transfer that was not cancelled leaves a
        /// file at the target path, 2 when the feature is null, the file is absent or the task
        /// throws, and 3 after cancellation.
        /// </summary>
        public event EventHandler<int> DownloadResultRaised;

        /// <summary>
        /// Carries either the uploaded file's token or the text "2" or "3", which mirror the
        /// integer codes the JSON-RPC notification uses for failure and cancellation, so a
        /// subscriber has to tell a token apart from those two strings.
        /// </summary>
        public event EventHandler<string> UploadResultRaised;

        /// <summary>
        /// Values pass through unchanged from the feature's progress callback; their range is
        /// whatever the feature reports.
        /// </summary>
        public event EventHandler<double> DownloadProgressChanged;

        public event EventHandler<double> UploadProgressChanged;

        #region Update For IvCloudTerminal
        /// <summary>
        /// Swaps in the V1 feature the given terminal exposes. A null terminal yields null through
        /// the ?. operator, which detaches and disposes the current feature and leaves none; when
        /// the terminal returns the instance already held, nothing changes, so repeated calls never
        /// subscribe twice.
        /// </summary>
        internal void Update(IvCloudTerminal vcloudTerminal)
        {
            try
            {
                IAfterSales updateAfterSales = vcloudTerminal?.GetFeature<IAfterSales>(TerminalFeatureType.AfterSales);
                // Reference comparison: only a different instance, or a change to or from null,
                // triggers the swap.
                if (updateAfterSales != _afterSales)
                {
                    // Handlers come off before Dispose so the old feature holds no delegates into
                    // this service once it is released.
                    if (_afterSales != null)
                    {
                        _afterSales.MasterChanged -= OnMasterChanged;
                        _afterSales.ProcessChanged -= OnProcessChanged;
                        _afterSales.RemoteMaintenanceEvent -= OnRemoteMaintenanceEvent;
                        _afterSales.RestartEventForSonopost -= OnRestartEventForSonopost;
                        _afterSales.Dispose();
                        // Cleared before the reassignment so that, if anything above throws, the
                        // field is not left pointing at a disposed feature.
                        _afterSales = null;
                    }

                    _afterSales = updateAfterSales;

                    // Only the four shared events are wired for V1; the patch-download event
                    // exists only on the V2 path.
                    if (_afterSales != null)
                    {
                        _afterSales.MasterChanged += OnMasterChanged;
                        _afterSales.ProcessChanged += OnProcessChanged;
                        _afterSales.RemoteMaintenanceEvent += OnRemoteMaintenanceEvent;
                        _afterSales.RestartEventForSonopost += OnRestartEventForSonopost;
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.WriteLineError(string.Format("AfterSalesService Update Error:{0}", ex));
            }
        }

        /// <summary>
        /// Same swap as Update for the V2 feature, plus the patch-download event. The subscribe and
        /// unsubscribe lists must stay matched, or a disposed feature would keep a delegate to one
        /// of this service's handlers.
        /// </summary>
        internal void UpdateV2(IvCloudTerminalV2 vcloudTerminalV2)
        {
            try
            {
                IAfterSalesV2 updateAfterSalesV2 = vcloudTerminalV2?.GetFeature<IAfterSalesV2>(TerminalFeatureType.AfterSales);
                if (updateAfterSalesV2 != _afterSalesV2)
                {
                    if (_afterSalesV2 != null)
                    {
                        _afterSalesV2.MasterChanged -= OnMasterChanged;
                        _afterSalesV2.ProcessChanged -= OnProcessChanged;
                        _afterSalesV2.RemoteMaintenanceEvent -= OnRemoteMaintenanceEvent;
                        _afterSalesV2.RestartEventForSonopost -= OnRestartEventForSonopost;
                        _afterSalesV2.FISSDKPatchDownloadFinished -= this.OnFISSDKPatchDownloadFinished;
                        _afterSalesV2.Dispose();
                        _afterSalesV2 = null;
                    }

                    _afterSalesV2 = updateAfterSalesV2;

                    // Subscriptions are added only after the field is set, so a handler that fires
                    // at once already sees the new feature in _afterSalesV2.
                    if (_afterSalesV2 != null)
                    {
                        _afterSalesV2.MasterChanged += OnMasterChanged;
                        _afterSalesV2.ProcessChanged += OnProcessChanged;
                        _afterSalesV2.RemoteMaintenanceEvent += OnRemoteMaintenanceEvent;
                        _afterSalesV2.RestartEventForSonopost += OnRestartEventForSonopost;
                        _afterSalesV2.FISSDKPatchDownloadFinished += this.OnFISSDKPatchDownloadFinished;
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.WriteLineError(string.Format("AfterSalesService UpdateV2 Error:{0}", ex));
            }
        }

        /// <summary>
        /// Only JSON-RPC clients learn of a finished patch download: the notification carries no
        /// parameters, and outside JSON-RPC mode the event goes nowhere because this class has no
        /// matching public event.
        /// </summary>
        private void OnFISSDKPatchDownloadFinished(object sender, EventArgs e)
        {
            try
            {
                if (FISIMPL.IsRunningJsonRpcMode)
                {
                    NotificationSender.SendNotification(new FISNotificationArgs { NotificationType = FISNotificationType.AfterSales_FISApplyOnlinePatchResultRaised, Params = null });
                }
            }
            catch (Exception ex)
            {
                Logger.WriteLineError(string.Format("AfterSalesService OnFISSDKPatchDownloadFinished Error:{0}", ex));
            }
        }

        /// <summary>
        /// The inverse of the patch handler: it is forwarded only as the .NET event, with the
        /// feature's own EventArgs passed through unchanged.
        /// </summary>
        private void OnRestartEventForSonopost(object sender, EventArgs e)
        {
            try
            {
                if (!FISIMPL.IsRunningJsonRpcMode)
                {
                    RestartEventForSonopost?.Invoke(this, e);
                }
            }
            catch (Exception ex)
            {
                Logger.WriteLineError(string.Format("AfterSalesService OnRestartEventForSonopost Error:{0}", ex));
            }
        }

        /// <summary>
        /// Copies each addition parameter through FISConverter into a new list, then builds the FIS
        /// info from the type, the sender id and that list, so subscribers get only converted
        /// objects. An empty Parameters collection gives an empty list; a conversion that throws
        /// aborts the whole event, which is then only logged.
        /// </summary>
        private void OnRemoteMaintenanceEvent(object sender, Alsaren.vCloud.Common.FIS.AfterSales.Model.RemoteMaintenanceInfo remoteMaintenanceInfo)
        {
            try
            {
                List<FISAdditionParameter> fisParameters = new();

                foreach (Alsaren.vCloud.Common.FIS.AfterSales.Model.AdditionParameter parameter in remoteMaintenanceInfo.Parameters)
                {
                    FISAdditionParameter fisParameter =  FISConverter.ConvertAdditionParameterToFISAdditionParameter(parameter);
                    fisParameters.Add(fisParameter);
                }

                // Built before the mode check, so both routes receive the same object.
                FISRemoteMaintenanceInfo fisRemoteMaintenanceInfo = new(remoteMaintenanceInfo.RemoteMaintenanceType, remoteMaintenanceInfo.SenderId, fisParameters);

                if (FISIMPL.IsRunningJsonRpcMode)
                {
                    NotificationSender.SendNotification(new FISNotificationArgs { NotificationType = FISNotificationType.AfterSales_FISRemoteMaintenanceEventRaised, Params = fisRemoteMaintenanceInfo });
                }
                else
                {
                    RemoteMaintenanceEvent?.Invoke(this, fisRemoteMaintenanceInfo);
                }
            }
            catch (Exception ex)
            {
                Logger.WriteLineError(string.Format("AfterSalesService OnRemoteMaintenanceEvent Error:{0}", ex));
            }
        }

        /// <summary>
        /// Converts the master info and sends it by the route the mode flag selects at the time the
        /// event fires, so a mode change between two events switches routes without any
        /// resubscription.
        /// </summary>
        private void OnMasterChanged(object sender, Alsaren.vCloud.Common.FIS.AfterSales.Model.MasterInfo e)
        {
            try
            {
                FISMasterInfo fisMasterInfo = FISConverter.ConvertMasterInfoToFISMasterInfo(e);

                if (FISIMPL.IsRunningJsonRpcMode)
                {
                    NotificationSender.SendNotification(new FISNotificationArgs { NotificationType = FISNotificationType.AfterSales_FISMasterInfoChanged, Params = fisMasterInfo });
                }
                else
                {
                    MasterChanged?.Invoke(this, fisMasterInfo);
                }
            }
            catch (Exception ex)
            {
                Logger.WriteLineError(string.Format("AfterSalesService OnMasterChanged Error:{0}", ex));
            }
        }

        /// <summary>
        /// Same convert-then-dispatch pattern as OnMasterChanged, applied to process info and its
        /// own notification type.
        /// </summary>
        private void OnProcessChanged(object sender, Alsaren.vCloud.Common.FIS.AfterSales.Model.ProcessInfo e)
        {
            try
            {
                FISProcessInfo fisProcessInfo = FISConverter.ConvertProcessInfoToFISProcessInfo(e);
                if (FISIMPL.IsRunningJsonRpcMode)
                {
                    NotificationSender.SendNotification(new FISNotificationArgs { NotificationType = FISNotificationType.AfterSales_FISProcessInfoChanged, Params = fisProcessInfo });
                }
                else
                {
                    ProcessChanged?.Invoke(this, fisProcessInfo);
                }
            }
            catch (Exception ex)
            {
                Logger.WriteLineError(string.Format("AfterSalesService OnProcessChanged Error:{0}", ex));
            }
        }
        #endregion

        #region IAfterSalesService
        /// <summary>
        /// Forwards to the feature for the current server mode; when that feature is null it logs
        /// and returns, so the caller gets no signal that nothing was disconnected.
        /// </summary>
        public void ForceDisconnect()
        {
            try
            {
                if (FISIMPL.IsConnectWithOldServer)
                {
                    if (_afterSales == null)
                    {
                        Logger.WriteLineError("AfterSales Force Disconnect Error: afterSales feature is null");
                        return;
                    }
                    _afterSales.ForceDisconnect();
                }
                else
                {
                    if (_afterSalesV2 == null)
                    {
                        Logger.WriteLineError("AfterSales  Force Disconnect Error: afterSalesV2 feature is null");
                        return;
                    }
                    _afterSalesV2.ForceDisconnect();
                }
            }
            catch (Exception ex)
            {
                Logger.WriteLineError(string.Format("AfterSalesService ForceDisconnect Error:{0}", ex));
            }
        }

        /// <summary>
        /// Starts a single-token download and returns at once; the outcome arrives later through
        /// DownloadResultRaised or the matching notification. Only a null feature is reported
        /// before the task starts, with code 2, and that report is raised synchronously on the
        /// caller's thread.
        /// </summary>
        public void DownloadFile(string fileToken, string filePath)
        {
            try
            {
                // The mode flag is read once here; the branch taken fixes which feature field the
                // task body uses.
                if (FISIMPL.IsConnectWithOldServer)
                {
                    if (_afterSales == null)
                    {
                        Logger.WriteLineError("AfterSales Get File Error: afterSales feature is null");

                        if (FISIMPL.IsRunningJsonRpcMode)
                        {
                            NotificationSender.SendNotification(new FISNotificationArgs { NotificationType = FISNotificationType.AfterSales_FISDownloadResultRaised, Params = 2 });
                        }
                        else
                        {
                            DownloadResultRaised?.Invoke(this, 2);
                        }

                        return;
                    }

                    // The task checks this local rather than the field, which keeps its result
                    // tied to its own source even if a later download overwrites _downloadCTS.
                    var downloadCTS = _downloadCTS = new CancellationTokenSource();


                    // The body runs on a thread-pool thread, so result events are raised there,
                    // not on the caller's thread.
                    Task.Run(() =>
                    {
                        try
                        {
                            // GetFile is called synchronously inside the task with both the
                            // progress callback and the source; the checks below run only after it
                            // returns.
                            _afterSales.GetFile(fileToken, filePath, OnDownloadProgressChanged, downloadCTS);
                            // Cancellation is tested before the file, so a stop request that lands
                            // after the file was fully written still reports 3 and removes the
                            // file.
                            if (!downloadCTS.IsCancellationRequested)
                            {
                                // Success rests only on a file existing at filePath once GetFile
                                // returns; GetFile's own outcome is not inspected beyond not
                                // throwing.
                                if (File.Exists(filePath))
                                {
                                    if (FISIMPL.IsRunningJsonRpcMode)
                                    {
                                        NotificationSender.SendNotification(new FISNotificationArgs { NotificationType = FISNotificationType.AfterSales_FISDownloadResultRaised, Params = 1 });
                                    }
                                    else
                                    {
                                        DownloadResultRaised?.Invoke(this, 1);
                                    }
                                }
                                else
                                {
                                    if (FISIMPL.IsRunningJsonRpcMode)
                                    {
                                        NotificationSender.SendNotification(new FISNotificationArgs { NotificationType = FISNotificationType.AfterSales_FISDownloadResultRaised, Params = 2 });
                                    }
                                    else
                                    {
                                        DownloadResultRaised?.Invoke(this, 2);
                                    }
                                }
                            }
                            else
                            {
                                // On cancellation both the target and its .tmp sibling are
                                // deleted, for example filePath "C:\data\pkg.zip" also removes
                                // "C:\data\pkg.zip.tmp"; both deletes run before the result is
                                // sent.
                                string tmpFilePath = filePath + ".tmp";
                                FileHelper.DeleteFile(filePath);
                                FileHelper.DeleteFile(tmpFilePath); 
                                if (FISIMPL.IsRunningJsonRpcMode)
                                {
                                    NotificationSender.SendNotification(new FISNotificationArgs { NotificationType = FISNotificationType.AfterSales_FISDownloadResultRaised, Params = 3 });
                                }
                                else
                                {
                                    DownloadResultRaised?.Invoke(this, 3);
                                }
                            }
                        }
                        catch (Exception ex)
                        {
                            // Any exception from GetFile, the file checks or the cleanup is
                            // reported as 2 here, because the outer catch only covers the
                            // synchronous part before Task.Run.
                            Logger.WriteLineError(string.Format("Download Package Task Error:{0}", ex));
                            if (FISIMPL.IsRunningJsonRpcMode)
                            {
                                NotificationSender.SendNotification(new FISNotificationArgs { NotificationType = FISNotificationType.AfterSales_FISDownloadResultRaised, Params = 2 });
                            }
                            else
                            {
                                DownloadResultRaised?.Invoke(this, 2);
                            }
                        }
                    });
                }
                else
                {
                    // V2 branch: the same null check and result code 2 as the V1 branch.
                    if (_afterSalesV2 == null)
                    {
                        Logger.WriteLineError("AfterSales Get File Error: afterSalesV2 feature is null");

                        if (FISIMPL.IsRunningJsonRpcMode)
                        {
                            NotificationSender.SendNotification(new FISNotificationArgs { NotificationType = FISNotificationType.AfterSales_FISDownloadResultRaised, Params = 2 });
                        }
                        else
                        {
                            DownloadResultRaised?.Invoke(this, 2);
                        }

                        return;
                    }

                    // Same flow as the V1 branch from here on, with _afterSalesV2 as the feature
                    // and its own captured source.
                    var downloadCTS = _downloadCTS = new CancellationTokenSource();


                    Task.Run(() =>
                    {
                        try
                        {
                            _afterSalesV2.GetFile(fileToken, filePath, OnDownloadProgressChanged, downloadCTS);
                            if (!downloadCTS.IsCancellationRequested)
                            {
                                if (File.Exists(filePath))
                                {
                                    if (FISIMPL.IsRunningJsonRpcMode)
                                    {
                                        NotificationSender.SendNotification(new FISNotificationArgs { NotificationType = FISNotificationType.AfterSales_FISDownloadResultRaised, Params = 1 });
                                    }
                                    else
                                    {
                                        DownloadResultRaised?.Invoke(this, 1);
                                    }
                                }
                                else
                                {
                                    if (FISIMPL.IsRunningJsonRpcMode)
                                    {
                                        NotificationSender.SendNotification(new FISNotificationArgs { NotificationType = FISNotificationType.AfterSales_FISDownloadResultRaised, Params = 2 });
                                    }
                                    else
                                    {
                                        DownloadResultRaised?.Invoke(this, 2);
                                    }
                                }
                            }
                            else
                            {
                                string tmpFilePath = filePath + ".tmp";
                                FileHelper.DeleteFile(filePath);
                                FileHelper.DeleteFile(tmpFilePath); 
                                if (FISIMPL.IsRunningJsonRpcMode)
                                {
                                    NotificationSender.SendNotification(new FISNotificationArgs { NotificationType = FISNotificationType.AfterSales_FISDownloadResultRaised, Params = 3 });
                                }
                                else
                                {
                                    DownloadResultRaised?.Invoke(this, 3);
                                }
                            }
                        }
                        catch (Exception ex)
                        {
                            // Failures inside the V2 task are logged and reported as 2, like the
                            // V1 branch.
                            Logger.WriteLineError(string.Format("Download Package Task Error:{0}", ex));
                            if (FISIMPL.IsRunningJsonRpcMode)
                            {
                                NotificationSender.SendNotification(new FISNotificationArgs { NotificationType = FISNotificationType.AfterSales_FISDownloadResultRaised, Params = 2 });
                            }
                            else
                            {
                                DownloadResultRaised?.Invoke(this, 2);
                            }
                        }
                    });
                }
            }
            catch (Exception ex)
            {
                Logger.WriteLineError(string.Format("AfterSalesService DownloadFile Error:{0}", ex));
            }
        }

        /// <summary>
        /// Same flow as DownloadFile, except that the whole token list goes to GetLargeFile, which
        /// writes to the single filePath. The list is passed as given, so an empty or null list is
        /// left for the feature to handle, and any resulting exception becomes code 2.
        /// </summary>
        public void DownloadLargeFile(List<string> fileTokenList, string filePath)
        {
            try
            {
                if (FISIMPL.IsConnectWithOldServer)
                {
                    if (_afterSales == null)
                    {
                        Logger.WriteLineError("AfterSales Get File Error: afterSales feature is null");

                        if (FISIMPL.IsRunningJsonRpcMode)
                        {
                            NotificationSender.SendNotification(new FISNotificationArgs { NotificationType = FISNotificationType.AfterSales_FISDownloadResultRaised, Params = 2 });
                        }
                        else
                        {
                            DownloadResultRaised?.Invoke(this, 2);
                        }

                        return;
                    }

                    // Overwrites the shared download source; StopDownload now reaches this
                    // transfer and no longer any earlier one.
                    var downloadCTS = _downloadCTS = new CancellationTokenSource();


                    Task.Run(() =>
                    {
                        try
                        {
                            // Blocks the task until the feature returns; success is still judged
                            // only by the file existing afterwards.
                            _afterSales.GetLargeFile(fileTokenList, filePath, OnDownloadProgressChanged, downloadCTS);
                            if (!downloadCTS.IsCancellationRequested)
                            {
                                if (File.Exists(filePath))
                                {
                                    if (FISIMPL.IsRunningJsonRpcMode)
                                    {
                                        NotificationSender.SendNotification(new FISNotificationArgs { NotificationType = FISNotificationType.AfterSales_FISDownloadResultRaised, Params = 1 });
                                    }
                                    else
                                    {
                                        DownloadResultRaised?.Invoke(this, 1);
                                    }
                                }
                                else
                                {
                                    if (FISIMPL.IsRunningJsonRpcMode)
                                    {
                                        NotificationSender.SendNotification(new FISNotificationArgs { NotificationType = FISNotificationType.AfterSales_FISDownloadResultRaised, Params = 2 });
                                    }
                                    else
                                    {
                                        DownloadResultRaised?.Invoke(this, 2);
                                    }
                                }
                            }
                            else
                            {
                                // Cancellation cleanup matches DownloadFile: the target and its
                                // ".tmp" sibling are both removed before code 3 is sent.
                                string tmpFilePath = filePath + ".tmp";
                                FileHelper.DeleteFile(filePath);
                                FileHelper.DeleteFile(tmpFilePath); 
                                if (FISIMPL.IsRunningJsonRpcMode)
                                {
                                    NotificationSender.SendNotification(new FISNotificationArgs { NotificationType = FISNotificationType.AfterSales_FISDownloadResultRaised, Params = 3 });
                                }
                                else
                                {
                                    DownloadResultRaised?.Invoke(this, 3);
                                }
                            }
                        }
                        catch (Exception ex)
                        {
                            Logger.WriteLineError(string.Format("Download Package Task Error:{0}", ex));
                            if (FISIMPL.IsRunningJsonRpcMode)
                            {
                                NotificationSender.SendNotification(new FISNotificationArgs { NotificationType = FISNotificationType.AfterSales_FISDownloadResultRaised, Params = 2 });
                            }
                            else
                            {
                                DownloadResultRaised?.Invoke(this, 2);
                            }
                        }
                    });
                }
                else
                {
                    // Null V2 feature: logged and reported as 2 on the caller's thread before any
                    // task starts.
                    if (_afterSalesV2 == null)
                    {
                        Logger.WriteLineError("AfterSales Get File Error: afterSalesV2  feature is null");

                        if (FISIMPL.IsRunningJsonRpcMode)
                        {
                            NotificationSender.SendNotification(new FISNotificationArgs { NotificationType = FISNotificationType.AfterSales_FISDownloadResultRaised, Params = 2 });
                        }
                        else
                        {
                            DownloadResultRaised?.Invoke(this, 2);
                        }

                        return;
                    }

                    var downloadCTS = _downloadCTS = new CancellationTokenSource();


                    Task.Run(() =>
                    {
                        try
                        {
                            // V2 large download; the result checks after it are identical to the
                            // V1 branch.
                            _afterSalesV2.GetLargeFile(fileTokenList, filePath, OnDownloadProgressChanged, downloadCTS);
                            if (!downloadCTS.IsCancellationRequested)
                            {
                                if (File.Exists(filePath))
                                {
                                    if (FISIMPL.IsRunningJsonRpcMode)
                                    {
                                        NotificationSender.SendNotification(new FISNotificationArgs { NotificationType = FISNotificationType.AfterSales_FISDownloadResultRaised, Params = 1 });
                                    }
                                    else
                                    {
                                        DownloadResultRaised?.Invoke(this, 1);
                                    }
                                }
                                else
                                {
                                    if (FISIMPL.IsRunningJsonRpcMode)
                                    {
                                        NotificationSender.SendNotification(new FISNotificationArgs { NotificationType = FISNotificationType.AfterSales_FISDownloadResultRaised, Params = 2 });
                                    }
                                    else
                                    {
                                        DownloadResultRaised?.Invoke(this, 2);
                                    }
                                }
                            }
                            else
                            {
                                string tmpFilePath = filePath + ".tmp";
                                FileHelper.DeleteFile(filePath);
                                FileHelper.DeleteFile(tmpFilePath); 
                                if (FISIMPL.IsRunningJsonRpcMode)
                                {
                                    NotificationSender.SendNotification(new FISNotificationArgs { NotificationType = FISNotificationType.AfterSales_FISDownloadResultRaised, Params = 3 });
                                }
                                else
                                {
                                    DownloadResultRaised?.Invoke(this, 3);
                                }
                            }
                        }
                        catch (Exception ex)
                        {
                            Logger.WriteLineError(string.Format("Download Package Task Error:{0}", ex));
                            if (FISIMPL.IsRunningJsonRpcMode)
                            {
                                NotificationSender.SendNotification(new FISNotificationArgs { NotificationType = FISNotificationType.AfterSales_FISDownloadResultRaised, Params = 2 });
                            }
                            else
                            {
                                DownloadResultRaised?.Invoke(this, 2);
                            }
                        }
                    });
                }
            }
            catch (Exception ex)
            {
                Logger.WriteLineError(string.Format("AfterSalesService DownloadFile Error:{0}", ex));
            }
        }

        /// <summary>
        /// Passed as the callback to GetFile and GetLargeFile, so it runs on whatever thread the
        /// feature reports from; each value is forwarded at once, with no throttling or reordering.
        /// </summary>
        private void OnDownloadProgressChanged(double progress)
        {
            try
            {
                if (FISIMPL.IsRunningJsonRpcMode)
                {
                    NotificationSender.SendNotification(new FISNotificationArgs { Params = progress, NotificationType = FISNotificationType.AfterSales_FISDownloadProgressChanged});
                }
                else
                {
                    DownloadProgressChanged?.Invoke(this, progress);
                }
            }
            catch (Exception ex)
            {
                Logger.WriteLineError(string.Format("AfterSalesService OnDownloadProgressChanged Error:{0}", ex));
            }
        }

        /// <summary>
        /// Upload counterpart of OnDownloadProgressChanged, passed to both features' UploadFile.
        /// </summary>
        private void OnUploadProgressChanged(double progress)
        {
            try
            {
                if (FISIMPL.IsRunningJsonRpcMode)
                {
                    NotificationSender.SendNotification(new FISNotificationArgs { Params = progress, NotificationType = FISNotificationType.AfterSales_FISUploadProgressChanged });
                }
                else
                {
                    UploadProgressChanged?.Invoke(this, progress);
                }
            }
            catch (Exception ex)
            {
                Logger.WriteLineError(string.Format("AfterSalesService OnUploadProgressChanged Error:{0}", ex));
            }
        }

        /// <summary>
        /// Starts an upload and returns at once; the token the feature returns becomes the result.
        /// The event receives strings throughout, while the notification receives int codes 2 and 3
        /// or the token string.
        /// </summary>
        public void UploadFile(string filePath)
        {
            try
            {
                if (FISIMPL.IsConnectWithOldServer)
                {
                    // A null feature is reported as failure before any task starts, on the
                    // caller's thread.
                    if (_afterSales == null)
                    {
                        Logger.WriteLineError("AfterSales Upload File Error: afterSales feature is null");

                        if (FISIMPL.IsRunningJsonRpcMode)
                        {
                            NotificationSender.SendNotification(new FISNotificationArgs { NotificationType = FISNotificationType.AfterSales_FISUploadResultRaised, Params = 2 });
                        }
                        else
                        {
                            UploadResultRaised?.Invoke(this, "2");
                        }

                        return;
                    }

                    // Captured locally so this upload's cancellation check cannot see a source
                    // created by a later upload.
                    var uploadCTS = _uploadCTS = new CancellationTokenSource();

                    Task.Run(() =>
                    {
                        try
                        {
                            // UploadFile blocks the task until the feature returns a token.
                            string fileToken = _afterSales.UploadFile(filePath, OnUploadProgressChanged, uploadCTS);
                            // Checked first: even when a token came back, a cancelled upload
                            // reports 3 and the token is discarded.
                            if (uploadCTS.IsCancellationRequested)
                            {
                                if (FISIMPL.IsRunningJsonRpcMode)
                                {
                                    NotificationSender.SendNotification(new FISNotificationArgs { NotificationType = FISNotificationType.AfterSales_FISUploadResultRaised, Params = 3 });
                                }
                                else
                                {
                                    UploadResultRaised?.Invoke(this, "3");
                                }
                            }
                            else
                            {
                                // Covers both a null and an empty token; each is reported as 2.
                                if (string.IsNullOrEmpty(fileToken))
                                {
                                    if (FISIMPL.IsRunningJsonRpcMode)
                                    {
                                        NotificationSender.SendNotification(new FISNotificationArgs { NotificationType = FISNotificationType.AfterSales_FISUploadResultRaised, Params = 2 });
                                    }
                                    else
                                    {
                                        UploadResultRaised?.Invoke(this, "2");
                                    }
                                }
                                else
                                {
                                    if (FISIMPL.IsRunningJsonRpcMode)
                                    {
                                        NotificationSender.SendNotification(new FISNotificationArgs { NotificationType = FISNotificationType.AfterSales_FISUploadResultRaised, Params = fileToken });
                                    }
                                    else
                                    {
                                        UploadResultRaised?.Invoke(this, fileToken);
                                    }
                                }
                            }
                        }
                        catch (Exception ex)
                        {
                            // Exceptions from the feature or from a subscriber are reported as 2,
                            // since they cannot reach the outer catch.
                            Logger.WriteLineError(string.Format("Upload Package Task Error:{0}", ex));
                            if (FISIMPL.IsRunningJsonRpcMode)
                            {
                                NotificationSender.SendNotification(new FISNotificationArgs { NotificationType = FISNotificationType.AfterSales_FISUploadResultRaised, Params = 2 });
                            }
                            else
                            {
                                UploadResultRaised?.Invoke(this, "2");
                            }
                        }
                    });
                }
                else
                {
                    // V2 branch: same null handling and codes as the V1 branch.
                    if (_afterSalesV2 == null)
                    {
                        Logger.WriteLineError("AfterSales Upload File Error: afterSalesv2 feature is null");

                        if (FISIMPL.IsRunningJsonRpcMode)
                        {
                            NotificationSender.SendNotification(new FISNotificationArgs { NotificationType = FISNotificationType.AfterSales_FISUploadResultRaised, Params = 2 });
                        }
                        else
                        {
                            UploadResultRaised?.Invoke(this, "2");
                        }

                        return;
                    }

                    // Overwrites the shared upload source, so StopUpload now targets this upload.
                    var uploadCTS = _uploadCTS = new CancellationTokenSource();

                    Task.Run(() =>
                    {
                        try
                        {
                            // V2 upload; the cancellation-then-token checks below mirror the V1
                            // branch.
                            string fileToken = _afterSalesV2.UploadFile(filePath, OnUploadProgressChanged, uploadCTS);
                            if (uploadCTS.IsCancellationRequested)
                            {
                                if (FISIMPL.IsRunningJsonRpcMode)
                                {
                                    NotificationSender.SendNotification(new FISNotificationArgs { NotificationType = FISNotificationType.AfterSales_FISUploadResultRaised, Params = 3 });
                                }
                                else
                                {
                                    UploadResultRaised?.Invoke(this, "3");
                                }
                            }
                            else
                            {
                                if (string.IsNullOrEmpty(fileToken))
                                {
                                    if (FISIMPL.IsRunningJsonRpcMode)
                                    {
                                        NotificationSender.SendNotification(new FISNotificationArgs { NotificationType = FISNotificationType.AfterSales_FISUploadResultRaised, Params = 2 });
                                    }
                                    else
                                    {
                                        UploadResultRaised?.Invoke(this, "2");
                                    }
                                }
                                else
                                {
                                    if (FISIMPL.IsRunningJsonRpcMode)
                                    {
                                        NotificationSender.SendNotification(new FISNotificationArgs { NotificationType = FISNotificationType.AfterSales_FISUploadResultRaised, Params = fileToken });
                                    }
                                    else
                                    {
                                        UploadResultRaised?.Invoke(this, fileToken);
                                    }
                                }
                            }
                        }
                        catch (Exception ex)
                        {
                            Logger.WriteLineError(string.Format("Upload Package Task Error:{0}", ex));
                            if (FISIMPL.IsRunningJsonRpcMode)
                            {
                                NotificationSender.SendNotification(new FISNotificationArgs { NotificationType = FISNotificationType.AfterSales_FISUploadResultRaised, Params = 2 });
                            }
                            else
                            {
                                UploadResultRaised?.Invoke(this, "2");
                            }
                        }
                    });
                }
            }
            catch (Exception ex)
            {
                Logger.WriteLineError(string.Format("AfterSalesService UploadFile Error:{0}", ex));
            }
        }

        /// <summary>
        /// Converts before choosing the feature, so a conversion error is logged even when no
        /// feature is held. With a null feature nothing is sent and the caller is not told.
        /// </summary>
        public void SendProcessResultToServer(FISProcessResult fisProcessResult)
        {
            try
            {
                Alsaren.vCloud.Protocol.Messages.Client.AfterSales.ProcessReslut processResult = FISConverter.ConvertFISProcessResultToProcessResult(fisProcessResult);

                if (FISIMPL.IsConnectWithOldServer)
                {
                    if (_afterSales == null)
                    {
                        Logger.WriteLineError("AfterSalesService SendProcessResultToServer Error: afterSales feature is null");
                        return;
                    }
                    // The converted message is handed to SendMessage; no reply is awaited here.
                    _afterSales.SendMessage(processResult);
                }
                else
                {
                    if (_afterSalesV2 == null)
                    {
                        Logger.WriteLineError("AfterSalesService SendProcessResultToServer Error: afterSalesV2 feature is null");
                        return;
                    }
                    _afterSalesV2.SendMessage(processResult);
                }
            }
            catch (Exception ex)
            {
                Logger.WriteLineError(string.Format("AfterSalesService SendProcessResultToServer Error:{0}", ex));
            }
        }

        /// <summary>
        /// Same shape as SendProcessResultToServer, converting the remote-maintenance result into a
        /// terminal process result request before sending it through the feature for the current
        /// mode.
        /// </summary>
        public void SendRemoteMaintenanceResultToServer(FISRemoteMaintenanceResult fisRemoteMaintenanceResult)
        {
            try
            {
                var terminalProcessResult = FISConverter.ConvertFISRemoteMaintenanceResultToTerminalProcessResultRequest(fisRemoteMaintenanceResult);

                if (FISIMPL.IsConnectWithOldServer)
                {
                    if (_afterSales == null)
                    {
                        Logger.WriteLineError("AfterSales SendRemoteMaintenanceResultToServer Error: afterSales feature is null");
                        return;
                    }
                    _afterSales.SendMessage(terminalProcessResult);
                }
                else
                {
                    if (_afterSalesV2 == null)
                    {
                        Logger.WriteLineError("AfterSales SendRemoteMaintenanceResultToServer Error: afterSalesV2 feature is null");
                        return;
                    }
                    _afterSalesV2.SendMessage(terminalProcessResult);
                }
            }
            catch (Exception ex)
            {
                Logger.WriteLineError(string.Format("AfterSalesService SendRemoteMaintenanceResultToServer Error:{0}", ex));
            }
        }

        /// <summary>
        /// Cancels only the source of the most recent upload and does nothing if none was started.
        /// The task reports 3 only once UploadFile returns and the task sees the request.
        /// </summary>
        public void StopUpload()
        {
            try
            {
                _uploadCTS?.Cancel();
            }
            catch (Exception ex)
            {
                Logger.WriteLineError(string.Format("AfterSalesService StopUpload Error:{0}", ex));
            }
        }

        /// <summary>
        /// Cancels only the source of the most recent download; the task deletes the target and its
        /// ".tmp" file and reports 3 once GetFile or GetLargeFile returns.
        /// </summary>
        public void StopDownload()
        {
            try
            {
                _downloadCTS?.Cancel();
            }
            catch (Exception ex)
            {
                Logger.WriteLineError(string.Format("AfterSalesService StopDownload Error:{0}", ex));
            }
        }

        /// <summary>
        /// Releases both features by passing null to Update and UpdateV2, which unsubscribes and
        /// disposes whatever each one holds. The transfer sources in _downloadCTS and _uploadCTS
        /// are left as they are.
        /// </summary>
        public void Dispose()
        {
            try
            {
                // Update runs first; each of the two calls catches its own errors, so a failure in
                // one does not stop the other.
                Update(null);
                UpdateV2(null);
            }
            catch (Exception ex)
            {
                Logger.WriteLineError(string.Format("AfterSalesService Dispose Error:{0}", ex));
            }
        }
        #endregion
    }
}
