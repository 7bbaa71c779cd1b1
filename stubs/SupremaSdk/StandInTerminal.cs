// STAND-IN: a Suprema terminal (BioStar 2 firmware), kept in memory, which the stand-in SDK (API) talks to.
// The public members are the host's part: a test or the example places a terminal at an ip:port, does what a
// person does at it (authenticates, presents a card, places a finger), adds RS485 slaves and reads what it stores.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Text;

namespace SupremaServer
{
    public class StandInTerminal
    {
        /// <summary>How long a scan waits for a card or a finger.</summary>
        public static readonly TimeSpan ScanTimeout = TimeSpan.FromSeconds(1);

        private static readonly Dictionary<string, StandInTerminal> placed = new Dictionary<string, StandInTerminal>();

        public class User
        {
            public string UserID;
            public BS2User Header;
            public BS2UserSetting Setting;
            public string Name;
            public byte[] Pin;
            public List<BS2CSNCard> Cards = new List<BS2CSNCard>();
            public List<BS2Fingerprint> Fingers = new List<BS2Fingerprint>();
            public List<BS2Face> Faces = new List<BS2Face>();
            public List<byte[]> FaceExImages = new List<byte[]>();
            public byte OperatorLevel;
        }

        internal class Finger
        {
            public byte[] Template;
            public byte Quality;
        }

        public readonly uint DeviceID;
        public BS2SimpleDeviceInfo Info;
        public BS2SimpleDeviceInfoEx InfoEx;
        public readonly List<User> Users = new List<User>();
        public readonly List<BS2Event> Log = new List<BS2Event>();
        public readonly List<BS2Door> Doors = new List<BS2Door>();
        public readonly List<BS2Rs485SlaveDevice> Slaves = new List<BS2Rs485SlaveDevice>();
        public BS2AuthConfig AuthConfig = Util.AllocateStructure<BS2AuthConfig>();
        public BS2SystemConfig SystemConfig = Util.AllocateStructure<BS2SystemConfig>();
        public BS2FingerprintConfig FingerprintConfig = Util.AllocateStructure<BS2FingerprintConfig>();
        public BS2Rs485Config Rs485Config = Util.AllocateStructure<BS2Rs485Config>();
        public int Reboots;

        internal TimeSpan clockOffset = TimeSpan.Zero;
        private readonly Dictionary<IntPtr, API.OnLogReceived> monitors = new Dictionary<IntPtr, API.OnLogReceived>();
        internal readonly BlockingCollection<long> cards = new BlockingCollection<long>();
        internal readonly BlockingCollection<Finger> fingers = new BlockingCollection<Finger>();
        private uint lastEventID;

        private StandInTerminal(uint deviceID, bool faceEx)
        {
            DeviceID = deviceID;
            Info.userNameSupported = Info.pinSupported = Info.cardSupported = Info.fingerSupported = Info.faceSupported = 1;
            InfoEx.supported = faceEx ? 16u : 0u;
        }

        /// <summary>
        /// Places a terminal that supports names, PINs, cards, fingerprints and faces (and face-ex when asked)
        /// at the given address, in place of any terminal there before.
        /// </summary>
        public static StandInTerminal Place(string ip, int port, uint deviceID, bool faceEx)
        {
            StandInTerminal terminal = new StandInTerminal(deviceID, faceEx);
            lock (placed)
            {
                placed[ip + ":" + port] = terminal;
            }
            return terminal;
        }

        internal static StandInTerminal At(string ip, int port)
        {
            lock (placed)
            {
                StandInTerminal terminal;
                placed.TryGetValue(ip + ":" + port, out terminal);
                return terminal;
            }
        }

        /// <summary>The terminal's clock.</summary>
        public DateTime Clock
        {
            get { return DateTime.Now + clockOffset; }
        }

        public User FindUser(string userID)
        {
            return Users.Find(user => user.UserID == userID);
        }

        /// <summary>
        /// Someone authenticates at the terminal (or the terminal records another event, with no user): the event
        /// goes into the log and to every monitoring callback.
        /// </summary>
        public void Authenticate(string userID, BS2EventCodeEnum code, BS2TNAKeyEnum key, DateTime? when = null)
        {
            BS2Event log = Util.AllocateStructure<BS2Event>();
            byte[] userIDBytes = Encoding.ASCII.GetBytes(userID);
            Array.Copy(userIDBytes, log.userID, userIDBytes.Length);
            log.dateTime = Convert.ToUInt32(Util.ConvertToUnixTimestamp(when ?? Clock));
            log.deviceID = DeviceID;
            log.code = (ushort)code;
            log.param = (byte)key;
            List<API.OnLogReceived> callbacks;
            lock (Log)
            {
                log.id = ++lastEventID;
                Log.Add(log);
                callbacks = new List<API.OnLogReceived>(monitors.Values);
            }

            IntPtr logPtr = Marshal.AllocHGlobal(Marshal.SizeOf(typeof(BS2Event)));
            Marshal.StructureToPtr(log, logPtr, false);
            foreach (API.OnLogReceived callback in callbacks)
            {
                callback(DeviceID, logPtr);
            }
            Marshal.FreeHGlobal(logPtr);
        }

        /// <summary>Presents a card for the next card scan.</summary>
        public void PresentCard(long cardNumber)
        {
            cards.Add(cardNumber);
        }

        /// <summary>Places a finger (a 384-byte template, read at the given quality) for the next fingerprint scan.</summary>
        public void PlaceFinger(byte[] template, byte quality)
        {
            fingers.Add(new Finger { Template = template, Quality = quality });
        }

        public void AddSlave(uint deviceID, BS2DeviceTypeEnum deviceType, bool enableOSDP)
        {
            Slaves.Add(new BS2Rs485SlaveDevice { deviceID = deviceID, deviceType = (ushort)deviceType, enableOSDP = enableOSDP ? (byte)1 : (byte)0, connected = 1 });
        }

        /// <summary>Sends the events logged from now on to the context's callback; null stops sending them.</summary>
        internal void Monitor(IntPtr context, API.OnLogReceived callback)
        {
            lock (Log)
            {
                if (callback == null)
                    monitors.Remove(context);
                else
                    monitors[context] = callback;
            }
        }

        internal List<BS2Event> EventsAfter(uint eventID, uint amount)
        {
            lock (Log)
            {
                List<BS2Event> events = Log.FindAll(log => log.id > eventID);
                return events.GetRange(0, (int)Math.Min(amount, (uint)events.Count));
            }
        }
    }
}
