/*
 * Holds enums of array indices, byte offsets and step codes; the class itself has only an empty
 * constructor. CUST_PARM_ADDR and HEX_PARM_ADDR values are cast to int and used to index
 * ConfigResource.ProgramConfigInfo.custinfo and the program info's hexinfo in MassProduction.
 */
namespace PRIROLOR.Model
{
    class OffsetAddress
    {
        public OffsetAddress()
        {
        }
        /// <summary>
        /// CUST_IOMUX_STA to CUST_IOMUX_END cover 24 bytes (0x00 to 0x17). ApplyPortConfig copies
        /// the PIO config from index 0 and writes the port mode and VDD source at 0x18 and 0x19. No
        /// member is named for 0x1D to 0x1F.
        /// </summary>
        public enum CUST_PARM_ADDR
        {
            CUST_IOMUX_STA = 0x00,
            CUST_IOMUX_END = 0x17,
            CUST_IOMUX_PORT = 0x18,
            CUST_IOMUX_VDDSRC = 0x19,
            CUST_INPUT_BAPASS = 0x1A,
            CUST_SKIP_IDCHK = 0x1B,
            CUST_RST_AFTER_PRG = 0x1C,

            /// <summary>
            /// Eight consecutive indices, 0x20 to 0x27.
            /// </summary>
            CUST_PWRUP_STABLE_DLY0 = 0x20,
            CUST_PWRUP_STABLE_DLY1 = 0x21,
            CUST_PWRUP_STABLE_DLY2 = 0x22,
            CUST_PWRUP_STABLE_DLY3 = 0x23,
            CUST_PWRUP_STABLE_DLY4 = 0x24,
            CUST_PWRUP_STABLE_DLY5 = 0x25,
            CUST_PWRUP_STABLE_DLY6 = 0x26,
            CUST_PWRUP_STABLE_DLY7 = 0x27,

            CUST_ERROR_CHIPCHECK_SW = 0x28,
        }

        /// <summary>
        /// The step numbering skips 0x06 and 0x0A.
        /// </summary>
        public enum EFPI_AUTOPROG_STEP
        {
            ENT_MODE = 0x00,
            EMPTY_CHECK = 0x01,
            CHIP_E = 0x02,
            SEARCHID = 0x03,
            IFX_PRE_DO = 0x04,
            DROM_DO = 0x05,
            PROM_E = 0x07,
            PROM_P = 0x08,
            PROM_V = 0x09,
            IFX_POST_DO = 0x0B,
            OTHER_DOs = 0x0C,
        }

        //解烧写数据信息  EFPI LCK SWT RST
        public enum EFPI_PARM_ADDR
        {
            PRG_MODE = 0x0000,
            PROM_DSRC = 0x0001,
            DROM_DSRC = 0x0002,
            FROM_DSRC = 0x0003,

            PROM_P_UID = 0x0004,
            PROM_E_UID = 0x0005,
            PROM_VRF_CMD = 0x0006,
            PROM_R_UID = 0x0007,
            PROM_P_ADDR = 0x0008,
            PROM_P_NDATA = 0x000C,

            FROM_P_UID = 0x0010,
            FROM_E_UID = 0x0011,
            FROM_K_UID = 0x0012,
            FROM_R_UID = 0x0013,
            FROM_P_ADDR = 0x0014,
            FROM_P_NDATA = 0x0018,
            FROM_K_ADDR = 0x001C,
            FROM_K_NDATA = 0x0020,

            PROM_P_SUBUID = 0x0024,
            PROM_E_SUBUID = 0x0025,
            PROM_K_SUBUID = 0x0026,
            PROM_R_SUBUID = 0x0027,

            FROM_P_SUBUID = 0x0028,
            FROM_E_SUBUID = 0x0029,
            FROM_K_SUBUID = 0x002A,
            FROM_R_SUBUID = 0x002B,

            DROM_P_SUBUID = 0x002C,
            DROM_E_SUBUID = 0x002D,
            DROM_K_SUBUID = 0x002E,
            DROM_R_SUBUID = 0x002F,

            DROM_P_UID = 0x0030,
            DROM_E_UID = 0x0031,
            DROM_K_UID = 0x0032,
            DROM_R_UID = 0x0033,
            DROM_P_ADDR = 0x0034,
            DROM_P_NDATA = 0x0038,

        }

        /// <summary>
        /// Values 0, 1 and 2.
        /// </summary>
        public enum EFPI_VRIFY_CMD
        {
            NO_VRY = 0x00,
            VRY_PER_PAGE = 0x01,
            VRY_PER_CHIP = 0x02
        }

        /// <summary>
        /// No explicit values, so members count up from HEX_ROM_START = 0: HEX_FILETYPE is 19 and
        /// HEX_CheckSumDisplay is 22. Inserting or reordering a member shifts every later index.
        /// That changes which hexinfo slots GenerateImageInfoOfMPControl writes and how proginfo in
        /// already-written .mp files is read.
        /// </summary>
        public enum HEX_PARM_ADDR
        {
            HEX_ROM_START,      //PROM起始装载地址
            HEX_START_ADDR,     //镜像起始装载地址
            HEX_STOP_ADDR,      //镜像结束装载地址
            HEX_PAGE_SIZE,      //PROM镜像页操作大小
            HEX_PADDING,        //镜像填充内容
            HEX_CHIPID,         //芯片ID信息
            HEX_VERIFY,         //PROM镜像课验证信息(镜像UID写入)
            HEX_PUBKEY,         //镜像签名公钥
            HEX_FLASH_SIZE,     //FLASHROM地址
            HEX_FLASH_START,    //镜像FLASHROM装载地址

            HEX_IFX_PAGESIZE,   //iFXROM分页大小
            HEX_IFX_PNSTART,    //IFX装载包号信息 低16位有效 下载Secure Flash
            HEX_IFX_PNEND,      //IFX装载包号信息 低16位有效 下载Secure Flash

            HEX_DFLASH_BASE,        //DFlash基地址
            HEX_DFLASH_ROMSIZE,     //DFlash大小
            HEX_DFLASH_PAGESIZE,    //DFlash分页大小 301F的DFlash是2页
            HEX_DFLASH_OTHERS,      //DFlash控制信息

            HEX_TOTAL_CHKSUM,       //信息总校验和

            HEX_ROLL_CHG_ABLE,      // REGESTER:HEX_ROLL_CHG_ABLE滚码更新使能
            HEX_FILETYPE,
            HEX_PROGER_CHECK,       //PGM校验是否开启，不用读回码做校验
            HEX_SIGNATURE_EN,       //开启SIGNATURE校验

            HEX_CheckSumDisplay,    //预留给下载工具，在相关段的校验和目标需展示到下位机时使用
        };



    }
}
