using Microsoft.Win32;
using Newtonsoft.Json;
using System;
using System.Globalization;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using PRIROLOR.Model;
using PRIROLOR.Util;


namespace PRIROLOR
{
    /// <summary>
    /// PreferenceWindow.xaml 的交互逻辑
    /// </summary>
    public partial class PreferenceWindow : Window
    {
        public PreferenceWindow()
        {
            InitializeComponent();
        }


        private void SelectWriterFW(object sender, TextChangedEventArgs e)
        {
            TextBox txb = (TextBox)sender;
            string error = string.Empty;
            string filepath = txb.Text;
            
            // This runs on every text change, so it stays silent until the box names an existing
            // file with a lowercase .hex extension and a hex version in its name.
            if(!File.Exists(filepath))
            {
                return;
            }
            if (Path.GetExtension(filepath) != ".hex")
            {
                return;
            }
            string strFirmwareName = Path.GetFileNameWithoutExtension(filepath);
            // The file name minus "app" is read as a hex version, so app1A3.hex gives 0x1A3 = 419.
            // An equal or older version asks first, and No leaves the stored firmware unchanged.
            uint version;
            if (!uint.TryParse(strFirmwareName.Replace("app", ""), NumberStyles.HexNumber, null, out version))
                return;
            if (WriterFW.FirmwareVersion >= version)
            {

                var result = MessageBox.Show("所选固件低于烧录器当前版本,是否强制更新？\n",
                                             "是否强制更新固件？\n",
                                             MessageBoxButton.YesNo);
                if (result == MessageBoxResult.No)
                {
                    return;
                }
            }
            // Reached only for a newer version or a confirmed overwrite.
            WriterFW.FirmwareVersionToUpdate = version;
            string str = string.Empty;
            FileIO.ReadFileContent(filepath, ref str);
            int maxSize = 131072;

            uint paddingValue = uint.MaxValue;
            byte[] binbytes = null;
            uint dataStartAddress = 0;
            uint dataEndAddress = 0;
            uint checkSum = 0;
            uint eip = 0;
            int errcode = 0;
            
            if (!TransHelper.IHexStrToBins(str, maxSize, paddingValue, ref binbytes,
                ref dataStartAddress, ref dataEndAddress, ref eip, ref checkSum,ref errcode,ref error))
            {
                MessageBox.Show("固件文件格式有误\n" + error);
                return;
            }

            // The parsed image, its address range and its checksum replace the stored firmware
            // values only here, after a successful parse.
            WriterFW.StartAddress = dataStartAddress;
            WriterFW.EndAddress = dataEndAddress;
            WriterFW.CheckSum = checkSum;
            WriterFW.BinBytes = binbytes;
        }

        private void CloseWindows(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        
    }
}
