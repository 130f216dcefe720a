/*
 * Creates and reads mass-production (.mp) files. On export, it gathers state from the static
 * RollNumber, User, DFlash, Signature, Encryption and SourceFile classes into an MPFILE_CONTRL. It
 * serializes and encrypts that struct and prefixes a key-type line and an encrypted key check.
 * ExportToMPFile writes these bytes to a path the user picks and returns a text report. LoadMPFile
 * reverses the path: it skips the first three lines, decrypts and deserializes the rest, and
 * pushes each part back into the same static classes. KeyType and both keys are static, shared by
 * GenerateMPKey, GetMPFileBytes and LoadMPFile.
 */
using System;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text;
using PRIROLOR.Util;
using Microsoft.Win32;

namespace PRIROLOR.Model
{
    class MassProduction
    {
        private static MassProduction instance = null;

        public static MassProduction GetInstance()
        {
            if (instance == null)
            {
                instance = new MassProduction();
            }

            return instance;
        }

        /// <summary>
        /// Fixed text that export encrypts with PublicKey to form the key-check part of the file.
        /// </summary>
        static private readonly string CustomKeyverifyflg = "laskjdljlgs";

        public MassProduction()
        {
        }

        public static string ChipSeries { get; set; }
        public static string ChipModel { get; set; }

        /// <summary>
        /// These are set by GenerateMPKey, and PublicKey also by LoadMPFile. They are null until
        /// one of those runs, so encryption must come after them.
        /// </summary>
        private static string KeyType { get; set; }
        private static string PrivateKey { get; set; }
        private static string PublicKey { get; set; }



        /// <summary>
        /// Everything an .mp file carries, serialized as one object by TransHelper. Nested
        /// structures are stored as already-serialized strings in the string fields. Neither
        /// GenerateImageInfoOfMPControl nor GenerateSourceFileInfo sets key, provideID, filetype,
        /// filecontent, hashvalue, SecureDataChksums or PROMpading, so export leaves them at their
        /// defaults.
        /// </summary>
        [Serializable]
        public struct MPFILE_CONTRL
        {
            public bool rollnumEn;
            public bool userOptEn;

            public bool ProtectionEn;

            public bool DataFlashEn;

            public bool EncryptEn;
            public bool signatureChkEn;

            public string key;

            // 芯片标识符与型号
            public string provideID;
            /// <summary>
            /// Holds "series,model". LoadMPFile splits it on the comma, so neither part may contain
            /// a comma.
            /// </summary>
            public string chipidstr;

            public string rollnumctrl;
            public string Encryptctrl;
            public string proginfo;

            public string prectrl;
            public string predata;

            public string postctrl;
            public string postdata;

            public string securebuf;

            public string dflashctrl;

            public string filetype;
            public string filecontent;

            public UInt32[] SecureDataChksums;

            public UInt32 PROMpading;


            /// <summary>
            /// These are filled from SourceFile by GenerateSourceFileInfo and copied back by
            /// GetMPSourceFileInfo.
            /// </summary>
            public UInt32 binstartAddr;
            public UInt32 binEndAddr;
            public UInt32 binChksum;
            public string hashvalue;
            public byte[] BinBytes;
        }//MPFILE_CONTRL

        /// <summary>
        /// Groups the DFlash control type and both byte images so they serialize into dflashctrl as
        /// one value.
        /// </summary>
        [Serializable, StructLayout(LayoutKind.Sequential, Pack = 1)]
        public struct StructMPDFlashConfig
        {
            public string DROMCtrlType;
            public byte[] FixBins;
            public byte[] DynamicBins;
        }
        /// <summary>
        /// The .mp file's content: the key type, the key check and the encrypted configuration.
        /// </summary>
        internal static byte[] GetMPFileBytes()
        {
            // Order matters here. GenerateImageInfoOfMPControl replaces mpCtrl with a new struct,
            // so GenerateSourceFileInfo must run after it or its fields would be lost.
            // GenerateMPKey must run before the Encrypt calls, because the keys are static and
            // start out null.
            MPFILE_CONTRL mpfile_control = new MPFILE_CONTRL();
            if (RollNumber.Enable)
                RollNumber.GenerateRollCtrlStruct();

            GenerateImageInfoOfMPControl(ref mpfile_control);
            GenerateMPKey();
            GenerateSourceFileInfo(ref mpfile_control);


            string mpfileCtrlJsonStr = string.Empty;
            TransHelper.serializeObjToStr(mpfile_control, out mpfileCtrlJsonStr);

            #region //此段处理可参考TransHelper中的使用
            // The configuration is encrypted with PrivateKey, while the key check and its length
            // are encrypted with PublicKey.
            mpfileCtrlJsonStr = Encryption.Encrypt(mpfileCtrlJsonStr, PrivateKey); // 再对量产配置序列化后的数据进行加密
            string keyVerify = Encryption.Encrypt(CustomKeyverifyflg, PublicKey); // 秘钥校验
            // The length of the encrypted key check is written as decimal text (for example 44
            // becomes "44"), encrypted, and followed by CRLF.
            string keyVerifyLen = Encryption.Encrypt(keyVerify.Length.ToString(), PublicKey) + "\r\n";

            // Layout, UTF-8 encoded: the key-type line ("0\r\n" or "1\r\n"), the encrypted length
            // plus CRLF, the encrypted key check, then the encrypted configuration.
            string mpfileData = KeyType + keyVerifyLen + keyVerify + mpfileCtrlJsonStr;
            byte[] bytes = Encoding.UTF8.GetBytes(mpfileData);
            #endregion
            return bytes;
        }

        /// <summary>
        /// Returns the report text, or null when the dialog is cancelled or gives no name.
        /// GetMPFileBytes runs before the dialog, so the static state it updates, such as
        /// User.TotalCheckSum, changes even on cancel.
        /// </summary>
        public static string ExportToMPFile()
        {
            byte[] bytes = GetMPFileBytes();
            #region //写入文件
            SaveFileDialog saveFileDialog = new SaveFileDialog();
            saveFileDialog.Title = "请选择导出量产文件路径";
            saveFileDialog.Filter = "量产文件 | *.mp;";
            // The default name embeds the current local time to the second, in yyyyMMddHHmmss
            // format.
            saveFileDialog.FileName = string.Format("APT_MP{0:yyyyMMddHHmmss}", DateTime.Now);
            if (saveFileDialog.ShowDialog() == true)
            {
                if (string.IsNullOrEmpty(saveFileDialog.FileName))
                    return null;

                FileIO.WriteBinToFile(saveFileDialog.FileName, bytes);

                var reportStr = new StringBuilder();
                // Each report line ends with "\r". TotalCheckSum is the value CalcTotalCheckSum
                // has just computed inside GetMPFileBytes.
                reportStr.AppendFormat("总校验码            0x{0}\r", User.TotalCheckSum.ToString("X"));
                reportStr.AppendFormat("固件大小            0x{0}\r", SourceFile.BinBytes.Length.ToString("X"));
                reportStr.AppendFormat("用户选项            {0}\r", User.UserOptionEnable ? "开启" : "关闭");
                reportStr.AppendFormat("保护选项            {0}\r", User.ProtectionEnable ? "开启" : "关闭");
                reportStr.AppendFormat("写DFlash           {0}\r", DFlash.Enable ? "开启" : "关闭");
                if (DFlash.Enable)
                {
                    // Only "fix", "dyn" and "mix" add detail lines. Any other type adds nothing
                    // after the DFlash line.
                    switch (DFlash.GetInstance().DROMCtrlType)
                    {
                        case "fix":
                            {
                                reportStr.AppendFormat("DFlash类型        {0}\r", "固定");
                                reportStr.AppendFormat("固定数据长度      0x{0}\r", DFlash.Fix.Bins.Length.ToString("X"));
                            }
                            break;
                        case "dyn":
                            {
                                reportStr.AppendFormat("DFlash类型        {0}\r", "动态");
                                reportStr.AppendFormat("动态数据长度      0x{0}\r", DFlash.DynamicData.Length.ToString("X"));
                            }
                            break;
                        case "mix":
                            {
                                reportStr.AppendFormat("DFlash类型        {0}\r", "固定 + 动态");
                                reportStr.AppendFormat("固定数据长度      0x{0}\r", DFlash.Fix.Bins.Length.ToString("X"));
                                reportStr.AppendFormat("动态数据长度      0x{0}\r", DFlash.DynamicData.Length.ToString("X"));
                            }
                            break;
                    }
                }
                reportStr.AppendFormat("写滚码                {0}\r", RollNumber.Enable ? "开启" : "关闭");
                // Only the low two bits of the port mode decide the mode. A value that is neither
                // carrier nor Multi produces the warning line.
                if ((int)WriterProgramIO.EnumPortMode.carrier == (WriterProgramIO.GetPortMode() & 0x03))
                {
                    reportStr.AppendFormat("烧录端口模式      {0}\r", "锁紧座");
                }
                else if ((int)WriterProgramIO.EnumPortMode.Multi == (WriterProgramIO.GetPortMode() & 0x03))
                {
                    reportStr.AppendFormat("烧录端口模式      {0}\r", "一拖多");
                }
                else
                {
                    reportStr.AppendFormat("烧录端口模式      {0}\r", "空!请检查!");
                }

                // 锁紧座才有的功能
                if ((int)WriterProgramIO.EnumPortMode.carrier == (WriterProgramIO.GetPortMode() & 0x03))
                {
                    reportStr.AppendFormat("烧录端口配置\r");
                    // PIO config entries 0 to 4 are printed 1-based, so a stored 0 shows as 1.
                    reportStr.AppendFormat("VDD        {0}\r", WriterProgramIO.GetPIOConfig()[0] + 1);
                    reportStr.AppendFormat("SWD        {0}\r", WriterProgramIO.GetPIOConfig()[1] + 1);
                    reportStr.AppendFormat("GND        {0}\r", WriterProgramIO.GetPIOConfig()[2] + 1);
                    reportStr.AppendFormat("SCLK       {0}\r", WriterProgramIO.GetPIOConfig()[3] + 1);
                    reportStr.AppendFormat("RST         {0}\r", WriterProgramIO.GetPIOConfig()[4] + 1);
                }
                if ((int)WriterProgramIO.EnumPortMode.Multi == (WriterProgramIO.GetPortMode() & 0x03))
                {
                    reportStr.AppendFormat("使能一拖多端口\r");
                    // Ports are listed only when at least one is enabled. For example, [true,
                    // false, true] gives "PIO 1" and "PIO 3".
                    if (0 < WriterProgramIO.MultiSplitPort.FindAll(x => x).Count())
                    {
                        for (var ic = 0; ic < WriterProgramIO.MultiSplitPort.Count; ic++)
                        {
                            if (WriterProgramIO.MultiSplitPort[ic])
                                reportStr.AppendFormat("PIO {0}\r", ic + 1);
                        }
                    }
                }

                return reportStr.ToString();
                #endregion
            }
            return null;
        }

        /// <summary>
        /// Fills the configuration part of mpCtrl from User, DFlash, Encryption, Signature and
        /// RollNumber state, serializing each piece into its own string field.
        /// </summary>
        private static void GenerateImageInfoOfMPControl(ref MPFILE_CONTRL mpCtrl)
        {
            //将hex配置信息复制到描述中
            var hexinfo = ConfigResource.GetProgramInfo();
            // HEX_FILETYPE is set to 0 in the program info that is later serialized into proginfo.
            hexinfo.hexinfo[(int)OffsetAddress.HEX_PARM_ADDR.HEX_FILETYPE] = 0x00;
            #region// 驱动与本地 公用以下读写的数据结构




            //生成配置数据
            uint preCNT = 0, postCNT = 0;
            // The counts come first, then arrays of those sizes, then UpdateImageCtrl fills them.
            // CalcTotalCheckSum needs the filled arrays and both control structs.
            User.GetImageCtrlDataSize(ref preCNT, ref postCNT);

            #region

            UInt32[] preData = new uint[preCNT];
            UInt32[] postData = new uint[postCNT];

            User.IMG_CONFIG_TYP preImgCtrl = new User.IMG_CONFIG_TYP();
            User.IMG_CONFIG_TYP postImgCtrl = new User.IMG_CONFIG_TYP();

            User.UpdateImageCtrl(ref preImgCtrl, ref preData, ref postImgCtrl, ref postData);

            User.CalcTotalCheckSum(preData, postData, preImgCtrl, postImgCtrl);
            // The total checksum goes into the CheckSumDisplay slot, so it travels inside
            // proginfo.
            hexinfo.hexinfo[(int)OffsetAddress.HEX_PARM_ADDR.HEX_CheckSumDisplay] = User.TotalCheckSum;

            #endregion
            #endregion
            #region // 上位机 标识符与配置

            // Discards whatever struct the caller passed in.
            mpCtrl = new MPFILE_CONTRL();
            mpCtrl.rollnumEn = RollNumber.Enable;
            mpCtrl.userOptEn = User.UserOptionEnable;
            mpCtrl.ProtectionEn = User.ProtectionEnable;
            mpCtrl.DataFlashEn = DFlash.Enable;



            mpCtrl.EncryptEn = User.EncryptionEnable;
            mpCtrl.signatureChkEn = Signature.Enable;

            //型号关键字段合并
            mpCtrl.chipidstr = ChipSeries + "," + ChipModel;


            // LoadMPFile's GetMPImageCtrlInfo deserializes these strings back one by one, each
            // into the matching static target.
            TransHelper.serializeObjToStr(hexinfo, out mpCtrl.proginfo);
            TransHelper.serializeObjToStr(preImgCtrl, out mpCtrl.prectrl);
            TransHelper.serializeObjToStr(preData, out mpCtrl.predata);
            TransHelper.serializeObjToStr(postImgCtrl, out mpCtrl.postctrl);
            TransHelper.serializeObjToStr(postData, out mpCtrl.postdata);

            StructMPDFlashConfig dflashStr = new StructMPDFlashConfig();
            dflashStr.DROMCtrlType = DFlash.GetInstance().DROMCtrlType;
            dflashStr.FixBins = DFlash.Fix.Bins;
            dflashStr.DynamicBins = DFlash.Dynamic.Bins;
            TransHelper.serializeObjToStr(dflashStr, out mpCtrl.dflashctrl);

            TransHelper.serializeObjToStr(Encryption.GetSecureBuffer(), out mpCtrl.securebuf);
            #endregion
        }
        /// <summary>
        /// Sets both keys and picks the key-type line that GetMPFileBytes puts at the start of the
        /// file.
        /// </summary>
        static void GenerateMPKey()
        {
            // LoadMPFile decrypts every file with this key, whatever its key type, so both
            // types are encrypted with it.
            PrivateKey = "XXXXXXXX";
            PublicKey = "XXXXXXXX";
            if (false == Signature.Enable)
            {
                // "0\r\n" is used when Signature is disabled and "1\r\n" when it is enabled.
                KeyType = "0" + "\r\n";
            }
            else
            {
                KeyType = "1" + "\r\n";
            }
        }
        static void GenerateSourceFileInfo(ref MPFILE_CONTRL mpCtrl)
        {
            mpCtrl.binstartAddr = (UInt32)SourceFile.StartAddress;
            mpCtrl.binEndAddr = (UInt32)SourceFile.EndAddress;
            mpCtrl.binChksum = (UInt32)SourceFile.CheckSumVerify;
            mpCtrl.BinBytes = SourceFile.BinBytes;
        }


        public static void LoadMPFile(string path)
        {
            // 0:密钥类型 1:校验数据长度 2:校验数据
            string[] mpCtrlKeys = File.ReadAllLines(path, Encoding.Default);

            //读取key校验数据
            PublicKey = "XXXXXXXX";
            UInt16 CustomKeyverifyLength = Convert.ToUInt16(Encryption.Decrypt(mpCtrlKeys[1], PublicKey));
            string keyVerify = Encryption.Decrypt(mpCtrlKeys[2], PublicKey);

            //校验数据长度计算
            int customKeyverifyPosition = mpCtrlKeys[0].Length + mpCtrlKeys[1].Length + mpCtrlKeys[2].Length + 3 * Environment.NewLine.Length;

            using (StreamReader reader = new StreamReader(path))
            {
                // Re-reads the whole file as text and decrypts everything from that offset onward.
                string mpfileData = reader.ReadToEnd().Substring(customKeyverifyPosition);
                mpfileData = Encryption.Decrypt(mpfileData, PublicKey);
                object result = null;
                TransHelper.deserializeStrToObj(mpfileData, out result);
                // The cast throws InvalidCastException if the deserialized object is not an
                // MPFILE_CONTRL.
                MPFILE_CONTRL mpCtrl = (MPFILE_CONTRL)result;

                GetMPImageCtrlInfo(mpCtrl);

                UpdateOptionEnable(mpCtrl);
                GetMPSourceFileInfo(mpCtrl);

                // If chipidstr has no comma, index 1 throws IndexOutOfRangeException.
                ChipSeries = mpCtrl.chipidstr.Split(new char[] { ',' })[0];
                ChipModel = mpCtrl.chipidstr.Split(new char[] { ',' })[1];
            }
        }

        /// <summary>
        /// After an .mp file is loaded: true puts the writer's present port configuration in
        /// place of the file's, false keeps the file's.
        /// </summary>
        public static void ApplyPortConfig(bool keepPresent)
        {
            // With false, the port configuration loaded from the file is left as it is.
            if (!keepPresent)
                return;
            byte[] pio = WriterProgramIO.GetPIOConfig();
            // The PIO bytes are written to custinfo starting at index 0 (CUST_IOMUX_STA).
            // pio.Length must not exceed custinfo's length.
            Array.Copy(pio, ConfigResource.ProgramConfigInfo.custinfo, pio.Length);
            ConfigResource.ProgramConfigInfo.custinfo[(int)OffsetAddress.CUST_PARM_ADDR.CUST_IOMUX_PORT] = WriterProgramIO.GetPortMode();
            ConfigResource.ProgramConfigInfo.custinfo[(int)OffsetAddress.CUST_PARM_ADDR.CUST_IOMUX_VDDSRC] = WriterProgramIO.VDDSource;
        }

        /// <summary>
        /// Each field is deserialized on its own. When deserializeStrToObj returns false, that
        /// target keeps the value it had before loading.
        /// </summary>
        private static void GetMPImageCtrlInfo(MPFILE_CONTRL mpfile)
        {
            object result = null;
            if (TransHelper.deserializeStrToObj(mpfile.predata, out result))
                User.datapre = (uint[])result;

            if (TransHelper.deserializeStrToObj(mpfile.postdata, out result))
                User.datapost = (uint[])result;

            if (TransHelper.deserializeStrToObj(mpfile.prectrl, out result))
                User.PreimgCtrl = (User.IMG_CONFIG_TYP)result;

            if (TransHelper.deserializeStrToObj(mpfile.postctrl, out result))
                User.PostimgCtrl = (User.IMG_CONFIG_TYP)result;


            if (TransHelper.deserializeStrToObj(mpfile.proginfo, out result))
                ConfigResource.ProgramConfigInfo = (Writer.PROG_CONFIG_TYP)result;

            // The DFlash type and both images are updated together only when dflashctrl
            // deserializes.
            if (TransHelper.deserializeStrToObj(mpfile.dflashctrl, out result))
            {
                var dflashObj = ((StructMPDFlashConfig)result);
                DFlash.GetInstance().DROMCtrlType = dflashObj.DROMCtrlType;
                DFlash.Dynamic.Bins = dflashObj.DynamicBins;
                DFlash.Fix.Bins = dflashObj.FixBins;
            }

            if (TransHelper.deserializeStrToObj(mpfile.securebuf, out result))
                Encryption.SecureBuffer = (byte[])result;

            if (TransHelper.deserializeStrToObj(mpfile.key, out result))
            {
            }
        }

        /// <summary>
        /// Mirrors the flags that GenerateImageInfoOfMPControl saves, field for field.
        /// </summary>
        private static void UpdateOptionEnable(MPFILE_CONTRL mpfile)
        {
            RollNumber.Enable = mpfile.rollnumEn;
            User.UserOptionEnable = mpfile.userOptEn;
            User.ProtectionEnable = mpfile.ProtectionEn;
            DFlash.Enable = mpfile.DataFlashEn;
            User.EncryptionEnable = mpfile.EncryptEn;
            Signature.Enable = mpfile.signatureChkEn;
        }

        /// <summary>
        /// Mirrors GenerateSourceFileInfo, casting the stored uint values back to int.
        /// </summary>
        private static void GetMPSourceFileInfo(MPFILE_CONTRL mpfile)
        {
            SourceFile.BinBytes = mpfile.BinBytes;
            SourceFile.StartAddress = (int)mpfile.binstartAddr;
            SourceFile.EndAddress = (int)mpfile.binEndAddr;
            SourceFile.CheckSumVerify = (Int32)mpfile.binChksum;
            // Cleared on every load.
            SourceFile.HasDownLoad = false;
        }
    }
}
