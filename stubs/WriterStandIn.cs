// Stand-in for the writer, the USB chip programmer, which is not here: a plain replacement for
// the tests, not the device's firmware. It is the Stream HidDevice holds for an opened writer:
// it takes the HID output reports Writer writes, reads each command frame (FD EE, type, id,
// big-endian length, data, 0D 0A, checksum) and answers as the writer does, each frame in
// input reports of its own: the data replies Writer parses, then a REQ_CMDSTATE reply.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace PRIROLOR.Stubs
{
    public class WriterStandIn : Stream
    {
        public const int ReportLength = 65;

        public class Frame
        {
            public byte Type, ID;
            public byte[] Data;
        }

        /// <summary>Every command frame received, in order.</summary>
        public readonly List<Frame> Frames = new List<Frame>();
        /// <summary>The result REQ_CMDSTATE answers with; 0x33 is success.</summary>
        public byte Result = 0x33;
        /// <summary>Answers nothing at all.</summary>
        public bool Silent;
        /// <summary>Firmware version, firmware checksum, boot version, board version.</summary>
        public uint[] Versions = { 0x20220915, 0x1234ABCD, 0x20210101, 0x3 };
        /// <summary>Port mode, VDD, SWD, GND, SCLK and RST pins, ..., split ports in byte 20.</summary>
        public byte[] PIO = new byte[21];
        /// <summary>Log enable, LCD progress bar, 0, 0, EFPI clock.</summary>
        public byte[] WriterParam = { 1, 1, 0, 0, 0x40, 0x42, 0x0F, 0 };
        public byte[] Key = Enumerable.Range(0, 32).Select(i => (byte)(i * 7)).ToArray();
        /// <summary>The chip's DFlash, written by DFlash downloads and read by DFlash reads.</summary>
        public readonly byte[] DFlash = Enumerable.Repeat((byte)0xFF, 0x10000).ToArray();
        /// <summary>The chip's IFX area by address; unwritten bytes read 0xFF.</summary>
        public readonly Dictionary<uint, byte> Ifx = new Dictionary<uint, byte>();

        private readonly List<byte> received = new List<byte>();
        private readonly BlockingCollection<byte[]> reports = new BlockingCollection<byte[]>();

        public override void Write(byte[] buffer, int offset, int count)
        {
            // Byte 0 of each report is its id.
            received.AddRange(buffer.Skip(offset + 1).Take(count - 1));
            while (received.Count > 0 && received[0] != 0xFD)
                received.RemoveAt(0);
            if (received.Count < 6)
                return;
            int length = received[4] << 8 | received[5];
            if (received.Count < length + 9)
                return;
            Frame frame = new Frame { Type = received[2], ID = received[3], Data = received.Skip(6).Take(length).ToArray() };
            bool intact = received[1] == 0xEE && received[length + 6] == 0x0D && received[length + 7] == 0x0A
                && (byte)received.Take(length + 8).Sum(x => x) == received[length + 8];
            received.RemoveRange(0, length + 9);
            if (intact)
                Answer(frame);
        }

        private void Answer(Frame frame)
        {
            lock (Frames)
                Frames.Add(frame);
            if (Silent)
                return;
            byte[] data = frame.Data;
            switch (frame.Type << 8 | frame.ID)
            {
                case 0xA004: // MDCMD_VER_INFO
                    Reply(0xFA, 0x04, Versions.SelectMany(BitConverter.GetBytes).ToArray());
                    break;
                case 0xFA03: // REQ_CONSTATE
                    Reply(0xFA, 0x03, BitConverter.GetBytes(0x12345678));
                    break;
                case 0xA00B: // MDCMD_PROGINFO_GET
                    Reply(0xA0, 0x0B, WriterParam);
                    break;
                case 0xD004: // PARAM_GETPIO
                    Reply(0xD0, 0x04, PIO);
                    break;
                case 0xD001: // PARAM_GETKEY
                    Reply(0xD0, 0x01, Key);
                    break;
                case 0xB50A: // IMGCMD_DFLASH_DNLOAD: 32-bit offset, then the data
                    Array.Copy(data, 4, DFlash, BitConverter.ToInt32(data, 0), data.Length - 4);
                    break;
                case 0xB013: // EFPICMD_DROM_Read: 32-bit offset; as many bytes as the request holds
                    Reply(0xB0, 0x13, DFlash.Skip(BitConverter.ToInt32(data, 0)).Take(data.Length - 4).ToArray());
                    break;
                case 0xB006: // EFPICMD_DIRECT: operation, uid, 0, 0, address, length, data
                    uint address = BitConverter.ToUInt32(data, 4);
                    int count = BitConverter.ToInt32(data, 8);
                    if (data[0] == 1)
                        Reply(0xB0, 0x06, Enumerable.Range(0, count).Select(i => Ifx.TryGetValue(address + (uint)i, out byte b) ? b : (byte)0xFF).ToArray());
                    break;
            }
            // Result, echoed type and id, then the time cost words.
            byte[] state = new byte[16];
            state[0] = Result;
            state[1] = frame.Type;
            state[2] = frame.ID;
            Reply(0xFA, 0x06, state);
        }

        private void Reply(byte type, byte id, byte[] data)
        {
            List<byte> frame = new List<byte> { 0xFD, 0xEE, type, id, (byte)(data.Length >> 8), (byte)data.Length };
            frame.AddRange(data);
            frame.Add(0x0D);
            frame.Add(0x0A);
            frame.Add((byte)frame.Sum(x => x));
            for (int offset = 0; offset < frame.Count; offset += ReportLength - 1)
            {
                byte[] report = new byte[ReportLength];
                frame.CopyTo(offset, report, 1, Math.Min(ReportLength - 1, frame.Count - offset));
                reports.Add(report);
            }
        }

        public override int Read(byte[] buffer, int offset, int count)
        {
            byte[] report;
            if (!reports.TryTake(out report, -1))
                return 0;
            Array.Copy(report, 0, buffer, offset, report.Length);
            return report.Length;
        }

        protected override void Dispose(bool disposing)
        {
            reports.CompleteAdding();
            base.Dispose(disposing);
        }

        public List<Frame> Received(byte type, byte id)
        {
            lock (Frames)
                return Frames.Where(x => x.Type == type && x.ID == id).ToList();
        }

        public override bool CanRead => true;
        public override bool CanSeek => false;
        public override bool CanWrite => true;
        public override long Length => throw new NotSupportedException();
        public override long Position { get => throw new NotSupportedException(); set => throw new NotSupportedException(); }
        public override void Flush() { }
        public override long Seek(long offset, SeekOrigin origin) => throw new NotSupportedException();
        public override void SetLength(long value) => throw new NotSupportedException();
    }
}
