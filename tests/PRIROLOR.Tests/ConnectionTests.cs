using PRIROLOR.Model;
using PRIROLOR.Stubs;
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
            Assert.Equal(0x3u, WriterFW.BoardVerison);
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
    }
}
