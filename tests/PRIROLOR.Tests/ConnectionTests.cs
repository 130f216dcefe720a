using PRIROLOR.Model;
using PRIROLOR.Stubs;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Xunit;

namespace PRIROLOR.Tests
{
    public class ConnectionTests
    {
        [Fact]
        public void ConnectAsksTheWriterAndTakesItsVersionsAndPorts()
        {
            Program.Start();
            Program.ClearLog();
            WriterStandIn writer = new WriterStandIn();
            writer.PIO[0] = 2;
            writer.PIO[1] = 4;
            writer.PIO[20] = 0x05;
            HidDevice.GetInstance().Close();
            HidDevice.GetInstance().Attach(writer, WriterStandIn.ReportLength, WriterStandIn.ReportLength);

            Assert.True(Program.Logged("connected"));
            foreach (string step in new[] { "读取烧录器版本", "检查USB连接", "读取烧录器参数", "读取烧录端口配置" })
                Assert.True(Program.Logged(step + " 成功"), step);
            Assert.Equal(0x20220915u, WriterFW.FirmwareVersion);
            Assert.Equal(0x3u, WriterFW.BoardVersion);
            Assert.Equal(WriterProgramIO.EnumPortMode.Multi, WriterProgramIO.PortMode);
            Assert.Equal(4u, WriterProgramIO.pioIndex.VDD);
            Assert.Equal(new[] { true, false, true }, WriterProgramIO.MultiSplitPort.GetRange(0, 3));

            // A writer that goes away ends the reads, and the window is told.
            writer.Dispose();
            Assert.True(Program.Logged("disconnected"));
        }

        [Fact]
        public void AFailureCodeIsLoggedAsAFailure()
        {
            WriterStandIn writer = Program.Connect();
            writer.Result = 0x44;
            Writer.GetInstance().SendCmd("CheckUSBConnect");
            Assert.True(Program.Logged("检查USB连接 失败"));
        }

        /// <summary>
        /// A REQ_CMDSTATE frame with result 0x33 for the command of that type and id.
        /// </summary>
        private static byte[] State(byte type, byte id)
        {
            List<byte> frame = new List<byte> { 0xFD, 0xEE, 0xFA, 0x06, 0, 16, 0x33, type, id };
            frame.AddRange(new byte[13]);
            frame.AddRange(new byte[] { 0x0D, 0x0A });
            frame.Add((byte)frame.Sum(x => x));
            return frame.ToArray();
        }

        [Fact]
        public void EveryFrameOfAReadReachesItsCommand()
        {
            Program.SelectChip("ALMENEXF172", "K6T6");
            WriterStandIn writer = Program.Connect();
            CMDSet.OperateChip("Program");
            writer.Silent = true;
            Task erase = Task.Run(() => CMDSet.OperateChip("Erase"));
            Assert.True(SpinWait.SpinUntil(() => writer.Received(0xB0, 11).Count > 0, 2000));
            // One read: two frames spoilt by line noise (checksum, trailer), then the erase's and
            // the program's states.
            byte[] noise = State(0xB0, 11), tail = State(0xB0, 11);
            noise[noise.Length - 1]++;
            tail[tail.Length - 2] = 0;
            Writer.GetInstance().ReceiveData(noise.Concat(tail).Concat(State(0xB0, 11)).Concat(State(0xB0, 12)).ToArray());
            erase.Wait();
            Assert.True(Program.Logged("芯片擦除 成功"));

            // The program's state is left at the front of the queue; the DFlash read's replies behind it count.
            writer.Silent = false;
            CMDSet.ReadDFlash();
            Assert.Equal(4096, DFlash.DFlashReadBack.Count);
            Assert.DoesNotContain(Program.Log, x => x.Contains("超时"));
        }
    }
}
