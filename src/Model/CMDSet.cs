using PRIROLOR.Util;
using System;
using System.Collections.Concurrent;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;

namespace PRIROLOR.Model
{
    /// <summary>
    /// The table of every command the program sends, one tag a command: its type and id from
    /// ActionReader's enums, its payload from the model's builders, its timeout and its package
    /// range. The job methods below send each job's commands in order through Writer.
    /// </summary>
    class CMDSet
    {
        private static CMDSet instance;

        /// <summary>
        /// The command last built for each type and id, which is the one the writer's replies
        /// answer.
        /// </summary>
        private readonly ConcurrentDictionary<int, CMD> sent = new ConcurrentDictionary<int, CMD>();

        /// <summary>
        /// Progress sequences. Each reply to one of their steps adds the step's StepPercent to the
        /// progress bar; the last step is sent with one reply and takes what is left, so a whole
        /// sequence adds up to exactly 1.
        /// </summary>
        private static readonly string[][] sequences =
        {
            new[] { "DownloadProgramInfo", "DownloadPortConfig", "DownloadImageCtrl", "DownloadPreCtrl", "DownloadPreData", "DownloadPostCtrl", "DownloadPostData",
                    "DownloadImage", "DownloadDFlash", "DownloadDFlashCheck", "DownloadRollNumber", "DownloadSecure", "DownloadSignature" },
            new[] { "WriterFWStart", "WriterFWData", "WriterFWCheckSum" },
            new[] { "HeadFWParam", "HeadFWData", "HeadFWEnd", "HeadFWUpdate" },
        };
        private double given;

        private const uint TimeOut = 3000;
        private const int PackageLength = 1024;

        public static CMDSet GetInstance()
        {
            if (instance == null)
            {
                instance = new CMDSet();
            }
            return instance;
        }

        private CMDSet()
        {
        }

        public CMD GetCMDByTag(object operate)
        {
            string tag = (string)operate;
            CMD cmd = Build(tag);
            cmd.Tag = tag;
            string[] steps = sequences.FirstOrDefault(s => s.Contains(tag));
            if (steps != null)
            {
                if (tag == steps[0])
                    given = 0;
                if (tag == steps[steps.Length - 1])
                {
                    cmd.StepPercent = 1 - given;
                    given = 0;
                }
                else
                {
                    // ParseData adds the share once for every reply, so it is split over the
                    // packages, and added here in the same order.
                    int replies = cmd.packageLength == 0 ? 1 : Math.Max(1, (cmd.EndAddress - cmd.StartAddress + cmd.packageLength - 1) / cmd.packageLength);
                    cmd.StepPercent = 1.0 / steps.Length / replies;
                    for (int i = 0; i < replies; i++)
                        given += cmd.StepPercent;
                }
            }
            sent[cmd.Type << 8 | cmd.ID] = cmd;
            return cmd;
        }

        public CMD GetCMD(byte type, byte id)
        {
            CMD cmd;
            sent.TryGetValue(type << 8 | id, out cmd);
            return cmd;
        }

        public string GetOperation(byte type, byte id)
        {
            return GetCMD(type, id).Description ?? string.Format("0x{0:X2}/0x{1:X2}", type, id);
        }

        public double GetPercentByTag(string tag)
        {
            return sent.Values.FirstOrDefault(x => x.Tag == tag).StepPercent;
        }

        private static CMD Build(string tag)
        {
            ushort length = 0;
            byte[] data;
            switch (tag)
            {
                #region 连接
                case "CheckWriterStatus":
                    return Command(CmdType.UCMD_MODE, (byte)ModeCmdID.MDCMD_VER_INFO, "读取烧录器版本", null);
                case "CheckUSBConnect":
                    return Command(CmdType.UCMD_REQ, (byte)Writer.RequestCmdID.REQ_CONSTATE, "检查USB连接", null);
                case "GetWriterParam":
                    return Command(CmdType.UCMD_MODE, (byte)ModeCmdID.MDCMD_PROGINFO_GET, "读取烧录器参数", null);
                case "GetPIOParam":
                    return Command(CmdType.UCMD_PARAM, (byte)ParamCmd.PARAM_GETPIO, "读取烧录端口配置", null);
                #endregion
                #region 下载工程
                case "GetKey":
                    return Command(CmdType.UCMD_PARAM, (byte)ParamCmd.PARAM_GETKEY, "交换密钥", Encryption.GetRandomTempKey());
                case "DownloadProgramInfo":
                    data = Writer.GetInstance().GetProgramConfigInfoBuffer(ref length);
                    return Command(CmdType.UCMD_IMG, (byte)ImageCmd.IMGCMD_PROGINFO_DNLOAD, "下载烧录信息", data, length);
                case "DownloadPortConfig":
                    data = Writer.GetInstance().GetProgramPortConfigInfoBuffer(ref length);
                    return Command(CmdType.UCMD_IMG, (byte)ImageCmd.IMGCMD_PROGINFO_DNLOAD, "下载端口配置", data, length);
                case "DownloadImageCtrl":
                    data = Writer.GetInstance().GetImageCtrlBuffer(ref length);
                    return Command(CmdType.UCMD_IMG, (byte)ImageCmd.IMGCMD_PROGINFO_DNLOAD, "下载镜像控制信息", data, length);
                case "DownloadPreCtrl":
                    return Command(CmdType.UCMD_IMG, (byte)ImageCmd.IMGCMD_IFX_DNLOAD, "下载前置配置", User.GetImagePreCtrl(), 6 + Marshal.SizeOf(typeof(User.IMG_CONFIG_TYP)));
                case "DownloadPreData":
                    return ImageCtrlPackages(User.GetImagePreData(), "下载前置配置数据", (byte)(User.IMG_CONFIG_INDX.IMG_CFG_SE + 1));
                case "DownloadPostCtrl":
                    return Command(CmdType.UCMD_IMG, (byte)ImageCmd.IMGCMD_IFX_DNLOAD, "下载后置配置", User.GetImagePostingCtrl(), 6 + Marshal.SizeOf(typeof(User.IMG_CONFIG_TYP)));
                case "DownloadPostData":
                    return ImageCtrlPackages(User.GetImagePostingData(), "下载后置配置数据", (byte)User.IMG_CONFIG_INDX.IMG_CFG_SE);
                case "DownloadImage":
                    return Packages(CmdType.UCMD_IMG, (byte)ImageCmd.IMGCMD_HEX_DNLOAD, "下载程序镜像", SourceFile.GetEncryptedBins(), (uint)SourceFile.StartAddress);
                case "DownloadDFlash":
                    return Packages(CmdType.UCMD_IMG, (byte)ImageCmd.IMGCMD_DFLASH_DNLOAD, "下载DFlash数据", DFlash.GetTotalBins(), 0);
                case "DownloadDFlashCheck":
                    // The fixed data's length and checksum, then the dynamic data's checksum and
                    // length; a part that is not loaded stays zero.
                    data = new byte[16];
                    if (DFlash.Fix.HasValue)
                        Array.Copy(DFlash.GetFixDataCheckSum(), 0, data, 0, 8);
                    if (DFlash.Dynamic.HasValue)
                        Array.Copy(DFlash.GetDynamicCheckSum(), 0, data, 8, 8);
                    return Command(CmdType.UCMD_IMG, (byte)ImageCmd.IMGCMD_DFLASH_DNLOAD_CHK, "校验DFlash数据", data);
                case "DownloadRollNumber":
                    return Command(CmdType.UCMD_IMG, (byte)ImageCmd.IMGCMD_ROLLNUM_UPDATE, "下载滚码配置", FileIO.StructToBytes(RollNumber.RollNumberControlStruct));
                case "DownloadSecure":
                    return Command(CmdType.UCMD_IMG, (byte)ImageCmd.IMGCMD_securSET, "下载安全数据", Encryption.GetSecureBuffer());
                case "DownloadSignature":
                    return Command(CmdType.UCMD_IMG, (byte)ImageCmd.IMGCMD_DNLD_SIGNATURE, "下载签名设置", BitConverter.GetBytes(Signature.Enable ? 0x33u : 0u));
                #endregion
                #region 烧录
                case "Program":
                    return Command(CmdType.UCMD_EFPI, (byte)EFPICmd.EFPICMD_PROM_AUTOPROG, "自动烧录", null);
                case "Erase":
                    return Command(CmdType.UCMD_EFPI, (byte)EFPICmd.EFPICMD_CHIPERASE, "芯片擦除", null);
                case "Verify":
                    return Command(CmdType.UCMD_EFPI, (byte)EFPICmd.EFPICMD_PROM_Verfiy, "PROM校验", null);
                case "Read":
                    data = new byte[8];
                    TransHelper.DivideWordInto4Byte(RomRead.StartAddress, ref data, 0, true);
                    TransHelper.DivideWordInto4Byte(RomRead.ReadLength, ref data, 4, true);
                    return Command(CmdType.UCMD_EFPI, (byte)EFPICmd.EFPICMD_PROM_Read, "PROM读取", data);
                case "ReadDFlash":
                    // Only the address header of each package is read by the writer; it answers
                    // with that package's bytes of DFlash.
                    CMD read = Packages(CmdType.UCMD_EFPI, (byte)EFPICmd.EFPICMD_DROM_Read, "读取DFlash", new byte[4], 0);
                    read.EndAddress = (int)ConfigResource.GetDFlashMaxSize();
                    return read;
                #endregion
                #region IFX
                case "IFXReadPrepare":
                    return IFXRead(IFX.GetIFXReadPrepareCmdData(ref length), length, "IFX解锁");
                case "IFXReadCheckSum":
                    return IFXRead(IFX.GetIFXReadCheckSumCmdData(ref length), length, "读取校验和");
                case "IFXReadRollNumber":
                    return IFXRead(IFX.GetIFXReadRollNumberCmdData(ref length), length, "读取滚码");
                case "IFXReadIDCCR":
                    return IFXRead(IFX.GetIFXReadIDCCRRegister(ref length), length, "读取IDCCR寄存器");
                #endregion
                #region 固件升级
                case "WriterFWStart":
                    data = TransHelper.UInt32ArrToBytes(new[] { WriterFW.FirmwareVersionToUpdate, WriterFW.StartAddress, WriterFW.EndAddress, WriterFW.CheckSum });
                    return Command(CmdType.UCMD_FW, (byte)FwCmd.FWCMD_STARTFLG, "烧录器固件升级开始", data);
                case "WriterFWData":
                    return Packages(CmdType.UCMD_FW, (byte)FwCmd.FWCMD_FDATA, "下载烧录器固件", WriterFW.BinBytes, WriterFW.StartAddress);
                case "WriterFWCheckSum":
                    return Command(CmdType.UCMD_FW, (byte)FwCmd.FWCMD_CHKSUM, "烧录器固件校验", BitConverter.GetBytes(WriterFW.CheckSum));
                case "HeadFWParam":
                    return Packages(CmdType.UCMD_IMG, (byte)ImageCmd.IMGCMD_PROGHDER_DNLOAD_START, "下载编程头固件参数", HeadFW.GetParameterBuffer(), 0);
                case "HeadFWData":
                    return Packages(CmdType.UCMD_IMG, (byte)ImageCmd.IMGCMD_PROGHDER_DNLOAD, "下载编程头固件", HeadFW.BinBytes, HeadFW.StartAddress);
                case "HeadFWEnd":
                    return Command(CmdType.UCMD_IMG, (byte)ImageCmd.IMGCMD_PROGHDER_DNLOAD_END, "编程头固件下载结束", BitConverter.GetBytes(HeadFW.GetImageCheckSum()));
                case "HeadFWUpdate":
                    return Command(CmdType.UCMD_IMG, (byte)ImageCmd.IMGCMD_PROGHDER_FWUPDATE, "更新编程头固件", null);
                #endregion
                default:
                    throw new ArgumentException("unknown command " + tag);
            }
        }

        private static CMD Command(CmdType type, byte id, string description, byte[] data, int length = -1)
        {
            data = data ?? new byte[0];
            return new CMD
            {
                Type = (byte)type,
                ID = id,
                Description = description,
                Data = data,
                DataLength = (ushort)(length < 0 ? data.Length : length),
                TimeOut = TimeOut,
            };
        }

        /// <summary>
        /// Data sent in packages, each led by its 32-bit address: the offset in the data plus
        /// offset.
        /// </summary>
        private static CMD Packages(CmdType type, byte id, string description, byte[] data, uint offset)
        {
            CMD cmd = Command(type, id, description, data);
            cmd.StartAddress = 0;
            cmd.EndAddress = data.Length;
            cmd.packageLength = PackageLength;
            cmd.Offset = offset;
            return cmd;
        }

        /// <summary>
        /// Pre and post image data in packages led by the table's index, sub-index 2 and a 16-bit
        /// offset and length.
        /// </summary>
        private static CMD ImageCtrlPackages(byte[] data, string description, byte index)
        {
            CMD cmd = Packages(CmdType.UCMD_IMG, (byte)ImageCmd.IMGCMD_IFX_DNLOAD, description, data, 0);
            cmd.cmdidx = index;
            cmd.subidx = 2;
            return cmd;
        }

        /// <summary>
        /// An IFX access: [operation, uid, 0, 0, address, length, data]. The range and uid are kept
        /// for the IFX send calls, which build their own read requests.
        /// </summary>
        private static CMD IFXRead(byte[] data, ushort length, string description)
        {
            CMD cmd = Command(CmdType.UCMD_EFPI, (byte)EFPICmd.EFPICMD_DIRECT, description, data, length);
            cmd.ruid = data[1];
            cmd.StartAddress = BitConverter.ToInt32(data, 4);
            cmd.packageLength = BitConverter.ToInt32(data, 8);
            cmd.EndAddress = cmd.StartAddress + cmd.packageLength;
            return cmd;
        }

        #region 作业
        /// <summary>
        /// 启动: unpacks the resources, reads the chip model and creates every model class.
        /// </summary>
        public static Writer Start()
        {
            ConfigResource.GetInstance();
            User.GetInstance();
            Option.GetInstance();
            DFlash.GetInstance();
            IFX.GetInstance();
            Encryption.GetInstance();
            RollNumber.GetInstance();
            Signature.GetInstance();
            SourceFile.GetInstance();
            HeadFW.GetInstance();
            WriterFW.GetInstance();
            WriterProgramIO.GetInstance();
            MassProduction.GetInstance();
            return Writer.GetInstance();
        }

        /// <summary>
        /// 下载工程: exchanges the key, builds the image control data (unless an .mp file holds
        /// it), then sends the project's parts.
        /// </summary>
        public static void DownloadProject()
        {
            Writer writer = Writer.GetInstance();
            writer.SendCmd("GetKey");
            if (!SourceFile.MPFileEnableFlag)
            {
                ConfigResource.GetProgramInfo();
                User.PrepareImageCtrlData();
            }
            writer.SendCmd("DownloadProgramInfo");
            writer.SendCmd("DownloadPortConfig");
            writer.SendCmd("DownloadImageCtrl");
            writer.SendCmd("DownloadPreCtrl");
            writer.SendImagePackages("DownloadPreData");
            writer.SendCmd("DownloadPostCtrl");
            writer.SendImagePackages("DownloadPostData");
            writer.SendPackages("DownloadImage");
            if (DFlash.Enable)
            {
                writer.SendPackages("DownloadDFlash");
                writer.SendCmd("DownloadDFlashCheck");
            }
            if (RollNumber.Enable)
                writer.SendCmd("DownloadRollNumber");
            writer.SendCmd("DownloadSecure");
            writer.SendCmd("DownloadSignature");
        }

        /// <summary>
        /// Program, Erase, Verify or Read; Read covers the chip's whole PROM.
        /// </summary>
        public static void OperateChip(string tag)
        {
            RomRead.StartAddress = ConfigResource.chipResource.content.info.promstart;
            RomRead.ReadLength = ConfigResource.GetPROMMaxSize();
            RomRead.EndAddress = RomRead.StartAddress + RomRead.ReadLength;
            Writer.GetInstance().SendCmd(tag);
        }

        /// <summary>
        /// Reads the chip's DFlash into DFlash.DFlashReadBack.
        /// </summary>
        public static void ReadDFlash()
        {
            DFlash.DFlashReadBack.Clear();
            Writer.GetInstance().SendPackages("ReadDFlash");
        }

        /// <summary>
        /// Unlocks the IFX area and reads the checksum, the roll number and the IDCCR register
        /// into IFX.ReadBack, in that order.
        /// </summary>
        public static void ReadIFX()
        {
            Writer writer = Writer.GetInstance();
            IFX.ReadBack.Clear();
            writer.SendCmd("IFXReadPrepare");
            writer.SendIFXCmdOnce("IFXReadCheckSum");
            writer.SendIFXCmdOnce("IFXReadRollNumber");
            writer.SendIFXCmdPackages("IFXReadIDCCR");
        }

        /// <summary>
        /// Sends the writer firmware that WriterFW holds.
        /// </summary>
        public static void UpdateWriterFirmware()
        {
            Writer writer = Writer.GetInstance();
            writer.SendCmd("WriterFWStart");
            writer.SendPackages("WriterFWData");
            writer.SendCmd("WriterFWCheckSum");
        }

        /// <summary>
        /// Loads a programming-head firmware (.hfw, Intel hex named phder{version}) into HeadFW
        /// and sends it; false when the file holds no image.
        /// </summary>
        public static bool UpdateHeadFirmware(string path)
        {
            string content = string.Empty;
            byte[] bins = null;
            uint start = 0, end = 0, eip = 0, checkSum = 0;
            int errcode = 0;
            string error = string.Empty;
            if (!FileIO.ReadFileContent(path, ref content) ||
                !TransHelper.IHexStrToBins(content, 0x40000, 0xFFFFFFFF, ref bins, ref start, ref end, ref eip, ref checkSum, ref errcode, ref error))
                return false;
            HeadFW.Initial(Path.GetFileNameWithoutExtension(path), start, end, eip, checkSum, bins);
            Writer writer = Writer.GetInstance();
            writer.SendPackages("HeadFWParam");
            writer.SendPackages("HeadFWData");
            writer.SendCmd("HeadFWEnd");
            writer.SendCmd("HeadFWUpdate");
            return true;
        }
        #endregion
    }
}
