using PRIROLOR.Model;
using PRIROLOR.Stubs;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using Xunit;

// The model keeps its state in singletons and statics, as the program does: one test at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace PRIROLOR.Tests
{
    /// <summary>
    /// Starts the model the way the main window does, with the user data folder in a folder of
    /// the test run's own, and plays the writer with the stand-in.
    /// </summary>
    static class Program
    {
        public static readonly string ConfigHome = Path.Combine(Path.GetTempPath(), "prirolor-tests-" + Guid.NewGuid().ToString("N"));
        public static readonly ConcurrentQueue<string> Log = new ConcurrentQueue<string>();
        public static double Progress;

        static Program()
        {
            // Mono takes the application data folder from XDG_CONFIG_HOME.
            Directory.CreateDirectory(ConfigHome);
            Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", ConfigHome);
        }

        public static void Start()
        {
            // xunit waits for every operation started under its synchronization context, and
            // Writer's worker never ends, so the worker starts outside that context.
            SynchronizationContext context = SynchronizationContext.Current;
            SynchronizationContext.SetSynchronizationContext(null);
            Writer writer = CMDSet.Start();
            SynchronizationContext.SetSynchronizationContext(context);
            writer.ConnectedStatusUpdateUI = (s, connected) => Log.Enqueue(connected ? "connected" : "disconnected");
            writer.ReportLogUpdateUI = (type, log) =>
            {
                object[] item = log as object[];
                // Reports reach the log from the thread pool, not always in order.
                if (type == "progress")
                    Progress = Math.Max(Progress, Convert.ToDouble(item[1]));
                Log.Enqueue(item == null ? log.ToString() : item[0] + " " + item[1]);
            };
            writer.ReportProgressUpdateUI = x => { };
            writer.ReportProgressUpdateUIBar = x => { };
            WriterProgramIO.ProgramIOUpdateUI = pins => Log.Enqueue(string.Join("  ", pins.Select(x => x[0] + ":" + x[1])));
        }

        /// <summary>
        /// The chip choice of the main window: the chip resource, then its option lists.
        /// </summary>
        public static void SelectChip(string series, string model)
        {
            Start();
            // Each test starts from the program's defaults for the switches it may turn on.
            RollNumber.Enable = false;
            DFlash.Enable = false;
            SourceFile.MPFileEnableFlag = false;
            string package = string.Empty, promSize = string.Empty, dromSize = string.Empty, vol = string.Empty;
            ConfigResource.GetChipResource(series, model, ref package, ref promSize, ref dromSize, ref vol);
            MassProduction.ChipSeries = series;
            MassProduction.ChipModel = model;
            Option.GetUserOptions(series);
            Option.GetProtectionOptions(series);
        }

        /// <summary>
        /// Hands a fresh stand-in to HidDevice as the opened writer, which sends the connect
        /// commands; the log starts empty after them.
        /// </summary>
        public static WriterStandIn Connect(bool silent = false)
        {
            Start();
            HidDevice.GetInstance().Close();
            WriterStandIn writer = new WriterStandIn { Silent = silent };
            writer.PIO[0] = 1;
            writer.PIO[4] = 26;
            writer.PIO[5] = 27;
            HidDevice.GetInstance().Attach(writer, WriterStandIn.ReportLength, WriterStandIn.ReportLength);
            Thread.Sleep(200);
            ClearLog();
            return writer;
        }

        public static void ClearLog()
        {
            while (Log.TryDequeue(out _))
            {
            }
            Progress = 0;
        }

        public static bool Logged(string text, int milliseconds = 2000)
        {
            for (int waited = 0; !Log.Any(x => x.Contains(text)); waited += 20)
            {
                if (waited >= milliseconds)
                    return false;
                Thread.Sleep(20);
            }
            return true;
        }

        /// <summary>
        /// An Intel hex file of data records of 16 bytes (or recordLength) from address, then the
        /// end record.
        /// </summary>
        public static string Hex(uint address, byte[] data, int recordLength = 16)
        {
            StringBuilder hex = new StringBuilder();
            for (int i = 0; i < data.Length; i += recordLength)
            {
                byte[] record = new byte[] { (byte)Math.Min(recordLength, data.Length - i), (byte)((address + i) >> 8), (byte)(address + i), 0 }
                    .Concat(data.Skip(i).Take(recordLength)).ToArray();
                hex.AppendFormat(":{0}{1:X2}\r\n", BitConverter.ToString(record).Replace("-", ""), (byte)-record.Sum(x => x));
            }
            return hex + ":00000001FF\r\n";
        }

        /// <summary>
        /// The data of packaged frames, each without its header.
        /// </summary>
        public static byte[] Joined(IEnumerable<WriterStandIn.Frame> frames, int header)
        {
            return frames.SelectMany(x => x.Data.Skip(header)).ToArray();
        }

        public static string Write(string name, string content)
        {
            string path = Path.Combine(ConfigHome, name);
            File.WriteAllText(path, content);
            return path;
        }
    }
}
