/*
 * Runs the tray app's startup and exit. It allows a single instance and requires an AMD CPU. It
 * reads the X3D Turbo mode from NVRAM; for the four accepted modes it marks the app start in BRAM,
 * enables Windows time auto-update and stops the monitor service. On a non-AMD CPU, or on a mode
 * that is not accepted, it may offer an uninstall dialog and shut down instead. OnStartup passes
 * state to OnExit through the instance flag, the skip flag and the BRAM helper field, which
 * together decide whether the stop code is written on exit.
 */
using FenvoRix.BIOS.UEFI.CPU;
using FenvoRix.Utilities;
using FenvoRix.Utilities.Hardware;
using BraveTec.Models;
using BraveTec.Utilities;
using H.NotifyIcon;
using System;
using System.Diagnostics;
using System.Windows;
using System.Windows.Threading;

namespace BraveTec
{
    /// <summary>
    /// App.xaml
    /// </summary>
    public partial class App : Application
    {
        /// <summary>
        /// Static so the named mutex stays referenced for the whole process; while it is owned,
        /// later launches see the name as taken and shut down.
        /// </summary>
        private static System.Threading.Mutex m_appMutex;
        private TaskbarIcon m_notifyIcon;
        /// <summary>
        /// Created only in InitAmdBramHelper, so it stays null on every path that skips the four
        /// accepted modes, and WriteStopCode2Bram then only logs a warning.
        /// </summary>
        private AmdBramHelper m_amdBramHelper;
        /// <summary>
        /// OnExit writes the stop code only for the first instance, so a second launch that exits
        /// at once leaves the running instance's BRAM marker alone.
        /// </summary>
        private bool _isFirstInstance = false;

        /// <summary>
        /// Set on paths that leave without having marked the app start: the non-AMD check, and the
        /// uninstall path once Uninstall.exe was launched.
        /// </summary>
        private bool _skipWriteStopCode = false;

        protected override void OnStartup(StartupEventArgs e)
        {
            // 设置跟随系统语言            
            LanguageHelper.SetAppCultureFromOS();

            LogHelper.Information($"Thread.CurrentThread.CurrentUICulture = {System.Threading.Thread.CurrentThread.CurrentUICulture}");

            // 非 UI 线程未处理异常事件
            AppDomain.CurrentDomain.UnhandledException += CurrentDomain_UnhandledException;

            // UI 线程未处理异常事件
            DispatcherUnhandledException += App_DispatcherUnhandledException;

            // initiallyOwned is true, so the first process both creates and owns the mutex;
            // bIsFirstInstance comes back false when the name already exists.
            m_appMutex = new System.Threading.Mutex(true, "BraveTec", out bool bIsFirstInstance);
            _isFirstInstance = bIsFirstInstance;
            if (!bIsFirstInstance)
            {
                // Returns before base.OnStartup and before the config is loaded, so a duplicate
                // instance does nothing but exit.
                this.Shutdown();
                return;
            }

            base.OnStartup(e);

            // Logging is switched on or off from the saved config; the culture log above runs
            // before this call.
            AppConfig config = AppConfigManager.Load();
            LogHelper.InitializeLogging(config.IsEnabledLog);

            // 检查 AMD CPU
            if (!CheckAmdCpu())
            {
                LogHelper.Information("This application is designed for AMD CPUs only.");
                _skipWriteStopCode = true;
                // When this setting returns 0 the uninstall dialog is shown first; either way the
                // app shuts down on a non-AMD CPU.
                if (AppSettingsHelper.GetUCWDoNotShow() == 0)
                {
                    ShowUninstallConfirmAndRunUninstallIfNeeded();
                    this.Shutdown();
                    return;
                }
                this.Shutdown();
                return;
            }

            // 读取Turbo Mode
            ReadTurboModeFromBios(out AmdX3DTurbo2Modes pCurrentTurbo2Mode);
            // Only these four modes mark the app start in BRAM. Anything else goes to the else
            // branch, including the NotSupported value left by a failed read.
            if (pCurrentTurbo2Mode == AmdX3DTurbo2Modes.Disabled ||
                pCurrentTurbo2Mode == AmdX3DTurbo2Modes.Standard ||
                pCurrentTurbo2Mode == AmdX3DTurbo2Modes.MaxPerformance ||
                pCurrentTurbo2Mode == AmdX3DTurbo2Modes.ExtremePerformance)
            {
                InitAmdBramHelper();
                ControlW32TimeService(true);
                // None of the four accepted modes is AI, so this call always issues 'net stop' for
                // the monitor service.
                ControlMonitorService(pCurrentTurbo2Mode);
            }
            else
            {
                LogHelper.Error($"Unsupported or unknown BIOS mode: {pCurrentTurbo2Mode}. Application will not initialize BRAM helper.");
                // Disabled is not AI, so both calls stop their services.
                ControlTimeSyncService(AmdX3DTurbo2Modes.Disabled);
                ControlMonitorService(AmdX3DTurbo2Modes.Disabled);
                // Shutdown happens only when the dialog is shown and Uninstall.exe was launched;
                // if the user declines or the Settings fallback opens, startup goes on to the tray
                // icon without a BRAM helper.
                if (AppSettingsHelper.GetUCWDoNotShow() == 0
                    && ShowUninstallConfirmAndRunUninstallIfNeeded())
                {
                    _skipWriteStopCode = true;
                    this.Shutdown();
                    return;
                }
            }

            // create the NotifyIcon
            LogHelper.Information($"create the NotifyIcon");
            // Fetching the App.xaml resource creates the TaskbarIcon; a TaskbarIcon taken from
            // resources shows its tray icon only once it is force-created.
            m_notifyIcon = (TaskbarIcon)FindResource("NotifyIcon");
            m_notifyIcon.ForceCreate();
        }

        protected override void OnExit(ExitEventArgs e)
        {
            m_notifyIcon?.Dispose(); // the icon would clean up automatically, but this is cleaner
            // Example: on a non-AMD CPU the skip flag is true and nothing is written; on an
            // unaccepted mode where the user declined uninstall, this runs but WriteStopCode2Bram
            // finds a null helper and only logs.
            if (_isFirstInstance && _skipWriteStopCode == false)
            {
                WriteStopCode2Bram();
            }
            base.OnExit(e);
        }


        private void App_DispatcherUnhandledException(object sender, DispatcherUnhandledExceptionEventArgs e)
        {
            LogHelper.Error($"UI thread unhandled exception: {e.Exception}");
            // Marking it handled keeps the dispatcher running, so a UI exception is logged instead
            // of ending the tray app.
            e.Handled = true;
        }

        private void CurrentDomain_UnhandledException(object sender, UnhandledExceptionEventArgs e)
        {
            // Only logs; this event cannot keep the process from terminating.
            LogHelper.Error($"Unhandled exception in non-UI thread: {e.ExceptionObject}");
        }

        private bool CheckAmdCpu()
        {
            bool bIsAmdCpu = false;
            CpuInfo pCpuInfo = null;

            // Get CPU information
            pCpuInfo = CpuInfoHelper.GetCpuInfo();
            // Null CPU info counts as not AMD, so OnStartup takes the non-AMD shutdown path.
            if (pCpuInfo == null)
            {
                LogHelper.Error("Failed to retrieve CPU information.");
                return bIsAmdCpu;
            }

            // check if there is AMD CPU
            bIsAmdCpu = pCpuInfo.IsAmdCpu();
            return bIsAmdCpu;
        }

        private void ReadTurboModeFromBios(out AmdX3DTurbo2Modes pCurrentTurbo2Mode)
        {
            uint dwRead = 0;
            // NotSupported is the unread value. OnStartup treats every value outside the four
            // accepted modes as unsupported.
            pCurrentTurbo2Mode = AmdX3DTurbo2Modes.NotSupported;
            AmdNVRamCpuAssistant assistant = new AmdNVRamCpuAssistant();

            // ReadMode returns 0 on success and an error code otherwise; the out value is kept
            // only on 0.
            dwRead = assistant.ReadMode(out pCurrentTurbo2Mode);
            if (dwRead != 0)
            {
                LogHelper.Error($"Failed to read Turbo Mode from NVRAM, error code: {dwRead}");
                // Overwrites whatever ReadMode put in the out value, so a failed read cannot pass
                // as an accepted mode.
                pCurrentTurbo2Mode = AmdX3DTurbo2Modes.NotSupported;
                return;
            }
            LogHelper.Information($"Current Turbo Mode: {pCurrentTurbo2Mode}");
        }

        private bool ShowUninstallConfirmAndRunUninstallIfNeeded()
        {
            bool bIsLaunch = false;
            var wnd = new UninstallConfirmWindow();
            // ShowDialog returns bool?, so false and null both count as declining.
            var bConfirmUninstall = wnd.ShowDialog();
            if (bConfirmUninstall == true)
            {
                // BaseDirectory = Install location of this Application
                string uninstallPath = System.IO.Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Uninstall.exe");

                if (System.IO.File.Exists(uninstallPath))
                {
                    try
                    {
                        // The method reports success only when Process.Start gets past this point
                        // without throwing.
                        var psi = new ProcessStartInfo(uninstallPath, "/S") { UseShellExecute = true };
                        Process.Start(psi);
                        bIsLaunch = true;
                    }
                    catch (Exception ex)
                    {
                        LogHelper.Error($"Failed to start Uninstall.exe: " + ex.Message);
                        // fallback：open Settings
                        Process.Start(new ProcessStartInfo("ms-settings:appsfeatures") { UseShellExecute = true });
                    }
                }
                else
                {
                    // fallback：open Settings
                    Process.Start(new ProcessStartInfo("ms-settings:appsfeatures") { UseShellExecute = true });
                }
            }
            else
            {
                LogHelper.Information($"Ok is selected by User in the Confirm Uninstall Window.");
            }
            // True only when Uninstall.exe was started; declining, a failed launch or opening the
            // Settings page all return false.
            return bIsLaunch;
        }

        private void InitAmdBramHelper()
        {
            // Created once and reused by WriteStopCode2Bram at exit.
            if (m_amdBramHelper == null)
            {
                m_amdBramHelper = new AmdBramHelper();
            }
            try
            {
                // SetAppStart runs only when the helper reports support; exceptions are logged,
                // not rethrown, so startup continues to the tray icon.
                if (m_amdBramHelper.IsSupported)
                {
                    m_amdBramHelper.SetAppStart();
                    LogHelper.Information($"Write 0x22 to BRAM when APP start.");
                }
                else
                {
                    LogHelper.Warning($"Unable to write 0x22 to BRAM when APP start.");
                }
            }
            catch (Exception ex)
            {
                LogHelper.Error($"Failed to initialize AmdBramHelper: {ex}");
            }
        }

        /// <summary>
        /// Exit counterpart of InitAmdBramHelper: writes the close marker with SetAppClose behind
        /// null and IsSupported checks, and only logs failures because it runs inside OnExit.
        /// </summary>
        private void WriteStopCode2Bram()
        {
            if (m_amdBramHelper == null)
            {
                LogHelper.Warning($"Unable to write 0x55 to BRAM, because AmdBramHelper object is NULL.");
                return;
            }
            
            if(!m_amdBramHelper.IsSupported)
            {
                LogHelper.Warning($"Unable to write 0x55 to BRAM, because AmdBramHelper is not supported.");
                return;
            }

            try
            {
                m_amdBramHelper.SetAppClose();
                LogHelper.Information($"Write 0x55 to BRAM when APP stop.");
            }
            catch (Exception ex)
            {
                LogHelper.Error($"Failed to write 0x55 to BRAM: {ex}");
            }
        }

        private void ControlTimeSyncService(AmdX3DTurbo2Modes mode)
        {
            try
            {
                // 启动GBTEOnFlyTimeSyncService
                // 关闭GBTEOnFlyTimeSyncService
                string action = mode == AmdX3DTurbo2Modes.AI ? "start" : "stop";
                // Only the AI mode starts the service; every other mode stops it.
                var psi = new ProcessStartInfo("net", action + " GBTEOnFlyTimeSyncService")
                {
                    CreateNoWindow = true,
                    UseShellExecute = false,
                    RedirectStandardOutput = true,
                    RedirectStandardError = true,
                    Verb = "runas"
                };

                using (var proc = Process.Start(psi))
                {
                    if (proc == null)
                    {
                        LogHelper.Error($"Failed to start process for 'net {action} GBTEOnFlyTimeSyncService'. Process.Start returned null.");
                        return;
                    }

                    // Blocks the startup thread until net finishes, then reads both redirected
                    // streams for the log.
                    proc.WaitForExit();

                    string stdOut = proc.StandardOutput.ReadToEnd();
                    string stdErr = proc.StandardError.ReadToEnd();

                    LogHelper.Information($"net {action} GBTEOnFlyTimeSyncService output: {stdOut}");
                    // stderr is logged as an error only when it holds non-whitespace text.
                    if (!string.IsNullOrWhiteSpace(stdErr))
                    {
                        LogHelper.Error($"net {action} GBTEOnFlyTimeSyncService error: {stdErr}");
                    }
                }                
            }
            catch (Exception ex)
            {
                // Failures such as net not starting are logged and swallowed, so startup goes on.
                LogHelper.Error($"Failed to {(mode == AmdX3DTurbo2Modes.AI ? "start" : "stop")} GBTEOnFlyTimeSyncService: {ex.Message}");
            }
        }

        /// <summary>
        /// Same flow as ControlTimeSyncService, applied to the monitor service.
        /// </summary>
        private void ControlMonitorService(AmdX3DTurbo2Modes mode)
        {
            try
            {
                //! 启动GBTEOnFlyMonitorService
                //! 关闭GBTEOnFlyMonitorService
                string action = (mode == AmdX3DTurbo2Modes.AI) ? "start" : "stop";
                var psi = new ProcessStartInfo("net", action + " GBTEOnFlyMonitorService")
                {
                    CreateNoWindow = true,
                    UseShellExecute = false,
                    RedirectStandardOutput = true,
                    RedirectStandardError = true,
                    Verb = "runas"
                };
                using (var proc = Process.Start(psi))
                {
                    if (proc == null)
                    {
                        LogHelper.Error($"Failed to start process for 'net {action} GBTEOnFlyMonitorService'. Process.Start returned null.");
                        return;
                    }

                    proc.WaitForExit();

                    string stdOut = proc.StandardOutput.ReadToEnd();
                    string stdErr = proc.StandardError.ReadToEnd();

                    LogHelper.Information($"net {action} GBTEOnFlyMonitorService output: {stdOut}");
                    if (!string.IsNullOrWhiteSpace(stdErr))
                    {
                        LogHelper.Error($"net {action} GBTEOnFlyMonitorService error: {stdErr}");
                    }
                }
            }
            catch (Exception ex)
            {
                LogHelper.Error($"Failed to {(mode == AmdX3DTurbo2Modes.AI ? "start" : "stop")} GBTEOnFlyMonitorService: {ex.Message}");
            }
        }


        /// <summary>
        /// Enables and then disables time auto-update in sequence through ControlW32TimeService.
        /// </summary>
        private void TestW32TimeService()
        {
            // 启动w32time, 系统服务
            ControlW32TimeService(true);

            // 关闭w32time, 系统服务
            ControlW32TimeService(false);
        }

        /// <summary>
        /// Calls W32TimeAutoUpdateHelper Enable or Disable; exceptions are logged and swallowed so
        /// a failure here does not stop startup.
        /// </summary>
        private void ControlW32TimeService(bool bStartService)
        {
            try
            {
                if(bStartService)
                {
                    LogHelper.Information($"Starting W32Time service...");
                    FenvoRix.Utilities.W32TimeAutoUpdateHelper.Enable();
                }
                else
                {
                    LogHelper.Information($"Stopping W32Time service...");
                    FenvoRix.Utilities.W32TimeAutoUpdateHelper.Disable();
                }
            }
            catch (Exception ex)
            {
                LogHelper.Error($"Failed to {(bStartService ? "start" : "stop")} w32time: {ex.Message}");
            }

        }
    }
}
