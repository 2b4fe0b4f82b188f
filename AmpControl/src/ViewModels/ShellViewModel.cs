/*
 * Drives the main window of an amplifier control tool: it allows only one running instance, opens
 * a USB connection tied to the window handle, and hosts four editor screens as conductor items
 * (input routing, input EQ, top output EQ and sub output EQ). When a supported device connects,
 * the four parameter sections are read one request at a time. Each reply triggers the next
 * request, and after the last one the device is marked loaded and a 10 ms timer starts. That timer
 * pushes any edited section back to the device, or else polls for status. Status replies feed the
 * gain and status properties the view binds to. Presets are saved to and opened from binary files,
 * and a firmware update downloads a file, splits it into 55-byte packages and streams them on a 1
 * ms timer while polling is stopped.
 */
namespace AmpControl.ViewModels
{
    #region Libraries
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.ComponentModel.Composition;
    using System.IO;
    using System.Threading;
    using System.Windows;
    using System.Windows.Input;
    using System.Windows.Interop;
    using System.Windows.Threading;

    using AmpControl.Connections;
    using AmpControl.Core.InputRouting;
    using AmpControl.Core.OutputEQ;
    using AmpControl.Core.Services;
    using AmpControl.Core.Types;
    using AmpControl.Helpers;
    using AmpControl.Models;
    using AmpControl.Types;

    using Caliburn.Micro;

    using global::Core.Converters;
    using global::Core.Models;
    using global::Core.RelayCommand.Command;
    using global::Core.Serialization;

    using Dialog.Dialogs.Service;
    using Dialog.Dialogs.UpdateDialog;

    using Microsoft.Win32;

    using UIControl.Services;
    using InputEQViewModel = AmpControl.Core.InputEQ.InputEQViewModel;
    #endregion

#pragma warning disable SA1313
    /// <summary>
    /// Implementation of IShell and Conductor, defines all command of the program.
    /// </summary>
    [Export(typeof(IShell))]
    public class ShellViewModel : Conductor<IScreen>.Collection.OneActive, IShell
    {
        #region Const
        /// <summary>
        /// Also names the system-wide mutex that keeps a second copy from running and the preset
        /// folder under My Documents, so changing it changes both.
        /// </summary>
        private const string PROGRAM_NAME = "AXS Control";
        #endregion

        private const string PROGRAM_VERSION = "1.3";
        /// <summary>
        /// Null until OnViewLoaded runs, so every path that uses it depends on the view having
        /// loaded first.
        /// </summary>
        private Connection usb;
        /// <summary>
        /// Ticks every 10 ms once initialisation finishes; it is stopped while a firmware update
        /// streams, and on disconnect or close.
        /// </summary>
        private DispatcherTimer _checkTimer;
        /// <summary>
        /// Created anew for each firmware download; it ticks every 1 ms and sends at most one
        /// update package per tick.
        /// </summary>
        private DispatcherTimer _updateTimer;
        private string _savePath;
        /// <summary>
        /// Static so the mutex handle lives for the whole process; while this instance holds it, a
        /// second instance's constructor finds the name taken.
        /// </summary>
        private static Mutex singleInstanceMutex;
        private bool _isDataPrepared;
        private bool _isInicializationed;
        private bool _isOldVersion;
        private bool _isUpdateing;
        /// <summary>
        /// Set when the update list cannot be fetched; Update then shows a no-connection message
        /// instead of the update dialog.
        /// </summary>
        private bool _isNoNetworkConnection;
        /// <summary>
        /// Zero-based number of the next update package; reset to 0 at view load, on disconnect and
        /// after the final package.
        /// </summary>
        private int _sentPackageNumber;
        private InAndOutLevels _status;
        /// <summary>
        /// Walks _updateList during an update; it is null outside an update.
        /// </summary>
        private IEnumerator<byte[]> UpdateController;

        /// <summary>
        /// Walks the four read requests built by StartWriteData; CheckControllerCapacity advances
        /// it once per device reply.
        /// </summary>
        private IEnumerator<TransferController> Controller;
        private object _activeOptions;
        /// <summary>
        /// Holds the last preset read by Open.
        /// </summary>
        private Amplifier _currentDevice;
        private bool _isFirstTabActive;
        private int _subGainValue;
        private int _mainGainExternValue;
        private int _mainGainFrontValue;
        private IDialogService _dialogService;
        private DeviceStatusType _deviceStatus;
        private bool _isChanged;
        private bool _isConnected;
        /// <summary>
        /// Entry from the update list matching the connected model and hardware version, or null;
        /// supplies the advertised firmware version and the name of the file to download.
        /// </summary>
        private Hardware _devUpdate;
        /// <summary>
        /// The downloaded firmware file, split into packages of at most 55 bytes.
        /// </summary>
        private List<byte[]> _updateList;
        /// <summary>
        /// Total package count, which SendUpdate uses to recognise the last package.
        /// </summary>
        private int _countOfSendPackage;
        private bool _isAdminMod;
        private string _mainGaiVisibleValue;
        private string _gainSubVisibleValue;
        private string _model;
        private bool _deviceState;
        private string _modelWithConnectStatus;
        private string _selectedModel;
        private List<string> _modelList;
        private bool _isCanUpdate;
        private bool _isModelSelected;
        #region Singl-tone instance
        public bool IsCanUpdate
        {
            get
            {
                return this._isCanUpdate;
            }
            set
            {
                this._isCanUpdate = value;
                this.NotifyOfPropertyChange(() => this.IsCanUpdate);
            }
        }
        public List<string> ModelList
        {
            get
            {
                return this._modelList;
            }
            set
            {
                this._modelList = value;
                this.NotifyOfPropertyChange(() => this.ModelList);
            }
        }

        public string GainSubVisibleValue
        {
            get
            {
                return this._gainSubVisibleValue;
            }

            set
            {
                this._gainSubVisibleValue = value;
                this.NotifyOfPropertyChange(() => this.GainSubVisibleValue);
            }
        }

        public string MainGaiVisibleValue
        {
            get
            {
                return this._mainGaiVisibleValue;
            }

            set
            {
                this._mainGaiVisibleValue = value;
                this.NotifyOfPropertyChange(() => this.MainGaiVisibleValue);
            }
        }

        public bool IsConnected
        {
            get
            {
                return this._isConnected;
            }

            set
            {
                this._isConnected = value;
                this.NotifyOfPropertyChange(() => this.IsConnected);
            }
        }
        public bool IsChanged
        {
            get
            {
                return this._isChanged;
            }

            set
            {
                this._isChanged = value;
                this.NotifyOfPropertyChange(() => this.IsChanged);
            }
        }

        public bool IsOldVersion
        {
            get
            {
                return this._isOldVersion;
            }

            set
            {
                this._isOldVersion = value;
                this.NotifyOfPropertyChange(() => this.IsOldVersion);
            }
        }

        public bool IsUpdateing
        {
            get
            {
                return this._isUpdateing;
            }

            set
            {
                this._isUpdateing = value;
                this.NotifyOfPropertyChange(() => this.IsUpdateing);
            }
        }

        public object ActiveOptions
        {
            get
            {
                return this._activeOptions;
            }

            set
            {
                this._activeOptions = value;
                this.NotifyOfPropertyChange(() => this.ActiveOptions);
            }
        }

        public bool IsFirstTabActive
        {
            get
            {
                return this._isFirstTabActive;
            }

            set
            {
                this._isFirstTabActive = value;
                this.NotifyOfPropertyChange(() => this.IsFirstTabActive);
            }
        }

        public int MainGainFrontValue
        {
            get
            {
                return this._mainGainFrontValue;
            }

            set
            {
                // Stores a curved value rather than the input: (value + 60) / 60, raised to the
                // power 1.7, times 99, plus 1, truncated. For -60 this gives 1, for -30 about
                // 0.308 * 99 + 1 = 31, and for 0 exactly 100. The range -60..0 therefore maps onto
                // 1..100, with finer steps near the top.
                this._mainGainFrontValue = (int)(1 + (Math.Pow((value + 60) / 60d, 1.7) * 99));
                this.NotifyOfPropertyChange(() => this.MainGainFrontValue);
            }
        }

        public int MainGainExternValue
        {
            get
            {
                return this._mainGainExternValue;
            }

            set
            {
                // Uses the same curve as MainGainFrontValue, then caps the result at the front
                // value so the extern level never shows above it. StatusParser passes extern plus
                // front here and sets the front value first, so the cap compares against the
                // current reading.
                this._mainGainExternValue = (int)(1 + (Math.Pow((value + 60) / 60d, 1.7) * 99));
                if (this._mainGainExternValue >= this.MainGainFrontValue)
                {
                    this._mainGainExternValue = this.MainGainFrontValue;
                }

                this.NotifyOfPropertyChange(() => this.MainGainExternValue);
            }
        }

        public int SubGainValue
        {
            get
            {
                return this._subGainValue;
            }

            set
            {
                this._subGainValue = value;
                // Values of -6 or lower show as "-6" and values of 6 or higher show as a fixed
                // symbol; anything in between is shown as its number, so 3 gives "3".
                if (this._subGainValue <= -6)
                {
                    this.GainSubVisibleValue = "-6";
                }
                else if (this._subGainValue >= 6)
                {
                    this.GainSubVisibleValue = "ꝏ";
                }
                else
                {
                    this.GainSubVisibleValue = this._subGainValue.ToString();
                }

                this.NotifyOfPropertyChange(() => this.SubGainValue);
            }
        }

        public InAndOutLevels Status
        {
            get
            {
                return this._status;
            }

            set
            {
                this._status = value;
                this.NotifyOfPropertyChange(() => this.Status);
            }
        }

        public DeviceStatusType DeviceStatus
        {
            get
            {
                return this._deviceStatus;
            }

            set
            {
                this._deviceStatus = value;
                this.NotifyOfPropertyChange(() => this.DeviceStatus);
            }
        }

        public bool IsAdminMod
        {
            get
            {
                return this._isAdminMod;
            }

            set
            {
                this._isAdminMod = value;
                this.NotifyOfPropertyChange(() => this.IsAdminMod);
            }
        }

        public string Model
        {
            get
            {
                return this._model;
            }

            set
            {
                this._model = value;
                this.NotifyOfPropertyChange(() => this.Model);
            }
        }

        public bool DeviceState
        {
            get
            {
                return this._deviceState;
            }

            set
            {
                this._deviceState = value;
                this.NotifyOfPropertyChange(() => this.DeviceState);
                this.ModelWithConnectStatus = this.ModelWithConnectStatus;
            }
        }

        public string ModelWithConnectStatus
        {
            get
            {
                return this._modelWithConnectStatus;
            }

            set
            {
                // Takes a model name and stores it with a connection suffix chosen from
                // DeviceState at the moment of assignment. When both change, DeviceState has to be
                // set first for the suffix to match.
                this._modelWithConnectStatus = value;

                if (this.DeviceState)
                {
                    this._modelWithConnectStatus += " [Connected]";
                }
                else
                {
                    this._modelWithConnectStatus += " [Not connected]";
                }

                this.NotifyOfPropertyChange(() => this.ModelWithConnectStatus);
            }
        }

        public string SelectedModel
        {
            get
            {
                return this._selectedModel;
            }

            set
            {
                // Offers to save unsaved edits before the model changes, and does nothing when no
                // screens exist yet. When screens exist, it also clears
                // DeviceLoaded.IsDeviceLoaded and stops the polling timer; InitializeFinished
                // restarts the timer after the next full read.
                this.SureToClose();
                this._selectedModel = value;
                this.ModelWithConnectStatus = this._selectedModel;
                if (this._selectedModel != null)
                {
                    this.IsModelSelected = true;
                }
                else
                {
                    this.IsModelSelected = false;
                }

                this.NotifyOfPropertyChange(() => this.SelectedModel);

                // While disconnected, a model change rebuilds default screens for offline editing.
                // When connected, Connection_ConnectionChanged builds the screens itself after
                // setting the model.
                if (!DeviceState)
                {
                    ViewModelInit();
                }
            }
        }

        public bool IsModelSelected
        {
            get
            {
                return this._isModelSelected;
            }

            set
            {
                this._isModelSelected = value;
                this.NotifyOfPropertyChange(() => this.IsModelSelected);
            }
        }

        public ICommand GoToInputRoutingCommand
        {
            get;
        }

        public ICommand GoToInputEQCommand
        {
            get;
        }

        public ICommand GoToTopOutputEQCommand
        {
            get;
        }

        public ICommand GoToSubOutputEQCommand
        {
            get;
        }

        public ICommand SaveCommand
        {
            get;
        }

        public ICommand OpenCommand
        {
            get;
        }

        public ICommand UpdateCommand
        {
            get;
        }
        #endregion

        #region Events
        public event EventHandler<RoutedPropertyChangedEventArgs<bool>> IsDataPrepared;

        public event EventHandler<RoutedPropertyChangedEventArgs<bool>> IsInicialized;
        #endregion

        #region Properties
        public InputRoutingViewModel InputRouting;

        public InputEQViewModel InputEQ;

        public OutputEQViewModel TopOutputEQ;

        public OutputEQViewModel SubOutputEQ;
        #endregion

        #region Initialization
        /// <summary>
        /// Initializes a new instance of the <see cref="ShellViewModel" /> class.
        /// </summary>
        public ShellViewModel()
        {
            // True means another instance already owns the mutex and shutdown has been requested.
            // Construction stops here, so the commands, dialog service and polling timer are left
            // unset.
            if (this.ProgramIsAvailable())
            {
                return;
            }

            // Runs before any screen exists and only reads the admin flag file.
            this.IsAdmin();
            ModelListInit();

            _dialogService = new DialogService();

            // These commands either switch the active screen or run file and update actions; the
            // screens they refer to are created later by ViewModelInit or Open.
            this.GoToInputRoutingCommand = new RelayCommand(this.GoToInputRouting, false);
            this.GoToInputEQCommand = new RelayCommand(this.GoToInputEQ, false);
            this.GoToTopOutputEQCommand = new RelayCommand(this.GoToTopOutputEQ, false);
            this.GoToSubOutputEQCommand = new RelayCommand(this.GoToSubOutputEQ, false);
            this.UpdateCommand = new RelayCommand(this.Update, false);
            this.SaveCommand = new RelayCommand(this.Save, false);
            this.OpenCommand = new RelayCommand(this.Open, false);
            // The polling timer is only created here; InitializeFinished starts it once a device
            // has been fully read.
            this.CheckTimerInit();
        }

        /// <summary>
        /// Model names allowed for connection and offline editing; Connection_ConnectionChanged
        /// rejects any device whose model name is not in this list.
        /// </summary>
        private void ModelListInit()
        {
            ModelList = new List<string>();
            ModelList.Add(ModelType.AXS1000.ToString());
            ModelList.Add(ModelType.AXS4000.ToString());
        }

        private bool ProgramIsAvailable()
        {
            bool mutexCreated;

            // Requests initial ownership of a named system-wide mutex; mutexCreated comes back
            // false when another process created that mutex first.
            singleInstanceMutex = new Mutex(true, PROGRAM_NAME, out mutexCreated);

            if (!mutexCreated)
            {
                // Shutdown is queued on the application, this instance releases its handle to the
                // existing mutex, and the true return tells the constructor to stop.
                Application.Current.Shutdown();

                singleInstanceMutex.Close();
                singleInstanceMutex.Dispose();
            }

            return !mutexCreated;
        }

        /// <summary>
        /// Called when the view has been loaded.
        /// </summary>
        /// <param name="view">The corresponding view.</param>
        /// <exception cref="System.Exception">View or Window was not present.</exception>
        protected override void OnViewLoaded(object view)
        {
            // The view injected by Caliburn.Micro
            base.OnViewLoaded(view);

            // Caliburn.Micro may hand over either the Window itself or a content element. In the
            // second case the element's parent must be the Window, otherwise startup fails with an
            // exception.
            Window window = view as Window;

            if (window == null)
            {
                FrameworkElement element = view as FrameworkElement;

                if (!(view is FrameworkElement))
                {
                    throw new Exception("View was not present");
                }

                window = element.Parent as Window;

                if (window == null)
                {
                    throw new Exception("Window could not be found");
                }
            }

            // Connection is built from the native window handle, so the USB link can only be
            // created once the window exists.
            var handle = new WindowInteropHelper(window).Handle;

            this.usb = new Connection(handle);
            window.Closing += this.Window_Closing;
            window.Title = "AXS Control V1.3";
            this._sentPackageNumber = 0;

            // Handlers are attached before UsbOpen, so no event raised once the link is open can
            // arrive unhandled.
            this.usb.ConnectionChanged += this.Connection_ConnectionChanged;
            this.usb.IsDataReceived += this.InitializedDataReceived;
            this.usb.IsStatusChanged += this.StatusChanged;
            this.usb.UsbOpen();
        }

        /// <summary>
        /// Replaces all four screens with freshly constructed defaults and a new status object,
        /// then shows them. Unsaved edits in the old screens are lost, which is why both callers
        /// offer a save first.
        /// </summary>
        private void ViewModelInit()
        {
            this.Status = new InAndOutLevels();
            this.InputRouting = new InputRoutingViewModel();
            this.InputEQ = new InputEQViewModel();
            this.TopOutputEQ = new OutputEQViewModel(OutputEQTypes.OutputTopEQ);
            this.SubOutputEQ = new OutputEQViewModel(OutputEQTypes.OutputSubEQ);
            this.ShowAllViews();
        }

        private void IsAdmin()
        {
            try
            {
                // A missing, unreadable or non-boolean file falls into the catch and leaves admin
                // mode off.
                this.IsAdminMod = (bool)BinarySerialization.Deserialize("Locker.bin");
            }
            catch (Exception)
            {
                this.IsAdminMod = false;
            }
        }
        #endregion

        #region TimerRegion
        private void CheckTimerInit()
        {
            this._checkTimer = new DispatcherTimer();
            // Each polling tick sends at most one changed section or one status request.
            this._checkTimer.Interval = TimeSpan.FromMilliseconds(10);
            this._checkTimer.Tick += this.CheckedForeChangedData;
        }

        private void StartUpdateTimer()
        {
            this._updateTimer = new DispatcherTimer();
            this._updateTimer.Interval = TimeSpan.FromMilliseconds(1);
            this._updateTimer.Tick += this.UpdateTimerTickEvent;
            this._updateTimer.Start();
        }

        private void UpdateTimerTickEvent(object sender, EventArgs e)
        {
            // Waits until the previous transmission has been acknowledged; ticks without an
            // acknowledgement do nothing.
            if (this.usb.IsACKAcepted)
            {
                // The first acknowledged tick sends the application-init command and sets
                // IsUpdateing instead of sending data, so package 0 goes out on a later tick.
                if (!this.IsUpdateing)
                {
                    this.usb.SendCommand(new TransferController((byte)DevComandType.CommandWrite, (byte)CmdCodeType.CmdCodePCAppInit), false);
                    this.IsUpdateing = true;
                    return;
                }

                this.SendUpdate();
            }
        }
        #endregion

        #region ConnectRegion
        private void Connection_ConnectionChanged(object sender, RoutedPropertyChangedEventArgs<bool> e)
        {
            // Ignores events that were not raised by a Connection.
            Connection usbArgs = sender as Connection;

            if (usbArgs == null)
            {
                return;
            }

            // IsConnected is only ever turned false here, and the state checks below still run
            // either way.
            if (!this.usb.usb.Ready())
            {
                IsConnected = false;
            }

            // A supported connected model goes through these steps in order: offer to save the old
            // edits, mark the device connected, select its model, rebuild the screens, then start
            // the sequential read.
            if (usbArgs.ActiveDevice.State == StateType.DeviceConnected)
            {
                if (ModelList.Contains(this.usb.ActiveDevice.Model.ToString()) == true)
                {
                    try
                    {
                        // Before any screens exist this check throws and the empty catch skips the
                        // prompt. Only Yes saves; No and Cancel both continue, and the edits are
                        // lost when the screens are rebuilt.
                        if (this.InputRouting.IsChanged || this.InputEQ.IsChanged || this.TopOutputEQ.OutputEQ.IsChanged || this.SubOutputEQ.OutputEQ.IsChanged)
                        {
                            if (MessageBox.Show("Do you want to save this preset?", "Confirmation", MessageBoxButton.YesNoCancel, MessageBoxImage.Question) == MessageBoxResult.Yes)
                            {
                                this.Save();
                            }
                        }
                    }
                    catch
                    {

                    }

                    // DeviceState is set before SelectedModel so the model text gets the connected
                    // suffix and the setter skips its offline ViewModelInit.
                    DeviceState = true;
                    SelectedModel = this.usb.ActiveDevice.Model.ToString();

                    this.ViewModelInit();
                }
                else
                {
                    // For an unsupported model the active device is cleared and nothing is read.
                    this.usb.ActiveDevice.Clear();
                    return;
                }

                // StartWriteData must run first because CheckControllerCapacity advances the
                // Controller that it creates; this call sends the first of the four read requests.
                this.StartWriteData();
                this.CheckControllerCapacity();
            }
            else if (usbArgs.ActiveDevice.State == StateType.NotInitialisationState)
            {
                this.DisconnectDevice();
            }
        }

        private void DisconnectDevice()
        {
            // Status must already exist here; it is created by ViewModelInit.
            this.Status.Clear();

            // Clearing this first stops the polling tick from sending and StatusChanged from
            // parsing.
            DeviceLoaded.IsDeviceLoaded = false;
            this.DeviceState = false;
            this.ModelWithConnectStatus = SelectedModel;
            this.Model = string.Empty;
            DeviceStatus = DeviceStatusType.None;
            IsCanUpdate = false;
            this._devUpdate = null;
            this.IsOldVersion = false;

            // Both timers stop and all update progress resets, so a later connection starts with a
            // fresh read instead of resuming a partial update.
            this._checkTimer.Stop();
            this._updateTimer?.Stop();
            this._updateList?.Clear();
            this.UpdateController = null;
            this._sentPackageNumber = 0;
            this._countOfSendPackage = 0;

            // The interruption message appears only if the application-init command had already
            // gone out.
            if (this.IsUpdateing)
            {
                this.IsUpdateing = false;
                MessageBox.Show("Connection with the device is lost, the update is interrupted. \nPlease check the connection with the device and try again.", "Error", MessageBoxButton.OK);
            }
        }

        private void StatusChanged(object sender, RoutedPropertyChangedEventArgs<bool> e)
        {
            Connection usbArgs = sender as Connection;

            // Status replies are parsed only after all four sections have been read; earlier ones
            // are dropped.
            if (DeviceLoaded.IsDeviceLoaded)
            {
                this.StatusParser(usbArgs.usbReceiveData);
            }
        }

        private void InitializedDataReceived(object sender, RoutedPropertyChangedEventArgs<bool> e)
        {
            // Every data reply updates the matching screen and then either sends the next read
            // request or finishes initialisation when none are left. This is what chains the four
            // reads together.
            Connection usbArgs = sender as Connection;
            this.SetDataChanged(usbArgs.usbReceiveData);
            this.CheckControllerCapacity();
        }

        private void Window_Closing(object sender, CancelEventArgs e)
        {
            this.SureToClose();
        }

        /// <summary>
        /// Called on window close and also from the SelectedModel setter.
        /// </summary>
        private void SureToClose()
        {
            // There is nothing to save before any screens exist.
            if (this.InputRouting == null)
            {
                return;
            }

            try
            {
                if (this.InputRouting.IsChanged || this.InputEQ.IsChanged || this.TopOutputEQ.OutputEQ.IsChanged || this.SubOutputEQ.OutputEQ.IsChanged)
                {
                    if (MessageBox.Show("Do you want to save this preset?", "Confirmation", MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.Yes)
                    {
                        this.Save();
                    }
                }

                // Marks the device not loaded and stops polling so no further edits are sent; any
                // exception, including one raised by Save, is swallowed.
                DeviceLoaded.IsDeviceLoaded = false;
                this._checkTimer.Stop();
            }
            catch
            {

            }

        }
        #endregion

        #region TransferRegion
        /// <summary>
        /// Initializes start data for writing.
        /// </summary>
        private void StartWriteData()
        {
            // One request per parameter section. SetDataChanged routes each reply by its second
            // byte, so this order only decides which section is asked for first.
            var data = new List<TransferController>()
            {
                new TransferController((byte)DevComandType.CommandWrite, (byte)DevParamType.InputRouting),
                new TransferController((byte)DevComandType.CommandWrite, (byte)DevParamType.InputEQ),
                new TransferController((byte)DevComandType.CommandWrite, (byte)DevParamType.OutTop),
                new TransferController((byte)DevComandType.CommandWrite, (byte)DevParamType.OutSub),
            };

            this.Controller = data.GetEnumerator();
            this._isDataPrepared = true;
        }

        /// <summary>
        /// Check data capacity from amplifier.
        /// </summary>
        public void CheckControllerCapacity()
        {
            // Sends one request per call, and the reply to it calls back here through
            // InitializedDataReceived. After the fourth reply MoveNext returns false and
            // initialisation finishes. Calling this before StartWriteData throws, because
            // Controller is still null.
            if (this.Controller.MoveNext())
            {
                this.usb.SendCommand(this.Controller.Current, true);
            }
            else
            {
                this.InitializeFinished();
                DeviceLoaded.IsDeviceLoaded = true;
            }
        }

        private void InitializeFinished()
        {
            // Clearing the flags after the read means the polling tick only writes edits made from
            // this point on.
            this.InputRouting.IsChanged = false;
            this.InputEQ.IsChanged = false;
            this.TopOutputEQ.OutputEQ.IsChanged = false;
            this.SubOutputEQ.OutputEQ.IsChanged = false;
            DeviceLoaded.IsDeviceLoaded = true;
            // Fetches the update list and sets IsOldVersion before polling starts; a fetch failure
            // only sets the no-network flag.
            this.CheckForUpdate("ListUpdater_AXS.xml");
            IsCanUpdate = true;
            this._checkTimer.Start();
        }

        /// <summary>
        /// Send Data changed on Which it.
        /// </summary>
        private void CheckedForeChangedData(object sender, EventArgs e)
        {
            if (!DeviceLoaded.IsDeviceLoaded)
            {
                return;
            }

            if (!this.usb.IsACKAcepted)
            {
                return;
            }

            // Only the first changed section in this order is sent per tick, and the others wait
            // for later ticks. When nothing is marked changed, the tick requests device status
            // instead, and that reply reaches StatusParser through StatusChanged.
            if (this.InputRouting.IsChanged)
            {
                this.usb.SendData(this.InputRouting.SetInputRoutingData());
            }
            else if (this.InputEQ.IsChanged)
            {
                this.usb.SendData(this.InputEQ.SetInputEQData());
            }
            else if (this.TopOutputEQ.OutputEQ.IsChanged)
            {
                this.usb.SendData(this.TopOutputEQ.OutputEQ.SetOutputEQData(DevParamType.OutTop));
            }
            else if (this.SubOutputEQ.OutputEQ.IsChanged)
            {
                this.usb.SendData(this.SubOutputEQ.OutputEQ.SetOutputEQData(DevParamType.OutSub));
            }
            else
            {
                this.usb.SendCommand(new TransferController((byte)DevComandType.CommandWrite, (byte)DevParamType.DevStatus), false);
            }
        }

        private void SetDataChanged(byte[] data)
        {
            // Byte 1 of a reply selects the section and unknown values are ignored; byte 0 is not
            // checked here.
            switch ((DevParamType)data[1])
            {
                case DevParamType.InputRouting:
                    this.InputRouting.GetInputRoutingData(data);
                    break;
                case DevParamType.InputEQ:
                    this.InputEQ.GetInputEQData(data);
                    break;
                case DevParamType.OutTop:
                    this.TopOutputEQ.OutputEQ.GetOutputEQData(data);
                    break;
                case DevParamType.OutSub:
                    this.SubOutputEQ.OutputEQ.GetOutputEQData(data);
                    break;
                default:
                    break;
            }
        }
        #endregion

        #region ChangedActiveItemView
        private void ShowView(IScreen view)
        {
            // Activating each screen also adds it to Items; with the one-active conductor, the
            // last screen activated stays active.
            this.ActivateItemAsync(view);
        }

        public void ShowAllViews()
        {
            // Clearing first keeps screens replaced by Open or ViewModelInit from piling up beside
            // the new ones.
            this.Items.Clear();
            this.ShowView(this.InputRouting);
            this.ShowView(this.InputEQ);
            this.ShowView(this.TopOutputEQ);
            this.ShowView(this.SubOutputEQ);
            this.IsFirstTabActive = true;
        }

        public IObservableCollection<IScreen> GetDocuments()
        {
            lock (this.Items)
            {
                return this.Items;
            }
        }

        /// <summary>
        /// Sets only the bound ActiveOptions property; the conductor's active item is not changed
        /// here.
        /// </summary>
        public void ChangeCurrentActiveItem(IScreen view)
        {
            this.ActiveOptions = view;
        }

        /// <summary>
        /// Changes the current active item to the specified view.
        /// </summary>
        /// <param name="view">The view to be activated.</param>
        /// <param name="value">The value to be activated.</param>
        public void ChangeCurrentActiveItem(IScreen view, object value)
        {
            // The view must implement IOption; the value is passed to it to select an element
            // inside that screen.
            this.ChangeCurrentActiveItem(view);
            (view as IOption).ActiveItemByElementIndex(value);
        }
        #endregion

        #region ChangedActiveItem
        /// <summary>
        /// Bound through GoToInputRoutingCommand; like the other three GoTo methods, it only
        /// changes ActiveOptions.
        /// </summary>
        private void GoToInputRouting()
        {
            this.ChangeCurrentActiveItem(this.InputRouting);
        }

        private void GoToInputEQ()
        {
            this.ChangeCurrentActiveItem(this.InputEQ);
        }

        private void GoToTopOutputEQ()
        {
            this.ChangeCurrentActiveItem(this.TopOutputEQ);
        }

        private void GoToSubOutputEQ()
        {
            this.ChangeCurrentActiveItem(this.SubOutputEQ);
        }
        #endregion

        #region FileActions
        private void Save()
        {
            // Presets go to a folder under My Documents named after PROGRAM_NAME, which is created
            // on the first save.
            var dirPath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments), PROGRAM_NAME);
            if (!System.IO.Directory.Exists(dirPath))
            {
                Directory.CreateDirectory(dirPath);
            }

            SaveFileDialog saveFileDialog = new SaveFileDialog();

            saveFileDialog.DefaultExt = "aprj";
            saveFileDialog.Filter = "*.aprj|*.aprj";
            saveFileDialog.RestoreDirectory = true;
            saveFileDialog.InitialDirectory = dirPath;

            saveFileDialog.ShowDialog();

            // An empty file name means the dialog was cancelled.
            if (saveFileDialog.FileName == string.Empty)
            {
                return;
            }

            try
            {
                // Serialises a new Amplifier constructed from this shell; a failure is shown to
                // the user and nothing else changes.
                BinarySerialization.Serialize(new Amplifier(this), saveFileDialog.FileName);
            }
            catch (Exception ex)
            {
                MessageBox.Show("The preset could not be saved.\n" + ex.Message, "Error", MessageBoxButton.OK);
            }
        }

        private void Open()
        {
            OpenFileDialog openFileDialog = new OpenFileDialog();

            openFileDialog.Filter = "(*.aprj)|*.aprj";

            openFileDialog.ShowDialog();

            if (openFileDialog.FileName == string.Empty)
            {
                return;
            }

            // A file whose content is not an Amplifier yields null through the as-cast.
            this._currentDevice = BinarySerialization.Deserialize(openFileDialog.FileName) as Amplifier;

            if (this._currentDevice == null)
            {
                MessageBox.Show("The file contains invalid data.", "Error", MessageBoxButton.OK);
                return;
            }

            // With no model chosen yet, the preset decides the model. That setter also offers a
            // save and, while disconnected, builds default screens that are replaced just below.
            if (SelectedModel == null)
            {
                SelectedModel = this._currentDevice.Model;
            }

            // A preset for a different model is rejected and the current screens stay untouched.
            if (SelectedModel != this._currentDevice.Model)
            {
                MessageBox.Show("This preset is not compatible with the connected device model.", "Error", MessageBoxButton.OK);
                return;
            }

            // The loaded screens replace the current ones. When a device is connected, whether
            // they are pushed to it depends on their IsChanged flags, which the polling tick
            // reads.
            this.InputRouting = new InputRoutingViewModel(this._currentDevice.InputRouting);
            this.InputEQ = new InputEQViewModel(this._currentDevice.InputEQ);
            this.TopOutputEQ = new OutputEQViewModel(this._currentDevice.TopOutputEQ);
            this.SubOutputEQ = new OutputEQViewModel(this._currentDevice.SubOutputEQ);

            this.ShowAllViews();
        }

        private void Update()
        {
            // Refreshes IsOldVersion and _devUpdate from the server list before the dialog text is
            // built.
            this.CheckForUpdate("ListUpdater_AXS.xml");
            UpdateDialogViewModel updateWindow;
            // Versions are held in tenths, so a stored 12 becomes "1.2".
            var FWver = (this.usb.ActiveDevice.FW_Version / 10).ToString() + "." + (this.usb.ActiveDevice.FW_Version % 10).ToString();
            var HWver = (this.usb.ActiveDevice.HW_Version / 10).ToString() + "." + (this.usb.ActiveDevice.HW_Version % 10).ToString();
            if (this._isNoNetworkConnection)
            {
                MessageBox.Show("No internet connection! Check the connection and restart the program", "About update", MessageBoxButton.OK);
                return;
            }

            if (this.IsOldVersion)
            {
                updateWindow = new UpdateDialogViewModel("Update", "FW Version - " + FWver + "\nHW Version - " + HWver + "\nA new version " + this._devUpdate.FWversion + " is available for your device. Would you like to update the firmware?", this.IsOldVersion);
            }
            else
            {
                updateWindow = new UpdateDialogViewModel("Update", "FW Version - " + FWver + "\nHW Version - " + HWver + "\nYour device already has the latest firmware installed.", this.IsOldVersion);
            }

            // On confirmation, clearing the loaded flag stops the polling tick from sending. The
            // firmware file named by the list entry is then downloaded and streamed.
            if (this._dialogService.OpenDialog(updateWindow) == true)
            {
                DeviceLoaded.IsDeviceLoaded = false;
                this.CheckForUpdate(this._devUpdate.FileUpdater);
            }
        }

        private void CheckForUpdate(string name = "ListUpdater_AXS.xml")
        {
            // The list file name selects the list path; any other name is treated as a firmware
            // file to download.
            if (name == "ListUpdater_AXS.xml")
            {
                try
                {
                    // The list is read from the update location and filtered by the device's model
                    // and hardware version; any exception, whether from the network or from
                    // parsing, counts as no network.
                    CompletedDownloadedUpdatesList(XmlSerialization.Deserialize(StaticElements.UpdatesLink + name, this.usb.ActiveDevice.Model.ToString(), this.usb.ActiveDevice.HW_Version));
                }
                catch
                {
                    this._isNoNetworkConnection = true;
                }
            }
            else
            {
                System.Net.WebResponse response = null;
                System.IO.Stream reader = null;
                try
                {
                    System.Net.WebRequest request = System.Net.WebRequest.Create(StaticElements.UpdatesLink + name);
                    response = request.GetResponse();
                    reader = response.GetResponseStream();
                }
                catch
                {
                    // A failed request returns before any update state is built, and the polling
                    // timer keeps running.
                    response?.Close();
                    MessageBox.Show("Lost connection to server, please check the internet connection.", "Connection lost", MessageBoxButton.OK);
                    return;
                }

                this._updateList = new List<byte[]>();
                // Used both as the read chunk size and as the size of each update package.
                int sectionSize = 55;
                int bytesRead = 0;
                int offset = 0;
                // The whole file is collected into a buffer sized from the response's
                // ContentLength before it is split.
                byte[] respBuffer = new byte[response.ContentLength];
                byte[] buffer = new byte[sectionSize];

                // Read from the stream
                do
                {
                    // Reads up to 55 bytes at a time until Read returns 0.
                    bytesRead = reader.Read(buffer, 0, buffer.Length);

                    // Write the data to Buffer
                    for (int i = 0; i < bytesRead; i++)
                    {
                        respBuffer[offset + i] = buffer[i];
                    }

                    // Increment total number of bytes read
                    offset += bytesRead;
                }
                while (bytesRead > 0);

                reader.Close();
                response.Close();

                // Get remaining bytes
                int remaining = respBuffer.Length;

                // Reset the number of bytes read to 0
                bytesRead = 0;

                // Splits the file into 55-byte packages plus a shorter last one, so 120 bytes give
                // 55, 55 and 10. On the last pass remaining can go negative, which ends the loop.
                while (remaining > 0)
                {
                    // Get the size of the next data section
                    int sectionData = (remaining > sectionSize) ? sectionSize : remaining;

                    // Create a new byte array for section data
                    byte[] sectionBuffer = new byte[sectionData];

                    // Copy the section of bytes to sectionBuffer
                    Array.Copy(respBuffer, bytesRead, sectionBuffer, 0, sectionData);

                    this._updateList.Add(sectionBuffer);

                    // Subtract from the remaining count
                    remaining -= sectionSize;

                    // Increment total number of bytes read
                    bytesRead += sectionSize;
                }

                this._countOfSendPackage = this._updateList.Count;
                this.UpdateController = this._updateList.GetEnumerator();

                // Blocks a second update, stops polling so status requests don't interleave with
                // packages, and hands control to the 1 ms update timer.
                IsCanUpdate = false;
                this._checkTimer.Stop();
                this.StartUpdateTimer();
            }
        }

        private void CompletedDownloadedUpdatesList(Hardware devUpdate)
        {
            // When no list entry matches, the update command is disabled.
            if (devUpdate == null)
            {
                IsCanUpdate = false;
                return;
            }

            this._devUpdate = devUpdate;
            // Reads the first and third characters of the version text as digits, so "2.1" becomes
            // 21, the same tenths form as FW_Version. Only those two positions are read, whatever
            // the length of the text.
            var FWVersion = (int)char.GetNumericValue(this._devUpdate.FWversion[0]) * 10 + (int)char.GetNumericValue(this._devUpdate.FWversion[2]);

            // IsOldVersion is only set true here; DisconnectDevice and the final update package
            // reset it.
            if (this.usb.ActiveDevice.FW_Version < FWVersion)
            {
                this.IsOldVersion = true;
            }
        }

        private void SendUpdate()
        {
            // Once the enumerator is exhausted this does nothing; the update timer has already
            // been stopped by then.
            if (this.UpdateController.MoveNext())
            {
                // True for the last package. With 3 packages, the first two go out numbered 0 and
                // 1, and the third, where 3 - (1 + 2) = 0, goes out numbered 65535 (2^16 - 1)
                // instead of 2.
                if ((this._countOfSendPackage - (1 + this._sentPackageNumber)) == 0)
                {
                    // Before the final package is sent, the update timer stops, the update flags
                    // and counter reset, and polling restarts; the polling tick still waits for an
                    // acknowledgement before sending.
                    this._updateTimer.Stop();
                    this.IsUpdateing = false;
                    this.IsOldVersion = false;
                    this._sentPackageNumber = 0;
                    this.usb.SendUpdateData(this.GetUpdatePackage(), (int)System.Math.Pow(2, 16) - 1);
                    this._checkTimer.Start();
                }
                else
                {
                    this.usb.SendUpdateData(this.GetUpdatePackage(), this._sentPackageNumber);
                    this._sentPackageNumber++;
                }
            }
        }

        private byte[] GetUpdatePackage()
        {
            // Package layout: the Update parameter byte, then the chunk length as produced by
            // ConvertIntToByteArray, then the chunk bytes.
            List<byte> temp = new List<byte> { (byte)DevParamType.Update };
            temp.AddRange(BytesConverter.ConvertIntToByteArray(this.UpdateController.Current.Length));
            temp.AddRange(this.UpdateController.Current);

            return temp.ToArray();
        }
        #endregion

        #region StatusParser
        private void StatusParser(byte[] data)
        {
            // Each gain is a signed 16-bit value built from two bytes and divided by 10 with
            // integer truncation, so -305 becomes -30.
            this.Status.GetStatus(data);
            this.MainGainFrontValue = BytesConverter.ConvertByteToInt16(data[(int)StatusFilds.MainGainFront], data[(int)StatusFilds.MainGainFront + 1]) / 10;
            // Front is set first because the extern setter caps against it; the extern value
            // passed in is extern plus front.
            this.MainGainExternValue = (BytesConverter.ConvertByteToInt16(data[(int)StatusFilds.MainGainExtern], data[(int)StatusFilds.MainGainExtern + 1]) / 10) + (BytesConverter.ConvertByteToInt16(data[(int)StatusFilds.MainGainFront], data[(int)StatusFilds.MainGainFront + 1]) / 10);
            this.SubGainValue = BytesConverter.ConvertByteToInt16(data[(int)StatusFilds.SubGain], data[(int)StatusFilds.SubGain + 1]) / 10;
            this.DeviceStatus = this.GetDevStatus(data[(int)StatusFilds.AmpStatus]);
            // The visible main gain text is the plain sum of both gains, without the curve that
            // the properties apply.
            this.MainGaiVisibleValue = (((BytesConverter.ConvertByteToInt16(data[(int)StatusFilds.MainGainFront], data[(int)StatusFilds.MainGainFront + 1])) / 10) + ((BytesConverter.ConvertByteToInt16(data[(int)StatusFilds.MainGainExtern], data[(int)StatusFilds.MainGainExtern + 1])) / 10)).ToString();
        }

        /// <summary>
        /// Codes 1 to 3 map to normal work, power error and thermal error; any other byte,
        /// including 0, gives None.
        /// </summary>
        private DeviceStatusType GetDevStatus(short value)
        {
            switch (value)
            {
                case 1:
                    return DeviceStatusType.NormalWork;
                case 2:
                    return DeviceStatusType.PowerError;
                case 3:
                    return DeviceStatusType.ThermalError;
                default:
                    return DeviceStatusType.None;
            }
        }
        #endregion
    }
#pragma warning restore SA1313
}
