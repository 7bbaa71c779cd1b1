/*
 * Defines the contract that every device driver inherits. DeviceConnection keeps the settings its
 * constructor receives in protected fields and exposes four events, while the enums and the two
 * event-argument classes describe what a driver reports. A subclass updates _connected, _lastError
 * and the other fields as it works, and calls the protected ConnectedDevice, DisconnectedDevice,
 * ErrorConnectingDevice and UserVerify methods to raise the matching event for subscribers such as
 * a host program. LogMessage and GetStringFromLastError build a shared log line and error text
 * from the same fields. All device operations are abstract, so each driver must supply a body for
 * every one.
 */
using System;
using System.Collections;
using System.Data;
using System.Diagnostics;

namespace DeviceConnections
{
    /// <summary>
    /// Names the operation that last failed; GetStringFromLastError prints the member name, so
    /// SetDeviceTime gives the text "error in SetDeviceTime".
    /// </summary>
    public enum LastError
    {
        Generic,
        Disconnect,
        EnableDevice,
        ClearLog,
        ClearAllData,
        SetDeviceTime,
        SetUserInfo,
        GetUserInfo,
        GetAllUserInfo,
        FirmwareVersion,
        GetGeneralLogData,
        SetTZInfo,
        ReadCard,
        ReadFingerPrint,
        StartEnroll,
        CancelEnrollment,
        ConnectEthernet
    }

    public enum TimeTrackDevicesType
    {
        Suprema
    }

    public enum DevicesType
    {
        Suprema
    }

    /// <summary>
    /// The members take the implicit values direct = 0 and push = 1; callers pass them cast to int,
    /// and the base keeps that int in _supremaMode.
    /// </summary>
    public enum supremaMode
    {
        direct,
        push
    }

    /// <summary>
    /// Filled once through the constructor; the private setters keep handlers from changing what
    /// later subscribers of the same event see.
    /// </summary>
    public class DeviceConnErrorEventArgs : EventArgs
    {
        public DeviceConnErrorEventArgs(string idDevice, string name, string ip, DateTime dateTime, string error)
        {
            IdDevice = idDevice;
            Name = name;
            Ip = ip;
            DateTime = dateTime;
            Error = error;
        }

        public string IdDevice { get; private set; }
        public string Name { get; private set; }
        public string Ip { get; private set; }
        public DateTime DateTime { get; private set; }
        public string Error { get; private set; }
    }

    /// <summary>
    /// Every value, including the user id and event code, is fixed at construction like the error
    /// arguments above.
    /// </summary>
    public class DeviceConnVerifyEventArgs : EventArgs
    {
        public DeviceConnVerifyEventArgs(string idDevice, string name, string ip, int idUser, int eventCode, DateTime dateTime,
            int verifyMode, string cardNumber, string doorNumber, int tnaKey, int workCode)
        {
            IdDevice = idDevice;
            Name = name;
            Ip = ip;
            IdUser = idUser;
            EventCode = eventCode;
            DateTime = dateTime;
            VerifyMode = verifyMode;
            CardNumber = cardNumber;
            DoorNumber = doorNumber;
            TnaKey = tnaKey;
            WorkCode = workCode;
        }

        public string IdDevice { get; private set; }
        public string Name { get; private set; }
        public string Ip { get; private set; }
        public int IdUser { get; private set; }
        public int EventCode { get; private set; }
        public DateTime DateTime { get; private set; }
        public int VerifyMode { get; private set; }
        public string CardNumber { get; private set; }
        public string DoorNumber { get; private set; }
        public int TnaKey { get; private set; }
        public int WorkCode { get; private set; }
    }

    /// <summary>
    /// A connection to one time and attendance / access control device. Each firmware driver implements it;
    /// the program subscribes to the events below.
    /// </summary>
    public abstract class DeviceConnection
    {
        protected string _idDevice;
        protected string _name;
        protected string _ip;
        protected int _port;
        protected int _supremaMode;
        protected SupremaServer.SupremaServer _supremaServer;
        protected bool _connected;
        /// <summary>
        /// Until a subclass assigns it, _lastError holds Generic, the enum's zero value, so an
        /// error text built before any failure names Generic.
        /// </summary>
        protected LastError _lastError;
        protected string _lastErrorString;
        protected TimeTrackDevicesType _timeTrackDeviceType;
        protected DevicesType _deviceType;
        /// <summary>
        /// Starts as IntPtr.Zero, so a subclass can test it against zero to tell whether a context
        /// was ever obtained.
        /// </summary>
        protected IntPtr _sdkContext = IntPtr.Zero;
        protected bool _supremaInitSDKv2;

        public event EventHandler<string> DeviceConnected;
        public event EventHandler<string> DeviceDisconnected;
        public event EventHandler<DeviceConnErrorEventArgs> DeviceConnectionError;
        public event EventHandler<DeviceConnVerifyEventArgs> DeviceUserVerify;

        /// <summary>
        /// Only id, name, ip, port, mode, server and three settings are stored here; a subclass
        /// that needs location, serial number or any other argument must keep it in its own
        /// constructor.
        /// </summary>
        protected DeviceConnection(string idDevice, string name, string location, uint serialNumber, string ip, int port, int intervalRealTime,
            int supremaMode, SupremaServer.SupremaServer supremaServer, bool timeDevice, bool accessDevice, bool deleteMovimentsAfterImport,
            bool isIntegrated, bool needCardConversion, bool needSentTwoCards, int numberToAddTwoCards, bool useGroups, int addHoursInDaylightSavings,
            int deviceTimeZone, int valueAddInSummerTime, bool timeAndAccessMovementDefinedInDevice, bool exclusiveTaskDevice,
            int secondsToIgnoreMovementsFromIntegrationDevice, bool realTimeMovs)
        {
            _idDevice = idDevice;
            _name = name;
            _ip = ip;
            _port = port;
            _supremaMode = supremaMode;
            _supremaServer = supremaServer;
            AddHoursInDaylightSavings = addHoursInDaylightSavings;
            ValueAddInSummerTime = valueAddInSummerTime;
            RealTimeMovs = realTimeMovs;
        }

        /// <summary>
        /// The private setters fix these three values for the life of the connection.
        /// </summary>
        public int AddHoursInDaylightSavings { get; private set; }
        public int ValueAddInSummerTime { get; private set; }
        public bool RealTimeMovs { get; private set; }

        protected void LogMessage(string message)
        {
            // Each line reads timestamp (yyyy-MM-dd HH:mm:ss, 24-hour clock), then the device id
            // in brackets, then the message, and reaches whatever trace listeners the process has
            // registered.
            Trace.WriteLine(string.Format("{0:yyyy-MM-dd HH:mm:ss} [{1}] {2}", DateTime.Now, _idDevice, message));
        }

        protected void LogMessage(string message, Exception exc)
        {
            // The exception's ToString, with type, message and stack trace, follows on its own
            // line.
            LogMessage(message + Environment.NewLine + exc);
        }

        protected string GetStringFromLastError()
        {
            // For a device named Entrance whose _lastError is ConnectEthernet, this reads "Device
            // Entrance (…): error in ConnectEthernet", with the stored ip between the brackets.
            return string.Format("Device {0} ({1}): error in {2}", _name, _ip, _lastError);
        }

        protected void ConnectedDevice(object sender, string idDevice)
        {
            // Copying the delegate first means a handler removed on another thread between the
            // null check and the call cannot cause a NullReferenceException; the three raise
            // methods below follow the same pattern.
            EventHandler<string> handler = DeviceConnected;
            if (handler != null)
                handler(sender, idDevice);
        }

        protected void DisconnectedDevice(object sender, string idDevice)
        {
            EventHandler<string> handler = DeviceDisconnected;
            if (handler != null)
                handler(sender, idDevice);
        }

        protected void ErrorConnectingDevice(object sender, DeviceConnErrorEventArgs e)
        {
            EventHandler<DeviceConnErrorEventArgs> handler = DeviceConnectionError;
            if (handler != null)
                handler(sender, e);
        }

        protected void UserVerify(object sender, DeviceConnVerifyEventArgs e)
        {
            EventHandler<DeviceConnVerifyEventArgs> handler = DeviceUserVerify;
            if (handler != null)
                handler(sender, e);
        }

        /// <summary>
        /// Every concrete driver must override each member below, even for a feature its terminal
        /// lacks, or it cannot be instantiated.
        /// </summary>
        public abstract bool InitSDK();
        public abstract bool ConnectEthernet();
        public abstract bool ConnectCOM();
        public abstract bool Disconnect();
        public abstract bool EnableDevice(bool enable);
        public abstract bool ClearLog(bool byPeriod, DateTime startDate, DateTime endDate);
        public abstract bool ClearAllData();
        public abstract bool SetDeviceTime(int timeZoneGMT);
        /// <summary>
        /// The three SetCompleteUserInfo overloads differ in the card number (uint or string), in
        /// whether a schedule group is passed, and in whether faces come as raw bytes or a
        /// DataTable.
        /// </summary>
        public abstract bool SetCompleteUserInfo(int enrollNumber, string name, int password, bool enabled, int privilege, uint RFIDCardnumber, int numberOfFingers, byte[] templates, int cardCustomID, byte[] faceTemplates);
        public abstract bool SetCompleteUserInfo(int enrollNumber, string name, int password, bool enabled, int privilege, uint RFIDCardnumber, int numberOfFingers, byte[] templates, int cardCustomID, int scheduleGroup, byte[] faceTemplates);
        public abstract bool SetCompleteUserInfo(int enrollNumber, string name, int password, bool enabled, int privilege, string RFIDCardnumber, int numberOfFingers, byte[] templates, int cardCustomID, int scheduleGroup, DataTable dtFaces);
        public abstract DataTable GetUserInfo(int dwEnrollNumber);
        public abstract DataTable GetAllUserInfo();
        /// <summary>
        /// The parameterless overload takes no choice of fingerprint, face or palm data, so each
        /// driver decides what it returns.
        /// </summary>
        public abstract DataTable GetAllUserInfo(bool getFingerPrint, bool getFaces, bool getPalm);
        public abstract string FirmwareVersion();
        public abstract DataTable GetGeneralLogData(bool byPeriod, DateTime startDate, DateTime endDate);
        public abstract bool StartRealTimeReads();
        public abstract bool StopRealTimeReads();
        /// <summary>
        /// A second UnlockDoor overload further down adds the device id and a manual-closing flag.
        /// </summary>
        public abstract bool UnlockDoor(int delay, int doorNumber);
        public abstract bool SetTZInfo(int timeZoneNumber, Hashtable weekTimeZone);
        public abstract bool SetGroupTZ(int groupId, ArrayList timeZoneIds);
        public abstract bool SetUserGroup(int enrollNumber, string idGroup, int userGroup);
        public abstract bool ReadCard();
        public abstract string ReadCardWithReturn();
        public abstract string ReadFingerPrint();
        public abstract DataTable ReadFingerPrintZKUSBv10();
        public abstract bool SwitchRelay(string idDevice, int doorNumber, bool activate);
        /// <summary>
        /// Three start/stop pairs, one for each of three periods.
        /// </summary>
        public abstract bool SetAccessPeriodOfTime(DateTime startTime1, DateTime stopTime1, DateTime startTime2, DateTime stopTime2, DateTime startTime3, DateTime stopTime3);
        public abstract bool Beep(int delayMS);
        public abstract bool PlaySound(int index);
        public abstract bool ClearLCD();
        public abstract bool WriteToLCD(int row, int col, string text);
        public abstract string ProductCode();
        public abstract bool DeleteEnrollData(int dwEnrollnumber, int dwBackupNumber);
        public abstract int GetDeviceStatus(int dwInfo);
        public abstract DataTable GetEnrollDataStr(int dwEnrollNumber, int dwEMachineNumber, int dwBackupNumber);
        public abstract bool SetUserInfo(int dwEnrollNumber, string name, string password, int privilege, bool enabled, string RFIDCardnumber, string startTime, string endTime);
        public abstract bool SetUserInfo(int dwEnrollNumber, string name, string password, int privilege, bool enabled, string RFIDCardnumber, bool hasAccess, string group, string startTime, string endTime);
        public abstract bool StartIdentifyMode();
        public abstract bool StartEnroll(int userId, int fingerID);
        public abstract byte[] StartEnrollWithReturn(int userId, int fingerID);
        public abstract bool SetEnrollData(int dwEnrollNumber, int dwBackupNumber, int dwMachinePrivilege, string dwEnrollData, int dwPassword);
        public abstract bool SetEnrollData(int dwEnrollNumber, int dwBackupNumber, int dwMachinePrivilege, string dwEnrollData, int dwPassword, byte[] templateBytes);
        public abstract bool SetEnrollData(int dwEnrollNumber, int dwBackupNumber, int dwMachinePrivilege, string dwEnrollData, int dwPassword, byte[] templateBytes, int versionFingerPrint);
        public abstract bool SetFace(int machineNumber, int dwEnrollNumber, int faceIndex, string strFaceData, int length);
        public abstract bool Restart();
        /// <summary>
        /// Overloads the parameterless Restart with a device id.
        /// </summary>
        public abstract bool Restart(String idDevice);
        public abstract void SetCardNumber(int index, uint cardNumber);
        public abstract bool RefreshData();
        public abstract bool ReleaseMovimentsOnBuffer();
        public abstract bool RemoveIDFromHashTable(string key);
        public abstract bool CancelOperation();
        public abstract bool ClearAdministrators();
        public abstract int GetDeviceInfo(int dwInfo);
        public abstract bool SetUserTZ(int enrollNumber, ArrayList timeZoneIds);
        public abstract bool EnableUser(int enrollNumber, bool enable);
        public abstract DataTable GetNewRecords();
        public abstract bool UnlockDoor(String idDevice, int delay, int doorNumber, bool manualClosing);
        /// <summary>
        /// Thirty values: three per weekday for seven days (21) plus three for each of three
        /// holiday groups (9).
        /// </summary>
        public abstract bool SetTimeZone(String idTimeZone, int Sun1, int Sun2, int Sun3, int Mon1, int Mon2,
                int Mon3, int Tue1, int Tue2, int Tue3, int Wed1, int Wed2, int Wed3, int Thu1, int Thu2, int Thu3,
                int Fri1, int Fri2, int Fri3, int Sat1, int Sat2, int Sat3, int Hol1Time1, int Hol1Time2, int Hol1Time3,
                int Hol2Time1, int Hol2Time2, int Hol2Time3, int Hol3Time1, int Hol3Time2, int Hol3Time3);
        public abstract bool SetUserAuthorize(String idEmployee, String idTimeZone, int AuthorizeDoorId);
        public abstract bool CheckConnection();
        public abstract String ReadTag();
        public abstract bool WriteTag(string tagNumber);
        public abstract string ReadSystemInfo();
        public abstract string ReadConfig();
        public abstract bool SetConfigurations(bool dhcp, bool useServer, bool syncTime, string ipAddress, string gateway, string subnetMask, string serverIP, string port);
        public abstract bool setInbioMultiCard(string index, string doorId, string group1, string group2, string group3, string group4, string group5);
        public abstract bool deleteInbioMultiCard(string index, string group);
        public abstract bool SetPalm(int machineNumber, int dwEnrollNumber, int index, string template);
        /// <summary>
        /// As an out parameter, strResult must be assigned by every override before it returns.
        /// </summary>
        public abstract bool InbioData(int type, string tableName, string data, string filter, string options, out string strResult);
        public abstract bool SendInbioInformation();
        public abstract String ScreenShot(String path);
        public abstract Boolean SendTextLedPanel(int window, String text, String color, int font);
        public abstract Boolean SendStaticTextLedPanel(int window, String text, String color, int font, int width, int height);
        public abstract Boolean SendPictureLedPanel(int window, int width, int height, String picture);
        public abstract bool SupremaRemoveDoor();
        public abstract bool SupremaAddDoor(string doorName, int timeout, int relay, int doorPort, int doorSwitchType, string supremaSecureIO,
           bool supremaDoorRelayFromSecureIO, bool supremaExitButtonFromSecureIO, int supremaSensorRelay, int supremaSensorSwitchType, bool supremaSensorFromSecureIO);
        public abstract bool SupremaAuthConfig(string authMode, bool useServerMatching, bool useFullAccess, int authTimeout);
        public abstract bool SupremSystemConfig(int timezone, bool syncTime, bool useInterphone, bool keyEncrypted, bool useJobCode, bool useAlphanumericID, int cameraFrequency, bool secureTamper);
        public abstract bool ClearCountPeople();
        public abstract string SupremaFindSlave();
        public abstract bool SupremaSetRS485(int mode);
    }
}
