/*
 * Builds fixed-layout command frames for reading IFX-related data from the chip, and keeps
 * read-back state in static properties. Each builder fills a 12-byte header: an op byte, a uid
 * byte from ConfigResource, two zero bytes, a little-endian 32-bit address and a little-endian
 * 32-bit length. It then copies the payload at offset 0x0C and reports the used length through the
 * ref parameter. That length can be shorter than the returned array. All state is static, so
 * GetInstance matters only because its first call runs the constructor that creates ReadBack.
 */
using System;
using System.Collections.Generic;

namespace PRIROLOR.Model
{
    class IFX
    {
        private static IFX instance;

        /// <summary>
        /// The first call creates the instance and, through the constructor, a new empty ReadBack
        /// list. Later calls return the same object and leave ReadBack as it is.
        /// </summary>
        public static IFX GetInstance()
        {
            if (instance == null)
            {
                instance = new IFX();
            }

            return instance;
        }

        public enum IFXReadType
        {
            PRom = 0,
            DRom = 1,
            IFXRom = 2
        }

        /// <summary>
        /// Assigns the static ReadBack, so ReadBack is null until GetInstance has run once.
        /// </summary>
        private IFX()
        {
            ReadBack = new List<byte>();
        }

        public static List<byte> ReadBack { get; set; }

        public static int PROMReadSize { get; set; }
        public static int DROMReadSize { get; set; }
        public static int IFXROMReadSize { get; set; }
        public static IFXReadType ReadType { get; set; }
        public static uint ReadLengthMax { get; set; }

        /// <summary>
        /// These three lists are not initialized in this class and stay null until something
        /// assigns them.
        /// </summary>
        public static List<byte> PRomReadBack { get; set; }
        public static List<byte> DRomReadBack { get; set; }
        public static List<byte> IFXRomReadBack { get; set; }

        public static uint ReadLength { get; set; }

        /// <summary>
        /// Returns the whole buffer and sets dataLen to the count of bytes that belong to the
        /// frame.
        /// </summary>
        public static byte[] GetIFXReadPrepareCmdData(ref UInt16 dataLen)
        {
            // The buffer is 0x15 = 21 bytes, but dataLen counts only the 12 header bytes plus the
            // 5 payload bytes (17). The last four bytes stay zero and are not counted.
            byte[] data_buffer = new byte[0x15];
            data_buffer[0] = 0x00;
            data_buffer[1] = (byte)ConfigResource.chipResource.content.info.from_kuid;
            data_buffer[2] = 0;
            data_buffer[3] = 0;

            // Written little-endian, so bytes 4 to 7 become 0x0F, 0x0F, 0xF0, 0xF0.
            uint data_addr = 0xF0F00F0F;
            data_buffer[4] = (byte)(data_addr & 0x000000ff);
            data_buffer[5] = (byte)((data_addr & 0x0000ff00) >> 8);
            data_buffer[6] = (byte)((data_addr & 0x00ff0000) >> 16);
            data_buffer[7] = (byte)((data_addr & 0xff000000) >> 24);

            uint data_len = 0x05; // 默认值
            data_buffer[8] = (byte)(data_len & 0x000000ff);
            data_buffer[9] = (byte)((data_len & 0x0000ff00) >> 8);
            data_buffer[10] = (byte)((data_len & 0x00ff0000) >> 16);
            data_buffer[11] = (byte)((data_len & 0xff000000) >> 24);

            uint[] chk_arr = new uint[2];
            chk_arr[0] = 0xA55A;
            chk_arr[1] = (uint)1;

            // TransHelper turns the two words into bytes, and only the first five of those bytes
            // (data_len) are copied to offsets 0x0C to 0x10. The converted array must have at
            // least five bytes, or Array.Copy throws.
            byte[] temp = PRIROLOR.Util.TransHelper.UInt32ArrToBytes(chk_arr);
            Array.Copy(temp, 0, data_buffer, 0x0C, (int)data_len);

            // 0x05 + 0x0C gives dataLen = 17.
            dataLen = (UInt16)(data_len + 0x0C);
            return data_buffer;
        }

        public static byte[] GetIFXReadCheckSumCmdData(ref UInt16 dataLen)   //读字面量 检查数据是否正常
        {
            // A 20-byte buffer: 12 header bytes plus 4 payload bytes give dataLen 16, and the last
            // four bytes are left zero and not counted.
            byte[] data_buffer = new byte[0x014];

            // Unlike the prepare frame, which uses op 0x00 and from_kuid, the three read frames
            // use op 0x01 and from_ruid.
            data_buffer[0] = 0x01;
            data_buffer[1] = (byte)ConfigResource.chipResource.content.info.from_ruid;
            data_buffer[2] = 0x00;
            data_buffer[3] = 0x00;

            // Reads four bytes starting at RollNumberBase.
            uint data_addr = ConfigResource.chipResource.content.info.RollNumberBase;
            data_buffer[4] = (byte)(data_addr & 0x000000ff);
            data_buffer[5] = (byte)((data_addr & 0x0000ff00) >> 8);
            data_buffer[6] = (byte)((data_addr & 0x00ff0000) >> 16);
            data_buffer[7] = (byte)((data_addr & 0xff000000) >> 24);

            uint data_len = 0x04;
            data_buffer[8] = (byte)(data_len & 0x000000ff);
            data_buffer[9] = (byte)((data_len & 0x0000ff00) >> 8);
            data_buffer[10] = (byte)((data_len & 0x00ff0000) >> 16);
            data_buffer[11] = (byte)((data_len & 0xff000000) >> 24);

            // The array is newly allocated and therefore all zero, so the four payload bytes are
            // zeros. Its length, ifxrompagesize + 8, must be at least four, or Array.Copy throws.
            byte[] data = new byte[ConfigResource.chipResource.content.info.ifxrompagesize + 0x8];
            Array.Copy(data, 0, data_buffer, 0x0C, data_len);

            dataLen = (UInt16)(data_len + 0x0C);

            return data_buffer;
        }

        public static byte[] GetIFXReadRollNumberCmdData(ref UInt16 dataLen)
        {
            byte[] data_buffer = new byte[0x014];

            data_buffer[0] = 0x01;
            data_buffer[1] = (byte)ConfigResource.chipResource.content.info.from_ruid;
            data_buffer[2] = 0x00;
            data_buffer[3] = 0x00;

            // Same frame as the checksum read, but at base plus offset. For example, base 0x1000
            // and offset 0x20 give 0x1020, stored as 20 10 00 00.
            uint data_addr = ConfigResource.chipResource.content.info.RollNumberBase + ConfigResource.chipResource.content.info.RollNumberOffset;
            data_buffer[4] = (byte)(data_addr & 0x000000ff);
            data_buffer[5] = (byte)((data_addr & 0x0000ff00) >> 8);
            data_buffer[6] = (byte)((data_addr & 0x00ff0000) >> 16);
            data_buffer[7] = (byte)((data_addr & 0xff000000) >> 24);

            uint data_len = 0x04;
            data_buffer[8] = (byte)(data_len & 0x000000ff);
            data_buffer[9] = (byte)((data_len & 0x0000ff00) >> 8);
            data_buffer[10] = (byte)((data_len & 0x00ff0000) >> 16);
            data_buffer[11] = (byte)((data_len & 0xff000000) >> 24);

            byte[] data = new byte[ConfigResource.chipResource.content.info.ifxrompagesize + 0x8];
            Array.Copy(data, 0, data_buffer, 0x0C, data_len);

            dataLen = (UInt16)(data_len + 0x0C);
            return data_buffer;
        }

        /// <summary>
        /// The same four-byte read frame again, aimed at the fixed address 0x40011000, which is
        /// stored as bytes 00 10 01 40.
        /// </summary>
        public static byte[] GetIFXReadIDCCRRegister(ref UInt16 dataLen)
        {
            byte[] data_buffer = new byte[0x014];

            data_buffer[0] = 0x01;
            data_buffer[1] = (byte)ConfigResource.chipResource.content.info.from_ruid;
            data_buffer[2] = 0x00;
            data_buffer[3] = 0x00;

            uint data_addr = 0x40011000;
            data_buffer[4] = (byte)(data_addr & 0x000000ff);
            data_buffer[5] = (byte)((data_addr & 0x0000ff00) >> 8);
            data_buffer[6] = (byte)((data_addr & 0x00ff0000) >> 16);
            data_buffer[7] = (byte)((data_addr & 0xff000000) >> 24);

            uint data_len = 0x04;
            data_buffer[8] = (byte)(data_len & 0x000000ff);
            data_buffer[9] = (byte)((data_len & 0x0000ff00) >> 8);
            data_buffer[10] = (byte)((data_len & 0x00ff0000) >> 16);
            data_buffer[11] = (byte)((data_len & 0xff000000) >> 24);

            // Zero-filled as in the other read frames; only its first four bytes go into the
            // frame.
            byte[] data = new byte[ConfigResource.chipResource.content.info.ifxrompagesize + 8];
            Array.Copy(data, 0, data_buffer, 0x0C, data_len);

            dataLen = (UInt16)(data_len + 0x0C);

            return data_buffer;
        }
    }
}
