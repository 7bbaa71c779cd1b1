// STAND-IN: the helpers of Suprema's BioStar 2 SDK C# wrapper, written from what SupremaFirmware2DeviceConnector calls.
using System;
using System.IO;
using System.Runtime.InteropServices;

namespace SupremaServer
{
    public static class Util
    {
        private static readonly DateTime Epoch = new DateTime(1970, 1, 1, 0, 0, 0);

        /// <summary>
        /// Seconds from 1970-01-01 to the terminal's wall clock time given.
        /// </summary>
        public static double ConvertToUnixTimestamp(DateTime dateTime)
        {
            return Math.Floor((dateTime - Epoch).TotalSeconds);
        }

        public static DateTime ConvertFromUnixTimestamp(double timestamp)
        {
            return Epoch.AddSeconds(timestamp);
        }

        /// <summary>
        /// A zeroed struct whose fixed arrays exist, as the SDK's functions expect.
        /// </summary>
        public static T AllocateStructure<T>() where T : struct
        {
            int size = Marshal.SizeOf(typeof(T));
            IntPtr ptr = Marshal.AllocHGlobal(size);
            try
            {
                Marshal.Copy(new byte[size], 0, ptr, size);
                return (T)Marshal.PtrToStructure(ptr, typeof(T));
            }
            finally
            {
                Marshal.FreeHGlobal(ptr);
            }
        }

        public static T[] AllocateStructureArray<T>(int count) where T : struct
        {
            T[] array = new T[count];
            for (int i = 0; i < count; i++)
            {
                array[i] = AllocateStructure<T>();
            }
            return array;
        }

        /// <summary>
        /// Reads a file into unmanaged memory.
        /// </summary>
        public static bool LoadBinary(string filePath, out IntPtr binaryData, out uint binaryDataLen)
        {
            binaryData = IntPtr.Zero;
            binaryDataLen = 0;
            if (!File.Exists(filePath))
                return false;

            byte[] bytes = File.ReadAllBytes(filePath);
            binaryData = Marshal.AllocHGlobal(Math.Max(bytes.Length, 1));
            Marshal.Copy(bytes, 0, binaryData, bytes.Length);
            binaryDataLen = (uint)bytes.Length;
            return true;
        }

        public static void CopyMemory(IntPtr destination, IntPtr source, uint length)
        {
            byte[] buffer = new byte[length];
            Marshal.Copy(source, buffer, 0, (int)length);
            Marshal.Copy(buffer, 0, destination, (int)length);
        }

        public static T ConvertTo<T>(byte[] bytes) where T : struct
        {
            GCHandle handle = GCHandle.Alloc(bytes, GCHandleType.Pinned);
            try
            {
                return (T)Marshal.PtrToStructure(handle.AddrOfPinnedObject(), typeof(T));
            }
            finally
            {
                handle.Free();
            }
        }
    }
}
