using Microsoft.Win32;
using PRIROLOR.Model;
using PRIROLOR.Windows;
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Interop;

namespace PRIROLOR
{
    /// <summary>
    /// MainWindow.xaml 的交互逻辑
    /// </summary>
    public partial class MainWindow : Window
    {
        public MainWindow()
        {
            InitializeComponent();
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // The writer's callbacks may be raised off the UI thread, so every one that touches a
            // control goes through Dispatcher.BeginInvoke.
            Writer writer = CMDSet.Start();
            writer.ConnectedStatusUpdateUI = (s, connected) => Dispatcher.BeginInvoke(new Action(() => ConnectedTbk.Text = connected ? "烧录器已连接" : "烧录器未连接"));
            writer.ReportLogUpdateUI = ReportLog;
            writer.ReportProgressUpdateUI = ReportProgress;
            // Both progress callbacks set the bar to the value as given. Only "progress" log
            // entries are scaled, in ReportLog.
            writer.ReportProgressUpdateUIBar = ReportProgress;
            // Each pin is logged as its first and second elements, e.g. "VDD:6", with two spaces
            // between pins.
            WriterProgramIO.ProgramIOUpdateUI = pins => ReportLog("pio", string.Join("  ", pins.Select(x => x[0] + ":" + x[1])));

            SeriesCbx.ItemsSource = ConfigResource.GetSeries().Values;
            // The writer is looked for now and on every device change.
            HwndSource.FromHwnd(new WindowInteropHelper(this).Handle).AddHook(WndProc);
            HidDevice.GetInstance().FindDevice();
        }

        /// <summary>
        /// WM_DEVICECHANGE may arrive several times for one plug or unplug. Each one queues a
        /// search, which runs after the hook has returned.
        /// </summary>
        private IntPtr WndProc(IntPtr hwnd, int msg, IntPtr wParam, IntPtr lParam, ref bool handled)
        {
            const int WM_DEVICECHANGE = 0x0219;
            if (msg == WM_DEVICECHANGE)
                Dispatcher.BeginInvoke(new Action(HidDevice.GetInstance().FindDevice));
            // handled stays false, so the message still reaches the window's own processing.
            return IntPtr.Zero;
        }

        private void Window_Closed(object sender, EventArgs e)
        {
            Writer.GetInstance().Close();
        }

        /// <summary>
        /// A log is either a plain value, written with ToString, or an array of label and value. A
        /// "progress" entry must be an array whose second element is a fraction: 0.5 sets the bar
        /// to 50.
        /// </summary>
        private void ReportLog(string type, object log)
        {
            Dispatcher.BeginInvoke(new Action(() =>
            {
                object[] item = log as object[];
                if (type == "progress")
                    DownloadPgb.Value = Convert.ToDouble(item[1]) * 100;
                LogTbx.AppendText((item == null ? log.ToString() : item[0] + " " + item[1]) + "\r\n");
                LogTbx.ScrollToEnd();
            }));
        }

        private void ReportProgress(object progress)
        {
            Dispatcher.BeginInvoke(new Action(() => DownloadPgb.Value = Convert.ToDouble(progress)));
        }

        #region 芯片与选项
        private void SeriesCbx_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            ModelCbx.ItemsSource = ConfigResource.GetModels((string)SeriesCbx.SelectedItem).Values;
        }

        private void ModelCbx_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // A null selection, as when the model list is replaced, leaves the chosen chip as it
            // was.
            if (ModelCbx.SelectedItem == null)
                return;
            string package = string.Empty, promSize = string.Empty, dromSize = string.Empty, vol = string.Empty;
            ConfigResource.GetChipResource((string)SeriesCbx.SelectedItem, (string)ModelCbx.SelectedItem, ref package, ref promSize, ref dromSize, ref vol);
            // GetChipResource decides Enable. On a bad configuration the option lists are emptied
            // and MassProduction keeps the previous chip.
            if (!ConfigResource.Enable)
            {
                ChipInfoTbk.Text = "芯片配置文件有误";
                UserOptionIcl.ItemsSource = null;
                ProtectionOptionIcl.ItemsSource = null;
                return;
            }
            // OpenFile selects the boxes back from these two after an .mp import.
            MassProduction.ChipSeries = (string)SeriesCbx.SelectedItem;
            MassProduction.ChipModel = (string)ModelCbx.SelectedItem;
            ChipInfoTbk.Text = string.Format("封装 {0}   PROM {1}   DROM {2}   电压 {3}V", package, promSize, dromSize, vol);
            UserOptionIcl.ItemsSource = Option.GetUserOptions(MassProduction.ChipSeries);
            ProtectionOptionIcl.ItemsSource = Option.GetProtectionOptions(MassProduction.ChipSeries);
            UpdateCheckSum();
        }

        private void Option_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            ComboBox box = (ComboBox)sender;
            if (box.SelectedItem == null)
                return;
            string name = (string)box.Tag;
            string errMsg = string.Empty;
            // The row's DataContext type tells user options from protection options. Only user
            // options can refuse a choice.
            if (box.DataContext is Option.UserOption)
                Option.ModifySelectedUserOption(name, box.SelectedItem, ref errMsg);
            else
                Option.ModifySelectedProtectionOption(name, box.SelectedItem);
            if (errMsg != string.Empty)
            {
                // The refused choice is replaced by the kept one, which raises this handler once
                // more with that value.
                MessageBox.Show(errMsg);
                box.SelectedItem = Option.GetSelectedOptionName(name);
            }
            UpdateCheckSum();
        }

        private void UserConfig_Click(object sender, RoutedEventArgs e)
        {
            CheckBox box = (CheckBox)sender;
            User.ModifyConfig((string)box.Tag, box.IsChecked == true);
            UpdateCheckSum();
        }

        private void AutoProgram_Click(object sender, RoutedEventArgs e)
        {
            CheckBox box = (CheckBox)sender;
            // Tag holds the item number. Convert.ToUInt32 throws if it isn't one.
            User.ModifyAutoProgramSetting(box.IsChecked == true, Convert.ToUInt32(box.Tag));
            UpdateCheckSum();
        }

        private void DFlashCkb_Click(object sender, RoutedEventArgs e)
        {
            // DFlash can be on only while fixed or dynamic data is loaded. The box is set back, so
            // a click with nothing loaded leaves it clear.
            DFlash.Enable = DFlashCkb.IsChecked == true && (DFlash.Fix.Enable || DFlash.Dynamic.Enable);
            DFlashCkb.IsChecked = DFlash.Enable;
            UpdateCheckSum();
        }

        private void RollNumberCkb_Click(object sender, RoutedEventArgs e)
        {
            // Roll numbers follow the same rule: without a roll-number file the box stays clear.
            RollNumber.Enable = RollNumberCkb.IsChecked == true && RollNumber.RollNumberFile != null;
            RollNumberCkb.IsChecked = RollNumber.Enable;
            UpdateCheckSum();
        }

        /// <summary>
        /// Rebuilds the image control data of the chip and shows its checksums; an .mp file
        /// brings its own.
        /// </summary>
        private void UpdateCheckSum()
        {
            if (!ConfigResource.Enable || SourceFile.MPFileEnableFlag)
                return;
            // Program info is read first. The control data is built from it, and both checksums
            // come from the control data.
            ConfigResource.GetProgramInfo();
            User.PrepareImageCtrlData();
            // Arguments are evaluated left to right, so the option sum is computed before the
            // total is read. The total is the image checksum plus the option sum.
            CheckSumTbk.Text = string.Format("选项校验和 0x{0:X8}   总校验和 0x{1:X8}", User.CalcOptionCheckSum(), User.TotalCheckSum);
        }
        #endregion

        #region 文件
        private bool ChipSelected()
        {
            if (!ConfigResource.Enable)
                MessageBox.Show("请先选择芯片型号");
            return ConfigResource.Enable;
        }

        private void OpenFile(object sender, RoutedEventArgs e)
        {
            OpenFileDialog dialog = new OpenFileDialog();
            dialog.Title = "请选择程序文件";
            dialog.Filter = "程序文件|*.hex;*.ihex;*.bin;*.mp";
            if (dialog.ShowDialog() != true)
                return;
            // The extension is compared in lower case, so ".MP" counts too. An .mp file carries
            // its own chip, so no chip has to be chosen first.
            bool mp = Path.GetExtension(dialog.FileName).ToLower() == ".mp";
            if (!mp && !ChipSelected())
                return;
            SourceFile.Import(dialog.FileName);
            if (mp)
            {
                // The series goes first because selecting it rebuilds the model list.
                // UpdateCheckSum returns at once while MPFileEnableFlag is set, so the file's
                // control data is kept.
                SeriesCbx.SelectedItem = MassProduction.ChipSeries;
                ModelCbx.SelectedItem = MassProduction.ChipModel;
                // true keeps the writer's present port configuration, false takes the file's.
                MassProduction.ApplyPortConfig(new ConfirmWindow { Owner = this }.ShowDialog() == true);
            }
            // A failed import leaves Enable false, and the file line shows the error in place of
            // the addresses.
            if (!SourceFile.Enable)
            {
                FileInfoTbk.Text = dialog.SafeFileName + " 文件格式有误";
                return;
            }
            // The end address is inclusive: 40 bytes at 0x200 show as 0x00000200 - 0x00000227.
            FileInfoTbk.Text = string.Format("{0}   0x{1:X8} - 0x{2:X8}   校验和 0x{3:X8}", dialog.SafeFileName, SourceFile.StartAddress, SourceFile.EndAddress, SourceFile.CheckSumVerify);
            UpdateCheckSum();
        }

        private void OpenDFlashFile(object sender, RoutedEventArgs e)
        {
            OpenFileDialog dialog = new OpenFileDialog();
            dialog.Title = "请选择DFlash文件";
            dialog.Filter = "DFlash文件|*.ihex;*.vhex;*.bin;*.txt";
            // The chip is checked before the dialog opens.
            if (!ChipSelected() || dialog.ShowDialog() != true)
                return;
            string errMsg = string.Empty;
            // Load errors are only shown. Data loaded earlier stays, and Enable below follows what
            // the loaders hold.
            DFlash.LoadFile(dialog.FileName, ref errMsg);
            if (errMsg != string.Empty)
                MessageBox.Show(errMsg);
            DFlash.Enable = DFlash.Fix.Enable || DFlash.Dynamic.Enable;
            DFlashCkb.IsChecked = DFlash.Enable;
            // The box shows only the fixed part, and ModifyDFlash parses it back from there.
            DFlashTbx.Text = DFlash.GetDFlashFileContent("fix");
            UpdateCheckSum();
        }

        private void ModifyDFlash(object sender, RoutedEventArgs e)
        {
            string errMsg = string.Empty;
            DFlash.ModifyFixData(DFlashTbx.Text, ref errMsg);
            if (errMsg != string.Empty)
                MessageBox.Show(errMsg);
            UpdateCheckSum();
        }

        private void OpenRollingWindow(object sender, RoutedEventArgs e)
        {
            if (!ChipSelected())
                return;
            RollingWindow window = new RollingWindow { Owner = this };
            // Default lines are loaded only on first use, so an existing file is edited rather
            // than replaced.
            if (RollNumber.RollNumberFile == null)
                window.LoadDefaultRollNumber();
            window.ShowDialog();
            UpdateCheckSum();
        }

        private void OpenZIFWindow(object sender, RoutedEventArgs e)
        {
            new ZIFCFGWindow { Owner = this }.ShowDialog();
            UpdateCheckSum();
        }

        private void ExportMPFile(object sender, RoutedEventArgs e)
        {
            if (!ChipSelected() || !SourceFile.Enable)
                return;
            string report = MassProduction.ExportToMPFile();
            // A null report means nothing is logged.
            if (report != null)
                ReportLog("mp", report);
        }
        #endregion

        #region 烧录器
        private void Download(object sender, RoutedEventArgs e)
        {
            if (ChipSelected() && SourceFile.Enable)
                CMDSet.DownloadProject();
        }

        private void OperateChip(object sender, RoutedEventArgs e)
        {
            if (ChipSelected())
                CMDSet.OperateChip((string)((Button)sender).Tag);
        }

        private void ReadDFlash(object sender, RoutedEventArgs e)
        {
            if (!ChipSelected())
                return;
            CMDSet.ReadDFlash();
            new DFlashReadBackWindow { Owner = this }.ShowDialog();
        }

        private void ReadIFX(object sender, RoutedEventArgs e)
        {
            if (!ChipSelected())
                return;
            CMDSet.ReadIFX();
            ReportLog("ifx", "IFX: " + BitConverter.ToString(IFX.ReadBack.ToArray()));
        }

        /// <summary>
        /// The writer firmware update can force an older version, so it opens only after the
        /// password check; a firmware chosen there is sent at once.
        /// </summary>
        private void OpenPreference(object sender, RoutedEventArgs e)
        {
            if (new PasswordWindow { Owner = this }.ShowDialog() != true)
                return;
            // The arrays are compared by reference, so firmware is sent only when the dialog has
            // put a new array in place.
            byte[] before = WriterFW.BinBytes;
            new PreferenceWindow { Owner = this }.ShowDialog();
            if (WriterFW.BinBytes != null && WriterFW.BinBytes != before)
                CMDSet.UpdateWriterFirmware();
        }

        private void UpdateHeadFirmware(object sender, RoutedEventArgs e)
        {
            // The firmware name is the first non-public static resource property starting with
            // "phder". First throws when there is none.
            string name = typeof(Properties.Resources).GetProperties(BindingFlags.NonPublic | BindingFlags.Static).First(x => x.Name.StartsWith("phder")).Name;
            if (!CMDSet.UpdateHeadFirmware(User.UserDataFileFolder + $"\\FirmwareFile\\{name}.hfw"))
                ReportLog("hfw", "编程头固件文件无效");
        }
        #endregion

        #region 帮助
        private void OpenUserManual(object sender, RoutedEventArgs e)
        {
            Process.Start(User.UserDataFileFolder + "\\AttachFile\\用户手册.pdf");
        }

        private void OpenReference(object sender, RoutedEventArgs e)
        {
            new Reference { Owner = this }.ShowDialog();
        }
        #endregion
    }
}
