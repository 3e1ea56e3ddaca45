/*
 * A Windows Forms main window that opens one USB device by serial number, shows its key mapping in
 * an editable grid, writes edits back to the device and runs response-time benchmarks on a worker
 * thread. The constructor builds the grid's combo columns, reopens the serial saved in settings
 * and fills the device menu; USB connect and disconnect events rebuild that menu and open or close
 * the device. The shared handle _devInterface gates nearly every action through IsInterfaceOpen,
 * and CloseCurrentDevice sets it to null. UpdateUserInputsStatus picks the visible tabs and
 * enabled controls, while UpdateFormStatus writes messages to the status strip. A benchmark
 * coordinates the worker and the UI thread through the volatile _benchmarkStatus and
 * _benchmarkResponsesReceived flags, a timeout timer and a chronometer, and always ends in
 * OnBenchmarkTerminated on the UI thread.
 */
#region usings

using System;
using System.Linq;
using System.Collections.Generic;
using System.Drawing;
using System.Data;
using System.Windows.Forms;
using System.Threading;
using System.IO;
using TALVITOR.Utilities;
using JalreRia;
using JalreRia.Internal;
using CL.Usb;
using static JalreRia.Internal.IxdeVexCommands;
using TALVITOR.UsbWindowsNotifier;

#endregion

namespace ixdeVex
{
    public partial class ixdeVex : System.Windows.Forms.Form
    {
        private const bool DBG_FOCUS_LOST_OFF = false;

        #region classes

        /// <summary>
        /// Menu entry for one found device. It keeps the serial so the click handler knows which
        /// device to open, and its displayed text is always rebuilt from the format, ignoring any
        /// value stored through the base setter.
        /// </summary>
        public class RrbToolStripItem : ToolStripMenuItem
        {
            private string _format = "";
            public string SerialNumber { get; private set; }
            public string DeviceName { get; private set; }

            public override string Text
            {
                get
                {
                    // With format "{0} [sn#{1}]", name "Desk" and serial "A1", this yields "Desk
                    // [sn#A1]".
                    return string.Format(_format, DeviceName, SerialNumber);
                }
            }

            /// <summary>
            /// The format must take the device name as {0} and the serial as {1}.
            /// </summary>
            public RrbToolStripItem(string format, string serialNumber, string name)
            {
                _format = format;
                this.SerialNumber = serialNumber;
                this.DeviceName = name;
            }
        }

        #endregion

        #region defines

        /// <summary>
        /// The accent colour matches the colour of the designer's separator panels and is used for
        /// the grid's selected cells.
        /// </summary>
        private readonly Color COLOR_RENNOVO = System.Drawing.Color.FromArgb(84, 173, 59);
        private readonly Color COLOR_IDLE = System.Drawing.Color.White;
        private readonly Color COLOR_PASS = System.Drawing.Color.LightGreen;
        private readonly Color COLOR_ERROR = System.Drawing.Color.FromArgb(255, 128, 128);
        private readonly Color COLOR_WARNING = System.Drawing.Color.FromArgb(255, 216, 0);
        private readonly Color COLOR_BUSY = System.Drawing.Color.LightBlue;
        /// <summary>
        /// Shared by the menu entries, the serial label and the not-found message, so a device is
        /// labelled the same way everywhere.
        /// </summary>
        private readonly string NAME_FORMAT_STRING = "{0} [sn#{1}]";

        /// <summary>
        /// Four lists of controls or menu items that stay enabled when inputs are disabled without
        /// being forced off. Each list is picked by one of the index constants below.
        /// </summary>
        private List<List<object>> _notToDisable = new List<List<object>>() 
        { 
            new List<object>() ,
            new List<object>(),
            new List<object>(),
            new List<object>()
        };

        /// <summary>
        /// FIRST_INDEX and GLOBAL_INDEX are both 2, so an entry added under either name goes into
        /// the same list, which is checked for both the sensor tab and the menu strip.
        /// </summary>
        private readonly int ECONOMY_INDEX = 0;
        private readonly int BUSINESS_INDEX = 1;
        private readonly int FIRST_INDEX = 2;
        private readonly int GLOBAL_INDEX = 2;

        #endregion

        #region variables

        /// <summary>
        /// Set in the FormClosing handler; TryInvoke checks it so the worker does not marshal its
        /// final handler onto a closing form.
        /// </summary>
        private bool _mainIsClosing = false;

        //bench
        private TimeoutTimer _timeout = null;
        private Thread _benchmarkThread = null;
        /// <summary>
        /// Written by the UI thread (abort, deactivate, closing, device close), by the timeout
        /// callback and by the worker; volatile so the worker's loop sees each change.
        /// </summary>
        private volatile BenchmarkStatus _benchmarkStatus = BenchmarkStatus.Idle;
        /// <summary>
        /// Set by BenchmarkCallback, which runs on the worker for Ping and on the UI thread for key
        /// presses; the worker spins until it becomes true.
        /// </summary>
        private volatile bool _benchmarkResponsesReceived = false;
        private Chronometer _chrono = new Chronometer(false);
        /// <summary>
        /// Stays -1 from the start of a repetition until a response records a time.
        /// </summary>
        private double _elapsedTime = -1;
        /// <summary>
        /// One elapsed time in milliseconds per answered repetition; replaced with a new list at
        /// each benchmark start.
        /// </summary>
        private List<double> _benchRecords = new List<double>();
        /// <summary>
        /// Read by the Deactivate handler, which only reacts to a running ButtonSimulation
        /// benchmark.
        /// </summary>
        private BenchmarkType _currentBenchType = BenchmarkType.Ping;

        //interface
        private Thread _imageDownloadThread = null;
        /// <summary>
        /// Null while no device is open; it is replaced on each successful open and set to null by
        /// CloseCurrentDevice.
        /// </summary>
        private IxdeVexinternal _devInterface = null;
        private UsbNotifierControl _usbNotifier = null;

        private bool IsInterfaceOpen { get { return (_devInterface != null) && (_devInterface.IsDeviceOpen); } }
        private bool IsInterfaceOpenAndConfigured { get { return IsInterfaceOpen && (_devInterface.IsDeviceConfigured); } }

        /// <summary>
        /// Maps the names shown in the Modifier combo to modifier flags. The same dictionary fills
        /// the combo rows, turns row names back into flags when storing, and is searched by value
        /// when loading, where a device modifier not among these four values makes the load fail.
        /// </summary>
        private Dictionary<string, KeyModifier> _modifiersActives = new Dictionary<string, KeyModifier>();

        #endregion

        #region ctor

        public ixdeVex()
        {
            // Must run first, because every control referenced below is created inside
            // InitializeComponent.
            InitializeComponent();

            // Keeps the abort button usable while the benchmark tab is disabled, so a running
            // benchmark can still be stopped.
            _notToDisable[BUSINESS_INDEX].Add(_benchmarkAbortButton);
            _notToDisable[FIRST_INDEX].Add(_benchmarkAbortButton);
            // The three top-level menu items all go in the global list, so menus stay usable
            // unless inputs are forced off.
            _notToDisable[GLOBAL_INDEX].Add(_selectDeviceMenuItem);
            _notToDisable[GLOBAL_INDEX].Add(_helpMenuItem);
            _notToDisable[GLOBAL_INDEX].Add(_fileMenuItem);

            _usbNotifier = new UsbNotifierControl();
            _usbNotifier.OnUsbDeviceConnected += __usbNotifier_OnUsbDeviceConnected;
            _usbNotifier.OnUsbDeviceDisconnected += __usbNotifier_OnUsbDeviceDisconnected;

            _modifiersActives.Add("None", KeyModifier.None);
            _modifiersActives.Add("CTRL", KeyModifier.LeftControl);
            _modifiersActives.Add("ALT", KeyModifier.LeftAlt);
            _modifiersActives.Add("CTRL+ALT", KeyModifier.LeftControl | KeyModifier.LeftAlt);

            _keysDataGrid.DefaultCellStyle.SelectionBackColor = COLOR_RENNOVO;

            // The Press Mode column is a combo backed by a one-column table of PressMode names;
            // with ValueMember "Value" each cell holds the name string, which
            // BuildCurrentKeyConfiguration parses back with Enum.Parse.
            var columnMode = new DataGridViewComboBoxColumn();
            DataTable models = new DataTable();
            models.Columns.Add(new DataColumn("Value", typeof(string)));

            models.Rows.Add(PressMode.onUp.ToString());
            models.Rows.Add(PressMode.onDown.ToString());
            models.Rows.Add(PressMode.Continuous.ToString());

            columnMode.DataSource = models;
            columnMode.ValueMember = "Value";

            _keysDataGrid.Columns.Add(columnMode);
            // Naming the added columns lets rows be read by name as "_colMode" and "_colModifier";
            // being added after the designer columns, they come fourth and fifth, which is the
            // order LoadKeysMapping fills rows in.
            _keysDataGrid.Columns[_keysDataGrid.Columns.Count - 1].Name = "_colMode";
            _keysDataGrid.Columns[_keysDataGrid.Columns.Count - 1].HeaderText = "Press Mode";

            var columnModifier = new DataGridViewComboBoxColumn();
            models = new DataTable();
            models.Columns.Add(new DataColumn("Value", typeof(string)));

            // The combo values are the dictionary keys themselves, so any modifier a user can pick
            // is a valid lookup key when the grid is read back.
            foreach (KeyValuePair<string, KeyModifier> m in _modifiersActives)
            {
                models.Rows.Add(m.Key);
            }

            columnModifier.DataSource = models;
            columnModifier.ValueMember = "Value";

            _keysDataGrid.Columns.Add(columnModifier);
            _keysDataGrid.Columns[_keysDataGrid.Columns.Count - 1].Name = "_colModifier";
            _keysDataGrid.Columns[_keysDataGrid.Columns.Count - 1].HeaderText = "Modifier";

            _benchmarkLogLocation.Text = Properties.Settings.Default.BenchmarkLogLocation;

            // With no device open this shows the not-selected text and disables inputs before the
            // first open attempt.
            UpdateFormStatus(null, COLOR_IDLE);

            // A null or empty saved serial does not open anything and only shows the not-selected
            // status.
            OpenRrbInterface(Properties.Settings.Default.LastSerial);
            UpdateDeviceListMenu();
        }
        #endregion

        #region private

        /// <summary>
        /// Shows a status message and the device labels. An empty or null msg shows the default
        /// Ready or Not-selected text in the idle colour and ignores c; Refresh and DoEvents
        /// repaint at once, so the message appears even before a long blocking device call, and
        /// DoEvents may also run other queued events in the middle of the caller.
        /// </summary>
        private void UpdateFormStatus(string msg, Color c)
        {
            if (IsInterfaceOpen)
            {
                string name = "N/A";
                // The name is only available once the device reports itself configured; otherwise
                // the label shows "N/A [sn#...]".
                if (IsInterfaceOpenAndConfigured) name = _devInterface.Config.Name;
                _statusVersionLabel.Text = string.Format("Device version: {0}", _devInterface.Version);
                _serialLabel.Text = string.Format(NAME_FORMAT_STRING, name, _devInterface.SerialNumber);
                _statusLabel.Text = string.IsNullOrEmpty(msg) ? Strings.READY : msg;
                _statusLabel.BackColor = string.IsNullOrEmpty(msg) ? COLOR_IDLE : c;
            }
            else
            {
                _statusVersionLabel.Text = "";
                _serialLabel.Text = " ";
                _statusLabel.Text = string.IsNullOrEmpty(msg) ? Strings.NOT_SELECTED : msg;
                _statusLabel.BackColor = string.IsNullOrEmpty(msg) ? COLOR_IDLE : c;

                // With no open device the inputs are disabled and the benchmark and sensor tabs
                // hidden.
                UpdateUserInputsStatus(UserInputsAccess.DeviceRemoved);
            }

            this.Refresh();
            Application.DoEvents();
        }

        /// <summary>
        /// Opens the device only to read its direction and disposes it when the using block ends,
        /// so the caller's device object is no longer usable afterwards.
        /// </summary>
        private bool IsDevice_GHID(UsbDevice d)
        {
            using (d)
            {
                d.Open();
                return (d.Direction == global::CL.Communication.Link.Direction.BiDirectional);
            }
        }

        /// <summary>
        /// Does nothing when no device is open. Setting _devInterface to null first also makes
        /// IsInterfaceOpenAndConfigured false, which is one of the conditions that end the worker's
        /// loop and wait.
        /// </summary>
        private void CloseCurrentDevice()
        {
            if (IsInterfaceOpen)
            {
                _devInterface = null;

                // When a benchmark is running, its status is set to DeviceDisconnected so the
                // worker loop ends; a worker still busy after a second is aborted, and the
                // termination handler runs here with logging off.
                if (_benchmarkStatus != BenchmarkStatus.Idle)
                {
                    _benchmarkStatus = BenchmarkStatus.DeviceDisconnected;
                    if (!_benchmarkThread.Join(1000)) _benchmarkThread.Abort();

                    OnBenchmarkTerminated(false, BenchmarkType.Ping);
                }
                else UpdateFormStatus(null, COLOR_IDLE);

                // Clears the name box, the key grid and the benchmark log, since they all describe
                // the device that was closed.
                ResetKeyForm();
            }
        }

        /// <summary>
        /// Opens the device with serial sn only when none is open and sn is non-empty; callers that
        /// switch devices close the current one first. If the constructor throws, _devInterface
        /// keeps its previous value and the catch blocks report the error.
        /// </summary>
        private void OpenRrbInterface(string sn)
        {
            try
            {
                UpdateFormStatus(Strings.EXECUTING, COLOR_BUSY);

                if (!IsInterfaceOpen && !string.IsNullOrEmpty(sn))
                {
                    _devInterface = new IxdeVexinternal(sn, true);
                    DeviceFoundAndConnected();
                }
                else UpdateFormStatus(Strings.NOT_SELECTED, COLOR_IDLE);

            }
            catch (DeviceNotFound e)
            {
                // For serial "A1" the empty name gives "RRB not found: [sn#A1]".
                UpdateFormStatus(string.Format("RRB not found:{0}", string.Format(NAME_FORMAT_STRING, "", e.SerialNumber)), COLOR_WARNING);
            }
            catch (NotSupportedException e)
            {
                UpdateFormStatus(string.Format("RRB not supported: Please use the right RRB Tool version [Err={0}] ", e.Message), COLOR_ERROR);
            }
            catch (Exception e)
            {
                UpdateFormStatus(string.Format("Error opening the device: {0}", e.Message), COLOR_ERROR);
            }
        }

        private void DeviceFoundAndConnected()
        {
            // Saving the serial lets the next start-up and the USB connect handler reopen the same
            // device.
            Properties.Settings.Default.LastSerial = _devInterface.SerialNumber;
            Properties.Settings.Default.Save();


            // Every drop-down entry is a RrbToolStripItem because UpdateDeviceListMenu is what
            // fills this menu, so the cast holds; only the entry with the open serial stays
            // checked.
            foreach (RrbToolStripItem item in _selectDeviceMenuItem.DropDownItems)
            {
                if (item.SerialNumber == _devInterface.SerialNumber)
                    item.Checked = true;
                else
                    item.Checked = false;
            }

            // Inputs are forced off while the mapping loads and then enabled, which also picks the
            // tabs for the price segment just read.
            UpdateUserInputsStatus(UserInputsAccess.ForceDisable);
            Cursor = Cursors.WaitCursor;
            LoadKeysMapping();
            Cursor = Cursors.Arrow;
            UpdateUserInputsStatus(UserInputsAccess.Enabled);
        }


        /// <summary>
        /// Enabled turns every input on and ForceDisable turns every input off, including those in
        /// _notToDisable; Disabled and DeviceRemoved turn off everything except the _notToDisable
        /// entries, and DeviceRemoved also hides the benchmark and sensor tabs.
        /// </summary>
        private enum UserInputsAccess
        {
            Disabled,
            Enabled,
            ForceDisable,
            DeviceRemoved
        };
        /// <summary>
        /// Sets which tabs are shown and which controls are enabled. The tabs depend on the
        /// device's price segment, Economy when no configured device is open: Business adds
        /// the Benchmark tab and First adds Benchmark and Sensor, unless the device was
        /// removed.
        /// </summary>
        private void UpdateUserInputsStatus(UserInputsAccess input)
        {
            bool showBenchTab = false;
            bool showSensorTab = false;
            // Only Enabled sets this, so every other state disables the inputs that are not listed
            // as exceptions.
            bool globalChange = false;

            if (input == UserInputsAccess.Enabled)                                      
                globalChange = true;

            PriceSegment dType = PriceSegment.Economy;
            if (IsInterfaceOpenAndConfigured) dType = _devInterface.Config.PriceSegment;

            if (dType == PriceSegment.Business)
            {
                showBenchTab = (input != UserInputsAccess.DeviceRemoved);
            }
            else if (dType == PriceSegment.First)
            {
                showBenchTab = (input != UserInputsAccess.DeviceRemoved);
                showSensorTab = (input != UserInputsAccess.DeviceRemoved);
            }
            
            if (showBenchTab)
            {
                // The Contains check keeps a page from being added twice when this method runs
                // again with the same segment.
                if (!_tabControl.TabPages.Contains(_benchmarkTab)) _tabControl.TabPages.Add(_benchmarkTab);
            }
            else _tabControl.TabPages.Remove(_benchmarkTab);

            if (showSensorTab)
            {
                if (!_tabControl.TabPages.Contains(_sensorTab)) _tabControl.TabPages.Add(_sensorTab);
            }
            else _tabControl.TabPages.Remove(_sensorTab);
                        

            // ForceDisable turns off all menu items. In the other states the items not in the
            // global list follow globalChange, and since File, Select device and Help are all in
            // that list, the menu stays enabled.
            foreach (ToolStripItem item in _menuStrip.Items)
            {
                if (input == UserInputsAccess.ForceDisable) item.Enabled = false;
                else
                {
                    if ((!globalChange) && (!_notToDisable[GLOBAL_INDEX].Contains(item)))
                    {
                        item.Enabled = globalChange;
                    }
                    else item.Enabled = true;
                }
            }

            // Nothing is added to the Economy list, so in the non-forced states every settings
            // control simply follows globalChange.
            foreach (Control c in _settingsTab.Controls)
            {
                if (input == UserInputsAccess.ForceDisable) c.Enabled = false;
                else
                {
                    if ((!globalChange) && (!_notToDisable[ECONOMY_INDEX].Contains(c)))
                    {
                        c.Enabled = globalChange;
                    }
                    else c.Enabled = true;
                }
            }

            // The abort button is in the Business list, so Disabled and DeviceRemoved leave it
            // enabled; after ForceDisable, BenchmarkStart re-enables it by hand.
            foreach (Control c in _benchmarkTab.Controls)
            {
                if (input == UserInputsAccess.ForceDisable) c.Enabled = false;
                else
                {
                    if ((!globalChange) && (!_notToDisable[BUSINESS_INDEX].Contains(c)))
                    {
                        c.Enabled = globalChange;
                    }
                    else c.Enabled = true;
                }
            }

            foreach (Control c in _sensorTab.Controls)
            {
                if (input == UserInputsAccess.ForceDisable) c.Enabled = false;
                else
                {
                    if ((!globalChange) && (!_notToDisable[FIRST_INDEX].Contains(c)))
                    {
                        c.Enabled = globalChange;
                    }
                    else c.Enabled = true;
                }
            }
        }

        /// <summary>
        /// Builds one SetKey for each grid row. Each row needs an id byte, a non-empty Character
        /// cell whose first char fits in a byte, a modifier name present in _modifiersActives and a
        /// PressMode name; any other value throws here, and StoreConfiguration reports it before
        /// anything is sent to the device.
        /// </summary>
        List<SetKey> BuildCurrentKeyConfiguration()
        {
            List<SetKey> config = new List<SetKey>();

            foreach (DataGridViewRow row in _keysDataGrid.Rows)
            {
                // For a row with id 3, Character "a", Modifier "CTRL" and Mode "onDown", this
                // builds SetKey(3, 97, LeftControl, onDown); the mode name must match its exact
                // case, since ignoreCase is false.
                config.Add(new SetKey(
                    (byte)row.Cells["_colId"].Value,
                    Convert.ToByte(row.Cells["_colKey"].Value.ToString()[0]),
                    _modifiersActives[(string)row.Cells["_colModifier"].Value],
                    (PressMode)Enum.Parse(typeof(PressMode), (string)row.Cells["_colMode"].Value, false)));
            }
            return config;
        }

        /// <summary>
        /// The cursor is reset too, because this runs after failures that may have left the wait
        /// cursor showing.
        /// </summary>
        private void ResetKeyForm()
        {
            Cursor = Cursors.Arrow;

            _setName.Text = "";
            _keysDataGrid.Rows.Clear();

            _benchLog.Items.Clear();
        }

        /// <summary>
        /// Turns a stored key byte and modifier into a Keys value by parsing the character as a
        /// Keys name, ignoring case; a digit is read as its D0..D9 key. A character with no
        /// matching Keys name leaves only Keys.None, so no key press can match it.
        /// </summary>
        private static Keys GetPcKeyRapresentation(SetKey key)
        {
            Keys k = Keys.None;

            try
            {
                // Enum.Parse reads a digit string as a numeric value, so a digit gets the "D" of
                // its Keys name first.
                string name = ((char)key.Key).ToString();
                if (char.IsDigit(name, 0)) name = "D" + name;
                // For a stored 'a' (97), "a" parses ignoring case to Keys.A.
                k |= (Keys)Enum.Parse(typeof(Keys), name, true);

                // Only Alt and Control are mapped; other modifier flags add nothing to the result.
                if (key.Modifier.HasFlag(KeyModifier.LeftAlt)) k |= Keys.Alt;
                if (key.Modifier.HasFlag(KeyModifier.LeftControl)) k |= Keys.Control;
            }
            catch
            {
            }

            return k;
        }

        private static bool KeyPressedMatch(Keys a, SetKey key)
        {
            Keys k = GetPcKeyRapresentation(key);

            // Compares the Alt and Control bits of both values and then the key code, so Shift and
            // the other modifier bits are ignored. For example Ctrl+A matches a key stored as 'A'
            // with the CTRL modifier, but plain A does not.
            return ((k & Keys.Alt) == (a & Keys.Alt))
                && ((k & Keys.Control) == (a & Keys.Control))
                && ((a & Keys.KeyCode) == (k & Keys.KeyCode));
        }


        #endregion

        #region IxdeVex calls

        /// <summary>
        /// Builds the key list from the grid, sends it, then sends the name and LED setting and
        /// reloads the mapping, chained with &amp;&amp; so each step is skipped once one fails.
        /// Every step reports its own status; a successful reload resets the status to Ready,
        /// replacing the success message, and the grid then shows what the device holds.
        /// </summary>
        private void StoreConfiguration()
        {
            Cursor = Cursors.WaitCursor;

            List<SetKey> keys = null;
            try
            {
                keys = BuildCurrentKeyConfiguration();
            }
            catch (Exception)
            {
                UpdateFormStatus("Invalid key configuration.", COLOR_ERROR);
            }

            bool result = keys != null && StoreKeyConfigurationToDevice(keys);
            // Trim turns a name of only spaces into an empty string, which
            // StoreConfigurationParameters rejects.
            result = result && StoreConfigurationParameters(_setName.Text.Trim(), _readyLedCb.Checked);
            result = result && LoadKeysMapping();            

            Cursor = Cursors.Arrow;
        }

        /// <summary>
        /// Returns false if saving the settings throws; the caller then leaves the path box and the
        /// Save-to-file box unchanged.
        /// </summary>
        private bool SetBenchmarkLocation(string fname)
        {
            try
            {
                Properties.Settings.Default.BenchmarkLogLocation = fname;
                Properties.Settings.Default.Save();

                return true;
            }
            catch { }

            return false;
        }

        #endregion

        #region IxdeVex tasks

        /// <summary>
        /// Refills the name box, LED checkbox and key grid from the open device's configuration.
        /// The form is cleared first, so after a failure the grid stays empty; a NackDetected also
        /// closes the device, while the other errors leave it open.
        /// </summary>
        private bool LoadKeysMapping()
        {
            ResetKeyForm();
            if (!IsInterfaceOpen)
            {
                MessageBox.Show("No device selected", "Error");
                return false;
            }

            try
            {
                _setName.Text = _devInterface.Config.Name;
                _readyLedCb.Checked = _devInterface.Config.ReadyLedOn;
                
                foreach (var k in _devInterface.Config.Keys)
                {
                    // Reverse lookup by flag value, for example LeftControl|LeftAlt gives
                    // "CTRL+ALT"; First throws when no name matches, which the general catch below
                    // reports.
                    var modName = _modifiersActives.Where(x => x.Value == k.Value.Modifier).First().Key;

                    // Values are given in column order: hidden id, the dictionary key shown as Key
                    // Name, the character, the press mode name and the modifier name.
                    _keysDataGrid.Rows.Add(
                        k.Value.Id,
                        k.Key,
                        Convert.ToChar(k.Value.Key),
                        k.Value.Mode.ToString(),
                        modName);
                }

                UpdateFormStatus(null, COLOR_IDLE);
            }
            catch (AssertionViolated e)
            {
                UpdateFormStatus(e.Message, COLOR_ERROR);
                return false;
            }
            catch (NackDetected)
            {
                CloseCurrentDevice();
                UpdateFormStatus("The device is not properly programmed. Please contact us! [Err=0x100] ", COLOR_ERROR);
                return false;
            }
            catch (Exception)
            {
                UpdateFormStatus("The device is not properly programmed. Please contact us! [Err=0x101] ", COLOR_ERROR);
                return false;
            }
            return true;
        }

        /// <summary>
        /// Sends keys in grid order and stops at the first one that throws; keys sent before it
        /// stay sent, and none of them is stored permanently by this method.
        /// </summary>
        private bool StoreKeyConfigurationToDevice(List<SetKey> conf)
        {

            if (!IsInterfaceOpenAndConfigured)
            {
                MessageBox.Show("No device selected", "Error");
                return false;
            }

            UpdateFormStatus(Strings.EXECUTING, COLOR_BUSY);

            try
            {
                foreach (var k in conf)
                {
                    _devInterface.SetKey(k);
                }

                UpdateFormStatus(Strings.SUCCESS, COLOR_PASS);
            }
            catch (AssertionViolated e)
            {
                UpdateFormStatus(string.Format("Invalid response by setting the key. {0}", e.Message), COLOR_ERROR);
                return false;
            }
            catch (ArgumentException e)
            {
                // Argument errors carry their own message, which is shown as it is.
                UpdateFormStatus(e.Message, COLOR_ERROR);
                return false;
            }
            catch (Exception)
            {
                UpdateFormStatus("The device is not properly programmed. Please contact us! [Err=0x102] ", COLOR_ERROR);
                return false;
            }
            return true;
        }

        private bool StoreConfigurationParameters(string name, bool led)
        {
            if (!IsInterfaceOpenAndConfigured)
            {
                MessageBox.Show("No device selected", "Error");
                return false;
            }

            // The name box limits input to 16 characters, so only emptiness needs checking here.
            if (string.IsNullOrEmpty(name))
            {
                UpdateFormStatus("Invalid name.", COLOR_ERROR);
                return false;
            }

            UpdateFormStatus(Strings.EXECUTING, COLOR_BUSY);

            
            try
            {
                // The name and LED are sent first and only then made permanent by
                // StoreCurrentConfig; if an earlier call throws, the store call is skipped.
                _devInterface.SetName(name);
                _devInterface.SetReadyLed(led);
                _devInterface.StoreCurrentConfig();

                UpdateFormStatus(Strings.SUCCESS, COLOR_PASS);
            }
            catch (AssertionViolated e)
            {
                UpdateFormStatus(string.Format("Communication error. {0}", e.Message), COLOR_ERROR);
                return false;
            }
            catch (Exception)
            {
                UpdateFormStatus("The device is not properly programmed. Please contact us! [Err=0x103] ", COLOR_ERROR);
                return false;
            }
            return true;
        }

        #endregion

        #region environment control

        /// <summary>
        /// Rebuilds the device menu from scratch. Each device is opened briefly to read its name,
        /// which stays "N/A" when reading fails, and is disposed at the end of its using block; an
        /// entry keeps only the serial and name strings.
        /// </summary>
        private void UpdateDeviceListMenu()
        {
            _selectDeviceMenuItem.DropDownItems.Clear();

            foreach (UsbDevice d in IxdeVexinternal.GetAllRrbGHIDDevices())
            {
                using (d)
                {
                    d.Open();
                    string name = "N/A";

                    IxdeVexinternal tmpDev = null;
                    try
                    {
                        tmpDev = new IxdeVexinternal(d, true);
                        name = tmpDev.Config.Name;
                    }
                    catch { }


                    RrbToolStripItem item = new RrbToolStripItem(NAME_FORMAT_STRING, d.SerialNumber, name);
                    item.Click += new EventHandler(__OnSelectDeviceClick);
                    _selectDeviceMenuItem.DropDownItems.Add(item);

                    // The entry is checked only when the briefly opened device reports itself
                    // configured and its serial equals the open device's serial.
                    if ((tmpDev != null) && (_devInterface != null) && (tmpDev.IsDeviceConfigured))
                    {
                        if (_devInterface.SerialNumber == tmpDev.SerialNumber)
                        {
                            item.Checked = true;
                        }
                    }

                }
            }
        }

        /// <summary>
        /// While a benchmark runs, any key reaching this method is taken as the device's answer and
        /// consumed. Otherwise, when no cell is being edited and neither text box has focus, a key
        /// matching stored mappings selects every matching row and opens the first one's Character
        /// cell for editing, e.g. Ctrl+A selects the row holding 'A' with CTRL.
        /// </summary>
        protected override bool ProcessDialogKey(Keys keyData)
        {
            if (IsInterfaceOpenAndConfigured)
            {
                if (_benchmarkStatus == BenchmarkStatus.Running)
                {
                    BenchmarkCallback(BenchmarkResponse.Key);
                    return true;
                }

                if (!_keysDataGrid.IsCurrentCellInEditMode && 
                    !_setName.Focused && !_benchmarkRepetitions.Focused)
                {
                    var keys = _devInterface.Config.Keys.Where(x => KeyPressedMatch(keyData, x.Value));
                    
                    bool first = true;
                    foreach (var k in keys)
                    {                        
                        foreach (DataGridViewRow row in _keysDataGrid.Rows)
                        {

                            // The id is read with Convert.ToByte so the comparison works for any
                            // numeric type the cell holds.
                            if (Convert.ToByte(row.Cells["_colId"].Value) == k.Value.Id)                            
                            {
                                row.Selected = true;
                                if (first)
                                {
                                    first = false;
                                    _keysDataGrid.CurrentCell = row.Cells["_colKey"];
                                    _keysDataGrid.BeginEdit(true);
                                }                               
                            }
                        }
                    }

                    // True only when at least one row matched, so unmatched keys keep their normal
                    // handling.
                    return !first;
                }
            }

            return false;
        }
        #endregion

        #region Form Events

        /// <summary>
        /// Clicks on headers give an index of -1 and are ignored. A click on a combo cell starts
        /// editing and drops the list open at once, so one click is enough to choose a value.
        /// </summary>
        private void __OnCellClick(object sender, DataGridViewCellEventArgs e)
        {
            if (e.RowIndex < 0 || e.ColumnIndex < 0) return;

            DataGridView s = sender as DataGridView;
            s.BeginEdit(true);

            var senderCell = s.Rows[e.RowIndex].Cells[e.ColumnIndex] as DataGridViewComboBoxCell;
            if (senderCell != null)
            {
                ((DataGridViewComboBoxEditingControl)_keysDataGrid.EditingControl).DroppedDown = true;
            }
        }

        /// <summary>
        /// Losing focus ends a ButtonSimulation run with FocusLost, since its answers arrive as key
        /// presses to this window; a Ping run answers over USB and keeps going.
        /// </summary>
        private void __OnMainDeactivated(object sender, EventArgs e)
        {
            if (_benchmarkStatus == BenchmarkStatus.Running)
            {
                if (_currentBenchType != BenchmarkType.Ping)
                    _benchmarkStatus = BenchmarkStatus.FocusLost;
            }
        }

        private void __OnMainClosing(object sender, FormClosingEventArgs e)
        {
            // Set before changing the status, so the worker sees the flag and skips Invoke when it
            // finishes.
            _mainIsClosing = true;

            if (_benchmarkStatus == BenchmarkStatus.Running)
            {
                _benchmarkStatus = BenchmarkStatus.Aborted;
            }
        }

        #endregion

        #region menues 

        private void __OnMenuClick_About(object sender, EventArgs e)
        {
            // The using block disposes the dialog once it is closed.
            using (AboutBox f = new AboutBox())
                f.ShowDialog();
        }

        void __OnMenuClick_Close(object sender, EventArgs e)
        {
            Close();
        }

        private void __OnSelectDeviceClick(object sender, EventArgs e)
        {
            // Closing first is needed, because OpenRrbInterface does not open anything while a
            // device is still open.
            CloseCurrentDevice();
            OpenRrbInterface((sender as RrbToolStripItem).SerialNumber);
        }

        #endregion

        #region buttonEvents

        private void __OnStoreConfig_Click(object sender, EventArgs e)
        {
            StoreConfiguration();
        }

        #endregion

        #region RRB Bench

        /// <summary>
        /// Signature matches OnBenchmarkTerminated, so the worker can marshal it to the UI thread
        /// with Invoke.
        /// </summary>
        delegate void BenchmarkTerminated(bool logToFile, BenchmarkType bType);
        delegate void ImageDownloadPercentUpdate(double percent);
        delegate void ImageDownloadTerminated(bool success, string msg);
        delegate void VoidDelegate();

        enum BenchmarkResponse { Pong, Key};
        enum BenchmarkType { Ping, ButtonSimulation}

        /// <summary>
        /// Running at the end of a run means success; any other value names the failure and is
        /// printed in the log, e.g. "Benchmark failed: Aborted.".
        /// </summary>
        enum BenchmarkStatus
        {
            Idle,
            Running,
            TimeoutError,
            FocusLost,
            DeviceDisconnected,
            CommunicationFailed,
            Aborted,
            Unknown
        }

        /// <summary>
        /// Called by the timer when it runs out before Abort; the worker's wait and loop end once
        /// they see the new status.
        /// </summary>
        void BenchmarkTimeout()
        {
            _benchmarkStatus = BenchmarkStatus.TimeoutError;
        }

        /// <summary>
        /// The elapsed time is read before the timer and chronometer are stopped, and the flag is
        /// set last, so the worker only leaves its wait once the value is in the list.
        /// </summary>
        private void BenchmarkCallback(BenchmarkResponse sender)
        {
            _elapsedTime = _chrono.ElapsedMilliSeconds;
            _timeout.Abort();
            _chrono.Stop();

            _benchRecords.Add(_elapsedTime);
            _benchmarkResponsesReceived = true;
        }

        /// <summary>
        /// Runs on the UI thread: forces inputs off, re-enables only the abort button, then starts
        /// the worker. TopMost set here is reset in OnBenchmarkTerminated.
        /// </summary>
        private void BenchmarkStart(int repetition, BenchmarkType bType, bool logToFile)
        {           
            Cursor = Cursors.WaitCursor;
            TopMost = true;
            
            UpdateFormStatus(Strings.EXECUTING, COLOR_BUSY);
            UpdateUserInputsStatus(UserInputsAccess.ForceDisable);
            _benchmarkAbortButton.Enabled = true;

            _benchmarkThread = new Thread(() => BenchMarkThread(repetition, bType, logToFile));
            _benchLog.Items.Add(string.Format("Benchmark started: {0}", bType));
            _benchmarkThread.Start();
        }

        /// <summary>
        /// Worker body: it creates a new timer with 400 and a new record list, sets Running, and
        /// repeats send-and-wait. Ping calls PingPong and records the reply at once;
        /// ButtonSimulation arms the device and waits for ProcessDialogKey to record a key press.
        /// </summary>
        private void BenchMarkThread(int repetitions, BenchmarkType bType, bool logToFile)
        {
            _timeout = new TimeoutTimer(400, new TimeoutTimer.TimeoutCallback(BenchmarkTimeout));
            _benchRecords = new List<double>(repetitions);
            _benchmarkStatus = BenchmarkStatus.Running;

            TALVITOR.Protocols.GenericCommand cmd = null;
            if (bType == BenchmarkType.Ping) cmd = new PingPong();
            else cmd = new ArmBenchmarkTrigger(0, 1);
                        
            _currentBenchType = bType;

            // With 10 repetitions all answered there are 10 records; a timeout on the 4th sets
            // TimeoutError, ends the loop and leaves 3 records, because the 4th is never recorded.
            for (int i = 0;
                (i < repetitions) && (_benchmarkStatus == BenchmarkStatus.Running) && IsInterfaceOpenAndConfigured;
                i++)
            {
                _benchmarkResponsesReceived = false;
                Application.DoEvents();

                // ButtonSimulation waits 10 before each repetition, before the timer and
                // chronometer start, so the wait is not included in the measured time.
                if (bType == BenchmarkType.ButtonSimulation) Thread.Sleep(10);
                _timeout.Start();
                _elapsedTime = -1;
                _chrono.Start();

                try
                {
                    if (bType == BenchmarkType.Ping)
                    {
                        _devInterface.PingPong(cmd);
                        BenchmarkCallback(BenchmarkResponse.Pong);
                    }
                    else _devInterface.ArmBenchmark(cmd);
                }
                catch( AssertionViolated )
                {
                    _benchmarkStatus = BenchmarkStatus.CommunicationFailed;
                }
                catch 
                {
                    _benchmarkStatus = BenchmarkStatus.Unknown;
                }

                while ((!_benchmarkResponsesReceived) && (_benchmarkStatus == BenchmarkStatus.Running) && IsInterfaceOpenAndConfigured) ;
            }

            // A missing device overrides any other end state, so the log reports
            // DeviceDisconnected.
            if (!IsInterfaceOpenAndConfigured) _benchmarkStatus = BenchmarkStatus.DeviceDisconnected;
            
            // Invoke blocks the worker until the handler has run on the UI thread, unless the form
            // is closing.
            TryInvoke(new BenchmarkTerminated(OnBenchmarkTerminated), new object[] { logToFile, bType });
        }

        /// <summary>
        /// Returns null without calling anything once closing has started.
        /// </summary>
        private object TryInvoke(Delegate method, params object[] args)
        {
            if (!_mainIsClosing)
                return Invoke(method, args);
            else
                return null;
        }

        /// <summary>
        /// Logs and reports the run, sets the status back to Idle and re-enables the inputs. A
        /// status still Running means every repetition finished; any other status is reported as a
        /// failure, and no log file is written.
        /// </summary>
        private void OnBenchmarkTerminated(bool logToFile, BenchmarkType bType)
        {
            _timeout.Abort();

            // A second call after the status was reset returns here, e.g. when CloseCurrentDevice
            // has already run this handler.
            if (_benchmarkStatus == BenchmarkStatus.Idle) 
                return;

            TopMost = false;
            try
            {
                // Errors are ignored here, including the one raised when the device was closed and
                // _devInterface is null.
                _devInterface.DisableBenchmark();
            }
            catch
            {
            }

            if (_benchmarkStatus != BenchmarkStatus.Running)
            {
                string msg = string.Format("Benchmark failed: {0}.", _benchmarkStatus);
                if (_benchmarkStatus == BenchmarkStatus.TimeoutError)
                {
                    msg = "Benchmark failed. Ensure that the loop cable is properly connected and try again.";
                }

                _benchmarkStatus = BenchmarkStatus.Idle;
                _benchLog.Items.Add(msg);
                if (logToFile) _benchLog.Items.Add("No log file generated.");

                UpdateFormStatus(msg, COLOR_ERROR);
            }
            else
            {
                _benchmarkStatus = BenchmarkStatus.Idle;
                _benchLog.Items.Add("Benchmark succesfully terminated.");
                _benchLog.Items.Add("");
                
                if (logToFile)
                {
                    _benchLog.Items.Add(string.Format("Saving to: {0}", Properties.Settings.Default.BenchmarkLogLocation));
                    this.Refresh();

                    try
                    {
                        using (var logFile = new BenchmarkLog(Properties.Settings.Default.BenchmarkLogLocation))
                        {
                            logFile.Writer.WriteText("{0} response time (ms)", bType);
                            for (int i = 0; i < _benchRecords.Count; i++)
                            {
                                // If the status leaves Idle while records are written, the handler
                                // calls itself to report that status and stops this pass.
                                if (_benchmarkStatus != BenchmarkStatus.Idle)
                                {
                                    OnBenchmarkTerminated(logToFile, bType);
                                    return;
                                }
                                
                                logFile.Writer.WriteValue(_benchRecords[i]);
                            }

                            _benchLog.Items.Add("Done!");
                        }
                    }
                    catch
                    {
                        _benchLog.Items.Add("Invalid log file name or file access denied.");
                    }
                }
                else
                {
                    for (int i = 0; i < _benchRecords.Count; i++)
                    {
                        if (_benchmarkStatus != BenchmarkStatus.Idle)
                        {
                            OnBenchmarkTerminated(logToFile, bType);
                            return;
                        }

                        // For the first record of 7.5 in a Ping run this gives "0001 Ping: 07.50
                        // ms".
                        _benchLog.Items.Add(string.Format("{0:0000} {2}: {1} ms",
                            i + 1, _benchRecords[i].ToString("00.00"), bType));
                    }
                }

                _benchLog.Items.Add("");
                // The check is needed because Average throws on an empty list, which happens when
                // no response was recorded.
                if(_benchRecords.Count > 0)
                    _benchLog.Items.Add(string.Format("Average response time : {0:00.00} ms", _benchRecords.Average()));

                UpdateFormStatus(Strings.SUCCESS, COLOR_PASS);
            }

            Cursor = Cursors.Arrow;
            UpdateUserInputsStatus(UserInputsAccess.Enabled);
            // Selecting the last line scrolls the log to the newest entry.
            if (_benchLog.Items.Count > 0) _benchLog.SelectedIndex = _benchLog.Items.Count - 1;
        }

        #endregion

        #region Communication

        /// <summary>
        /// Wired to both MouseClick and MouseUp, so one click can call it twice; after the first
        /// call the status is no longer Running and the second does nothing.
        /// </summary>
        private void __OnBenchmarkAbort(object sender, MouseEventArgs e)
        {
            if (_benchmarkStatus == BenchmarkStatus.Running)
            {
                _benchmarkStatus = BenchmarkStatus.Aborted;
            }
        }

        #endregion

        #region benchMarkButtons

        private void __OnSelectBenchLocation_Click(object sender, EventArgs e)
        {
            OpenFileDialog fileDialog = new OpenFileDialog();
            try
            {
                // If the saved path cannot be parsed, the dialog opens in its default folder.
                fileDialog.InitialDirectory = System.IO.Path.GetDirectoryName(Properties.Settings.Default.BenchmarkLogLocation);
            }
            catch { }

            // CheckFileExists off allows naming a file that does not exist yet, as a new log
            // needs.
            fileDialog.CheckFileExists = false;
            fileDialog.CheckPathExists = true;
            fileDialog.Filter = BenchmarkLog.GetFileFilterList();
            fileDialog.Title = "Select the output location.";
            if (fileDialog.ShowDialog() == System.Windows.Forms.DialogResult.OK)
            {
                if (SetBenchmarkLocation(fileDialog.FileName))
                {
                    _benchmarkLogLocation.Text = Properties.Settings.Default.BenchmarkLogLocation;
                    _benchmarkLogToFile.Checked = true;
                }
            }
        }

        /// <summary>
        /// Both benchmark buttons share this handler: the simulation button selects
        /// ButtonSimulation, any other sender Ping. The overwrite prompt only appears when logging
        /// to file and the file already exists.
        /// </summary>
        private void __OnStartBenchmark_Click(object sender, EventArgs e)
        {
            if (!IsInterfaceOpenAndConfigured)
                return;

            if ((_benchmarkLogToFile.Checked) && (System.IO.File.Exists(Properties.Settings.Default.BenchmarkLogLocation)))
            {
                DialogResult res = MessageBox.Show("The selected file already exists, do you want to ovewrite it loosing its content?", "Warning",
                    MessageBoxButtons.YesNo);

                if (res != DialogResult.Yes) return;
            }

            BenchmarkType bType = BenchmarkType.Ping;

            if (sender == _buttonSymButton)
                bType = BenchmarkType.ButtonSimulation;

            // The repetitions box allows 10 to 9999, so the cast to int keeps the value.
            BenchmarkStart((int)_benchmarkRepetitions.Value, bType, _benchmarkLogToFile.Checked);
        }

        private void __OnClearBenchmarkClick(object sender, EventArgs e)
        {
            _benchLog.Items.Clear();
        }

        #endregion

        private void __OnReadyFlagChanged(object sender, EventArgs e)
        {
            // Also runs when LoadKeysMapping sets Checked, so the label always matches the loaded
            // value.
            if (_readyLedCb.Checked) _readyLedCb.Text = "Ready LED enabled";
            else _readyLedCb.Text = "Ready LED disabled";
        }

        private void __usbNotifier_OnUsbDeviceDisconnected(object sender, UsbNotifierControl.UsbEventArgs e)
        {
            // Only a notification for the open device's USB path closes it; the menu is rebuilt
            // for any removal.
            if ((IsInterfaceOpen) && (_usbNotifier.IsNotificationForTargetDevice(_devInterface.UsbPath, e.Message)))
            {
                CloseCurrentDevice();
            }

            UpdateDeviceListMenu();
        }

        private void __usbNotifier_OnUsbDeviceConnected(object sender, UsbNotifierControl.UsbEventArgs e)
        {
            UpdateDeviceListMenu();

            // A device plugged in while none is open is opened if it carries the last saved
            // serial.
            if (!IsInterfaceOpen) OpenRrbInterface(Properties.Settings.Default.LastSerial);
        }
    }

}
