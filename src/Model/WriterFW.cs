/*
 * Stores firmware version, checksum, board and boot details and the image to upload in static
 * properties, so every caller reads and writes one shared set of values.
 */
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
    /// Writer  -  固件升级信息
    /// </summary>
    class WriterFW
    {
        private static WriterFW instance = null;

        /// <summary>
        /// Creates the instance lazily on first call; the instance carries no state, since all
        /// properties are static.
        /// </summary>
        public static WriterFW GetInstance()
        {
            if (instance == null)
            {
                instance = new WriterFW();
            }
            return instance;
        }

        public static uint FirmwareVersion { set; get; }
        public static uint FirmwareCheckSum { set; get; }
        public static uint BootVersion { set; get; }
        public static uint BoardVersion { set; get; }
        public static uint FirmwareVersionToUpdate { set; get; }

        /* Firware Upgrade start address define */
        public static uint StartAddress { set; get; }
        public static uint EndAddress { set; get; }
        public static uint CheckSum { set; get; }
        public static byte[] BinBytes { set; get; }
    }
}
