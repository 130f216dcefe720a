/*
 * Defines the command vocabulary as enums: a top-level command type plus separate sub-command ID
 * sets for mode, check, parameter, firmware, EFPI and image commands. The CMD struct bundles one
 * command's type and ID bytes with its payload, timing, address range, read-back buffer and
 * progress step, so a whole command can travel as a single value.
 */
using System;

namespace PRIROLOR.Model
{  

    /// <summary>
    /// CMD - CmdType
    /// </summary>
    enum CmdType
    {
        /// <summary>
        /// Every value here fits in one byte, which is why CMD stores the type as a byte rather
        /// than as this enum.
        /// </summary>
        UCMD_DISP = 0x59,
        UCMD_MODE = 0xA0,
        UCMD_EFPI = 0xB0,
        UCMD_HDER = 0xB3,
        UCMD_IMG = 0xB5,
        UCMD_FW = 0xB9,
        UCMD_CHK = 0xC0,
        UCMD_PARAM = 0xD0,
        UCMD_UTRG = 0xE0,
        UCMD_REQ = 0xFA,
        UCMD_SYS = 0xE9
    }

    /// <summary>
    /// Zero means "no command" here and in each sub-command enum below, so a default-initialised
    /// field reads as none.
    /// </summary>
    public enum CheckCmd
    { 
        CHKCMD_NOCMD = 0,
        CHKCMD_CHIP_CONN = 1
    }

    /// <summary>
    /// The IDs run without gaps from 0 to 15; since they are cast into CMD.ID, any new entry must
    /// stay below 256.
    /// </summary>
    enum ModeCmdID
    {
        MDCMD_NONE = 0,
        MDCMD_PROGER_LOCK = 1,
        MDCMD_MENUCHAGE = 2,
        MDCMD_CUR_STATUS = 3,
        MDCMD_VER_INFO = 4,
        MDCMD_FWUPDATE_FLG = 5,//INSIDE UPDATE
        MDCMD_FWUPDATE_STATE = 6,//SLAVE UPDATE
        MDCMD_PROGER_RST = 7,  //CMD MODE RESET    
        MDCMD_LCD_DISPSET = 8,
        MDCMD_LOG_SWITCH = 9,
        MDCMD_IMAGE_CHECK = 10,
        MDCMD_PROGINFO_GET = 11,
        MDCMD_EFPI_BYPASS = 12,
        MDCMD_PROGER_PARAM_GET = 13,
        MDCMD_EFPI_CLKFRQ = 14,
        MDCMD_PARMS_SWITCH = 15,
    }
    /// <summary>
    /// Unlike CmdType and ModeCmdID this enum is public, so it can appear in public signatures
    /// outside the namespace.
    /// </summary>
    public enum ParamCmd
    {
        PARAM_NOCMD = 0,
        PARAM_GETKEY = 1,
        PARAM_SAVEKEY = 2,
        PARAM_LOADKEY = 3,
        PARAM_GETPIO = 4,
        PARAM_GETDROM = 5,
        PARAM_SIGENCHK = 6,
    }
    public enum FwCmd
    {
        FWCMD_NONE = 0,
        FWCMD_STARTFLG = 1,
        FWCMD_IDENTIFY = 2,
        FWCMD_CHKSUM = 3,
        FWCMD_KEY = 4,
        FWCMD_APP_VER = 5,
        FWCMD_SADDR = 6,
        FWCMD_PADDR = 7,
        FWCMD_FDATA = 8,
    }
    /// <summary>
    /// Values run from 0 to 26 with no gaps; the Verfiy spellings are the actual member names and
    /// must be used as written.
    /// </summary>
    public enum EFPICmd
    {
        EFPICMD_NONE = 0,
        EFPICMD_PROGINFO = 1,
        EFPICMD_PIOSET = 2,
        EFPICMD_IO_CHECK = 3,
        EFPICMD_GET_RDATA = 4,
        EFPICMD_ENTER_MODE = 5,
        EFPICMD_DIRECT = 6,
        EFPICMD_CHIPID = 7,
        EFPICMD_CHANGE_PORT = 8,
        EFPICMD_Dflash_DATA = 9,
        EFPICMD_IFX_CUSTDATA = 10,
        EFPICMD_CHIPERASE = 11,
        EFPICMD_PROM_AUTOPROG = 12,
        EFPICMD_PROM_EmptyChk = 13,
        EFPICMD_PROM_Erase = 14,
        EFPICMD_PROM_Read = 15,
        EFPICMD_PROM_Program = 16,
        EFPICMD_PROM_Verfiy = 17,
        EFPICMD_DROM_Erase = 18,
        EFPICMD_DROM_Read = 19,
        EFPICMD_DROM_Program = 20,
        EFPICMD_DROM_Verify = 21,
        EFPICMD_FROM_Erase = 22,
        EFPICMD_FROM_Read = 23,
        EFPICMD_FROM_Program = 24,
        EFPICMD_FROM_Verfiy = 25,
        EFPICMD_FROM_AUTO = 26,
    }
    /// <summary>
    /// Members are grouped in ranges, each group typically a start, data and end or check step, so
    /// an upload sends the IDs of one group in ascending order.
    /// </summary>
    enum ImageCmd
    {
        IMGCMD_NONE = 0,
        IMGCMD_ERASE = 1,
        IMGCMD_PROGINFO_DNLOAD = 2,

        //ifx 指令通信
        IMGCMD_IFX_DNLOAD = 3,
        IMGCMD_HEX_DNLOAD_START = 4,
        IMGCMD_HEX_DNLOAD = 5,
        IMGCMD_HEX_DNLOAD_END = 6,

        //滚码设置
        IMGCMD_ROLLNUM_UPDATE = 7,//滚码数据更新
        IMGCMD_ROLLNUM_CHAGE = 8,//滚码使能

        //DFLASH DATA
        IMGCMD_DFLASH_DNLOAD_START = 9,
        IMGCMD_DFLASH_DNLOAD = 10,
        IMGCMD_DFLASH_DNLOAD_CHK = 11,

        //安全启动更新
        IMGCMD_securSET = 12,
        IMGCMD_CLR_MPLOG = 13,
        IMGCMD_DNLD_SIGNATURE = 14,

        //Win PC全FLASH映像 烧写
        IMGCMD_PROGHDER_FWUPDATE = 15,
        IMGCMD_PROGHDER_DNLOAD_START = 16,
        IMGCMD_PROGHDER_DNLOAD = 17,
        IMGCMD_PROGHDER_DNLOAD_END = 18,

        //TC27X 外部flash customer data烧写
        IMGCMD_OFLCUSTD_CTRLUPDATE = 19,
        IMGCMD_OFLCUSTD_DNLOAD_START = 20,
        IMGCMD_OFLCUSTD_DNLOAD = 21,
        IMGCMD_OFLCUSTD_DNLOAD_END = 22
    }

    /// <summary>
    /// CMD 
    /// </summary>
    struct CMD
    {
        public string Tag;
        public string Description;
        /// <summary>
        /// Holds a CmdType value cast to byte.
        /// </summary>
        public byte Type;
        /// <summary>
        /// Holds the sub-command ID from the enum that matches Type.
        /// </summary>
        public byte ID;
        public byte[] Data;
        /// <summary>
        /// A ushort, so a single command's declared payload length is limited to 65535 bytes, kept
        /// separately from Data.Length.
        /// </summary>
        public ushort DataLength;
        public UInt32 TimeOut;
        public int StartAddress;
        public int EndAddress;
        //USB TO I2C CONTROl
        public byte ruid;
        public byte cmdidx;
        public byte subidx;
        public byte[] ReadBack;
        public int packageLength;
        public UInt32 Offset;
        /// <summary>
        /// Per-command share of an overall progress value, stored as a double so fractional steps
        /// add up without rounding.
        /// </summary>
        public double StepPercent;
    }
}
