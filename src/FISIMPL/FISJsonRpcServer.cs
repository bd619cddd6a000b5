/*
 * Serves the FIS services over JSON-RPC on a fixed local HTTP endpoint. Start pulls all thirteen
 * service instances from FISIMPL.GetService, so it must run after FISIMPL has registered them; it
 * then binds the HTTP engine and starts the server. Stop halts the server and drops it.
 */
namespace FISIMPL
{
    using JsonRpcLite.Network;
    using JsonRpcLite.Rpc;
    using Log = Alsaren.IUS.Common.Log.Logger;

    internal class FISJsonRpcServer
    {
        private static JsonRpcServer _server;

        public static void Start()
        {
            Log.WriteLineInfo($"Ready To Start FISJsonRpcServer,Platform:{FISIMPL.Platform}");
            // A new server is created on each start. Any missing service makes GetService throw
            // before the HTTP engine is bound.
            _server = new JsonRpcServer();
            RegisterService(FISIMPL.GetService<FISLib.Connect.IConnectionService>());
            RegisterService(FISIMPL.GetService<FISLib.Remedical.IRemedicalService>());
            RegisterService(FISIMPL.GetService<FISLib.vStation.IVStationService>());
            RegisterService(FISIMPL.GetService<FISLib.Vid.IVidService>());
            RegisterService(FISIMPL.GetService<FISLib.Translator.ITranslatorService>());
            RegisterService(FISIMPL.GetService<FISLib.Upgrade.IUpgraderService>());
            RegisterService(FISIMPL.GetService<FISLib.Teaching.ITeachingService>());
            RegisterService(FISIMPL.GetService<FISLib.LiveVideo.ILiveVideoService>());
            RegisterService(FISIMPL.GetService<FISLib.Log.ILogService>());
            RegisterService(FISIMPL.GetService<FISLib.Test.ITestService>());
            RegisterService(FISIMPL.GetService<FISLib.Consultation.IConsultationService>());
            RegisterService(FISIMPL.GetService<FISLib.AfterSales.IAfterSalesService>());
            RegisterService(FISIMPL.GetService<FISLib.Hardware.IHardwareService>());

            var jsonRpcHttpServerEngine = new JsonRpcHttpServerEngine("http://127.0.0.1:8090/");
            _server.UseEngine(jsonRpcHttpServerEngine);

            _server.Start();
        }

        public static void Stop()
        {
            Log.WriteLineInfo($"Ready To Stop FISJsonRpcServer,Platform:{FISIMPL.Platform}");
            if (_server != null)
            {
                _server.Stop();
                _server = null;
            }
        }

        /// <summary>
        /// The type argument fixes the contract the server exposes, so each service is published
        /// under its FISLib interface and not under its concrete class.
        /// </summary>
        private static void RegisterService<T>(T service) where T : FISLib.IService
        {
            _server.RegisterService<T>(service);
        }
    }
}
