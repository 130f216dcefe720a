/*
 * Drives a USB HID programmer through one shared Writer object. Outgoing commands are wrapped into
 * frames by TXCmdPack and written with HidDevice.SendBytes. Incoming bytes reach ReceiveData,
 * which appends them to cacheBuffer and lets UnpackCacheBuffer cut out checked frames. ParseData
 * then dispatches each frame by command type and id to status properties, read-back lists, log
 * text and progress reports. A command-state reply that reports success is copied into
 * requestDataQueue, and the send loops poll that queue until a finished reply with the type and id
 * they sent appears or the shared watcher passes the command's timeout. The private constructor,
 * reached only through GetInstance, subscribes to the device events and starts the background
 * poll; each new connection then sends four queries in turn.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Diagnostics;
using System.Linq;
using System.Runtime.InteropServices;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Threading;
using static PRIROLOR.Util.FileIO;

using Microsoft.Win32;
using PRIROLOR.Util;

namespace PRIROLOR.Model
{
    /// <summary>
    /// Held as one object per process; its fields are shared by the device event handlers, the poll
    /// worker's thread and the threads of every caller of the send methods.
    /// </summary>
    public sealed class Writer
    {
        //指令发送操作返回状态更新
        public DelegateConnectedStatus ConnectedStatusUpdateUI;
        public delegate void DelegateReportProgress(Object sender);
        /// <summary>
        /// Called by UnpackCacheBufferBGW_ProgressChanged with the worker's integer percentage.
        /// </summary>
        public DelegateReportProgress ReportProgressUpdateUI;
        /// <summary>
        /// ParseData calls this with type "progress" or "log" and an object[] of description and
        /// result, or with type "writer" and a plain string from a device log frame; ReportTimeout
        /// uses "log". Handlers have to accept both payload shapes.
        /// </summary>
        public delegate void DelegateReportLogUpdateUI(string type, object log);
        public DelegateReportLogUpdateUI ReportLogUpdateUI;
        public delegate void DelegateReportBarProgress(Object sender);
        public DelegateReportBarProgress ReportProgressUpdateUIBar;
        private HidDevice usb;
        private static Writer instance = null;
        /// <summary>
        /// Static, and overwritten by each command-state reply before its report; ReportStatus
        /// reads whatever value was written last.
        /// </summary>
        private static ProgressStatusStruct status;
        /// <summary>
        /// The record for the current command-state reply: ParseData writes its type, id and time
        /// cost, and the poll worker swaps in a new record once this one is marked finished.
        /// </summary>
        private StructReceiveData receiveData;
        /// <summary>
        /// Running sum of progress shares from progress commands, with a count of the replies added
        /// since the last reset.
        /// </summary>
        private ProgressStatus progressStatus=new ProgressStatus();
        /// <summary>
        /// Bytes read from the device that are not yet cut into frames; ReceiveData and
        /// UnpackCacheBuffer touch it only while bufferLock is held.
        /// </summary>
        private List<byte> cacheBuffer = new List<byte>();
        /// <summary>
        /// Timeout clock of whichever send loop ran last; each send task replaces it with a new
        /// Stopwatch, and the package loops restart it after every matched reply.
        /// </summary>
        private Stopwatch watcher;
        /// <summary>
        /// Total duration of a SendPackagesTask run, shown in its result text.
        /// </summary>
        private Stopwatch TotalTimeCostWatcher;
        /// <summary>
        /// Set from the low byte of a REQ_CODEPOS payload; static, so every reader sees the latest
        /// reported state.
        /// </summary>
        public static WriterWorkStatus WriterStatus { get; set; }

        /// <summary>
        /// FirmwareVersion, FirmwareCheckSum, BootVersion and BoardVersion are filled by a
        /// REQ_VERINFO reply, and the same values are copied to WriterFW.
        /// </summary>
        public uint FirmwareVersion { get; set; }
        public uint FirmwareCheckSum { get; set; }
        public uint BootVersion { get; set; }
        public uint BoardVersion { get; set; }
        /// <summary>
        /// Set to true by a REQ_RSTDONE frame; nothing in this class sets it back to false.
        /// </summary>
        public static bool ResetDone { get; set; }

        /// <summary>
        /// Count of EFPICMD_DIRECT replies since the last IFX send reset it to 0.
        /// </summary>
        public static int recCnt;
        private BackgroundWorker ReadReceiveDataBGW = new BackgroundWorker();
        private BackgroundWorker JudgeCompleteBGW = new BackgroundWorker();

        /// <summary>
        /// Finished command-state replies waiting to be matched; each send loop peeks at the front
        /// and dequeues what it consumes or drops.
        /// </summary>
        private ConcurrentQueueHelper<StructReceiveData> requestDataQueue = new ConcurrentQueueHelper<StructReceiveData>(32);
        private BackgroundWorker UnpackCacheBufferBGW = new BackgroundWorker();
        /// <summary>
        /// Whether a chip is seen as present, judged from device log text. It starts true and only
        /// gates the "PROM not empty! :(" message.
        /// </summary>
        private static bool Connected = true;
        /// <summary>
        /// Lazy creation behind a null check; the constructor's event wiring and worker start
        /// therefore happen on the first call.
        /// </summary>
        public static Writer GetInstance()
        {
            if (instance == null)
            {                    
                    instance = new Writer();                
            }
            return instance;
        }
        /// <summary>
        /// Subscribes to connection changes and received data on the shared HidDevice before
        /// starting the poll worker, so replies that arrive early are already handled.
        /// </summary>
        private Writer()
        {
            watcher = new Stopwatch();

            //监听USB插入和拨出事件
            usb = HidDevice.GetInstance();
            usb.ConnectedStatusChanged += ConnectedStatusChanged;
            //监听USB数据接收事件
            usb.DataReceived += ReceiveData;
            JudgeCompleteBGW.DoWork += JudgeCompleteBGW_DoWork;
            JudgeCompleteBGW.WorkerSupportsCancellation = true;
            JudgeCompleteBGW.RunWorkerAsync();

        }
        /// <summary>
        /// Only the device is closed: the event subscriptions stay and the poll worker keeps
        /// running.
        /// </summary>
        public  void Close()
        {
            usb.Close();
        }

        /// <summary>
        /// Polls every 20 ms. When receiveData is marked finished, this moves it into the request
        /// queue and starts a fresh record. ParseData queues each command-state reply itself, as a
        /// record of its own, so none waits here to be overwritten. The loop never exits.
        /// </summary>
        private void JudgeCompleteBGW_DoWork(object sender, DoWorkEventArgs e)
        {
            // delay(20) pumps this worker thread's own dispatcher between checks, so the loop
            // wakes about every 20 ms.
            while (true)
            {
                //当接收到的数据帧完整时，将其加入到数据集合，并创建新的结构体
                if (receiveData.Finish)
                {
                    requestDataQueue.Append(receiveData);
                    receiveData = new StructReceiveData();
                }
                delay(20);
            }
        }
        private void UpdateProgramConfigInfo()
        {

        }
        /// <summary>
        /// Frames the whole PROG_CONFIG_TYP for sending: byte 0 is 0, byte 1 is 0, bytes 2-3 hold a
        /// little-endian offset of 0, bytes 4-5 the little-endian length, and the structure bytes
        /// follow from index 6. With the 392-byte structure, dataLength becomes 398, which fits the
        /// 1034-byte buffer.
        /// </summary>
        public byte[] GetProgramConfigInfoBuffer(ref ushort dataLength)
        {
            PROG_CONFIG_TYP prog_info = ConfigResource.GetProgramInfo();
            ushort offset = 0;
            ushort length = (ushort)Marshal.SizeOf(prog_info);
            UInt32 offsetProginfoEn = (uint)Marshal.OffsetOf(typeof(PROG_CONFIG_TYP), "proginfoEn");
            byte[] temp = StructToBytes(prog_info);
            // Both offsets are those of proginfoEn, so newoffset is 0 and the copy starts at the
            // structure's first byte.
            ushort newoffset = (ushort)((uint)Marshal.OffsetOf(typeof(PROG_CONFIG_TYP), "proginfoEn") - offsetProginfoEn);
            // Six header bytes plus the structure; the caller sends this many bytes, not the
            // buffer's full 1034.
            dataLength = (ushort)(Marshal.SizeOf(prog_info) + 6);
            byte[] buffer = new byte[1034];
            buffer[0] = 0;
            buffer[1] = 0x00;
            buffer[2] = (byte)(offset & 0xFF);
            buffer[3] = (byte)(offset >> 8 & 0xff);
            buffer[4] = (byte)(length & 0xFF);
            buffer[5] = (byte)(length >> 8 & 0xff);

            int m = 6;
            for (int i = 0; i < length;i++)
            {
                buffer[m] = temp[i + newoffset];
                m++;
            }
            return buffer;
        }
        /// <summary>
        /// Sends 26 bytes of the structure starting at custinfo: byte 0 is 1, byte 1 is 0x06, the
        /// offset is 0 and the length 26, so dataLength is 32. custinfo sits 328 bytes after
        /// proginfoEn, so bytes 328 to 353 of the serialized structure are copied.
        /// </summary>
        public byte[] GetProgramPortConfigInfoBuffer(ref ushort dataLength)
        {
            PROG_CONFIG_TYP prog_info = ConfigResource.GetProgramInfo();
            ushort offset = 0;
            ushort length = 26;
            UInt32 offsetProginfoEn = (uint)Marshal.OffsetOf(typeof(PROG_CONFIG_TYP), "proginfoEn");
            byte[] temp = StructToBytes(prog_info);
            ushort newoffset = (ushort)((uint)Marshal.OffsetOf(typeof(PROG_CONFIG_TYP), "custinfo") - offsetProginfoEn);
            dataLength = (ushort)(length + 6);
            byte[] buffer = new byte[1034];
            buffer[0] = 1;
            buffer[1] = 0x06;
            buffer[2] = (byte)(offset & 0xFF);
            buffer[3] = (byte)(offset >> 8 & 0xff);
            buffer[4] = (byte)(length & 0xFF);
            buffer[5] = (byte)(length >> 8 & 0xff);

            int m = 6;
            for (int i = 0; i < length; i++)
            {
                buffer[m] = temp[i + newoffset];
                m++;
            }
            return buffer;
        }
        /// <summary>
        /// Same layout as GetProgramConfigInfoBuffer but with 2 in byte 0; the full 392-byte
        /// structure follows the six header bytes and dataLength is 398.
        /// </summary>
        public byte[] GetImageCtrlBuffer(ref ushort dataLength)
        {
            PROG_CONFIG_TYP prog_info = ConfigResource.GetProgramInfo();
            ushort offset = 0;
            ushort length = (ushort)Marshal.SizeOf(prog_info);
            UInt32 offsetProginfoEn = (uint)Marshal.OffsetOf(typeof(PROG_CONFIG_TYP), "proginfoEn");
            byte[] temp = StructToBytes(prog_info);
            ushort newoffset = (ushort)((uint)Marshal.OffsetOf(typeof(PROG_CONFIG_TYP), "proginfoEn") - offsetProginfoEn);
            byte[] buffer = new byte[1034];
            buffer[0] = 2;
            buffer[1] = 0x00;
            buffer[2] = (byte)(offset & 0xFF);
            buffer[3] = (byte)(offset >> 8 & 0xff);
            buffer[4] = (byte)(length & 0xFF);
            buffer[5] = (byte)(length >> 8 & 0xff);

            int m = 6;
            for (int i = 0; i < length; i++)
            {
                buffer[m] = temp[i + newoffset];
                m++;
            }
            dataLength = (ushort)(length + 6);
            return buffer;
        }
        private void UnpackCacheBufferBGW_DoWork(object sender, DoWorkEventArgs e)
        {
            
        }
        /// <summary>
        /// Forwards the percentage to ReportProgressUpdateUI only when the worker's user state is
        /// the string "progress"; any other state is dropped.
        /// </summary>
        private void UnpackCacheBufferBGW_ProgressChanged(object sender, ProgressChangedEventArgs e)
        {
            int progress = e.ProgressPercentage;

            switch (e.UserState)
            {
                case "progress":
                    ReportProgressUpdateUI(progress);
                    break;
                default:
                    break;
            }
            return;
        }

        /// <summary>
        /// Pulls at most one frame, or the bytes before one, off the front of the receive cache per
        /// call. ReceiveData calls it until it takes nothing more.
        /// </summary>
        private void UnpackCacheBuffer(ref List<byte> buffer)
        {
           
            if (0 == buffer.Count)
                return;
            //查找数据帧包头
            while (0xfd != buffer[0])
            {
                //移除包头前的数据
                buffer.RemoveAt(0);
                if (0 == buffer.Count)
                    return;
            }
            //等待收到完整的包头和长度字段
            if (buffer.Count < 6)
                return;
            //判断包未是否正确
            byte[] header = new byte[2] { buffer[0], buffer[1] };
            // The search matched only the first byte, so a 0xFD not followed by 0xEE is dropped by
            // itself; ReceiveData's loop then searches again from the next byte.
            if (0xfd != header[0] || 0xee != header[1])
            {
                //移除包头
                buffer.RemoveAt(0);
                return;
            }

            //拆包
            //无需检查数据帧的cmdtype和cmdid
            byte cmdType = buffer[2];
            byte cmdID = buffer[3];
            //根据数据帧里的长度参数，尝试提取数据内容
            ushort dataLength = (ushort)(buffer[4] * 256 + buffer[5]);

            //检查是否收到所有数据
            if (dataLength + 9 > buffer.Count)
                return;
            //检查数据帧尾
            byte[] trailer = new byte[2] { buffer[dataLength + 6], buffer[dataLength + 7] };
            // A bad trailer or a bad checksum is a false start too: its first byte is dropped, so
            // the search moves past this frame.
            if (0x0D != trailer[0] || 0x0A != trailer[1])
            {
                buffer.RemoveAt(0);
                return;
            }

            //检查校验位
            int checksum = TransHelper.CalcCheckSum(buffer, (ushort)(dataLength + 8));
            if (checksum != buffer[dataLength + 8])
            {
                buffer.RemoveAt(0);
                return;
            }

            //提取数据内容
            byte[] data = new byte[dataLength];
            Array.Copy(buffer.ToArray(), 6, data, 0, dataLength);

            //解析数据内容
            Monitor.Enter(dataLock);
            ParseData(cmdType, cmdID, data);
            Monitor.Exit(dataLock);

            //完成
            buffer.RemoveRange(0, dataLength + 9);

        }
        /// <summary>
        /// Reports the static status as it stands when this runs, not as it was when the caller
        /// built the progress object.
        /// </summary>
        private static void ReportStatus(IProgress<ProgressStatusStruct> progress)
        {
            progress.Report(status);
        }
        /* CMD TYPE 发送封装 */
        private enum CmdType : int
        {
            /// <summary>
            /// Values carried in frame byte 2; ParseData switches on them to pick a handler group.
            /// </summary>
            UCMD_DISP = 0x59,
            UCMD_MODE = 0xA0,
            UCMD_EFPI = 0xB0,
            UCMD_HDER = 0xB3,
            UCMD_IMG = 0xB5,
            UCMD_FW = 0xB9,
            UCMD_CHK = 0xC0,
            UCMD_PARAM = 0xD0,
            UCMD_UTRG = 0xE0,
            UCMD_REQ = 0xFA,
            UCMD_SYS = 0xE9,
        };

        /* REQ ID参数定义 */
        public enum RequestCmdID : int
        {
            /// <summary>
            /// Ids carried in frame byte 3 of UCMD_REQ frames, handled in ParseData's first group.
            /// </summary>
            REQ_NUNE = 0x00,
            REQ_RSTDONE = 0x01,
            REQ_CODEPOS = 0x02,
            REQ_CONSTATE = 0x03,
            REQ_VERINFO = 0x04,
            REQ_LOCKSTATE = 0x05,
            REQ_CMDSTATE = 0x06,
            REQ_LOG = 0x07,
            REQ_FWSTATE = 0x08,
            REQ_PROGRESS = 0x09,
        };
        /// <summary>
        /// WriterStatus values, taken from the low byte of a REQ_CODEPOS payload; a byte outside 0
        /// to 6 still casts and gives an unnamed value.
        /// </summary>
        public enum WriterWorkStatus : int
        {
            PowerUp = 0,
            InitDone = 1,
            UpdateReady = 2,
            WaitReset = 3,
            JumpApp = 4,
            Run = 5,
            Error = 6,
        };
        /// <summary>
        /// Ids under UCMD_MODE; ParseData acts only on MDCMD_PROGINFO_GET.
        /// </summary>
        private enum ModeCmdID : int
        {
            MDCMD_NONE = 0,
            MDCMD_PROGER_LOCK = 1,
            MDCMD_MENUCHAGE = 2,
            MDCMD_CUR_STATUS = 3,
            MDCMD_VER_INFO = 4,
            MDCMD_FWUPDATE_FLG = 5,
            MDCMD_FWUPDATE_STATE = 6,
            MDCMD_PROGER_RST = 7,
            MDCMD_LCD_DISPSET = 8,
            MDCMD_LOG_SWITCH = 9,
            MDCMD_IMAGE_CHECK = 10,
            MDCMD_PROGINFO_GET = 11,
            MDCMD_EFPI_BYPASS = 12,
            MDCMD_PROGER_PARAM_GET = 13,
            MDCMD_EFPI_CLKFRQ = 14,
            MDCMD_PARMS_SWITCH = 15,
        };
        /// <summary>
        /// Ids under UCMD_CHK; only CHKCMD_CHIP_CONN has a handler.
        /// </summary>
        private enum CheckCmdID : int
        {
            CHKCMD_NOCMD = 0x00,
            CHKCMD_CHIP_CONN = 0x01,
        };
        /// <summary>
        /// Ids under UCMD_EFPI; ParseData stores the payloads for EFPICMD_DROM_Read and
        /// EFPICMD_DIRECT and ignores the rest.
        /// </summary>
        public enum EFPICmd : int
        {
            EFPICMD_NONE = 0,
            EFPICMD_PROGINFO = 1,
            EFPICMD_PIOSET = 2,
            EFPICMD_IO_CHECK = 3,
            EFPICMD_GET_RDATA = 4,
            EFPICMD_ENTER_MODE = 5,
            EFPICMD_DIRECT = 6,
            EFPICMD_CHIPID = 7,
            EFPICMD_CHANGE_PORT = 8,
            EFPICMD_Dflash_DATA = 9,
            EFPICMD_IFX_CUSTDATA = 10,
            EFPICMD_CHIPERASE = 11,
            EFPICMD_PROM_AUTOPROG = 12,
            EFPICMD_PROM_EmptyChk = 13,
            EFPICMD_PROM_Erase = 14,
            EFPICMD_PROM_Read = 15,
            EFPICMD_PROM_Program = 16,
            EFPICMD_PROM_Verfiy = 17,
            EFPICMD_DROM_Erase = 18,
            EFPICMD_DROM_Read = 19,
            EFPICMD_DROM_Program = 20,
            EFPICMD_DROM_Verfiy = 21,
            EFPICMD_FROM_Erase = 22,
            EFPICMD_FROM_Read = 23,
            EFPICMD_FROM_Program = 24,
            EFPICMD_FROM_Verfiy = 25,
            EFPICMD_FROM_AUTO = 26,
        };


        /* PARAM_ID参数类型定义 */
        public enum ParameterCmdID : int
        {
            /// <summary>
            /// Ids under UCMD_PARAM; GETKEY, GETPIO and GETDROM payloads are handled, and SIGENCHK
            /// is accepted and ignored.
            /// </summary>
            PARAM_NOCMD = 0,
            PARAM_GETKEY = 1,
            PARAM_SAVEKEY = 2,
            PARAM_LOADKEY = 3,
            PARAM_GETPIO = 4,
            PARAM_GETDROM = 5,
            PARAM_SIGENCHK = 6,
        };

        /// <summary>
        /// Same names and values as WriterWorkStatus.
        /// </summary>
        public enum CodePos : int
        {
            PowerUp = 0,
            InitDone = 1,
            UpdateReady = 2,
            WaitReset = 3,
            JumpApp = 4,
            Run = 5,
            Error = 6,
        }
        private bool isConnected { get; set; }

        /// <summary>
        /// Runs on the device's connection events. ConnectedStatusUpdateUI is invoked directly, so
        /// it has to be assigned before the device reports a change. On connect, the four queries
        /// go out one after another on the thread that raised the event, and each waits for its
        /// reply or timeout before the next is sent.
        /// </summary>
        private void ConnectedStatusChanged(object sender, bool connected)
        {
            isConnected = connected;
            ConnectedStatusUpdateUI(null, connected);
            if (isConnected)
            {
                SendCmd("CheckWriterStatus");
                SendCmd("CheckUSBConnect");
                SendCmd("GetWriterParam");
                SendCmd("GetPIOParam");
            }
        }

        /* 所有上传数据结构体接收到后主机将所有上传的数据填入一个大的字符数字，其校验方式为：和取模256*/
        public void ReceiveData(byte[] data)
        {
            //将接收到的数据添加到缓冲 cachaBuffer 中
            Monitor.Enter(bufferLock);
            cacheBuffer.AddRange(data);
            // One read may hold several frames, or bytes before a frame: all are taken now.
            int count;
            // Example: a read holding two whole frames and half of a third removes the first
            // frame, then the second, and stops when a pass leaves the count unchanged, keeping
            // the half frame for the next read.
            do
            {
                count = cacheBuffer.Count;
                UnpackCacheBuffer(ref cacheBuffer);
            } while (cacheBuffer.Count != count);
            Monitor.Exit(bufferLock);
        }
        /// <summary>
        /// Serializes the part of each ParseData call that runs before its first await.
        /// </summary>
        private object dataLock = new object();
        /// <summary>
        /// Dispatches a checked frame by type and then by id; any pair without a case is ignored.
        /// Because the method is async void, none of its exceptions reach UnpackCacheBuffer.
        /// </summary>
        private async void ParseData(byte cmdType, byte cmdID, byte[] data)
        {
            switch (cmdType)
            {
                /* 全局响应数据包 */
                case (byte)CmdType.UCMD_REQ:
                    switch (cmdID)
                    {
                        case (byte)RequestCmdID.REQ_RSTDONE:
                            ResetDone = true;
                            break;

                        case (byte)RequestCmdID.REQ_CODEPOS:
                            // GetU32num reads the first four bytes little-endian, and the low byte
                            // picks the state: payload 05 00 00 00 gives Run. A payload under four
                            // bytes reads as 0, which is PowerUp.
                            WriterStatus = (WriterWorkStatus)(GetU32num(data, 0) & 0xff);
                            break;

                        case (byte)RequestCmdID.REQ_CONSTATE:
                            if (0x12345678 == GetU32num(data, 0))
                            {
                            }
                            break;

                        case (byte)RequestCmdID.REQ_VERINFO:
                            // Four little-endian 32-bit values at offsets 0, 4, 8 and 12; any
                            // value that does not fit in a short payload reads as 0.
                            FirmwareVersion = GetU32num(data, 0);
                            WriterFW.FirmwareVersion = GetU32num(data, 0);
                            FirmwareCheckSum = GetU32num(data, 4);
                            WriterFW.FirmwareCheckSum = GetU32num(data, 4);
                            BootVersion = GetU32num(data, 8);
                            WriterFW.BootVersion = GetU32num(data, 8);
                            BoardVersion = GetU32num(data, 12);
                            WriterFW.BoardVersion = GetU32num(data, 12);
                            break;

                        // Payload byte 0 is the result, and bytes 1 and 2 are the type and id of
                        // the command being answered; shorter payloads are ignored.
                        case (byte)RequestCmdID.REQ_CMDSTATE:
                            if (data.Length < 3)
                                break;
                            byte type = data[1];
                            byte id = data[2];
                            receiveData.CMDType = type;
                            receiveData.CMDID = id;
                            TransHelper.GetTimeCost(data, ref receiveData.TimeCost);
                            // A copy of its own: the next frame may change receiveData during the
                            // awaits below, which run outside the lock.
                            StructReceiveData reply = receiveData;
                            //委托进度条的更新函数
                            IProgress<ProgressStatusStruct> progress = new Progress<ProgressStatusStruct>(status =>
                            {
                                // The lambda's status is its own parameter, the reported copy.
                                // Progress posts the handler to the SynchronizationContext that
                                // was current when the Progress was created, or to the thread pool
                                // when there was none.
                                ReportLogUpdateUI(status.type, new object[] { status.description, status.progress });
                            });
                            //获取进度
                            double per = CMDSet.GetInstance().GetPercentByTag(CMDSet.GetInstance().GetCMD(type, id).Tag);
                            // A zero share from GetPercentByTag marks a command that is logged as
                            // a result rather than counted as progress.
                            if (0 != per)
                            {
                                //进度日志
                                progressStatus.progress += per;
                                // Example: a command worth 0.25 answered four times reports 0.25,
                                // 0.5, 0.75 and 1, and the fourth reply then resets the sum and
                                // the count.
                                progressStatus.count += 1;
                                // ReportLogUpdateUI receives the running sum as text, not this
                                // reply's own share.
                                status = new ProgressStatusStruct
                                {
                                    type = "progress",
                                    description = CMDSet.GetInstance().GetOperation(type, id),
                                    progress = (progressStatus.progress).ToString()
                                };
                                // The static status may be the next frame's by the time the task runs.
                                ProgressStatusStruct report = status;
                                // Task.Run only calls Report, which queues the handler, so the
                                // await does not wait for the UI to draw.
                                await Task.Run(() => progress.Report(report));
                                // The sum is cleared once it reaches 1, so the next series of
                                // progress commands starts from zero.
                                if (progressStatus.progress >= 1)
                                {
                                    progressStatus.progress = 0;
                                    progressStatus.count = 0;
                                }

                            }
                            else
                            {
                                //非进度指令日志
                                status = new ProgressStatusStruct
                                {
                                    type = "log",
                                    description = CMDSet.GetInstance().GetOperation(type, id),
                                    progress = (data[0] == 0x33 ? "成功" : "失败")
                                };
                                // A byte 0 of 0x33 is logged with the success text, and any other
                                // value with the failure text.
                                ProgressStatusStruct report = status;
                                await Task.Run(() => progress.Report(report));
                            }

                            // A finished reply goes to the request queue here. Only a 0x33 result
                            // is ever queued, so failed commands are never matched by the send
                            // loops and end in their timeout.
                            reply.Finish = data[0] == 0x33;
                            if (reply.Finish)
                                requestDataQueue.Append(reply);

                            break;
                        // The whole payload is decoded as UTF-8 and shown under type "writer". The
                        // checks below append fixed notes for firmware-update markers, and several
                        // of them can apply to one text.
                        case (byte)RequestCmdID.REQ_LOG:
                            
                            string str = ConvertByte2UTF8String(data, data.Length);
                            if (str.Contains("Pheader Image download done "))
                            {
                                str = str + "编程头固件下载完成 正在更新中...\r请勿断开USB或电源!\r\n";
                            }
                            if (str.Contains("烧录头 1"))
                            {
                                str = str + "编程头1固件已更新 正在更新编程头2...\r请勿断开USB或电源!\r\n";
                            }
                            if (str.Contains("烧录头 2"))
                            {
                                str = str + "编程头2固件已更新 正在更新编程头3...\r请勿断开USB或电源!\r\n";
                            }
                            if (str.Contains("烧录头 3"))
                            {
                                str = str + "编程头3固件已更新 正在更新编程头4...\r请勿断开USB或电源!\r\n";
                            }
                            if (str.Contains("烧录头 4"))
                            {
                                str = str + "编程头4固件已更新 所有编程头固件更新完成 请使用\r\n";
                            }
                            // The chip state follows whichever of these two markers was seen last
                            // in any log frame.
                            if (str.Contains("no chip found"))
                            {
                                Connected = false;
                            }
                            if (str.Contains(" entermode done :)"))
                            {
                                Connected = true;
                            }
                            // Applies only when the last marker said no chip was found; the
                            // message is then dropped instead of logged.
                            if (str.Contains("PROM not empty! :(") && !Connected)
                            {
                                // 如果芯片未连接，则不要显示提示
                                break;
                            }
                            // The handler ignores its argument and logs the captured str, so
                            // ReportStatus only serves to post it through the Progress context.
                            IProgress<ProgressStatusStruct> progressEvent = new Progress<ProgressStatusStruct>((ProgressStatusStruct status) =>
                            {
                                ReportLogUpdateUI("writer", str);
                            });
                            await Task.Run(() => ReportStatus(progressEvent));
                            break;
                        case (byte)RequestCmdID.REQ_FWSTATE:
                            break;

                        case (byte)RequestCmdID.REQ_PROGRESS:
                            break;
                        default:
                            break;

                    }

                    break;

               
                
                case (byte)CmdType.UCMD_MODE:
                    switch (cmdID)
                    {
                        case (byte)ModeCmdID.MDCMD_PROGINFO_GET:
                            bool WriterLogEnable = false;
                            bool WriterLCDProgressBarEnable = false;
                            uint EFPIClockFrequency = 0;
                            CheckOrUpdateWriterParam(data, ref WriterLogEnable, ref WriterLCDProgressBarEnable, ref EFPIClockFrequency);
                            break;

                        default:
                            break;
                    }
                    break;

                case (byte)CmdType.UCMD_EFPI:
                    switch (cmdID)
                    {
                        case (byte)EFPICmd.EFPICMD_DROM_Read:                     //19
                            // Each reply's payload is appended in arrival order; this class never
                            // clears DFlash.DFlashReadBack.
                            DFlash.DFlashReadBack.AddRange(data);
                            break;

                        case (byte)EFPICmd.EFPICMD_DIRECT:                        //6
                            // Appended in arrival order to IFX.ReadBack; recCnt then counts these
                            // replies since the last IFX send reset it.
                            IFX.ReadBack.AddRange(data);
                            recCnt++;
                            break;

                        default:
                            break;
                    }


                    break;


                case (byte)CmdType.UCMD_CHK:
                    switch (cmdID)
                    {

                        // The payload's pin states are compared with the configured ones by
                        // CheckWriterPinConfig.
                        case (byte)CheckCmdID.CHKCMD_CHIP_CONN:                    //1
                            //在线芯片参数读取校验：PIO引脚配置、引脚检测
                            if (CheckWriterPinConfig(data) == true)
                            {
                            }

                            break;


                        default:
                            break;
                    }
                    break;
                case (byte)CmdType.UCMD_PARAM:

                    switch (cmdID)
                    {
                        case (byte)ParameterCmdID.PARAM_GETKEY:
                            // Only the first 32 bytes are passed on; a shorter payload is ignored
                            // and no key is generated.
                            byte[] keyBuffer = new byte[32];
                            if (data.Length < keyBuffer.Length)
                                break;
                            Array.Copy(data, 0, keyBuffer, 0, keyBuffer.Length);
                            Encryption.GenerateProgrammerKey(keyBuffer);
                            break;
                        case (byte)ParameterCmdID.PARAM_GETPIO:                  //   4
                            WriterProgramIO.UnpackPIOData(data);
                            break;

                        case (byte)ParameterCmdID.PARAM_GETDROM:                 //   5
                            // CheckDROMParam accepts any payload of 16 or more bytes.
                            if (!CheckDROMParam(data))
                            { }
                            break;
                        case (byte)ParameterCmdID.PARAM_SIGENCHK:                //6
                            break;


                        default:

                            break;
                    }
                    break;
                default:
                    break;
            }

        }
        /// <summary>
        /// len is clamped to the array: asking for 100 bytes of a 40-byte array decodes 40.
        /// </summary>
        private static string ConvertByte2UTF8String(byte[] bb, int len)
        {
            string res = "";
            if (len > bb.Length) len = bb.Length;
            byte[] b = new byte[len];
            Array.Copy(bb, b, len);

            res = System.Text.Encoding.UTF8.GetString(b);
            return res;
        }
        /// <summary>
        /// Reads four bytes from idx as little-endian: the loop starts at the highest byte and
        /// shifts left at each step, so bytes 01 02 00 00 give 0x201, which is 513. If fewer than
        /// four bytes remain it returns 0, which cannot be told apart from a real zero.
        /// </summary>
        private static uint GetU32num(byte[] buf, int idx)
        {

            uint _Num = 0;
            if (idx + 4 > buf.Length) return 0;
            for (int i = 3; i >= 0; i--)
            {
                _Num <<= 8;
                _Num += buf[i + idx];
            }
            return _Num;
        }
        /* 发送数据到USB编程头 */
        public void SendCmd(object operate)
        {
            ConcurrentQueueHelper<StructReceiveData>.Clear();
            // The command's fields are packed in the order SendCmdTask unpacks them by index:
            // type, id, data, length, timeout. Both sides have to change together.
            CMD cmd = CMDSet.GetInstance().GetCMDByTag(operate);

            // The task has ended when this returns; a timeout reaches the log as a failure.
            var task = CreateSendCmdTask(new object[] { cmd.Type, cmd.ID, cmd.Data, cmd.DataLength, cmd.TimeOut });
            ReportTimeout(task);
        }
        /// <summary>
        /// Logs only a timed-out run: the task has to have completed, and its third element has to
        /// be text starting with the timeout prefix. Success text, and the all-null array from
        /// SendIFXCmdPackagesTask, log nothing here.
        /// </summary>
        private void ReportTimeout(Task<object[]> task)
        {
            if (task.Status == TaskStatus.RanToCompletion && task.Result[2] is string text && text.StartsWith("操作超时"))
                ReportLogUpdateUI("log", new object[] { task.Result[1], "失败 " + text });
        }
        /// <summary>
        /// The argument order has to match SendPackagesTask's reads: type, id, data, start, end,
        /// timeout, package length, offset.
        /// </summary>
        public void SendPackages(object operate)
        {
            CMDSet cmdSet = CMDSet.GetInstance();
            CMD cmd = cmdSet.GetCMDByTag(operate);
            var task = CreateSendPackagesTask(new object[] { cmd.Type, cmd.ID, cmd.Data, cmd.StartAddress, cmd.EndAddress, cmd.TimeOut, cmd.packageLength, cmd.Offset });
            ReportTimeout(task);
        }
        /// <summary>
        /// Takes the same arguments as SendPackages, but SendPackagesTask runs on a thread-pool
        /// thread while the caller blocks on its result.
        /// </summary>
        public void SendPackagesBlock(object operate)
        {
            CMDSet cmdSet = CMDSet.GetInstance();
            CMD cmd = cmdSet.GetCMDByTag(operate);
            var task = CreateSendPackagesBlockTask(new object[] { cmd.Type, cmd.ID, cmd.Data, cmd.StartAddress, cmd.EndAddress, cmd.TimeOut, cmd.packageLength, cmd.Offset });
            ReportTimeout(task);
        }
        /* 发送数据到USB编程头 */
        public void SendImagePackages(object operate)
        {
            // cmdidx and subidx go last, matching SendImageCtrlPackagesTask's reads at indexes 7
            // and 8.
            CMDSet cmdSet = CMDSet.GetInstance();
            CMD cmd = cmdSet.GetCMDByTag(operate);
            var task = CreateSendImagePackagesTask(new object[] { cmd.Type, cmd.ID, cmd.Data, cmd.StartAddress, cmd.EndAddress, cmd.TimeOut, cmd.packageLength, cmd.cmdidx, cmd.subidx });
            ReportTimeout(task);
        }
        #region IFX用于数据校验CUSTOMER DATA
        /* 发送数据到USB编程头 */
        public void SendIFXCmdPackages(object operate)
        {
            // ruid is passed at index 7; the task runs on the thread pool while the caller blocks
            // on its result.
            CMDSet cmdSet = CMDSet.GetInstance();
            CMD cmd = cmdSet.GetCMDByTag(operate);
            var task = CreateSendIFXCmdPackagesTask(new object[] { cmd.Type, cmd.ID, cmd.Data, cmd.StartAddress, cmd.EndAddress, cmd.TimeOut, cmd.packageLength, cmd.ruid });
            ReportTimeout(task);
        }
        /* 发送数据到USB编程头 */
        public void SendIFXCmdOnce(object operate)
        {
            // Sends one request and returns after about 60 ms; no reply is awaited and no timeout
            // is reported.
            CMDSet cmdSet = CMDSet.GetInstance();
            CMD cmd = cmdSet.GetCMDByTag(operate);
            CreateSendIFXCmdOnceTask(new object[] { cmd.Type, cmd.ID, cmd.Data, cmd.StartAddress, cmd.EndAddress, cmd.TimeOut, cmd.packageLength, cmd.ruid });
        }
        #endregion
        /// <summary>
        /// Task.Delay(0) returns a completed task, so the await does not yield: SendCmdTask runs on
        /// the caller's thread, and the returned task has already finished.
        /// </summary>
        private async Task<object[]> CreateSendCmdTask(object arg)
        {
            await Task.Delay(0);
            return SendCmdTask(arg);
        }
        /// <summary>
        /// As in CreateSendCmdTask, the work runs synchronously on the caller's thread.
        /// </summary>
        private async Task<object[]> CreateSendPackagesTask(object arg)
        {
            await Task.Delay(0);
            return SendPackagesTask(arg);
        }
        private async Task<object[]> CreateSendPackagesBlockTask(object arg)
        {
            await Task.Delay(0);
            // Task.Start queues the work on the default scheduler, and Result blocks the calling
            // thread until it ends, so the returned task is also complete.
            Task<object[]> task = new Task<object[]>(() => SendPackagesTask(arg));
            task.Start();
            var status = task.Result;
            return status;
        }
        private async Task<object[]> CreateSendImagePackagesTask(object arg)
        {
            await Task.Delay(0);
            return SendImageCtrlPackagesTask(arg);
        }
        /* 发送数据到USB编程头 */
        #region IFX用于数据校验CUSTOMER DATA
        private async Task<object[]> CreateSendIFXCmdPackagesTask(object arg)
        {
            await Task.Delay(0);
            Task<object[]> task = new Task<object[]>(() => SendIFXCmdPackagesTask(arg));
            task.Start();
            var status = task.Result;
            return status;
        }
        private  void CreateSendIFXCmdOnceTask(object arg)
        {
            SendIFXCmdOnceTask(arg);
        }
        #endregion
        /// <summary>
        /// Percentage step per package, computed as 100 / count + 1: seven packages give 15.
        /// </summary>
        private int increment = 0;
        /// <summary>
        /// Guards cacheBuffer across overlapping ReceiveData calls.
        /// </summary>
        private object bufferLock = new object();
        /* 发送数据到USB编程头 */
        private object[] SendCmdTask(object arg)
        {
            // The indexes follow SendCmd's packing: 0 type, 1 id, 2 data, 3 length, 4 timeout.
            object[] obj = arg as object[];
            byte cmdtype = (byte)obj[0];
            byte cmdid = (byte)obj[1];
            byte[] buffer = (byte[])obj[2];
            ushort length = (ushort)obj[3];
            UInt32 timeOut = (UInt32)obj[4];
            // The clock starts after the write returns, so the timeout covers only the wait for
            // the reply.
            usb.SendBytes(TXCmdPack(cmdtype, cmdid, buffer, length));
            watcher = new Stopwatch();
            watcher.Restart();
            //等待返回
            object[] errors = new object[3];
            StructReceiveData data = new StructReceiveData();
            // This is a busy poll with no sleep. A reply counts only when it is finished and its
            // type and id match the command just sent, and only then is it dequeued; a finished
            // reply to another command at the front is dropped.
            for (int i = 0; watcher.ElapsedMilliseconds < timeOut; ++i)
            {
                data = requestDataQueue.GetFirstOrDefault();
                data.Tag = CMDSet.GetInstance().GetOperation(cmdtype, cmdid);
                if (data.Finish && (cmdtype == data.CMDType && cmdid == data.CMDID))
                {
                    // Result shape shared with the package senders: [0] the reply's Finish flag,
                    // [1] the operation text, [2] a duration or a timeout message.
                    errors[0] = data.Finish;                  
                    errors[1] = data.Tag;
                    errors[2] = "耗时: "+TransHelper.GetTimeCostStr(data.TimeCost);
                    //移除当前
                    requestDataQueue.DequeueFirstOrDefault();
                    return errors;
                }
                // A finished reply to another command is stale: it is dropped, so the reply
                // behind it is seen.
                else if (data.Finish)
                    requestDataQueue.DequeueFirstOrDefault();
            }
            errors[0] = data.Finish;
            data.Tag = CMDSet.GetInstance().GetOperation(cmdtype, cmdid);
            errors[1] = data.Tag;
            // The elapsed time in seconds, as the package senders show it: 1500 ms is "1.500,000s".
            errors[2] = string.Format("操作超时: {0}", TransHelper.GetTimeCostString(watcher.ElapsedMilliseconds));
            return errors;

        }
      
        //合并发送数据
        private object[] SendPackagesTask(object arg)
        {
            // The indexes follow SendPackages' packing. obj[7] goes through Convert.ToInt32 and so
            // accepts any integral boxed type, while the direct casts need the exact boxed type.
            object[] obj = arg as object[];
            byte cmdtype = (byte)obj[0];
            byte cmdid = (byte)obj[1];
            byte[] buffer = (byte[])obj[2];
            int StartAddress = (int)obj[3];
            int EndAddress = (int)obj[4];
            UInt32 timeOut = (UInt32)obj[5];
            int PkgLength = (int)obj[6];
            int offset = Convert.ToInt32(obj[7]);

            // Ceiling division of the range by PkgLength: start 0, end 2500 and PkgLength 1024
            // give 3 packages of 1024, 1024 and 452 bytes. An empty range gives 0 packages and
            // reports success at once; a PkgLength of 0 throws DivideByZeroException.
            int _num = ((EndAddress - StartAddress) % PkgLength == 0 ? (EndAddress - StartAddress) / PkgLength : (EndAddress - StartAddress) / PkgLength + 1);
            increment = (_num == 0 ? 100 : (100 / _num) + 1);
            byte[] temp = buffer;
            int tempLength = 0;
            // Reused for every package: four address bytes, then up to PkgLength data bytes.
            byte[] lowbuffer = new byte[PkgLength + 4];
            int offsetCnt = 0;
            watcher = new Stopwatch();
            watcher.Restart();
            TotalTimeCostWatcher = new Stopwatch();
            TotalTimeCostWatcher.Restart();
            object[] errors = new object[3];
            StructReceiveData data = new StructReceiveData();

            int correct = 0;
            // Data is taken from buffer at offsetCnt, which starts at 0, so buffer holds the
            // range's bytes from its first one rather than bytes indexed by address.
            for (int l = StartAddress; l < EndAddress;)
            {
                if (l + PkgLength > EndAddress)
                    tempLength = EndAddress - l;
                else
                    tempLength = PkgLength;
                l += tempLength;
                // A 4-byte buffer sends no data: only the address is filled in, and the bytes
                // after it stay zero as allocated.
                if (4 != buffer.Length)
                    Array.Copy(temp, offsetCnt, lowbuffer, 4, tempLength);
                // The sent address is offsetCnt + offset in little-endian order: with an offset of
                // 0x8000, the second 1024-byte package carries 0x8400.
                lowbuffer[0] = (byte)((offsetCnt + offset) & 0xFF);
                lowbuffer[1] = (byte)((offsetCnt + offset) >> 8 & 0xFF);
                lowbuffer[2] = (byte)((offsetCnt + offset) >> 16 & 0xFF);
                lowbuffer[3] = (byte)((offsetCnt + offset) >> 24 & 0xFF);
                // The frame payload is the package length plus the four address bytes, 1028 for a
                // full 1024-byte package; TXCmdPack clips anything above 1088.
                usb.SendBytes(TXCmdPack(cmdtype, cmdid, lowbuffer, (ushort)(tempLength+4)));
                    // This 50 ms pause runs on the sending thread while the timeout clock is
                    // already running.
                    delay(50);
                offsetCnt += tempLength;

                //等待返回
                
                for (; watcher.ElapsedMilliseconds < timeOut;)
                {
                    // The wait is per package, because the clock restarts after each matched
                    // reply. Once a wait runs out the clock is not restarted, so the later
                    // packages are sent without waiting for replies.
                    data = requestDataQueue.GetFirstOrDefault();
                    data.Tag = CMDSet.GetInstance().GetOperation(cmdtype, cmdid);
                    if (data.Finish && (cmdtype == data.CMDType && cmdid == data.CMDID))
                    {
                        //当前包返回正确,更新进度,将当前包移除
                        correct++;
                        requestDataQueue.DequeueFirstOrDefault();
                        //重启超时计时器
                        watcher.Restart();
                        break;                        
                    }
                    else if (data.Finish)
                        requestDataQueue.DequeueFirstOrDefault();
                }
            }


            //检查是否所有包都返回正常
            if(correct == _num)
            {
                

                // Every package was answered; the text carries the total time from
                // TotalTimeCostWatcher.
                errors[0] = data.Finish;
                errors[1] = data.Tag;
                errors[2] = string.Format("耗时:{0}", TransHelper.GetTimeCostString(TotalTimeCostWatcher.ElapsedMilliseconds));
                return errors;
            }else if(correct < _num)
            {
                // Fewer matched replies than packages means at least one wait ran out, and the run
                // is reported as a timeout.
                errors[0] = data.Finish;
                data.Tag = CMDSet.GetInstance().GetOperation(cmdtype, cmdid);
                errors[1] = data.Tag;
                errors[2] = string.Format("操作超时:{0}",TransHelper.GetTimeCostString(TotalTimeCostWatcher.ElapsedMilliseconds));
                return errors;
            }
            errors[0] = data.Finish;
            data.Tag = CMDSet.GetInstance().GetOperation(cmdtype, cmdid);
            errors[1] = data.Tag;
            errors[2] = string.Format("操作超时:{0}", TransHelper.GetTimeCostString(TotalTimeCostWatcher.ElapsedMilliseconds));
            return errors;

        }
        private object[] SendImageCtrlPackagesTask(object arg)
        {
            object[] obj = arg as object[];
            byte cmdtype = (byte)obj[0];
            byte cmdid = (byte)obj[1];
            byte[] buffer = (byte[])obj[2];
            int StartAddress = (int)obj[3];
            int EndAddress = (int)obj[4];
            UInt32 timeOut = (UInt32)obj[5];
            int PkgLength = (int)obj[6];
            byte cmdidx= (byte)obj[7];
            byte subidx = (byte)obj[8];

            int _num = ((EndAddress - StartAddress) % PkgLength == 0 ? (EndAddress - StartAddress) / PkgLength : (EndAddress - StartAddress) / PkgLength + 1);
            increment = (_num == 0 ? 100 : (100 / _num) + 1);
            byte[] temp = buffer;
            int tempLength = 0;
            // Each package carries six header bytes, then the data: cmdidx, subidx, a 16-bit
            // little-endian offset and a 16-bit little-endian length.
            byte[] lowbuffer = new byte[PkgLength + 6];
            int offsetCnt = 0;
            watcher = new Stopwatch();
            watcher.Restart();
            // A local with the same name as the field, so this run's total leaves
            // TotalTimeCostWatcher untouched.
            Stopwatch TotalTimeCostWatcher = new Stopwatch();
            TotalTimeCostWatcher.Restart();
            object[] errors = new object[3];
            StructReceiveData data = new StructReceiveData();

            int correct = 0;
            for (int l = StartAddress; l < EndAddress;)
            {
                if (l + PkgLength > EndAddress)
                    tempLength = EndAddress - l;
                else
                    tempLength = PkgLength;
                l += tempLength;
                // Data is always copied, so buffer has to hold every byte of the range from index
                // 0; unlike SendPackagesTask, there is no pause after sending.
                Array.Copy(temp, offsetCnt, lowbuffer, 6, tempLength);
                lowbuffer[0] = cmdidx;
                lowbuffer[1] = subidx;
                // Only the low 16 bits of offsetCnt are sent: an offset of 70000 goes out as 4464.
                lowbuffer[2] = (byte)(offsetCnt & 0xFF);
                lowbuffer[3] = (byte)(offsetCnt >> 8 & 0xFF);
                lowbuffer[4] = (byte)((tempLength)& 0xFF);
                lowbuffer[5] = (byte)(tempLength>>8 & 0xFF);
                usb.SendBytes(TXCmdPack(cmdtype, cmdid, lowbuffer, (ushort)(tempLength + 6)));
                offsetCnt += tempLength;
                //等待返回

                for (; watcher.ElapsedMilliseconds < timeOut;)
                {
                    data = requestDataQueue.GetFirstOrDefault();
                    data.Tag = CMDSet.GetInstance().GetOperation(cmdtype, cmdid);
                    if (data.Finish && (cmdtype == data.CMDType && cmdid == data.CMDID))
                    {
                        //当前包返回正确,更新进度,将当前包移除
                        correct++;
                        requestDataQueue.DequeueFirstOrDefault();
                        //重启超时计时器
                        watcher.Restart();
                        break;
                    }
                    else if (data.Finish)
                        requestDataQueue.DequeueFirstOrDefault();
                }
            }


            //检查是否所有包都返回正常
            if (correct == _num)
            {


                errors[0] = data.Finish;
                errors[1] = data.Tag;
                errors[2] = string.Format("耗时:{0}", TransHelper.GetTimeCostString(TotalTimeCostWatcher.ElapsedMilliseconds));
                return errors;
            }
            else if (correct < _num)
            {
                errors[0] = data.Finish;
                 data.Tag = CMDSet.GetInstance().GetOperation(cmdtype, cmdid);
                errors[1] = data.Tag;
                errors[2] = string.Format("操作超时:{0}", TransHelper.GetTimeCostString(TotalTimeCostWatcher.ElapsedMilliseconds));
                return errors;
            }
            errors[0] = data.Finish;
            data.Tag = CMDSet.GetInstance().GetOperation(cmdtype, cmdid);
            errors[1] = data.Tag;
            errors[2] = string.Format("操作超时:{0}", TransHelper.GetTimeCostString(TotalTimeCostWatcher.ElapsedMilliseconds));
            return errors;

        }
        #region IFX 用于数据校验CUSTOMER DATA
        //合并发送数据
        private object[] SendIFXCmdPackagesTask(object arg)
        {
            object[] obj = arg as object[];
            byte cmdtype = (byte)obj[0];
            byte cmdid = (byte)obj[1];
            byte[] buffer = (byte[])obj[2];
            int StartAddress = (int)obj[3];
            int EndAddress = (int)obj[4];
            UInt32 timeOut = (UInt32)obj[5];
            int PkgLength = (int)obj[6];
            byte ruid = (byte)obj[7];

            // Package count: a range shorter than PkgLength counts as 1, and any other range as
            // the quotient plus 1, so 256 bytes with a PkgLength of 16 give 17.
            int _num = ((EndAddress - StartAddress) / PkgLength == 0 ? 1 : (EndAddress - StartAddress) / PkgLength + 1);
            increment = (_num == 0 ? 100 : (100 / _num) + 1);
            int tempLength = 0;
            int offsetCnt = 0;
            // Cleared before the first request, so recCnt counts only this run's EFPICMD_DIRECT
            // replies.
            recCnt = 0;
            watcher = new Stopwatch();
            watcher.Restart();
            object[] errors = new object[3];
            
            StructReceiveData data = new StructReceiveData();

           
            int correct = 0;
            for (int l = StartAddress; l < EndAddress;)
            {
                
                // Each request covers PkgLength * 4 bytes: start 0x1000, end 0x1100 and PkgLength
                // 16 give four requests of 64 bytes, at 0x1000, 0x1040, 0x1080 and 0x10C0.
                if (l + PkgLength*4 > EndAddress)
                    tempLength = EndAddress - l;
                else
                    tempLength = PkgLength*4;
                l += tempLength;
                // A twelve-byte request: 1, ruid, two zero bytes, the 32-bit little-endian
                // address, then the 32-bit little-endian byte count; no data from buffer is sent.
                byte[] lowbuffer = new byte[12];
                lowbuffer[0] = 1;
                lowbuffer[1] = ruid;
                lowbuffer[2] = 0;
                lowbuffer[3] = 0;
                lowbuffer[4] = (byte)((StartAddress+offsetCnt) & 0xFF);
                lowbuffer[5] = (byte)((StartAddress + offsetCnt) >>8 & 0xFF);
                lowbuffer[6] = (byte)((StartAddress + offsetCnt) >> 16 & 0xFF);
                lowbuffer[7] = (byte)((StartAddress + offsetCnt) >> 24 & 0xFF);
                lowbuffer[8] = (byte)((tempLength) & 0xFF);
                lowbuffer[9] = (byte)((tempLength) >> 8 & 0xFF);
                lowbuffer[10] = (byte)((tempLength) >> 16 & 0xFF);
                lowbuffer[11] = (byte)((tempLength) >> 24 & 0xFF);

                // A failed write is swallowed and the wait below still runs, ending in its timeout
                // unless a matching reply is already queued.
                try
                {
                    usb.SendBytes(TXCmdPack(cmdtype, cmdid, lowbuffer, 12));
                    delay(60);
                }
                catch (Exception)
                {

                }
                offsetCnt += tempLength;

                //等待返回
                for (; watcher.ElapsedMilliseconds < timeOut;)
                    {
                    data = requestDataQueue.GetFirstOrDefault();
                    data.Tag = CMDSet.GetInstance().GetOperation(cmdtype, cmdid);
                    if (data.Finish && (cmdtype == data.CMDType && cmdid == data.CMDID))
                    {
                        
                        //当前包返回正确,更新进度,将当前包移除
                        correct++;
                        requestDataQueue.DequeueFirstOrDefault();
                        //重启超时计时器
                        watcher.Restart();
                        break;
                    }
                    else if (data.Finish)
                        requestDataQueue.DequeueFirstOrDefault();
                }
            }
            // This method writes nothing into errors, so the returned array holds three nulls and
            // ReportTimeout logs nothing for it.
            return errors;

        }
        /// <summary>
        /// Sends one request for PkgLength bytes at StartAddress. It uses the twelve-byte layout of
        /// SendIFXCmdPackagesTask, without the ×4 and without waiting for a reply. recCnt is reset
        /// first, so replies can be counted afterwards.
        /// </summary>
        private void SendIFXCmdOnceTask(object arg)
        {
            object[] obj = arg as object[];
            byte cmdtype = (byte)obj[0];
            byte cmdid = (byte)obj[1];
            byte[] buffer = (byte[])obj[2];
            int StartAddress = (int)obj[3];
            int EndAddress = (int)obj[4];
            UInt32 timeOut = (UInt32)obj[5];
            int PkgLength = (int)obj[6];
            byte ruid = (byte)obj[7];


            int tempLength = 0;
            int offsetCnt = 0;

            recCnt = 0;
            watcher = new Stopwatch();
            watcher.Restart();

            tempLength = PkgLength;
            byte[] lowbuffer = new byte[12];
            lowbuffer[0] = 1;
            lowbuffer[1] = ruid;
            lowbuffer[2] = 0;
            lowbuffer[3] = 0;
            lowbuffer[4] = (byte)((StartAddress + offsetCnt) & 0xFF);
            lowbuffer[5] = (byte)((StartAddress + offsetCnt) >>8 & 0xFF);
            lowbuffer[6] = (byte)((StartAddress + offsetCnt) >> 16 & 0xFF);
            lowbuffer[7] = (byte)((StartAddress + offsetCnt) >> 24 & 0xFF);
            lowbuffer[8] = (byte)((tempLength) & 0xFF);
            lowbuffer[9] = (byte)((tempLength) >> 8 & 0xFF);
            lowbuffer[10] = (byte)((tempLength) >> 16 & 0xFF);
            lowbuffer[11] = (byte)((tempLength) >> 24 & 0xFF);

            try
            {
                usb.SendBytes(TXCmdPack(cmdtype, cmdid, lowbuffer, 12));

                 delay(60);
            }
            catch (Exception)
            {

            }
        }
        #endregion
        /// <summary>
        /// Sleeps in 10 ms steps, pumping this thread's dispatcher before each step, until time_ms
        /// has passed by the wall clock: delay(50) returns after 50 to about 60 ms. A value of zero
        /// or less still pumps once and sleeps 10 ms.
        /// </summary>
        private void delay(int time_ms)
        {
            DateTime current = DateTime.Now;
            while (true)
            {
                DoEvents();
                System.Threading.Thread.Sleep(10);
                TimeSpan _span = DateTime.Now - current;
                if (_span.TotalMilliseconds >= time_ms) break;

            }

        }
        /// <summary>
        /// Runs the calling thread's dispatcher until the work queued ahead of ExitFrame, at
        /// Background or higher priority, has run; PushFrame returns once ExitFrame clears
        /// Continue. On a thread without a dispatcher, CurrentDispatcher creates one, so only that
        /// thread's own queue is pumped.
        /// </summary>
        [System.Security.Permissions.SecurityPermission(System.Security.Permissions.SecurityAction.Demand, Flags = System.Security.Permissions.SecurityPermissionFlag.UnmanagedCode)]
        static void DoEvents()
        {
            DispatcherFrame frame = new DispatcherFrame();
            Dispatcher.CurrentDispatcher.BeginInvoke(DispatcherPriority.Background, new DispatcherOperationCallback(ExitFrame), frame);
            Dispatcher.PushFrame(frame);
        }

        /// <summary>
        /// Ends the PushFrame loop in DoEvents; the return value is ignored.
        /// </summary>
        static object ExitFrame(object f)
        {
            ((DispatcherFrame)f).Continue = false;

            return null;
        }
        /// <summary>
        /// Returns false for null or a payload under 16 bytes and true otherwise. At most the first
        /// 20 bytes are converted, and the first four values are read as chipident, flashsize,
        /// flashblockptr and flashblockcnt.
        /// </summary>
        public bool CheckDROMParam(byte[] data)
        {
            if (data == null || data.Length < 16)
                return false;

            int[] a = TransHelper.ByteArrayToIntArray(data.Take(20).ToArray());
            int i = 0;
            int chipident = a[i++];
            int flashsize = a[i++];
            int flashblockptr = a[i++];
            int flashblockcnt = a[i++];

            return true;
        }
        #region PIO区读取和写入

        /// <summary>
        /// Builds the expected 32-byte pin table from the stored PIO config. Bit 1 of the port mode
        /// fills entries 1 to 8 from the bits of config byte 8, lowest bit first. Bit 0 sets entry
        /// 0 to 1 and copies config bytes 0 to 4 into entries 9 to 13. Entries not set stay 0.
        /// </summary>
        public byte[] GetWriterPinConfig()
        {
            byte[] _DIP1buffer = new byte[32];
            byte portmode = WriterProgramIO.GetPortMode();
            byte[] portbuffer = new byte[WriterProgramIO.GetPIOConfig().Length];
            for (int i = 0; i < WriterProgramIO.GetPIOConfig().Length; i++)
            {
                portbuffer[i] = WriterProgramIO.GetPIOConfig()[i];
            }
            byte[] ret = new byte[portbuffer.Length];
            for (int i = 0; i < portbuffer.Length; i++)
            {
                ret[i] = portbuffer[i];
            }
            // When this bit is set, the config needs at least nine bytes.
            if ((byte)(portmode & 0x02) == 2)
            {
                // Example: a config byte 8 of 0x05 sets entries 1 and 3 to 1 and leaves entries 2
                // and 4 to 8 at 0.
                byte pio = (byte)(ret[8] & (0xff));
                for (int i = 0; i < 8; i++)
                {
                    if ((pio & (0x01)) != 0)
                    {
                        _DIP1buffer[1 + i] = 1;
                    }
                    else
                    {
                        _DIP1buffer[1 + i] = 0;
                    }
                    pio >>= 1; //线序
                }

            }
            if ((byte)(portmode & 0x01) == 1)
            {
                // DIP动态设定情况下，使用拨码值去匹配
                _DIP1buffer[0] = 1; //物理DIP1拨码开关
                for (int i = 0; i < 5; i++)
                {
                    _DIP1buffer[9 + i] = ret[i]; //物理通道值
                }
            }

            return _DIP1buffer;
        }
        #endregion
        /// <summary>
        /// readback[0]:dip模式-反馈dip模式状态
        /// readback[1]-readback[17]:9个pio通道的状态
        /// </summary>
        /// <param name="readBack"></param>
        /// <returns></returns>
        public bool CheckWriterPinConfig(byte[] readBack)
        {
            // Needs 17 bytes because channel i is read at readBack[2 * i], up to index 16; the odd
            // bytes are not compared.
            if (readBack == null || readBack.Length < 17)
                return false;
            byte[] _cfgbuffer = GetWriterPinConfig();


            bool error = false;
            string str = "";
            string str1 = "";
            string str2 = "portname \t set \t status vdd sda gnd scl rst\n";
            int y = 0;
            // Channel 0 is compared with the table's entry 0, the DIP flag, and channels 1 to 8
            // with entries 1 to 8. The values have to be equal, so a read-back of 2 against a
            // configured 1 counts as a mismatch.
            for (int i = 0; i < 9; i++)
            {
                y = 2 * i;

                if (readBack[y] != 0)
                    str1 = ("OK\t");
                else
                    str1 = ("Fail\t");

                if (_cfgbuffer[i] != 0)
                    str = ("ON\t");
                else
                    str = ("OFF\t");

                //index比较相等才视为成功
                if (readBack[y] != _cfgbuffer[i])
                {
                    error = true;
                }
                if (i == 0)
                {
                    str2 += "ZIF   \t" + str + str1 + "\n";
                }
                else
                {
                    str2 += "OxPIO" + i + "\t" + str + str1 + "\n";
                }
            }
           
            if (error)
            {
                str2 += "芯片实际连接与配置不符\n";
            }

            // True only when all nine channels matched.
            return !error;
        }

        //读回并检查编程器配置
        public bool CheckOrUpdateWriterParam(byte[] data, ref bool WriterLogEnable, ref bool WriterLCDProgressBar, ref uint EFPIClockFrequency)
        {
            // Byte 0 sets both flags, and the frequency comes from bytes 4 to 7 through
            // CombineWordFrom4byte. Any exception, such as an empty array at data[0], returns
            // false, and flags assigned before it keep their new values.
            try
            {
                WriterLogEnable = data[0] != 0;
                WriterLCDProgressBar = data[0] != 0;
                EFPIClockFrequency = TransHelper.CombineWordFrom4byte(data, 4, true);
            }
            catch (Exception)
            {
                return false;
            }
            return true;
        }
        /* 将要发送的数据按照通讯协议格式拼接成完整的USB写数据 */
        private static byte[] TXCmdPack(byte cmdtype, byte cmdid, byte[] Dbuf, ushort datalen)
        {
            // Frame layout: 0xFD 0xEE, type, id, a big-endian 16-bit payload length, the payload,
            // 0x0D 0x0A, then a checksum over all bytes before it. An empty command of type 0xA0
            // and id 3 is nine bytes: FD EE A0 03 00 00 0D 0A and the checksum. Dbuf has to hold
            // at least datalen bytes.
            ushort length = 1088;
            byte[] buf = new byte[datalen + 9];
            if (datalen > length)
                datalen = length;
            //包头
            buf[0] = 0xFD;
            buf[1] = 0xEE;
            //cmdtype
            buf[2] = cmdtype;
            //cmdid
            buf[3] = cmdid;
            //数据长度
            buf[4] = (byte)(datalen >> 8 & 0xFF);
            // Big-endian here, while the offsets and lengths inside package payloads are
            // little-endian.
            buf[5] = (byte)(datalen & 0xFF);
            //数据内容
            for (int i = 0; i < datalen; ++i)
            { buf[i + 6] = Dbuf[i]; }
            //包尾
            buf[datalen + 6] = 0x0D;
            buf[datalen + 7] = 0x0A;
            //校验
            buf[datalen + 8] = TransHelper.CalcCheckSum(buf.ToList(), (ushort)(datalen + 8));

            return buf;
        }
        /// <summary>
        /// Signature of ConnectedStatusUpdateUI; ConnectedStatusChanged passes null as the sender.
        /// </summary>
        public delegate void DelegateConnectedStatus(object sender, bool isConnect);
        /// <summary>
        /// A struct, so assigning it copies every field, which is how ParseData takes a separate
        /// reply; the copies share the same TimeCost array reference.
        /// </summary>
        private struct StructReceiveData { public bool Finish; public byte CMDType, CMDID; public double progress; public string Tag; public string Log; public uint[] TimeCost; };
        /// <summary>
        /// A class, so ParseData updates the single shared instance held in progressStatus.
        /// </summary>
        private class ProgressStatus { public byte preCmdType, preCmdID, curCmdType, curCmdID; public double progress; public int count; };
        private struct VersionInfo
        {
            WriterWorkStatus status;
            UInt32 FirmwareVersion;
            UInt32 FirmwareCheckSum;
            UInt32 BootVersion;
            UInt32 BoardVersion;
        }
        /// <summary>
        /// Sequential with Pack = 1, so the fields have no padding and the structure is 392 bytes:
        /// proginfoEn at 0, dummy at 2, autoprogitem at 4, hexinfo at 8, EFPIinfo at 136,
        /// Verifyinfo at 200, hexFilename at 264 and custinfo at 328. The buffer builders above
        /// depend on these offsets.
        /// </summary>
        [Serializable]
        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        public struct PROG_CONFIG_TYP
        {
            public ushort proginfoEn;
            public ushort dummy;
            public uint autoprogitem;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 32, ArraySubType = UnmanagedType.U4)]
            public uint[] hexinfo;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 64)]
            public byte[] EFPIinfo;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 16, ArraySubType = UnmanagedType.U4)]
            public uint[] Verifyinfo;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 64)]
            public byte[] hexFilename;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 64)]
            public byte[] custinfo;
        }
        /* 自定义UI进度条返回的status结构体*/
        private struct ProgressStatusStruct
        {
            /// <summary>
            /// Either "progress" or "log", passed as ReportLogUpdateUI's type argument.
            /// </summary>
            public string type;
            public string description;
            /// <summary>
            /// The running progress sum as text for "progress", or the result text for "log".
            /// </summary>
            public string progress;
        }
    }
}
