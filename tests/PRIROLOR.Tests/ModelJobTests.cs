/*
 * These tests call the model's import, option, DFlash, roll-number, ZIF and mass-production code
 * directly, with no writer attached. Most expected values are worked out from small inputs: record
 * addresses, padded word sums and bit masks. The rest are buffers the model itself returns before
 * an export, compared after a reload. Chip-bound tests select their chip first, because model
 * state lives in static members. Tests that load dynamic DFlash turn it off again at the end, so
 * later tests see fixed data only. WordSum recomputes the image checksum on its own, so
 * CheckSumVerify is checked against an independent value.
 */
using PRIROLOR.Model;
using PRIROLOR.Util;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using Xunit;

namespace PRIROLOR.Tests
{
    /// <summary>
    /// The jobs that run in the model: image, options, DFlash, roll numbers, ZIF wiring and the
    /// mass-production file, each through the calls the main window makes.
    /// </summary>
    public class ModelJobTests
    {
        /// <summary>
        /// Bytes 1, 6, 11 up to 196. The first byte is 1, which the bad-checksum test changes in
        /// the first hex record.
        /// </summary>
        private static readonly byte[] Image = Enumerable.Range(0, 40).Select(i => (byte)(i * 5 + 1)).ToArray();

        /// <summary>
        /// Pads with 0xFF to a whole number of words, adds the little-endian words as longs and
        /// keeps the low 32 bits. A 10-byte input gets (4 − 10 % 4) % 4 = 2 pad bytes and three
        /// words. A 40-byte input gets (4 − 0) % 4 = 0.
        /// </summary>
        private static uint WordSum(byte[] bytes)
        {
            byte[] padded = bytes.Concat(Enumerable.Repeat((byte)0xFF, (4 - bytes.Length % 4) % 4)).ToArray();
            return (uint)Enumerable.Range(0, padded.Length / 4).Sum(i => (long)BitConverter.ToUInt32(padded, i * 4));
        }

        /// <summary>
        /// The roll-number file RollingWindow builds from its default lines.
        /// </summary>
        internal static RollNumber.StructRollNumberFile DefaultRollNumberFile()
        {
            // A single 8-bit field at bit 0. Each call builds a new instance, so edits one test
            // makes to RollNumber.RollNumberFile do not reach another test's call.
            var fields = new List<RollNumber.StructRNField> { new RollNumber.StructRNField("1", "8", "Bit0-7", "1", "1", "0", "ascii-dec,8,20000") };
            return new RollNumber.StructRollNumberFile("APT32F102", "0x0", "1", "1", "00000000{00000000}", "1", "1000000", fields);
        }

        [Fact]
        public void ImagesLoadFromHexIhexAndBin()
        {
            Program.SelectChip("ALMENEXF1021", "E6M6");
            // BinBytes is cleared on each pass, so each name must load the image itself. The
            // upper-case APP.HEX also loads, and the stored file name keeps the name exactly as it
            // was given.
            foreach (string name in new[] { "app.hex", "app.ihex", "APP.HEX" })
            {
                SourceFile.BinBytes = null;
                SourceFile.Import(Program.Write(name, Program.Hex(0x200, Image)));
                Assert.Equal(Image, SourceFile.BinBytes);
                // Forty bytes from 0x200 end at 0x200 + 39 = 0x227.
                Assert.Equal(new[] { 0x200, 0x227 }, new[] { SourceFile.StartAddress, SourceFile.EndAddress });
                Assert.Equal(WordSum(Image), (uint)SourceFile.CheckSumVerify);
                Assert.Equal(name, Encoding.UTF8.GetString(SourceFile.GetFileNameByteArray()));
            }
            byte[] bin = Image.Take(10).ToArray();
            string binPath = Path.Combine(Program.ConfigHome, "app.bin");
            File.WriteAllBytes(binPath, bin);
            // A .bin carries no addresses and loads from 0, so 10 bytes span 0 to 9. Its checksum
            // pads with two 0xFF bytes, as WordSum does.
            SourceFile.Import(binPath);
            Assert.Equal(new[] { 0, 9 }, new[] { SourceFile.StartAddress, SourceFile.EndAddress });
            Assert.Equal(WordSum(bin), (uint)SourceFile.CheckSumVerify);

            // Records of 32 bytes, and a last record below the highest address, give the whole image.
            SourceFile.Import(Program.Write("wide.hex", Program.Hex(0x200, Image, 32)));
            Assert.Equal(Image, SourceFile.BinBytes);
            // Records of 16 bytes give data records at 0x200 and 0x210, and an 8-byte one at
            // 0x220. Swapping records[1] and records[2] puts the highest address before a lower
            // one, while records[3] stays last. EndAddress must still come out as 0x227.
            string[] records = Program.Hex(0x200, Image).Split(new[] { "\r\n" }, StringSplitOptions.RemoveEmptyEntries);
            SourceFile.Import(Program.Write("order.hex", string.Join("\r\n", records[0], records[2], records[1], records[3])));
            Assert.Equal(Image, SourceFile.BinBytes);
            Assert.Equal(0x227, SourceFile.EndAddress);
        }

        [Fact]
        public void BadImagesAreRefusedAsTheCodeRefusesThem()
        {
            Program.SelectChip("ALMENEXF1021", "E6M6");
            // A good image is loaded first, so the ignored .txt import can be seen to leave it
            // unchanged.
            SourceFile.Import(Program.Write("app.hex", Program.Hex(0x200, Image)));
            // Another extension leaves the image as it was.
            SourceFile.Import(Program.Write("app.txt", "text"));
            Assert.Equal(Image, SourceFile.BinBytes);
            // Data must start on a word boundary; the image is dropped and the window reports it.
            SourceFile.Import(Program.Write("odd.hex", Program.Hex(0x202, Image)));
            Assert.False(SourceFile.Enable);
            // So is a record whose checksum doesn't fit its bytes.
            SourceFile.Import(Program.Write("app.hex", Program.Hex(0x200, Image)));
            SourceFile.Import(Program.Write("bad.hex", Program.Hex(0x200, Image).Replace(":1002000001", ":1002000002")));
            Assert.False(SourceFile.Enable);
        }

        [Fact]
        public void OptionsGiveTheOptionAndTotalCheckSums()
        {
            Program.SelectChip("ALMENEXF1021", "E6M6");
            // With the image at 0 and these two option choices, the option checksum is 0x100010.
            // TotalCheckSum adds it to the image's word sum as a uint, so a sum past 2^32 wraps.
            SourceFile.Import(Program.Write("app.hex", Program.Hex(0, Image)));
            string error = string.Empty;
            Option.ModifySelectedUserOption("ResetPin", "PA0.5", ref error);
            Option.ModifySelectedProtectionOption("Build-In Encrypt", "ENABLE");
            // GetProgramInfo runs before PrepareImageCtrlData here and in every test below that
            // reads datapre or datapost.
            ConfigResource.GetProgramInfo();
            User.PrepareImageCtrlData();

            Assert.Equal(0x100010u, User.CalcOptionCheckSum());
            Assert.Equal((uint)SourceFile.CheckSumVerify + 0x100010u, User.TotalCheckSum);
            // An enabled encryption puts the checksum steps in the pre table.
            Assert.Equal(64u, User.datapre[0]);
            Assert.Equal(new[] { User.TotalCheckSum, ~User.TotalCheckSum }, User.datapre.Skip(11).Take(2));
            Assert.Equal(0x2u, User.PreimgCtrl.configworkflg);

            // A second chip brings its own tables: PC0.1 is in APT32F172's ResetPin table only.
            Program.SelectChip("ALMENEXF172", "K6T6");
            Option.ModifySelectedUserOption("ResetPin", "PC0.1", ref error);
            Option.ModifySelectedUserOption("DFlash", "2K", ref error);
            // On the second chip, the name PC0.1 selects the value 0xA0.
            Assert.Equal(0xA0u, Option.GetSelectedValue("ResetPin"));
            ConfigResource.GetProgramInfo();
            User.PrepareImageCtrlData();
            // With the second chip's two choices, the option checksum is 0x1020.
            Assert.Equal(0x1020u, User.CalcOptionCheckSum());
            // APT32F172 writes the checksum and its complement at RollNumberBase.
            Assert.Equal(User.TotalCheckSum, User.datapost[9]);
            Assert.Equal(~User.TotalCheckSum, User.datapost[12]);
        }

        [Fact]
        public void AutoProgramItemsSetTheProgramInfoBits()
        {
            Program.SelectChip("ALMENEXF172", "K6T6");
            // The chip's default auto-program word is 0x907. Turning item 4 on and EmptyCheck off
            // together give 0xB05, which adds 0x200 and clears 0x2. Undoing both must return
            // exactly 0x907.
            Assert.Equal(0x907u, ConfigResource.GetProgramInfo().autoprogitem);
            // Turning off an item that is off changes nothing.
            User.ModifyAutoProgramSetting(false, 4);
            Assert.Equal(0x907u, ConfigResource.GetProgramInfo().autoprogitem);
            User.ModifyAutoProgramSetting(true, 4);
            User.ModifyConfig("EmptyCheck", false);
            Assert.Equal(0xB05u, ConfigResource.GetProgramInfo().autoprogitem);
            // EFPIinfo[6] is rebuilt from the same settings and reads 1 after these two changes.
            Assert.Equal(1, ConfigResource.GetProgramInfo().EFPIinfo[6]);
            User.ModifyAutoProgramSetting(false, 4);
            User.ModifyConfig("EmptyCheck", true);
            Assert.Equal(0x907u, ConfigResource.GetProgramInfo().autoprogitem);
        }

        [Fact]
        public void DFlashLaysOutFixedAndDynamicData()
        {
            Program.SelectChip("ALMENEXF172", "K6T6");
            // Dynamic data left over from an earlier test is cleared. With it present, the
            // fixed-only load below would report "mix" instead of "fix".
            DFlash.Dynamic.Bins = null;
            DFlash.Dynamic.Enable = false;
            string error = string.Empty;
            DFlash.LoadFile(Program.Write("fix.vhex", "00000000:01 02 03 04 05 06 07 08 09 0A 0B 0C 0D 0E 0F 10\r\n00000010:11 12"), ref error);
            Assert.Equal("fix", DFlash.GetInstance().DROMCtrlType);
            // The vhex lines hold 16 bytes at 0 and 2 bytes at 0x10, so the fixed data is the 18
            // bytes 1 to 18.
            byte[] fix = Enumerable.Range(1, 18).Select(i => (byte)i).ToArray();
            Assert.Equal(fix, DFlash.GetTotalBins().Take(18));
            // The fixed-data checksum is the length 18 followed by WordSum, each as 4
            // little-endian bytes. The 18 bytes are padded with two 0xFF bytes to five words.
            Assert.Equal(BitConverter.GetBytes(18).Concat(BitConverter.GetBytes(WordSum(fix))), DFlash.GetFixDataCheckSum());

            // Offline data: region, count, address, length and index, then the records. The
            // header is measured with the system's line ending ("\r\n" on Windows, "\n" under
            // Mono), so the file is written with it.
            string nl = Environment.NewLine;
            // The file describes three 4-byte records at address 0x100 with index 1. Record 1,
            // "BBBB", lands at 0x100, and the fixed bytes stay at 0 to 17 in the 4096-byte image.
            DFlash.LoadFile(Program.Write("dyn.txt", "0" + nl + "3" + nl + "0x100" + nl + "4" + nl + "1" + nl + "AAAABBBBCCCC"), ref error);
            Assert.Equal(string.Empty, error);
            Assert.Equal("mix", DFlash.GetInstance().DROMCtrlType);
            byte[] bins = DFlash.GetTotalBins();
            Assert.Equal(4096, bins.Length);
            Assert.Equal(fix, bins.Take(18));
            Assert.Equal("BBBB", Encoding.ASCII.GetString(bins, 0x100, 4));
            // The dynamic checksum is WordSum over the dynamic bins, followed by the word 32.
            Assert.Equal(BitConverter.GetBytes(WordSum(DFlash.Dynamic.Bins)).Concat(BitConverter.GetBytes(32)), DFlash.GetDynamicCheckSum());

            // A one-line edit replaces the fixed data with just the three given bytes.
            DFlash.ModifyFixData("00000000:AA BB CC", ref error);
            Assert.Equal(new byte[] { 0xAA, 0xBB, 0xCC }, DFlash.GetFixBins());
            // Dynamic data is turned off again, so later tests see fixed data only.
            DFlash.Dynamic.Enable = false;
        }

        [Fact]
        public void DFlashMistakesAreReportedAndLeaveTheDataAlone()
        {
            Program.SelectChip("ALMENEXF172", "K6T6");
            string error = string.Empty;
            DFlash.LoadFile(Program.Write("fix.vhex", "00000000:01 02 03 04 05 06 07 08 09 0A 0B 0C 0D 0E 0F 10\r\n00000010:11 12"), ref error);
            byte[] fix = DFlash.GetFixBins();

            DFlash.LoadFile(Program.Write("bad.vhex", "00000000:01 02 03 04 05 06 07 08 09 0A 0B 0C 0D 0E 0F 10\r\nrubbish"), ref error);
            Assert.Contains("第2行格式有误", error);
            Assert.Same(fix, DFlash.GetFixBins());

            error = string.Empty;
            string nl = Environment.NewLine;
            // One 4-byte record at address 4 falls inside the 18 fixed bytes at 0 to 17. The load
            // reports the overlap and leaves dynamic data off.
            DFlash.LoadFile(Program.Write("over.txt", "0" + nl + "1" + nl + "4" + nl + "4" + nl + "0" + nl + "AAAA"), ref error);
            Assert.Equal("DFlash内容地址有重复,请检查", error);
            Assert.False(DFlash.Dynamic.Enable);

            // With DFlash written, a size below the loaded data is refused and the choice stays.
            DFlash.Enable = true;
            error = string.Empty;
            // A 0K DFlash is smaller than the 18 loaded bytes. The size is refused and 4K stays
            // selected.
            Option.ModifySelectedUserOption("DFlash", "0K", ref error);
            Assert.Equal("选择DFlash配置小于导入的DFlash文件大小,请检查", error);
            Assert.Equal("4K", Option.GetSelectedOptionName("DFlash"));
        }

        [Fact]
        public void DFlashSectionsOfAPageChipKeepTheirPlace()
        {
            Program.SelectChip("ALMENEXF1021", "E6M6");
            DFlash.Dynamic.Bins = null;
            DFlash.Dynamic.Enable = false;
            string error = string.Empty;
            DFlash.LoadFile(Program.Write("fix.vhex", "00000000:01 02 03 04 05 06 07 08 09 0A 0B 0C 0D 0E 0F 10\r\n00000010:11 12"), ref error);
            DFlash.Enable = true;
            ConfigResource.GetProgramInfo();
            User.PrepareImageCtrlData();
            // 18 bytes are less than a page: the page is read from the DFlash, then written.
            uint dflashBase = ConfigResource.chipResource.content.info.DFlashBase;
            // The last word equal to DFlashBase and the word two before it both hold that base
            // address.
            int write = Array.LastIndexOf(User.datapost, dflashBase);
            Assert.Equal(dflashBase, User.datapost[write - 2]);

            // Dynamic data off a page boundary stops the DFlash section; the sections around it stay.
            DFlash.Fix.Enable = false;
            DFlash.Fix.Bins = null;
            string nl = Environment.NewLine;
            DFlash.LoadFile(Program.Write("dyn.txt", "0" + nl + "1" + nl + "0x10" + nl + "4" + nl + "0" + nl + "AAAA"), ref error);
            Assert.Equal(string.Empty, error);
            DFlash.Enable = false;
            // The post table built with DFlash off is the reference. Building with DFlash on must
            // give the same words, so no DFlash section is added and nothing around it moves.
            User.PrepareImageCtrlData();
            uint[] post = User.datapost;
            DFlash.Enable = true;
            User.PrepareImageCtrlData();
            Assert.Equal(post, User.datapost);
            // Dynamic data is cleared again so the next test starts from fixed data only.
            DFlash.Dynamic.Bins = null;
            DFlash.Dynamic.Enable = false;
        }

        [Fact]
        public void RollNumbersBuildTheControlStructAndTheFile()
        {
            Program.SelectChip("ALMENEXF1021", "E6M6");
            RollNumber.RollNumberFile = DefaultRollNumberFile();
            // A second field is added by hand, so FieldCount and FormatStr are changed to match
            // it.
            RollNumber.RollNumberFile.FieldCount = "2";
            RollNumber.RollNumberFile.FormatStr = "00000000{00000000,0}";
            RollNumber.RollNumberFile.Fields.Add(new RollNumber.StructRNField("2", "4", "Bit8", "1", "0", "1", "ab,c"));
            RollNumber.Enable = true;
            // GenerateRollCtrlStruct reads RollNumberFile, so it runs after all these edits.
            RollNumber.GenerateRollCtrlStruct();

            RollNumber.ROLL_NUM_TYP roll = RollNumber.RollNumberControlStruct;
            Assert.Equal(0x42157963u, roll.rollnumEn);
            Assert.Equal(1000000u, roll.maxrollcnt);
            // nbytes 1 and fldcnt 2 follow the file. Field 0 covers bits 0 to 7 and takes maxNum
            // 20000 from "ascii-dec,8,20000". Field 1 starts at bit 8, and its "ab,c" list gives
            // maxNum 2 and strmap 2.
            Assert.Equal(new byte[] { 1, 2, 1 }, new[] { roll.nbytes, roll.fldcnt, roll.maxRollparity });
            Assert.Equal(new byte[] { 1, 1, 0, 8, 2 }, new[] { roll.fld[0].RollEn, roll.fld[0].ChangeEn, roll.fld[0].bitpos, roll.fld[0].bitwidth, roll.fld[0].Dispmode });
            Assert.Equal(20000u, roll.fld[0].maxNum);
            Assert.Equal(new uint[] { 8, 0, 2, 2 }, new uint[] { roll.fld[1].bitpos, roll.fld[1].Dispmode, roll.fld[1].maxNum, roll.fld[1].strmap });
            Assert.Equal("\b\0\u0006\0\u0004\0\u0007\0ab\0\0c\0\0", RollNumber.RollNumberRemapStr);
            Assert.Equal(368u, RollNumber.GetRollNumberCtrlSize());

            // Lines are split on the system line ending with empty ones dropped, so the indexes
            // count non-empty lines only. The first field is at 9 and the end marker at 11.
            string[] lines = RollNumber.ExportToRollNumberFileContent().Split(new[] { Environment.NewLine }, StringSplitOptions.RemoveEmptyEntries);
            Assert.Equal(new[] { "rollnumberconfigfile", "APT32F102", "0x0", "1", "2", "00000000{00000000,0}", "rewritable 1", "1000000" }, lines.Take(8));
            Assert.Equal("{1,\t8,\tBit0-7,\t1,\t1,\t0,\t{ascii-dec,8,20000}}", lines[9]);
            Assert.Equal("endofrollnumberconfig", lines[11]);

            // A long replacement list has offsets of 0x80 and more; they reach the image as bytes.
            RollNumber.RollNumberFile.Fields[1].RepmapStr = string.Join(",", Enumerable.Repeat("x", 64));
            ConfigResource.GetProgramInfo();
            User.PrepareImageCtrlData();
            byte[] image = User.datapre.Concat(User.datapost).SelectMany(BitConverter.GetBytes).ToArray();
            Assert.Contains("08-00-82-00-03-00-06-00", BitConverter.ToString(image));
            // RollingWindow's check: the length is one byte.
            Assert.False(Validator.IsUnsignedInteger("256", 1));
        }

        [Fact]
        public void ZIFWiringGivesThePIOConfigAndComesBack()
        {
            Program.SelectChip("ALMENEXF172", "K6T6");
            WriterProgramIO.PortMode = WriterProgramIO.EnumPortMode.Multi;
            WriterProgramIO.pioIndex = new WriterProgramIO.StructProgramIOIndex { VDD = 5, SWD = 6, GND = 7, SCLK = 8, RST = 9 };
            // Split ports 1, 3 and 7 are on: 0x02 + 0x08 + 0x80 = 0x8A, the last byte of the PIO
            // config.
            WriterProgramIO.MultiSplitPort = new List<bool> { false, true, false, true, false, false, false, true };
            WriterProgramIO.VDDSource = 2;

            byte[] pio = WriterProgramIO.GetPIOConfig();
            // The five pin indexes, three zero bytes, then the split-port bits.
            Assert.Equal(new byte[] { 5, 6, 7, 8, 9, 0, 0, 0, 0x8A }, pio);
            // For these settings GetPortMode gives 2 | 2 << 2 = 10.
            Assert.Equal(2 | 2 << 2, WriterProgramIO.GetPortMode());
            ushort length = 0;
            byte[] port = Writer.GetInstance().GetProgramPortConfigInfoBuffer(ref length);
            // In the port config buffer, the PIO config starts at byte 6, and the port mode and 2
            // start at byte 30.
            Assert.Equal(pio, port.Skip(6).Take(9));
            Assert.Equal(new byte[] { 2 | 2 << 2, 2 }, port.Skip(6 + 24).Take(2));

            // The reply is laid out like WriterStandIn's PARAM_GETPIO answer: mode in byte 0, the
            // five pins in bytes 1 to 5, split bits in byte 20.
            byte[] reply = new byte[21];
            reply[0] = 2;
            Array.Copy(pio, 0, reply, 1, 5);
            reply[20] = pio[8];
            // The model's values are reset first, so what GetPIOConfig returns afterwards can only
            // come from the unpacked reply.
            WriterProgramIO.PortMode = WriterProgramIO.EnumPortMode.carrier;
            WriterProgramIO.pioIndex = new WriterProgramIO.StructProgramIOIndex();
            WriterProgramIO.MultiSplitPort = null;
            WriterProgramIO.UnpackPIOData(reply);
            Assert.Equal(pio, WriterProgramIO.GetPIOConfig());
            Assert.Equal(WriterProgramIO.EnumPortMode.Multi, WriterProgramIO.PortMode);
            // The log shows each pin one higher than its index, so VDD index 5 appears as 6.
            Assert.True(Program.Logged("VDD:6  SWD:7  GND:8  SWC:9  RST:10"));
        }

        [Fact]
        public void MassProductionFileLoadsBackAndChoosesThePortConfig()
        {
            Program.SelectChip("ALMENEXF1021", "E6M6");
            SourceFile.Import(Program.Write("app.hex", Program.Hex(0x100, Image)));
            string error = string.Empty;
            Option.ModifySelectedProtectionOption("Build-In Encrypt", "ENABLE");
            DFlash.LoadFile(Program.Write("fix.vhex", "00000000:01 02 03 04"), ref error);
            DFlash.Enable = true;
            WriterProgramIO.PortMode = WriterProgramIO.EnumPortMode.carrier;
            // These five indexes are stored in the .mp file. After loading they come back as the
            // first five custinfo bytes.
            WriterProgramIO.pioIndex = new WriterProgramIO.StructProgramIOIndex { VDD = 0, SWD = 1, GND = 2, SCLK = 26, RST = 27 };
            ConfigResource.GetProgramInfo();
            User.PrepareImageCtrlData();
            uint[] pre = User.datapre;
            byte[] secure = Encryption.GetSecureBuffer();
            string path = Path.Combine(Program.ConfigHome, "project.mp");
            // A project with signature checking, as an .mp file that has it brings; this is the
            // first export of the run.
            Signature.Enable = true;
            // Signature is on only while the file is written, so a true Signature.Enable after the
            // import must come from the file.
            File.WriteAllBytes(path, MassProduction.GetMPFileBytes());
            Signature.Enable = false;

            // Each part the file should restore is cleared first, so every assertion below is met
            // by the import alone.
            SourceFile.BinBytes = null;
            User.datapre = null;
            DFlash.Fix.Bins = null;
            MassProduction.ChipSeries = null;
            SourceFile.Import(path);
            Assert.True(SourceFile.MPFileEnableFlag);
            Assert.True(Signature.Enable);
            Signature.Enable = false;
            Assert.Equal(Image, SourceFile.BinBytes);
            Assert.Equal(0x100, SourceFile.StartAddress);
            Assert.Equal(pre, User.datapre);
            Assert.Equal(new byte[] { 1, 2, 3, 4 }, DFlash.Fix.Bins);
            Assert.Equal("fix", DFlash.GetInstance().DROMCtrlType);
            Assert.Equal(secure, Encryption.SecureBuffer);
            Assert.Equal(new[] { "ALMENEXF1021", "E6M6" }, new[] { MassProduction.ChipSeries, MassProduction.ChipModel });
            Assert.Equal(new byte[] { 0, 1, 2, 26, 27 }, ConfigResource.GetProgramInfo().custinfo.Take(5));

            // The writer's present wiring replaces the file's only when chosen.
            WriterProgramIO.pioIndex = new WriterProgramIO.StructProgramIOIndex { VDD = 3, SWD = 4, GND = 5, SCLK = 6, RST = 7 };
            // ApplyPortConfig(false) keeps the file's pins 0, 1, 2, 26, 27. ApplyPortConfig(true)
            // takes the present pins 3 to 7.
            MassProduction.ApplyPortConfig(false);
            Assert.Equal(new byte[] { 0, 1, 2, 26, 27 }, ConfigResource.GetProgramInfo().custinfo.Take(5));
            MassProduction.ApplyPortConfig(true);
            Assert.Equal(new byte[] { 3, 4, 5, 6, 7 }, ConfigResource.GetProgramInfo().custinfo.Take(5));

            // The file's parts are read back as the program's own types only.
            string other;
            // A serialized Version is not one of the program's types, so deserializing it returns
            // false.
            TransHelper.serializeObjToStr(new Version(1, 2), out other);
            Assert.False(TransHelper.deserializeStrToObj(other, out _));
        }
    }
}
