/*
 * Holds one roll-number configuration as process-wide static state and turns it into a packed
 * binary control block. The text settings live in RollNumberFile, whose StructRNField rows raise
 * change notifications for binding, and ExportToRollNumberFileContent writes them back out as
 * text. GenerateRollCtrlStruct converts those strings into a ROLL_NUM_TYP, fills its priority map
 * and builds the remap text, storing the results in RollNumberControlStruct and
 * RollNumberRemapStr. GetRollNumberCtrlSize reads both, so it must run after
 * GenerateRollCtrlStruct.
 */
using PRIROLOR.Util;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.InteropServices;
using System.Text;

namespace PRIROLOR.Model
{
    /// <summary>
    /// 滾號功能參數
    /// </summary>
    class RollNumber
    {
        /// <summary>
        /// Created by the first GetInstance call; every other member is static, so the instance
        /// matters only for running the constructor once.
        /// </summary>
        private static RollNumber instance = null;
        /// <summary>
        /// Text form of a whole configuration: each value stays a string until
        /// GenerateRollCtrlStruct converts it, where MaxCount must parse as a uint and Length and
        /// FieldCount as bytes (0 to 255).
        /// </summary>
        public class StructRollNumberFile
        {
            public string ChipStr { get; set; }
            public string Address { get; set; }
            public string Length { get; set; }
            public string FieldCount { get; set; }
            public string FormatStr { get; set; }
            public string Rewritable { get; set; }
            public string MaxCount { get; set; }
            /// <summary>
            /// List order defines field indexes; GenerateRollCtrlStruct reads the first FieldCount
            /// entries, so the list needs at least that many.
            /// </summary>
            public List<StructRNField> Fields;
            public StructRollNumberFile(string chipStr, string address, string length, string fieldCount, string formatStr, string rewritable, string maxcount, List<StructRNField> fields)
            {
                this.ChipStr = chipStr;
                this.Address = address;
                this.Length = length;
                this.FieldCount = fieldCount;
                this.FormatStr = formatStr;
                this.Rewritable = rewritable;
                this.MaxCount = maxcount;
                this.Fields = fields;
            }
        }
        /// <summary>
        /// One field row; the constructor goes through the setters, but no handler can be attached
        /// yet, so no event fires during construction.
        /// </summary>
        public class StructRNField : INotifyPropertyChanged
        {
            private string name;
            private string bitWidth;
            private string bitDesp;
            private string rollEn;
            private string chgEn;
            private string prior;
            private string repmapStr;
            public event PropertyChangedEventHandler PropertyChanged;
            public string Name
            {
                get
                {
                    return this.name;
                }
                set
                {
                    this.name = value;
                    // The null check skips raising when nothing listens; every setter below
                    // repeats this store-then-notify pattern with its own property name.
                    if (PropertyChanged != null)
                    {
                        this.PropertyChanged(this, new PropertyChangedEventArgs("Name"));
                    }
                }
            }
            public string BitWidth
            {
                get
                {
                    return this.bitWidth;
                }
                set
                {
                    this.bitWidth = value;
                    if (PropertyChanged != null)
                    {
                        this.PropertyChanged(this, new PropertyChangedEventArgs("BitWidth"));
                    }
                }
            }
            public string BitDesp
            {
                get
                {
                    return this.bitDesp;
                }
                set
                {
                    this.bitDesp = value;
                    if (PropertyChanged != null)
                    {
                        this.PropertyChanged(this, new PropertyChangedEventArgs("BitDesp"));
                    }
                }
            }
            public string RollEn
            {
                get
                {
                    return this.rollEn;
                }
                set
                {
                    this.rollEn = value;
                    if (PropertyChanged != null)
                    {
                        this.PropertyChanged(this, new PropertyChangedEventArgs("RollEn"));
                    }
                }
            }
            public string ChgEn
            {
                get
                {
                    return this.chgEn;
                }
                set
                {
                    this.chgEn = value;
                    if (PropertyChanged != null)
                    {
                        this.PropertyChanged(this, new PropertyChangedEventArgs("ChgEn"));
                    }
                }
            }
            public string Prior
            {
                get
                {
                    return this.prior;
                }
                set
                {
                    this.prior = value;
                    if (PropertyChanged != null)
                    {
                        this.PropertyChanged(this, new PropertyChangedEventArgs("Prior"));
                    }
                }
            }
            public string RepmapStr
            {
                get
                {
                    return this.repmapStr;
                }
                set
                {
                    this.repmapStr = value;
                    if (PropertyChanged != null)
                    {
                        this.PropertyChanged(this, new PropertyChangedEventArgs("RepmapStr"));
                    }
                }
            }
            public StructRNField(string name, string bitWidth, string bitDesp, string rollEn, string chgEn, string prior, string repmapstr)
            {
                this.Name = name;
                this.BitWidth = bitWidth;
                this.BitDesp = bitDesp;
                this.RollEn = rollEn;
                this.ChgEn = chgEn;
                this.Prior = prior;
                this.RepmapStr = repmapstr;
            }
        }

        /// <summary>
        /// RollNumberFile 指向整個滾號參數檔內容
        /// 所有對應其他序列化參數須要在此定義，且在 ExportToRollNumberFileContent 實作：
        /// </summary>
        public static RollNumber.StructRollNumberFile RollNumberFile;

        /// <summary>
        /// ROLL_NUM_TYP.fld 陣列內部各成員最大可容納數量
        /// </summary>
        public const int MAX_FLDCNT = 16;

        /// <summary>
        /// 取得類別實體，單例模式
        /// </summary>
        /// <returns>類別實體</returns>
        public static RollNumber GetInstance()
        {
            if (instance == null)
            {
                instance = new RollNumber();
            }
            return instance;
        }

        /// <summary>
        /// 建構子，強制 Enable 屬性為 false
        /// </summary>
        private RollNumber()
        {
            RollNumber.Enable = false;
            // Both flags are static, so these resets happen only on the first GetInstance call,
            // not for later callers.
            RollNumber.ChangeEnableFlag = true;
        }

        /// <summary>
        /// 滾號功能啟用與否
        /// </summary>
        public static bool Enable { get; set; }
        public static bool ChangeEnableFlag { get; set; }
        
        /// <summary>
        /// Needs RollNumberRemapStr set by GenerateRollCtrlStruct; returns 0 when disabled,
        /// whatever the stored struct holds.
        /// </summary>
        public static uint GetRollNumberCtrlSize()
        {
            if (Enable == false)
                return 0;

            // With Pack = 1 the marshaled struct is 352 bytes (a 32-byte header plus 16 fields of
            // 20 bytes), and each remap character counts as one byte.
            uint size = (uint)(Marshal.SizeOf<ROLL_NUM_TYP>(RollNumberControlStruct) + RollNumberRemapStr.Length);
            // Rounds up to a multiple of 4: a 10-character remap gives 362, remainder 2, so 364;
            // exact multiples are left as they are.
            if (size % 4 != 0)
            {
                size = size + 4 - size % 4;
            }
            return size;
        }
        
        //主結構
        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        public struct ROLL_NUM_TYP
        {
            public uint rollnumEn;          //[ 0: 3] 啟用旗標
            public uint maxrollcnt;         //[ 4: 7] 最大可滾次數：PC指定
            public uint currollcnt;         //[ 8:11] 使用者可存取區下載後的累積滾號次數
            public byte overflow;           //[12]
            public byte nbytes;             //[13]    <= RollNumberFile.Length
            public byte fldcnt;             //[14]    <= RollNumberFile.FieldCount
            public byte maxRollparity;      //[15]    = fld[*].prior，找出最大值
            /// <summary>
            /// GenerateRollCtrlStruct allocates both arrays with MAX_FLDCNT entries, so their
            /// length matches SizeConst = 16; entries past fldcnt stay zero.
            /// </summary>
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 16)]
            public byte[] paritymap;      //[16:31] = maxRollparity，找出陣列中的相同值，填入陣列 IDX
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 16, ArraySubType = UnmanagedType.Struct)]
            public ROLLNUM_FLD_TYP[] fld;
        }
        
        //主結構中的每一個滾號欄位成員
        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        public struct ROLLNUM_FLD_TYP
        {
            /// <summary>
            /// Each entry takes 20 bytes with Pack = 1: eight single bytes, then three uints.
            /// </summary>
            public byte RollEn;         //[0]      欄位是否啟用
            public byte bitpos;         //啟用方式：POS
            public byte bitwidth;       //啟用方式：WIDTH
            public byte Dispmode;       //啟用方式：FORMAT 
            public byte ChangeEn;       //[4]      欄位是否可被變更
            public byte dummy0;         //[5]      對齊
            public byte dummy1;         //[6]      對齊
            public byte dummy2;         //[7]      對齊
            public uint maxNum;         //[ 8:11]  代換字串的最大種類
            public uint value;          //[12:15]  指名初始值在代換字串表中的 index
            /// <summary>
            /// Character offset of this field's block inside RollNumberRemapStr, filled by
            /// GenerateRollCtrlStruct.
            /// </summary>
            public uint strmap;
        }
        
        /// <summary>
        /// Needs RollNumberFile set; writes marker lines first and last, header values one per line
        /// in the order below with only Rewritable prefixed by a keyword, then one tab-separated
        /// row per field.
        /// </summary>
        public static string ExportToRollNumberFileContent()
        {
            StringBuilder display = new StringBuilder();
            display.AppendLine("rollnumberconfigfile");
            display.AppendLine(RollNumberFile.ChipStr);
            display.AppendLine(RollNumberFile.Address);
            display.AppendLine(RollNumberFile.Length);
            display.AppendLine(RollNumberFile.FieldCount);
            display.AppendLine(RollNumberFile.FormatStr);
            display.AppendLine(string.Format("rewritable {0}", RollNumberFile.Rewritable));
            display.AppendLine(RollNumberFile.MaxCount);
            display.AppendLine("name width bitDesp  rollEn ChgEn prior repmapStr");
            foreach (StructRNField f in RollNumberFile.Fields)
            {
                display.AppendLine(string.Format("{{{0},\t{1},\t{2},\t{3},\t{4},\t{5},\t{{{6}}}}}", f.Name, f.BitWidth, f.BitDesp, f.RollEn, f.ChgEn, f.Prior, f.RepmapStr));
            }
            display.AppendLine("endofrollnumberconfig");

            return display.ToString();
        }

        /// <summary>
        /// Default value has null arrays until GenerateRollCtrlStruct assigns it.
        /// </summary>
        public static ROLL_NUM_TYP RollNumberControlStruct { get; set; }

        public static string RollNumberRemapStr { get; set; }

        /// <summary>
        /// The remap text holds one character a byte (ISO-8859-1), so offsets of 0x80 and above
        /// keep their value; the download turns it back into bytes with the same encoding.
        /// </summary>
        public static readonly Encoding RemapEncoding = Encoding.GetEncoding("iso-8859-1");

        /// <summary>
        /// Preconditions: FieldCount between 1 and MAX_FLDCNT and no larger than Fields.Count, and
        /// every numeric text parseable, otherwise indexing or conversion throws.
        /// </summary>
        public static void GenerateRollCtrlStruct()
        {
            ROLL_NUM_TYP ROLL_NUM_CFG = new ROLL_NUM_TYP();

            // A fixed nonzero word when enabled, zero otherwise; the running count and overflow
            // always start at zero.
            ROLL_NUM_CFG.rollnumEn = Enable? 0x42157963u : 0u;
            ROLL_NUM_CFG.maxrollcnt = Convert.ToUInt32(RollNumberFile.MaxCount);
            ROLL_NUM_CFG.currollcnt = 0x0;
            ROLL_NUM_CFG.overflow = 0;
            ROLL_NUM_CFG.nbytes = Convert.ToByte(RollNumberFile.Length);
            ROLL_NUM_CFG.fldcnt = Convert.ToByte(RollNumberFile.FieldCount);



            // Keeps everything after the first '{' and drops all braces, so "x{{12},{c}}" gives
            // "12,c", one initial value per field index; with no '{' IndexOf is -1 and the whole
            // string is used.
            int fmStrIdx = RollNumberFile.FormatStr.IndexOf("{");
            string initvalues = RollNumberFile.FormatStr.Substring(fmStrIdx + 1, RollNumberFile.FormatStr.Length - fmStrIdx - 1);
            initvalues = initvalues.Replace("{", "").Replace("}", "");

            int numfields = ROLL_NUM_CFG.fldcnt;
            //填寫 ROLLNUM_FLD_TYP
            ROLL_NUM_CFG.fld = new ROLLNUM_FLD_TYP[MAX_FLDCNT];
            ROLL_NUM_CFG.paritymap = new byte[MAX_FLDCNT];
            // Holds priorities in field order first; they are copied to orgOrder before sorting so
            // the original indexes can be looked up.
            byte[] sortedparity = new byte[numfields];
            for (int i = 0; i < numfields; i++)
            {
                ROLL_NUM_CFG.fld[i].RollEn = (byte)((RollNumberFile.Fields[i].RollEn == "1") ? 1 : 0);
                ROLL_NUM_CFG.fld[i].ChangeEn = (byte)((RollNumberFile.Fields[i].ChgEn == "1") ? 1 : 0);
                ROLL_NUM_CFG.fld[i].bitpos = RollNumber.GetBitStart(RollNumberFile.Fields[i].BitDesp);
                ROLL_NUM_CFG.fld[i].bitwidth = Convert.ToByte(RollNumberFile.Fields[i].BitWidth);
                // Must run before GetInitialValue, which switches on the Dispmode set here.
                RollNumber.GetDisplayMode(RollNumberFile.Fields[i].RepmapStr, ref ROLL_NUM_CFG.fld[i].Dispmode, ref ROLL_NUM_CFG.fld[i].maxNum);
                ROLL_NUM_CFG.fld[i].value = RollNumber.GetInitialValue(ROLL_NUM_CFG.fld[i].Dispmode, initvalues, i);
                sortedparity[i] = Convert.ToByte(RollNumberFile.Fields[i].Prior);
            }
            //填寫 paritymap
            byte[] orgOrder = new byte[numfields];
            Array.Copy(sortedparity, orgOrder, numfields);
            Array.Sort(sortedparity);
            // The largest priority is the last sorted element, which needs at least one field.
            ROLL_NUM_CFG.maxRollparity = sortedparity[sortedparity.Length - 1];
            // paritymap[i] becomes the field index of the i-th smallest priority: priors {3,1,2}
            // sort to {1,2,3}, giving map {1,2,0} and maxRollparity 3.
            for (int i = 0; i < numfields; i++)
            {
                // Fields sharing a Prior keep their own indexes: the search for a repeated value
                // starts after the index found for it before. With priors {2,0,2} the map is {1,0,2}.
                ROLL_NUM_CFG.paritymap[i] = (byte)Array.IndexOf(orgOrder, sortedparity[i], i > 0 && sortedparity[i] == sortedparity[i - 1] ? ROLL_NUM_CFG.paritymap[i - 1] + 1 : 0);
            }

            // This assignment stores a copy of the struct, but the copy shares its fld array, so
            // the strmap offsets filled in the loop below reach RollNumberControlStruct too.
            RollNumberControlStruct = ROLL_NUM_CFG;

            //填寫 remapstring to 成員 swtring RollNumberRemapStr
            string remapStr = string.Empty;
            byte[] byteLen = new byte[2];
            for (int i = 0; i < ROLL_NUM_CFG.fldcnt; i++)
            {
                // The length before appending is this field's block start; ascii-alpha and
                // ascii-char fields append nothing, so they share their offset with the next
                // block.
                ROLL_NUM_CFG.fld[i].strmap = Convert.ToUInt32(remapStr.Length);

                switch (ROLL_NUM_CFG.fld[i].Dispmode)
                {
                    // Appends two bytes: the second comma item of RepmapStr as one byte, then
                    // zero.
                    case 2: //ex: ascii-dec,4,10380
                        byteLen[0] = Convert.ToByte(RollNumberFile.Fields[i].RepmapStr.Split(',')[1]);
                        byteLen[1] = 0x00;
                        remapStr = remapStr + RemapEncoding.GetString(byteLen);
                        break;
                    case 1: //"ascii-alpha"
                    case 3: //"ascii-char"
                        break;
                    default:
                        // Writes a little-endian 16-bit table of n+1 entries: the table size
                        // (n+1)*2, then the running end of each string counted from the table's
                        // end, each string taking its length plus two nulls. For "A,BC,D": 8, 3,
                        // 7, 10, then "A\0\0BC\0\0D\0\0", 18 characters in all.
                        UInt16 headOffset = Convert.ToUInt16((RollNumberFile.Fields[i].RepmapStr.Split(',').Length + 1) * 2);
                        byteLen[0] = (byte)(headOffset & 0xff);
                        byteLen[1] = (byte)((headOffset >> 8) & 0xff);
                        remapStr = remapStr + RemapEncoding.GetString(byteLen);
                        // The reset makes the following entries count from the start of the string
                        // area, not from the block start.
                        headOffset = 0;
                        for (int j = 0; j < RollNumberFile.Fields[i].RepmapStr.Split(',').Length; j++)
                        {
                            headOffset = (UInt16)(headOffset + RollNumberFile.Fields[i].RepmapStr.Split(',')[j].Length + 2);
                            byteLen[0] = (byte)(headOffset & 0xff);
                            byteLen[1] = (byte)((headOffset >> 8) & 0xff);
                            remapStr = remapStr + RemapEncoding.GetString(byteLen);
                        }
                        for (int j = 0; j < RollNumberFile.Fields[i].RepmapStr.Split(',').Length; j++)
                        {
                            remapStr = remapStr + RollNumberFile.Fields[i].RepmapStr.Split(',')[j] + "\0\0"; 
                        }
                        break;
                }

            }
            // The strmap offsets already reached RollNumberControlStruct through the shared fld
            // array; only the text is stored here.
            RollNumberRemapStr = remapStr;
        }

        /// <summary>
        /// Skips the first three characters and parses up to '-': "xyz4-7" gives 4, "xyz9" gives 9;
        /// the number must fit a byte.
        /// </summary>
        private static byte GetBitStart(string bitStr)
        {
            int idx = bitStr.IndexOf('-');
            if (idx < 0)
            {
                return byte.Parse(bitStr.Substring(3, bitStr.Length - 3));
            }
            else
            {
                return byte.Parse(bitStr.Substring(3, idx - 3));
            }
        }

        /// <summary>
        /// Picks the mode from the first comma item and sets maxNum, the count of values the field
        /// can take.
        /// </summary>
        private static void GetDisplayMode(string repmapStr, ref byte displayMode, ref uint maxNum)
        {
            string[] tmp = repmapStr.Split(',');
            switch (tmp[0])
            {
                case "ascii-dec":
                    displayMode = 2;
                    // The third comma item is the count: "ascii-dec,4,10380" gives 10380.
                    maxNum = uint.Parse(tmp[2]);
                    break;
                case "ascii-alpha":
                    displayMode = 1;
                    maxNum = 26;
                    break;
                case "ascii-char":
                    displayMode = 3;
                    maxNum = 256;
                    break;
                default:
                    displayMode = 0;
                    // Every comma item is a replacement string, so "A,BC,D" gives 3.
                    maxNum = (uint)tmp.Length;
                    break;
            }
        }

        /// <summary>
        /// Uses the index-th comma item of the initial-values text, so that text must list values
        /// in field order.
        /// </summary>
        private static uint GetInitialValue(byte mode, string initialStr, int index)
        {
            string[] tmp = initialStr.Split(',');
            switch (mode)
            {
                case 2:
                    return uint.Parse(tmp[index]);
                case 1:
                    // Uppercases the first character and subtracts 'A' (65): "c" gives 67 - 65 =
                    // 2.
                    return Convert.ToUInt32(Encoding.ASCII.GetBytes(tmp[index].ToUpper())[0]) - 65;
                case 3:
                    // The first character's ASCII code, "x" giving 120; Encoding.ASCII turns
                    // non-ASCII characters into '?' (63).
                    return Convert.ToByte(Encoding.ASCII.GetBytes(tmp[index])[0]);
                default:
                    return 0;
            }
        }

    }
}
