/*
 * Holds the programmer settings as static properties. It also turns them, with chip resource data
 * and the current option choices, into a pre image and a post image, each a 40-byte IMG_CONFIG_TYP
 * header plus a word array, and into a total checksum. PrepareImageCtrlData drives the build: it
 * sizes both arrays and fills them with 0xFFFFFFFF. UpdateImageCtrl then runs the secure, IFx,
 * DFlash and roll-number section builders in that order, and each builder starts where the
 * previous one ended through a four-slot interval array. GetImagePreCtrl, GetImagePostingCtrl and
 * the two data getters serialize the results, and CalcTotalCheckSum folds them into
 * HEX_TOTAL_CHKSUM. The singleton instance lets ModifyConfig set the static properties by name
 * through reflection.
 */
using System;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text;
using System.Windows;
using Newtonsoft.Json;
using PRIROLOR.Util;
using System.Reflection;
using System.IO;
using System.Runtime.Remoting.Metadata.W3cXsd2001;
using System.Windows.Interop;

namespace PRIROLOR.Model
{
    /// <summary>
    /// Every setting is a static member, so all callers share the same values whether or not they
    /// hold the instance; the private constructor only assigns defaults and runs once, on the first
    /// GetInstance call.
    /// </summary>
    internal class User
    {
        /// <summary> User Config File Folder Path </summary>

        public static readonly string UserDataFileFolder =
            Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData) + @"\APT";

        public static bool ErrorChipCheckEnable = true;

        private const int IMG_CONFIG_FLD_NUM = 4;

        #region 用户配置
        /// <summary>
        /// Stays null until GetInstance runs; ModifyConfig dereferences it, so GetInstance must be
        /// called before any reflective update.
        /// </summary>
        private static User instance = null;

        #region 单例类实现
        /// <summary>
        /// Creates the single instance on the first call. Because the constructor writes the static
        /// properties, that first call resets them to their defaults, even if they were assigned
        /// earlier; later calls return the same object without touching them.
        /// </summary>
        public static User GetInstance()
        {
            if (instance == null)
            {
                instance = new User();
            }
            return instance;
        }
        #endregion
        #region 枚举变量
        #region DROM源
        private enum DROM_DSRC
        {
            FixedValue,
            offlinedata,
            onlinedata,


        }
        #endregion
        /// <summary>
        /// Command identifiers that fill the low byte (uid field) of a command word built by
        /// ifxcmd_combine; in this class only DSRC_RELOC is used, as the uid of each DFlash area's
        /// relocation command.
        /// </summary>
        public enum EFPI_CMD_UID
        {
            EFPI_NOP = 0,
            ChipEraseCMD = 1,
            APT_CHIPID = 2,
            Program_A = 3,
            Program_B = 4,
            Program_Encrypt = 5,
            Read = 6,
            SetKey = 7,
            UserOPT = 8,
            IFx_Program_A = 9,
            IFx_Program_B = 10,
            IFx_Read = 11,
            IF0_Erase = 12,
            IF1_Erase = 13,
            SWD_Erase = 14,
            WDT_Dis = 15,
            DROM_Erase = 16,
            DSRC_RELOC = 17,
            DELAY_uS = 18,
            DELAY_mS = 19,
            SetPagesize = 20,
            IGAL_INST = 21,
        }
        /// <summary>
        /// Explicit byte values for DownloadPort; PA0512 is 0, so DownloadPort reads PA0512 until
        /// something assigns it, because the constructor leaves it alone.
        /// </summary>
        public enum EnumDownloadPort
        {
            PA0512 = 0x00,
            PA0607 = 0x55,
            PA0001 = 0xaa
        }
        /// <summary>
        /// Read/write flag packed into bits 8 to 11 of a command word; Erease is 2 by position,
        /// while key and nop are pinned to 4 and 5.
        /// </summary>
        private enum RWFLG
        {
            Write = 0,
            Read,
            Erease,
            key = 4,

            nop = 5
        }
        /// <summary>
        /// Write mode placed in bit 12 of a command word: Random is 0 and Page is 1, so only Page
        /// sets the bit.
        /// </summary>
        private enum WMODE
        {
            Random,
            Page
        }
        #endregion
        #region Image config
        /// <summary>
        /// Section indices for the image packets; GetImagePreCtrl writes IMG_CFG_SE plus 1 into
        /// header byte 0 and GetImagePostingCtrl writes IMG_CFG_SE itself, producing 1 and 0.
        /// </summary>
        public enum IMG_CONFIG_INDX
        {
            IMG_CFG_SE,
            IMG_CFG_IF,
            IMG_CFG_DY,
            IMG_CFG_ROLL,
        }
        /// <summary>
        /// Ten uint fields with Pack = 1 give a 40-byte layout with no padding, which is the 10 * 4
        /// byte count used throughout the section builders. Each start and end field holds a byte
        /// offset equal to 40 plus four times a word index into the matching pre or post data
        /// array.
        /// </summary>
        [Serializable]
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode, Pack = 1)]
        public struct IMG_CONFIG_TYP
        {
            /// <summary>config 使能 </summary>
            public uint configworkEn;
            /// <summary>配置工作标志</summary>
            public uint configworkflg;
            /// <summary> Secure段开始地址</summary>
            public uint SecureCmdStart;
            /// <summary> Secure段停止地址</summary>
            public uint SecureCmdend;
            /// <summary> IFx段开始地址</summary>
            public uint IFcmdstart;
            /// <summary> IFx段停止地址</summary>
            public uint IFcmdend;
            /// <summary> Dflash段开始地址</summary>
            public uint Dromcmdstart;
            /// <summary> Dflash段停止地址</summary>
            public uint Dromcmdend;

            /// <summary> rollnumber段开始地址</summary>
            public uint rollStrustart;
            /// <summary> rollnumber段停止地址</summary>
            public uint rollStruend;

        };
        #endregion
        #region 用户选项
        /// <summary> 兼容设置 </summary>
        public static EnumDownloadPort DownloadPort { get; set; }
        /// <summary> ID跳过校验设置，默认为false </summary>
        public static bool SkipIDCheck { get; set; }
        /// <summary> 复位芯片设置 </summary>
        public static bool ResetAfterWrite { get; set; }
        /// <summary>
        /// 自动烧录时全空检查
        /// </summary>
        public static bool FullEmptyCheck { get; set; }
        /// <summary>
        /// 空白检查使能位
        /// </summary>
        public static bool EmptyCheck { get; set; }
        /// <summary> 自动烧录逻辑设置项 </summary>
        public static uint AutoProgrammeSetting { get; set; }
        /// <summary> 自动烧录逻辑控制掩码 </summary>
        public static uint AutoProgrammeMask { get; set; }
        /// <summary>
        /// 滚码烧录使能
        /// </summary>
        public static bool RollNumberEnable { get; set; }

        /// <summary>烧录用户选项</summary>
        public static bool UserOptionEnable { get; set; }
        /// <summary>烧录加密内容</summary>
        public static bool ProtectionEnable { get; set; }
        /// <summary>烧录DFlash内容</summary>
        public static bool DFlashDataEnable { get; set; }
        /// <summary>烧录Secure内容</summary>
        public static bool EncryptionEnable { get; set; }
        #endregion

        #region
        public static byte WriterMode
        {
            get;set;
        }

        public static byte PROMSource { get; set; }
        public static byte DROMSource { get; set; }
        public static byte FROMSource { get; set; }
        /// <summary>
        /// 进编程模式命令延时
        /// </summary>
        public static UInt16[] EnterModeDelay { get; set; }
        #endregion

        /// <summary>
        /// 总校验和
        /// </summary>
        public static uint TotalCheckSum { get; set; }
        /// <summary>
        /// With AutoProgrammeSetting 0x3 and mask 0x7, GetAutoProgrammeItem adds the first two
        /// entries of its erase table but not the reset entry, and GetVryCmd returns NO_VRY because
        /// bit 2 is clear. Settings not assigned here, such as DownloadPort, FullEmptyCheck and the
        /// enable flags, keep their type defaults.
        /// </summary>
        private User()
        {
            SkipIDCheck = false;
            ResetAfterWrite = false;
            AutoProgrammeSetting = 0x3;
            EmptyCheck = true;
            AutoProgrammeMask = 0x7;
            RollNumberEnable = false;
            WriterMode = 0;
            PROMSource = 0;
            DROMSource = 0;
            FROMSource = 0;
            EnterModeDelay = new UInt16[] { 0, 2, 0, 2 };

        }

        /// <summary>
        /// 为兼容xml通用接口，通过反射修改config
        /// </summary>
        /// <param name="name"></param>
        /// <param name="value"></param>
        public static void ModifyConfig(string name, object value)
        {
            // GetProperty with only a name searches public instance and static properties
            // case-sensitively, so it finds these static settings; a name that matches none yields
            // null, and the next line then throws NullReferenceException.
            PropertyInfo pi = instance.GetType().GetProperty(name);

            // For a static property the target object is ignored, so the value lands in the shared
            // setting; value must be assignable to the property's type, or SetValue throws
            // ArgumentException.
            pi.SetValue(instance, value);

        }
        /// <summary>
        /// 修改自动烧录逻辑的掩码
        /// </summary>
        /// <param name="enableOrNot"></param>
        /// <param name="bitMask"></param>
        public static void ModifyAutoProgramSetting(bool enableOrNot, uint bitMask)
        {
            // Enabling ORs bitMask in without applying AutoProgrammeMask, while disabling clears
            // the bits and then masks the whole value. From 0x3, disabling 0x1 gives (0x2 & 0x7) =
            // 0x2. Enabling 0x8 gives 0xB, and GetAutoProgrammeItem later drops bit 3 through the
            // mask.
            if (enableOrNot == true)
                AutoProgrammeSetting = AutoProgrammeSetting | bitMask;
            else
                AutoProgrammeSetting = (AutoProgrammeSetting & ~bitMask) & AutoProgrammeMask;
        }
        
        /// <summary>
        /// 获取实际的自动烧录情况
        /// </summary>
        /// <returns></returns>
        public static uint GetAutoProgrammeItem()
        {


            // Collects the auto-programming flags from the settings and the current option
            // choices; bits 0 and 11 are set on every call, and the rest depend on state.
            uint autoFlag = 0;
            int i;
            int BLANK_BIT = 0;
            int FULLEMPTYCHECK_BIT = 1;
            // DATA_BIT is a bit index (1u << 4 = 0x10), whereas ONEDEFINE_BIT and the erase
            // constants below are already masks; ONEDEFINE_BIT's value 4 is bit 2.
            int DATA_BIT = 4;
            int ROLCODE_BIT = 11;
            int EXTEND_START_BIT = 12;
            /// <summary> Erase one-defined memory before programming </summary>
            uint ONEDEFINE_BIT = 4;
            /// <summary> Erase remapping code memory before programming </summary>
            uint MAPEERASE_BIT = 0x80;
            /// <summary> Erase IFx before programming </summary>
            uint IFEERASE_BIT = 0x100;
            /// <summary> Reset Chip after programming </summary>
            uint RESETITEM_BIT = 0x200;

            autoFlag |= (1u << BLANK_BIT);
            // Bit 1 follows EmptyCheck; FullEmptyCheck is not read here.
            if (EmptyCheck)
                autoFlag |= (1u << FULLEMPTYCHECK_BIT);
            // Bit 4 is set for any Build-In Encrypt value other than 255; UpdateImageCtrl uses the
            // same 255 test to decide whether the pre image gets the work key and the IF flag.
            if(255 != Option.GetSelectedValue("Build-In Encrypt"))
                autoFlag |= (1u << DATA_BIT);
            autoFlag |= (1u << ROLCODE_BIT);

            // Replaces the 0x80 assigned above with 4 before the table is built, so a set setting
            // bit 0 adds 0x4 to the result.
            MAPEERASE_BIT = ONEDEFINE_BIT;
            // Only bits allowed by AutoProgrammeMask count, and the loop below reads just the
            // lowest three of them.
            uint tmpAutoFlag = AutoProgrammeSetting & AutoProgrammeMask;// 自动烧录逻辑掩码 
            uint[] EraseBitArray = new uint[] { MAPEERASE_BIT, IFEERASE_BIT, RESETITEM_BIT };
            // Maps setting bits 0, 1 and 2 to the table entry at the same index. With the default
            // 0x3 & 0x7 = 0x3, entries 0x4 and 0x100 are added and 0x200 is not. The full default
            // result, with EmptyCheck true, Build-In Encrypt not 255, and roll and DFlash off, is
            // 0x1 | 0x2 | 0x10 | 0x800 | 0x4 | 0x100 = 0x917.
            for (i = 0; i < 3; i++)
            {
                if ((tmpAutoFlag & 0x1) != 0)
                {
                    autoFlag |= EraseBitArray[i];
                }
                // The shift brings the next setting bit into position 0 for the test above.
                tmpAutoFlag >>= 1;
            }
            // Reads RollNumber.Enable, not this class's RollNumberEnable property, and sets bit 12
            // (0x1000).
            if (RollNumber.Enable == true)
            {
                autoFlag |= (1u << EXTEND_START_BIT);
            }

            int ALLDEFINE_BIT = 5;
            // Bit 5 (0x20) follows DFlash.Enable, which also decides whether UpdateImageCtrl gives
            // post the DFlash flag.
            if (DFlash.Enable == true)
            {
                autoFlag |= (1u << ALLDEFINE_BIT);
            }
            return autoFlag;
        }

        /// <summary>
        /// Returns the per-page verify command only when bit 2 (0x4) of AutoProgrammeSetting is
        /// set, read without AutoProgrammeMask; the same setting bit selects the reset entry in
        /// GetAutoProgrammeItem. With the default 0x3 the result is NO_VRY.
        /// </summary>
        public static byte GetVryCmd()
        {
            byte VerifyOption = (byte)OffsetAddress.EFPI_VRIFY_CMD.VRY_PER_PAGE;
            uint autoFlag = AutoProgrammeSetting;
            int PROM_BIT = 2;
            if ((autoFlag & (1u << PROM_BIT)) != 0)
            {
                return VerifyOption;
            }
            return (byte)OffsetAddress.EFPI_VRIFY_CMD.NO_VRY;
        }
        #endregion
        #region

        /// <summary> image control struct if ctrol cmd num </summary>
        public static uint preSize { get; set; }
        /// <summary> image control struct if ctrol cmd num </summary>
        public static uint postSize { get; set; }

        /// <summary>
        /// Header structs for the two images, assigned together with datapre and datapost by
        /// PrepareImageCtrlData; until it runs they hold all-zero structs and the arrays are null.
        /// </summary>
        public static IMG_CONFIG_TYP PreimgCtrl  { get;  set; }
        public static IMG_CONFIG_TYP PostimgCtrl { get; set; }
        public static uint[] datapre { get; set; }
        public static uint[] datapost { get; set; }

        /// <summary>
        /// Builds a 1034-byte packet (2 + 8 + 1024): a six-byte header, then the serialized
        /// PreimgCtrl, with every later byte left at 0.
        /// </summary>
        public static byte[] GetImagePreCtrl()
        {
            int fwprgOpt = 0;
            byte[] buf = FileIO.StructToBytes(PreimgCtrl);
            int len = Marshal.SizeOf(PreimgCtrl);

            // 写入烧录机升级配置指令
            byte[] BufWi1 = new byte[2 + 8 + 1024] ;
            // Byte 0 is 1 for the pre packet (IMG_CFG_SE + 1) and byte 1 is 1; the posting packet
            // writes 0 and 0 in these two bytes.
            BufWi1[0] = (byte)(IMG_CONFIG_INDX.IMG_CFG_SE + 1);
            BufWi1[1] = 1;
            // Program option bits
            BufWi1[2] = (byte)(fwprgOpt & 0xFF);
            // The option word is always 0 here, written low byte first.
            BufWi1[3] = (byte)((fwprgOpt >> 8) & 0xFF);
            // image config data length
            BufWi1[4] = (byte)(len & 0xFF);
            // The length is little-endian; Marshal.SizeOf of the packed struct is 40, so bytes 4
            // and 5 are 0x28 and 0x00.
            BufWi1[5] = (byte)((len >> 8) & 0xFF);
            int i = 6;
            // Copies the struct bytes into offsets 6 to 45. The length comes from Marshal.SizeOf
            // and the bytes from FileIO.StructToBytes, so both must agree on the packed 40-byte
            // layout.
            for (int idx = 0; idx < len; idx++)
            {
                BufWi1[i] = buf[idx];
                i++;

            }
            return BufWi1;
        }
        /// <summary>
        /// Serializes datapre through TransHelper; PrepareImageCtrlData must run first, since
        /// datapre is null before that.
        /// </summary>
        public static byte[] GetImagePreData()
        {
            return TransHelper.UInt32ArrToBytes(datapre);
        }
        /// <summary>
        /// Same packet layout as GetImagePreCtrl, built from PostimgCtrl.
        /// </summary>
        public static byte[] GetImagePostingCtrl()
        {
            int fwprgOpt = 0;
            byte[] buf = FileIO.StructToBytes(PostimgCtrl);
            int len = Marshal.SizeOf(PostimgCtrl);
            // 写入烧录机升级配置指令
            byte[] BufWi1 = new byte[2 + 8 + 1024];
            // Byte 0 is IMG_CFG_SE (0) and byte 1 is 0, where the pre packet uses 1 and 1.
            BufWi1[0] = (byte)IMG_CONFIG_INDX.IMG_CFG_SE ;
            BufWi1[1] = 0;
            // Program option bits
            BufWi1[2] = (byte)(fwprgOpt & 0xFF);
            BufWi1[3] = (byte)((fwprgOpt >> 8) & 0xFF);
            // image config data length
            BufWi1[4] = (byte)(len & 0xFF);
            BufWi1[5] = (byte)((len >> 8) & 0xFF);
            int i = 6;
            for (int idx = 0; idx < len; idx++)
            {
                BufWi1[i] = buf[idx];
                i++;

            }
            return BufWi1;
        }
        /// <summary>
        /// Serializes datapost, which PrepareImageCtrlData leaves trimmed to the post end index, or
        /// to a single word when that index is 0.
        /// </summary>
        public static byte[] GetImagePostingData()
        {
            return TransHelper.UInt32ArrToBytes(datapost);

        }
        /// <summary>
        /// PreImageCtrl  
        /// PostImageCtrl
        /// PreImage
        /// PostImage
        /// </summary>
        public static void PrepareImageCtrlData()
        {
            // Generates the roll control struct before sizing, because GetImageCtrlDataSize reads
            // its size and roll_section_gen later serializes the same struct into a data array.
            // After that, the method sizes and fills both arrays, builds the sections, stores the
            // results and computes the checksum.
            if (RollNumber.Enable == true)
                RollNumber.GenerateRollCtrlStruct();
            uint preDataSize = 0;
            uint postDataSize = 0;
            // preSize and postSize keep the allocated word counts, not the trimmed lengths the
            // arrays end with.
            GetImageCtrlDataSize(ref preDataSize, ref postDataSize);
            preSize = preDataSize;
            postSize = postDataSize;
            uint[] preData = new uint[preDataSize];
            uint[] postData = new uint[postDataSize];
            // Both structs start zeroed; UpdateImageCtrl sets all ten fields of post and then
            // copies post into pre.
            IMG_CONFIG_TYP preimgCtrl = new IMG_CONFIG_TYP();//USING DEFAULT
            IMG_CONFIG_TYP postimgCtrl = new IMG_CONFIG_TYP();//USING DEFAULT
            // UpdateImageCtrl can replace preData and postData with shorter arrays through
            // Array.Resize, so the locals are read back only after it returns.
            UpdateImageCtrl(ref preimgCtrl, ref preData, ref postimgCtrl, ref postData);
            datapre = preData;
            datapost = postData;
            PreimgCtrl = preimgCtrl;
            PostimgCtrl = postimgCtrl;
            // The checksum runs after the tables are final. It also writes HEX_TOTAL_CHKSUM, and the
            // next line stores TotalCheckSum, which the IF section sets, into HEX_CheckSumDisplay.
            CalcTotalCheckSum(preData, postData, preimgCtrl, postimgCtrl);
            ConfigResource.ProgramConfigInfo.hexinfo[(int)OffsetAddress.HEX_PARM_ADDR.HEX_CheckSumDisplay] = User.TotalCheckSum;
        }


        /// <summary>
        /// 动态分配迷你载荷指令(生成迷你载荷用到的数据)的长度
        /// </summary>
        /// <param name="preDataSize"></param>
        /// <param name="postDataSize"></param>
        public static void GetImageCtrlDataSize(ref uint preDataSize, ref uint postDataSize)
        {
            // Each array gets the chip's ifxromsize plus 256 words; for example, an ifxromsize of
            // 512 gives 768 words for pre and for post.
            preDataSize = (( ConfigResource.chipResource.content.info.ifxromsize + 256 ));
            postDataSize = (( ConfigResource.chipResource.content.info.ifxromsize + 256 ));

            // With rolling enabled, pre grows by the control size divided by 4 and post is set to
            // the same count; a 128-byte control size with ifxromsize 512 makes both 800 words.
            if (RollNumber.Enable == true)
            {
                /* 滚码范围内的存放数据要占用PRE和POST数据中的空间 */
                preDataSize += (RollNumber.GetRollNumberCtrlSize() / (UInt32)4);
                postDataSize = preDataSize;
            }
        }


        /// <summary>
        /// 生成迷你载荷指令(生成迷你载荷用到的数据)
        /// </summary>
        /// <param name="pre"></param>
        /// <param name="preData"></param>
        /// <param name="post"></param>
        /// <param name="postData"></param>
        public static void UpdateImageCtrl(ref IMG_CONFIG_TYP pre, ref uint[] preData, ref IMG_CONFIG_TYP post, ref uint[] postData)
        {
            /// 配置结构体所占字节数
            uint cfgStart = 10 * 4;
            // cmdCurrent is the 40-byte header size, the first byte after IMG_CONFIG_TYP, so every
            // section starts out empty at offset 40.
            uint cmdCurrent = cfgStart;

            post.configworkEn = 0;
            post.configworkflg = 0;

            // update config struct
            post.SecureCmdStart = cmdCurrent;
            post.SecureCmdend = cmdCurrent;
            post.IFcmdstart = cmdCurrent;
            post.IFcmdend = cmdCurrent;
            post.Dromcmdstart = cmdCurrent;
            post.Dromcmdend = cmdCurrent;
            post.rollStrustart = cmdCurrent;
            post.rollStruend = cmdCurrent;
            // Struct assignment copies the values, so pre starts identical to post, and later
            // changes to either struct do not affect the other.
            pre = post;/// pre使用post完成配置

            // update presetup as default fill
            for (int i = 0; i < preData.Length; i++)
            {
                // Every word not written later stays 0xFFFFFFFF; the IFx builder relies on this
                // when it steps over words with post_psrc += 14 or += 12 instead of writing them.
                preData[i] = 0xFFFFFFFF;
            }
            /// 初始化后事数据
            for (int i = 0; i < postData.Length; i++)
            {
                postData[i] = 0xFFFFFFFF;
            }
            uint WKEN_KEY = 0x56421378;
            // With Build-In Encrypt at 255 only post.configworkEn gets WKEN_KEY and pre's stays 0;
            // any other value gives both images the same key.
            if (Option.GetSelectedValue("Build-In Encrypt") == 255)
                post.configworkEn = WKEN_KEY;
            else
            {
                post.configworkEn = WKEN_KEY;
                pre.configworkEn = WKEN_KEY;
            }
            // update optionbits        
            /// IF段
            uint IfOption = 0x2;
            // The same split holds for the IF flag 0x2: post always has it and pre gets it only
            // when Build-In Encrypt is not 255, so ifx_section_gen always runs its body.
            if (Option.GetSelectedValue("Build-In Encrypt") == 255)
                post.configworkflg |= IfOption;
            else
            {
                post.configworkflg |= IfOption;
                pre.configworkflg |= IfOption;
            }

            /// ROLLNUMBER段
            uint RollOption = 0x8;
            // With encryption at 255 the roll data goes to post; otherwise it goes to pre.
            // roll_section_gen checks the same condition to choose its array.
            if (RollNumber.Enable == true)
            {
                if (Option.GetSelectedValue("Build-In Encrypt") == 255)
                    post.configworkflg |= RollOption;
                else
                    pre.configworkflg |= RollOption;
            }

            /// DFLASH段
            uint DromOption = 0x4;
            // The DFlash flag 0x4 goes only to post, matching dflash_section_gen, which writes its
            // commands only into postData.
            if (DFlash.Enable == true)
                post.configworkflg |= DromOption;

            // Secure段
            uint[] _interval_SE = new uint[4];
            // Each interval array holds pre start, pre end, post start and post end as word
            // indices; a builder reads slots 0 and 2 and writes slots 1 and 3.
            uint[] _interval_IF = new uint[4];
            uint[] _interval_DR = new uint[4];
            uint[] _interval_RL = new uint[4];

            _interval_SE[0] = 0;
            _interval_SE[2] = 0;
            // 存储起点
            secure_section_gen(ref pre, ref post, ref _interval_SE);
            // Each section starts at the previous section's end in both images, so the sections
            // sit back to back; the order secure, IF, DFlash, roll must be kept because each start
            // depends on the section before.
            _interval_IF[0] = _interval_SE[1];
            _interval_IF[2] = _interval_SE[3];

            ifx_section_gen(ref pre, ref preData, ref post, ref postData, ref _interval_IF);

            // Dram段
            _interval_DR[0] = _interval_IF[1];
            _interval_DR[2] = _interval_IF[3];

            // The bool result is not checked here.
            dflash_section_gen(ref pre, ref preData, ref post, ref postData, ref _interval_DR);
            // Roll number段
            _interval_RL[0] = _interval_DR[1];
            _interval_RL[2] = _interval_DR[3];

            roll_section_gen(ref pre, ref preData, ref post, ref postData, ref _interval_RL);
            uint PreDataLen = 0, PostDataLen = 0;

            // The roll section is the last one, so its end index is the used length of each whole
            // array.
            PreDataLen = _interval_RL[1];// 通过对应部分指令片段的存储终止地址记录镜像数据的长度
            PostDataLen = _interval_RL[3];
            // Trims each array to its used length; for example, 768 allocated words and a post end
            // of 120 leave 120 words. An end index of 0 instead shrinks the array to one word,
            // which keeps the 0xFFFFFFFF fill.
            if (PreDataLen > 0 && PreDataLen < preData.Length)
            {
                
                Array.Resize(ref preData, (int)PreDataLen);
            }
            else
                Array.Resize(ref preData, 1);
            if (PostDataLen > 0 && PostDataLen < postData.Length)
            {

                Array.Resize(ref postData, (int)PostDataLen);
            }
            else
                Array.Resize(ref postData, 1);



        }

        /// <summary>
        /// Packs each listed option's selected index into its own 4-bit nibble in the order shown,
        /// the first in bits 0-3, the next in bits 4-7, and so on. In the first chip case, WatchDog
        /// index 1, ResetPin 0 and PROM Read Protection 2 make the low three nibbles 0x201. An
        /// index of 16 or more carries into the next nibble, and a chip string matching neither
        /// case returns 0.
        /// </summary>
        public static uint CalcOptionCheckSum()
        {
            uint option_bits = 0;
            uint mask = 0x1;
            switch (ConfigResource.chipResource.content.info.chipstr)
            {
                case "APT32F102":
                    option_bits |= mask * Option.GetIndexOfSelectedValue("WatchDog"); mask <<= 0x4;
                    option_bits |= mask * Option.GetIndexOfSelectedValue("ResetPin"); mask <<= 0x4;

                    option_bits |= mask * Option.GetIndexOfSelectedValue("PROM Read Protection"); mask <<= 0x4;
                    option_bits |= mask * Option.GetIndexOfSelectedValue("PROM Write Protection"); mask <<= 0x4;
                    option_bits |= mask * Option.GetIndexOfSelectedValue("SWDPort Lock"); mask <<= 0x4;
                    option_bits |= mask * Option.GetIndexOfSelectedValue("Build-In Encrypt"); mask <<= 0x4;
                    break;
                case "APT32F172":
                    option_bits |= mask * Option.GetIndexOfSelectedValue("WatchDog"); mask <<= 0x4;
                    option_bits |= mask * Option.GetIndexOfSelectedValue("ResetPin"); mask <<= 0x4;
                    option_bits |= mask * Option.GetIndexOfSelectedValue("HSOSC"); mask <<= 0x4;
                    option_bits |= mask * Option.GetIndexOfSelectedValue("DFlash"); mask <<= 0x4;
                    option_bits |= mask * Option.GetIndexOfSelectedValue("ISOSC"); mask <<= 0x4;
                    option_bits |= mask * Option.GetIndexOfSelectedValue("PROM Read Protection"); mask <<= 0x4;
                    option_bits |= mask * Option.GetIndexOfSelectedValue("PROM Write Protection"); mask <<= 0x4;
                    option_bits |= mask * Option.GetIndexOfSelectedValue("SWDPort Lock"); mask <<= 0x4;
                    break;
                default:
                    break;
            }
            return option_bits;
        }

        
        /// <summary>
        /// 计算总校验和
        /// <para> 校验和组成为 配置信息+Pre镜像+Post镜像+DFlash数据+Secure数据</para>
        /// </summary>
        /// <param name="preData"></param>
        /// <param name="postData"></param>
        /// <param name="PreimgCtrl"></param>
        /// <param name="PostimgCtrl"></param>
        public static uint[] CalcTotalCheckSum(uint[] preData, uint[] postData, IMG_CONFIG_TYP PreimgCtrl, IMG_CONFIG_TYP PostimgCtrl)
        {
            /// <summary> 0-配置信息，1-Pre镜像Bin的配置, 2-Post镜像Bin的配置, 3-Dflash+Fix的总校验, 4-Secure数据1k总校验，5-最终总校验 </summary>
            uint[] totalckslist = new uint[6];
            /// <summary> 临时 </summary>
            uint readchecksum = 0;
            /// <summary> 校验任务数量 </summary>
            int cnt = totalckslist.Length;
            for (int i = 0; i < cnt; i++)
                totalckslist[i] = 0;
            // 固定置为40
            ushort cfgrom_ctrl_bytes = 10 * 4;



            /// <summary> 配置信息区 </summary>
            UInt16 startaddr = 0;
            UInt16 stopaddr = 2048;
            // Slot 0 is bytes 0 to 2048 of the serialized ProgramConfigInfo, as summed by
            // TransHelper.CalcCheckSum.
            TransHelper.CalcCheckSum(FileIO.StructToBytes(ConfigResource.ProgramConfigInfo), startaddr, stopaddr, out totalckslist[0]);
            /// <summary> 配置命令序列1 </summary>
            startaddr = 0;
            stopaddr = cfgrom_ctrl_bytes;
            // PreimgCtrl here is the parameter, which shadows the static property of the same
            // name. Slot 1 adds the header's 40 bytes and then bytes 0 to 8152 (8192 - 40) of the
            // pre data, so header and data together span 8192 bytes.
            TransHelper.CalcCheckSum(FileIO.StructToBytes(PreimgCtrl),
                startaddr, stopaddr, out readchecksum);
            totalckslist[1] += readchecksum;
            /// <summary> 升级镜像1 </summary>
            startaddr = 0;
            stopaddr = (UInt16)(8192 - cfgrom_ctrl_bytes);

            TransHelper.CalcCheckSum(TransHelper.UInt32ArrToBytes(preData), startaddr, stopaddr, out readchecksum);
            totalckslist[1] += readchecksum;

            /// <summary> 配置命令序列2 </summary>
            startaddr = 0;
            stopaddr = cfgrom_ctrl_bytes;
            // Slot 2 repeats the same two ranges for the post header and the post data.
            TransHelper.CalcCheckSum(FileIO.StructToBytes(PostimgCtrl),
            startaddr, stopaddr, out readchecksum);
            totalckslist[2] += readchecksum;
            /// <summary> 升级镜像2 </summary>
            startaddr = 0;
            stopaddr = (UInt16)(8192 - cfgrom_ctrl_bytes);

            TransHelper.CalcCheckSum(TransHelper.UInt32ArrToBytes(postData), startaddr, stopaddr, out readchecksum);
            totalckslist[2] += readchecksum;
            // Slot 3 sums DFlash.Fix.Bins only when both the fixed data and DFlash are enabled;
            // otherwise it passes a four-byte array of 0xFF with the same 0 to 8192 range.
            if (DFlash.Fix.Enable && DFlash.Enable)
            {


                TransHelper.CalcCheckSum(DFlash.Fix.Bins, 0, 8192, out totalckslist[3]);
            }
            else
            {
                byte[] all0xff = { 0xff, 0xff, 0xff, 0xff };
                TransHelper.CalcCheckSum(all0xff, 0, 8192, out totalckslist[3]);
            }

            // For slot 4, the secure buffer's first two bytes are dropped (Take asks for every
            // remaining byte) and bytes 0 to 1024 of the rest are summed; startaddr is still 0
            // from the post data step.
            byte[] o = Encryption.GetSecureBuffer();

            byte[] data = o.Skip(2).Take(o.Length-2).ToArray();

            TransHelper.CalcCheckSum(data, startaddr, 1024, out totalckslist[4]);

            // Slot 5 is the uint sum of slots 0-4 and wraps on overflow. Only this final value is
            // stored in HEX_TOTAL_CHKSUM.
            for (int i = 0; i < totalckslist.Length - 1; i++)
                totalckslist[cnt - 1] += totalckslist[i];
            ConfigResource.ProgramConfigInfo.hexinfo[(int)OffsetAddress.HEX_PARM_ADDR.HEX_TOTAL_CHKSUM] = totalckslist[5];
            // All six slots are returned, but PrepareImageCtrlData ignores the array and uses the
            // values this method and ifx_section_gen store.
            return totalckslist;
        }

        /// <summary>
        /// Emits no words: the end indices equal the start indices, so the secure section is empty,
        /// and both offsets are 40 plus four times the start word, which is 40 and 40 when it
        /// starts at word 0. Slots 1 and 3 pass the start straight through to the IF section.
        /// </summary>
        public static void secure_section_gen(ref IMG_CONFIG_TYP pre, ref IMG_CONFIG_TYP post, ref uint[] interval)
        {
            uint pre_psrc = interval[0];
            uint post_psrc = interval[2];
            // 代码从此处开始
            pre.SecureCmdStart = (((interval[0]) * 4) + 10 * 4);
            post.SecureCmdStart = ((interval[2]) * 4) + 10 * 4;
            interval[1] = pre_psrc;
            interval[3] = post_psrc;
            ///SE段存储结束
            pre.SecureCmdend = ((interval[1]) * 4) + 10 * 4;
            post.SecureCmdend = ((interval[3]) * 4) + 10 * 4;

        }
        /// <summary>
        /// Writes the IFx command stream for the current chip string: a page-size word, then
        /// command words, each followed by an address or by key words, and for writes by the data.
        /// Most output goes to postData; in the shared two-string case with Build-In Encrypt other
        /// than 255, the roll-page part goes to preData. The caller sets slots 0 and 2 of interval,
        /// and slots 1 and 3 come back as the next free word in each array.
        /// </summary>
        public static void ifx_section_gen(ref IMG_CONFIG_TYP pre, ref uint[] preData, ref IMG_CONFIG_TYP post, ref uint[] postData, ref uint[] interval)
        {
            uint pre_psrc = interval[0];
            uint post_psrc = interval[2];
            pre.IFcmdstart = interval[0] * 4 + 10 * 4;
            post.IFcmdstart = interval[2] * 4 + 10 * 4;
            /// IF段处理
            uint IfOption = 0x2;
            /// 解锁指令及数据
            const uint IF_KEY_CMD = (uint)RWFLG.key << 8 | 5 << 20;
            // IF_KEY_CMD above packs key flag 4 into bits 8-11 and a count of 5 into bits 20-31,
            // giving 0x00500400; each use ORs the chip's from_kuid into the empty low byte and is
            // followed by the two key words and then 1.
            const uint IF_KEY_WORD0 = 0xF0F00F0F;
            const uint IF_KEY_WORD1 = 0x0000A55A;
            /// IF读写指令
            const uint IF_READ_CMD = (uint)RWFLG.Read << 8 | 256 << 20;
            // IF_READ_CMD above is 0x10000100 (read, 256 bytes) and IF_WRITE_CMD is 0x00400000
            // (write, 4 bytes), so each IF write carries one data word after its address.
            const uint IF_WRITE_CMD = (uint)RWFLG.Write << 8 | 4 << 20;
            /// 用户选项区指令
            const uint OPT_ERASE_CMD = (uint)RWFLG.Erease << 8 | 300 << 20;
            // OPT_ERASE_CMD above is 0x12C00200 (erase flag 2, count 300); OPT_READ_CMD is
            // 0x02000100 and OPT_WRITE_CMD is 0x02001000, both with a 32-byte count, and the write
            // also sets page-mode bit 12.
            const uint OPT_READ_CMD = (uint)RWFLG.Read << 8 | 32 << 20;
            const uint OPT_WRITE_CMD = (uint)RWFLG.Write << 8 | (uint)WMODE.Page << 12 | 32 << 20;
            // ROLL_WRITE_CMD is 0x04003000: page mode, bit 13 (the low dsrc bit in
            // ifxcmd_combine's layout) and a 64-byte count; USER_OPT_WRITE_CMD is the same without
            // bit 13, 0x04001000.
            const uint ROLL_WRITE_CMD = (uint)RWFLG.Write << 8 | (uint)WMODE.Page << 12 | 1 << 13 | 64 << 20;
            const uint USER_OPT_WRITE_CMD = (uint)RWFLG.Write << 8 | (uint)WMODE.Page << 12 | 64 << 20;
            // Because UpdateImageCtrl always sets the IF flag in post, this test passes on every
            // call from there; with the flag in neither image, the section would come back empty.
            if (((pre.configworkflg & IfOption) != 0) || ((post.configworkflg & IfOption) != 0))
            {
                uint info_opt = 0;
                uint key_opt = 0;
                switch (ConfigResource.chipResource.content.info.chipstr)
                {
                    // First chip case: the page size, an unlock, and a 256-byte read of the roll
                    // base. Then comes a write command whose count field is RollNumberByteCntMax
                    // and whose low bits hold from_puid plus 8 * 1024, which is bit 13, the low
                    // dsrc bit. Its target address is the roll base plus RollNumberOffset.
                    case "APT32F101":
                        postData[post_psrc++] = ConfigResource.chipResource.content.info.ifxrompagesize;/// 实际页大小
                        postData[post_psrc++] = IF_KEY_CMD | ConfigResource.chipResource.content.info.from_kuid;
                        postData[post_psrc++] = IF_KEY_WORD0;
                        postData[post_psrc++] = IF_KEY_WORD1;
                        postData[post_psrc++] = 1;
                        postData[post_psrc++] = IF_READ_CMD | ConfigResource.chipResource.content.info.from_ruid;
                        postData[post_psrc++] = ConfigResource.chipResource.content.info.RollNumberBase;//滚码基地址
                        postData[post_psrc++] = ConfigResource.chipResource.content.info.RollNumberByteCntMax << 20 | (8 * 1024) | ConfigResource.chipResource.content.info.from_puid;
                        postData[post_psrc++] = ConfigResource.chipResource.content.info.RollNumberBase + ConfigResource.chipResource.content.info.RollNumberOffset;
                        postData[post_psrc++] = IF_KEY_CMD | ConfigResource.chipResource.content.info.from_kuid;
                        postData[post_psrc++] = IF_KEY_WORD0;
                        postData[post_psrc++] = IF_KEY_WORD1;
                        postData[post_psrc++] = 1;

                        #region 用户选项及滚码修改
                        // Option values are ORed without shifting, so the word keeps options apart
                        // only when their selected values use different bits; the word is written
                        // at UserOptionBase plus WatchDog's offset.
                        info_opt = 0;
                        info_opt |= (Option.GetSelectedValue("WatchDog"));
                        info_opt |= (Option.GetSelectedValue("ResetPin"));
                        info_opt |= (Option.GetSelectedValue("SWDPort"));
                        info_opt |= (Option.GetSelectedValue("DFlash"));
                        info_opt |= (Option.GetSelectedValue("ISOSC"));

                        postData[post_psrc++] = IF_WRITE_CMD | ConfigResource.chipResource.content.info.from_puid;
                        postData[post_psrc++] = ConfigResource.chipResource.content.info.UserOptionBase + Option.GetOptionAddressOffset("WatchDog");
                        postData[post_psrc++] = info_opt;
                        postData[post_psrc++] = IF_KEY_CMD | ConfigResource.chipResource.content.info.from_kuid;
                        postData[post_psrc++] = IF_KEY_WORD0;
                        postData[post_psrc++] = IF_KEY_WORD1;
                        postData[post_psrc++] = 1;

                        // The protection options are combined the same way and written at
                        // UserOptionBase plus the offset of PROM Write Protection, with an unlock
                        // before and after the write.
                        key_opt = 0;
                        key_opt |= (Option.GetSelectedValue("PROM Read Protection"));
                        key_opt |= (Option.GetSelectedValue("PROM Write Protection"));
                        key_opt |= (Option.GetSelectedValue("SWDPort Lock"));

                        postData[post_psrc++] = IF_WRITE_CMD | ConfigResource.chipResource.content.info.from_puid;
                        postData[post_psrc++] = ConfigResource.chipResource.content.info.UserOptionBase + Option.GetOptionAddressOffset("PROM Write Protection");
                        postData[post_psrc++] = key_opt;
                        postData[post_psrc++] = IF_KEY_CMD | ConfigResource.chipResource.content.info.from_kuid;
                        postData[post_psrc++] = IF_KEY_WORD0;
                        postData[post_psrc++] = IF_KEY_WORD1;
                        postData[post_psrc++] = 1;

                        // The case ends by reading 256 bytes of the roll base again.
                        postData[post_psrc++] = IF_READ_CMD | ConfigResource.chipResource.content.info.from_ruid;
                        postData[post_psrc++] = ConfigResource.chipResource.content.info.RollNumberBase;//滚码基地址

                        #endregion
                        break;
                    // Second chip case stores a checksum pair and the versions in the roll area
                    // before its roll write: the checksum at the base, its complement at base + 4,
                    // the firmware version at + 64, the software version at + 68, and the pair
                    // again at + 120 and + 124.
                    case "APT32F172":
                        postData[post_psrc++] = ConfigResource.chipResource.content.info.ifxrompagesize;/// 实际页大小
                        postData[post_psrc++] = IF_KEY_CMD | ConfigResource.chipResource.content.info.from_kuid;
                        postData[post_psrc++] = IF_KEY_WORD0;
                        postData[post_psrc++] = IF_KEY_WORD1;
                        postData[post_psrc++] = 1;
                        postData[post_psrc++] = IF_READ_CMD | ConfigResource.chipResource.content.info.from_ruid;
                        postData[post_psrc++] = ConfigResource.chipResource.content.info.RollNumberBase;//滚码基地址
                        postData[post_psrc++] = IF_WRITE_CMD | ConfigResource.chipResource.content.info.from_puid;
                        postData[post_psrc++] = ConfigResource.chipResource.content.info.RollNumberBase;
                        // TotalCheckSum is the source file's CheckSumVerify plus the option
                        // nibbles from CalcOptionCheckSum; PrepareImageCtrlData later stores this
                        // value for display.
                        TotalCheckSum = (uint)SourceFile.CheckSumVerify + CalcOptionCheckSum();
                        postData[post_psrc++] = TotalCheckSum;

                        postData[post_psrc++] = IF_WRITE_CMD | ConfigResource.chipResource.content.info.from_puid;
                        postData[post_psrc++] = ConfigResource.chipResource.content.info.RollNumberBase + 4;
                        // The complement gives the checksum a partner word with every bit
                        // inverted; for example, 0x00001234 pairs with 0xFFFFEDCB.
                        postData[post_psrc++] = ~TotalCheckSum;

                        /// 固件版本
                        postData[post_psrc++] = IF_WRITE_CMD | ConfigResource.chipResource.content.info.from_puid;
                        postData[post_psrc++] = ConfigResource.chipResource.content.info.RollNumberBase + 64;
                        postData[post_psrc++] = TransHelper.UintReverse(WriterFW.FirmwareVersion);

                        /// 软件版本
                        postData[post_psrc++] = IF_WRITE_CMD | ConfigResource.chipResource.content.info.from_puid;
                        postData[post_psrc++] = ConfigResource.chipResource.content.info.RollNumberBase + 68;

                        uint VersionVerify = (uint)(
                        (Assembly.GetExecutingAssembly().GetName().Version.Major) << 24 |
                        (Assembly.GetExecutingAssembly().GetName().Version.Minor) << 16 |
                        (Assembly.GetExecutingAssembly().GetName().Version.Build) << 8 |
                        Assembly.GetExecutingAssembly().GetName().Version.Revision);

                        postData[post_psrc++] = TransHelper.UintReverse(VersionVerify);


                        postData[post_psrc++] = IF_WRITE_CMD | ConfigResource.chipResource.content.info.from_puid;
                        postData[post_psrc++] = ConfigResource.chipResource.content.info.RollNumberBase + 120;
                        postData[post_psrc++] = TotalCheckSum;


                        postData[post_psrc++] = IF_WRITE_CMD | ConfigResource.chipResource.content.info.from_puid;
                        postData[post_psrc++] = ConfigResource.chipResource.content.info.RollNumberBase + 124;
                        postData[post_psrc++] = ~TotalCheckSum;
                        // The same roll write command as in the first chip case, placed after the
                        // checksum and version words.
                        postData[post_psrc++] = ConfigResource.chipResource.content.info.RollNumberByteCntMax << 20 | (8 * 1024) | ConfigResource.chipResource.content.info.from_puid;
                        postData[post_psrc++] = ConfigResource.chipResource.content.info.RollNumberBase + ConfigResource.chipResource.content.info.RollNumberOffset;
                        postData[post_psrc++] = IF_KEY_CMD | ConfigResource.chipResource.content.info.from_kuid;
                        postData[post_psrc++] = IF_KEY_WORD0;
                        postData[post_psrc++] = IF_KEY_WORD1;
                        postData[post_psrc++] = 1;

                        #region 用户选项及滚码修改
                        info_opt = 0;
                        info_opt |= (Option.GetSelectedValue("WatchDog"));
                        info_opt |= (Option.GetSelectedValue("ResetPin"));
                        info_opt |= (Option.GetSelectedValue("HSOSC"));
                        info_opt |= (Option.GetSelectedValue("DFlash"));
                        info_opt |= (Option.GetSelectedValue("ISOSC"));

                        postData[post_psrc++] = IF_WRITE_CMD | ConfigResource.chipResource.content.info.from_puid;
                        postData[post_psrc++] = ConfigResource.chipResource.content.info.UserOptionBase + Option.GetOptionAddressOffset("WatchDog");
                        postData[post_psrc++] = info_opt;
                        postData[post_psrc++] = IF_KEY_CMD | ConfigResource.chipResource.content.info.from_kuid;
                        postData[post_psrc++] = IF_KEY_WORD0;
                        postData[post_psrc++] = IF_KEY_WORD1;
                        postData[post_psrc++] = 1;

                        key_opt = 0;
                        key_opt |= (Option.GetSelectedValue("PROM Read Protection"));
                        key_opt |= (Option.GetSelectedValue("PROM Write Protection"));
                        key_opt |= (Option.GetSelectedValue("SWDPort Lock"));

                        postData[post_psrc++] = IF_WRITE_CMD | ConfigResource.chipResource.content.info.from_puid;
                        postData[post_psrc++] = ConfigResource.chipResource.content.info.UserOptionBase + Option.GetOptionAddressOffset("PROM Write Protection");
                        postData[post_psrc++] = key_opt;
                        postData[post_psrc++] = IF_KEY_CMD | ConfigResource.chipResource.content.info.from_kuid;
                        postData[post_psrc++] = IF_KEY_WORD0;
                        postData[post_psrc++] = IF_KEY_WORD1;
                        postData[post_psrc++] = 1;
                        postData[post_psrc++] = IF_READ_CMD | ConfigResource.chipResource.content.info.from_ruid;
                        postData[post_psrc++] = ConfigResource.chipResource.content.info.RollNumberBase;//滚码基地址


                        #endregion
                        break;

                    // Shared case for two chip strings: with Build-In Encrypt at 255 the whole
                    // sequence goes to postData; otherwise the roll-page part goes to preData and
                    // only the user option write goes to postData, matching where UpdateImageCtrl
                    // put the roll flag.
                    case "APT32F171":
                    case "APT32F102":
                        #region 用户选项及滚码修改
                        if (Option.GetSelectedValue("Build-In Encrypt") == 255)
                        {
                            postData[post_psrc++] = ConfigResource.chipResource.content.info.ifxrompagesize;/// 实际页大小
                            postData[post_psrc++] = IF_KEY_CMD | ConfigResource.chipResource.content.info.from_kuid;
                            postData[post_psrc++] = IF_KEY_WORD0;
                            postData[post_psrc++] = IF_KEY_WORD1;
                            postData[post_psrc++] = 1;
                            // Erases and reads back the roll base before writing it; the write
                            // address is followed by the checksum and its complement.
                            postData[post_psrc++] = OPT_ERASE_CMD | ConfigResource.chipResource.content.info.from_euid;
                            postData[post_psrc++] = ConfigResource.chipResource.content.info.RollNumberBase;
                            postData[post_psrc++] = OPT_READ_CMD | ConfigResource.chipResource.content.info.from_ruid;
                            postData[post_psrc++] = ConfigResource.chipResource.content.info.RollNumberBase;
                            postData[post_psrc++] = OPT_WRITE_CMD | ConfigResource.chipResource.content.info.from_puid;
                            postData[post_psrc++] = ConfigResource.chipResource.content.info.RollNumberBase;
                            // Computed here and again before the second pair from the same
                            // sources, so both pairs hold the same value.
                            TotalCheckSum = (uint)SourceFile.CheckSumVerify + CalcOptionCheckSum();
                            postData[post_psrc++] = TotalCheckSum;
                            postData[post_psrc++] = ~TotalCheckSum;
                            // Skips 14 words that keep the 0xFFFFFFFF fill; with the two checksum
                            // words they make a 16-word run after the write address.
                            post_psrc += 14;

                            // The second block addresses the roll base plus three IFx pages; for
                            // example, a 512-byte page puts it at base + 1536.
                            postData[post_psrc++] = OPT_ERASE_CMD | ConfigResource.chipResource.content.info.from_euid;
                            postData[post_psrc++] = ConfigResource.chipResource.content.info.RollNumberBase + ConfigResource.chipResource.content.info.ifxrompagesize * 3;
                            postData[post_psrc++] = OPT_READ_CMD | ConfigResource.chipResource.content.info.from_ruid;
                            postData[post_psrc++] = ConfigResource.chipResource.content.info.RollNumberBase + ConfigResource.chipResource.content.info.ifxrompagesize * 3;
                            postData[post_psrc++] = OPT_WRITE_CMD | ConfigResource.chipResource.content.info.from_puid;
                            postData[post_psrc++] = ConfigResource.chipResource.content.info.RollNumberBase + ConfigResource.chipResource.content.info.ifxrompagesize * 3;

                            /// 固件版本及软件版本
                            postData[post_psrc++] = TransHelper.UintReverse(WriterFW.FirmwareVersion);

                            VersionVerify = (uint)(
                            (Assembly.GetExecutingAssembly().GetName().Version.Major) << 24 |
                            (Assembly.GetExecutingAssembly().GetName().Version.Minor) << 16 |
                            (Assembly.GetExecutingAssembly().GetName().Version.Build) << 8 |
                            Assembly.GetExecutingAssembly().GetName().Version.Revision);

                            postData[post_psrc++] = TransHelper.UintReverse(VersionVerify);

                            // Twelve more fill words follow the two version words, and the second
                            // checksum pair completes another 16-word run.
                            post_psrc += 12;
                            TotalCheckSum = (uint)SourceFile.CheckSumVerify + CalcOptionCheckSum();

                            /// 此部分数据为校验和烧录指令
                            postData[post_psrc++] = TotalCheckSum;
                            postData[post_psrc++] = ~TotalCheckSum;

                            // The roll area at base plus RollNumberOffset is erased and then given
                            // a ROLL_WRITE_CMD; no data words follow that command's address in
                            // this stream.
                            postData[post_psrc++] = OPT_ERASE_CMD | ConfigResource.chipResource.content.info.from_euid;
                            postData[post_psrc++] = ConfigResource.chipResource.content.info.RollNumberBase + ConfigResource.chipResource.content.info.RollNumberOffset;

                            postData[post_psrc++] = ROLL_WRITE_CMD | ConfigResource.chipResource.content.info.from_puid;
                            postData[post_psrc++] = ConfigResource.chipResource.content.info.RollNumberBase + ConfigResource.chipResource.content.info.RollNumberOffset;
                            #region 用户配置选项
                            // User options are erased and rewritten as a 16-word block, which is
                            // 64 bytes, the count packed into USER_OPT_WRITE_CMD.
                            postData[post_psrc++] = OPT_ERASE_CMD | ConfigResource.chipResource.content.info.from_euid;
                            postData[post_psrc++] = ConfigResource.chipResource.content.info.UserOptionBase;
                            postData[post_psrc++] = USER_OPT_WRITE_CMD | ConfigResource.chipResource.content.info.from_puid;
                            postData[post_psrc++] = ConfigResource.chipResource.content.info.UserOptionBase;

                            info_opt = 0;
                            info_opt |= (Option.GetSelectedValue("WatchDog"));
                            info_opt |= (Option.GetSelectedValue("ResetPin"));
                            key_opt = 0;
                            key_opt |= (Option.GetSelectedValue("PROM Read Protection"));
                            key_opt |= (Option.GetSelectedValue("PROM Write Protection"));
                            key_opt |= (Option.GetSelectedValue("SWDPort Lock"));
                            // Unlike the first two chip cases, this case also ORs the Build-In
                            // Encrypt value into key_opt.
                            key_opt |= (Option.GetSelectedValue("Build-In Encrypt"));

                            // Word 0 of the block gets info_opt and word 5 gets key_opt; the other
                            // 14 words are set to 0, replacing the 0xFFFFFFFF fill.
                            for (int i = 0; i < 16; i++)
                            {
                                /// 先清除用户配置
                                postData[post_psrc] = 0;
                                switch (i)
                                {
                                    case 0:
                                        postData[post_psrc] = info_opt;
                                        break;
                                    case 5:
                                        postData[post_psrc] = key_opt;
                                        break;


                                }
                                post_psrc++;
                            }
                            #endregion
                        }
                        else
                        {

                            // The same roll-page sequence as above, written to preData through
                            // pre_psrc.
                            preData[pre_psrc++] = ConfigResource.chipResource.content.info.ifxrompagesize;/// 实际页大小
                            preData[pre_psrc++] = IF_KEY_CMD | ConfigResource.chipResource.content.info.from_kuid;
                            preData[pre_psrc++] = IF_KEY_WORD0;
                            preData[pre_psrc++] = IF_KEY_WORD1;
                            preData[pre_psrc++] = 1;
                            preData[pre_psrc++] = OPT_ERASE_CMD | ConfigResource.chipResource.content.info.from_euid;
                            preData[pre_psrc++] = ConfigResource.chipResource.content.info.RollNumberBase;
                            preData[pre_psrc++] = OPT_READ_CMD | ConfigResource.chipResource.content.info.from_ruid;
                            preData[pre_psrc++] = ConfigResource.chipResource.content.info.RollNumberBase;
                            preData[pre_psrc++] = OPT_WRITE_CMD | ConfigResource.chipResource.content.info.from_puid;
                            preData[pre_psrc++] = ConfigResource.chipResource.content.info.RollNumberBase;
                            TotalCheckSum = (uint)SourceFile.CheckSumVerify + CalcOptionCheckSum();
                            preData[pre_psrc++] = TotalCheckSum;
                            preData[pre_psrc++] = ~TotalCheckSum;
                            pre_psrc += 14;

                            preData[pre_psrc++] = OPT_ERASE_CMD | ConfigResource.chipResource.content.info.from_euid;
                            preData[pre_psrc++] = ConfigResource.chipResource.content.info.RollNumberBase + ConfigResource.chipResource.content.info.ifxrompagesize * 3;

                            preData[pre_psrc++] = OPT_READ_CMD | ConfigResource.chipResource.content.info.from_ruid;
                            preData[pre_psrc++] = ConfigResource.chipResource.content.info.RollNumberBase + ConfigResource.chipResource.content.info.ifxrompagesize * 3;

                            preData[pre_psrc++] = OPT_WRITE_CMD | ConfigResource.chipResource.content.info.from_puid;
                            preData[pre_psrc++] = ConfigResource.chipResource.content.info.RollNumberBase + ConfigResource.chipResource.content.info.ifxrompagesize * 3;

                            /// 固件版本及软件版本
                            preData[pre_psrc++] = TransHelper.UintReverse(WriterFW.FirmwareVersion);

                            VersionVerify = (uint)(
                            (Assembly.GetExecutingAssembly().GetName().Version.Major) << 24 |
                            (Assembly.GetExecutingAssembly().GetName().Version.Minor) << 16 |
                            (Assembly.GetExecutingAssembly().GetName().Version.Build) << 8 |
                            Assembly.GetExecutingAssembly().GetName().Version.Revision);

                            preData[pre_psrc++] = TransHelper.UintReverse(VersionVerify);

                            pre_psrc += 12;
                            TotalCheckSum = (uint)SourceFile.CheckSumVerify + CalcOptionCheckSum();

                            /// 此部分数据为校验和烧录指令
                            preData[pre_psrc++] = TotalCheckSum;
                            preData[pre_psrc++] = ~TotalCheckSum;

                            preData[pre_psrc++] = OPT_ERASE_CMD | ConfigResource.chipResource.content.info.from_euid;
                            preData[pre_psrc++] = ConfigResource.chipResource.content.info.RollNumberBase + ConfigResource.chipResource.content.info.RollNumberOffset;

                            preData[pre_psrc++] = ROLL_WRITE_CMD | ConfigResource.chipResource.content.info.from_puid;
                            preData[pre_psrc++] = ConfigResource.chipResource.content.info.RollNumberBase + ConfigResource.chipResource.content.info.RollNumberOffset;

                            #region 用户配置选项
                            // The user option part still goes to postData, behind its own
                            // page-size word and unlock, with no erase command before the write.
                            postData[post_psrc++] = ConfigResource.chipResource.content.info.ifxrompagesize;/// 实际页大小
                            postData[post_psrc++] = IF_KEY_CMD | ConfigResource.chipResource.content.info.from_kuid;
                            postData[post_psrc++] = IF_KEY_WORD0;
                            postData[post_psrc++] = IF_KEY_WORD1;
                            postData[post_psrc++] = 1;
                            postData[post_psrc++] = USER_OPT_WRITE_CMD | ConfigResource.chipResource.content.info.from_puid;
                            postData[post_psrc++] = ConfigResource.chipResource.content.info.UserOptionBase;

                            info_opt = 0;
                            info_opt |= (Option.GetSelectedValue("WatchDog"));
                            info_opt |= (Option.GetSelectedValue("ResetPin"));
                            key_opt = 0;
                            key_opt |= (Option.GetSelectedValue("PROM Read Protection"));
                            key_opt |= (Option.GetSelectedValue("PROM Write Protection"));
                            key_opt |= (Option.GetSelectedValue("SWDPort Lock"));
                            key_opt |= (Option.GetSelectedValue("Build-In Encrypt"));

                            // The same 16-word block layout: word 0 holds info_opt, word 5 holds
                            // key_opt, and the rest are 0.
                            for (int i = 0; i < 16; i++)
                            {
                                /// 先清除用户配置
                                postData[post_psrc] = 0;
                                switch (i)
                                {
                                    case 0:
                                        postData[post_psrc] = info_opt;
                                        break;
                                    case 5:
                                        postData[post_psrc] = key_opt;
                                        break;


                                }
                                post_psrc++;
                            }
                            #endregion
                        }
                        #endregion
                        break;
                    // This chip case and unmatched chip strings write no commands, but the four
                    // fill words below are still added to both arrays.
                    case "APT32F110":

                        break;
                    default:
                        break;

                }

                /// 段结束填充
                for (int i = 0; i < 4; i++)
                {
                    // Both arrays get four 0xFFFFFFFF words even when only one received commands,
                    // so each IF section is at least four words long.
                    preData[pre_psrc++] = 0xFFFFFFFF;
                    postData[post_psrc++] = 0xFFFFFFFF;
                }

            }
            // The end indices are the next free words; for example, ending at word 60 gives
            // IFcmdend = 60 * 4 + 40 = 280.
            interval[1] = pre_psrc;
            interval[3] = post_psrc;
            ///IF段存储结束
            pre.IFcmdend = (interval[1] * 4) + 10 * 4;
            post.IFcmdend = (interval[3] * 4) + 10 * 4;

        }
        /// <summary>
        /// Builds the DFlash command stream in postData only: a page-size word, a 0 word, then for
        /// each enabled area a relocation command and one write per page-sized chunk. It returns
        /// false, with the section ends left at its start, when the DFlash size is 0 or areas go
        /// backwards or run past the size. It also returns false when a second-case area is not
        /// page-aligned, or when fewer than 33 free words remain before a chunk.
        /// </summary>
        static private bool dflash_section_gen(ref IMG_CONFIG_TYP pre, ref uint[] preData, ref IMG_CONFIG_TYP post, ref uint[] postData, ref uint[] interval)
        {
            /// DFlash检测
            uint nbytes = 0;
            uint entrydepth = 0;
            uint pagesize = ConfigResource.chipResource.content.info.drompagesize;
            uint destStartAddr = 0;

            uint pre_psrc = interval[0];
            uint post_psrc = interval[2];
            pre.Dromcmdstart = interval[0] * 4 + 10 * 4;
            post.Dromcmdstart = interval[2] * 4 + 10 * 4;
            // A section that stops early with false ends where it starts, so the roll section
            // that follows doesn't start at word 0.
            interval[1] = pre_psrc;
            interval[3] = post_psrc;
            pre.Dromcmdend = pre.Dromcmdstart;
            post.Dromcmdend = post.Dromcmdstart;
            #region DROM 段处理
            uint DromOption = 0x4;
            // Only post carries the DFlash flag, from DFlash.Enable in UpdateImageCtrl; without it
            // the section is empty and no padding is added.
            if (((pre.configworkflg & DromOption) != 0) || ((post.configworkflg & DromOption) != 0))
            {
                uint dstarea = 0;
                uint tempstart = 0;
                uint readlen = 0;
                destStartAddr = 0;

                switch (ConfigResource.chipResource.content.info.chipstr)
                {
                    // First case (two chip strings): Random mode, no erase command, and no
                    // alignment rule for area starts.
                    case "APT32F101":
                    case "APT32F172":
                        postData[post_psrc++] = pagesize;
                        postData[post_psrc++] = 0;

                        // entrydepth is the total DFlash size; every area must end at or before
                        // it.
                        entrydepth = DFlash.GetDFlashSize();/// 计算实际的数据量
                        if (entrydepth == 0)
                            return false;

                        tempstart = 0;
                        dstarea = 0;
                        readlen = 0;
                        destStartAddr = 0;
                        // Areas 0 to 2 are visited in index order and disabled ones are skipped;
                        // the area index becomes the dsrc field of the commands that follow.
                        for (int tempaddr = 0; tempaddr < 3; tempaddr++)
                        {
                            if (DFlash.GetDataEnable(tempaddr) == false)
                                continue;
                            DFlash.GetSortedOffsetAndLength(tempaddr, ref tempstart, ref nbytes);
                            dstarea = (uint)tempaddr;
                            // destStartAddr holds the previous area's end, so an area that starts
                            // before it returns false. For example, area 0 at offset 0 for 150
                            // bytes leaves destStartAddr at 150, and an area 1 starting at 100
                            // fails.
                            if ((tempstart < destStartAddr) || ((tempstart + nbytes) > entrydepth))
                                return false;
                            destStartAddr = tempstart;
                            // Turns nbytes from a length into the area's end offset; the chunk
                            // loop counts destStartAddr up to it.
                            nbytes += destStartAddr;
                            // DSRC_RELOC with rwflg Read and the area index as dsrc; for example,
                            // area 2 gives 0x11 | 0x100 | (2 << 13) = 0x4111, and a 0 word follows
                            // it.
                            postData[post_psrc++] = ifxcmd_combine(
                               (uint)EFPI_CMD_UID.DSRC_RELOC,
                               (uint)RWFLG.Read,
                               (uint)WMODE.Random,
                                dstarea, 0, 0);
                            postData[post_psrc++] = 0;
                            while (destStartAddr < nbytes)
                            {
                                // At least 33 free words must remain before each chunk is written.
                                if ((post_psrc + 32)/*四个至少占用的长度*/ >= postData.Length)
                                    return false;
                                // Emits full pages until the tail: pagesize 64 and a 150-byte area
                                // at offset 0 give writes of 64, 64 and 22 bytes at DFlashBase +
                                // 0, + 64 and + 128.
                                if ((destStartAddr + pagesize) > nbytes)
                                    readlen = nbytes - destStartAddr;
                                else
                                    readlen = pagesize;
                                postData[post_psrc++] = ifxcmd_combine(
                                  ConfigResource.chipResource.content.info.drom_puid,
                                  (uint)RWFLG.Write,
                                  (uint)WMODE.Random,
                                   dstarea, 0, readlen);
                                // tempstart tracks the absolute DFlash offset in step with
                                // destStartAddr, so each address is DFlashBase plus the chunk's
                                // start.
                                postData[post_psrc++] = ConfigResource.chipResource.content.info.DFlashBase + tempstart;
                                destStartAddr += readlen;
                                tempstart += readlen;
                            }
                        }
                        break;


                    // Second case (two chip strings): erases first with a 400-byte count at
                    // DFlashBase, uses page mode, and requires each area start to be a multiple of
                    // pagesize.
                    case "APT32F171":
                    case "APT32F102":
                        #region 用户选项
                        //DFlash
                        postData[post_psrc++] = pagesize;
                        postData[post_psrc++] = 0;
                        postData[post_psrc++] = ifxcmd_combine(ConfigResource.chipResource.content.info.drom_euid, (uint)RWFLG.Erease, (uint)WMODE.Random, 0, 0, 100 * 4);
                        postData[post_psrc++] = ConfigResource.chipResource.content.info.DFlashBase;
                        entrydepth = DFlash.GetDFlashSize();/// 计算实际的数据量
                        if (entrydepth == 0)
                            return false;
                        #endregion

                        tempstart = 0;
                        dstarea = 0;
                        readlen = 0;
                        destStartAddr = 0;
                        for (int tempaddr = 0; tempaddr < 3; tempaddr++)
                        {
                            if (DFlash.GetDataEnable(tempaddr) == false)
                                continue;
                            DFlash.GetSortedOffsetAndLength(tempaddr, ref tempstart, ref nbytes);
                            dstarea = (uint)tempaddr;
                            /// 起始地址需页对齐
                            if (((tempstart % pagesize) != 0) || (tempstart < destStartAddr) || ((tempstart + nbytes) > entrydepth))
                                return false;
                            destStartAddr = tempstart;
                            nbytes += destStartAddr;
                            postData[post_psrc++] = ifxcmd_combine(
                               (uint)EFPI_CMD_UID.DSRC_RELOC,
                               (uint)RWFLG.Read,
                               (uint)WMODE.Page,
                                dstarea, 0, 0);
                            postData[post_psrc++] = 0;
                            while (destStartAddr < nbytes)
                            {
                                if ((post_psrc + 32)/*四个至少占用的长度*/ >= postData.Length)
                                    return false;
                                // A partial last page gets a full-page read at the chunk address
                                // and then a write of only the remaining bytes; with pagesize 64
                                // and a 150-byte area at 0, the third chunk reads 64 bytes at
                                // DFlashBase + 128 and writes 22.
                                if ((destStartAddr + pagesize) > nbytes)
                                {
                                    readlen = pagesize;
                                    postData[post_psrc++] = ifxcmd_combine(
                                       ConfigResource.chipResource.content.info.drom_ruid,
                                       (uint)RWFLG.Read,
                                       (uint)WMODE.Page,
                                        0, 0, readlen);
                                    postData[post_psrc++] = ConfigResource.chipResource.content.info.DFlashBase + tempstart;
                                    readlen = nbytes - destStartAddr;
                                }
                                else
                                    readlen = pagesize;
                                postData[post_psrc++] = ifxcmd_combine(
                                  ConfigResource.chipResource.content.info.drom_puid,
                                  (uint)RWFLG.Write,
                                  (uint)WMODE.Page,
                                   dstarea, 0, readlen);
                                postData[post_psrc++] = ConfigResource.chipResource.content.info.DFlashBase + tempstart;
                                destStartAddr += readlen;
                                tempstart += readlen;
                            }
                        }
                        break;
                    case "APT32F110":

                        break;
                    default:
                        break;
                }

                /// 段结束填充
                for (int i = 0; i < 4; i++)
                {
                    // End padding goes into both arrays, so pre's DFlash section is four words
                    // long even though it holds no commands.
                    preData[pre_psrc++] = 0xFFFFFFFF;
                    postData[post_psrc++] = 0xFFFFFFFF;
                }
            }
            #endregion

            interval[1] = pre_psrc;
            interval[3] = post_psrc;
            ///DROM段存储结束
            pre.Dromcmdend = (interval[1] * 4) + 10 * 4;
            post.Dromcmdend = (interval[3] * 4) + 10 * 4;
            return true;
        }

        /// <summary>
        /// Packs one command word: uid in bits 0-7, rwflg in 8-11, writemode in bit 12, dsrc in
        /// 13-15, subuid in 16-19 and the byte count in 20-31. Each field is masked before the
        /// shift, so an oversized input loses its high bits instead of spilling into the next
        /// field; for example, nbyte 4096 packs as 0.
        /// </summary>
        private static uint ifxcmd_combine(uint uid, uint rwflg, uint writemode, uint dsrc, uint subuid, uint nbyte)
        {
            uint tmp = 0;
            tmp |= ((uid) & 0xFF);
            tmp |= ((rwflg) & 0xF) << 8;
            tmp |= ((writemode) & 0x1) << 12;
            tmp |= ((dsrc) & 0x7) << 13;
            tmp |= ((subuid) & 0xF) << 16;
            tmp |= ((nbyte) & 0xFFF) << 20;
            return (tmp);
        }

        /// <summary>
        /// Copies the roll control struct and then the remap string's bytes into one image as
        /// little-endian words: post when Build-In Encrypt is 255, pre otherwise. No padding
        /// follows, so the end indices it sets are the used lengths UpdateImageCtrl trims the
        /// arrays to.
        /// </summary>
        static private bool roll_section_gen(ref IMG_CONFIG_TYP pre, ref uint[] preData, ref IMG_CONFIG_TYP post, ref uint[] postData, ref uint[] interval)
        {
            uint pre_psrc = interval[0];
            uint post_psrc = interval[2];
            pre.rollStrustart = (interval[0] * 4) + 10 * 4;
            post.rollStrustart = interval[2] * 4 + 10 * 4;
            uint RollOption = 0x8;
            if (((pre.configworkflg & RollOption) != 0) || ((post.configworkflg & RollOption) != 0))
            {
                if (Option.GetSelectedValue("Build-In Encrypt") == 255)
                {
                    #region 滚码数据放入POST

                    // The struct is serialized on each call, so it reflects what
                    // GenerateRollCtrlStruct produced at the start of PrepareImageCtrlData.
                    byte[] Data = FileIO.StructToBytes(RollNumber.RollNumberControlStruct);

                    // Packs four bytes per word, first byte lowest: bytes 11 22 33 44 55 give
                    // 0x44332211 and 0x00000055, so a partial last word is padded with zero bytes,
                    // not with 0xFF.
                    for (int i = 0; i < Data.Length;)
                    {
                        postData[post_psrc] = 0;
                        for (int j = 0; j < 4; j++)
                        {
                            // Addition acts as OR because each byte lands in bits still zero after
                            // the word was cleared; the shift happens on an int and is then cast,
                            // which keeps the bit pattern when a byte of 0x80 or more is shifted
                            // by 24.
                            postData[post_psrc] = (uint)(Data[i] << j * 8) + postData[post_psrc];
                            i++;
                            // Stops mid-word at the end of the data; the outer loop then moves
                            // past the partial word.
                            if (!(i < Data.Length))
                                break;


                        }
                        post_psrc++;
                    }
                    // The remap string is appended after the struct, a byte a character, in the
                    // encoding RollNumber built it with. An empty string adds no words.
                    Data = RollNumber.RemapEncoding.GetBytes(RollNumber.RollNumberRemapStr);

                    for (int i = 0; i < Data.Length;)
                    {
                        postData[post_psrc] = 0;
                        for (int j = 0; j < 4; j++)
                        {
                            postData[post_psrc] = (uint)(Data[i] << j * 8) + postData[post_psrc];
                            i++;
                            if (!(i < Data.Length))
                                break;
                        }
                        post_psrc++;

                    }

                    #endregion
                }
                else
                {
                    #region 滚码数据放入PRE


                    // The same packing, into preData through pre_psrc.
                    byte[] Data = FileIO.StructToBytes(RollNumber.RollNumberControlStruct);

                    for (int i = 0; i < Data.Length;)
                    {
                        preData[pre_psrc] = 0;
                        for (int j = 0; j < 4; j++)
                        {
                            preData[pre_psrc] = (uint)(Data[i] << j * 8) + preData[pre_psrc];
                            i++;
                            if (!(i < Data.Length))
                                break;
                        }
                        pre_psrc++;

                    }
                    Data = RollNumber.RemapEncoding.GetBytes(RollNumber.RollNumberRemapStr);
                    for (int i = 0; i < Data.Length;)
                    {
                        preData[pre_psrc] = 0;
                        for (int j = 0; j < 4; j++)
                        {
                            preData[pre_psrc] = (uint)(Data[i] << j * 8) + preData[pre_psrc];
                            i++;
                            if (!(i < Data.Length))
                                break;
                        }
                        pre_psrc++;
                    }
                    #endregion
                }

            }
            interval[1] = pre_psrc;
            interval[3] = post_psrc;
            ///ROLL段存储结束
            pre.rollStruend = (interval[1] * 4) + 10 * 4;
            post.rollStruend = (interval[3] * 4) + 10 * 4;
            // Always returns true.
            return true;
        }

        #endregion




    }
}
