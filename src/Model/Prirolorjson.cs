/*
 * Plain data classes that describe a chip resource file, with public get/set properties named
 * after the data file's lowercase keys for reading with Newtonsoft.Json. A ChipResourceFile holds
 * a version string and one Content. That Content groups the chip specification, the user option
 * groups and the memory layout in DataInfo. SeriesItem and ModelItem form a separate list of
 * series names, each with its model entries. DataInfo works out each region's end address from its
 * start and size instead of storing it.
 */
using System.Collections.Generic;
using Newtonsoft.Json;

namespace PRIROLOR.Model
{
    // 根类
    public class SeriesItem
    {
        public string series { get; set; }    // TC2x 系列 对应 __progname[]
        /// <summary>
        /// When the key is missing from the data, list stays null rather than empty, so callers
        /// must check before iterating.
        /// </summary>
        public List<ModelItem> list { get; set; }
    }

    public class ModelItem
    {
        public string model { get; set; }      // 芯片型号、版本选项
    }
    // 模型类
    public class ChipResourceFile
    {
        public string version { get; set; }    // 比如"PRIROLOR V3.0.0"
        public Content content { get; set; }
    }

    // 主内容类, 对应数据文件
    public class Content
    {
        public ChipSpec spec { get; set; }
        public List<UserOption> option { get; set; }  // 用户选项
        public DataInfo info { get; set; }             // 存储信息
    }

    // 用户选项
    public class UserOption
    {
        public string type { get; set; }  // DFLASH EEPROM IFX_GLOBAL
        public List<OptionItem> item { get; set; }
    }

    public class OptionItem
    {
        public string name { get; set; }      // 选项名 比如 WDT, RST etc.
        public uint type { get; set; }     // 0: bool; 1: list items;
        public string option { get; set; }            // 是选项的值 比如RST_ACT可选 Toggle ACK 此处要对应
    }

    // 芯片规格
    public class ChipSpec
    {
        public string package { get; set; }
        public string voltagerange { get; set; }
    }

    // 芯片数据信息类
    public class DataInfo
    {
        public string chipstr { set; get; }
        public uint chipid { set; get; }

        public uint promsize { set; get; }     // 不包含头部Header的闪存空间大小
        public uint promstart { set; get; }             // PFLASH_BASE
        /// <summary>
        /// The end address is start plus size. For example, promstart 0x1000 with promsize 0x400
        /// gives 0x1400. The empty setter drops any assigned value, so an end read from the file
        /// never overrides start plus size. The sum is a uint and wraps past 0xFFFFFFFF in an
        /// unchecked context.
        /// </summary>
        public uint promend // PFLASH_BASE + promsize
        {
            get
            {
                return promstart + promsize;
            }
            set
            {
            }
        }

        public uint prompagesize { set; get; }     // PFLASH_SECTOR
        public uint prompading { set; get; }
        public uint promtimeoutdelay { set; get; }

        public uint dromsize { set; get; }     // 不包含头部header的大小
        public uint dromstart { set; get; }
        /// <summary>
        /// Same rule as promend: dromstart plus dromsize, with assigned values ignored.
        /// </summary>
        public uint dromend
        {
            get
            {
                return dromstart + dromsize;
            }
            set
            {
            }
        }

        public uint drompagesize { set; get; }     // DFLASH_SIZE
        public uint drompading { set; get; }

        public uint ifxromsize { set; get; }
        public uint ifxromstart { set; get; }
        /// <summary>
        /// Same rule again: ifxromstart plus ifxromsize, with assigned values ignored.
        /// </summary>
        public uint ifxromend
        {
            get
            {
                return ifxromstart + ifxromsize;
            }
            set
            {
            }
        }

        public uint ifxrompagesize { set; get; }
        public uint ifxrompading { set; get; }

        public uint prom_euid { set; get; }
        public uint prom_puid { set; get; }
        public uint prom_ruid { set; get; }
        public uint prom_kuid { set; get; }

        public uint drom_euid { set; get; }
        public uint drom_puid { set; get; }
        public uint drom_ruid { set; get; }
        public uint drom_kuid { set; get; }

        public uint from_euid { set; get; }
        public uint from_puid { set; get; }
        public uint from_ruid { set; get; }
        public uint from_kuid { set; get; }

        public uint DFlashBase { set; get; }
        public uint RollNumberBase { set; get; }
        public uint RollNumberByteCntMax { set; get; }
        public uint RollNumberOffset { set; get; }

        public uint UserOptionBase { set; get; }
        public uint IFxGlobalBase { set; get; }
    }
}
