/*
 * Keeps the programming-port configuration in static state: five pin indices, the port mode and
 * eight sub-board port flags. GetPortMode and GetPIOConfig encode this state into bytes to send
 * out, and UnpackPIOData decodes a received byte array back into the same fields and pushes
 * display rows through the ProgramIOUpdateUI callback. That callback must be assigned before
 * UnpackPIOData runs, or invoking the null delegate throws.
 */
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using System.Runtime.Remoting.Activation;
using System.Runtime.Remoting.Messaging;
using System.Runtime.Remoting.Lifetime;
using System.Runtime.Remoting.Channels;
using System.Runtime.Remoting.Proxies;
using System.Runtime.Remoting;
using System.Windows;
using System.Windows.Controls;

namespace PRIROLOR.Model
{
    /// <summary>
    /// Writer  -  编程口参数配置
    /// </summary>
    class WriterProgramIO
    {
        private static WriterProgramIO instance = null;
        /// <summary>
        /// Model Singleton
        /// </summary>
        /// <returns>singleton Object</returns>
        public static WriterProgramIO GetInstance()
        {
            if (instance == null)
            {
                instance = new WriterProgramIO();
            }
            return instance;
        }

        private WriterProgramIO()
        {
        }
        #region 回调方法

        /// <summary>
        /// Each inner array is a pair of a pin label and its one-based pin number as a string.
        /// </summary>
        public delegate void DelegateProgramIOUpdateUI(object[][] sender);
        public static DelegateProgramIOUpdateUI ProgramIOUpdateUI;//编程口相关参数
        #endregion
        #region 界面数据暂存     
        public enum EnumPortMode
        {
            carrier = 1,//载板
            Multi = 2,//子板
            Both = 3,//载板+子板
        }
        public struct StructProgramIOIndex
        {
            public UInt32 VDD;
            public UInt32 SWD;
            public UInt32 GND;
            public UInt32 SCLK;
            public UInt32 RST;
        }
        /// <summary>
        /// These defaults apply until UnpackPIOData overwrites them with received values.
        /// </summary>
        public static StructProgramIOIndex pioIndex = new StructProgramIOIndex { VDD = 0, SWD = 1, GND = 2, SCLK = 26, RST = 27 };
        public static EnumPortMode PortMode = EnumPortMode.carrier;
        public static List<bool> MultiSplitPort { set; get; }
        public static int UpChannelIndex { set; get; } = 0;
        /// <summary>
        /// Both and carrier both encode as 1. Multi sets bits 0-1 to 2 and puts a one-based
        /// sub-board index in the higher bits. For example, if flag 2 is the first set,
        /// UpChannelIndex becomes 3 and the byte is 2 | (3 &lt;&lt; 2) = 14.
        /// </summary>
        public static byte GetPortMode()
        {
            byte _portMode;
            if (PortMode == EnumPortMode.Both)
            {
                _portMode = (byte)EnumPortMode.carrier;// 载板切换
                return _portMode;
            }
            else if (PortMode == EnumPortMode.carrier)
            {
                _portMode = (byte)EnumPortMode.carrier;// 载板切换
                return _portMode;
            }
            else if (PortMode == EnumPortMode.Multi)
            {
                // MultiSplitPort must be non-null in Multi mode; if no flag is set, UpChannelIndex
                // keeps its previous value, initially 0, giving 2.
                for (int i = 0; i < MultiSplitPort.Count; i++)
                {
                    if (MultiSplitPort[i] == true)
                    {
                        UpChannelIndex = i + 1;
                        break;
                    }
                }
                _portMode = (byte)((byte)PortMode | ((byte)UpChannelIndex << 2));
                return _portMode;
            }
            else return (byte)PortMode;
        }
        /// <summary>
        /// Builds a 9-byte block: bytes 0-4 are the pin indices, bytes 5-7 stay zero and byte 8 is
        /// the sub-board port bitmask. Convert.ToByte throws OverflowException for an index above
        /// 255.
        /// </summary>
        public static byte[] GetPIOConfig()
        {
            byte[] _p0 = new byte[9];
            _p0[0] = Convert.ToByte(pioIndex.VDD);
            _p0[1] = Convert.ToByte(pioIndex.SWD);
            _p0[2] = Convert.ToByte(pioIndex.GND);
            _p0[3] = Convert.ToByte(pioIndex.SCLK);
            _p0[4] = Convert.ToByte(pioIndex.RST);

            if (MultiSplitPort == null)
                return _p0;

            int _sp = 0;//子板端口数
            // Requires at least eight flags; flag i sets bit i, so flags 0 and 3 give 1 + 8 = 9.
            for (int i = 0; i < 8; i++)
            {
                _sp += (MultiSplitPort[i] == true) ? (1 << i) : 0;
            }
            _p0[8] = (byte)_sp;
            return _p0;
        }
        public static byte VDDSource { set; get; } //0:VDD5V 1:VDD3V

        /// <summary>
        /// data must hold at least 21 bytes, because index 20 is read.
        /// </summary>
        public static void UnpackPIOData(byte[] data)
        {
            //data[6]...[19]参数配置; data[20],子板端口信息
            PortMode = (EnumPortMode)data[0];
            pioIndex.VDD = data[1];
            pioIndex.SWD = data[2];
            pioIndex.GND = data[3];
            pioIndex.SCLK = data[4];
            pioIndex.RST = data[5];
            object[][] _sender = new object[5][];
            for (int i = 0; i < 5; i++)
            {
                _sender[i] = new object[2];
            }
            _sender[0][0] = "VDD"; _sender[1][0] = "SWD"; _sender[2][0] = "GND"; _sender[3][0] = "SWC"; _sender[4][0] = "RST";
            // Pin indices are zero-based internally but shown one-based, so index 0 displays as
            // "1".
            _sender[0][1] = (pioIndex.VDD + 1).ToString(); _sender[1][1] = (pioIndex.SWD + 1).ToString(); _sender[2][1] = (pioIndex.GND + 1).ToString();
            _sender[3][1] = (pioIndex.SCLK + 1).ToString(); _sender[4][1] = (pioIndex.RST + 1).ToString();

            byte _upd = data[20];
            // The list is replaced rather than updated, so all eight flags come only from
            // data[20].
            MultiSplitPort = new List<bool>();//更新子板端口信息
            for (int i = 0; i < 8; i++)
            {
                // A bit is set when masking keeps it, so 0x05 yields true, false, true and then
                // five false flags.
                MultiSplitPort.Add((byte)Math.Pow(2, i) == (_upd & (byte)Math.Pow(2, i)));
            }
            ProgramIOUpdateUI(_sender);
        }
        #endregion
    }
}
