/*
 * Holds a settings form's state as two observable view models that a bound view can read and
 * write. Every property setter goes through ObservableObject.SetProperty, so change notifications
 * reach listeners such as bindings. The settings model keeps independent flags for environment,
 * certificate, streaming and debug-log options, plus a custom host string. It also holds a nested
 * timing model.
 */
using CommunityToolkit.Mvvm.ComponentModel;

namespace FenvaRix.Avalonia.Toolkit {
    internal class ConfigSettingWindowViewModel : ObservableObject {
        private bool _useTestEnvironment;
        private bool _openAdaptedDeviceMock;
        private bool _isRtspsDisabled;
        private bool _isServerCertificateDisabled;
        private bool _isWssClientCertificateDisabled;

        private bool _ipcDebugLogEnabled;
        private bool _wsDebugLogEnabled;
        private bool _mDnsDebugLogEnabled;

        private bool _isUseCustomGarvifenDeviceTestHost;

        /// <summary>
        /// Starts as null. Nothing here links it to IsUseCustomGarvifenDeviceTestHost: toggling
        /// that flag neither clears nor checks this value.
        /// </summary>
        private string _customGarvifenDeviceTestHost;


        private TimePromptViewModel _timePrompt;

        public bool UseTestEnvironment {
            get => _useTestEnvironment;
            // SetProperty compares old and new values with the default equality comparer and
            // raises the change events only when they differ. Setting the same value twice
            // notifies once.
            set => SetProperty(ref _useTestEnvironment, value);
        }

        public bool IsUseCustomGarvifenDeviceTestHost {
            get => _isUseCustomGarvifenDeviceTestHost;
            set => SetProperty(ref _isUseCustomGarvifenDeviceTestHost, value);
        }

        public string CustomGarvifenDeviceTestHost {
            get => _customGarvifenDeviceTestHost;
            set => SetProperty(ref _customGarvifenDeviceTestHost, value);
        }

        public bool OpenAdaptedDeviceMock {
            get => _openAdaptedDeviceMock;
            set => SetProperty(ref _openAdaptedDeviceMock, value);
        }

        public bool IsRtspsDisabled {
            get => _isRtspsDisabled;
            set => SetProperty(ref _isRtspsDisabled, value);
        }

        public bool IsServerCertificateDisabled {
            get => _isServerCertificateDisabled;
            set => SetProperty(ref _isServerCertificateDisabled, value);
        }

        public bool IsWssClientCertificateDisabled {
            get => _isWssClientCertificateDisabled;
            set => SetProperty(ref _isWssClientCertificateDisabled, value);
        }

        public bool IpcDebugLogEnabled {
            get => _ipcDebugLogEnabled;
            set => SetProperty(ref _ipcDebugLogEnabled, value);
        }

        public bool WsDebugLogEnabled {
            get => _wsDebugLogEnabled;
            set => SetProperty(ref _wsDebugLogEnabled, value);
        }

        public bool MDnsDebugLogEnabled {
            get => _mDnsDebugLogEnabled;
            set => SetProperty(ref _mDnsDebugLogEnabled, value);
        }

        /// <summary>
        /// Starts as null. Assigning a new instance notifies on this property. Edits to the nested
        /// object's own properties raise events only on that object, so a listener watching just
        /// this property misses them.
        /// </summary>
        public TimePromptViewModel TimePrompt {
            get => _timePrompt;
            set => SetProperty(ref _timePrompt, value);
        }
    }

    /// <summary>
    /// Stores three plain numbers with no range or ordering checks. Zero or negative values are
    /// accepted as given.
    /// </summary>
    internal class TimePromptViewModel : ObservableObject {
        private long _triggerTime;
        private long _delayTime;
        private int _hintTime;

        public long TriggerTime {
            get => _triggerTime;
            set => SetProperty(ref _triggerTime, value);
        }

        public long DelayTime {
            get => _delayTime;
            set => SetProperty(ref _delayTime, value);
        }

        public int HintTime {
            get => _hintTime;
            set => SetProperty(ref _hintTime, value);
        }
    }
}
