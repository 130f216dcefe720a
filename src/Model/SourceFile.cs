/*
 * Keeps one loaded image as static state: Import reads a hex or raw binary file into BinBytes with
 * its start and end addresses and checksum, or hands an .mp file to MassProduction.LoadMPFile and
 * only sets MPFileEnableFlag. Enable reports whether BinBytes is set, each hex or bin load clears
 * HasDownLoad, and GetEncryptedBins masks a copy of the loaded bytes with a generated key.
 * GetInstance creates the singleton, whose constructor clears MPFileEnableFlag.
 */
using System.IO;
using PRIROLOR.Util;
using System.Text;
using System;

namespace PRIROLOR.Model
{
    internal class SourceFile
    {
        private static SourceFile instance = null;
        /// <summary>
        /// Indexes into the key chosen per byte by GetEncryptedBins; its 64 entries reach index 63,
        /// so the key needs at least 64 bytes, and the pattern repeats every 64 image bytes.
        /// </summary>
        private static byte[] default_imgidxremap = { 58, 38, 57, 31, 37, 12, 14, 33,
                                                                   24, 48, 9, 60, 42, 4, 15, 43,
                                                                   3,  11, 34, 55, 36, 52, 51, 45,
                                                                   32, 17, 56, 47, 50, 30, 22, 61,
                                                                   35, 59, 20, 41, 46, 0, 27, 18,
                                                                   13, 21, 23, 26, 25, 40, 8, 29,
                                                                   63, 2, 54, 5, 19, 10, 16, 1,
                                                                   39, 49, 6, 44, 7, 62, 28, 53
                                                                   };

        public static SourceFile GetInstance()
        {
            if (instance == null)
            {
                instance = new SourceFile();
            }
            return instance;
        }

        private SourceFile()
        {
            MPFileEnableFlag = false;
        }

        /// <summary> 是否有成功載入內部資料 </summary>
        public static bool Enable { get => BinBytes != null; }

        /// <summary> 檔名 </summary>
        private static string FileName { get; set; }

        /// <summary>images本體陣列</summary>
        public static byte[] BinBytes { get; set; }

        /// <summary> images內容的起始位址 </summary>
        public static int StartAddress { get; set; }

        /// <summary> images內容的結尾位址 </summary>
        public static int EndAddress { get; set; }

        public static int CheckSumVerify { get; set; }

        /// <summary> 是否為 MP function </summary>
        public static bool MPFileEnableFlag { get; set; }

        public static bool HasDownLoad { get; set; }

        /// <summary>
        /// 從一個空白的image資料，產生一份陣列
        /// </summary>
        public static byte[] GetBinsOfAllOne()
        {
            // Sized to the chip's PROM maximum and filled with 0xFF; it is returned only, not
            // stored in BinBytes.
            uint promSize = ConfigResource.GetPROMMaxSize();
            byte[] a = new byte[promSize];
            for (int i = 0; i < a.Length; i++)
            {
                a[i] = 0xFF;
            }
            return a;
        }

        /// <summary>
        /// 從一份image資料，產生一份陣列
        /// </summary>
        /// <param name="path">要載入的image檔案路徑</param>
        public static void Import(string path)
        {
            // A missing path leaves all state unchanged.
            if (!File.Exists(path))
                return;

            string ext = Path.GetExtension(path);
            FileName = Path.GetFileName(path);

            // The lowercased extension lets ".HEX" match too; other extensions change only
            // FileName.
            switch (ext.ToLower())
            {
                case ".ihex":
                case ".hex":
                    {
                        string hexStr = string.Empty;
                        FileIO.ReadFileContent(path, ref hexStr);
                        byte[] bins = null; UInt32 hexStartAddr = 0x0, hexEndAddr = 0x0, hexChecksum = 0x0; UInt32 hexEIP = 0; int errcode = 0; string errstr = string.Empty;
                        // The chip's PROM size and padding value are passed to the converter to
                        // shape the image array.
                        int memSize = (int)ConfigResource.chipResource.content.info.promsize;
                        uint paddingValue = ConfigResource.chipResource.content.info.drompading;
                        TransHelper.IHexStrToBins(hexStr, memSize, paddingValue, ref bins, ref hexStartAddr, ref hexEndAddr, ref hexEIP, ref hexChecksum, ref errcode, ref errstr);
                        BinBytes = bins;
                        StartAddress = (int)hexStartAddr;
                        EndAddress = (int)hexEndAddr;
                        CheckSumVerify = (int)hexChecksum;
                        HasDownLoad = false;
                        break;
                    }
                case ".bin":
                    {
                        using (FileStream fs = new FileStream(path, FileMode.Open, FileAccess.Read))
                        {
                            // Reads the whole file; EndAddress is the inclusive last index, so a
                            // 1024-byte file spans 0 to 1023.
                            int byteLength = (int)fs.Length;
                            BinaryReader bReader = new BinaryReader(fs);
                            byte[] bs = bReader.ReadBytes(byteLength);
                            BinBytes = bs;
                            StartAddress = 0;
                            EndAddress = StartAddress + byteLength - 1;
                            CheckSumVerify = (int)TransHelper.getBinsChecksum(BinBytes);
                            HasDownLoad = false;
                        }
                        break;
                    }
                case ".mp":
                    // Only the flag and the MP loader run here; BinBytes and the addresses keep
                    // their earlier values.
                    MPFileEnableFlag = true;    // MP開啟
                    MassProduction.LoadMPFile(path);
                    break;
            }
        }

        /// <summary>
        /// 將image檔案名稱作為字串，並按照規格填入結構中
        /// </summary>
        /// <returns>裝載image檔案名稱的字串</returns>
        public static byte[] GetFileNameByteArray()
        {
            if (FileName == null)
                return null;
            

            // Returns the UTF-8 bytes of the name alone, with no terminator or padding.
            byte[] name = Encoding.UTF8.GetBytes(FileName);

            int byteLen = name.Length;
            byte[] buff = new byte[byteLen];
            for (int i = 0; i < byteLen; i++)
            {
                buff[i] = name[i];
            }

            return buff;
        }

        /// <summary>
        /// Needs BinBytes loaded; byte k is XORed with key[remap[k % 64]], so k = 65 uses remap[1],
        /// and BinBytes itself stays unchanged. Applying the same mask again restores the original
        /// bytes.
        /// </summary>
        public static byte[] GetEncryptedBins()
        {
            byte[] enBins = new byte[BinBytes.Length];
            Array.Copy(BinBytes, enBins, BinBytes.Length);
            // 預設的索引表，其位元順序(以低位對高位)：58, 38, 57, ... 53 (參閱regkey_module.c)
            byte[] remap = default_imgidxremap;

            byte[] key = Encryption.GenerateImageDownloadEncryptionKey();
            int tail = BinBytes.Length;
            for (int k = 0, j = 0; k < tail; k++)
            {
                j = k % remap.Length;
                enBins[k] = (byte)(BinBytes[k] ^ key[remap[j]]);
            }

            return enBins;
        }
    }
}
