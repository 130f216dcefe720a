/*
 * Holds the data-flash image in two regions: a fixed region loaded from an .ihex, .vhex or .bin
 * file, and a dynamic region loaded from a .txt offline-data file that has five header lines
 * followed by equal-length records. LoadFile parses a file into the matching static Flash object
 * and rejects address overlap with the other region and oversize data. It then records which
 * regions are present in DROMCtrlType, and GetTotalBins reads that to lay both regions into one
 * image of the configured maximum size. For the dynamic region, Dynamic.Bins keeps the header plus
 * every record, while DynamicData keeps only the record chosen by the header index, and the image
 * and sort helpers use DynamicData. All state is static but is created in the private constructor,
 * so GetInstance must run once before LoadFile or any accessor.
 */
namespace PRIROLOR.Model
{
    using PRIROLOR.Util;
    using System;
    using System.Collections.Generic;
    using System.Runtime.InteropServices;
    using System.Text;
    using System.Text.RegularExpressions;

    class DFlash
    {
        /// <summary>
        /// Fix, Dynamic and DFlashReadBack are static but are only assigned here, so they stay null
        /// until the first GetInstance call; later GetInstance calls return this same object and do
        /// not reset them.
        /// </summary>
        private DFlash()
        {
            Fix = new Flash();
            Dynamic = new Flash();
            DFlashReadBack = new List<byte>();
        }

        static DFlash instance;
        public string DROMCtrlType { get; set; }
        public static DFlash GetInstance()
        {
            if (instance == null)
            {
                instance = new DFlash();
            }
            return instance;
        }
        /// <summary>
        /// The fixed region. Its StartAddress is 0 after a .vhex or .bin load and comes from the
        /// parsed file after an .ihex load.
        /// </summary>
        public static Flash Fix { get; set; }
        /// <summary>
        /// The dynamic region. Bins holds the serialized header plus all records, and StartAddress
        /// is the header's addr field.
        /// </summary>
        public static Flash Dynamic { get; set; }
        /// <summary>
        /// Holds only the record selected by the header's curidx and is set by
        /// GetDFlashOfflineData. GetTotalBins and the sort helpers take the dynamic length from
        /// this array, not from Dynamic.Bins.
        /// </summary>
        public static byte[] DynamicData { get; set; }
        /// <summary>
        /// Reads the file through FileIO.ReadFile, returning at once if that fails, and picks the
        /// parser by the lower-cased extension; an unknown extension changes no region but still
        /// recomputes DROMCtrlType. The .vhex and .txt branches stop on parse, overlap or size
        /// errors and report them through errMsg. In that case .vhex leaves Fix untouched, while
        /// .txt has already stored Dynamic.FileContent. MaxSize is compared against, so it needs a
        /// value before this call.
        /// </summary>
        public static void LoadFile(string path, ref string errMsg)
        {
            string fileName = string.Empty;
            string extension = string.Empty;
            string content = string.Empty;
            if (!FileIO.ReadFile(path, ref fileName, ref extension, ref content))
            {
                return;
            }
            byte[] bins = null; uint startAddress = 0; uint endAddress = 0; uint EIP = 0; uint chkSum = 0;
            switch (extension.ToLower())
            {
                case ".ihex":
                    Fix.FileContent = content;
                    int errcode = 0;
                    int dFlashSize = (int)ConfigResource.chipResource.content.info.dromsize;
                    uint padingValue = ConfigResource.chipResource.content.info.drompading;
                    TransHelper.IHexStrToBins(content, dFlashSize, padingValue, ref bins, ref startAddress,ref endAddress, ref EIP, ref chkSum, ref errcode, ref errMsg);
                    Fix.Bins = bins;
                    // Only this branch takes its start address from the parsed file; the other
                    // fixed-data branches place the data at 0.
                    Fix.StartAddress = startAddress;
                    Fix.Enable = true;
                    break;
                case ".vhex":
                    // A parse failure leaves Fix unchanged, and the message is already in errMsg.
                    if (!TransHelper.VHexStrToBins(content, ref startAddress, ref bins, ref errMsg))
                        break;
                    // Fixed .vhex data sits at address 0 and so covers 0 to bins.Length-1, which
                    // means a loaded dynamic region starting below bins.Length overlaps it.
                    // Example: 256 fixed bytes with dynamic data at 0x80 (128) is rejected.
                    if (Dynamic.Bins != null && Dynamic.StartAddress < bins.Length)
                    {
                        errMsg = "DFlash内容地址有重复,请检查";
                        break;
                    }
                    // Because the fixed data starts at 0, its length alone has to fit within
                    // MaxSize.
                    if (MaxSize < bins.Length)
                    {
                        errMsg = "DFlash数据大小超限,请检查";
                        break;
                    }
                    Fix.FileContent = content;
                    Fix.Bins = bins;
                    Fix.StartAddress = 0;
                    Fix.Enable = true;
                    break;
                case ".bin":
                    // The .bin file is read a second time as raw bytes instead of using the text
                    // content. Closing the BinaryReader also closes the FileStream.
                    var fs = new System.IO.FileStream(path, System.IO.FileMode.Open, System.IO.FileAccess.Read);
                    int length = (int)fs.Length;
                    var br = new System.IO.BinaryReader(fs);
                    var Buffer = br.ReadBytes(length);
                    br.Close();
                    Fix.FileContent = content;
                    Fix.Bins = Buffer;
                    Fix.StartAddress = 0;
                    Fix.Enable = true;
                    break;

                case ".txt":
                    Dynamic.FileContent = content;
                    // On success, bins holds the header plus all records, startAddress holds the
                    // header addr, and DynamicData holds the current record.
                    if (!GetDFlashOfflineData(content, ref bins, ref startAddress, ref errMsg))
                    {
                        break;
                    }
                    // The dynamic region must start at or after the end of the fixed data. With
                    // 256 fixed bytes at 0, a header addr of 0x100 passes and 0xFF is rejected.
                    if (Fix.Bins != null && startAddress < Fix.StartAddress + Fix.Bins.Length)
                    {
                        errMsg = "DFlash内容地址有重复,请检查";
                        break;
                    }
                    // Only the current record has to fit, because that record is all GetTotalBins
                    // writes: addr plus one record length must not exceed MaxSize.
                    if (MaxSize < startAddress + DynamicData.Length)
                    {
                        errMsg = "DFlash数据写入地址超限,请检查";
                        break;
                    }

                    Dynamic.Bins = bins;
                    Dynamic.StartAddress = startAddress;
                    Dynamic.Enable = true;
                    break;
                default:break;
            }
            // GetTotalBins lays out what is loaded: the fixed data, the dynamic data or both.
            GetInstance().DROMCtrlType = Fix.Enable ? (Dynamic.Enable ? "mix" : "fix") : "dyn";
        }
        #region Fix
        public static byte[] GetFixBins()
        {
            return Fix.Bins;
        }
        /// <summary>
        /// Builds an 8-byte block with the fixed data length in bytes 0-3 and the
        /// CalcDFlashCheckSum sum in bytes 4-7, each split by DivideWordInto4Byte. Fix.Bins must be
        /// loaded first.
        /// </summary>
        public static byte[] GetFixDataCheckSum()
        {
            byte[] checkSum = new byte[8];
            TransHelper.DivideWordInto4Byte((uint)Fix.Bins.Length, ref checkSum, 0, true);
            uint sum = 0;
            TransHelper.CalcDFlashCheckSum(Fix.Bins, out sum);
            TransHelper.DivideWordInto4Byte(sum, ref checkSum, 4, true);
            return checkSum;
        }
        #endregion Fix

        #region Dynamic
        /// <summary>
        /// Returns the header plus all records, not the single record that is written into the
        /// image.
        /// </summary>
        public static byte[] GetDynamicBins()
        {
            return Dynamic.Bins;
        }
        /// <summary>
        /// Uses the same 8-byte form as the fixed checksum but in the opposite order, sum first and
        /// then length. It is taken over Dynamic.Bins, so the header and every record are included,
        /// not only the current record.
        /// </summary>
        public static byte[] GetDynamicCheckSum()
        {
            byte[] checkSum = new byte[8];
            uint sum = 0;
            TransHelper.CalcDFlashCheckSum(Dynamic.Bins, out sum);
            TransHelper.DivideWordInto4Byte(sum, ref checkSum, 0, true);
            TransHelper.DivideWordInto4Byte((uint)(Dynamic.Bins.Length), ref checkSum, 4, true);
            return checkSum;
        }
        #endregion Dynamic
        /// <summary>
        /// Fills an array of GetDFlashMaxSize bytes with 0xFF; GetBinsOfAllZero and
        /// GetBinsOfAllCustomHex do the same with 0 and with a given byte.
        /// </summary>
        public static byte[] GetBinsOfAllOne()
        {
            uint dflashsize = ConfigResource.GetDFlashMaxSize();
            byte[] emptyData = new byte[dflashsize];
            for (int i = 0; i < emptyData.Length; i++)
            {
                emptyData[i] = 0xff;
            }
            return emptyData;
        }
        public static byte[] GetBinsOfAllZero()
        {
            uint dflashsize = ConfigResource.GetDFlashMaxSize();
            byte[] emptyData = new byte[dflashsize];
            for (int i = 0; i < emptyData.Length; i++)
            {
                emptyData[i] = 0;
            }
            return emptyData;
        }

        public static byte[] GetBinsOfAllCustomHex(byte hex)
        {
            uint dflashsize = ConfigResource.GetDFlashMaxSize();
            byte[] emptyData = new byte[dflashsize];
            for (int i = 0; i < emptyData.Length; i++)
            {
                emptyData[i] = hex;
            }
            return emptyData;
        }
        /// <summary>
        /// Starts from a zero-filled array of the maximum size and copies each loaded region in at
        /// its start address; the dynamic part is only the current record from DynamicData. In mix
        /// mode the dynamic copy runs second, so it would win where the two overlap, though
        /// LoadFile refuses overlapping loads. Each region must fit inside the array or Array.Copy
        /// throws, and an unknown type returns all zeros. Example: 256 fixed bytes at 0 and a
        /// 16-byte record at 0x200 fill 0..255 and 0x200..0x20F.
        /// </summary>
        public static byte[] GetTotalBins()
        {
            uint size = ConfigResource.GetDFlashMaxSize();
            byte[] bins = new byte[size];
            switch (GetInstance().DROMCtrlType.ToLower())
            {
                case "fix":
                    // firstly,we will filled the fixed data
                    Array.Copy(Fix.Bins, 0, bins, Fix.StartAddress, Fix.Bins.Length);
                    break;
                case "dyn":
                    // firstly,we will filled the dynamic data
                    Array.Copy(DynamicData, 0, bins, Dynamic.StartAddress, DynamicData.Length);
                    break;
                case "mix":
                    Array.Copy(Fix.Bins, 0, bins, Fix.StartAddress, Fix.Bins.Length);
                    Array.Copy(DynamicData, 0, bins, Dynamic.StartAddress, DynamicData.Length);
                    break;
                default: break;

            }

            return bins;
        }

        public static bool Enable { get; set; }
        /// <summary>
        /// One data-flash region: the source text, the parsed bytes, the address they start at, and
        /// whether a load has filled it.
        /// </summary>
        public class Flash
        {
            public bool Enable { get; set; }
            public string FilePath { get; set; }
            public string FileContent { get; set; }
            public uint StartAddress { get; set; }
            public byte[] Bins { get; set; }
            /// <summary>
            /// True once Bins is assigned, whatever Enable says.
            /// </summary>
            public bool HasValue
            {
                get
                {
                    return Bins != null;
                }
            }
        }
        [Serializable]
        public struct DATA_SECTION_CONTROL //半个dflash的控制信息
        {
            public bool SwitchOn;//  保存界面上勾选状态
            public string configstr;//保存界面的下拉菜单文本

            public uint startaddr;
            public uint CtrlDlen; //区域控制htmm数据长度
            public byte[] wdatas;  // 要写入的DFlash数据
            public byte[] back;    //读返回的DFlash数据
        };
        [Serializable]
        public struct DATAFILE_CONTRENT
        {

            public string chipidstr;
            public bool Ready;
            public byte curType;
            public byte[] addrOrder;//各区域排列顺序


            public DATA_SECTION_CONTROL[] dataCtrl;//  两个数据区

            public byte[] Fixdata;          // 固定数据区域 内容数据
            public byte[] offlineDymdata;   // 离线动态数据 内容数据
            public byte[] onlineDymdata;    // 在线动态数据 内容数据
            public byte[] totalWdata;       //实际下载数据 
            public byte[] readback;         // DFlash区域实际上传回数据

            public uint fixDChksums;        //  fixdata 数据校验和
            public uint offlinedymDChksums; //  offline 数据校验和
            public uint onlinedymDChksums;  // online 数据校验和
        };

        /// <summary>
        /// The upper bound LoadFile applies to both regions. It is not assigned in this class, and
        /// while it is 0 any non-empty .vhex or .txt load fails the size check.
        /// </summary>
        public static uint MaxSize { set; get; }

        /// <summary>
        /// Created empty in the private constructor.
        /// </summary>
        static public List<Byte> DFlashReadBack { set; get; }
        /// <summary>
        /// 获取当前DFlash区域的数据文本
        /// </summary>
        /// <param name="type">固定数据区或者动态数据区</param>
        /// <returns></returns>
        public static string GetDFlashFileContent(string type)
        {
            // The type is compared case-insensitively; any value other than fix or dynamic returns
            // an empty string.
            switch (type.ToLower())
            {
                case "fix":
                    return Fix.FileContent;
                case "dynamic":
                    return Dynamic.FileContent;
                default:
                    return string.Empty;
            }
        }
        /// <summary>
        /// 修改DFlash固定数据区的数据
        /// </summary>
        /// <param name="content"></param>
        public static void ModifyFixData(string content, ref string errstr)
        {
            // The text is stored even when it fails to parse. On success the bytes are placed at
            // address 0, as with a .vhex load, and overlap, size and Enable are neither checked
            // nor changed.
            Fix.FileContent = content;
            byte[] bin = null;
            uint addr = 0;
            // Content that doesn't parse is reported and leaves the data as it was.
            if (!TransHelper.VHexStrToBins(content, ref addr, ref bin, ref errstr))
                return;
            Fix.StartAddress = 0;
            Fix.Bins = bin;
        }

        /// <summary>
        /// 修改DFlash 动态数据区的数据
        /// </summary>
        /// <param name="content"></param>
        public void ModifyDynamicData(string content, ref string errstr)
        {
            // This is an instance method, unlike the fixed-data counterpart, so it needs
            // GetInstance(). On success the parsed header and records replace Dynamic.Bins, and
            // through GetDFlashOfflineData DynamicData switches to the new current record;
            // overlap, size and Enable are not checked.
            Dynamic.FileContent = content;
            byte[] bin = null;
            uint addr = 0;
            if (!GetDFlashOfflineData(content, ref bin, ref addr, ref errstr))
                return;
            Dynamic.Bins = bin;
            Dynamic.StartAddress = addr;
        }

        /// <summary>
        /// Starts from the chip resource's dromsize and overrides it for three chip strings. One
        /// gets a fixed 2048 bytes, and the other two follow the selected DFlash option (0K, 1K, 2K
        /// or 4K, compared upper-cased). Any other option text keeps the resource value.
        /// </summary>
        public static uint GetDFlashSize()
        {
            uint dromSize = ConfigResource.chipResource.content.info.dromsize;
            switch (ConfigResource.chipResource.content.info.chipstr)
            {
                case "APT32F102":
                    dromSize = 2048;
                    break;
                case "APT32F101":
                case "APT32F172":
                    string selectedItem = Option.GetSelectedOptionName("DFlash").ToUpper();
                    switch (selectedItem)
                    {
                        case "0K":
                            dromSize = 0;
                            break;
                        case "1K":
                            dromSize = 1024;
                            break;
                        case "2K":
                            dromSize = 2048;
                            break;
                        case "4K":
                            dromSize = 4096;
                            break;

                        default: break;
                    }
                    break;
                default: break;
            }
            return dromSize;
        }

        /// <summary>
        /// Index 0 is the region with the lower start address and index 1 the higher one. When the
        /// addresses are equal, index 0 is Fix and index 1 is Dynamic. Any other index returns
        /// false.
        /// </summary>
        public static bool GetDataEnable(int index)
        {
            switch (index)
            {
                case 0:
                    return Fix.StartAddress <= Dynamic.StartAddress ? Fix.Enable : Dynamic.Enable;
                case 1:
                    return Fix.StartAddress > Dynamic.StartAddress ? Fix.Enable : Dynamic.Enable;
                default: return false;
            }
        }

        /// <summary>
        /// Uses the same ordering as GetDataEnable, so both methods index the same region, and the
        /// chosen region must be loaded. The fixed length comes from Fix.Bins and the dynamic
        /// length from DynamicData. Example: 256 fixed bytes at 0 and a 16-byte record at 0x200
        /// give index 0 → (0, 256) and index 1 → (0x200, 16). Any other index leaves the ref values
        /// untouched.
        /// </summary>
        public static void GetSortedOffsetAndLength(int index, ref uint addressOffset, ref uint dataLength)
        {
            switch (index)
            {
                case 0:
                    if (Fix.StartAddress <= Dynamic.StartAddress)
                    {
                        addressOffset = Fix.StartAddress;
                        dataLength = (uint)Fix.Bins.Length;
                    }
                    else
                    {
                        addressOffset = Dynamic.StartAddress;
                        dataLength = (uint)DynamicData.Length;
                    }
                    break;
                case 1:
                    if (Fix.StartAddress > Dynamic.StartAddress)
                    {
                        addressOffset = Fix.StartAddress;
                        dataLength = (uint)Fix.Bins.Length;
                    }
                    else
                    {
                        addressOffset = Dynamic.StartAddress;
                        dataLength = (uint)DynamicData.Length;
                    }
                    break;
                default: break;
            }
        }

        #region init_OFFLINE_CUST_DATA
        /// <summary>
        /// Five uint fields that mirror, in order, the first five lines of an offline-data file:
        /// region, totalcnt, addr, len and curidx. GetDFlashOfflineData takes the header line count
        /// from Marshal.SizeOf of this struct divided by 4 and writes the struct in front of the
        /// records with FileIO.StructToBytes. Adding, removing or reordering fields therefore
        /// changes the file format.
        /// </summary>
        [Serializable]
        public struct OFFLINE_CUSTDATA_CON
        {
            public uint region;
            public uint totalcnt;
            public uint addr;
            public uint len;
            public uint curidx;
        };


        /// <summary>
        /// Parses offline dynamic data: five header lines, each a number in any get_a_Uint64num
        /// form with spaces, tabs and text after ';' ignored, followed by the records as ASCII
        /// text. Returns false and appends to errstr on empty content, a bad header, curidx not
        /// below totalcnt, or a data length that is not exactly totalcnt times len.
        /// </summary>
        static private bool GetDFlashOfflineData(string content, ref byte[] bins, ref uint startAddress, ref string errstr)
        {

            string vhextype = "file";
            bool getstatue = false;


            if (content == null || content == "")
            {
                errstr += "dataflash离线数据内容空！\n";
                return false;
            }
            OFFLINE_CUSTDATA_CON offcustheader = new OFFLINE_CUSTDATA_CON();
            // 20 bytes of struct give 5 header lines. A file with fewer lines leaves null entries,
            // which become empty strings and then fail to parse.
            int custstructsize = Marshal.SizeOf(offcustheader) / 4;
            string[] offheaderlines = getlines(content, "", 1, custstructsize);

            ulong[] offheadervalue = new ulong[custstructsize];
            for (int i = 0; i < custstructsize; i++)
            {
                string curline = offheaderlines[i] ?? string.Empty;
                curline = curline.Replace(" ", "");
                curline = curline.Replace("\t", "");
                if (curline.Contains(";"))
                {
                    curline = curline.Substring(0, curline.IndexOf(";"));
                }
                // A base of 1000 means the suffix K stands for 1000, M for 1000000 and G for
                // 1000000000.
                getstatue = get_a_Uint64num(curline, 1000, out offheadervalue[i], ref errstr);
                if (getstatue == false)
                {
                    errstr += "dataflash离线数据文件格式有误！\n";
                    return false;
                }
            }
            offcustheader.region = (uint)(offheadervalue[0]);
            offcustheader.totalcnt = (uint)(offheadervalue[1]);
            offcustheader.addr = (uint)(offheadervalue[2]);
            offcustheader.len = (uint)(offheadervalue[3]);
            offcustheader.curidx = (uint)(offheadervalue[4]);
            int rnlen = Environment.NewLine.Length;
            if (vhextype == "richtextbox")
            {
                rnlen = 1;
            }
            else //.Text file type
            {
                rnlen = Environment.NewLine.Length;
            }
            // Skips the header by adding each line's length plus rnlen, so it assumes every header
            // line ends with a terminator as long as Environment.NewLine.
            int lineoffset = getlineoffset(custstructsize, content, rnlen);
            content = content.Substring(lineoffset);
            byte[] ddata = null;//后续数据
            try
            {


                /////Temporary method using ascii printable chars only
                content = content.Replace("\r", "");
                content = content.Replace("\n", "");
                // Each record is taken as raw ASCII characters, one byte per character, after CR
                // and LF are removed. For example, totalcnt 4 and len 8 need exactly 32
                // characters.
                ddata = System.Text.Encoding.ASCII.GetBytes(content);

                if (ddata == null)
                {
                    errstr += "dataflash离线数据文件格式有误！\n";
                    return false;
                }
            }
            catch (Exception)
            {
                errstr += " 文件有非ASCII字符\n";
                errstr += "dataflash离线数据文件格式有误！\n";
                return false;
            }



            // curidx picks the record to write now and must be below totalcnt; with totalcnt 4 the
            // valid indexes are 0 to 3.
            if (!(offcustheader.curidx < offcustheader.totalcnt))
            {
                errstr += " curidx >= totalcnt\n";
                errstr += " curidx参数有误！\n";
                return false;
            }
            // The len test comes first, so the modulo and the division never see zero. Example:
            // len 8, totalcnt 4 and 32 data bytes pass, while 30 bytes fail the modulo and 40
            // bytes fail the count.
            if (offcustheader.len == 0 || ddata.Length % offcustheader.len != 0 || (ddata.Length / offcustheader.len != offcustheader.totalcnt))
            {
                errstr += " 数据总长度与数据参数不匹配\n";
                errstr += " offdatalen :" + ddata.Length + "\n";
                errstr += " totalcnt :" + offcustheader.totalcnt + "\n";
                errstr += " len :" + offcustheader.len + "\n";
                errstr += "dataflash离线数据文件格式有误！\n";
                return false;
            }

            // From here on, custstructsize is a byte count (20) rather than a line count.
            custstructsize *= 4;

            byte[] currentData = new byte[offcustheader.len];
            // The stored form is the serialized header followed by all records, for example 20 +
            // 32 = 52 bytes.
            byte[] dflashoffdata = new byte[ddata.Length + custstructsize];
            Buffer.BlockCopy(FileIO.StructToBytes(offcustheader), 0, dflashoffdata, 0, custstructsize);
            Buffer.BlockCopy(ddata, 0, dflashoffdata, custstructsize, ddata.Length);
          

            // Generate the currect data and the address needed for loading.
            Buffer.BlockCopy(ddata, (int)(offcustheader.curidx * offcustheader.len), currentData, 0, (int)offcustheader.len);
            // Example: curidx 2 with len 8 copies data bytes 16..23 into DynamicData.
            DynamicData = currentData;

            bins = dflashoffdata;
            // The load address is the header's addr field, not a position in the file.
            startAddress = offcustheader.addr;
            return true;
        }
        /// <summary>
        /// 获取文本框的某几行
        /// </summary>
        /// <param name="content">文本框文本</param>
        /// <param name="rn">回车换行</param>
        /// <param name="startline">起始行(从1算起) </param>
        /// <param name="endline">结束行</param>
        /// <returns></returns>
        static public string[] getlines(string content, string rn, int startline, int endline)
        {
            // Returns lines startline to endline inclusive, counted from 1, each with rn appended,
            // in an array of endline-startline+1 slots. Slots past the end of the content stay
            // null. Returns null when startline is below 1 or is not less than endline, so a
            // single-line range is refused.
            string tempc = "";
            int linecnt = 0;
            string[] strlines = null;
            if (startline < 1 || !(startline < endline))
                return strlines;
            strlines = new string[endline + 1 - startline];
            int strlinecnt = 0;
            using (System.IO.StringReader reader = new System.IO.StringReader(content))
            {
                while ((tempc = reader.ReadLine()) != null)
                {
                    linecnt += 1;
                    if (linecnt > endline)
                        break;
                    if (linecnt < startline)
                        continue;
                    strlines[strlinecnt++] = tempc + rn;
                }
            }
            return strlines;
        }
        /// <summary>
        /// 获取指定的文本行数 后的文本偏移
        /// </summary>
        /// <param name="linecnt"></param>
        /// <param name="content"></param>
        /// <returns></returns>
        static public int getlineoffset(int linecnt, string content, int rnlen)
        {
            // Adds up the lengths of the first linecnt lines plus rnlen for each, giving the index
            // where the next line begins. Example: header lines of 1, 1, 5, 1 and 1 characters
            // with rnlen 2 give 3+3+7+3+3 = 19. The result is clamped to content.Length so that
            // Substring stays in range when the last line has no terminator.
            string temp = "";
            int offset = 0;
            int l = 0;
            using (System.IO.StringReader reader = new System.IO.StringReader(content))
            {
                while ((temp = reader.ReadLine()) != null)
                {
                    if (l >= linecnt)
                        break;

                    offset += temp.Length + rnlen;
                    l++;
                }
            }
            if (offset > content.Length)
                offset = content.Length;
            return offset;
        }
        /// <summary>
        /// Parses one number after removing CR, LF, spaces, commas and backticks and upper-casing
        /// the text. Forms are tried in order: plain decimal of up to 19 digits, then hex with an
        /// optional 0X prefix, then a decimal or integer with a G, M or K suffix scaled by basenum.
        /// Because decimal is tried first, digit-only text such as 10 is read as ten, not sixteen.
        /// When no form matches, it returns false, appends a message, and leaves num at 0.
        /// </summary>
        static public bool get_a_Uint64num(string strin, ulong basenum, out ulong num, ref string errstr)
        {
            bool matchret = false;
            string content = strin;
            num = 0;
            if (strin == null)
            {
                errstr += " 输入字符串空！！\n";
                return false;
            }
            /**
             * 1.纯数字输入 仅含0-9 十进制 数字长度 允许到19位
             * 2.16进制输入 只含0-9,a-f,A-F数字且长度最大为16 且后缀为h 或前缀为0x 
             * 3.带单位输入  1G 或1M 1K等  
             */
            content = content.Replace("\r", "");
            content = content.Replace("\n", "");
            content = content.Replace(" ", "");
            content = content.Replace(",", "");
            content = content.Replace("`", "");
            content = content.ToUpper();
            matchret = Regex.IsMatch(content, "[A-F0-9.GMK]*", RegexOptions.Multiline);
            if (matchret == false)
            {
                errstr += "格式有误！！\n";
                return matchret;
            }
            //最少允许允许10个10进制数字，一共最大19个数字 赋值上限  long.MaxValue

            bool isok = false;
            int numtypecnt = 3;
            ulong numadd = 1;//单位转换值
            double tempnum;//如果是非整型数据
            for (int i = 0; i < numtypecnt; i++)
            {

                switch (i)
                {
                    case 0: //检查是 否纯整数输入  

                        matchret = Regex.IsMatch(content, "^([0-9]{1,19})$", RegexOptions.Multiline);
                        if (matchret == false)
                            break;
                        num = Convert.ToUInt64(content);
                        isok = true;

                        break;
                    case 1: //检查是否纯 16进制数输入
                        matchret = IsHexadecimal(content);
                        if (matchret == false)
                            break;
                        num = Convert.ToUInt64(content, 16);
                        isok = true;

                        break;
                    case 2: //检查是否 带单位数字 输入
                        matchret = Regex.IsMatch(content, "([0-9.]*)[GMK]{1}$", RegexOptions.Multiline);
                        if (matchret == false)
                            break;
                        string unitchar = content.Substring(content.Length - 1, 1);
                        switch (unitchar)
                        {
                            case "G":
                                // With basenum 1000, 2M gives 2 × 1000000 = 2000000 and 1.5K gives
                                // 1500. The product passes through double and is truncated to
                                // ulong.
                                numadd = basenum * basenum * basenum;
                                break;
                            case "M":
                                numadd = basenum * basenum;
                                break;
                            case "K":
                                numadd = basenum;
                                break;
                            default: matchret = false; break;
                        }
                        if (matchret == false)
                            break;
                        // The suffix is removed. Text with a point must then match IsDecimal and
                        // other text must parse as ulong, so a bare K leaves an empty string and
                        // fails.
                        content = content.Substring(0, content.Length - 1);
                        if (content.Contains("."))
                        {
                            matchret = IsDecimal(content);
                        }
                        else
                        {
                            matchret = IsUnsignedInteger(content, 8);
                        }

                        if (matchret == false)
                            break;
                        tempnum = Convert.ToDouble(content);
                        tempnum *= numadd;
                        num = (ulong)(tempnum);
                        isok = true;


                        break;
                    default: matchret = false; break;
                }
                if (isok == true)
                {
                    break;
                }

            }

            if (matchret == false)
            {
                errstr += "格式有误！！\n";
                return matchret;
            }
            return matchret;
        }

        #region 各个验证函数
        /// <summary>
        /// 十六进制
        /// </summary>
        /// <param name="str"></param>
        /// <returns></returns>
        public static bool IsHexadecimal(string str)
        {

            // A 0x or 0X prefix is stripped only when more text follows it. The rest must be one
            // or more hex digits, so an empty string fails.
            if (str.Length > 2)
            {
                string pstr = str.Substring(0, 2);
                if (pstr == "0x" || pstr == "0X")
                {
                    str = str.Substring(2);
                }
            }

            return Regex.IsMatch(str, "^[A-Fa-f0-9]+$");
        }

        /// <summary>
        /// 判断输入的字符是否是浮点数  
        /// </summary>
        /// <param name="input">输入的字符串</param>
        /// <returns>正确的浮点数值返回真，负责返回假</returns>

        public static bool IsDecimal(string input)
        {
            // Needs digits on both sides of the point: 1.5 and 0.25 pass, while 1. and .5 fail. A
            // zero integer part also needs a nonzero digit after the point, so 0.0 fails.
            var pattern = @"^([-+]?[1-9]\d*\.\d+|-?0\.\d*[1-9]\d*)$";
            return IsMatch(input, pattern);
        }
        public static bool IsMatch(string inputStr, string patternStr)
        {
            return IsMatch(inputStr, patternStr, false, false);
        }

        /// <summary>
        /// Empty or whitespace input returns false unless ifValidateWhiteSpace is true, in which
        /// case the pattern decides. A new Regex is built on every call.
        /// </summary>
        public static bool IsMatch(string inputStr, string patternStr, bool ifIgnoreCase, bool ifValidateWhiteSpace)
        {
            if (!ifValidateWhiteSpace && string.IsNullOrWhiteSpace(inputStr)) return false;

            Regex regex = null;
            if (ifIgnoreCase)
                regex = new Regex(patternStr, RegexOptions.IgnoreCase);
            else
                regex = new Regex(patternStr);

            return regex.IsMatch(inputStr);
        }

        /// <summary>
        /// 判断输入字符串是否为无符号整型  
        /// </summary>
        /// <param name="input">输入的字符串</param>
        /// <param name="type"> 
        /// byte 1   占用字节数  
        /// ushort 2  
        /// uint 4  
        /// ulong 8 
        /// </param>
        /// <returns></returns>

        public static bool IsUnsignedInteger(string input, int type)
        {
            // type is a byte width of 1, 2, 4 or 8, which selects byte, ushort, uint or ulong
            // TryParse; any other width returns false. Only the success flag is kept, not the
            // parsed value.
            bool ret = false;
            byte outbyte = 0;
            ushort outushort = 0;
            uint outuint = 0;
            ulong outulong = 0;
            switch (type)
            {
                case 1:
                    if (byte.TryParse(input, out outbyte))
                    {
                        ret = true;
                    }
                    break;
                case 2:
                    if (ushort.TryParse(input, out outushort))
                    {
                        ret = true;
                    }
                    break;
                case 4:
                    if (uint.TryParse(input, out outuint))
                    {
                        ret = true;
                    }
                    break;
                case 8:
                    if (ulong.TryParse(input, out outulong))
                    {
                        ret = true;
                    }
                    break;
                default: break;
            }

            return ret;
        }

        #endregion
        #endregion 初始化 custom
    }
}
