// Stand-in for the vCloud server side (Alsaren.vCloud.Common.FIS): one in-process server that every terminal of the process reaches.
// It keeps accounts, organizations, stored files, exam records, reports, the log rule and uploaded logs, upgrade packages, after-sales
// messages and students; its public methods are what the remote side (server, engineer, publisher) does, and they raise the events on
// the features of the logged-on terminals. The consultation/live/vStation part lives in its own partial file(s).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using FISLib;
using FISLib.Log;
using FISLib.Remedical;
using FISLib.Upgrade;
using Alsaren.vCloud.Common.FIS.AfterSales;
using Alsaren.vCloud.Common.FIS.AfterSales.Model;
using Alsaren.vCloud.Common.FIS.Log;
using Alsaren.vCloud.Common.FIS.Remedicals;
using Alsaren.vCloud.Common.FIS.Upgraders;
using Alsaren.vCloud.Protocol.Messages.Terminal.Remedical.TerminialLog;
using Alsaren.vCloud.Protocol.Messages.Upgrade;

namespace Alsaren.vCloud.Common.FIS
{
    /// <summary>
    /// 进程内的vCloud替身服务器
    /// </summary>
    public partial class vCloudStandInServer
    {
        private readonly object _lock = new object();
        private readonly List<Account> _accounts = new List<Account>();
        private readonly List<string> _organizations = new List<string>();
        private readonly List<Tuple<ServerInfo, bool>> _servers = new List<Tuple<ServerInfo, bool>>();
        private readonly List<vCloudTerminalBase> _terminals = new List<vCloudTerminalBase>();
        private readonly Dictionary<string, StoredFile> _files = new Dictionary<string, StoredFile>();
        private readonly List<ExamRecord> _exams = new List<ExamRecord>();
        private readonly List<Report> _reports = new List<Report>();
        private readonly List<Tuple<string, TerminalDeviceLogMessage>> _logs = new List<Tuple<string, TerminalDeviceLogMessage>>();
        private readonly List<UpgradePackage> _packages = new List<UpgradePackage>();
        private readonly List<Tuple<string, object>> _afterSalesMessages = new List<Tuple<string, object>>();
        private readonly List<Student> _students = new List<Student>();
        private UploadLogRule _logRule = new UploadLogRule(FISUploadLogStatus.Enabled, FISUploadLogRuleType.Manual, new List<FISDeviceLogCategory> { FISDeviceLogCategory.Error, FISDeviceLogCategory.Warning });
        private int _recordNumber;

        public static vCloudStandInServer Instance { get; } = new vCloudStandInServer();

        #region Accounts and terminals

        /// <summary>
        /// 终端账号
        /// </summary>
        public class Account
        {
            public string Name { get; internal set; }

            internal string Password { get; set; }

            public string UniqueId { get; internal set; }

            public string DeviceCode { get; internal set; }

            public string Organization { get; internal set; }

            public bool IsEncryptedShow { get; internal set; }
        }

        public Account FindAccount(string uniqueId)
        {
            lock (_lock)
            {
                return _accounts.FirstOrDefault(a => a.UniqueId == uniqueId);
            }
        }

        /// <summary>
        /// 当前登录的终端上某类功能
        /// </summary>
        internal List<T> FeaturesOf<T>(TerminalFeatureType featureType, string uniqueId = null) where T : class
        {
            List<vCloudTerminalBase> terminals;
            lock (_lock)
            {
                terminals = _terminals.Where(t => uniqueId == null || t.UniqueId == uniqueId).ToList();
            }
            return terminals.Select(t => t.GetFeature<T>(featureType)).Where(f => f != null).ToList();
        }

        /// <summary>
        /// 登录：服务器地址、账号、密码都不为空；同一账号得到同一UniqueId，已注册账号的密码必须一致
        /// </summary>
        internal Account Logon(vCloudTerminalBase terminal, string preferredUniqueId)
        {
            var info = terminal.ConnectionInfo;
            if (string.IsNullOrEmpty(info?.ServerUrl) || string.IsNullOrEmpty(info.Account?.Name) || string.IsNullOrEmpty(info.Account.Password))
            {
                return null;
            }
            lock (_lock)
            {
                var account = _accounts.FirstOrDefault(a => string.Equals(a.Name, info.Account.Name, StringComparison.OrdinalIgnoreCase));
                if (account == null)
                {
                    var idUsed = string.IsNullOrEmpty(preferredUniqueId) || _accounts.Any(a => a.UniqueId == preferredUniqueId);
                    account = new Account
                    {
                        Name = info.Account.Name,
                        Password = info.Account.Password,
                        UniqueId = idUsed ? Guid.NewGuid().ToString("N") : preferredUniqueId,
                        DeviceCode = (100001 + _accounts.Count).ToString()
                    };
                    _accounts.Add(account);
                }
                else if (account.Password != info.Account.Password)
                {
                    return null;
                }
                if (!string.IsNullOrWhiteSpace(info.Organization))
                {
                    account.Organization = AddOrganization(info.Organization);
                }
                _terminals.Add(terminal);
                return account;
            }
        }

        internal void Logoff(vCloudTerminalBase terminal)
        {
            lock (_lock)
            {
                _terminals.Remove(terminal);
            }
        }

        internal bool IsLogon(vCloudTerminalBase terminal)
        {
            lock (_lock)
            {
                return _terminals.Contains(terminal);
            }
        }

        internal IEnumerable<string> GetOrganizations(string keyWord)
        {
            lock (_lock)
            {
                return _organizations.Where(o => string.IsNullOrEmpty(keyWord) || o.IndexOf(keyWord, StringComparison.OrdinalIgnoreCase) >= 0).ToList();
            }
        }

        internal bool UpdateOrganization(string uniqueId, string organizationName, bool createNew)
        {
            lock (_lock)
            {
                var account = _accounts.FirstOrDefault(a => a.UniqueId == uniqueId);
                if (account == null || string.IsNullOrWhiteSpace(organizationName))
                {
                    return false;
                }
                var existing = _organizations.FirstOrDefault(o => string.Equals(o, organizationName, StringComparison.OrdinalIgnoreCase));
                if (existing == null && !createNew)
                {
                    return false;
                }
                account.Organization = existing ?? AddOrganization(organizationName);
                return true;
            }
        }

        private string AddOrganization(string organizationName)
        {
            var existing = _organizations.FirstOrDefault(o => string.Equals(o, organizationName, StringComparison.OrdinalIgnoreCase));
            if (existing == null)
            {
                _organizations.Add(organizationName);
            }
            return existing ?? organizationName;
        }

        #endregion

        #region Servers

        /// <summary>
        /// 记录终端连接过的服务器地址（"host:port"或URL）
        /// </summary>
        internal void AddKnownServer(string serverUrl, bool isOldServer)
        {
            if (string.IsNullOrWhiteSpace(serverUrl))
            {
                return;
            }
            var text = serverUrl.Contains("://") ? serverUrl : "tcp://" + serverUrl;
            if (!Uri.TryCreate(text, UriKind.Absolute, out var uri))
            {
                return;
            }
            var port = uri.IsDefaultPort || uri.Port <= 0 ? (uri.Scheme == "https" ? 443 : 80) : uri.Port;
            lock (_lock)
            {
                if (!_servers.Any(s => s.Item2 == isOldServer && s.Item1.Host == uri.Host && s.Item1.Port == port))
                {
                    _servers.Add(Tuple.Create(new ServerInfo(uri.Host, port), isOldServer));
                }
            }
        }

        /// <summary>
        /// 已知服务器中TCP最先应答的一个，都不应答时为null
        /// </summary>
        internal ServerInfo GetFasterServer(bool isOldServer)
        {
            List<ServerInfo> servers;
            lock (_lock)
            {
                servers = _servers.Where(s => s.Item2 == isOldServer).Select(s => s.Item1).ToList();
            }
            var probes = servers.Select(s => Task.Run(() => vCloudServerSelector.CanConnect(s.Host, s.Port) ? s : null)).ToList();
            while (probes.Count > 0)
            {
                var done = Task.WhenAny(probes).Result;
                probes.Remove(done);
                if (done.Result != null)
                {
                    return done.Result;
                }
            }
            return null;
        }

        #endregion

        #region Files

        /// <summary>
        /// 服务器上保存的文件
        /// </summary>
        public class StoredFile
        {
            public string Token { get; internal set; }

            public string OwnerId { get; internal set; }

            public string FileName { get; internal set; }

            public byte[] Data { get; internal set; }

            public DateTime CreateTime { get; internal set; }
        }

        public StoredFile FindFile(string token)
        {
            lock (_lock)
            {
                return token != null && _files.TryGetValue(token, out var file) ? file : null;
            }
        }

        public IEnumerable<StoredFile> GetFiles(string ownerId)
        {
            lock (_lock)
            {
                return _files.Values.Where(f => f.OwnerId == ownerId).OrderBy(f => f.CreateTime).ToList();
            }
        }

        internal string StoreFile(string ownerId, string fileName, byte[] data)
        {
            var file = new StoredFile { Token = Guid.NewGuid().ToString("N"), OwnerId = ownerId, FileName = fileName, Data = data, CreateTime = DateTime.Now };
            lock (_lock)
            {
                _files.Add(file.Token, file);
            }
            return file.Token;
        }

        #endregion

        #region Remedical

        private class ExamRecord
        {
            public string OwnerId;
            public PatientScanInfo Patient;
            public ExamPairInfo Pair;
            public FISExamRecordStatus Status;
            public readonly List<string> FileTokens = new List<string>();
            public readonly List<object> Results = new List<object>();
        }

        private class Report
        {
            public string OwnerId;
            public ReportInfoDTO Info;
            public readonly List<string> FileTokens = new List<string>();
        }

        internal string NewRecordCode()
        {
            return "ER" + Interlocked.Increment(ref _recordNumber).ToString("D6");
        }

        /// <summary>
        /// 保存扫描文件并归档到检查记录（没有则新建），带病人信息、测量和注释结果
        /// </summary>
        internal bool StoreScanData(vCloudTerminalBase terminal, ScanData scanData, string recordCode, byte[] data)
        {
            if (!IsLogon(terminal))
            {
                return false;
            }
            var token = StoreFile(terminal.UniqueId, Path.GetFileName(scanData.VidFilePath), data);
            lock (_lock)
            {
                var exam = _exams.FirstOrDefault(e => e.Pair.ExamIdInServer == recordCode);
                if (exam == null)
                {
                    var samePatient = _exams.FirstOrDefault(e => e.OwnerId == terminal.UniqueId && scanData.PatientId != null && e.Pair.PatientIdInUSMachine == scanData.PatientId);
                    exam = new ExamRecord
                    {
                        OwnerId = terminal.UniqueId,
                        Pair = new ExamPairInfo(scanData.ExamId, scanData.PatientId, recordCode, samePatient?.Pair.PatientIdInServer ?? Guid.NewGuid().ToString("N")),
                        Status = FISExamRecordStatus.Unfinished
                    };
                    _exams.Add(exam);
                }
                exam.Patient = scanData.PatientInfo ?? exam.Patient;
                exam.FileTokens.Add(token);
                exam.Results.AddRange(new object[] { scanData.MeasuredResults, scanData.CommentResults }.Where(r => r != null));
            }
            return true;
        }

        internal List<vCloudExamInfo> GetExams(string ownerId, string recordCode)
        {
            lock (_lock)
            {
                return _exams.Where(e => e.OwnerId == ownerId && (recordCode == null || e.Pair.ExamIdInServer == recordCode))
                    .Select(e => new vCloudExamInfo(e.Patient, new ExamPairInfo(e.Pair.ExamIdInUSMachine, e.Pair.PatientIdInUSMachine, e.Pair.ExamIdInServer, e.Pair.PatientIdInServer), e.Status))
                    .ToList();
            }
        }

        /// <summary>
        /// 结束检查（按记录编号或超声机检查编号），返回记录编号，未知检查为null
        /// </summary>
        internal string FinishExam(string ownerId, string examId)
        {
            lock (_lock)
            {
                var exam = FindExam(ownerId, examId);
                if (exam == null)
                {
                    return null;
                }
                exam.Status = FISExamRecordStatus.Finished;
                return exam.Pair.ExamIdInServer;
            }
        }

        internal bool UpdateExamPairs(string ownerId, IEnumerable<ExamPairInfo> pairs)
        {
            lock (_lock)
            {
                var updated = 0;
                foreach (var pair in pairs ?? Enumerable.Empty<ExamPairInfo>())
                {
                    var exam = _exams.FirstOrDefault(e => e.OwnerId == ownerId && e.Pair.ExamIdInServer == pair.ExamIdInServer);
                    if (exam != null)
                    {
                        exam.Pair.ExamIdInUSMachine = pair.ExamIdInUSMachine;
                        exam.Pair.PatientIdInUSMachine = pair.PatientIdInUSMachine;
                        updated++;
                    }
                }
                return updated > 0;
            }
        }

        /// <summary>
        /// 保存报告（终端上传，或远端医生为旧服务器上的病人写的报告；检查必须已知），报告的PDF和JSON文件存为服务器文件
        /// </summary>
        public bool StoreReport(string ownerId, ReportInfoDTO reportInfo)
        {
            lock (_lock)
            {
                if (FindExam(ownerId, reportInfo.ExamId) == null)
                {
                    return false;
                }
            }
            var report = new Report { OwnerId = ownerId, Info = reportInfo };
            foreach (var path in new[] { reportInfo.PdfFilePath, reportInfo.JsonFilePath }.Where(File.Exists))
            {
                report.FileTokens.Add(StoreFile(ownerId, Path.GetFileName(path), File.ReadAllBytes(path)));
            }
            lock (_lock)
            {
                _reports.RemoveAll(r => r.OwnerId == ownerId && r.Info.ReportId == reportInfo.ReportId);
                _reports.Add(report);
            }
            return true;
        }

        internal List<ReportImageInfo> GetReportImages(vCloudTerminalBase terminal, string patientId, string examId)
        {
            lock (_lock)
            {
                var exam = examId == null ? null : FindExam(terminal.UniqueId, examId);
                return _reports.Where(r => r.OwnerId == terminal.UniqueId && (patientId != null ? r.Info.PatientId == patientId
                        : exam != null && (r.Info.ExamId == exam.Pair.ExamIdInServer || r.Info.ExamId == exam.Pair.ExamIdInUSMachine)))
                    .Select(r => new ReportImageInfo(r.FileTokens.Select(t => $"{terminal.Url}/files/{t}").ToList(), $"{terminal.Url}/reports/{r.Info.ReportId}"))
                    .ToList();
            }
        }

        private ExamRecord FindExam(string ownerId, string examId)
        {
            return string.IsNullOrEmpty(examId) ? null : _exams.LastOrDefault(e => e.OwnerId == ownerId && (e.Pair.ExamIdInServer == examId || e.Pair.ExamIdInUSMachine == examId));
        }

        #endregion

        #region Teaching

        /// <summary>
        /// 教学学生账号
        /// </summary>
        public class Student
        {
            public string Id { get; internal set; }

            public string Name { get; internal set; }

            internal string Password { get; set; }
        }

        /// <summary>
        /// 学生登录：账号或密码为空、或与已注册密码不符时拒绝（null）；新账号首次登录即注册
        /// </summary>
        internal Student StudentLogin(string accountName, string password)
        {
            if (string.IsNullOrWhiteSpace(accountName) || string.IsNullOrEmpty(password))
            {
                return null;
            }
            lock (_lock)
            {
                var student = _students.FirstOrDefault(s => string.Equals(s.Name, accountName, StringComparison.OrdinalIgnoreCase));
                if (student == null)
                {
                    student = new Student { Id = Guid.NewGuid().ToString("N"), Name = accountName, Password = password };
                    _students.Add(student);
                }
                return student.Password == password ? student : null;
            }
        }

        #endregion

        #region Log

        internal UploadLogRule LogRule
        {
            get
            {
                lock (_lock)
                {
                    return _logRule;
                }
            }
        }

        /// <summary>
        /// 远端修改日志上传规则，通知所有已登录终端
        /// </summary>
        public void ChangeUploadLogRule(UploadLogRule rule)
        {
            lock (_lock)
            {
                _logRule = rule;
            }
            foreach (var log in FeaturesOf<LogFeature>(TerminalFeatureType.Log))
            {
                log.OnUploadLogRuleChanged(rule);
            }
        }

        internal bool StoreLogs(vCloudTerminalBase terminal, IEnumerable<TerminalDeviceLogMessage> logs)
        {
            lock (_lock)
            {
                if (!_terminals.Contains(terminal))
                {
                    return false;
                }
                _logs.AddRange(logs.Select(l => Tuple.Create(terminal.UniqueId, l)));
                return true;
            }
        }

        /// <summary>
        /// 终端上传的日志（含日志时间）
        /// </summary>
        public IEnumerable<TerminalDeviceLogMessage> GetUploadedLogs(string uniqueId)
        {
            lock (_lock)
            {
                return _logs.Where(l => l.Item1 == uniqueId).Select(l => l.Item2).ToList();
            }
        }

        #endregion

        #region Upgrade

        /// <summary>
        /// 发布的升级包
        /// </summary>
        public class UpgradePackage
        {
            public string FileToken { get; internal set; }

            public string Version { get; internal set; }

            public UpgradePlatform Platform { get; internal set; }

            /// <summary>
            /// FIS补丁类型；为null时是整机升级包
            /// </summary>
            public FISDevicePatchType? PatchType { get; internal set; }

            public bool IsForce { get; internal set; }

            public string UniqueCode { get; internal set; }

            public string Description { get; internal set; }

            public byte[] Data { get; internal set; }

            public DateTime CreateTime { get; internal set; }

            internal UpgradePatchInfo ToPatchInfo()
            {
                return new UpgradePatchInfo { PatchType = PatchType ?? default(FISDevicePatchType), Version = Version, FileUrl = FileToken, Description = Description };
            }

            internal UpgradePackageInfo ToPackageInfo()
            {
                return new UpgradePackageInfo
                {
                    Description = Description,
                    CreateTime = CreateTime,
                    UpdateTime = CreateTime,
                    PackageCode = FileToken,
                    PackageName = $"{UniqueCode ?? Platform.ToString()}_{Version}",
                    PackageSize = Data.Length,
                    PackageToken = FileToken,
                    UniqueCode = UniqueCode,
                    UploadUserCode = "publisher",
                    UploadUserName = "publisher",
                    Version = Version
                };
            }
        }

        /// <summary>
        /// 远端发布升级包；强制升级包通知所有已登录终端
        /// </summary>
        public UpgradePackage PublishUpgradePackage(string version, UpgradePlatform platform, byte[] data, FISDevicePatchType? patchType = null, bool isForce = false,
            string uniqueCode = null, string description = null, string fileToken = null)
        {
            var package = new UpgradePackage
            {
                FileToken = fileToken ?? Guid.NewGuid().ToString("N"),
                Version = version,
                Platform = platform,
                PatchType = patchType,
                IsForce = isForce,
                UniqueCode = uniqueCode,
                Description = description,
                Data = data ?? new byte[0],
                CreateTime = DateTime.Now
            };
            lock (_lock)
            {
                _packages.Add(package);
            }
            if (isForce)
            {
                foreach (var upgraders in FeaturesOf<UpgradersFeature>(TerminalFeatureType.Upgraders))
                {
                    upgraders.OnForceUpgraded(package.ToPatchInfo());
                }
            }
            return package;
        }

        /// <summary>
        /// 符合条件的版本最高（同版本取最新发布）的升级包
        /// </summary>
        internal UpgradePackage FindLatestPackage(Func<UpgradePackage, bool> match)
        {
            lock (_lock)
            {
                return _packages.Where(match).OrderBy(p => ParseVersion(p.Version)).ThenBy(p => p.CreateTime).LastOrDefault();
            }
        }

        internal static Version ParseVersion(string version)
        {
            return System.Version.TryParse(version, out var result) ? result : new Version(0, 0);
        }

        #endregion

        #region AfterSales

        /// <summary>
        /// 远端（工程师）成为/离开远程维护的主控
        /// </summary>
        public void ChangeMaster(string uniqueId, MasterInfo master)
        {
            foreach (var afterSales in FeaturesOf<AfterSalesFeature>(TerminalFeatureType.AfterSales, uniqueId))
            {
                afterSales.OnMasterChanged(master);
            }
        }

        /// <summary>
        /// 远端推送远程维护进度
        /// </summary>
        public void ChangeProcess(string uniqueId, ProcessInfo process)
        {
            foreach (var afterSales in FeaturesOf<AfterSalesFeature>(TerminalFeatureType.AfterSales, uniqueId))
            {
                afterSales.OnProcessChanged(process);
            }
        }

        /// <summary>
        /// 远端发起远程维护请求
        /// </summary>
        public void StartRemoteMaintenance(string uniqueId, RemoteMaintenanceInfo request)
        {
            foreach (var afterSales in FeaturesOf<AfterSalesFeature>(TerminalFeatureType.AfterSales, uniqueId))
            {
                afterSales.OnRemoteMaintenance(request);
            }
        }

        /// <summary>
        /// 远端要求Sonopost重启
        /// </summary>
        public void RestartSonopost(string uniqueId)
        {
            foreach (var afterSales in FeaturesOf<AfterSalesFeature>(TerminalFeatureType.AfterSales, uniqueId))
            {
                afterSales.OnRestartForSonopost();
            }
        }

        /// <summary>
        /// 远端推送的FIS SDK补丁已下载完成（新服务器）
        /// </summary>
        public void FinishSDKPatchDownload(string uniqueId)
        {
            foreach (var afterSales in FeaturesOf<AfterSalesFeature>(TerminalFeatureType.AfterSales, uniqueId))
            {
                afterSales.OnFISSDKPatchDownloadFinished();
            }
        }

        internal void ReceiveAfterSalesMessage(string uniqueId, object message)
        {
            lock (_lock)
            {
                _afterSalesMessages.Add(Tuple.Create(uniqueId, message));
            }
        }

        /// <summary>
        /// 终端发给服务器的远程维护结果（ProcessReslut、TerminalProcessResultRequest）
        /// </summary>
        public IEnumerable<object> GetAfterSalesMessages(string uniqueId)
        {
            lock (_lock)
            {
                return _afterSalesMessages.Where(m => m.Item1 == uniqueId).Select(m => m.Item2).ToList();
            }
        }

        #endregion
    }
}
