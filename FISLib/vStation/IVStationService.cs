using System;
using System.Collections.Generic;
using FISLib.Remedical;

namespace FISLib.vStation
{
    /// <summary>
    /// vStation服务：把VID文件上传到局域网的vStation
    /// </summary>
    public interface IVStationService : IService, IDisposable
    {
        /// <summary>
        /// vStation数据变化（非JsonRpc模式）
        /// </summary>
        event EventHandler<FISVidDataChangedEventArgs> vStationVidDataChanged;

        void UpdatevStation(string ipAddress, string port, int timeout);

        void LoadvStationDatas();

        void ReuploadFiles(IEnumerable<string> filePathList);

        void DeletevStationData(string filePath);

        bool TestConnection();

        void UploadFiles(IEnumerable<string> filePathList);

        void DisablevStation();
    }
}
