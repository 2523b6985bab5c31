/*
 * Reads the CPU's X3D turbo mode from NVRAM at startup, shows it in the tray menu, and writes a
 * new mode when the user picks one. The constructor checks for an AMD CPU, creates the NVRAM
 * helper and seeds both BiosMode and UserSelectedMode with the value read. Every mode choice,
 * whether from a command or an Is*Mode setter, goes through the UserSelectedMode setter, which
 * calls TryWriteBiosIfNeeded. After a successful write, selection is locked while a reboot prompt
 * is shown. Confirming the prompt restarts Windows; cancelling unlocks selection.
 */
using FenvoRix.BIOS.UEFI.CPU;
using FenvoRix.Utilities;
using FenvoRix.Utilities.Hardware;
using BraveTec.Resources;
using BraveTec.Utilities;
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media.Imaging;

namespace BraveTec;

public class NotifyIconViewModel : INotifyPropertyChanged {
    /// <summary>
    /// Stays null on non-AMD machines, so the read and write methods return early without touching
    /// NVRAM.
    /// </summary>
    private AmdNVRamCpuAssistant? m_amdNvRamCpuHelper;
    private CpuInfo? m_cpuInfo;

    /// <summary>
    /// Backs BiosMode, the mode read from NVRAM; it starts as NotSet until the constructor assigns
    /// the read result.
    /// </summary>
    private AmdX3DTurbo2Modes _originalBiosMode = AmdX3DTurbo2Modes.NotSet;
    private AmdX3DTurbo2Modes _userSelectedMode = AmdX3DTurbo2Modes.NotSet;
    /// <summary>
    /// Set to false after a successful write, so no second mode can be picked while the reboot
    /// prompt is pending.
    /// </summary>
    private bool _isModeSelectionEnabled = true;

    public NotifyIconViewModel() {
        string version = AppVersionHelper.GetDisplayVersion();
        TrayTooltip = $"OnFly X3D v{version}";
        LogHelper.Information($"BraveTec started, version: {version}");

        // Stays NotSupported when the CPU isn't AMD or the read fails, which turns the mode menu off
        // through IsModeMenuEnabled.
        AmdX3DTurbo2Modes mode = AmdX3DTurbo2Modes.NotSupported;
        // The first call fills m_cpuInfo, so the CPU query runs once per instance.
        if (CheckAmdCpu()) {
            LogHelper.Information("AMD CPU detected, initializing BIOS settings...");
            InitializeAmdNVRamCpuAssistant();
            ReadTurboModeFromBios(out mode);
        } else {
            LogHelper.Information("Only AMD X3D CPUs are supported by OnFlyX3D.");
        }


        // PropertyChanged has no subscribers yet during construction, so the notifications raised
        // here reach nobody.
        BiosMode = mode;
        // Assigned to the field, not the property, so startup does not call TryWriteBiosIfNeeded.
        // Both values match, so NeedWriteToBios starts false.
        _userSelectedMode = mode;


        // Commands
        SetDisabledModeCommand = new DelegateCommand {
            CommandAction = () => UserSelectedMode = AmdX3DTurbo2Modes.Disabled,
            CanExecuteFunc = () => IsModeSelectionEnabled
        };

        // All four mode commands share one CanExecute on IsModeSelectionEnabled. Picking the mode
        // already selected does nothing, because the UserSelectedMode setter ignores equal values.
        SetStandardModeCommand = new DelegateCommand {
            CommandAction = () => UserSelectedMode = AmdX3DTurbo2Modes.Standard,
            CanExecuteFunc = () => IsModeSelectionEnabled
        };

        SetMaxPerformanceModeCommand = new DelegateCommand {
            CommandAction = () => UserSelectedMode = AmdX3DTurbo2Modes.MaxPerformance,
            CanExecuteFunc = () => IsModeSelectionEnabled
        };

        SetExtremeGamingModeCommand = new DelegateCommand {
            CommandAction = () => UserSelectedMode = AmdX3DTurbo2Modes.ExtremePerformance,
            CanExecuteFunc = () => IsModeSelectionEnabled
        };
    }

    public event PropertyChangedEventHandler? PropertyChanged;

    public bool IsWindowOpen => Application.Current?.MainWindow?.IsVisible ?? false;

    /// <summary>
    /// A new command object is built on each read. It can run only when no MainWindow is the
    /// current application window.
    /// </summary>
    public ICommand ShowWindowCommand
        => new DelegateCommand {
            CanExecuteFunc = () => GetMainWindow() == null,
            CommandAction = () => {
                // Replacing Application.Current.MainWindow is what lets GetMainWindow find this
                // window later.
                Application.Current.MainWindow = new MainWindow();
                Application.Current.MainWindow.Show();
                OnPropertyChanged(nameof(IsWindowOpen));
            }
        };

    public ICommand HideWindowCommand
        => new DelegateCommand {
            CommandAction = () => {
                // IsWindowOpen is computed from the live window, so raising the notification after
                // Close makes bindings re-read it.
                GetMainWindow()?.Close();
                OnPropertyChanged(nameof(IsWindowOpen));
            },
            CanExecuteFunc = () => GetMainWindow() != null
        };

    public ICommand ToggleWindowCommand
        => new DelegateCommand {
            CommandAction = () => {
                MainWindow? mainWindow = GetMainWindow();
                // A hidden window is not reshown; a fresh MainWindow replaces it as the
                // application's main window.
                if (mainWindow == null || !mainWindow.IsVisible) {
                    Application.Current.MainWindow = new MainWindow();
                    Application.Current.MainWindow.Show();
                } else {
                    mainWindow.Close();
                }
                OnPropertyChanged(nameof(IsWindowOpen));
            }
        };

    public string TrayTooltip { get; }

    public string ModeMenuHeader {
        // Follows BiosMode rather than UserSelectedMode, so the header shows the value read at
        // startup. NotSupported falls to the default arm.
        get => BiosMode switch {
            AmdX3DTurbo2Modes.Disabled => Resource.ModeMenuHeader_Disabled,
            AmdX3DTurbo2Modes.Standard => Resource.ModeMenuHeader_Standard,
            AmdX3DTurbo2Modes.MaxPerformance => Resource.ModeMenuHeader_MaxPerformance,
            AmdX3DTurbo2Modes.ExtremePerformance => Resource.ModeMenuHeader_ExtremeGaming,
            AmdX3DTurbo2Modes.NotSet => Resource.ModeMenuHeader_Select,
            _ => Resource.ModeMenuHeader_Default,
        };
    }

    /// <summary>
    /// A new Image is built on every read. Only the four real modes get the check mark; NotSet and
    /// NotSupported show none.
    /// </summary>
    public object? ModeMenuHeaderIcon {
        get 
            => BiosMode switch {
                AmdX3DTurbo2Modes.Standard or
                AmdX3DTurbo2Modes.MaxPerformance or
                AmdX3DTurbo2Modes.ExtremePerformance or
                AmdX3DTurbo2Modes.Disabled => new Image {
                    Source = new BitmapImage(new Uri("pack://application:,,,/BraveTec;component/Assets/ICO_CheckMark.png")),
                    Width = 18,
                    Height = 18
                },
                _ => null,
            };
    }

    public bool IsModeMenuEnabled {
        // False only when the CPU check or the NVRAM read failed in the constructor.
        get => BiosMode != AmdX3DTurbo2Modes.NotSupported;
    }

    public bool IsModeSelectionEnabled {
        get => _isModeSelectionEnabled;
        set {
            if (_isModeSelectionEnabled != value) {
                _isModeSelectionEnabled = value;
                // Raising CanExecuteChanged on each mode command makes bound menu items re-query
                // CanExecute and gray out or re-enable.
                OnPropertyChanged(nameof(IsModeSelectionEnabled));
                (SetDisabledModeCommand as DelegateCommand)?.RaiseCanExecuteChanged();
                (SetStandardModeCommand as DelegateCommand)?.RaiseCanExecuteChanged();
                (SetMaxPerformanceModeCommand as DelegateCommand)?.RaiseCanExecuteChanged();
                (SetExtremeGamingModeCommand as DelegateCommand)?.RaiseCanExecuteChanged();
            }
        }
    }

    public AmdX3DTurbo2Modes BiosMode {
        get => _originalBiosMode;
        set {
            if (_originalBiosMode != value) {
                _originalBiosMode = value;
                // Notifies every property derived from BiosMode: the mode flags, NeedWriteToBios,
                // the header text and menu enablement.
                OnPropertyChanged(nameof(BiosMode));
                OnPropertyChanged(nameof(IsStandardMode));
                OnPropertyChanged(nameof(IsDisabledMode));
                OnPropertyChanged(nameof(IsMaxPerformanceMode));
                OnPropertyChanged(nameof(IsExtremeGamingMode));
                OnPropertyChanged(nameof(NeedWriteToBios));
                OnPropertyChanged(nameof(ModeMenuHeader));
                OnPropertyChanged(nameof(IsModeMenuEnabled));
            }
        }
    }

    public AmdX3DTurbo2Modes UserSelectedMode {
        get => _userSelectedMode;
        set {
            // Example: BiosMode is Standard and the user picks MaxPerformance. NeedWriteToBios
            // becomes true and TryWriteBiosIfNeeded writes MaxPerformance. If the user later picks
            // Standard again, the modes match and the reset branch runs instead.
            if (_userSelectedMode != value) {
                _userSelectedMode = value;
                OnPropertyChanged(nameof(UserSelectedMode));
                OnPropertyChanged(nameof(IsDisabledMode));
                OnPropertyChanged(nameof(IsStandardMode));
                OnPropertyChanged(nameof(IsMaxPerformanceMode));
                OnPropertyChanged(nameof(IsExtremeGamingMode));
                OnPropertyChanged(nameof(NeedWriteToBios));

                TryWriteBiosIfNeeded();
            }
        }
    }

    public bool IsDisabledMode {
        get => UserSelectedMode == AmdX3DTurbo2Modes.Disabled;
        set {
            // Only true acts, so a radio-style binding that unchecks the old item cannot clear or
            // change the mode.
            if (value) {
                UserSelectedMode = AmdX3DTurbo2Modes.Disabled;
            }
        }
    }

    public bool IsStandardMode {
        get => UserSelectedMode == AmdX3DTurbo2Modes.Standard;
        set {
            if (value) {
                UserSelectedMode = AmdX3DTurbo2Modes.Standard;
            }
        }
    }

    public bool IsMaxPerformanceMode {
        get => UserSelectedMode == AmdX3DTurbo2Modes.MaxPerformance;
        set {
            if (value) {
                UserSelectedMode = AmdX3DTurbo2Modes.MaxPerformance;
            }
        }
    }

    public bool IsExtremeGamingMode {
        get => UserSelectedMode == AmdX3DTurbo2Modes.ExtremePerformance;
        set {
            if (value) {
                UserSelectedMode = AmdX3DTurbo2Modes.ExtremePerformance;
            }
        }
    }

    public bool NeedWriteToBios {
        // True whenever the pick differs from the value read at startup, even if that pick has
        // already been written.
        get => UserSelectedMode != BiosMode;
    }

    public ICommand SetDisabledModeCommand { get; }
    public ICommand SetStandardModeCommand { get; }
    public ICommand SetMaxPerformanceModeCommand { get; }
    public ICommand SetExtremeGamingModeCommand { get; }

    /// <summary>
    /// Has no CanExecuteFunc, so the item stays enabled even while the reboot prompt is pending.
    /// </summary>
    public ICommand ExitApplicationCommand
        => new DelegateCommand {
            CommandAction = () => {
                Application.Current.Shutdown();
            }
        };

    public string DisabledModeText => Resource.ModeMenuHeader_Disabled;

    public string DisabledModeDescription => Resource.ModeMenuHeader_Disabled_Description;

    public string StandardModeText => Resource.ModeMenuHeader_Standard;

    public string StandardModeDescription => Resource.ModeMenuHeader_Standard_Description;

    public string MaxPerformanceModeText => Resource.ModeMenuHeader_MaxPerformance;

    public string MaxPerformanceModeDescription => Resource.ModeMenuHeader_MaxPerformance_Description;

    public string ExtremeGamingModeText => Resource.ModeMenuHeader_ExtremeGaming;

    public string ExtremeGamingModeDescription => Resource.ModeMenuHeader_ExtremeGaming_Description;

    public string ExitMenuText => Resource.ExitMenu_Header;

    protected void OnPropertyChanged(string propertyName) {
        PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
    }

    /// <summary>
    /// Returns null when no application exists or the main window is not a MainWindow.
    /// </summary>
    private MainWindow? GetMainWindow() => Application.Current?.MainWindow as MainWindow;

    private void InitializeAmdNVRamCpuAssistant() {
        // Repeated calls keep the existing helper.
        if (m_amdNvRamCpuHelper != null) {
            return;
        }

        LogHelper.Information("Initializing AMD NVRAM CPU Assistant...");
        m_amdNvRamCpuHelper = new AmdNVRamCpuAssistant();
    }

    /// <summary>
    /// Gives NotSupported when the helper is missing or any nonzero code comes back, so callers never see
    /// a partly read mode.
    /// </summary>
    private void ReadTurboModeFromBios(out AmdX3DTurbo2Modes pCurrentTurbo2Mode) {
        uint result = 0u;
        // Set before the null check, so the out value is defined on every return path.
        pCurrentTurbo2Mode = AmdX3DTurbo2Modes.NotSupported;
        if (m_amdNvRamCpuHelper == null) {
            return;
        }
        result = m_amdNvRamCpuHelper.ReadMode(out pCurrentTurbo2Mode);
        if (result != 0u) {
            LogHelper.Error($"Failed to read Turbo Mode from NVRAM, error code: {result}");
            pCurrentTurbo2Mode = AmdX3DTurbo2Modes.NotSupported;
            return;
        }
        LogHelper.Information($"Current Turbo Mode: {pCurrentTurbo2Mode}");
    }

    private uint WriteTurboMode2Bios(AmdX3DTurbo2Modes newMode, bool bIgnoreNotSetFlag = false) {
        // Returns 6 without touching NVRAM when the helper is missing; callers treat any nonzero
        // value as failure.
        uint result = 6u;
        if (m_amdNvRamCpuHelper == null) {
            return result;
        }
        // bIgnoreNotSetFlag is passed through unchanged. Only the reset branch of
        // TryWriteBiosIfNeeded sets it to true.
        result = m_amdNvRamCpuHelper.WriteSwCtrlMode(newMode, bIgnoreNotSetFlag);
        if (result != 0u) {
            LogHelper.Error($"Failed to write Turbo Mode to NVRAM, error code: {result}");
            return result;
        }
        LogHelper.Information($"Successfully set Turbo Mode to: {newMode}");
        return result;
    }

    private void TryWriteBiosIfNeeded() {
        // Compares the user's pick against the mode read at startup, not against the last mode
        // written.
        if (UserSelectedMode != BiosMode) {
            // Write to SwCtrl Mode
            uint ret = WriteTurboMode2Bios(UserSelectedMode);
            if (ret != 0u) {
                // On a failed write, no prompt appears and selection stays enabled.
                return;
            }

            LogHelper.Information("Poping up reboot confirmation dialog for mode change.");
            // Locked before the dialog opens, so menu items cannot start another write while it is
            // showing.
            IsModeSelectionEnabled = false;
            // 弹出确认窗口
            Application.Current.Dispatcher.Invoke(() => {
                var result = new RebootConfirmWindow().ShowDialog();
                if (result == true) {
                    // Reboot
                    LogHelper.Information($"User confirmed to reboot, setting Turbo Mode to {UserSelectedMode} in BIOS/UEFI.");
                    // shutdown with /r and /t 0 restarts the machine at once.
                    Process.Start("shutdown", "/r /t 0");
                } else {
                    // Cancel
                    LogHelper.Information("User cancelled the reboot, reboot by user.");
                    // The new mode is already in NVRAM at this point; cancelling only unlocks the
                    // menu.
                    IsModeSelectionEnabled = true;
                }
            });
        } else {
            LogHelper.Information("Resetting SwCtrl Turbo Mode to 0xF in BIOS/UEFI.");
            // Runs when the user returns to the startup mode. It writes NotSet with the ignore
            // flag set.
            WriteTurboMode2Bios(AmdX3DTurbo2Modes.NotSet, true);
        }
    }

    private bool CheckAmdCpu() {        
        // CPU info is loaded lazily and cached on first use; later calls reuse m_cpuInfo.
        if (m_cpuInfo == null) {
            LogHelper.Information("Loading CPU information...");
            m_cpuInfo = CpuInfoHelper.GetCpuInfo();
            LogHelper.Information($"CPU Name: {m_cpuInfo.Name}, {m_cpuInfo.CoreCount}/{m_cpuInfo.ThreadCount}");
        }

        return m_cpuInfo.IsAmdCpu();
    }
}
