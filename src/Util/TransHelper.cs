/*
 * Converts firmware images between text forms and byte arrays, and computes the checksums sent
 * with them. IHexStrToBins parses Intel HEX records into an image padded from the first data
 * address and sums it with getFwBinsChecksum. VHexStrToBins parses lines made of an 8-digit hex
 * address, a colon and up to 16 bytes into a packed array, and AddAddressToBins prints bytes in
 * that row layout under a column header. The other helpers pack and unpack 32-bit words in either
 * byte order, sum buffers as little-endian words with a padded final word, format elapsed times
 * and Base64-encode objects through BinaryFormatter. Failures are reported through return values
 * and errcode or errMsg; no state is kept between calls.
 */
using System;
using System.IO;
using System.Collections.Generic;
using System.Windows.Controls;
using System.Text;
using System.Text.RegularExpressions;
using PRIROLOR.Model;
using System.Linq;

namespace PRIROLOR.Util
{
    static class TransHelper
    {
        //获取字符串的行数
        public static int GetLineCnt(string str)
        {
            string tempLine = "";
            int cnt = 0;
            // StringReader.ReadLine accepts \n, \r or \r\n as a line end, and a trailing newline
            // adds no line. So "a\nb\n" counts 2 and an empty string counts 0.
            using (StringReader lineReader = new StringReader(str))
            {
                while ((tempLine = lineReader.ReadLine()) != null)
                {
                    cnt++;
                }
            }
            return cnt;
        }

        //正则表达式匹配
        public static bool SplitByRegularPattern(string str, string pattern, out string[] splitArray, ref string errMsg)
        {
            splitArray = null;
            try
            {
                // Capture groups in the pattern are placed in the result between the split pieces.
                // This is how callers read the address and data fields from texts[1] and texts[2].
                splitArray = Regex.Split(str, pattern, RegexOptions.Multiline);
            }
            catch (ArgumentException er)
            {
                // An invalid pattern leaves splitArray null and stores the full exception text,
                // replacing any earlier errMsg rather than appending to it.
                errMsg = er.ToString();
                return false;
            }
            return true;
        }
        #region IntelHexStr与Bins的转换
        /// <summary>
        /// Returns true only after an end-of-file record (type 01) is processed; input that ends
        /// without one returns false with errcode still 0. On success, bins holds the bytes from
        /// the first data address through the highest byte written, and startAddr and endAddr are
        /// those inclusive addresses. EIPAddress comes from the last type 05 record, and checkSum
        /// from getFwBinsChecksum. Each failure sets its own errcode and returns at once, and
        /// startAddr may already have been set by then.
        /// </summary>
        public static bool IHexStrToBins(string hex, int maxSize, uint paddingValue,
            ref byte[] bins, ref uint startAddr, ref uint endAddr, ref uint EIPAddress,
            ref uint checkSum, ref int errcode, ref string errstr)
        {
            int bufferSize = maxSize;
            uint flashPading = paddingValue;

            bool isOK = false;
            // Line breaks are dropped and the text is split on ':', so each element after the
            // first holds one record's hex digits. Anything before the first colon lands in
            // texts[0], which the loop skips.
            hex = hex.Replace("\n", "");
            hex = hex.Replace("\r", "");
            string[] texts = hex.Split(new char[] { ':' });
            errcode = 0;
            if ((null == texts) || (texts.Length == 0))
            {
                errcode = 1;
                return false;
            }

            uint fwEIP = 0;

            // offsetData holds the type 02 segment base (the value times 16) and dwINRecordOffset
            // the type 04 upper-16-bit base. Each stays in effect for all later data records until
            // replaced. A data record's absolute address adds both to its own 16-bit offset.
            uint offsetData = 0;
            uint offsetAddr = 0;
            uint dwINRecordOffset = 0; //记录Intel hex文件中对应每行的64K地址空间内偏移

            uint dwRecordLen;
            uint byRecordType;

            string[] texts1 = null;

            uint wDataCount = 0;
            int nLen = texts.Length;

            uint dwDataStartAddr = 0;
            uint dwDataEndAddr = 0;

            bool bIsFindEOFRecord = false;

            // The whole maxSize buffer is prefilled with the low byte of paddingValue, so address
            // gaps between records read as padding. For example, paddingValue 0xFFFFFFFF fills
            // every byte with 0xFF.
            byte[] hexBins = new byte[bufferSize];
            bool bIsFirstDataRecord = true;

            //初始化数据为 paddingValue
            for (int i = 0; i < bufferSize; i++)
                hexBins[i] = (byte)(flashPading & 0xFF);

            //第[0]行内容为空,应从[1]行开始提取record
            for (int i = 1; i < nLen; i++)
            {
                string strLine = texts[i];
                // This test is unanchored: a single hex digit anywhere in the record passes. The
                // stricter checks come from the split and the checksum below.
                if (!Regex.IsMatch(strLine, @"[A-Fa-f0-9]+", RegexOptions.Multiline))
                {
                    errcode = 2;
                    return false;
                }
                texts1 = null;
                try
                {
                    //:[dwRecordLen] [2Byte     ] [byRecordType] [dwDataLen] [CheckSum]
                    //:[LL]          [OFFSET    ] [TT]         [DD....]     [CC]
                    texts1 = Regex.Split(strLine, @"([A-Fa-f0-9]{2})([A-Fa-f0-9]{4})(\d{2})(([A-Fa-f0-9]{2}){0,255})([A-Fa-f0-9]{2})", RegexOptions.Multiline);
                }
                catch (ArgumentException)
                {
                    errcode = 3;
                    return false;
                }

                // The split returns the text before the match, then the groups: LL, AAAA, TT, the
                // data, the last data byte (present only when there is data) and CC, then the text
                // after the match. So texts1[1] to texts1[4] are length, offset, type and data,
                // and the checksum is always the next-to-last element. The type must be two
                // decimal digits. A line that does not match comes back whole and fails this
                // length check.
                if (texts1 == null || texts1.Length < 4)
                {
                    errcode = 4;
                    return false;
                }
                // Length and type are converted as hex bytes. dwRecordLen must later equal the
                // number of data byte pairs.
                dwRecordLen = Convert.ToByte(texts1[1], 16);
                byRecordType = Convert.ToByte(texts1[3], 16);
                //校验和: 记录的全部字节(长度,地址,类型,数据,校验)之和为0; 校验字节是最后一个捕获组
                byte[] recordBytes = StrToHexByte(texts1[1] + texts1[2] + texts1[3] + texts1[4] + texts1[texts1.Length - 2]);
                // All bytes of a valid record, checksum included, sum to 0 modulo 256. For the end
                // record 00 0000 01 FF the sum is 0x100, whose low byte is 0.
                if (CalcCheckSum(recordBytes.ToList(), (ushort)recordBytes.Length) != 0)
                {
                    errcode = 15;
                    return false;
                }

                switch (byRecordType)
                {
                    case 0: //数据记录
                        // Example: after a type 04 record with data 0800, a data record at offset
                        // 0010 gets address 0x08000000 + 0x0010 = 0x08000010, plus any type 02
                        // base.
                        offsetAddr = Convert.ToUInt32(texts1[2], 16) + dwINRecordOffset + offsetData;

                        // The end address is exclusive and tracks the highest byte reached by any
                        // record. Records may therefore come in any order, as long as none starts
                        // below the first one.
                        dwDataEndAddr = Math.Max(dwDataEndAddr, offsetAddr + Convert.ToUInt32(texts1[1], 16));

                        if (bIsFirstDataRecord == true)
                        {
                            //第一个数据行 保存起始地址
                            bIsFirstDataRecord = false;
                            dwDataStartAddr = offsetAddr;
                            // The first data record alone fixes the image base. That base must be
                            // 4-byte aligned, otherwise errcode 5 is returned.
                            if ((dwDataStartAddr % 4) != 0)
                            {
                                errcode = 5;
                                return false;
                            }
                            startAddr = dwDataStartAddr;
                        }
                        strLine = texts1[4];
                        // A later record must not start below the base, because its bytes are
                        // stored at offset address minus base in hexBins.
                        if (offsetAddr < dwDataStartAddr)
                        {
                            //错误!地址溢出
                            errcode = 6;
                            return false;
                        }
                        uint p1 = offsetAddr - dwDataStartAddr;
                        string[] texts2 = null;
                        try
                        {
                            // The \G lookbehind cuts the data into consecutive two-character
                            // pieces with no trailing empty element: "A1B2C3" becomes A1, B2 and
                            // C3.
                            texts2 = Regex.Split(strLine, @"(?<=\G.{2})(?!$)", RegexOptions.Multiline);
                        }
                        catch (ArgumentException)
                        {
                            errcode = 7;
                            return false;
                        }

                        if (texts2 != null)
                        {
                            // The declared length must match the data actually present; for
                            // example, LL 10 requires 16 byte pairs.
                            if (dwRecordLen != texts2.Length)
                            {
                                //文件格式有误
                                errcode = 8;
                                return false;
                            }

                            for (int idx = 0; idx < dwRecordLen; idx++)
                            {
                                // The bound is checked per byte, so a record that crosses maxSize
                                // fails with errcode 9 after its leading bytes have been written.
                                // errstr is appended to, not replaced.
                                if (p1 >= bufferSize)
                                {
                                    errstr += "数据长度超过了最大数据长度设定值 " + bufferSize.ToString() + "(" + (bufferSize / 1024.0).ToString() + "kB)\n";
                                    errcode = 9;
                                    return false;
                                }
                                hexBins[p1++] = Convert.ToByte(texts2[idx], 16);
                            }
                            wDataCount += dwRecordLen;
                        }
                        break;
                    case 1: //文件结束记录
                        // Type 01 only sets the flag; the image is finished after the switch, in
                        // this same iteration.
                        bIsFindEOFRecord = true;
                        break;
                    case 2: //扩展段地址记录
                        if (!(texts1[4].Length == 4))
                        {
                            //文件格式有误
                            errcode = 10;
                            return false;
                        }
                        // Type 02 data must be exactly four hex digits; for example, 1000 gives a
                        // base of 0x10000.
                        offsetData = (Convert.ToUInt32(texts1[4], 16)) << 4;
                        break;
                    case 3: //开始段地址记录
                        break;
                    case 4: //扩展线性地址记录
                        if (!(texts1[4].Length == 4))
                        {
                            //文件格式有误
                            errcode = 11;
                            return false;
                        }
                        // Type 04 data must be four hex digits; for example, 0800 sets the upper
                        // address bits to 0x08000000.
                        dwINRecordOffset = Convert.ToUInt32(texts1[4], 16) << 16;
                        break;
                    case 5: //开始线性地址记录
                        //上位机数据文件格式有误
                        if (!(texts1[4].Length == 8))
                        {
                            errcode = 12;
                            return false;
                        }
                        // Type 05 must carry eight hex digits, and the last one read before the
                        // end record becomes EIPAddress. Type 03 and any unlisted type pass
                        // through without effect.
                        fwEIP = Convert.ToUInt32(texts1[4], 16);
                        break;
                    default:
                        break;
                }
                if (bIsFindEOFRecord)
                {
                    // An end record with no data record before it fails with errcode 13, since the
                    // end address is still 0.
                    if (dwDataEndAddr == 0)
                    {
                        errcode = 13;
                        return false;
                    }
                    // Converts the exclusive end to an inclusive one: 0x08000010 becomes
                    // 0x0800000F, which is the value reported as endAddr.
                    dwDataEndAddr--;

                    endAddr = dwDataEndAddr;
                    EIPAddress = fwEIP;
                    // The buffer is cut to endAddr + 1 − startAddr bytes, dropping the padded tail
                    // that was never reached. In the example above this leaves 0x10 bytes.
                    Array.Resize(ref hexBins, (int)dwDataEndAddr + 1 - (int)dwDataStartAddr);
                    bool b = getFwBinsChecksum(hexBins, flashPading, out checkSum);
                    if (!b)
                    {
                        errcode = 14;
                        return false;
                    }

                    bins = hexBins;
                    isOK = true;
                    // Leaving the loop here means any records after the end record are never read.
                    break;
                }
            }
            return isOK;
        }

        /// <summary>
        /// Sums the image as little-endian 32-bit words in a 64-bit accumulator and keeps only the
        /// low 32 bits, which is the sum modulo 2^32. It returns false, with Checksum 0, only for a
        /// null array.
        /// </summary>
        public static bool getFwBinsChecksum(byte[] binbytes, uint flashPading, out uint Checksum)
        {
            Int64 checksum = 0;
            Int64 val = 0;
            Checksum = 0;
            if (null == binbytes)
                return false;
            int binlen = binbytes.Length;
            int dwordcount = binlen / 4;
            int dwordremain = binlen % 4;
            int i = 0;
            for (; i < dwordcount; i++)
            {
                val = 0;
                for (int j = 0; j < 4; j++)
                {
                    val = (val << 8);
                    // Bytes are shifted in from the highest index of the word down, so 01 02 03 04
                    // reads as 0x04030201.
                    val += binbytes[i * 4 + (3 - j)];
                }
                checksum += val;
            }
            if (dwordremain > 0)
            {
                // A short final word starts from the full padding value, and the leftover bytes
                // are shifted in beneath it. With padding 0xFFFFFFFF and leftover AA BB, the low
                // 32 bits are 0xFFFFBBAA; with padding 0xFF they are 0x00FFBBAA.
                val = flashPading;
                for (int j = 0; j < dwordremain; j++)
                {
                    val = (val << 8);
                    val += binbytes[i * 4 + (dwordremain - 1 - j)];
                }
                checksum += val;
            }
            Checksum = (uint)((checksum >> 0) & 0xFFFFFFFF);
            return true;
        }

        /*第一个字节是最低位数据--小端*/
        public static uint getBinsChecksum(byte[] binbytes)
        {
            // Computes the same word sum as getFwBinsChecksum, except that a null array gives 0.
            // The padding for a short last word comes from the shared ConfigResource chip
            // settings, which are read only when the length is not a multiple of 4.
            Int64 val1 = 0;
            Int64 val = 0;
            if (null == binbytes)
                return 0;
            int binlen = binbytes.Length;
            int dwordcount = binlen / 4;
            int dwordremain = binlen % 4;
            int i = 0;
            for (; i < dwordcount; i++)
            {
                val = 0;
                for (int j = 0; j < 4; j++)
                {
                    val = (val << 8);
                    val += binbytes[i * 4 + (3 - j)];
                }
                val1 += val;
            }
            if (dwordremain > 0)
            {
                val = ConfigResource.chipResource.content.info.prompading;
                for (int j = 0; j < dwordremain; j++)
                {
                    val = (val << 8);
                    val += binbytes[i * 4 + (dwordremain - 1 - j)];
                }
                val1 += val;
            }
            uint chksum = (uint)((val1 >> 0) & 0xFFFFFFFF);
            return chksum;
        }
        #endregion


        #region V格式Hex转Bins
        /// <summary>
        /// Bytes are appended in line order to one packed array. Line addresses are only checked,
        /// never used to place data, so a byte's address is startAddress plus its index. Returns
        /// true only when at least one byte was read; a malformed line adds its 1-based number to
        /// errMsg and stops the parse.
        /// </summary>
        public static bool VHexStrToBins(string vhex, ref uint startAddress, ref byte[] bins, ref string errMsg)
        {
            bool res = false;
            bins = null;
            string tempLine = "";
            string[] texts = null;
            int lineCnt = 0;
            int allLineCnt = GetLineCnt(vhex);
            uint addr = 0, startAddr = 0, tempLen = 0, curIndex = 0;

            // An empty string counts 0 lines and returns here, before the trailing-newline check
            // would index into it.
            if (allLineCnt <= 0)
            {
                return false;
            }

            //过滤当前串的最后一个\n,避免出现空行
            if (vhex.Substring(vhex.Length - 1, 1) == "\n")
            {
                // Only one trailing \n is removed. GetLineCnt already ignored it, so the line
                // count compared below is unchanged.
                vhex = vhex.Substring(0, vhex.Length - 1);
            }

            //逐行读取hex
            using (StringReader lineReader = new StringReader(vhex))
            {
                // No line holds more than 16 bytes, so the line count times 16 is an upper bound.
                // The array is trimmed to the bytes actually used at the end.
                byte[] tempBins = new byte[allLineCnt * 16];//  byte(8位) * 16 = line
                while ((tempLine = lineReader.ReadLine()) != null)
                {
                    lineCnt++;
                    //先判断行格式是否正确
                    if (lineCnt < allLineCnt)
                    {
                        //除去最后一行后,判断其他的行格式是否正确
                        res = Regex.IsMatch(tempLine, @"([A-Fa-f0-9]{8}):(([A-Fa-f0-9]{2} ){15})[A-Fa-f0-9]{2}", RegexOptions.Multiline);
                        // Every line except the last must hold exactly 16 space-separated bytes
                        // after the address. The match is unanchored, so surrounding text is not
                        // rejected here.
                        if (res)
                        {
                            //再从头开始截取,8位16进制地址+":"+16个byte
                            tempLine = tempLine.Replace(" ", "");
                            // With the spaces removed, the split yields texts[1] as the address
                            // and texts[2] as the 32 data digits.
                            res = SplitByRegularPattern(tempLine, @"([A-Fa-f0-9]{8}):(([A-Fa-f0-9]{2}){16})", out texts, ref errMsg);
                        }
                    }
                    else
                    {
                        //最后一行,即可以是16个byte,也可以是大于或小于16个byte,为非整行数
                        res = Regex.IsMatch(tempLine, @"([A-Fa-f0-9]{8}):(([A-Fa-f0-9]{2} ){0,15})[A-Fa-f0-9]{2}", RegexOptions.Multiline);
                        // The last line may carry anywhere from 1 to 16 bytes.
                        if (res)
                        {
                            //再从头开始截取,8位16进制地址+":"+16个byte
                            tempLine = tempLine.Replace(" ", "");
                            res = SplitByRegularPattern(tempLine, @"([A-Fa-f0-9]{8}):(([A-Fa-f0-9]{2}){1,16})", out texts, ref errMsg);
                        }
                    }

                    // res holds the outcome of the match or the split for this line, so a bad line
                    // returns false here.
                    if (!res || (texts == null))
                    {
                        errMsg += "文件第" + lineCnt.ToString() + "行格式有误！\n";
                        return res;
                    }

                    // Two hex digits make one byte, so 32 digits give a tempLen of 16.
                    tempLen = (uint)(texts[2].Length / 2);//字符串比真实数据长度要多一倍,得到完整的Byte长度
                    addr = Convert.ToUInt32(texts[1], 16);
                    if (lineCnt == 1)
                    {
                        // The first line's address is read from the text before ':'. startAddress
                        // is set even if a later line fails.
                        startAddr = Convert.ToUInt32(tempLine.Split(new char[] { ':' })[0], 16);
                        startAddress = startAddr;
                    }
                    else
                    {
                        //只要出现了其他行的地址比前一行的结束地址大,则格式出现异常
                        if (addr > startAddr)
                        {
                            errMsg += "文件第" + lineCnt.ToString() + "行格式有误！\n";
                            return false;
                        }
                    }
                    // startAddr now holds the next expected address. For example, a line at
                    // 00001000 with 16 bytes expects 00001010 next. A later line with a higher
                    // address (a gap) is rejected above, while an equal or lower address passes.
                    startAddr = addr + tempLen;
                    //texts[2] 16进制两个字符表示一个byte
                    string[] tempStringArr = null;
                    try
                    {
                        tempStringArr = Regex.Split(texts[2], @"(?<=\G.{2})(?!$)", RegexOptions.Multiline);
                    }
                    catch (ArgumentException er)
                    {
                        errMsg = er.ToString();
                        return false;
                    }

                    for (int i = 0; i < tempLen; i++)
                    {
                        // curIndex only grows, so the bytes from every line are packed back to
                        // back regardless of their addresses.
                        tempBins[curIndex++] = Convert.ToByte(tempStringArr[i], 16);
                    }
                }

                //没有执行"tempBins[curIndex++] = Convert.ToByte(tempStringArr[i], 16);"
                //表示不存在有效 Data 的 V格式文件
                if (curIndex != 0)
                {
                    // The buffer is cut to the bytes actually stored before it is handed out
                    // through bins.
                    Array.Resize(ref tempBins, (int)curIndex);
                    bins = tempBins;
                    res = true;
                }
            }
            return res;
        }
        /// <summary>
        /// 添加addr至bins，转至raw,显示至界面
        /// </summary>
        /// <param name="bins"></param>
        /// <param name="startaddr"></param>
        /// <returns></returns>
        public static string AddAddressToBins(byte[] bins, uint startaddr)
        {
            // Produces a header row of "addr" and the column indices 00 to 0F, then rows of up to
            // 16 bytes, each prefixed by its 8-digit address and a colon. Example: 20 bytes from
            // 0x08000000 give a row at 08000000 with 16 bytes and a row at 08000010 with 4. A
            // final partial row has no closing newline.
            int len = bins.Length;
            StringBuilder sb = new StringBuilder();
            int lineByteCnt = 0;
            sb.Append("addr     ");
            for (int i = 0; i < 16; i++)
            {
                sb.Append(i.ToString("X2") + " ");
            }
            sb.Append("\n");
            for (int i = 0; i < len; i++)
            {
                if (lineByteCnt == 0)
                {
                    sb.Append(startaddr.ToString("X8") + ":");
                }
                sb.Append(bins[i].ToString("X2") + " ");
                lineByteCnt++;
                startaddr++;
                if (lineByteCnt == 16)
                {
                    lineByteCnt = 0;
                    sb.Append("\n");
                }
            }
            return sb.ToString();
        }
        #endregion
        #region byte[]intArray互转
        //byte version
        public static int[] ByteArrayToIntArray(byte[] bytes)
        {
            // Bytes beyond the last multiple of 4 are dropped. BitConverter uses the machine's
            // byte order, which is little-endian on x86 and x64.
            int[] array = new int[bytes.Length / 4];
            for (int i = 0; i < (bytes.Length / 4); i++)
            {
                array[i] = BitConverter.ToInt32(bytes.Skip(i * 4).Take(4).ToArray(), 0);
            }
            return array;
        }
        #endregion

        #region 冗余
        public static void GetTimeCost(byte[] data, ref uint[] timeCost)
        {
            // Reads the little-endian word at offset 12 as milliseconds and the one at offset 8 as
            // microseconds, carrying whole milliseconds from the latter. Example: 1500 and 2500
            // give ms 1502 and us 500, stored as {1, 502, 500}, meaning seconds, milliseconds and
            // microseconds.
            uint ms = (GetU32num(data, 12) + GetU32num(data, 8) / 1000);
            uint us = GetU32num(data, 8) % 1000;
            timeCost = new uint[3];
            timeCost[0] = (ms / 1000);
            timeCost[1] = (ms % 1000);
            timeCost[2] = us;
        }


        public static uint GetU32num(byte[] buf, int idx)
        {
            uint u32Num = 0;
            // When fewer than four bytes remain at idx the result is 0, the same value a stored
            // zero word would give.
            if (idx + 4 > buf.Length)
                return 0;
            // Little-endian: buf[idx] ends up as the lowest byte.
            for (int i = 3; i >= 0; i--)
            {
                u32Num <<= 8;
                u32Num += buf[i + idx];
            }
            return u32Num;
        }
        /// <summary>
        /// Returns the sum of the first datalen bytes modulo 256; IHexStrToBins expects 0 from a
        /// whole record. A datalen larger than the list's count throws ArgumentOutOfRangeException.
        /// </summary>
        public static byte CalcCheckSum(List<byte> bytes, UInt16 datalen)
        {
            int checkSum = 0;
            for (int i = 0; i < datalen; i++)
            {
                checkSum += bytes[i];
            }
            return (byte)(checkSum & 0xff);
        }
        /// <summary>
        /// Sums a little-endian word stream whose first byte sits at lane addrem (0 to 3) of its
        /// word. Example: addrem 2 with bytes 11 22 33 gives 0x22110000 + 0x00000033 = 0x22110033.
        /// The uint sum wraps modulo 2^32, and an addrem of 4 or more returns 0.
        /// </summary>
        public static uint GetCheckSum(byte[] buf, uint len, byte addrem)
        {
            uint checksum = 0, i = 0;
            if (addrem >= 4)
                return 0;
            for (int idx = addrem; idx < 4; idx++)
            {
                checksum += ((uint)buf[i++] << (idx * 8));
                if (i >= len)
                    break;
            }
            while (i < len)
            {
                for (int idx = 0; idx < 4; idx++)
                {
                    checksum += ((uint)buf[i++] << (idx * 8));
                    if (i >= len)
                        break;
                }
                if (i >= len)
                    break;
            }
            return checksum;
        }

        //蓝牙传输的校验和计算方法
        public static void CalcCheckSum(byte[] data, ushort offset, ushort Endpoint, out uint chksum)
        {
            // Sums data as little-endian words as if it were padded with 0xFF up to Endpoint
            // bytes. If Endpoint is not a multiple of 4 or is smaller than data.Length, chksum
            // stays 0.
            chksum = 0;
            if ((Endpoint % 4) != 0)
                return;
            if (data.Length > Endpoint)
                return;
            // istate 0 reads real bytes. State 1 finishes the word where the data ran out with
            // 0xFF lanes. State 2 adds whole 0xFFFFFFFF words until idx reaches Endpoint.
            byte istate = 0;
            uint tstate = 0;
            byte iremnant = 0;
            for (int idx = 0; idx < Endpoint;)
            {
                switch (istate)
                {
                    // Example with 6 bytes and Endpoint 12: the first word is bytes 0 to 3, and
                    // the second takes bytes 4 and 5 and sets iremnant to 2. State 1 then adds
                    // 0xFFFF0000 and idx reaches 8, and state 2 adds 0xFFFFFFFF and idx reaches
                    // 12. When data.Length equals Endpoint, no padding is added.
                    case 0:
                        tstate = 0;
                        for (int kk = 0; kk < 4; kk++)
                        {
                            if (idx >= data.Length)
                            {
                                iremnant = (byte)kk;
                                istate++;
                                break;
                            }
                            tstate += ((uint)data[idx] << (kk * 8));
                            idx++;
                        }
                        chksum += tstate;
                        break;
                    case 1:
                        tstate = 0;
                        for (int kk = iremnant; kk < 4; kk++)
                        {
                            tstate += (0xFFu << (kk * 8));
                            idx++;//增加 ffffff值占的数量
                        }
                        chksum += tstate;
                        istate++;
                        break;
                    default:
                        tstate = 0xFFFFFFFF;
                        idx += 4;//增加 全填充ffffffff值占的数量
                        chksum += tstate;
                        break;
                }
            }
        }


        /// <summary>
        /// Little-endian: 0x12345678 gives the bytes 78 56 34 12.
        /// </summary>
        public static byte[] GetBytesData(uint data)
        {
            byte[] tmp = new byte[4];
            for (int i = 0; i < 4; i++)
            {
                tmp[i] = (byte)((data >> (i * 8)) & 0xFF);
            }
            return tmp;
        }

        /// <summary>
        /// With msbfirst true, data[offset] becomes the lowest byte; with false, it becomes the
        /// highest. Returns 0 when the four bytes do not fit.
        /// </summary>
        public static uint CombineWordFrom4byte(byte[] data, ushort offset, bool msbfirst)
        {
            uint ret = 0;
            if ((offset + 4) > data.Length)
                return 0;
            if (msbfirst)
            {
                for (int i = 0; i < 4; i++)
                {
                    ret |= (uint)(data[i + offset] << (i * 8));
                }
            }
            else
            {
                for (int i = 0; i < 4; i++)
                {
                    ret |= (uint)(data[i + offset] << ((3 - i) * 8));
                }
            }
            return ret;
        }
        public static string GetTimeCostStr(uint[] timeCost)
        {
            if (timeCost == null || timeCost.Length < 3)
                return null;
            // {1, 502, 500} formats as "1.502,500s"; D3 zero-pads the second and third parts to
            // three digits.
            return string.Format("{0}.{1:D3},{2:D3}s", timeCost[0], timeCost[1], timeCost[2]);
        }
        public static string GetTimeCostString(object ms)
        {
            // Takes a millisecond count that converts to int: 1502 gives "1.502,000s", with the
            // microsecond part fixed at 000.
            int timecost = Convert.ToInt32(ms);
            return string.Format("{0}.{1:D3},{2}s", timecost / 1000, timecost % 1000, "000");
        }
        /// <summary>
        /// Uses the same convention as CombineWordFrom4byte: msbfirst true writes the lowest byte
        /// at offset, and false writes the highest byte there. Returns false and leaves buf
        /// untouched when the word does not fit.
        /// </summary>
        public static bool DivideWordInto4Byte(uint data, ref byte[] buf, ushort offset, bool msbfirst)
        {
            bool ret = false;
            if ((offset + 4) > buf.Length)
                return false;
            if (msbfirst)
            {
                for (int i = 0; i < 4; i++)
                {
                    buf[i + offset] = (byte)(data & 0xFF);
                    data = (data >> 8);
                }
            }
            else
            {
                for (int i = 0; i < 4; i++)
                {
                    buf[3 - i + offset] = (byte)(data & 0xFF);
                    data = (data >> 8);
                }
            }
            ret = true;
            return ret;
        }
        /// <summary>
        /// Computes a little-endian word sum of bins, with a short final word completed by 0xFF
        /// lanes; an empty array gives 0. Example: 5 bytes leave one byte in the last word
        /// (remainder 3), so 0xFFFFFF00 is added for lanes 1 to 3. The result equals CalcCheckSum
        /// with Endpoint set to the length rounded up to a multiple of 4.
        /// </summary>
        public static bool CalcDFlashCheckSum(byte[] bins, out uint chksum)
        {
            bool ret = false;
            chksum = 0;
            int idx = 0;
            int len = bins.Length;
            int remainder = 0;
            while (idx < len)
            {
                for (int i = 0; i < 4; i++)
                {
                    chksum += (uint)(bins[idx++] << (i * 8));
                    if (idx >= len)
                    {
                        remainder = (3 - i);
                        break;
                    }
                }
                if (idx >= len)
                    break;
            }
            if (remainder > 0)
            {
                for (int k = (4 - remainder); k < 4; k++)
                {
                    chksum += (0xFFu << (k * 8));
                }
            }
            ret = true;
            return ret;
        }
        /// <summary>
        /// Uses uppercase digits with no separators; a null array gives an empty string.
        /// </summary>
        public static string byteToHexStr(byte[] bytes)
        {
            string returnStr = "";
            if (bytes != null)
            {
                for (int i = 0; i < bytes.Length; i++)
                {
                    returnStr += bytes[i].ToString("X2");
                }
            }
            return returnStr;
        }

        //byte[] 第四个word解析成lsb/msb uint32
        public static bool CombineU32From4bytes(byte[] bb, UInt16 offset, bool msb, out uint dout)
        {
            // Here msb true reads bb[offset] as the most significant byte (big-endian), and false
            // reads the bytes little-endian. This is the opposite sense of the flag in
            // CombineWordFrom4byte.
            dout = 0;
            if (bb.Length < offset + 4)
                return false;
            if (msb)
            {
                for (int i = 0; i < 4; i++)
                {
                    dout = dout << 8;
                    dout = dout + (uint)bb[offset + i];
                }
            }
            else
            {
                for (int i = 0; i < 4; i++)
                {
                    dout = dout << 8;
                    dout = dout + (uint)bb[offset + (3 - i)];
                }
            }
            return true;
        }
        //将IntArr拆分后放置到一个大的byte[]中
        public static byte[] DivU32From4bytes(uint[] Din, bool msb)
        {
            // msb true writes each word big-endian and false writes it little-endian, four bytes
            // per word in array order. A null input returns null.
            byte[] res = null;
            if (Din == null)
                return null;
            int count = Din.Length;
            res = new byte[4 * count];
            if (msb)
            {
                for (int i = 0; i < count; i++)
                {
                    for (int j = 0; j < 4; j++)
                    {
                        res[j + i * 4] = (byte)((Din[i] >> (3 - j) * 8) & 0xFF);
                    }
                }
            }
            else
            {
                for (int i = 0; i < count; i++)
                {
                    for (int j = 0; j < 4; j++)
                    {
                        res[j + i * 4] = (byte)((Din[i] >> j * 8) & 0xFF);
                    }
                }
            }
            return res;
        }
        /// <summary>
        /// Rotates right by n modulo 32. For n 0, C# masks the shift count of d &lt;&lt; 32 to 0,
        /// so d comes back unchanged. Example: 0x12345678 rotated by 8 gives 0x78123456.
        /// </summary>
        public static uint _iror_(uint d, byte n)
        {
            n &= (byte)(32 - 1);
            return (d >> n) | (d << (32 - n));
        }
        //a1 b2 -> 0xa1,0xb2
        public static byte[] StrToHexByte(string hexString)
        {
            // Null or empty input returns null. An odd-length string gets a 0 inserted before its
            // last digit, so "ABC" becomes AB 0C.
            if (null == hexString || hexString == "")
                return null;
            //格式化为偶数
            hexString = hexString.Replace(" ", "");
            if ((hexString.Length % 2) != 0)
                hexString = hexString.Insert(hexString.Length - 1, "0");
            byte[] returnBytes = new byte[hexString.Length / 2];
            for (int i = 0; i < returnBytes.Length; i++)
                returnBytes[i] = Convert.ToByte(hexString.Substring(i * 2, 2), 16);
            return returnBytes;
        }
        public static byte[] UInt32ArrToBytes(uint[] intArr)
        {
            // Buffer.BlockCopy copies the words' bytes as they lie in memory, so the byte order is
            // the machine's.
            int dstLen = 4 * intArr.Length;
            byte[] dst = new byte[dstLen];
            //src->dst
            Buffer.BlockCopy(intArr, 0, dst, 0, dst.Length);
            return dst;
        }
        //序列化对象为字符串
        public static bool serializeObjToStr(object obj, out string serializedStr)
        {
            bool ret = false;
            serializedStr = "";
            try
            {
                // Any exception, including the formatter's error for a type not marked
                // serializable, returns false with an empty string.
                var memoryStream = new MemoryStream();
                var formatter = new System.Runtime.Serialization.Formatters.Binary.BinaryFormatter();
                formatter.Binder = new USerializationBinder();
                formatter.Serialize(memoryStream, obj);
                serializedStr = System.Convert.ToBase64String(memoryStream.ToArray());
                ret = true;
            }
            catch
            {
                ret = false;
            }
            return ret;
        }
        //反序列化对象
        public static bool deserializeStrToObj(string serializedStr, out object deserializedObj)
        {
            bool ret = false;
            deserializedObj = null;
            try
            {
                // Invalid Base64, or a stream that names a type the binder cannot resolve, ends in
                // the catch and returns false with a null object.
                byte[] serializedByteArr = Convert.FromBase64String(serializedStr);
                var memoryStream = new MemoryStream(serializedByteArr);
                var formatter = new System.Runtime.Serialization.Formatters.Binary.BinaryFormatter();
                formatter.Binder = new USerializationBinder();
                deserializedObj = formatter.Deserialize(memoryStream);
                ret = true;
            }
            catch (Exception)
            {
                ret = false;
            }
            return ret;
        }
        //安全限制:一定要限制应用程序集名称
        public class USerializationBinder : System.Runtime.Serialization.SerializationBinder
        {
            public override Type BindToType(string assemblyName, string typeName)
            {
                // The type is looked up by its name in the executing assembly alone; the
                // assemblyName argument is not consulted.
                System.Reflection.Assembly myAssembly = System.Reflection.Assembly.GetExecutingAssembly();
                // A type this assembly doesn't hold is refused, not left to the formatter's own loading.
                return myAssembly.GetType(typeName) ?? throw new System.Runtime.Serialization.SerializationException(typeName);
            }
        }

        //0x12345678-->0x78563412
        public static uint UintReverse(uint uint32)
        {
            uint ret = 0;
            uint a = 0, b = 0, c = 0, d = 0;
            a = (uint32 & 0xff000000) >> 24;
            b = (uint32 & 0x00ff0000) >> 8;
            c = (uint32 & 0x0000ff00) << 8;
            d = (uint32 & 0x000000ff) << 24;
            ret = a | b | c | d;
            return ret;
        }
        #endregion
    }
}
