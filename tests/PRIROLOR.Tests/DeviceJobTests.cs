/*
 * Each test drives one writer job end to end. It sets up model state, attaches a WriterStandIn
 * through Program.Connect and calls the CMDSet method. It then checks the log and
 * Program.Progress, and reads back the frames WriterStandIn recorded, by type and id. Most frame
 * data is compared with the buffers the model's own builder calls return, so a test checks that
 * what goes out matches what the model prepared rather than fixed bytes. Chip-bound tests select
 * their chip before connecting, because the model is reached through static members.
 */
using PRIROLOR.Model;
using PRIROLOR.Stubs;
using PRIROLOR.Util;
using System;
using System.Linq;
using System.Runtime.InteropServices;
using Xunit;

namespace PRIROLOR.Tests
{
    /// <summary>
    /// The main window's device jobs, each through the CMDSet method its button calls, with the
    /// writer played by the stand-in.
    /// </summary>
    public class DeviceJobTests
    {
        /// <summary>
        /// Forty bytes from 0 to 117 in steps of 3. The download test writes them as a hex image at
        /// 0x100.
        /// </summary>
        private static readonly byte[] Image = Enumerable.Range(0, 40).Select(i => (byte)(i * 3)).ToArray();

        [Fact]
        public void DownloadSendsTheProjectAndFillsTheProgressBar()
        {
            // The download turns on every optional part before connecting: a hex image, 18 bytes
            // of fixed DFlash and the default roll numbers. One pass then checks each part's
            // frames.
            Program.SelectChip("ALMENEXF1021", "E6M6");
            SourceFile.Import(Program.Write("app.hex", Program.Hex(0x100, Image)));
            string error = string.Empty;
            DFlash.LoadFile(Program.Write("data.vhex", "00000000:01 02 03 04 05 06 07 08 09 0A 0B 0C 0D 0E 0F 10\r\n00000010:11 12"), ref error);
            DFlash.Enable = true;
            RollNumber.RollNumberFile = ModelJobTests.DefaultRollNumberFile();
            RollNumber.Enable = true;
            WriterStandIn writer = Program.Connect();

            CMDSet.DownloadProject();

            Assert.True(Program.Logged("下载签名设置"));
            Assert.Equal(1.0, Program.Progress);
            Assert.DoesNotContain(Program.Log, x => x.Contains("失败"));
            // Three B5/2 info frames are expected, with first data bytes 0, 1 and 2. Only the
            // first is compared in full, with the program config buffer cut to the length that
            // call reports.
            var info = writer.Received(0xB5, 2);
            Assert.Equal(new byte[] { 0, 1, 2 }, info.Select(x => x.Data[0]));
            ushort length = 0;
            Assert.Equal(Writer.GetInstance().GetProgramConfigInfoBuffer(ref length).Take(length), info[0].Data);
            // The image goes out in B5/5 frames. The 4 passed to Program.Joined matches the 32-bit
            // offset each frame starts with, and the first offset is the image's start, 0x100.
            Assert.Equal(SourceFile.GetEncryptedBins(), Program.Joined(writer.Received(0xB5, 5), 4));
            Assert.Equal(0x100, BitConverter.ToInt32(writer.Received(0xB5, 5)[0].Data, 0));
            // DFlash is checked in WriterStandIn's DFlash array, where each B5/10 download is
            // copied at its own offset.
            Assert.Equal(DFlash.GetTotalBins(), writer.DFlash.Take(DFlash.GetTotalBins().Length));
            Assert.Equal(FileIO.StructToBytes(RollNumber.RollNumberControlStruct), writer.Received(0xB5, 7).Single().Data);
            Assert.Equal(Encryption.GetSecureBuffer(), writer.Received(0xB5, 12).Single().Data);
            // Image control goes out as B5/3 frames. The first carries the 46 pre-control bytes.
            // The posting data is spread over the frames whose data starts with 0, 2, each with 6
            // leading bytes.
            var control = writer.Received(0xB5, 3);
            Assert.Equal(User.GetImagePreCtrl().Take(46), control[0].Data);
            Assert.Equal(User.GetImagePostingData(), Program.Joined(control.Where(x => x.Data[0] == 0 && x.Data[1] == 2), 6));
        }

        [Fact]
        public void ChipOperationsAreSentAndLogged()
        {
            Program.SelectChip("ALMENEXF172", "K6T6");
            WriterStandIn writer = Program.Connect();
            // Each tag sends one B0 command, in call order: Program 12, Erase 11, Verify 17, Read
            // 15. Any extra B0 frame would break the sequence compared below.
            foreach (string tag in new[] { "Program", "Erase", "Verify", "Read" })
                CMDSet.OperateChip(tag);

            foreach (string step in new[] { "自动烧录", "芯片擦除", "PROM校验", "PROM读取" })
                Assert.True(Program.Logged(step + " 成功"), step);
            Assert.Equal(new byte[] { 12, 11, 17, 15 }, writer.Frames.Where(x => x.Type == 0xB0).Select(x => x.ID));
            // The read request is eight bytes, with 0x80 in byte 5.
            Assert.Equal(new byte[] { 0, 0, 0, 0, 0, 0x80, 0, 0 }, writer.Received(0xB0, 15).Single().Data);
        }

        [Fact]
        public void ASilentWriterEndsInTheTimeoutAndAFailure()
        {
            Program.SelectChip("ALMENEXF172", "K6T6");
            WriterStandIn writer = Program.Connect();
            // With Silent set, WriterStandIn records the erase but sends neither data nor a
            // REQ_CMDSTATE. The command can only end by timing out.
            writer.Silent = true;
            CMDSet.OperateChip("Erase");
            Assert.True(Program.Logged("芯片擦除 失败 操作超时", 0));
        }

        [Fact]
        public void DFlashReadBackHoldsTheChipsDFlash()
        {
            Program.SelectChip("ALMENEXF1101", "C6T6");
            WriterStandIn writer = Program.Connect();
            // Because 1024 % 251 = 20, i % 251 gives each 1024-byte chunk different contents, so a
            // chunk placed at the wrong offset would fail the comparison.
            for (int i = 0; i < 4096; i++)
                writer.DFlash[i] = (byte)(i % 251);

            CMDSet.ReadDFlash();

            Assert.Equal(writer.DFlash.Take(4096), DFlash.DFlashReadBack);
            // Four B0/19 reads, 1024 apart. WriterStandIn answers each one with as many bytes as
            // the request holds after its 4-byte offset.
            Assert.Equal(new[] { 0, 1024, 2048, 3072 }, writer.Received(0xB0, 19).Select(x => BitConverter.ToInt32(x.Data, 0)));
        }

        [Fact]
        public void IFXReadGathersTheCustomerData()
        {
            Program.SelectChip("ALMENEXF171", "K6T6");
            WriterStandIn writer = Program.Connect();
            DataInfo info = ConfigResource.chipResource.content.info;
            // Three 4-byte areas. Each byte is the low byte of its own address, so 0x40011000 to
            // 0x40011003 hold 00, 01, 02, 03. Any byte read from an unwritten address comes back
            // as 0xFF and fails the comparison.
            foreach (uint address in new[] { info.RollNumberBase, info.RollNumberBase + info.RollNumberOffset, 0x40011000u })
                for (uint i = 0; i < 4; i++)
                    writer.Ifx[address + i] = (byte)(address + i);

            CMDSet.ReadIFX();

            byte[] expected = new[] { info.RollNumberBase, info.RollNumberBase + info.RollNumberOffset, 0x40011000u }
                .SelectMany(a => Enumerable.Range(0, 4).Select(i => (byte)(a + i))).ToArray();
            Assert.Equal(expected, IFX.ReadBack);
            ushort length = 0;
            // The first B0/6 frame is the prepare command. WriterStandIn answers a B0/6 frame only
            // when its operation byte is 1.
            Assert.Equal(IFX.GetIFXReadPrepareCmdData(ref length).Take(length), writer.Received(0xB0, 6)[0].Data);
        }

        [Fact]
        public void WriterFirmwareIsSentInPieces()
        {
            Program.Start();
            WriterStandIn writer = Program.Connect();
            WriterFW.FirmwareVersionToUpdate = 0x20221001;
            WriterFW.StartAddress = 0x08004000;
            // The 2500 bytes start at 0x08004000 and end at 0x08004000 + 2499 = 0x080049C3, the
            // third word of the B9/1 header.
            WriterFW.BinBytes = Enumerable.Range(0, 2500).Select(i => (byte)i).ToArray();
            WriterFW.EndAddress = 0x08004000 + 2499;
            WriterFW.CheckSum = 0x12345678;

            CMDSet.UpdateWriterFirmware();

            Assert.True(Program.Logged("烧录器固件校验"));
            Assert.Equal(1.0, Program.Progress);
            Assert.Equal(new uint[] { 0x20221001, 0x08004000, 0x080049C3, 0x12345678 }, Words(writer.Received(0xB9, 1).Single().Data));
            var data = writer.Received(0xB9, 8);
            Assert.Equal(WriterFW.BinBytes, Program.Joined(data, 4));
            // Data goes out in B9/8 frames 0x400 apart, which makes three frames. The last frame
            // holds 2500 − 2048 = 452 bytes.
            Assert.Equal(new[] { 0x08004000, 0x08004400, 0x08004800 }, data.Select(x => BitConverter.ToInt32(x.Data, 0)));
        }

        [Fact]
        public void HeadFirmwareComesFromItsHfwFile()
        {
            Program.Start();
            WriterStandIn writer = Program.Connect();
            byte[] image = Enumerable.Range(0, 64).Select(i => (byte)(255 - i)).ToArray();

            // HeadFW.Version is taken from the hex digits in the file name. The parameter buffer,
            // image and checksum then go out in B5/16, B5/17 and B5/18 frames.
            Assert.True(CMDSet.UpdateHeadFirmware(Program.Write("phder20211129.hfw", Program.Hex(0x200, image))));

            Assert.True(Program.Logged("更新编程头固件"));
            Assert.Equal(1.0, Program.Progress);
            Assert.Equal(0x20211129u, HeadFW.Version);
            Assert.Equal(HeadFW.GetParameterBuffer(), Program.Joined(writer.Received(0xB5, 16), 4));
            Assert.Equal(image, Program.Joined(writer.Received(0xB5, 17), 4));
            Assert.Equal(BitConverter.GetBytes(HeadFW.GetImageCheckSum()), writer.Received(0xB5, 18).Single().Data);
            // An empty .hfw file makes UpdateHeadFirmware return false.
            Assert.False(CMDSet.UpdateHeadFirmware(Program.Write("phder20211130.hfw", "")));
        }

        /// <summary>
        /// Splits the data into little-endian 32-bit words. One to three trailing bytes are
        /// dropped.
        /// </summary>
        private static uint[] Words(byte[] data)
        {
            return Enumerable.Range(0, data.Length / 4).Select(i => BitConverter.ToUInt32(data, i * 4)).ToArray();
        }
    }
}
