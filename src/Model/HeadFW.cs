/*
 * Holds the header fields of a firmware image and turns them into a 1024-word parameter block and
 * a checksum. Initial stores the version, addresses, EIP, checksum and bytes in static properties,
 * and GetParameterBuffer and GetImageCheckSum both read them, so Initial must come first.
 */
namespace PRIROLOR.Model
{
    using PRIROLOR.Util;
    using System;
    class HeadFW
    {
        private HeadFW() //构造函数
        {
            // These are set only when GetInstance first creates the object.
            PadingValue = 0xffffffff;
            ReadyFlag = 0xffffffff;
        }
        private static HeadFW instance;
        public static HeadFW GetInstance()
        {
            if (instance == null)
            {
                instance = new HeadFW();
            }
            return instance;
        }
        public static void Initial(string version, uint startAddress, uint endAddress, uint EIP, uint checkSum, byte[] binBytes)
        {
            // The text has phder removed and the rest is read as hex, so phder0102 becomes 0x102;
            // non-hex text throws FormatException.
            Version = Convert.ToUInt32(version.Replace("phder", ""), 16);
            StartAddress = startAddress;
            EndAddress = endAddress;
            EIPAddress = EIP;
            CheckSum = checkSum;
            BinBytes = binBytes;
        }

        public static byte[] GetParameterBuffer()
        {
            // Words 0-4 carry the header fields, and words 5-1023 stay 0xFFFFFFFF.
            uint[] parameter = new uint[1024];
            for (int i = 0; i < 1024; i++)
            {
                parameter[i] = 0xffffffff;
            }
            parameter[0] = Version;
            parameter[1] = StartAddress;
            parameter[2] = EndAddress;
            parameter[3] = EIPAddress;
            parameter[4] = CheckSum;
            return TransHelper.UInt32ArrToBytes(parameter);
        }
        public static uint GetImageCheckSum()
        {
            uint[] parameter = new uint[1024];
            for (int i = 0; i < 1024; i++)
            {
                parameter[i] = 0xffffffff;
            }
            parameter[0] = Version;
            parameter[1] = StartAddress;
            parameter[2] = EndAddress;
            parameter[3] = EIPAddress;
            parameter[4] = CheckSum;
            uint count = 0;
            // Adds up all 1024 words in uint arithmetic, which wraps in the default unchecked
            // context, and then adds CheckSum a second time. The 1019 padding words add 1019 ×
            // 0xFFFFFFFF, which wraps to subtracting 1019. The result is therefore Version +
            // StartAddress + EndAddress + EIPAddress + 2 × CheckSum − 1019, modulo 2^32.
            for (int i = 0; i < 1024; i++)
            {
                count += parameter[i];
            }
            uint total = 0;
            total = count + CheckSum;
            return total;
        }
        public static uint Version { set; get; }
        public static uint StartAddress { set; get; }
        public static uint EndAddress { set; get; }
        public static uint EIPAddress { set; get; }
        public static uint CheckSum { set; get; }
        public static uint PadingValue{ set; get; }
        public static uint ReadyFlag { set; get; }
        public static byte[] BinBytes { set; get; }
    }
}
