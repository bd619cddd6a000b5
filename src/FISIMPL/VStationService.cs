/*
 * Wraps one vStation client behind upload, reupload, delete and connection-test operations.
 * UpdatevStation creates the client on its first call, and DisablevStation or Dispose releases it.
 * Every other public method checks that the client exists and only logs and returns (or returns
 * false) when it doesn't, so UpdatevStation must run first. Exceptions are logged here and never
 * reach the caller. Change notifications from the client are copied into FISVidData and either
 * sent as a JSON-RPC notification or raised as the local event, depending on
 * FISIMPL.IsRunningJsonRpcMode.
 */
using FISLib;
using FISLib.Notification;
using FISLib.Remedical;
using FISLib.vStation;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Alsaren.IUS.Common.Log;
using Alsaren.vCloud.Common.FIS.vStation;

namespace FISIMPL
{
    internal class VStationService : IVStationService
    {
        /// <summary>
        /// Null until UpdatevStation builds it and null again after DisablevStation; each other
        /// method tests this before using it.
        /// </summary>
        Alsaren.vCloud.Common.FIS.vStation.IvStation _vStation;

        /// <summary>
        /// Raised only outside JSON-RPC mode; in that mode the same arguments go out through
        /// NotificationSender instead.
        /// </summary>
        public event EventHandler<FISVidDataChangedEventArgs> vStationVidDataChanged;

        public void UpdatevStation(string ipAddress, string port, int timeout)
        {
            try
            {
                // Only the first call constructs the client and attaches the change handler. Later
                // calls just change address, port and timeout on the existing instance, so the
                // handler is never attached twice.
                if (this._vStation == null)
                {
                    this._vStation = new Alsaren.vCloud.Common.FIS.vStation.vStation(ipAddress, port, timeout, FISIMPL.UltrasoundMachineInfo.FISFolder);
                    this._vStation.vStationVidDataChanged += this.OnvStationVidDataChanged;
                }
                else
                {
                    this._vStation.IpAddress = ipAddress;
                    this._vStation.Port = port;
                    this._vStation.TimeOut = timeout;
                }
            }
            catch (Exception ex)
            {
                // If the constructor throws, the field stays null and no handler is attached, so
                // the other methods keep taking their not-initialized path.
                Logger.WriteLineError(string.Format("VStationService UpdateVStation Error:{0}", ex));
            }
        }

        public void LoadvStationDatas()
        {
            try
            {
                if (this._vStation == null)
                {
                    Logger.WriteLineError("Load vStation Datas error: vStation is null");
                    return;
                }
                this._vStation.LoadvStationVidData();
            }
            catch (Exception ex)
            {
                Logger.WriteLineError(string.Format("VStationService LoadvStationDatas Error:{0}", ex));
            }
        }

        private void OnvStationVidDataChanged(object sender, Alsaren.vCloud.Common.FIS.vStation.vStationVidDataChangedEventArgs e)
        {
            try
            {
                // Only Status, VidFilePath and Id are copied into FISVidData; the change type
                // travels separately in the event arguments.
                FISVidData fisVidData = new FISVidData() { Status = e.vStationVidData.Status, VidFilePath = e.vStationVidData.VidFilePath, Id = e.vStationVidData.Id };
                FISVidDataChangedEventArgs argument = new FISVidDataChangedEventArgs(e.ChangeType, fisVidData);
                // Each change goes to exactly one of the two channels, never both.
                if (FISIMPL.IsRunningJsonRpcMode)
                {
                    NotificationSender.SendNotification(new FISNotificationArgs()
                    {
                        Params = argument,
                        NotificationType = FISNotificationType.vStationVidDataChanged
                    });
                }
                else
                {
                    vStationVidDataChanged?.Invoke(this, argument);
                }
            }
            catch (Exception ex)
            {
                Logger.WriteLineError(string.Format("VStationService OnvStationVidDataChanged Error:{0}", ex));
            }
        }

        public void ReuploadFiles(IEnumerable<string> filePathList)
        {
            try
            {
                if (this._vStation == null)
                {
                    Logger.WriteLineError("Reupload files error: vStation is null");
                    return;
                }
                // Reupload works only on records the client already holds; a path with no matching
                // record is skipped without any log entry.
                IEnumerable<Alsaren.vCloud.Common.FIS.vStation.vStationVidData> vStationVidDatas = this._vStation.GetvStationVidDatas(); ;
                List<Alsaren.vCloud.Common.FIS.vStation.vStationVidData> vidDatas = new List<Alsaren.vCloud.Common.FIS.vStation.vStationVidData>();
                foreach (var filePath in filePathList)
                {
                    // Matching ignores case, so "C:\a.vid" and "c:\A.VID" select the same record;
                    // if several records match, the first one wins.
                    Alsaren.vCloud.Common.FIS.vStation.vStationVidData vidData = vStationVidDatas.FirstOrDefault(x => string.Compare(x.VidFilePath, filePath, StringComparison.OrdinalIgnoreCase) == 0);
                    if (vidData != null)
                    {
                        // Each matched record is forced back to Prepared before UploadFiles is
                        // called with the collected list.
                        vidData.ForceUpdateStatus(Alsaren.vCloud.Common.FIS.Remedicals.UploadStatus.Prepared);
                        // Repeated paths map to the same record object, so this check keeps it in
                        // the upload list once. For example, ["a.vid", "A.VID"] yields one entry.
                        if(!vidDatas.Contains(vidData))
                        {
                            vidDatas.Add(vidData);
                        }
                    }
                }

                // This exception only reaches the catch below, so "no matching records" ends as a
                // logged error and the caller sees a normal return.
                if (vidDatas.Count == 0)
                {
                    throw new InvalidDataException("The File Path List is Empty");
                }
                this._vStation.UploadFiles(vidDatas);
            }
            catch (Exception ex)
            {
                Logger.WriteLineError(string.Format("VStationService ReuploadFiles Error:{0}", ex));
            }
        }

        public void DeletevStationData(string filePath)
        {
            try
            {
                if (this._vStation == null)
                {
                    Logger.WriteLineError("DeletevStationData error: vStation is null");
                    return;
                }
                IEnumerable<Alsaren.vCloud.Common.FIS.vStation.vStationVidData> vStationVidDatas = this._vStation.GetvStationVidDatas();
                Alsaren.vCloud.Common.FIS.vStation.vStationVidData vidData = vStationVidDatas.FirstOrDefault(x => string.Compare(x.VidFilePath, filePath, StringComparison.OrdinalIgnoreCase) == 0);
                // A path with no record is ignored; nothing is deleted and nothing is logged.
                if (vidData != null)
                {
                    vidData.Delete();
                }
            }
            catch (Exception ex)
            {
                Logger.WriteLineError(string.Format("VStationService DeletevStationData Error:{0}", ex));
            }
        }

        /// <summary>
        /// Returns false in three cases: no client exists, the client reports failure, or any
        /// exception is thrown.
        /// </summary>
        public bool TestConnection()
        {
            try
            {
                if (this._vStation == null)
                {
                    Logger.WriteLineError("Test Connection error: vStation is null");
                    return false;
                }
                return this._vStation.TestConnection();
            }
            catch (Exception ex)
            {
                Logger.WriteLineError(string.Format("VStationService TestConnection Error:{0}", ex));
                return false;
            }
        }

        public void UploadFiles(IEnumerable<string> filePathList)
        {
            try
            {
                if (this._vStation == null)
                {
                    Logger.WriteLineError("Upload files error: vStation is null");
                    return;
                }
                List<Alsaren.vCloud.Common.FIS.vStation.vStationVidData> vidDatas = new List<Alsaren.vCloud.Common.FIS.vStation.vStationVidData>();
                foreach (var filePath in filePathList)
                {
                    // Null, empty and nonexistent paths are dropped. Each remaining path gets a
                    // new record with status Created, without looking for an existing record, so a
                    // path listed twice produces two records.
                    if (!string.IsNullOrEmpty(filePath) && File.Exists(filePath))
                    {
                        Alsaren.vCloud.Common.FIS.vStation.vStationVidData vidData = this._vStation.CreatevStationVidData(filePath, Alsaren.vCloud.Common.FIS.Remedicals.UploadStatus.Created);
                        vidDatas.Add(vidData);
                    }
                }
                // As in ReuploadFiles, an empty list is only logged and is not surfaced to the
                // caller.
                if (vidDatas.Count == 0)
                {
                    throw new InvalidDataException("The File Path List is Empty");
                }
                this._vStation.UploadFiles(vidDatas);
            }
            catch (Exception ex)
            {
                Logger.WriteLineError(string.Format("VStationService UploadFiles Error:{0}", ex));
            }
        }

        public void DisablevStation()
        {
            try
            {
                if (this._vStation != null)
                {
                    // The handler is detached before disposal so the old client keeps no reference
                    // to this service. Nulling the field sends later calls to their
                    // not-initialized path and lets UpdatevStation build a fresh client.
                    this._vStation.vStationVidDataChanged -= this.OnvStationVidDataChanged;

                    this._vStation.Dispose();
                    this._vStation = null;
                }
            }
            catch (Exception ex)
            {
                Logger.WriteLineError(string.Format("VStationService DisablevStation Error:{0}", ex));
            }
        }

        public void Dispose()
        {
            try
            {
                // Disposing only releases the client, so a later UpdatevStation call can bring the
                // service back into use.
                this.DisablevStation();
            }
            catch (Exception ex)
            {
                Logger.WriteLineError(string.Format("VStationService Dispose Error:{0}", ex));
            }
        }
    }
}
