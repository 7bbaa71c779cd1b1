/*
 * Connects the program's generic device layer to a biometric access terminal through the BS2 SDK
 * calls exposed by the API class, over TCP/IP. The constructor creates the SDK context.
 * ConnectEthernet then obtains deviceID and the device info structures, and the later calls need
 * both: the device ID addresses the terminal and the support flags decide which credentials get
 * packed. Most operations that touch the device pause real-time log monitoring with
 * StopRealTimeReads and restart it on each exit path, so the monitoring callback and direct SDK
 * requests do not overlap. User records go out through PerformSetUserInfo, which packs unmanaged
 * card, fingerprint and face buffers. They come back through BuildAllUserInfoTable and the
 * template readers as DataTables. Failures are logged, stored in _lastError and _lastErrorString
 * and reported through the ErrorConnectingDevice event.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.IO;
using System.Runtime.InteropServices;
using System.Text;
using AccessUtils;
using DeviceConnections;
using SupremaServer;

namespace SupremaFirmware2DeviceConnector
{
    public class SupremaFirmware2DeviceConnector : DeviceConnection
    {
        /// <summary>
        /// Handle that BS2_ConnectDeviceViaIP writes in ConnectEthernet; the per-device SDK calls
        /// in this class pass it, so it stays zero and unusable until a connection has succeeded.
        /// </summary>
        private uint deviceID;
        /// <summary>
        /// Filled by ConnectEthernet; PerformSetUserInfo reads its support flags (name, PIN, card,
        /// finger, face) to decide what to pack, so a user can only be enrolled correctly after
        /// connecting.
        /// </summary>
        protected BS2SimpleDeviceInfo deviceInfo;
        /// <summary>
        /// Filled only when FaceEx is set, through BS2_GetDeviceInfoEx; the FaceEx enrollment path
        /// tests its supported bits as a second way of allowing faces.
        /// </summary>
        protected BS2SimpleDeviceInfoEx deviceInfoEx;
        /// <summary>
        /// Largest number of users requested from BS2_GetUserDatas in one call; with 2500 users the
        /// reads are 1024, 1024 and 452, and the scratch blob array is sized to this value.
        /// </summary>
        private const int USER_PAGE_SIZE = 1024;
        /// <summary>
        /// Number of successful captures StartEnrollWithReturn needs before it asks the device to
        /// verify the template; low-quality captures do not count towards it.
        /// </summary>
        private const int NUMBER_OF_SCANS = 2;        
        /// <summary>
        /// Holds the template returned by the last StartEnrollWithReturn, or an empty array when
        /// that call failed before producing one.
        /// </summary>
        private byte[] _templateFinal;
        private const String ACCESS_GROUP_NAME = "AccessGroup";
        private const String ACCESS_TZ_NAME = "AccessTZ";
        /// <summary>
        /// Writes a face image from an unmanaged buffer straight to an open file handle in
        /// GetFacesExTemplates, so the bytes do not need a managed array first.
        /// </summary>
        [DllImport("kernel32.dll")]
        static extern bool WriteFile(IntPtr hFile, IntPtr lpBuffer,
            int NumberOfBytesToWrite, out int lpNumberOfBytesWritten, IntPtr lpOverlapped);

        /// <summary>
        /// Holds the delegate handed to BS2_StartMonitoringLog; keeping a managed reference stops
        /// the garbage collector from collecting it while native code can still call it, and
        /// StopRealTimeReads drops it only after monitoring is stopped.
        /// </summary>
        private API.OnLogReceived cbOnLogReceived = null;
        /// <summary>
        /// Keeps the ready-to-scan delegate referenced for the duration of BS2_ScanCard, for the
        /// same reason the log callback is kept in a field.
        /// </summary>
        private API.OnReadyToScan cbCardOnReadyToScan = null;
        /// <summary>
        /// Passed to BS2_ScanFingerprint as the ready-to-scan callback in StartEnrollWithReturn.
        /// </summary>
        private API.OnReadyToScan cbFingerOnReadyToScan = null;
        /// <summary>
        /// Tracks whether monitoring is running, which makes StartRealTimeReads and
        /// StopRealTimeReads idempotent; nested pause and resume pairs therefore do not start the
        /// SDK monitor twice.
        /// </summary>
        private bool realTimeStarted = false;
        /// <summary>
        /// Chosen at construction; switches connect, enrollment and user reading to the Ex SDK
        /// calls and the BS2UserFaceExBlob layout instead of the BS2UserBlob one.
        /// </summary>
        private bool FaceEx = false;

        /// <summary>
        /// Class constructor
        /// </summary>
        public SupremaFirmware2DeviceConnector(string idDevice, string name, string location, uint serialNumber, string ip, int port, int intervalRealTime, int supremaMode, SupremaServer.SupremaServer supremaServer, bool faceEx, bool timeDevice, bool accessDevice, bool deleteMovimentsAfterImport, bool isIntegrated, bool needCardConversion, bool needSentTwoCards, int numberToAddTwoCards, bool useGroups, int addHoursInDaylightSavings, int deviceTimeZone, int valueAddInSummerTime, bool timeAndAccessMovementDefinedInDevice, bool exclusiveTaskDevice, int secondsToIgnoreMovementsFromIntegrationDevice, bool realTimeMovs)
        : base(idDevice, name, location, serialNumber, ip, port, intervalRealTime, supremaMode, supremaServer, timeDevice, accessDevice, deleteMovimentsAfterImport, isIntegrated, needCardConversion, needSentTwoCards, numberToAddTwoCards, useGroups, addHoursInDaylightSavings, deviceTimeZone, valueAddInSummerTime, timeAndAccessMovementDefinedInDevice, exclusiveTaskDevice, secondsToIgnoreMovementsFromIntegrationDevice, realTimeMovs)
        {
            _timeTrackDeviceType = TimeTrackDevicesType.Suprema;
            _deviceType = DevicesType.Suprema;
            FaceEx = faceEx;
            // Creates the shared SDK context here so that it exists before ConnectEthernet needs
            // it; a failure leaves the connector unable to connect and is only visible through
            // InitSDK's return value.
            InitSDK();
        }

        /// <summary>
        /// Allocates and initialises the SDK context once; after _supremaInitSDKv2 is set, later
        /// calls return true without allocating another context.
        /// </summary>
        public override bool InitSDK()
        {
            try
            {
                if (_supremaInitSDKv2)
                    return true;                

                _sdkContext = API.BS2_AllocateContext();
                // A zero handle means the SDK could not allocate a context, and BS2_Initialize
                // must not be called with it.
                if (_sdkContext == IntPtr.Zero)
                    return false;

                BS2ErrorCode result = (BS2ErrorCode)API.BS2_Initialize(_sdkContext);
                if (result != BS2ErrorCode.BS_SDK_SUCCESS)
                {
                    // A context whose initialisation failed is released at once so it is not left
                    // behind; the flag stays false, so the next call starts from scratch.
                    API.BS2_ReleaseContext(_sdkContext);                    
                    return false;
                }

                _supremaInitSDKv2 = true;
                return true;
            }
            catch (Exception exc)
            {
                LogMessage("Error InitSDK Suprema 2: " + exc.Message, exc);
            }
            return false;
        }

        /// <summary>
        ///     Implements API.
        /// </summary>
        public override bool ConnectEthernet()
        {            
            try
            {                
                LogMessage("this._ip:  " + _ip);
                LogMessage("this._port:  " + _port);                

                // The SDK takes the IP as a pointer to an ANSI string, so it is copied to
                // unmanaged memory and freed right after the connect call returns, on success and
                // failure alike.
                IntPtr ipAsIntPtr = Marshal.StringToHGlobalAnsi(_ip);

                // On success the SDK writes the handle for this terminal into deviceID, which
                // every later device call uses.
                BS2ErrorCode result = (BS2ErrorCode)API.BS2_ConnectDeviceViaIP(_sdkContext, ipAsIntPtr, (ushort)_port, out deviceID);
                Marshal.FreeHGlobal(ipAsIntPtr);
                if (result != BS2ErrorCode.BS_SDK_SUCCESS)
                {
                    LogMessage("API.BS2_ConnectDeviceViaIP:  " + result);
                    throw new Exception("BS_SetDeviceID");
                }                

                // The Ex variant fills deviceInfoEx as well as deviceInfo; the plain variant
                // leaves deviceInfoEx at its default values.
                if (FaceEx)
                    result = (BS2ErrorCode)API.BS2_GetDeviceInfoEx(_sdkContext, deviceID, out deviceInfo, out deviceInfoEx);
                else
                    result = (BS2ErrorCode)API.BS2_GetDeviceInfo(_sdkContext, deviceID, out deviceInfo);
                if (result != BS2ErrorCode.BS_SDK_SUCCESS)
                {
                    LogMessage("API.BS2_GetDeviceInfo:  " + result);
                    throw new Exception("BS2_GetDeviceInfo");
                }

                // The connected flag is set and the ConnectedDevice event raised before real-time
                // monitoring starts, because StartRealTimeReads needs deviceID already set.
                _connected = true;

                ConnectedDevice(this, _idDevice);
                StartRealTimeReads();
                return true;
            }
            catch (Exception exc)
            {
                // Any failure above, including the two thrown ones, ends here: the connector is
                // marked disconnected, the error is stored and ErrorConnectingDevice is raised
                // with the formatted last-error text.
                _connected = false;
                LogMessage("ConnectEthernet: " + exc.Message, exc);
                _lastError = LastError.ConnectEthernet;                
                _lastErrorString = GetStringFromLastError();
                ErrorConnectingDevice(this, new DeviceConnErrorEventArgs(_idDevice, _name, _ip, DateTime.Now, _lastErrorString));
                return false;
            }
        }

        /// <summary>
        ///     Implements API.
        /// </summary>
        public override bool ConnectCOM()
        {           
            // Serial connection is not offered by this connector; it reports failure without
            // touching the device.
            return false;
        }

        /// <summary>
        ///     Implements API.
        /// </summary>
        public override bool Disconnect()
        {            
            try
            {
                // The flag is cleared and monitoring stopped before BS2_DisconnectDevice so no
                // monitoring session stays tied to a device that is being dropped.
                _connected = false;
                StopRealTimeReads();

                BS2ErrorCode result = (BS2ErrorCode)API.BS2_DisconnectDevice(_sdkContext, deviceID);
                // DisconnectedDevice is raised only when the SDK reports success; a failed
                // disconnect is logged and returns false but keeps _connected false.
                if (result == BS2ErrorCode.BS_SDK_SUCCESS)
                {
                    DisconnectedDevice(this, _idDevice);
                    return true;
                }
                LogMessage("Error disconnect from suprema2, result:" + result);
                return false;
            }
            catch (Exception exc)
            {
                LogMessage("Disconnect: " + exc.Message, exc);
                _lastError = LastError.Disconnect;                
                _lastErrorString = GetStringFromLastError();
                ErrorConnectingDevice(this, new DeviceConnErrorEventArgs(_idDevice, _name, _ip, DateTime.Now, _lastErrorString));
                _connected = false;
                return false;
            }
        }

        /// <summary>
        ///     Implements API.
        /// </summary>
        public override bool EnableDevice(bool enable)
        {            
            try
            {                
                // Returns true without contacting the device, so enabling or disabling has no
                // effect on this terminal.
                return true;
            }
            catch (Exception exc)
            {                
                LogMessage("EnableDevice: " + exc.Message, exc);
                _lastError = LastError.EnableDevice;                
                _lastErrorString = GetStringFromLastError();
                ErrorConnectingDevice(this, new DeviceConnErrorEventArgs(_idDevice, _name, _ip, DateTime.Now, _lastErrorString));
                return false;
            }
        }

        /// <summary>
        ///     Implements API.
        /// </summary>
        public override bool ClearLog(bool byPeriod, DateTime startDate, DateTime endDate)
        {            
            try
            {
                // The period arguments are not used; only the context and device ID go to
                // BS2_ClearLog, so the call covers the device's log as a whole.
                BS2ErrorCode result = (BS2ErrorCode)API.BS2_ClearLog(_sdkContext, deviceID);
                if (result != BS2ErrorCode.BS_SDK_SUCCESS)
                {
                    LogMessage("BS2_ClearLog: " + result);
                    return false;
                }
                return true;
            }
            catch (Exception exc)
            {                
                LogMessage("ClearLog: " + exc.Message, exc);
                _lastError = LastError.ClearLog;
                _lastErrorString = GetStringFromLastError();
                ErrorConnectingDevice(this, new DeviceConnErrorEventArgs(_idDevice, _name, _ip, DateTime.Now, _lastErrorString));
                return false;
            }
        }

        /// <summary>
        ///     Implements API.
        /// </summary>
        public override bool ClearAllData()
        {            
            try
            {                
                // The log is cleared first and users second; if clearing the log fails the method
                // returns before BS2_RemoveAllUser, so the users stay on the device.
                BS2ErrorCode result = (BS2ErrorCode)API.BS2_ClearLog(_sdkContext, deviceID);
                if (result != BS2ErrorCode.BS_SDK_SUCCESS)
                {
                    LogMessage("BS2_ClearLog: " + result);
                    return false;
                }

                result = (BS2ErrorCode)API.BS2_RemoveAllUser(_sdkContext, deviceID);
                if (result != BS2ErrorCode.BS_SDK_SUCCESS)
                {
                    LogMessage("BS2_RemoveAllUser: " + result);
                    return false;
                }

                return true;
            }
            catch (Exception exc)
            {                
                LogMessage("ClearAllData: " + exc.Message, exc);
                _lastError = LastError.ClearAllData;                
                _lastErrorString = GetStringFromLastError();
                ErrorConnectingDevice(this, new DeviceConnErrorEventArgs(_idDevice, _name, _ip, DateTime.Now, _lastErrorString));
                return false;
            }
        }

        /// <summary>
        ///     Implements API.
        /// </summary>
        public override bool SetDeviceTime(int timeZoneGMT)
        {
            try
            {
                // Monitoring is paused for the time update; the sleep gives the stop a short pause
                // before the time is sent.
                StopRealTimeReads();

                System.Threading.Thread.Sleep(200);

                DateTime dateTimeNow = DateTime.Now;
                // Offsets outside -12 to 12 are ignored, so a value such as 99 leaves local time
                // unchanged instead of shifting it by days.
                if (timeZoneGMT <= 12 && timeZoneGMT >= -12)
                {
                    dateTimeNow = dateTimeNow.AddHours(timeZoneGMT);
                }

                // The summer-time extra hours are added only when this machine's local zone is in
                // daylight saving; for example a GMT offset of 1 and ValueAddInSummerTime of 1 in
                // summer send local time plus 2 hours.
                if (ValueAddInSummerTime != 0 && TimeZoneInfo.Local.IsDaylightSavingTime(DateTime.Now))
                {
                    dateTimeNow = dateTimeNow.AddHours(ValueAddInSummerTime);
                }

                // Convert.ToUInt32 throws when the timestamp is negative or too large for 32 bits;
                // that exception goes to the catch, which restarts monitoring and reports the
                // error.
                uint timestamp = Convert.ToUInt32(Util.ConvertToUnixTimestamp(dateTimeNow));   
            
                BS2ErrorCode result = (BS2ErrorCode)API.BS2_SetDeviceTime(_sdkContext, deviceID, timestamp);
                if (result != BS2ErrorCode.BS_SDK_SUCCESS)
                {
                    LogMessage("BS2_SetDeviceTime: " + result);
                    // Monitoring is restarted on the failure path too, so a rejected time does not
                    // leave real-time events switched off.
                    StartRealTimeReads();
                    return false;
                }

                StartRealTimeReads();
                return true;
            }
            catch (Exception exc)
            {                
                LogMessage("SetDeviceTime: " + exc.Message, exc);
                StartRealTimeReads();

                _lastError = LastError.SetDeviceTime;
                _lastErrorString = GetStringFromLastError();
                ErrorConnectingDevice(this, new DeviceConnErrorEventArgs(_idDevice, _name, _ip, DateTime.Now, _lastErrorString));
                return false;
            }
        }

        /// <summary>
        ///     Implements API.
        /// </summary>
        public override bool SetCompleteUserInfo(int enrollNumber, string name, int password, bool enabled, int privilege, uint RFIDCardnumber, int numberOfFingers, byte[] templates, int cardCustomID, byte[] faceTemplates)
        {
            // The raw face bytes in this overload are not forwarded; an empty DataTable is passed
            // instead, so no faces are enrolled, and 0xFF is used as the schedule group.
            return PerformSetUserInfo(enrollNumber, name, password, enabled, privilege, RFIDCardnumber.ToString(), numberOfFingers, templates, cardCustomID, 0xFF, new DataTable());
        }

        /// <summary>
        ///     Implements API.
        /// </summary>
        public override bool SetCompleteUserInfo(int enrollNumber, string name, int password, bool enabled, int privilege, uint RFIDCardnumber, int numberOfFingers, byte[] templates, int cardCustomID, int scheduleGroup, byte[] faceTemplates)
        {
            // Same as the overload above but passes the caller's schedule group; the card number
            // is turned into a string so PerformSetUserInfo can treat single and multiple cards
            // alike.
            return PerformSetUserInfo(enrollNumber, name, password, enabled, privilege, RFIDCardnumber.ToString(), numberOfFingers, templates, cardCustomID, scheduleGroup, new DataTable());
        }
        
        public override bool SetCompleteUserInfo(int enrollNumber, string name, int password, bool enabled, int privilege, string RFIDCardnumber, int numberOfFingers, byte[] templates, int cardCustomID, int scheduleGroup, DataTable dtFaces)
        {
            // The only overload that forwards face rows; RFIDCardnumber may hold several card
            // numbers separated by semicolons.
            return PerformSetUserInfo(enrollNumber, name, password, enabled, privilege, RFIDCardnumber, numberOfFingers, templates, cardCustomID, scheduleGroup, dtFaces);
        }


        /// <summary>
        /// Builds one user record in the layout the SDK expects and enrolls it, choosing the FaceEx
        /// or classic structure by the FaceEx flag. Card, fingerprint and face data are written
        /// into unmanaged buffers allocated here and freed right after the enroll call. The FaceEx
        /// branch returns false on a rejected enroll without raising the error event, while the
        /// classic branch throws into the shared catch, which records the error and raises
        /// ErrorConnectingDevice.
        /// </summary>
        private bool PerformSetUserInfo(int enrollNumber, string name, int password, bool enabled, int privilege, string RFIDCardnumber, int numberOfFingers, byte[] templates, 
            int cardCustomID, int scheduleGroup, DataTable dtFaces)
        {           
            try
            {
                // Monitoring is paused for the whole enrollment; every return path below,
                // including the catch, calls StartRealTimeReads again.
                StopRealTimeReads();

                if (FaceEx)
                {
                    // The pointer fields start at zero so the free section after the enroll call
                    // only releases buffers that were actually allocated here.
                    BS2UserFaceExBlob[] userFaceArray = Util.AllocateStructureArray<BS2UserFaceExBlob>(1);
                    userFaceArray[0].cardObjs = IntPtr.Zero;
                    userFaceArray[0].fingerObjs = IntPtr.Zero;
                    userFaceArray[0].faceObjs = IntPtr.Zero;
                    userFaceArray[0].user_photo_obj = IntPtr.Zero;
                    userFaceArray[0].faceExObjs = IntPtr.Zero;

                    // The enroll number is written as its decimal digits, zero-padded to the
                    // 32-byte ID field; for example 1234 becomes the bytes '1','2','3','4'
                    // followed by 28 zeros.
                    byte[] userIDAscii = System.Text.Encoding.UTF8.GetBytes(enrollNumber.ToString());
                    Array.Clear(userFaceArray[0].user.userID, 0, 32);
                    Array.Copy(userIDAscii, userFaceArray[0].user.userID, userIDAscii.Length);

                    Array.Clear(userFaceArray[0].name, 0, 32 * 6);

                    if (Convert.ToBoolean(deviceInfo.userNameSupported))
                    {
                        // Names longer than 192 characters are cut to 191 before encoding; the
                        // name field is otherwise left zeroed when the device does not report name
                        // support.
                        if (name.Length > 32 * 6)
                        {
                            name = name.Substring(0, 32 * 6 - 1);
                        }

                        byte[] userName = System.Text.Encoding.UTF8.GetBytes(name);
                        Array.Copy(userName, userFaceArray[0].name, userName.Length);
                    }

                    // The user is made valid from one day before now until ten years from now, so
                    // a freshly enrolled user is never outside its validity window.
                    userFaceArray[0].setting.startTime = Convert.ToUInt32(Util.ConvertToUnixTimestamp(System.DateTime.Now.AddDays(-1)));
                    userFaceArray[0].setting.endTime = Convert.ToUInt32(Util.ConvertToUnixTimestamp(System.DateTime.Now.AddYears(10)));

                    Array.Clear(userFaceArray[0].pin, 0, 32);
                    if (Convert.ToBoolean(deviceInfo.pinSupported))
                    {
                        string pin = password.ToString();

                        // The PIN is the decimal text of the password; an int produces at most 11
                        // characters, so this length check is met for any password value.
                        if (32 >= pin.Length)
                        {
                            IntPtr pinPtr = Marshal.StringToHGlobalAnsi(pin);
                            IntPtr pinHash = Marshal.AllocHGlobal(32);
                            // The SDK turns the PIN text into a 32-byte value written into
                            // pinHash; it is copied into the user only on success, otherwise the
                            // pin field stays zeroed.
                            BS2ErrorCode pinResult = (BS2ErrorCode)API.BS2_MakePinCode(_sdkContext, pinPtr, pinHash);
                            if (BS2ErrorCode.BS_SDK_SUCCESS == pinResult)
                            {
                                Marshal.Copy(pinHash, userFaceArray[0].pin, 0, 32);
                            }

                            //Free resources
                            Marshal.FreeHGlobal(pinPtr);
                            // Both unmanaged buffers are freed whether or not the SDK call
                            // succeeded.
                            Marshal.FreeHGlobal(pinHash);
                        }                        
                    }

                    // All authentication modes start at 255; cardAuthMode is overwritten below
                    // when the user has cards, and fingerAuthMode when it has fingerprints.
                    userFaceArray[0].setting.fingerAuthMode = 255;
                    userFaceArray[0].setting.cardAuthMode = 255;
                    userFaceArray[0].setting.idAuthMode = 255;
                    userFaceArray[0].settingEx.faceAuthMode = 255;
                    userFaceArray[0].settingEx.fingerprintAuthMode = 255;
                    userFaceArray[0].settingEx.cardAuthMode = 255;
                    userFaceArray[0].settingEx.idAuthMode = 255;
                    userFaceArray[0].setting.securityLevel = Convert.ToByte(3);                   
                    Array.Clear(userFaceArray[0].accessGroupId, 0, 16);
                    userFaceArray[0].user.authGroupID = 0;
                    userFaceArray[0].user.flag = 0;
                    userFaceArray[0].user.numCards = 0;
                    userFaceArray[0].user.numFingers = 0;
                    userFaceArray[0].user.numFaces = 0;

                    LogMessage(Convert.ToBoolean(deviceInfo.cardSupported) ? "Device card supported" : "Device card NOT supported");

                    // Split always yields at least one element, even for an empty string, which is
                    // why the empty and "0" cases are tested separately below.
                    string[] arrayRFIDs = RFIDCardnumber.Split(';');

                    // A card count is set only when the device supports cards and the text is
                    // neither "0" nor empty; for example "111;222" gives two cards.
                    if (Convert.ToBoolean(deviceInfo.cardSupported) && RFIDCardnumber != "0" && RFIDCardnumber != "" && arrayRFIDs.Length > 0)
                    {
                        userFaceArray[0].user.numCards = Convert.ToByte(arrayRFIDs.Length);
                    }
                    else
                    {
                        userFaceArray[0].user.numCards = Convert.ToByte(0);
                    }

                    if (Convert.ToBoolean(deviceInfo.fingerSupported))
                    {
                        userFaceArray[0].user.numFingers = 0;
                    }
                    else
                    {
                        userFaceArray[0].user.numFingers = 0;
                    }

                    // Faces are allowed if either the basic face flag or the tested bit of
                    // deviceInfoEx.supported is set; the count starts as the number of face rows
                    // and may be reduced further down.
                    if (Convert.ToBoolean(deviceInfo.faceSupported) || Convert.ToBoolean(deviceInfoEx.supported & 16u))
                    {
                        userFaceArray[0].user.numFaces = Convert.ToByte(dtFaces.Rows.Count);
                    }
                    else
                    {
                        userFaceArray[0].user.numFaces = 0;
                    }
                    if (userFaceArray[0].user.numCards > 0)
                    {
                        // With at least one card the card mode changes from 255 to 2, and the
                        // buffer is sized from the marshalled BS2CSNCard size times the card
                        // count.
                        userFaceArray[0].setting.cardAuthMode = Convert.ToByte(2);
                        userFaceArray[0].cardObjs =
                            Marshal.AllocHGlobal(Marshal.SizeOf(typeof(BS2CSNCard)) * userFaceArray[0].user.numCards);
                        IntPtr cardPtr = userFaceArray[0].cardObjs;

                        for (int i = 0; i < arrayRFIDs.Length; i++)
                        {
                            // long.Parse throws on a non-numeric entry such as "12a"; the
                            // exception reaches the outer catch, so the enrollment fails and the
                            // card buffer allocated above is not freed there.
                            long enrolledNumber = long.Parse(arrayRFIDs[i]);
                            String hex = enrolledNumber.ToString("X");

                            // Left-padding the hex text to 64 digits yields exactly 32 bytes with
                            // the number at the end; 12345 becomes hex 3039, so the last two bytes
                            // are 0x30 and 0x39 and the first 30 are zero.
                            while (hex.Length < 64)
                                hex = "0" + hex;

                            int len = hex.Length;
                            byte[] bytes = new byte[len / 2];

                            for (int ii = 0; ii < len; ii += 2)
                                bytes[ii / 2] = Convert.ToByte(hex.Substring(ii, 2), 16);

                            // Each card is written as a type byte of 42, a size byte holding 32,
                            // then the 32 data bytes, so the write pointer moves 34 bytes per
                            // card.
                            byte csnCardType = Convert.ToByte(42);
                            byte csnCardSize = Convert.ToByte(bytes.Length);

                            Marshal.WriteByte(cardPtr, csnCardType);
                            cardPtr += 1;
                            Marshal.WriteByte(cardPtr, csnCardSize);
                            cardPtr += 1;
                            // The full 32 bytes are copied every time; the padding above
                            // guarantees the array has that length.
                            Marshal.Copy(bytes, 0, cardPtr, 32);
                            cardPtr += 32;
                        }
                    }
                    else
                    {
                        userFaceArray[0].cardObjs = IntPtr.Zero;
                    }

                    // fingerprint
                    if (userFaceArray[0].user.numFingers > 0)
                    {
                        userFaceArray[0].setting.fingerAuthMode = Convert.ToByte(0);
                        userFaceArray[0].fingerObjs =
                            Marshal.AllocHGlobal(Marshal.SizeOf(typeof(BS2Fingerprint)) * userFaceArray[0].user.numFingers);
                        IntPtr fingerPtr = userFaceArray[0].fingerObjs;

                        for (int i = 0; i < userFaceArray[0].user.numFingers; ++i)
                        {
                            byte index = Convert.ToByte(i);
                            byte flag = Convert.ToByte(0);
                            Marshal.WriteByte(fingerPtr, index);
                            fingerPtr += 1;
                            Marshal.WriteByte(fingerPtr, flag);
                            fingerPtr += 3;
                            Marshal.Copy(templates, i * 768, fingerPtr, 768);
                            fingerPtr += 768;
                        }
                    }
                    else
                    {
                        userFaceArray[0].fingerObjs = IntPtr.Zero;
                    }

                    // faces
                    if (userFaceArray[0].user.numFaces > 0)
                    {
                        // Each face row is first written as a jpg file in the working directory,
                        // named device-enroll-index, and then loaded back through Util.LoadBinary
                        // to get an unmanaged copy of its bytes.
                        for (int idxFace = 0; idxFace < dtFaces.Rows.Count; ++idxFace)
                        {
                            var bytesFaceTemplateOriginal = (byte[])dtFaces.Rows[idxFace]["templateBytes"];
                            var pathOfImage = string.Format("{0}-{1}-{2}.jpg", _idDevice, enrollNumber, idxFace);
                            File.WriteAllBytes(pathOfImage, bytesFaceTemplateOriginal);

                            // A file that cannot be found after writing, or one that loads with
                            // size zero, is skipped with a console message and the loop moves to
                            // the next row.
                            if (!File.Exists(pathOfImage))
                            {
                                Console.WriteLine("Invalid file path");

                            }
                            else
                            {
                                IntPtr pFile = IntPtr.Zero;
                                uint fileSize = 0;
                                if (Util.LoadBinary(pathOfImage, out pFile, out fileSize))
                                {

                                    if (fileSize == 0)
                                    {
                                        Console.WriteLine("Empty image file");
                                    }
                                    else
                                    {
                                        // The storage holds a BS2FaceExUnwarped header followed
                                        // directly by the raw image bytes, so its size is the
                                        // header size plus fileSize.
                                        var faceExUnwarpedSize = Marshal.SizeOf(typeof(BS2FaceExUnwarped));
                                        var faceStorageSize = faceExUnwarpedSize + (int)fileSize;
                                        // Each loaded row frees the buffer of the row before and
                                        // numFaces is set to 1, so a single face, from the last
                                        // row that loaded, is what reaches the device.
                                        if (userFaceArray[0].faceExObjs != IntPtr.Zero)
                                            Marshal.FreeHGlobal(userFaceArray[0].faceExObjs);
                                        userFaceArray[0].faceExObjs = Marshal.AllocHGlobal(faceStorageSize);
                                        IntPtr faceStoragePtr = userFaceArray[0].faceExObjs;

                                        BS2FaceExUnwarped faceUnwarped = Util.AllocateStructure<BS2FaceExUnwarped>();
                                        faceUnwarped.flag = Convert.ToByte(BS2FaceExFlag.NONE);
                                        faceUnwarped.imageLen = fileSize;
                                        Marshal.StructureToPtr(faceUnwarped, faceStoragePtr, false);
                                        faceStoragePtr += faceExUnwarpedSize;
                                        Util.CopyMemory(faceStoragePtr, pFile, fileSize);

                                        userFaceArray[0].user.numFaces = 1;
                                    }
                                    // The unmanaged copy returned by LoadBinary is freed once its
                                    // bytes are in the face buffer.
                                    Marshal.FreeHGlobal(pFile);
                                }
                            }
                        }
                    }
                    else
                    {
                        userFaceArray[0].faceObjs = IntPtr.Zero;
                    }

                    Array.Clear(userFaceArray[0].accessGroupId, 0, 16);

                    // The enroll call receives the blob array with a count of 1; the card, finger
                    // and face buffers it points to are freed right after, before the result is
                    // even checked.
                    BS2ErrorCode result = (BS2ErrorCode)API.BS2_EnrollUserFaceEx(_sdkContext, deviceID, userFaceArray, 1, 1);

                    //free objects
                    if (userFaceArray[0].cardObjs != IntPtr.Zero)
                        Marshal.FreeHGlobal(userFaceArray[0].cardObjs);

                    if (userFaceArray[0].fingerObjs != IntPtr.Zero)
                        Marshal.FreeHGlobal(userFaceArray[0].fingerObjs);

                    if (userFaceArray[0].faceObjs != IntPtr.Zero)
                        Marshal.FreeHGlobal(userFaceArray[0].faceObjs);

                    if (userFaceArray[0].faceExObjs != IntPtr.Zero)
                        Marshal.FreeHGlobal(userFaceArray[0].faceExObjs);

                    // A rejected FaceEx enrollment restarts monitoring and returns false directly,
                    // so _lastError is not updated and no error event is raised on this path.
                    if (result != BS2ErrorCode.BS_SDK_SUCCESS)
                    {
                        LogMessage("result API.BS2_EnrolUser : " + result);
                        StartRealTimeReads();
                        return false;
                    }
                }
                else
                {
                    // The classic path fills a separate BS2User and copies it into the blob later,
                    // so counts set on user before that copy also size the buffers below.
                    BS2User user = Util.AllocateStructure<BS2User>();
                    BS2UserBlob[] userArray = Util.AllocateStructureArray<BS2UserBlob>(1);

                    Array.Clear(user.userID, 0, 32);
                    var userID = enrollNumber.ToString();
                    var userIDAscii = System.Text.Encoding.UTF8.GetBytes(userID);
                    // The ID is copied as decimal UTF-8 digits into the zeroed 32-byte field,
                    // matching the FaceEx path.
                    Array.Copy(userIDAscii, 0, user.userID, 0, userIDAscii.Length);

                    user.formatVersion = Convert.ToByte(0);
                    user.flag = Convert.ToByte(0);
                    user.version = Convert.ToUInt16(0);
                    user.authGroupID = Convert.ToUInt32(0);
                    user.faceChecksum = Convert.ToUInt32(0);

                    LogMessage(Convert.ToBoolean(deviceInfo.cardSupported) ? "Device card supported" : "Device card NOT supported");

                    string[] arrayRFIDs = RFIDCardnumber.Split(';');

                    // Unlike the FaceEx path, this count does not check deviceInfo.cardSupported;
                    // any non-empty value other than "0" is sent as cards.
                    if (RFIDCardnumber != "0" && RFIDCardnumber != "" && arrayRFIDs.Length > 0)
                    {
                        user.numCards = Convert.ToByte(arrayRFIDs.Length);
                    }
                    else
                    {
                        user.numCards = Convert.ToByte(0);
                    }


                    // The finger count comes from the caller only when the device supports
                    // fingerprints; templates must then hold numberOfFingers times 768 bytes or
                    // the copy below throws.
                    if (Convert.ToBoolean(deviceInfo.fingerSupported))
                    {
                        user.numFingers = Convert.ToByte(numberOfFingers);
                    }
                    else
                    {
                        user.numFingers = 0;
                    }

                    if (Convert.ToBoolean(deviceInfo.faceSupported))
                    {
                        user.numFaces = Convert.ToByte(dtFaces.Rows.Count);
                    }
                    else
                    {
                        user.numFaces = 0;
                    }

                    // BS2User is a struct, so the blob receives a copy; later changes to
                    // userArray[0].user, such as dropping invalid cards, do not change the local
                    // user value.
                    userArray[0].user = user;
                    // Same validity window as the FaceEx path: from yesterday until ten years
                    // ahead.
                    userArray[0].setting.startTime = Convert.ToUInt32(Util.ConvertToUnixTimestamp(System.DateTime.Now.AddDays(-1)));
                    userArray[0].setting.endTime = Convert.ToUInt32(Util.ConvertToUnixTimestamp(System.DateTime.Now.AddYears(10)));
                    userArray[0].setting.fingerAuthMode = Convert.ToByte(255);
                    userArray[0].setting.cardAuthMode = Convert.ToByte(255);
                    userArray[0].setting.idAuthMode = Convert.ToByte(254);
                    userArray[0].setting.securityLevel = Convert.ToByte(3);

                    Array.Clear(userArray[0].name, 0, 32 * 6);
                    if (Convert.ToBoolean(deviceInfo.userNameSupported))
                    {
                        var userName = System.Text.Encoding.UTF8.GetBytes(name);
                        Array.Copy(userName, 0, userArray[0].name, 0, userName.Length);
                    }

                    userArray[0].photo.size = 0;
                    Array.Clear(userArray[0].photo.data, 0, 16384);

                    Array.Clear(userArray[0].pin, 0, 32);
                    // Here the PIN is hashed without a length check; failure of BS2_MakePinCode
                    // leaves the pin field zeroed.
                    if (Convert.ToBoolean(deviceInfo.pinSupported))
                    {
                        IntPtr pinPtr = Marshal.StringToHGlobalAnsi(password.ToString());
                        IntPtr pinHash = Marshal.AllocHGlobal(32);
                        if (BS2ErrorCode.BS_SDK_SUCCESS == (BS2ErrorCode)API.BS2_MakePinCode(_sdkContext, pinPtr, pinHash))
                            Marshal.Copy(pinHash, userArray[0].pin, 0, 32);
                        Marshal.FreeHGlobal(pinPtr);
                        Marshal.FreeHGlobal(pinHash);
                    }

                    // cards
                    if (user.numCards > 0)
                    {
                        // The card buffer is sized from user.numCards, the count before any
                        // invalid entries are dropped.
                        userArray[0].setting.cardAuthMode = Convert.ToByte(2);
                        userArray[0].cardObjs =
                            Marshal.AllocHGlobal(Marshal.SizeOf(typeof(BS2CSNCard)) * user.numCards);
                        IntPtr cardPtr = userArray[0].cardObjs;

                        foreach (string rfid in arrayRFIDs)
                        {
                            // Invalid entries are logged and skipped; the blob's card count drops
                            // by one and the pointer does not move, so the valid cards stay packed
                            // at the start of the buffer.
                            if (!long.TryParse(rfid.Trim(), out long enrolledNumber))
                            {
                                LogMessage($"RFID inválido: '{rfid}'");
                                userArray[0].user.numCards -= 1;
                                continue;
                            }

                            // Same conversion as the FaceEx path: the number in hex, left-padded
                            // to 64 digits, gives 32 bytes with the value right-aligned.
                            string hex = enrolledNumber.ToString("X");
                            while (hex.Length < 64)
                                hex = "0" + hex;

                            int len = hex.Length;
                            byte[] bytes = new byte[len / 2];
                            for (int ii = 0; ii < len; ii += 2)
                                bytes[ii / 2] = Convert.ToByte(hex.Substring(ii, 2), 16);

                            byte csnCardType = Convert.ToByte(42);
                            byte csnCardSize = Convert.ToByte(bytes.Length);

                            // Each card entry is a type byte, a size byte and 32 data bytes, 34
                            // bytes in all.
                            Marshal.WriteByte(cardPtr, csnCardType);
                            cardPtr += 1;
                            Marshal.WriteByte(cardPtr, csnCardSize);
                            cardPtr += 1;
                            Marshal.Copy(bytes, 0, cardPtr, 32);
                            cardPtr += 32;
                        }
                    }
                    else
                    {
                        userArray[0].cardObjs = IntPtr.Zero;
                    }

                     // fingerprint
                    if (user.numFingers > 0)
                    {
                        // Having fingerprints switches fingerAuthMode from 255 to 0.
                        userArray[0].setting.fingerAuthMode = Convert.ToByte(0);
                        userArray[0].fingerObjs =
                            Marshal.AllocHGlobal(Marshal.SizeOf(typeof(BS2Fingerprint)) * user.numFingers);
                        // Each finger entry is written as an index byte, a flag byte, two skipped
                        // bytes, then 768 template bytes taken from templates at offset i times
                        // 768; the second finger reads bytes 768 to 1535.
                        IntPtr fingerPtr = userArray[0].fingerObjs;
                        for (int i = 0; i < user.numFingers; ++i)
                        {
                            byte index = Convert.ToByte(i);
                            byte flag = Convert.ToByte(0);
                            Marshal.WriteByte(fingerPtr, index);
                            fingerPtr += 1;
                            Marshal.WriteByte(fingerPtr, flag);
                            fingerPtr += 3;
                            Marshal.Copy(templates, i * 768, fingerPtr, 768);
                            fingerPtr += 768;
                        }
                    }
                    else
                    {
                        userArray[0].fingerObjs = IntPtr.Zero;
                    }

                    //count the faces that have both image and template data
                    int numOfTemplate = 0;
                    // Only rows where both imageData and templateBytes are non-null byte arrays
                    // count; a row with DBNull or another type in either column is left out.
                    for(int i = 0; i < dtFaces.Rows.Count; ++i)
                    {
                        if(dtFaces.Rows[i]["imageData"] != DBNull.Value && dtFaces.Rows[i]["templateBytes"] != DBNull.Value)
                        {
                            byte[] byteFaceAll = (dtFaces.Rows[i]["imageData"] as byte[]);
                            byte[] byteFaceTemplate = (dtFaces.Rows[i]["templateBytes"] as byte[]);
                            if (byteFaceAll != null && byteFaceTemplate != null)
                            {
                                numOfTemplate += 1;
                            }
                        }
                    }

                    // The face count is capped by the usable rows; for example three face rows
                    // with one missing its template give min(3, 2) = 2.
                    userArray[0].user.numFaces = Math.Min(userArray[0].user.numFaces, Convert.ToByte(numOfTemplate));

                    // faces
                    if (numOfTemplate > 0)
                    {
                        // The face buffer is sized for the usable rows only, and the loop below
                        // writes exactly those rows in table order.
                        userArray[0].faceObjs = Marshal.AllocHGlobal(Marshal.SizeOf(typeof(BS2Face)) * numOfTemplate);
                        IntPtr facePtr = userArray[0].faceObjs;

                        for (int i = 0; i < dtFaces.Rows.Count; ++i)
                        {
                            if (dtFaces.Rows[i]["imageData"] != DBNull.Value && dtFaces.Rows[i]["templateBytes"] != DBNull.Value)
                            {
                                byte[] byteFaceAll = (dtFaces.Rows[i]["imageData"] as byte[]);
                                byte[] byteFaceTemplate = (dtFaces.Rows[i]["templateBytes"] as byte[]);
                                if (byteFaceAll != null && byteFaceTemplate != null)
                                {
                                    // index, numOfTemplate, flag and imageLen must be present in
                                    // each usable row; Convert.ToByte and Convert.ToUInt16 throw
                                    // if a value is out of range, which fails the enrollment
                                    // through the catch.
                                    byte index = Convert.ToByte(dtFaces.Rows[i]["index"]);
                                    byte numOfTemplateClass = Convert.ToByte(dtFaces.Rows[i]["numOfTemplate"]);
                                    byte flag = Convert.ToByte(dtFaces.Rows[i]["flag"]);
                                    UInt16 imageLength = Convert.ToUInt16(dtFaces.Rows[i]["imageLen"]);

                                    // Each face entry is laid out as index, template count, flag,
                                    // one skipped byte, a 16-bit image length, two skipped bytes,
                                    // 16384 image bytes and 90240 template bytes; the source
                                    // arrays must be at least that long or Marshal.Copy throws.
                                    Marshal.WriteByte(facePtr, index);
                                    facePtr += 1;
                                    Marshal.WriteByte(facePtr, numOfTemplateClass);
                                    facePtr += 1;
                                    Marshal.WriteByte(facePtr, flag);
                                    facePtr += 2;
                                    Marshal.WriteInt16(facePtr, (Int16)imageLength);
                                    facePtr += 4;
                                    Marshal.Copy(byteFaceAll, 0, facePtr, 16384);
                                    facePtr += 16384;
                                    Marshal.Copy(byteFaceTemplate, 0, facePtr, 90240);
                                    facePtr += 90240;
                                }
                            }

                        }
                    }
                    else
                    {
                        userArray[0].faceObjs = IntPtr.Zero;
                    }

                    Array.Clear(userArray[0].accessGroupId, 0, 16);
                    // The blob array with count 1 is sent; the three buffers are released right
                    // after, before the result is examined.
                    BS2ErrorCode result = (BS2ErrorCode)API.BS2_EnrolUser(_sdkContext, deviceID, userArray, 1, 1);

                    //free objects
                    if (userArray[0].cardObjs != IntPtr.Zero)
                        Marshal.FreeHGlobal(userArray[0].cardObjs);

                    if (userArray[0].fingerObjs != IntPtr.Zero)
                        Marshal.FreeHGlobal(userArray[0].fingerObjs);

                    if (userArray[0].faceObjs != IntPtr.Zero)
                        Marshal.FreeHGlobal(userArray[0].faceObjs);

                    // The classic path throws on a rejected enroll so the catch records the error
                    // and raises ErrorConnectingDevice.
                    if (result != BS2ErrorCode.BS_SDK_SUCCESS)
                    {
                        LogMessage("result API.BS2_EnrolUser : " + result);
                        throw new Exception();
                    }

                    // After a successful enroll, the user's operator level is set in a second call
                    // that uses the same 32-byte ID.
                    BS2AuthOperatorLevel adminLevel = new BS2AuthOperatorLevel
                    {
                        userID = new byte[32]
                    };
                    Array.Clear(adminLevel.userID, 0, 32);
                    Array.Copy(System.Text.Encoding.UTF8.GetBytes(userID), adminLevel.userID, userID.Length);
                    // Privilege values 1, 2, 3 and 14 map to level 1; any other value, such as 0
                    // or 4, maps to level 0.
                    if (privilege == 1 || privilege == 2 || privilege == 3 || privilege == 14)
                        adminLevel.level = 1; // admin
                    else
                        adminLevel.level = 0; // RM_NONE
                    
                    // The struct is marshalled into unmanaged memory because the SDK call takes a
                    // pointer and a count; the memory is freed as soon as the call returns.
                    var tmp = Marshal.AllocHGlobal(Marshal.SizeOf(typeof(BS2AuthOperatorLevel)));
                    Marshal.StructureToPtr(adminLevel, tmp, false);
                    BS2ErrorCode setAdminResult = (BS2ErrorCode)API.BS2_SetAuthOperatorLevelEx(_sdkContext, deviceID, tmp, 1);
                    Marshal.FreeHGlobal(tmp);
                    // A failed operator-level update is only logged; the user stays enrolled and
                    // the method still returns true.
                    if (setAdminResult != BS2ErrorCode.BS_SDK_SUCCESS)
                    {
                        LogMessage($"Erro ao definir nível de operador: {setAdminResult}");
                    }
                }

                // Reached after either branch succeeds; monitoring resumes before returning true.
                StartRealTimeReads();
                return true;
            }
            catch (Exception exc)
            {                
                // Any exception, including the one thrown on a rejected classic enroll, restarts
                // monitoring, records LastError.SetUserInfo and raises the error event.
                LogMessage("PerfomSetUserInfo: " + exc.Message, exc);                
                StartRealTimeReads();
                
                _lastError = LastError.SetUserInfo;
                _lastErrorString = GetStringFromLastError();
                ErrorConnectingDevice(this, new DeviceConnErrorEventArgs(_idDevice, _name, _ip, DateTime.Now, _lastErrorString));
                return false;
            }
        }

        /// <summary>
        ///     Implements API.
        /// </summary>
        public override DataTable GetUserInfo(int dwEnrollNumber)
        {            
            try
            {
                // ReadUser downloads the full user list through BuildAllUserInfoTable, which
                // pauses and restarts monitoring itself, so the StartRealTimeReads here normally
                // finds monitoring already running and does nothing.
                StopRealTimeReads();
                DataTable user = ReadUser((uint)dwEnrollNumber);
                StartRealTimeReads();
                return user;
            }
            catch (Exception exc)
            {                
                // ReadUser throws when BuildAllUserInfoTable returns null, so a failed list read
                // ends here and the method returns null.
                LogMessage("GetUserInfo: " + exc.Message, exc);
                StartRealTimeReads();
                _lastError = LastError.GetUserInfo;
                _lastErrorString = GetStringFromLastError();
                ErrorConnectingDevice(this, new DeviceConnErrorEventArgs(_idDevice, _name, _ip, DateTime.Now, _lastErrorString));
                return null;
            }
        }

        /// <summary>
        /// Construct the datatable
        /// </summary>
        /// <param name="getFingerPrints">Means if is to get fingerprints or not</param>
        /// <param name="getFaces">Means if is to get faces or not</param>
        private DataTable BuildAllUserInfoTable(bool getFingerPrints, bool getFaces)
        {            
            // Downloads every user on the device and flattens each one into a row of the user
            // information table, with nested finger and face tables. The user ID list is read
            // once, then paged through in chunks of USER_PAGE_SIZE. The getFingerPrints and
            // getFaces arguments are not consulted; templates are read for every user.
            try
            {
                StopRealTimeReads();

                DataTable tableAllInfo = AccessUtils.AccessUtils.GenerateUserInformationTable();
                DataTable tableFingerInformation = new DataTable();
                DataTable tableFacesInformation = new DataTable();

                IntPtr UserPtr = IntPtr.Zero;
                UInt32 userCount = 0;
                
                API.IsAcceptableUserID checkUserPtr = null;

                // The SDK returns a buffer of user IDs and their count; passing a null filter
                // delegate asks for all users, and the buffer must be released with
                // BS2_ReleaseObject after use.
                BS2ErrorCode result = (BS2ErrorCode)API.BS2_GetUserList(_sdkContext, deviceID, out UserPtr, out userCount, checkUserPtr);
                if (result == BS2ErrorCode.BS_SDK_SUCCESS)
                {
                    if (userCount != 0)
                    {
                        IntPtr userIdPtr = UserPtr;
                        // The classic blob array is always USER_PAGE_SIZE long and reused for
                        // every page; in FaceEx mode it also serves as scratch space for the
                        // fields read further down.
                        BS2UserBlob[] userBlob = new BS2UserBlob[USER_PAGE_SIZE];

                        Console.WriteLine("Number of users : ({0}).", userCount);
                        UInt32 numRead = 0;
                        while (numRead < userCount)
                        {
                            // Each page asks for what is left, capped at 1024; with 1500 users the
                            // pages are 1024 and 476.
                            UInt32 queryCount = userCount - numRead;
                            if (queryCount > USER_PAGE_SIZE)
                                queryCount = USER_PAGE_SIZE;

                            // A fresh FaceEx blob array of the page size is made for each page,
                            // even when FaceEx is off.
                            BS2UserFaceExBlob[] userFaceExBlob = new BS2UserFaceExBlob[queryCount];

                            if(FaceEx)
                                result = (BS2ErrorCode)API.BS2_GetUserDatasFaceEx(_sdkContext, deviceID, userIdPtr, queryCount, userFaceExBlob, 0xFFFF);
                            else
                                result = (BS2ErrorCode)API.BS2_GetUserDatas(_sdkContext, deviceID, userIdPtr, queryCount, userBlob, 0xFFFF);

                            if (result == BS2ErrorCode.BS_SDK_SUCCESS)
                            {
                                for (uint i = 0; i < queryCount; i++)
                                {
                                    string userID = "";
                                    string userName = "";
                                    // In FaceEx mode the user, card pointer and pin are copied
                                    // into the classic blob so the password and card code below
                                    // can read from userBlob in both modes.
                                    if(FaceEx)
                                    {
                                        userID = System.Text.Encoding.ASCII.GetString(userFaceExBlob[i].user.userID).TrimEnd('\0');
                                        userName = System.Text.Encoding.ASCII.GetString(userFaceExBlob[i].name).TrimEnd('\0');
                                        tableFingerInformation = GetUserExTemplates(userFaceExBlob[i], userFaceExBlob[i].user.numFingers);
                                        tableFacesInformation = GetFacesExTemplates(userFaceExBlob[i], userFaceExBlob[i].user.numFaces);
                                        userBlob[i].user = userFaceExBlob[i].user;
                                        userBlob[i].cardObjs = userFaceExBlob[i].cardObjs;
                                        userBlob[i].pin = userFaceExBlob[i].pin;
                                    }
                                    else
                                    {
                                        userID = System.Text.Encoding.ASCII.GetString(userBlob[i].user.userID).TrimEnd('\0');
                                        userName = System.Text.Encoding.ASCII.GetString(userBlob[i].name).TrimEnd('\0');
                                        tableFingerInformation = GetUserTemplates(userBlob[i], userBlob[i].user.numFingers);
                                        tableFacesInformation = GetFacesTemplates(userBlob[i], userBlob[i].user.numFaces);
                                    }
                                                                        
                                    int privilege = 0;
                                    int group = 1;
                                    try
                                    {
                                        group = 1;
                                    }
                                    catch { group = 1; }
                                    // The pin bytes are decoded as ASCII and all NUL characters
                                    // are removed, so the password column holds whatever text
                                    // those bytes form.
                                    string password = userBlob[i].pin != null ? 
                                        System.Text.Encoding.ASCII.GetString(userBlob[i].pin).TrimEnd('\0') : "";
                                    password = password.Replace("\0", string.Empty);
                                    string enrolledNumber = "";
                                    try
                                    {                                       
                                        // Cards are read from the SDK buffer at the marshalled
                                        // BS2CSNCard stride; each card's 32 data bytes become hex
                                        // text, which is parsed as a long.
                                        if (userBlob[i].user.numCards > 0)
                                        {
                                            int perCardSize = Marshal.SizeOf(typeof(BS2CSNCard));
                                            Type ptrCardType = typeof(BS2CSNCard);
                                            IntPtr ptr = userBlob[i].cardObjs;
                                            for (byte j = 0; j < userBlob[i].user.numCards; j++)
                                            {                                                                                                
                                                BS2CSNCard card = (BS2CSNCard)Marshal.PtrToStructure(ptr, ptrCardType);
                                                string numberInHex = BitConverter.ToString(card.data).Replace("-", "");
                                                // enrolledNumber is overwritten on each pass, so a
                                                // user with several cards ends up with only the last
                                                // card's number in the row.
                                                enrolledNumber = long.Parse(numberInHex, NumberStyles.HexNumber).ToString();
                                                ptr =  ptr + perCardSize;
                                            }
                                            LogMessage("userId: " + userID + ", card: " + enrolledNumber);
                                        }
                                    }
                                    catch (Exception exc) { LogMessage("userId: " + userID + ", card: " + exc.Message, exc); enrolledNumber = ""; }

                                    // Each row carries privilege 0, enabled true, has-fingerprint
                                    // true and group 1, no matter what the device holds; only ID,
                                    // name, password, card and the template tables come from the
                                    // device.
                                    tableAllInfo.Rows.Add
                                        (
                                            new object[] 
                                            {                                                
                                                userID,                                     //userID
                                                userName,                                   //userName
                                                password,                                   //password
                                                privilege,                                  //privilege
                                                true,                                       //Enable
                                                enrolledNumber,                             //card
                                                tableFingerInformation.Copy(),              //table fingers
                                                true,                                       //has fingerprint
                                                group,                                      //group
                                                tableFacesInformation,                       //table faces
                                                new DataTable()
                                            }
                                        );
                                }

                                // The ID buffer holds 32 bytes per user, so after a page of 1024
                                // the pointer moves 32768 bytes to the first ID of the next page.
                                numRead += queryCount;
                                userIdPtr = userIdPtr + ((int)queryCount * 32);
                            }
                            else
                            {
                                // A failed page stops the loop; the users read so far are still
                                // returned.
                                Console.WriteLine("Got error({0}).", result);
                                break;
                            }
                        }

                        // The ID buffer is released once after all pages, and only when the list
                        // had at least one user.
                        API.BS2_ReleaseObject(UserPtr);
                    }
                }
                else
                {
                    // A failed list read throws into the catch, which returns null instead of an
                    // empty table.
                    LogMessage("Got error." + result);
                    throw new Exception();
                }

                StartRealTimeReads();
                return tableAllInfo;
            }
            catch (Exception exc)
            {                
                LogMessage("BuildAllUserInfoTable: " + exc.Message, exc);
                StartRealTimeReads();
                _lastError = LastError.GetAllUserInfo;
                _lastErrorString = GetStringFromLastError();
                ErrorConnectingDevice(this, new DeviceConnErrorEventArgs(_idDevice, _name, _ip, DateTime.Now, _lastErrorString));
                return null;
            }
        }

        /// <summary>
        ///     Implements API.
        /// </summary>
        public override DataTable GetAllUserInfo()
        {
            // Requests fingerprints and faces, though BuildAllUserInfoTable reads both in any
            // case.
            return BuildAllUserInfoTable(true, true);
        }

        /// <summary>
        /// Turns the fingerprint entries of a classic blob into finger table rows, stepping through
        /// fingerObjs at the marshalled BS2Fingerprint size.
        /// </summary>
        private DataTable GetUserTemplates(BS2UserBlob userBlob, ushort numberOfFingers)
        {
            DataTable tableInformation = AccessUtils.AccessUtils.GenerateFingerTable();
            try
            {
                if (numberOfFingers > 0)
                {
                    int perFingerSize = Marshal.SizeOf(typeof(BS2Fingerprint));
                    Type ptrFingerType = typeof(BS2Fingerprint);
                    IntPtr ptr = userBlob.fingerObjs;
                    int finger = 0;
                    // The parameter only gates the loop; the loop count comes from the blob's own
                    // numFingers.
                    for (byte j = 0; j < userBlob.user.numFingers; j++)
                    {
                        BS2Fingerprint fingerStruct = (BS2Fingerprint)Marshal.PtrToStructure(ptr, ptrFingerType);

                        // The row index counts up from 0 in buffer order, and the length column is
                        // the full template array length rather than a stored size.
                        tableInformation.Rows.Add
                        (
                            new object[] 
                            {
                                finger,
                                string.Empty,
                                fingerStruct.data.Length,
                                fingerStruct.data
                            }
                        );

                        finger++;
                        ptr = ptr + perFingerSize;
                    }
                }

                return tableInformation;
            }
            catch (Exception exc)
            {
                // A read failure is logged and the rows collected so far are returned instead of
                // throwing.
                LogMessage("GetUserTemplates: " + exc.Message, exc);
                return tableInformation;
            }
        }

        /// <summary>
        /// Same as GetUserTemplates but for the FaceEx blob layout; both read the same
        /// BS2Fingerprint entries.
        /// </summary>
        private DataTable GetUserExTemplates(BS2UserFaceExBlob userBlob, ushort numberOfFingers)
        {
            DataTable tableInformation = AccessUtils.AccessUtils.GenerateFingerTable();
            try
            {
                if (numberOfFingers > 0)
                {
                    int perFingerSize = Marshal.SizeOf(typeof(BS2Fingerprint));
                    Type ptrFingerType = typeof(BS2Fingerprint);
                    IntPtr ptr = userBlob.fingerObjs;
                    int finger = 0;
                    for (byte j = 0; j < userBlob.user.numFingers; j++)
                    {
                        BS2Fingerprint fingerStruct = (BS2Fingerprint)Marshal.PtrToStructure(ptr, ptrFingerType);

                        tableInformation.Rows.Add
                        (
                            new object[] 
                            {
                                finger,
                                string.Empty,
                                fingerStruct.data.Length,
                                fingerStruct.data
                            }
                        );

                        finger++;
                        ptr = ptr + perFingerSize;
                    }
                }

                return tableInformation;
            }
            catch (Exception exc)
            {
                LogMessage("GetUserExTemplates: " + exc.Message, exc);
                return tableInformation;
            }
        }
        /// <summary>
        /// Turns the face entries of a classic blob into face table rows; nothing is read when the
        /// count is zero or faceObjs is null.
        /// </summary>
        private DataTable GetFacesTemplates(BS2UserBlob userBlob, ushort numberOfFaces)
        {
            DataTable tableInformation = AccessUtils.AccessUtils.GenerateFacesTable();
            try
            {
                if (numberOfFaces > 0 && userBlob.faceObjs != IntPtr.Zero)
                {
                    
                    Type ptrFaceType = typeof(BS2Face);
                    int perFaceSize = Marshal.SizeOf(ptrFaceType);
                    
                    IntPtr ptr = userBlob.faceObjs;
                    
                    for (int face = 0; face < numberOfFaces; face++)
                    {
                        BS2Face faceStruct = (BS2Face)Marshal.PtrToStructure(ptr, ptrFaceType);

                        // The imageData and templateData columns receive the fixed-size arrays
                        // from the struct; imageLen tells how many image bytes are meaningful.
                        tableInformation.Rows.Add
                        (
                            new object[]
                            {
                                faceStruct.faceIndex,       //index
                                "",                         //pathOfImage
                                faceStruct.imageLen,        //imageLen
                                faceStruct.imageData,       //imageData
                                faceStruct.numOfTemplate,   //numOfTemplate
                                faceStruct.flag,            //flag
                                faceStruct.templateData     //templateData
                            }
                        );

                        ptr = ptr + perFaceSize;
                    }
                }
                return tableInformation;
            }
            catch (Exception exc)
            {
                LogMessage("GetFacesTemplates: " + exc.Message, exc);
                return tableInformation;
            }
        }

        /// <summary>
        /// Reads FaceEx faces, saves each image as a jpg file next to the program and puts the
        /// file's bytes in the last column, so callers get the image as a byte array.
        /// </summary>
        private DataTable GetFacesExTemplates(BS2UserFaceExBlob userBlob, ushort numberOfFaces)
        {
            DataTable tableInformation = AccessUtils.AccessUtils.GenerateFacesTable();
            try
            {
                LogMessage("FacesEx numberOfFaces: " + numberOfFaces);
                // Reads only when the blob reports faces and has a face buffer; otherwise the
                // empty table goes back.
                if (numberOfFaces > 0 && userBlob.faceExObjs != IntPtr.Zero)
                {

                    Type ptrFaceType = typeof(BS2FaceExWarped);
                    int perFaceSize = Marshal.SizeOf(ptrFaceType);

                    IntPtr faceStartAddress = userBlob.faceExObjs;

                    for (int facesOfUserCount = 0; facesOfUserCount < numberOfFaces; facesOfUserCount++)
                    {
                        BS2FaceExWarped faceStruct = (BS2FaceExWarped)Marshal.PtrToStructure(faceStartAddress, ptrFaceType);

                        var bytesWritten = 0;
                        var faceImageSize = (int)faceStruct.imageLen;
                        var faceImageBuffer = Marshal.AllocHGlobal(faceImageSize);
                        // imageLen bytes are copied from the struct's image array into unmanaged
                        // memory for WriteFile; Marshal.Copy throws if imageLen is larger than
                        // that array.
                        Marshal.Copy(faceStruct.imageData, 0, faceImageBuffer, faceImageSize);
                        var userIdOfFace = Encoding.ASCII.GetString(userBlob.user.userID).TrimEnd('\0');
                        // Characters not allowed in file names are replaced with underscores, so
                        // user "12/3" on device "7" gives the file 7-12_3-0.jpg for its first
                        // face.
                        foreach (char invalidChar in Path.GetInvalidFileNameChars())
                        {
                            userIdOfFace = userIdOfFace.Replace(invalidChar, '_');
                        }
                        var pathOfFace = $@"{_idDevice}-{userIdOfFace}-{facesOfUserCount}.jpg";
                        LogMessage("pathOfImage: " + pathOfFace);
                        var facestream = new FileStream(pathOfFace, FileMode.Create, FileAccess.Write);
                        // The image is written straight from the unmanaged buffer to the stream's
                        // handle; the stream is closed and the buffer freed before the file is
                        // read back.
                        WriteFile(facestream.Handle, faceImageBuffer, (int)faceStruct.imageLen, out bytesWritten, IntPtr.Zero);
                        facestream.Close();
                        Marshal.FreeHGlobal(faceImageBuffer);
                        // The last column is filled from the file just written, so it holds
                        // exactly imageLen bytes, unlike the imageData column which holds the full
                        // fixed array.
                        tableInformation.Rows.Add
                        (
                            new object[]
                            {
                                faceStruct.faceIndex,       //index
                                "",                         //pathOfImage
                                faceStruct.imageLen,        //imageLen
                                faceStruct.imageData,       //imageData
                                faceStruct.numOfTemplate,   //numOfTemplate
                                faceStruct.flag,            //flag
                                File.ReadAllBytes(pathOfFace)     //templateData
                            }
                        );

                        // Faces are read one after another at the marshalled BS2FaceExWarped size.
                        faceStartAddress = faceStartAddress + perFaceSize;
                    }
                }
                return tableInformation;
            }
            catch (Exception exc)
            {
                // On failure the faces read so far are returned; a face whose write or read failed
                // is not in the table.
                LogMessage(exc.Message, exc);
                return tableInformation;
            }
        }

        /// <summary>
        ///     Implements API.
        /// </summary>
        private DataTable ReadUser(uint ID)
        {
            // Finds one user by downloading all users and keeping the rows whose first column
            // equals the ID as text; the whole list is fetched even to return a single row.
            DataTable tableInformation = AccessUtils.AccessUtils.GenerateUserInformationTable();
            foreach (DataRow row in BuildAllUserInfoTable(true, true).Rows)
                if (row[0].ToString() == ID.ToString())
                    tableInformation.ImportRow(row);
            return tableInformation;
        }

        /// <summary>
        /// Construct the datatable
        /// </summary>
        /// <param name="getFingerPrint">Means if is to get fingerprints or not</param>
        /// <param name="getFaces">Means if is to get faces or not</param>
        /// <param name="getPalm">Means if is to get palms or not</param>
        public override DataTable GetAllUserInfo(bool getFingerPrint, bool getFaces, bool getPalm)
        {
            // The getPalm argument is not used; the call reads the same full user list as
            // GetAllUserInfo.
            return BuildAllUserInfoTable(getFingerPrint, getFaces);
        }

        /// <summary>
        ///     Implements API.
        /// </summary>
        public override string FirmwareVersion()
        {
            try
            {
                // The version is not read from the device; an empty string is returned.
                return "";
            }
            catch (Exception exc)
            {                
                LogMessage("FirmwareVersion: " + exc.Message, exc);
                _lastError = LastError.FirmwareVersion;
                _lastErrorString = GetStringFromLastError();
                ErrorConnectingDevice(this, new DeviceConnErrorEventArgs(_idDevice, _name, _ip, DateTime.Now, _lastErrorString));
                return String.Empty;
            }
        }

        /// <summary>
        /// Downloads the device log in pages of up to 1024 events and keeps only authentication
        /// events with a user ID as rows of the general log table. The byPeriod and date arguments
        /// are not used, so the read covers whatever BS2_GetLog returns from index 0 onward.
        /// </summary>
        public override DataTable GetGeneralLogData(bool byPeriod, DateTime startDate, DateTime endDate)
        {
            try
            {                
                // Monitoring is paused during the download and resumed on both the normal and the
                // exception path.
                StopRealTimeReads();

                var eventType = typeof(BS2Event);
                int eventSize = Marshal.SizeOf(eventType);

                // bNext is never changed, so the loop ends only through the two breaks: an SDK
                // error or a short page.
                bool bNext = true;
                uint eventIndex = 0;
                uint queryMax = 1024;
                IntPtr eventPtr = IntPtr.Zero;
                uint eventCount = 0;

                DataTable logTable = AccessUtils.AccessUtils.GenerateGeneralLogTable();

                do
                {
                    // The pointer is reset before each call so a failed call cannot leave the
                    // previous page's buffer to be read again.
                    eventPtr = IntPtr.Zero;

                    // Read events from latest to oldest if lastEventId = 0.
                    // Read events up to next of lastEventId if lastEventId > 0.
                    BS2ErrorCode result = (BS2ErrorCode)API.BS2_GetLog(_sdkContext, deviceID, eventIndex, queryMax, out eventPtr, out eventCount);
                    if (result != BS2ErrorCode.BS_SDK_SUCCESS)
                    {
                        System.Console.WriteLine("Got error({0}).", result);
                        break;
                    }

                    // An empty page has no buffer to walk or release; the page-size test below
                    // then ends the loop.
                    if (eventCount != 0)
                    {
                        IntPtr curEventPtr = eventPtr;

                        for (uint i = 0; i < eventCount; i++)
                        {
                            BS2Event eventInfo = (BS2Event)Marshal.PtrToStructure(curEventPtr, eventType);

                            // The switch tests the code with its low eight bits cleared, so codes
                            // 0x1001 and 0x1002 both match a case whose value is 0x1000; the full
                            // code is kept for the row.
                            switch ((BS2EventCodeEnum)(eventInfo.code & 0xFF00)) //event type
                            {
                                case BS2EventCodeEnum.DOOR_UNLOCKED:
                                case BS2EventCodeEnum.DOOR_LOCKED:
                                case BS2EventCodeEnum.DOOR_OPENED:
                                case BS2EventCodeEnum.DOOR_CLOSED:
                                case BS2EventCodeEnum.DOOR_FORCED_OPEN:
                                case BS2EventCodeEnum.DOOR_HELD_OPEN:
                                case BS2EventCodeEnum.DOOR_FORCED_OPEN_ALARM:
                                case BS2EventCodeEnum.DOOR_FORCED_OPEN_ALARM_CLEAR:
                                case BS2EventCodeEnum.DOOR_HELD_OPEN_ALARM:
                                case BS2EventCodeEnum.DOOR_HELD_OPEN_ALARM_CLEAR:
                                case BS2EventCodeEnum.DOOR_APB_ALARM:
                                case BS2EventCodeEnum.DOOR_APB_ALARM_CLEAR:
                                    // Door, zone, input and user-management events are read but
                                    // produce no row.
                                    break;

                                case BS2EventCodeEnum.ZONE_APB_ALARM:
                                case BS2EventCodeEnum.ZONE_APB_ALARM_CLEAR:
                                case BS2EventCodeEnum.ZONE_TIMED_APB_ALARM:
                                case BS2EventCodeEnum.ZONE_TIMED_APB_ALARM_CLEAR:
                                case BS2EventCodeEnum.ZONE_FIRE_ALARM:
                                case BS2EventCodeEnum.ZONE_FIRE_ALARM_CLEAR:
                                case BS2EventCodeEnum.ZONE_SCHEDULED_LOCK_VIOLATION:
                                case BS2EventCodeEnum.ZONE_SCHEDULED_LOCK_START:
                                case BS2EventCodeEnum.ZONE_SCHEDULED_LOCK_END:
                                case BS2EventCodeEnum.ZONE_SCHEDULED_UNLOCK_START:
                                case BS2EventCodeEnum.ZONE_SCHEDULED_UNLOCK_END:
                                case BS2EventCodeEnum.ZONE_SCHEDULED_LOCK_ALARM:
                                case BS2EventCodeEnum.ZONE_SCHEDULED_LOCK_ALARM_CLEAR:
                                    break;

                                //for input queries
                                case BS2EventCodeEnum.DEVICE_INPUT_DETECTED:
                                case BS2EventCodeEnum.SUPERVISED_INPUT_SHORT:
                                case BS2EventCodeEnum.SUPERVISED_INPUT_OPEN:
                                    break;

                                // USER
                                case BS2EventCodeEnum.USER_ENROLL_SUCCESS:
                                case BS2EventCodeEnum.USER_ENROLL_FAIL:
                                case BS2EventCodeEnum.USER_UPDATE_SUCCESS:
                                case BS2EventCodeEnum.USER_UPDATE_FAIL:
                                case BS2EventCodeEnum.USER_DELETE_SUCCESS:
                                case BS2EventCodeEnum.USER_DELETE_FAIL:
                                    break;

                                // AUTH. VERIFY
                                case BS2EventCodeEnum.VERIFY_SUCCESS:

                                case BS2EventCodeEnum.VERIFY_SUCCESS_ID_PIN:
                                case BS2EventCodeEnum.VERIFY_SUCCESS_ID_FINGER:
                                case BS2EventCodeEnum.VERIFY_SUCCESS_ID_FINGER_PIN:
                                case BS2EventCodeEnum.VERIFY_SUCCESS_ID_FACE:
                                case BS2EventCodeEnum.VERIFY_SUCCESS_ID_FACE_PIN:

                                case BS2EventCodeEnum.VERIFY_SUCCESS_CARD:
                                case BS2EventCodeEnum.VERIFY_SUCCESS_CARD_PIN:
                                case BS2EventCodeEnum.VERIFY_SUCCESS_CARD_FINGER:
                                case BS2EventCodeEnum.VERIFY_SUCCESS_CARD_FINGER_PIN:
                                case BS2EventCodeEnum.VERIFY_SUCCESS_CARD_FACE:
                                case BS2EventCodeEnum.VERIFY_SUCCESS_CARD_FACE_PIN:

                                case BS2EventCodeEnum.VERIFY_SUCCESS_AOC:
                                case BS2EventCodeEnum.VERIFY_SUCCESS_AOC_PIN:
                                case BS2EventCodeEnum.VERIFY_SUCCESS_AOC_FINGER:
                                case BS2EventCodeEnum.VERIFY_SUCCESS_AOC_FINGER_PIN:

                                // duress
                                case BS2EventCodeEnum.VERIFY_DURESS:

                                case BS2EventCodeEnum.VERIFY_DURESS_ID_PIN:
                                case BS2EventCodeEnum.VERIFY_DURESS_ID_FINGER:
                                case BS2EventCodeEnum.VERIFY_DURESS_ID_FINGER_PIN:
                                case BS2EventCodeEnum.VERIFY_DURESS_ID_FACE:
                                case BS2EventCodeEnum.VERIFY_DURESS_ID_FACE_PIN:

                                case BS2EventCodeEnum.VERIFY_DURESS_CARD:
                                case BS2EventCodeEnum.VERIFY_DURESS_CARD_PIN:
                                case BS2EventCodeEnum.VERIFY_DURESS_CARD_FINGER:
                                case BS2EventCodeEnum.VERIFY_DURESS_CARD_FINGER_PIN:
                                case BS2EventCodeEnum.VERIFY_DURESS_CARD_FACCE:
                                case BS2EventCodeEnum.VERIFY_DURESS_CARD_FACE_PIN:

                                case BS2EventCodeEnum.VERIFY_DURESS_AOC:
                                case BS2EventCodeEnum.VERIFY_DURESS_AOC_PIN:
                                case BS2EventCodeEnum.VERIFY_DURESS_AOC_FINGER:
                                case BS2EventCodeEnum.VERIFY_DURESS_AOC_FINGER_PIN:

                                // AUTH. IDENTIFY
                                case BS2EventCodeEnum.IDENTIFY_SUCCESS:
                                case BS2EventCodeEnum.IDENTIFY_SUCCESS_FINGER:
                                case BS2EventCodeEnum.IDENTIFY_SUCCESS_FINGER_PIN:
                                case BS2EventCodeEnum.IDENTIFY_SUCCESS_FACE:
                                case BS2EventCodeEnum.IDENTIFY_SUCCESS_FACE_PIN:

                                // duress
                                case BS2EventCodeEnum.IDENTIFY_DURESS:
                                case BS2EventCodeEnum.IDENTIFY_DURESS_FINGER:
                                case BS2EventCodeEnum.IDENTIFY_DURESS_FINGER_PIN:
                                case BS2EventCodeEnum.IDENTIFY_DURESS_FACE:
                                case BS2EventCodeEnum.IDENTIFY_DURESS_FACE_PIN:
                                    // Event times come from the device's Unix timestamp;
                                    // summer-time hours are added when that instant is in daylight
                                    // saving for the zone with ID "GMT Standard Time".
                                    var eventDateTime = Util.ConvertFromUnixTimestamp(eventInfo.dateTime);
                                    // FindSystemTimeZoneById throws if this ID is not present on
                                    // the machine, which sends the whole download to the catch and
                                    // returns null.
                                    TimeZoneInfo portugalTimeZoneInfo = TimeZoneInfo.FindSystemTimeZoneById("GMT Standard Time");//Dublin, Edinburgh, Lisbon, London
                                    var dstOn = portugalTimeZoneInfo.IsDaylightSavingTime(eventDateTime);

                                    // With AddHoursInDaylightSavings of 1, a summer event stamped
                                    // 08:00 is stored as 09:00; winter events are stored
                                    // unchanged.
                                    if (AddHoursInDaylightSavings != 0 && dstOn)
                                    {
                                        eventDateTime = eventDateTime.AddHours(AddHoursInDaylightSavings);
                                    }

                                    var userId = Encoding.ASCII.GetString(eventInfo.userID).TrimEnd('\0');
                                    // Events without a user ID, such as ones where nobody was
                                    // identified, are not added.
                                    if (userId.Length > 0)
                                    {
                                        // The event parameter is read as a time-and-attendance key
                                        // and stored as an integer; the remaining columns get
                                        // fixed placeholder values.
                                        var key = (BS2TNAKeyEnum)eventInfo.param;
                                        var eventCode = (BS2EventCodeEnum)eventInfo.code;
                                        logTable.Rows.Add(new object[]
                                        {
                                            userId,
                                            Convert.ToInt32(eventCode),
                                            0,
                                            "0",
                                            eventDateTime,
                                            "-1",
                                            Convert.ToInt32(key),
                                            -1
                                        });
                                    }
                                    break;

                                // AUTH. VERIFY FAIL
                                case BS2EventCodeEnum.VERIFY_FAIL:

                                // AUTH. IDENTIFY FAIL
                                case BS2EventCodeEnum.IDENTIFY_FAIL:
                                    break;
                            }                

                            // Entries are read one after another at the marshalled BS2Event size,
                            // and the last event ID read becomes the start index for the next
                            // BS2_GetLog call.
                            curEventPtr = curEventPtr + eventSize;
                            eventIndex = eventInfo.id;
                        }

                        // Each non-empty page's buffer belongs to the SDK and is released after
                        // its events are copied out.
                        API.BS2_ReleaseObject(eventPtr);
                    }
                    // A page shorter than 1024 means the log is exhausted; with 2500 events the
                    // pages are 1024, 1024 and 452, and the third ends the loop.
                    if (eventCount < queryMax)
                    {
                        break;
                    }
                }
                while (bNext);

                StartRealTimeReads();                
                return logTable;
            }
            catch (Exception exc)
            {
                // On failure monitoring resumes, the error is recorded and null is returned, so
                // rows already collected are discarded.
                StartRealTimeReads();                
                LogMessage("Error Getting all movs from dev : " + _name, exc);
                _lastError = LastError.GetGeneralLogData;
                _lastErrorString = GetStringFromLastError();
                ErrorConnectingDevice(this, new DeviceConnErrorEventArgs(_idDevice, _name, _ip, DateTime.Now, _lastErrorString));
                return null;
            }
        }

        /// <summary>
        /// Starts SDK log monitoring with RealtimeLogReceived as the callback; nothing happens when
        /// RealTimeMovs is off or monitoring is already running.
        /// </summary>
        public override bool StartRealTimeReads()
        {
            if (!RealTimeMovs)
                return true;

            try
            {
                if (!realTimeStarted)
                {
                    LogMessage("starting real time, suprema 2");

                    // A new delegate is stored in the field before being passed to the SDK, so the
                    // native side never holds a delegate that managed code no longer references.
                    cbOnLogReceived = new API.OnLogReceived(RealtimeLogReceived);

                    BS2ErrorCode result = (BS2ErrorCode)API.BS2_StartMonitoringLog(_sdkContext, deviceID, cbOnLogReceived);
                    // A failed start is only logged and leaves realTimeStarted false, so the next
                    // call tries again; the method still returns true.
                    if (result != BS2ErrorCode.BS_SDK_SUCCESS)
                    {
                        realTimeStarted = false;
                        LogMessage("Got error: " + result);
                    }
                    else
                    {
                        realTimeStarted = true;
                    }
                }
                return true;
            }
            catch (Exception exc)
            {
                realTimeStarted = false;                
                LogMessage("StartRealTimeReads: " + exc.Message, exc);
                _lastError = LastError.Generic;
                _lastErrorString = GetStringFromLastError();
                ErrorConnectingDevice(this, new DeviceConnErrorEventArgs(_idDevice, _name, _ip, DateTime.Now, _lastErrorString));
                return false;
            }
        }

        /// <summary>
        /// Callback from the SDK for each live log event; authentication events with a user ID are
        /// turned into UserVerify events with the time adjusted for summer time.
        /// </summary>
        private void RealtimeLogReceived(uint deviceID, IntPtr log)
        {
                // A null log pointer is ignored, since there is no event to marshal.
                if (log != IntPtr.Zero)
                {
                    BS2Event eventInfo = (BS2Event)Marshal.PtrToStructure(log, typeof(BS2Event));
                
                    BS2TNAKeyEnum key = (BS2TNAKeyEnum)eventInfo.param;
                    BS2EventCodeEnum eventCode = (BS2EventCodeEnum)eventInfo.code;
                    // Uses the same masked match as GetGeneralLogData, but here the verify-fail
                    // and identify-fail groups also reach the logging and UserVerify code.
                    switch ((BS2EventCodeEnum)(eventInfo.code & 0xFF00)) //event type
                    {
                        case BS2EventCodeEnum.DOOR_UNLOCKED:
                        case BS2EventCodeEnum.DOOR_LOCKED:
                        case BS2EventCodeEnum.DOOR_OPENED:
                        case BS2EventCodeEnum.DOOR_CLOSED:
                        case BS2EventCodeEnum.DOOR_FORCED_OPEN:
                        case BS2EventCodeEnum.DOOR_HELD_OPEN:
                        case BS2EventCodeEnum.DOOR_FORCED_OPEN_ALARM:
                        case BS2EventCodeEnum.DOOR_FORCED_OPEN_ALARM_CLEAR:
                        case BS2EventCodeEnum.DOOR_HELD_OPEN_ALARM:
                        case BS2EventCodeEnum.DOOR_HELD_OPEN_ALARM_CLEAR:
                        case BS2EventCodeEnum.DOOR_APB_ALARM:
                        case BS2EventCodeEnum.DOOR_APB_ALARM_CLEAR:
                            break;

                        case BS2EventCodeEnum.ZONE_APB_ALARM:
                        case BS2EventCodeEnum.ZONE_APB_ALARM_CLEAR:
                        case BS2EventCodeEnum.ZONE_TIMED_APB_ALARM:
                        case BS2EventCodeEnum.ZONE_TIMED_APB_ALARM_CLEAR:
                        case BS2EventCodeEnum.ZONE_FIRE_ALARM:
                        case BS2EventCodeEnum.ZONE_FIRE_ALARM_CLEAR:
                        case BS2EventCodeEnum.ZONE_SCHEDULED_LOCK_VIOLATION:
                        case BS2EventCodeEnum.ZONE_SCHEDULED_LOCK_START:
                        case BS2EventCodeEnum.ZONE_SCHEDULED_LOCK_END:
                        case BS2EventCodeEnum.ZONE_SCHEDULED_UNLOCK_START:
                        case BS2EventCodeEnum.ZONE_SCHEDULED_UNLOCK_END:
                        case BS2EventCodeEnum.ZONE_SCHEDULED_LOCK_ALARM:
                        case BS2EventCodeEnum.ZONE_SCHEDULED_LOCK_ALARM_CLEAR:
                            break;

                        //for input queries
                        case BS2EventCodeEnum.DEVICE_INPUT_DETECTED:
                        case BS2EventCodeEnum.SUPERVISED_INPUT_SHORT:
                        case BS2EventCodeEnum.SUPERVISED_INPUT_OPEN:
                            break;

                        // USER
                        case BS2EventCodeEnum.USER_ENROLL_SUCCESS:
                        case BS2EventCodeEnum.USER_ENROLL_FAIL:
                        case BS2EventCodeEnum.USER_UPDATE_SUCCESS:
                        case BS2EventCodeEnum.USER_UPDATE_FAIL:
                        case BS2EventCodeEnum.USER_DELETE_SUCCESS:
                        case BS2EventCodeEnum.USER_DELETE_FAIL:
                            break;
                        // AUTH. VERIFY
                        case BS2EventCodeEnum.VERIFY_SUCCESS:

                        case BS2EventCodeEnum.VERIFY_SUCCESS_ID_PIN:
                        case BS2EventCodeEnum.VERIFY_SUCCESS_ID_FINGER:
                        case BS2EventCodeEnum.VERIFY_SUCCESS_ID_FINGER_PIN:
                        case BS2EventCodeEnum.VERIFY_SUCCESS_ID_FACE:
                        case BS2EventCodeEnum.VERIFY_SUCCESS_ID_FACE_PIN:

                        case BS2EventCodeEnum.VERIFY_SUCCESS_CARD:
                        case BS2EventCodeEnum.VERIFY_SUCCESS_CARD_PIN:
                        case BS2EventCodeEnum.VERIFY_SUCCESS_CARD_FINGER:
                        case BS2EventCodeEnum.VERIFY_SUCCESS_CARD_FINGER_PIN:
                        case BS2EventCodeEnum.VERIFY_SUCCESS_CARD_FACE:
                        case BS2EventCodeEnum.VERIFY_SUCCESS_CARD_FACE_PIN:

                        case BS2EventCodeEnum.VERIFY_SUCCESS_AOC:
                        case BS2EventCodeEnum.VERIFY_SUCCESS_AOC_PIN:
                        case BS2EventCodeEnum.VERIFY_SUCCESS_AOC_FINGER:
                        case BS2EventCodeEnum.VERIFY_SUCCESS_AOC_FINGER_PIN:

                        // AUTH. VERIFY FAIL
                        case BS2EventCodeEnum.VERIFY_FAIL:

                        // duress
                        case BS2EventCodeEnum.VERIFY_DURESS:

                        case BS2EventCodeEnum.VERIFY_DURESS_ID_PIN:
                        case BS2EventCodeEnum.VERIFY_DURESS_ID_FINGER:
                        case BS2EventCodeEnum.VERIFY_DURESS_ID_FINGER_PIN:
                        case BS2EventCodeEnum.VERIFY_DURESS_ID_FACE:
                        case BS2EventCodeEnum.VERIFY_DURESS_ID_FACE_PIN:

                        case BS2EventCodeEnum.VERIFY_DURESS_CARD:
                        case BS2EventCodeEnum.VERIFY_DURESS_CARD_PIN:
                        case BS2EventCodeEnum.VERIFY_DURESS_CARD_FINGER:
                        case BS2EventCodeEnum.VERIFY_DURESS_CARD_FINGER_PIN:
                        case BS2EventCodeEnum.VERIFY_DURESS_CARD_FACCE:
                        case BS2EventCodeEnum.VERIFY_DURESS_CARD_FACE_PIN:

                        case BS2EventCodeEnum.VERIFY_DURESS_AOC:
                        case BS2EventCodeEnum.VERIFY_DURESS_AOC_PIN:
                        case BS2EventCodeEnum.VERIFY_DURESS_AOC_FINGER:
                        case BS2EventCodeEnum.VERIFY_DURESS_AOC_FINGER_PIN:

                        // AUTH. IDENTIFY
                        case BS2EventCodeEnum.IDENTIFY_SUCCESS:
                        case BS2EventCodeEnum.IDENTIFY_SUCCESS_FINGER:
                        case BS2EventCodeEnum.IDENTIFY_SUCCESS_FINGER_PIN:
                        case BS2EventCodeEnum.IDENTIFY_SUCCESS_FACE:
                        case BS2EventCodeEnum.IDENTIFY_SUCCESS_FACE_PIN:

                        // AUTH. IDENTIFY FAIL
                        case BS2EventCodeEnum.IDENTIFY_FAIL:

                        // duress
                        case BS2EventCodeEnum.IDENTIFY_DURESS:
                        case BS2EventCodeEnum.IDENTIFY_DURESS_FINGER:
                        case BS2EventCodeEnum.IDENTIFY_DURESS_FINGER_PIN:
                        case BS2EventCodeEnum.IDENTIFY_DURESS_FACE:
                        case BS2EventCodeEnum.IDENTIFY_DURESS_FACE_PIN:
                            // Every matched event is logged with its decoded code, time, device,
                            // ID, parameter and user ID before any filtering.
                            LogMessage($"RealtimeLogReceived, code: {(BS2EventCodeEnum)eventInfo.code}, " +
                                $"dateTime: {Util.ConvertFromUnixTimestamp(eventInfo.dateTime)}, deviceID: {eventInfo.deviceID}, " +
                                $"id: {eventInfo.id}, param: {(BS2TNAKeyEnum)eventInfo.param}, userID: {Encoding.ASCII.GetString(eventInfo.userID).TrimEnd('\0')}");
                            
                            // Same summer-time adjustment as in GetGeneralLogData, against the
                            // zone with ID "GMT Standard Time".
                            var eventDateTime = Util.ConvertFromUnixTimestamp(eventInfo.dateTime);
                            TimeZoneInfo portugalTimeZoneInfo = TimeZoneInfo.FindSystemTimeZoneById("GMT Standard Time");//Dublin, Edinburgh, Lisbon, London
                            var dstOn = portugalTimeZoneInfo.IsDaylightSavingTime(eventDateTime);

                            if (AddHoursInDaylightSavings != 0 && dstOn)
                            {
                                eventDateTime = eventDateTime.AddHours(AddHoursInDaylightSavings);
                            }

                            var userId = Encoding.ASCII.GetString(eventInfo.userID).TrimEnd('\0');
                            if (userId.Length > 0)
                            {                                                                
                                // The user ID must be numeric, since Convert.ToInt32 throws on
                                // text such as "A12"; the event carries the full event code and
                                // the key from the parameter.
                                UserVerify(this, new DeviceConnVerifyEventArgs(_idDevice, _name, _ip, 
                                    Convert.ToInt32(userId), (int)eventCode, eventDateTime, 1, "-1", "-1", Convert.ToInt32(key), -1));
                            }
                            break;

                            
                    }                    
                }
        }

        /// <summary>
        /// Stops SDK log monitoring if this connector started it; nothing happens when RealTimeMovs
        /// is off or monitoring is not running.
        /// </summary>
        public override bool StopRealTimeReads()
        {
            if (!RealTimeMovs)
                return true;

            try
            {
                if (realTimeStarted)
                {
                    BS2ErrorCode result = (BS2ErrorCode)API.BS2_StopMonitoringLog(_sdkContext, deviceID);
                    if (result != BS2ErrorCode.BS_SDK_SUCCESS)
                    {
                        LogMessage("Got error: " + result);
                    }
                    // The delegate and flag are cleared even when the stop call fails, so a later
                    // StartRealTimeReads registers a fresh callback.
                    cbOnLogReceived = null;
                    realTimeStarted = false;
                }
                return true;                
            }
            catch (Exception exc)
            {                
                realTimeStarted = false;                
                LogMessage("StopRealTimeReads: " + exc.Message, exc);
                _lastError = LastError.Generic;
                _lastErrorString = GetStringFromLastError();
                ErrorConnectingDevice(this, new DeviceConnErrorEventArgs(_idDevice, _name, _ip, DateTime.Now, _lastErrorString));
                return false;
            }
        }

        /// <summary>
        ///     Implements API.
        /// </summary>
        public override bool UnlockDoor(int delay, int doorNumber)
        {
            // Door unlocking is not sent to the device; the call reports success without doing
            // anything.
            return true;
        }
        public override bool SetTZInfo(int timeZoneNumber, Hashtable weekTimeZone)
        {
            try
            {                
                // Time zone, group and user-group setup are not sent to this device; the calls
                // report success.
                return true;
            }
            catch (Exception exc)
            {                
                LogMessage("SetTZInfo: " + exc.Message, exc);
                StartRealTimeReads();
                _lastError = LastError.SetTZInfo;
                _lastErrorString = GetStringFromLastError();
                ErrorConnectingDevice(this, new DeviceConnErrorEventArgs(_idDevice, _name, _ip, DateTime.Now, _lastErrorString));
                return false;
            }
        }

        public override bool SetGroupTZ(int groupId, ArrayList timeZoneIds)
        {
            try
            {                
                return true;
            }
            catch (Exception exc)
            {                
                LogMessage("SetGroupTZ: " + exc.Message, exc);
                StartRealTimeReads();
                _lastError = LastError.SetTZInfo;
                _lastErrorString = GetStringFromLastError();
                ErrorConnectingDevice(this, new DeviceConnErrorEventArgs(_idDevice, _name, _ip, DateTime.Now, _lastErrorString));
                return false;
            }
        }

        public override bool SetUserGroup(int enrollNumber, string idGroup, int userGroup)
        {
            try
            {
                return true;
            }
            catch (Exception exc)
            {                
                LogMessage("SetUserGroup: " + exc.Message, exc);
                StartRealTimeReads();
                _lastError = LastError.Generic;
                _lastErrorString = GetStringFromLastError();
                ErrorConnectingDevice(this, new DeviceConnErrorEventArgs(_idDevice, _name, _ip, DateTime.Now, _lastErrorString));
                return false;
            }
        }
        /// <summary>
        ///     Implements API.
        /// </summary>
        public override bool ReadCard()
        {
            try
            {                
              
                return true;
            }
            catch(Exception exc)
            {
                StartRealTimeReads();
                LogMessage("Read card error!!", exc);
                _lastError = LastError.ReadCard;                
                _lastErrorString = GetStringFromLastError();                
                ErrorConnectingDevice(this, new DeviceConnErrorEventArgs(_idDevice, _name, _ip, DateTime.Now, _lastErrorString));
                return false;
            }
        }

        /// <summary>
        ///     Implements API.
        /// </summary>
        public override string ReadCardWithReturn()
        {
            try
            {
                // Monitoring is paused while the terminal waits for a card and resumed on every
                // return path.
                StopRealTimeReads();
                String cardNumber = "";
                int idCard = 0;

                // The ready-to-scan delegate goes into a field so it stays referenced while
                // BS2_ScanCard runs.
                cbCardOnReadyToScan = new API.OnReadyToScan(ReadyToScanForCard);
                
                BS2Card card;

                BS2ErrorCode result = BS2ErrorCode.BS_SDK_SUCCESS;

                LogMessage("Trying to scan card.");
                // The call blocks until a card is read or the SDK reports an error; on error "-1"
                // is returned.
                result = (BS2ErrorCode)API.BS2_ScanCard(_sdkContext, deviceID, out card, cbCardOnReadyToScan);

                if (result != BS2ErrorCode.BS_SDK_SUCCESS)
                {
                    LogMessage("Read card error: " + result);
                    StartRealTimeReads();
                    return "-1";
                }

                // The card data is read as a BS2CSNCard, so its 32 data bytes are taken as the
                // card number.
                BS2CSNCard csnCard = Util.ConvertTo<BS2CSNCard>(card.cardUnion);

                string numberInHex = BitConverter.ToString(csnCard.data).Replace("-", "");
                LogMessage("number: " + numberInHex);
                // The 32 bytes become 64 hex digits parsed as one long; bytes ending in 0x30 0x39
                // after zeros give 12345, the reverse of the padding done in PerformSetUserInfo.
                cardNumber = long.Parse(numberInHex, NumberStyles.HexNumber).ToString();

                LogMessage("card_id: " + cardNumber);
                StartRealTimeReads();

                // The result has the form "number;0", because idCard is never changed from 0.
                return cardNumber + ";" + idCard;
            }
            catch (Exception exc)
            {
                StartRealTimeReads();
                LogMessage("Read card error: " + exc.Message, exc);
                return "-1";
            }
        }

        /// <summary>
        ///     Callback invoked by the SDK when the device is ready to scan a card.
        /// </summary>
        private void ReadyToScanForCard(uint deviceID, uint sequence)
        {
            // Called by the SDK when the device is ready; it only logs a prompt.
            LogMessage("Place your card on the device.");
        }
        /// <summary>
        ///     Implements API.
        /// </summary>
        public override string ReadFingerPrint()
        {
            try
            {                
                // Throws at once so every call takes the catch: it logs, records
                // LastError.ReadFingerPrint, raises the error event and returns an empty string.
                throw new Exception();
            }
            catch (Exception exc)
            {                
                LogMessage("ReadFingerPrint: " + exc.Message, exc);
                _lastError = LastError.ReadFingerPrint;
                _lastErrorString = GetStringFromLastError();
                ErrorConnectingDevice(this, new DeviceConnErrorEventArgs(_idDevice, _name, _ip, DateTime.Now, _lastErrorString));
                return String.Empty;
            }
        }

        public override DataTable ReadFingerPrintZKUSBv10()
        {
            try
            {                
                // Same immediate throw, with a catch that records the error without logging and
                // returns an empty table.
                throw new Exception();
            }
            catch
            {
                _lastError = LastError.ReadFingerPrint;
                _lastErrorString = GetStringFromLastError();
                ErrorConnectingDevice(this, new DeviceConnErrorEventArgs(_idDevice, _name, _ip, DateTime.Now, _lastErrorString));
                return new DataTable();
            }
        }

        /// <summary>
        ///     Implements API.
        /// </summary>
        public override bool SwitchRelay(string idDevice, int doorNumber, bool activate)
        {            
            try
            {                
                // Relay switching is not sent to the device; the call reports success.
                return true;
            }
            catch (Exception exc)
            {
                LogMessage("SwitchRelay: " + exc.Message, exc);                
                _lastError = LastError.Generic;                
                _lastErrorString = GetStringFromLastError();
                ErrorConnectingDevice(this, new DeviceConnErrorEventArgs(_idDevice, _name, _ip, DateTime.Now, _lastErrorString));
                return false;
            }
        }

        /// <summary>
        ///     Implements API.
        /// </summary>
        public override bool SetAccessPeriodOfTime(DateTime startTime1, DateTime stopTime1, DateTime startTime2, DateTime stopTime2, DateTime startTime3, DateTime stopTime3)
        {            
            try
            {
                // Not offered by this device; the immediate throw makes the catch log, record
                // LastError.Generic, raise the error event and return false.
                throw new Exception();
            }
            catch (Exception exc)
            {
                LogMessage("SetAccessPeriodOfTime: " + exc.Message, exc);                
                _lastError = LastError.Generic;                
                _lastErrorString = GetStringFromLastError();
                ErrorConnectingDevice(this, new DeviceConnErrorEventArgs(_idDevice, _name, _ip, DateTime.Now, _lastErrorString));
                return false;
            }
        }

        /// <summary>
        ///     Implements API.
        /// </summary>
        public override bool Beep(int delayMS)
        {            
            try
            {
                // Not offered by this device; handled the same way as SetAccessPeriodOfTime and
                // returns false.
                throw new Exception();
            }
            catch (Exception exc)
            {
                LogMessage("Beep: " + exc.Message, exc);                
                _lastError = LastError.Generic;                
                _lastErrorString = GetStringFromLastError();
                ErrorConnectingDevice(this, new DeviceConnErrorEventArgs(_idDevice, _name, _ip, DateTime.Now, _lastErrorString));
                return false;
            }
        }
        
        /// <summary>
        ///     Implements API.
        /// </summary>
        public override bool PlaySound(int index)
        {            
            try
            {                
                // Sound and LCD calls report success without contacting the device.
                return true;
            }
            catch (Exception exc)
            {                
                LogMessage("PlaySound: " + exc.Message, exc);
                _lastError = LastError.Generic;                
                _lastErrorString = GetStringFromLastError();
                ErrorConnectingDevice(this, new DeviceConnErrorEventArgs(_idDevice, _name, _ip, DateTime.Now, _lastErrorString));
                return false;
            }
        }

        /// <summary>
        ///     Implements API.
        /// </summary>
        public override bool ClearLCD()
        {            
            try
            {                
                return true;
            }
            catch (Exception exc)
            {                
                LogMessage("ClearLCD: " + exc.Message, exc);
                _lastError = LastError.Generic;                
                _lastErrorString = GetStringFromLastError();
                ErrorConnectingDevice(this, new DeviceConnErrorEventArgs(_idDevice, _name, _ip, DateTime.Now, _lastErrorString));
                return false;
            }
        }

        /// <summary>
        ///     Implements API.
        /// </summary>
        public override bool WriteToLCD(int row, int col, string text)
        {            
            try
            {                
                return true;
            }
            catch (Exception exc)
            {                
                LogMessage("WriteToLCD: " + exc.Message, exc);
                _lastError = LastError.Generic;                
                _lastErrorString = GetStringFromLastError();
                ErrorConnectingDevice(this, new DeviceConnErrorEventArgs(_idDevice, _name, _ip, DateTime.Now, _lastErrorString));
                return false;
            }
        }

        /// <summary>
        ///     Implements API.
        /// </summary>
        public override string ProductCode()
        {            
            try
            {
                // Not offered; the catch records LastError.Generic, raises the error event and
                // returns null.
                throw new Exception();
            }
            catch (Exception exc)
            {                
                LogMessage("ProductCode: " + exc.Message, exc);
                _lastError = LastError.Generic;                
                _lastErrorString = GetStringFromLastError();
                ErrorConnectingDevice(this, new DeviceConnErrorEventArgs(_idDevice, _name, _ip, DateTime.Now, _lastErrorString));
                return null;
            }
        }

        /// <summary>
        ///     Implements API.
        /// </summary>
        public override bool DeleteEnrollData(int dwEnrollnumber, int dwBackupNumber)
        {            
            // The enroll number is written as decimal digits into a zeroed 32-byte block in
            // unmanaged memory, matching the ID layout used when enrolling; the backup number is
            // not used.
            byte[] userIDBytes = new byte[32];
            byte[] userIDAscii = System.Text.Encoding.UTF8.GetBytes(dwEnrollnumber.ToString());
            IntPtr userID = Marshal.AllocHGlobal(32);
            Array.Clear(userIDBytes, 0, 32);
            System.Array.Copy(userIDAscii, 0, userIDBytes, 0, userIDAscii.Length);
            Marshal.Copy(userIDBytes, 0, userID, 32);

            // One user ID is removed per call; the unmanaged ID block is freed before the result
            // is checked.
            BS2ErrorCode result = (BS2ErrorCode)API.BS2_RemoveUser(_sdkContext, deviceID, userID, 1);
            Marshal.FreeHGlobal(userID);
            if (result != BS2ErrorCode.BS_SDK_SUCCESS)
            {
                // A failed removal is logged and reported through ErrorConnectingDevice with its
                // own message, without changing _lastError.
                LogMessage($"Error delete user {dwEnrollnumber}, error code: {result}");
                ErrorConnectingDevice(this, new DeviceConnErrorEventArgs(_idDevice, _name, _ip, DateTime.Now, $"Nao foi possivel apagar o utilizador {dwEnrollnumber}"));
                return false;
            } else
                return true; 
        }

        /// <summary>
        ///     Implements API.
        /// </summary>
        public override int GetDeviceStatus(int dwInfo)
        {            
            try
            {                
                // Not offered; the catch records LastError.Generic, raises the error event and
                // returns -1.
                throw new Exception();
            }
            catch (Exception exc)
            {                
                LogMessage("GetDeviceStatus: " + exc.Message, exc);
                _lastError = LastError.Generic;                
                _lastErrorString = GetStringFromLastError();
                ErrorConnectingDevice(this, new DeviceConnErrorEventArgs(_idDevice, _name, _ip, DateTime.Now, _lastErrorString));
                return -1;
            }
        }

        /// <summary>
        ///     Implements API.
        /// </summary>
        public override DataTable GetEnrollDataStr(int dwEnrollNumber, int dwEMachineNumber, int dwBackupNumber){            
            try
            {
                // Not offered; the catch records the error and returns null.
                throw new Exception();
            }
            catch (Exception exc)
            {                
                LogMessage("GetEnrollDataStr: " + exc.Message, exc);
                _lastError = LastError.Generic;                
                _lastErrorString = GetStringFromLastError();
                ErrorConnectingDevice(this, new DeviceConnErrorEventArgs(_idDevice, _name, _ip, DateTime.Now, _lastErrorString));
                return null;
            }
        }

        public override bool SetUserInfo(int dwEnrollNumber, string name, string password, int privilege, bool enabled, string RFIDCardnumber, string startTime, string endTime)
        {
            // Both SetUserInfo overloads report success without sending anything; enrollment goes
            // through SetCompleteUserInfo instead.
            return true;
        }

        public override bool SetUserInfo(int dwEnrollNumber, string name, string password, int privilege, bool enabled, string RFIDCardnumber, bool hasAccess, string group, string startTime, string endTime)
        {            
            return true;
        }

        public override bool StartIdentifyMode()
        {
            try
            {
                // Not offered; the catch records LastError.Generic, raises the error event and
                // returns false.
                throw new Exception();
            }
            catch (Exception exc)
            {                
                LogMessage("StartIdentifyMode: " + exc.Message, exc);
                _lastError = LastError.Generic;
                _lastErrorString = GetStringFromLastError();
                ErrorConnectingDevice(this, new DeviceConnErrorEventArgs(_idDevice, _name, _ip, DateTime.Now, _lastErrorString));
                return false;
            }
        }

        public override bool StartEnroll(int userId, int fingerID)
        {            
            try
            {                
                // Reports success without starting anything; the scan itself is done by
                // StartEnrollWithReturn.
                return true;
            }
            catch (Exception exc)
            {                
                LogMessage("Suprema BionEntry:  StartEnroll  ", exc);
                _lastError = LastError.StartEnroll;
                _lastErrorString = GetStringFromLastError();
                ErrorConnectingDevice(this, new DeviceConnErrorEventArgs(_idDevice, _name, _ip, DateTime.Now, _lastErrorString));
                return false;
            }
        }
        /// <summary>
        /// Captures a fingerprint on the terminal and returns its template bytes. It returns an
        /// empty array when the SDK rejects a step and null when an exception is caught.
        /// </summary>
        public override byte[] StartEnrollWithReturn(int userId, int fingerID)
        {
            try
            {
                BS2FingerprintTemplateFormatEnum templateFormat = BS2FingerprintTemplateFormatEnum.FORMAT_SUPREMA;
                _templateFinal = new byte[768];

                BS2FingerprintConfig fingerprintConfig;
                
                // The template format is read from the device's fingerprint configuration so scans
                // produce the format the device expects.
                BS2ErrorCode result = (BS2ErrorCode)API.BS2_GetFingerprintConfig(_sdkContext, deviceID, out fingerprintConfig);
                if (result != BS2ErrorCode.BS_SDK_SUCCESS)
                {
                    LogMessage("Got error, " + result);
                    _templateFinal = new byte[0];
                    return _templateFinal;
                }
                
                templateFormat = (BS2FingerprintTemplateFormatEnum)fingerprintConfig.templateFormat;
                
                BS2Fingerprint fpScanned = Util.AllocateStructure<BS2Fingerprint>();
                
                // i only advances on a successful scan; a low-quality capture is logged and the
                // same index is scanned again, while any other error returns an empty array.
                for (uint i = 0; i < NUMBER_OF_SCANS;)
                {
                    LogMessage("Trying to scan finger.");
                    // Both scans go into the same fpScanned struct with index i; 40 is passed as
                    // given.
                    result = (BS2ErrorCode)API.BS2_ScanFingerprint(_sdkContext, deviceID, ref fpScanned, i, 40, (byte)templateFormat, cbFingerOnReadyToScan);
                    if (result != BS2ErrorCode.BS_SDK_SUCCESS)
                    {
                        if (result == BS2ErrorCode.BS_SDK_ERROR_EXTRACTION_LOW_QUALITY || result == BS2ErrorCode.BS_SDK_ERROR_CAPTURE_LOW_QUALITY)
                        {
                            LogMessage("Bad fingerprint quality. Try again");
                        }
                        else
                        {
                            LogMessage("Got error, " + result);
                            _templateFinal = new byte[0];
                            return _templateFinal;
                        }
                    }
                    else
                    {
                        ++i;
                    }
                }

                // After the scans the device is asked to verify the combined template; only a
                // verified template is returned.
                result = (BS2ErrorCode)API.BS2_VerifyFingerprint(_sdkContext, deviceID, ref fpScanned);
                if (result != BS2ErrorCode.BS_SDK_SUCCESS)
                {
                    LogMessage("Error getting fingerprint");
                    _templateFinal = new byte[0];
                    return _templateFinal;
                }

                // The returned array is the template data of the scanned struct, also kept in
                // _templateFinal.
                _templateFinal = fpScanned.data;

                return _templateFinal;
            }
            catch(Exception exc)
            {
                LogMessage("Suprema Biolite:  StartEnroll  ", exc);
                _lastError = LastError.StartEnroll;
                _lastErrorString = GetStringFromLastError();
                ErrorConnectingDevice(this, new DeviceConnErrorEventArgs(_idDevice, _name, _ip, DateTime.Now, _lastErrorString));
                return null;
            }
        }

        public override bool SetEnrollData(int dwEnrollNumber, int dwBackupNumber, int dwMachinePrivilege, string dwEnrollData, int dwPassword)
        {            
            try
            {                
                // Reports success without sending the enroll data.
                return true;
            }
            catch (Exception exc)
            {                
                LogMessage("SetEnrollData: " + exc.Message, exc);
                _lastError = LastError.Generic;
                _lastErrorString = GetStringFromLastError();
                ErrorConnectingDevice(this, new DeviceConnErrorEventArgs(_idDevice, _name, _ip, DateTime.Now, _lastErrorString));
                return false;
            }
        }

        public override bool SetEnrollData(int dwEnrollNumber, int dwBackupNumber, int dwMachinePrivilege, string dwEnrollData, int dwPassword, byte[] templateBytes)
        {
            // The template and face overloads report failure without contacting the device.
            return false;
        }
        public override bool SetFace(int machineNumber, int dwEnrollNumber, int faceIndex, string strFaceData, int length)
        {
            return false;
        }
        public override bool Restart()
        {            
            try
            {                
                // Returns whether the reboot request succeeded; failures are logged but not raised
                // as error events.
                BS2ErrorCode result = (BS2ErrorCode)API.BS2_RebootDevice(_sdkContext, deviceID);
                LogMessage("Restart result: " + result);
                return result == BS2ErrorCode.BS_SDK_SUCCESS;
            }
            catch (Exception exc)
            {                
                LogMessage("Restart: " + exc.Message, exc);
                _lastError = LastError.ClearLog;                
                _lastErrorString = GetStringFromLastError();
                ErrorConnectingDevice(this, new DeviceConnErrorEventArgs(_idDevice, _name, _ip, DateTime.Now, _lastErrorString));
                return false;
            }
        }

        /// <summary>
        ///     Implements API.
        /// </summary>
        public override void SetCardNumber(int index, uint cardNumber)
        {
        }

        public override bool RefreshData()
        {
            return false;
        }

        public override bool ReleaseMovimentsOnBuffer()
        {            
            try
            {                
                // Not offered; the catch records LastError.Generic, raises the error event and
                // returns false.
                throw new Exception();
            }
            catch (Exception exc)
            {                
                LogMessage("ReleaseMovimentsOnBuffer: " + exc.Message, exc);
                _lastError = LastError.Generic;                
                _lastErrorString = GetStringFromLastError();
                ErrorConnectingDevice(this, new DeviceConnErrorEventArgs(_idDevice, _name, _ip, DateTime.Now, _lastErrorString));
                return false;
            }
        }

        public override bool RemoveIDFromHashTable(string key)
        {            
            try
            {
                throw new Exception();
            }
            catch (Exception exc)
            {                
                LogMessage("RemoveIDFromHashTable: " + exc.Message, exc);
                _lastError = LastError.Generic;                
                _lastErrorString = GetStringFromLastError();
                ErrorConnectingDevice(this, new DeviceConnErrorEventArgs(_idDevice, _name, _ip, DateTime.Now, _lastErrorString));
                return false;
            }
        }

        public override bool CancelOperation()
        {            
            try
            {                
                // Not offered; the catch records LastError.CancelEnrollment and returns false.
                throw new Exception();
            }
            catch (Exception exc)
            {                
                LogMessage("CancelOperation: " + exc.Message, exc);
                _lastError = LastError.CancelEnrollment;                
                _lastErrorString = GetStringFromLastError();
                ErrorConnectingDevice(this, new DeviceConnErrorEventArgs(_idDevice, _name, _ip, DateTime.Now, _lastErrorString));
                return false;
            }
        }

        public override bool ClearAdministrators()
        {            
            try
            {
                throw new Exception();
            }
            catch (Exception exc)
            {                
                LogMessage("ClearAdministrators: " + exc.Message, exc);
                _lastError = LastError.Generic;                
                _lastErrorString = GetStringFromLastError();
                ErrorConnectingDevice(this, new DeviceConnErrorEventArgs(_idDevice, _name, _ip, DateTime.Now, _lastErrorString));
                return false;
            }
        }

        public override int GetDeviceInfo(int dwInfo)
        {            
            try
            {                
                throw new Exception();
            }
            catch (Exception exc)
            {                
                LogMessage("GetDeviceInfo: " + exc.Message, exc);
                _lastError = LastError.Generic;                
                _lastErrorString = GetStringFromLastError();
                ErrorConnectingDevice(this, new DeviceConnErrorEventArgs(_idDevice, _name, _ip, DateTime.Now, _lastErrorString));
                return -1;
            }
        }

        public override bool SetUserTZ(int enrollNumber, ArrayList timeZoneIds){

            try
            {                
                // Not offered; the immediate throw raises the error event, but the catch returns
                // true.
                throw new Exception();
            }
            catch (Exception exc)
            {                
                LogMessage("SetUserTZ: " + exc.Message, exc);
                _lastError = LastError.Generic;                
                _lastErrorString = GetStringFromLastError();
                ErrorConnectingDevice(this, new DeviceConnErrorEventArgs(_idDevice, _name, _ip, DateTime.Now, _lastErrorString));
                return true;
            }
        }

        public override bool EnableUser(int enrollNumber, bool enable)
        {            
            try
            {
                // Not offered; the catch raises the error event and returns true.
                throw new Exception();
            }
            catch (Exception exc)
            {                
                LogMessage("EnableUser: " + exc.Message, exc);
                _lastError = LastError.Generic;                
                _lastErrorString = GetStringFromLastError();
                ErrorConnectingDevice(this, new DeviceConnErrorEventArgs(_idDevice, _name, _ip, DateTime.Now, _lastErrorString));
                return true;
            }
        }
        public override DataTable GetNewRecords()
        {            
            try
            {
                // The immediate throw raises the error event, then the catch returns the full
                // device log from GetGeneralLogData, whose date arguments are not used.
                throw new Exception();
            }
            catch (Exception exc)
            {                
                LogMessage("GetNewRecords: " + exc.Message, exc);
                _lastError = LastError.Generic;                
                _lastErrorString = GetStringFromLastError();
                ErrorConnectingDevice(this, new DeviceConnErrorEventArgs(_idDevice, _name, _ip, DateTime.Now, _lastErrorString));
                return GetGeneralLogData(false, DateTime.Now, DateTime.Now);
            }
        }
        public override bool Restart(String idDevice)
        {            
            try
            {                
                // The idDevice argument is not used; the connected deviceID is rebooted, and a
                // rejected request throws into the catch, which raises the error event.
                BS2ErrorCode result = (BS2ErrorCode)API.BS2_RebootDevice(_sdkContext, deviceID);
                if (result != BS2ErrorCode.BS_SDK_SUCCESS)
                {
                    throw new Exception();
                }
                    
                return true;
            }
            catch (Exception exc)
            {                
                LogMessage("Restart: " + exc.Message, exc);
                _lastError = LastError.ClearLog;                
                _lastErrorString = GetStringFromLastError();
                ErrorConnectingDevice(this, new DeviceConnErrorEventArgs(_idDevice, _name, _ip, DateTime.Now, _lastErrorString));
                return false;
            }
        }

        public override bool UnlockDoor(String idDevice, int delay, int doorNumber, bool manualClosing){

            try
            {
                throw new Exception();
            }
            catch (Exception exc)
            {                
                LogMessage("UnlockDoor: " + exc.Message, exc);
                _lastError = LastError.Generic;                
                _lastErrorString = GetStringFromLastError();
                ErrorConnectingDevice(this, new DeviceConnErrorEventArgs(_idDevice, _name, _ip, DateTime.Now, _lastErrorString));
                return true;
            }
        }

        public override bool SetTimeZone(String idTimeZone, int Sun1, int Sun2, int Sun3, int Mon1, int Mon2,
                int Mon3, int Tue1, int Tue2, int Tue3, int Wed1, int Wed2, int Wed3, int Thu1, int Thu2, int Thu3,
                int Fri1, int Fri2, int Fri3, int Sat1, int Sat2, int Sat3, int Hol1Time1, int Hol1Time2, int Hol1Time3,
                int Hol2Time1, int Hol2Time2, int Hol2Time3, int Hol3Time1, int Hol3Time2, int Hol3Time3)
        {
            try
            {
                throw new Exception();
            }
            catch (Exception exc)
            {                
                LogMessage("SetTimeZone: " + exc.Message, exc);
                _lastError = LastError.Generic;                
                _lastErrorString = GetStringFromLastError();
                ErrorConnectingDevice(this, new DeviceConnErrorEventArgs(_idDevice, _name, _ip, DateTime.Now, _lastErrorString));
                return true;
            }
        }

        public override bool SetUserAuthorize(String idEmployee, String idTimeZone, int AuthorizeDoorId)
        {            
            try
            {
                throw new Exception();
            }
            catch (Exception exc)
            {                
                LogMessage("SetUserAuthorize: " + exc.Message, exc);                
                _lastError = LastError.Generic;                
                _lastErrorString = GetStringFromLastError();
                ErrorConnectingDevice(this, new DeviceConnErrorEventArgs(_idDevice, _name, _ip, DateTime.Now, _lastErrorString));
                return true;
            }
        }
        
        public override bool SetEnrollData(int dwEnrollNumber, int dwBackupNumber, int dwMachinePrivilege, string dwEnrollData, int dwPassword, byte[] templateBytes, int versionFingerPrint)
        {
            try
            {
                throw new Exception();
            }
            catch
            {                
                _lastError = LastError.ReadFingerPrint;
                _lastErrorString = GetStringFromLastError();
                ErrorConnectingDevice(this, new DeviceConnErrorEventArgs(_idDevice, _name, _ip, DateTime.Now, _lastErrorString));
                return false;
            }
        }

        public override bool CheckConnection()
        {
            // In push mode the check goes through the shared server, which is started first if it
            // is not running, and asks whether this IP is connected.
            if (_supremaMode == (int)supremaMode.push)
            {
                if (!_supremaServer.startServer)
                {
                    _supremaServer.startService();
                }

                return _supremaServer.checkConnect(_ip);
            }
            else {
                uint datetime = 0;
                // Otherwise the check reads the device clock; the time itself is thrown away and
                // only the success of the request counts.
                BS2ErrorCode result = (BS2ErrorCode)API.BS2_GetDeviceTime(_sdkContext, deviceID, out datetime);
                if (result == BS2ErrorCode.BS_SDK_SUCCESS)
                {
                    return true;
                }
                else return false;
            }
        }

        public override String ReadTag()
        {
            try
            {
                // Tag reading is not offered; the catch records the error and returns an empty
                // string.
                throw new Exception();
            }
            catch
            {
                _lastError = LastError.Generic;
                _lastErrorString = GetStringFromLastError();
                ErrorConnectingDevice(this, new DeviceConnErrorEventArgs(_idDevice, _name, _ip, DateTime.Now, _lastErrorString));
                return "";
            }
        }

        public override bool WriteTag(string tagNumber)
        {
            try
            {
                // Tag writing is not offered; the catch records the error and returns false.
                throw new Exception();

            }
            catch
            {
                _lastError = LastError.Generic;
                _lastErrorString = GetStringFromLastError();
                ErrorConnectingDevice(this, new DeviceConnErrorEventArgs(_idDevice, _name, _ip, DateTime.Now, _lastErrorString));
                return false;
            }
        }

        public override string ReadSystemInfo()
        {
            try
            {                
                // System info and configuration are not read from the device; both return an empty
                // string.
                return "";
            }
            catch
            {
                _lastError = LastError.Generic;
                _lastErrorString = GetStringFromLastError();
                ErrorConnectingDevice(this, new DeviceConnErrorEventArgs(_idDevice, _name, _ip, DateTime.Now, _lastErrorString));
                return "";
            }
        }

        public override string ReadConfig()
        {
            try
            {                
                return "";
            }
            catch
            {
                _lastError = LastError.Generic;
                _lastErrorString = GetStringFromLastError();
                ErrorConnectingDevice(this, new DeviceConnErrorEventArgs(_idDevice, _name, _ip, DateTime.Now, _lastErrorString));
                return "";
            }
        }
        public override bool SetConfigurations(bool dhcp, bool useServer, bool syncTime, string ipAddress, string gateway, string subnetMask, string serverIP, string port)
        {
            try
            {                
                // The settings are not sent; the call reports success.
                return true;
            }
            catch
            {
                _lastError = LastError.Generic;
                _lastErrorString = GetStringFromLastError();
                ErrorConnectingDevice(this, new DeviceConnErrorEventArgs(_idDevice, _name, _ip, DateTime.Now, _lastErrorString));
                return true;
            }
        }
        public override bool setInbioMultiCard(string index, string doorId, string group1, string group2, string group3, string group4, string group5)
        {
            try
            {
                // Multi-card setup is not offered; the catch raises the error event but returns
                // true.
                throw new Exception();

            }
            catch
            {
                _lastError = LastError.Generic;
                _lastErrorString = GetStringFromLastError();
                ErrorConnectingDevice(this, new DeviceConnErrorEventArgs(_idDevice, _name, _ip, DateTime.Now, _lastErrorString));
                return true;
            }
        }

        public override bool deleteInbioMultiCard(string index, string group)
        {
            try
            {
                // Handled the same way as setInbioMultiCard.
                throw new Exception();

            }
            catch
            {
                _lastError = LastError.Generic;
                _lastErrorString = GetStringFromLastError();
                ErrorConnectingDevice(this, new DeviceConnErrorEventArgs(_idDevice, _name, _ip, DateTime.Now, _lastErrorString));
                return true;
            }
        }

        public override bool SetPalm(int machineNumber, int dwEnrollNumber, int index, string template)
        {
            try
            {                
                // Palm templates are not offered; the catch raises the error event and returns
                // false.
                throw new Exception();

            }
            catch
            {
                _lastError = LastError.Generic;
                _lastErrorString = GetStringFromLastError();
                ErrorConnectingDevice(this, new DeviceConnErrorEventArgs(_idDevice, _name, _ip, DateTime.Now, _lastErrorString));
                return false;
            }
        }

        public override bool InbioData(int type, string tableName, string data, string filter, string options, out string strResult)
        {
            // strResult is set before the try because an out parameter must be assigned on every
            // path, including the catch.
            strResult = "";

            try
            {
                throw new Exception();
            }
            catch
            {
                _lastError = LastError.Generic;
                _lastErrorString = GetStringFromLastError();
                ErrorConnectingDevice(this, new DeviceConnErrorEventArgs(_idDevice, _name, _ip, DateTime.Now, _lastErrorString));
                return false;
            }

        }

        public override bool SendInbioInformation()
        {
            // The LED panel, screenshot and information calls do nothing and return fixed values.
            return true;
        }
        public override String ScreenShot(String path)
        {
            return "";
        }
        public override Boolean SendTextLedPanel(int window, String text, String color, int font)
        {
            return true;
        }

        public override Boolean SendStaticTextLedPanel(int window, String text, String color, int font, int width, int height)
        {
            return true;
        }

        public override Boolean SendPictureLedPanel(int window, int width, int height, String picture)
        {
            return true;
        }
        public override bool SupremaRemoveDoor()
        {
            // Removes all doors configured on the device and returns whether the SDK accepted the
            // request.
            BS2ErrorCode result = (BS2ErrorCode)API.BS2_RemoveAllDoor(_sdkContext, deviceID);
            return result == BS2ErrorCode.BS_SDK_SUCCESS;
        }

        /// <summary>
        ///     Implements API.
        /// </summary>
        public override bool SupremaAddDoor(string doorName, int timeout, int relay, int doorPort, int doorSwitchType, string supremaSecureIO,
           bool supremaDoorRelayFromSecureIO, bool supremaExitButtonFromSecureIO, int supremaSensorRelay, int supremaSensorSwitchType, bool supremaSensorFromSecureIO)
        {
            // Builds a single door with ID 1, whose entry and exit devices are the connected
            // terminal, and sends it with BS2_SetDoor; any earlier door with ID 1 is replaced by
            // what the SDK does with it.
            BS2Door door = Util.AllocateStructure<BS2Door>();
            door.doorID = 1;

            // The name is encoded as UTF-8 into the zeroed 144-byte field; Array.Copy throws if
            // the encoded name is longer than the field.
            byte[] doorName_ascii = System.Text.Encoding.UTF8.GetBytes(doorName);
            Array.Clear(door.name, 0, 144);
            Array.Copy(doorName_ascii, door.name, doorName_ascii.Length);

            uint doorsDevice = deviceID;

            // A numeric supremaSecureIO gives the ID of the device that may hold the relay, sensor
            // or button; for example "543" with the relay flag set puts the relay on device 543,
            // while null, empty or non-numeric text keeps the terminal.
            if (supremaSecureIO != null &&  supremaSecureIO.Length > 0 && uint.TryParse(supremaSecureIO, out uint valueOfSecureIO))
            {
                doorsDevice = valueOfSecureIO;
            }

            door.entryDeviceID = deviceID;
            door.exitDeviceID = deviceID;
            // The same timeout is used for auto-lock and held-open.
            door.autoLockTimeout = (uint)timeout;
            door.heldOpenTimeout = (uint)timeout;
            door.instantLock = 1;
            door.relay.deviceID = supremaDoorRelayFromSecureIO ? doorsDevice : deviceID;
            // Port and switch values pass through text into Convert.ToByte, which throws for
            // values outside 0 to 255; the method has no catch, so the exception reaches the
            // caller.
            door.relay.port = Convert.ToByte(relay.ToString());
            door.sensor.deviceID = supremaSensorFromSecureIO ? doorsDevice : deviceID;
            door.sensor.port = Convert.ToByte(supremaSensorRelay.ToString());
            door.sensor.switchType = Convert.ToByte(supremaSensorSwitchType.ToString());
            door.sensor.apbUseDoorSensor = 1;
            door.button.deviceID = supremaExitButtonFromSecureIO ? doorsDevice : deviceID;
            door.button.port = Convert.ToByte(doorPort.ToString());
            door.button.switchType = Convert.ToByte(doorSwitchType.ToString());

            door.lockFlags = (int)DoorFlag.NONE;
            door.unlockFlags = (int)DoorFlag.NONE;
            // Both five-entry alarm arrays are set to type 0.
            for (int i = 0; i < 5; ++i)
            {
                door.forcedOpenAlarm[i].type = 0;
            }
            for (int i = 0; i < 5; ++i)
            {
                door.heldOpenAlarm[i].type = 0;
            }
            door.unconditionalLock = 0; // off
            door.dualAuthDevice = 0; // off
            door.dualAuthScheduleID = 0;
            door.dualAuthTimeout = 0;
            door.dualAuthApprovalType = 0;
            door.numDualAuthApprovalGroups = 0;

            // The struct is marshalled into unmanaged memory because BS2_SetDoor takes a pointer
            // and a count; the memory is freed after the call.
            int doorSize = Marshal.SizeOf(typeof(BS2Door));
            IntPtr doorParam = Marshal.AllocHGlobal(doorSize);
            Marshal.StructureToPtr(door, doorParam, false);

            BS2ErrorCode result = (BS2ErrorCode)API.BS2_SetDoor(_sdkContext, deviceID, doorParam, 1);
            LogMessage("SupremaAddDoor result: " + result);
            Marshal.FreeHGlobal(doorParam);
            return result == BS2ErrorCode.BS_SDK_SUCCESS;

        }

        /// <summary>
        ///     Implements API.
        /// </summary>
        public override bool SupremaAuthConfig(string authMode, bool useServerMatching, bool useFullAccess, int authTimeout)
        {
            // Marks the requested authentication schedules and sends the resulting configuration
            // with BS2_SetAuthConfig.
            BS2AuthConfig config = Util.AllocateStructure<BS2AuthConfig>();

            // authMode is a semicolon list of schedule indexes; "1;3" sets authSchedule[1] and
            // authSchedule[3] to 1. An empty or non-numeric entry, or an index past the array,
            // throws to the caller.
            string[] authModes = authMode.Split(';');

            foreach (string mode in authModes)
            {
                var modeIndex = Convert.ToUInt32(mode);
                config.authSchedule[modeIndex] = 1;
            }

            config.useGlobalAPB = 0; // off
            config.globalAPBFailAction = 0; // no reaction
            config.usePrivateAuth = 0; // off
            config.faceDetectionLevel = 0; // none
            // The boolean options are stored as bytes of 1 or 0.
            config.useServerMatching = useServerMatching ? Convert.ToByte(1) : Convert.ToByte(0);
            config.useFullAccess = useFullAccess ? Convert.ToByte(1) : Convert.ToByte(0);
            config.matchTimeout = 5;
            config.authTimeout = Convert.ToByte(authTimeout);
            config.numOperators = 0;

            BS2ErrorCode result = (BS2ErrorCode)API.BS2_SetAuthConfig(_sdkContext, deviceID, ref config);
            LogMessage("SupremaAuthConfig result: " + result);
            return result == BS2ErrorCode.BS_SDK_SUCCESS;
        }

        public override bool SupremSystemConfig(int timezone, bool syncTime, bool useInterphone, bool keyEncrypted, bool useJobCode, bool useAlphanumericID, int cameraFrequency, bool secureTamper)
        {
            // Offsets outside -12 to 12 hours are reset to 0 instead of being sent.
            if (timezone > 12 || timezone < -12)
                timezone = 0;
            BS2SystemConfig config = Util.AllocateStructure<BS2SystemConfig>();

            // The offset is stored in seconds, so a timezone of 2 becomes 7200 and -3 becomes
            // -10800.
            config.timezone = timezone * 60 * 60;
            config.syncTime = syncTime ? (byte)1 : (byte)0;
            config.useInterphone = useInterphone ? (byte)1 : (byte)0;
            config.keyEncrypted = keyEncrypted ? (byte)1 : (byte)0;
            config.useJobCode = useJobCode ? (byte)1 : (byte)0;
            config.useAlphanumericID = useAlphanumericID ? (byte)1 : (byte)0;
            config.cameraFrequency = (uint)cameraFrequency;
            config.secureTamper = secureTamper ? (byte)1 : (byte)0;
            config.useCardOperationMask = 0xFFFFFFFF; // can read all possible cards (0xFFFF is okay too.)

            BS2ErrorCode result = (BS2ErrorCode)API.BS2_SetSystemConfig(_sdkContext, deviceID, ref config);
            LogMessage("SupremSystemConfig result: " + result);
            return result == BS2ErrorCode.BS_SDK_SUCCESS;
        }

        public override bool ClearCountPeople()
        {
            // People counting is not offered; the call reports success.
            return true;

        }

        /// <summary>
        /// Lists the RS485 slave devices, logs each one and turns on OSDP only for the first one
        /// listed, then writes the list back. Returns the ID of the last slave listed, or an empty
        /// string when the read fails or no slave exists.
        /// </summary>
        public override string SupremaFindSlave()
        {
            string slave = string.Empty;

            IntPtr retSlavePtr = IntPtr.Zero;
            uint retSlaveCount = 0;

            Console.WriteLine(string.Format("Trying to get the slave devices."));
            // The SDK returns its own buffer of slave records; it is modified in place and
            // released after the write back.
            BS2ErrorCode result = (BS2ErrorCode)API.BS2_GetSlaveDevice(_sdkContext, deviceID, out retSlavePtr, out retSlaveCount);
            if (result != BS2ErrorCode.BS_SDK_SUCCESS)
            {
                Console.WriteLine(string.Format("Got error({0}).", result));
            }
            else if (retSlaveCount != 0)
            {
                List<Tuple<uint, ushort>> slaveDeviceList = new List<Tuple<uint, ushort>>();
                List<BS2Rs485SlaveDevice> slaveInfos = new List<BS2Rs485SlaveDevice>();

                IntPtr ptr = retSlavePtr;
                int perSlaveInfoSize = Marshal.SizeOf(typeof(BS2Rs485SlaveDevice));
                for (int i = 0; i < retSlaveCount; ++i)
                {
                    BS2Rs485SlaveDevice info = (BS2Rs485SlaveDevice)Marshal.PtrToStructure(ptr, typeof(BS2Rs485SlaveDevice));
                    slaveInfos.Add(info);
                    ptr += perSlaveInfoSize;

                    slaveDeviceList.Add(new Tuple<uint, ushort>(info.deviceID, info.deviceType));
                    // slave is overwritten on each pass, so it ends up holding the last device ID
                    // in the list.
                    slave = info.deviceID.ToString();
                }

                Console.WriteLine("+----------------------------------------------------------------------------------------------------------+");
                for (uint i = 0; i < retSlaveCount; ++i)
                {
                    BS2Rs485SlaveDevice info = slaveInfos[(int)i];

                    // The console line looks up the product name by device type in
                    // API.productNameDictionary for each slave.
                    Console.WriteLine("[{0:000}] ==> SlaveDevice id[{1, 10}] type[{2, 3}] model[{3, 16}] enable[{4}], connected[{5}]",
                                                i, info.deviceID, info.deviceType, API.productNameDictionary[(BS2DeviceTypeEnum)info.deviceType], Convert.ToBoolean(info.enableOSDP), Convert.ToBoolean(info.connected));
                }

                //set slave
                var settingDeviceIds = new HashSet<uint> { slaveInfos[0].deviceID };
                // Only the first slave stays in the enabled set, so with slaves 10, 11 and 12,
                // device 10 gets enableOSDP 1 and the others 0; records already in the right state
                // are not rewritten.
                ptr = retSlavePtr;
                for (int i = 0; i < retSlaveCount; ++i)
                {
                    BS2Rs485SlaveDevice info = (BS2Rs485SlaveDevice)Marshal.PtrToStructure(ptr, typeof(BS2Rs485SlaveDevice));
                    if (settingDeviceIds.Contains(info.deviceID))
                    {
                        if (info.enableOSDP != 1)
                        {
                            info.enableOSDP = 1;
                            Marshal.StructureToPtr(info, ptr, false);
                        }
                    }
                    else
                    {
                        if (info.enableOSDP != 0)
                        {
                            info.enableOSDP = 0;
                            Marshal.StructureToPtr(info, ptr, false);
                        }
                    }

                    ptr += perSlaveInfoSize;
                }

                Console.WriteLine("Trying to set the slave devices.");
                // All records are sent back, including unchanged ones, and the SDK buffer is
                // released right after the call.
                result = (BS2ErrorCode)API.BS2_SetSlaveDevice(_sdkContext, deviceID, retSlavePtr, retSlaveCount);
                API.BS2_ReleaseObject(retSlavePtr);
                if (result != BS2ErrorCode.BS_SDK_SUCCESS)
                {
                    Console.WriteLine("Got error({0}).", result);
                }
            }
            else
            {
                Console.WriteLine(string.Format(">>> There is no slave device in the device."));
            }
            return slave;
        }


        /// <summary>
        /// Reads the RS485 configuration, and writes it back with the new mode only when it
        /// differs, so an unchanged mode costs a single request.
        /// </summary>
        public override bool SupremaSetRS485(int mode)
        {

            LogMessage("Trying to get RS485Config");
            BS2Rs485Config config;
            BS2ErrorCode result = (BS2ErrorCode)API.BS2_GetRS485Config(_sdkContext, deviceID, out config);
            if (result != BS2ErrorCode.BS_SDK_SUCCESS)
            {
                LogMessage(string.Format("Got error({0}).", result));
                return false;
            }

            // A mode that already matches returns true without writing; the requested mode is
            // compared as a byte, so 256 compares as 0.
            if (config.mode == (byte)mode)
            {
                LogMessage(string.Format("RS485 mode is already set to {0}.", mode));
                return true;
            }

            config.mode = (byte)mode;

            result = (BS2ErrorCode)API.BS2_SetRS485Config(_sdkContext, deviceID, ref config);
            if (result != BS2ErrorCode.BS_SDK_SUCCESS)
            {
                LogMessage(string.Format("Got error({0}).", result));
                return false;
            }
            return true;
        }


    }
}
