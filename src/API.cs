/*
 * Declares the sequential-layout structs and flag values used for Windows SetupAPI and HID
 * interop, so field order matches the native memory layout.
 */
using System;
using System.Runtime.InteropServices;
using System.Windows;
using System.Runtime.CompilerServices;
using System.Windows.Threading;
using System.Collections.Concurrent;

namespace PRIROLOR
{
    [StructLayout(LayoutKind.Sequential)]
    public struct HIDD_ATTRIBUTES
    {
        /// <summary>
        /// Size is an int while the three IDs are 16-bit values, so the struct packs into 10 bytes
        /// of fields.
        /// </summary>
        public int Size;
        public UInt16 VendorID;
        public UInt16 ProductID;
        public UInt16 VersionNumber;
    }
    /// <summary>
    /// The values are single bits, so they can be OR-ed together into one flags argument.
    /// </summary>
    public enum DIGCF
    {
        DIGCF_DEFAULT = 0x00000001,  // only valid with DIGCF_DEVICEINTERFACE
        DIGCF_PRESENT = 0x00000002,
        DIGCF_ALLCLASSES = 0x00000004,
        DIGCF_PROFILE = 0x00000008,
        DIGCF_DEVICEINTERFACE = 0x00000010,
    }
    [StructLayout(LayoutKind.Sequential)]
    public struct DEV_BROADCAST_HDR
    {
        public Int32 dbcc_size;
        public Int32 dbcc_devicetype;
        public Int32 dbcc_reserved;
    }
    [StructLayout(LayoutKind.Sequential)]
    public struct SP_DEVICE_INTERFACE_DATA
    {
        public Int32 cbSize;
        public Guid interfaceClassGuid;
        public Int32 flags;
        public Int32 reserved;
    }
    /// <summary>
    /// Pack = 2 makes this struct 6 bytes instead of the 8 that default alignment would give;
    /// devicePath holds only the first 16-bit character of the path.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 2)]
    internal struct SP_DEVICE_INTERFACE_DETAIL_DATA
    {
        internal Int32 cbSize;
        internal Int16 devicePath;
    }
}
