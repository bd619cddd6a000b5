// Stand-in for the vCloud terminal SDK's vStation part (Alsaren.vCloud.Common.FIS.vStation): a local workstation reached at ip:port.
// TestConnection is true only when something answers a TCP connect at ip:port within the timeout (milliseconds); an upload copies the
// file into the store that the stand-in keeps for the FIS folder (<FISFolder>/vStationStore, with an index file), moving the status
// Waiting -> Uploading -> Uploaded (or Failed when nothing answers or the file is gone) and raising vStationVidDataChanged at each change.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Sockets;
using System.Text.Json;
using System.Threading.Tasks;
using FISLib.Remedical;
using Alsaren.vCloud.Common.FIS.Remedicals;

namespace Alsaren.vCloud.Common.FIS.vStation
{
    /// <summary>
    /// vStation工作站
    /// </summary>
    public interface IvStation : IDisposable
    {
        event EventHandler<vStationVidDataChangedEventArgs> vStationVidDataChanged;

        string IpAddress { get; set; }

        string Port { get; set; }

        int TimeOut { get; set; }

        bool TestConnection();

        vStationVidData CreatevStationVidData(string filePath, UploadStatus status);

        void UploadFiles(IEnumerable<vStationVidData> vidDatas);

        IEnumerable<vStationVidData> GetvStationVidDatas();

        void LoadvStationVidData();
    }

    /// <summary>
    /// vStation数据变化参数
    /// </summary>
    public class vStationVidDataChangedEventArgs : EventArgs
    {
        public vStationVidDataChangedEventArgs(FISVidDataChangedType changeType, vStationVidData vidData)
        {
            ChangeType = changeType;
            vStationVidData = vidData;
        }

        public FISVidDataChangedType ChangeType { get; }

        public vStationVidData vStationVidData { get; }
    }

    /// <summary>
    /// 上传到vStation的一个VID文件
    /// </summary>
    public class vStationVidData
    {
        private readonly vStation _owner;

        internal vStationVidData(vStation owner, string id, string vidFilePath, UploadStatus status)
        {
            _owner = owner;
            Id = id;
            VidFilePath = vidFilePath;
            UploadStatus = status;
        }

        public string Id { get; }

        public string VidFilePath { get; }

        public FISUploadStatus Status => (FISUploadStatus)UploadStatus;

        internal UploadStatus UploadStatus { get; set; }

        public void ForceUpdateStatus(UploadStatus status)
        {
            _owner.SetStatus(this, status);
        }

        public void Delete()
        {
            _owner.Delete(this);
        }
    }

    /// <summary>
    /// vStation替身
    /// </summary>
    public class vStation : IvStation
    {
        private const string IndexFileName = "vStationDatas.json";
        private readonly object _lock = new object();
        private readonly string _storeFolder;
        private readonly List<vStationVidData> _vidDatas = new List<vStationVidData>();

        public vStation(string ipAddress, string port, int timeOut, string fisFolder)
        {
            IpAddress = ipAddress;
            Port = port;
            TimeOut = timeOut;
            _storeFolder = Path.Combine(string.IsNullOrEmpty(fisFolder) ? Path.GetTempPath() : fisFolder, "vStationStore");
            _vidDatas.AddRange(ReadIndex());
        }

        public event EventHandler<vStationVidDataChangedEventArgs> vStationVidDataChanged;

        public string IpAddress { get; set; }

        public string Port { get; set; }

        public int TimeOut { get; set; }

        /// <summary>
        /// ip:port在超时（毫秒）内有应答时为true
        /// </summary>
        public bool TestConnection()
        {
            if (string.IsNullOrWhiteSpace(IpAddress) || !int.TryParse(Port, out var port) || port <= 0 || port > 65535)
            {
                return false;
            }
            try
            {
                using (var client = new TcpClient())
                {
                    return client.ConnectAsync(IpAddress.Trim(), port).Wait(Math.Max(1, TimeOut)) && client.Connected;
                }
            }
            catch (Exception)
            {
                return false;
            }
        }

        public vStationVidData CreatevStationVidData(string filePath, UploadStatus status)
        {
            var vidData = new vStationVidData(this, Guid.NewGuid().ToString("N"), filePath, status);
            lock (_lock)
            {
                _vidDatas.Add(vidData);
                WriteIndex();
            }
            Raise(FISVidDataChangedType.Add, vidData);
            return vidData;
        }

        public void UploadFiles(IEnumerable<vStationVidData> vidDatas)
        {
            var toUpload = vidDatas?.Where(d => d != null).ToList() ?? new List<vStationVidData>();
            foreach (var vidData in toUpload)
            {
                SetStatus(vidData, UploadStatus.Waiting);
            }
            Task.Run(() =>
            {
                foreach (var vidData in toUpload)
                {
                    SetStatus(vidData, UploadStatus.Uploading);
                    var ok = false;
                    try
                    {
                        if (File.Exists(vidData.VidFilePath) && TestConnection())
                        {
                            Directory.CreateDirectory(_storeFolder);
                            File.Copy(vidData.VidFilePath, StoredPath(vidData), true);
                            ok = true;
                        }
                    }
                    catch (IOException)
                    {
                        ok = false;
                    }
                    SetStatus(vidData, ok ? UploadStatus.Uploaded : UploadStatus.Failed);
                }
            });
        }

        public IEnumerable<vStationVidData> GetvStationVidDatas()
        {
            lock (_lock)
            {
                return _vidDatas.ToList();
            }
        }

        /// <summary>
        /// 重新读取为该FIS目录保存的数据，逐个通知
        /// </summary>
        public void LoadvStationVidData()
        {
            List<vStationVidData> loaded;
            lock (_lock)
            {
                loaded = ReadIndex();
                _vidDatas.Clear();
                _vidDatas.AddRange(loaded);
            }
            foreach (var vidData in loaded)
            {
                Raise(FISVidDataChangedType.Add, vidData);
            }
        }

        public void Dispose()
        {
            vStationVidDataChanged = null;
        }

        internal void SetStatus(vStationVidData vidData, UploadStatus status)
        {
            lock (_lock)
            {
                vidData.UploadStatus = status;
                WriteIndex();
            }
            Raise(FISVidDataChangedType.Update, vidData);
        }

        internal void Delete(vStationVidData vidData)
        {
            lock (_lock)
            {
                if (!_vidDatas.Remove(vidData))
                {
                    return;
                }
                File.Delete(StoredPath(vidData));
                WriteIndex();
            }
            Raise(FISVidDataChangedType.Delete, vidData);
        }

        private string StoredPath(vStationVidData vidData)
        {
            return Path.Combine(_storeFolder, vidData.Id + Path.GetExtension(vidData.VidFilePath));
        }

        private void Raise(FISVidDataChangedType changeType, vStationVidData vidData)
        {
            vStationVidDataChanged?.Invoke(this, new vStationVidDataChangedEventArgs(changeType, vidData));
        }

        private List<vStationVidData> ReadIndex()
        {
            var indexPath = Path.Combine(_storeFolder, IndexFileName);
            if (!File.Exists(indexPath))
            {
                return new List<vStationVidData>();
            }
            var entries = JsonSerializer.Deserialize<List<IndexEntry>>(File.ReadAllText(indexPath)) ?? new List<IndexEntry>();
            return entries.Select(e => new vStationVidData(this, e.Id, e.VidFilePath, e.Status)).ToList();
        }

        private void WriteIndex()
        {
            Directory.CreateDirectory(_storeFolder);
            var entries = _vidDatas.Select(d => new IndexEntry { Id = d.Id, VidFilePath = d.VidFilePath, Status = d.UploadStatus }).ToList();
            File.WriteAllText(Path.Combine(_storeFolder, IndexFileName), JsonSerializer.Serialize(entries));
        }

        private class IndexEntry
        {
            public string Id { get; set; }

            public string VidFilePath { get; set; }

            public UploadStatus Status { get; set; }
        }
    }
}
