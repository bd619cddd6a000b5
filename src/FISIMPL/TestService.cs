/*
 * Drives a vCloud service test run. CreateVCloudService probes the server, derives connection
 * settings from the probe result, and builds a VCloudServiceTest whose item ids it returns.
 * Excute, SkipCurrentItemTest and Retry each start work on a background task with a fresh
 * CancellationTokenSource stored in _cts, which StopTest cancels. Status, finish and live-video
 * notifications from the test objects are converted and then either sent as JSON-RPC notifications
 * or raised as events, depending on FISIMPL.IsRunningJsonRpcMode. CreateVCloudService must run
 * first, because the run-control methods otherwise log and return. Dispose drops the static
 * live-notification subscriptions and closes the test.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using FISLib;
using FISLib.LiveVideo;
using FISLib.Notification;
using FISLib.Test;
using Alsaren.IUS.Common.Log;
using Alsaren.vCloud.Common.FIS;
using Alsaren.vCloud.Common.FIS.Test;
using Alsaren.vCloud.FIS.CrossPlatform.Common.LiveVideo;

namespace FISIMPL
{
    internal class TestService : ITestService
    {
        /// <summary>
        /// Test built by the last successful CreateVCloudService; null before that and after
        /// CloseVCloudService.
        /// </summary>
        private IVCloudServiceTest _vCloudServiceTest;
        /// <summary>
        /// Source from the most recent Excute, SkipCurrentItemTest or Retry call. StopTest cancels
        /// only this one, not sources handed to earlier calls.
        /// </summary>
        private CancellationTokenSource _cts;
        private bool _isTestInOldMode = false;

        public event EventHandler<FISVCloudServiceTestResult> TestStatusChanged;
        public event EventHandler TestFinished;

        /// <summary>
        /// Subscribes to the static LiveNotification events of both live-service test classes.
        /// These subscriptions outlive any single test and are removed only in Dispose.
        /// </summary>
        public TestService()
        {
            try
            {
                LiveUsServiceTest.LiveNotification += OnLiveNotification;
                LiveUsServiceTestV2.LiveNotification += OnLiveNotification;
            }
            catch (Exception exc)
            {
                Logger.WriteLineError($"TestService Constructor Error:{exc}");
            }
        }

        public IEnumerable<string> CreateVCloudService(string vCloudServer, int vCloudPort, string currentUSVersion, string workingFolder, int screenWidth, int screenHeight, string deviceType)
        {
            try
            {
                // Any previous test is closed and detached first, so at most one test is wired to
                // this service's handlers.
                CloseVCloudService();

                // The terminal version reported to the test is this assembly's version string.
                var terminalVersion = Assembly.GetExecutingAssembly().GetName().Version.ToString();
                bool secured = false;
                bool usePort80 = true;
                ServerTestResult checkResult;
                // The selector is disposed right after choosing, and only its result is kept.
                using (var serverSelector = new vCloudServerSelector(vCloudServer, vCloudPort))
                {
                    checkResult = serverSelector.Select();
                }

                // Maps the probe result to (secured, usePort80), starting from (false, true).
                // ProxyRedirect keeps (false, true), SuccessWithRedirect gives (false, false) and
                // Secured gives (true, true). Any result not listed keeps the defaults.
                switch (checkResult)
                {
                    case ServerTestResult.ProxyRedirect:
                        secured = false;
                        break;
                    case ServerTestResult.SuccessWithRedirect:
                        secured = false;
                        usePort80 = false;
                        break;
                    case ServerTestResult.Success:
                        // For a plain success the port decides: 9096 gives (true, true), 80 or
                        // 8303 give (false, false), and any other port, say 8080, gives (false,
                        // true).
                        if (vCloudPort == 9096)
                        {
                            secured = true;
                        }
                        else if (vCloudPort == 80 || vCloudPort == 8303)
                        {
                            secured = false;
                            usePort80 = false;
                        }
                        else
                        {
                            secured = false;
                        }
                        
                        break;
                    case ServerTestResult.Secured:
                        secured = true;
                        break;
                }

                bool useHostVideo = true;
                // Host video is turned off only on the Mac platform.
                if (FISIMPL.Platform == FISPlatform.Mac)
                {
                    useHostVideo = false;
                }

                _vCloudServiceTest = new VCloudServiceTest(secured, vCloudServer, vCloudPort, currentUSVersion, workingFolder, terminalVersion, screenWidth, screenHeight, FISIMPL.UltrasoundMachineInfo.USModel, deviceType, usePort80, useHostVideo);
                _vCloudServiceTest.TestStatusChanged += OnTestStatusChanged;
                _vCloudServiceTest.TestFinished += OnTestFinished;

                // Returns each test item's Id as a string, in the order the test lists them. On
                // failure it returns an empty list.
                List<string> result = new List<string>();
                foreach (var x in _vCloudServiceTest.Items)
                {
                    result.Add(x.Id.ToString());
                }

                return result;
            }
            catch (Exception exc)
            {
                Logger.WriteLineError($"TestService CreateVCloudService Error:{exc}");
                return new List<string>();
            }
        }

        /// <summary>
        /// Live-video status is forwarded only in JSON-RPC mode. Outside it the notification is
        /// dropped, because this class has no matching event.
        /// </summary>
        private void OnLiveNotification(object sender, LiveNotificationArgs e)
        {
            try
            {
                if (FISIMPL.IsRunningJsonRpcMode)
                {
                    var liveNotificationArgs = new FISLiveNotificationArgs(e.IsLive, e.LiveWidth, e.LiveHeight);
                    var args = new FISNotificationArgs()
                    {
                        Params = liveNotificationArgs,
                        NotificationType = FISNotificationType.NOTIFY_LIVEVIDEO_STATUS_CHANGED
                    };
                    NotificationSender.SendNotification(args);
                }
            }
            catch (Exception exc)
            {
                Logger.WriteLineError($"TestService OnLiveNotification Error:{exc}");
            }
        }

        public void Excute(bool enableRemedicalService, bool enableLiveUsService, string terminalName = null)
        {
            try
            {
                if (_vCloudServiceTest == null)
                {
                    Logger.WriteLineError("Excute error:_vCloudServiceTest is null");
                    return;
                }

                // The new source and the current test are captured in locals so the background
                // task keeps using them even if the fields are replaced or cleared before it runs.
                var cts = _cts = new CancellationTokenSource();
                var vCloudServiceTest = _vCloudServiceTest;
                // Returns without waiting. Exceptions inside the task are only logged, so callers
                // learn of progress through the status and finished notifications.
                Task.Run(() =>
                {
                    try
                    {
                        vCloudServiceTest.Execute(cts, enableRemedicalService, enableLiveUsService, terminalName);
                    }
                    catch (Exception exc)
                    {
                        Logger.WriteLineError($"Test Excute Task Error:{exc}");
                    }
                });

            }
            catch (Exception exc)
            {
                Logger.WriteLineError($"TestService Excute Error:{exc}");
            }
        }

        private void OnTestFinished(object sender, EventArgs e)
        {
            try
            {
                if (FISIMPL.IsRunningJsonRpcMode)
                {
                    // The received EventArgs is passed on unchanged, as notification params or as
                    // event args.
                    var args = new FISNotificationArgs()
                    {
                        Params = e,
                        NotificationType = FISNotificationType.NOTIFY_TEST_FIS_TEST_FINISHED
                    };
                    NotificationSender.SendNotification(args);
                }
                else
                {
                    TestFinished?.Invoke(this, e);
                }
            }
            catch (Exception exc)
            {
                Logger.WriteLineError($"TestService OnTestFinished Error:{exc}");
            }
        }

        private void OnTestStatusChanged(object sender, VCloudServiceTestResult e)
        {
            try
            {
                // The result is converted once and then used by whichever delivery path applies.
                FISVCloudServiceTestResult fisResult = FISConverter.ConvertToFISVCloudServiceTestResult(e);

                if (FISIMPL.IsRunningJsonRpcMode)
                {
                    var args = new FISNotificationArgs()
                    {
                        Params = fisResult,
                        NotificationType = FISNotificationType.NOTIFY_TEST_FIS_TEST_CHANGED
                    };
                    NotificationSender.SendNotification(args);
                }
                else
                {
                    TestStatusChanged?.Invoke(this, fisResult);
                }
            }
            catch (Exception exc)
            {
                Logger.WriteLineError($"TestService OnTestStatusChanged Error:{exc}");
            }
        }

        public void CloseVCloudService()
        {
            try
            {
                // Unsubscribes before Close so the closed test sends no status or finish callbacks
                // to this service. A second call does nothing.
                if (_vCloudServiceTest != null)
                {
                    _vCloudServiceTest.TestStatusChanged -= OnTestStatusChanged;
                    _vCloudServiceTest.TestFinished -= OnTestFinished;
                    _vCloudServiceTest.Close();
                    _vCloudServiceTest = null;
                }
            }
            catch (Exception exc)
            {
                Logger.WriteLineError($"TestService CloseVCloudService Error:{exc}");
            }
        }

        public void SkipCurrentItemTest()
        {
            try
            {
                if (_vCloudServiceTest == null)
                {
                    Logger.WriteLineError("Skip Current Item Test error:_vCloudServiceTest is null");
                    return;
                }

                // Skipping also creates a new cancellation source, replacing the one StopTest
                // would cancel.
                var cts = _cts = new CancellationTokenSource();
                var vCloudServiceTest = _vCloudServiceTest;
                Task.Run(() =>
                {
                    try
                    {
                        vCloudServiceTest.Skip(cts);
                    }
                    catch (Exception exc)
                    {
                        Logger.WriteLineError($"Test Skip Task Error:{exc}");
                    }
                });

            }
            catch (Exception exc)
            {
                Logger.WriteLineError($"TestService SkipCurrentItemTest Error:{exc}");
            }
        }

        public void Retry()
        {
            try
            {
                if (_vCloudServiceTest == null)
                {
                    Logger.WriteLineError("Retry Current Item Test error:_vCloudServiceTest is null");
                    return;
                }

                // Retry likewise replaces _cts and runs on a background task with the captured
                // test.
                var cts = _cts = new CancellationTokenSource();
                var vCloudServiceTest = _vCloudServiceTest;
                Task.Run(() =>
                {
                    try
                    {
                        vCloudServiceTest.Retry(cts);
                    }
                    catch (Exception exc)
                    {
                        Logger.WriteLineError($"Test Retry Task Error:{exc}");
                    }
                });

            }
            catch (Exception exc)
            {
                Logger.WriteLineError($"TestService Retry Error:{exc}");
            }
        }

        public void StopTest()
        {
            try
            {
                // Cancels only the latest source. If no run method has been called yet, _cts is
                // null and nothing happens.
                _cts?.Cancel();
            }
            catch (Exception exc)
            {
                Logger.WriteLineError($"TestService StopTest Error:{exc}");
            }
        }

        /// <summary>
        /// Checks a device connection with the given credentials through the static tester,
        /// independently of _vCloudServiceTest. An exception is reported as ConnectFail.
        /// </summary>
        public FISDeviceTestResult Test(string host, int port, string account, string password)
        {
            try
            {
                var result = vCloudTerminalTester.Test(host, port, account, password);
                Logger.WriteLineDebug("Test device: " + result);

                return result;
            }
            catch (Exception exc)
            {
                Logger.WriteLineError($"TestService Test Error:{exc}");
                return FISDeviceTestResult.ConnectFail;
            }
        }

        public void Dispose()
        {
            try
            {
                // Removes the static subscriptions made in the constructor, then closes the
                // current test.
                LiveUsServiceTest.LiveNotification -= OnLiveNotification;
                LiveUsServiceTestV2.LiveNotification -= OnLiveNotification;
                CloseVCloudService();
            }
            catch (Exception exc)
            {
                Logger.WriteLineError($"TestService Dispose Error:{exc}");
            }
        }
    }
}
