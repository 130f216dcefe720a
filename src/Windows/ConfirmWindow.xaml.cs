/*
 * Shows two summaries side by side and lets the user pick one by clicking it. One summary is the
 * port mode, power source and pin or port layout the programmer holds now, and the other is the
 * same settings as stored in the loaded program file's custom info bytes. Window_Loaded fills both
 * labels and clears the selection flag. Clicking the current-config label sets DialogResult to
 * true, and clicking the file-config label sets it to false; when the window is shown with
 * ShowDialog, either click closes it. The button only warns when nothing has been picked yet.
 */
using PRIROLOR.Model;
using System.Linq;
using System.Windows;
using System.Windows.Media;

namespace PRIROLOR.Windows
{
    /// <summary>
    /// ConfirmWindow.xaml 的交互逻辑
    /// </summary>
    public partial class ConfirmWindow : Window
    {
        /// <summary>
        /// Set to true by either label click and checked by Button_Click; Window_Loaded resets it
        /// to false each time the window loads.
        /// </summary>
        private bool selected;

        public ConfirmWindow()
        {
            InitializeComponent();
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // Both labels are rebuilt from scratch on every load, because each reader clears its
            // Content before appending lines.
            LoadPresentConfig();
            LoadMPConfig();

            selected = false;
        }

        /// <summary>
        /// 读取当前的烧录器配置
        /// </summary>
        private void LoadPresentConfig()
        {
            // Content is cleared first so that the += steps below build fresh multi-line text,
            // with each appended piece ending in a newline.
            PresentConfig.Content = string.Empty;

            // Only the low two bits of the port mode are compared. For example, a mode value of 6
            // (binary 110) is read as 2, and any value matching neither enum member produces the
            // "empty, please check" line.
            if ((int)WriterProgramIO.EnumPortMode.carrier == (WriterProgramIO.GetPortMode() & 3))
            {
                PresentConfig.Content += string.Format("烧录端口模式:{0}\n", "锁紧座");
            }
            else if ((int)WriterProgramIO.EnumPortMode.Multi == (WriterProgramIO.GetPortMode() & 3))
            {
                PresentConfig.Content += string.Format("烧录端口模式:{0}\n", "一拖多");
            }
            else
            {
                PresentConfig.Content += string.Format("烧录端口模式:{0}\n", "空!请检查");
            }

            // Power codes are 0 for internal 3.3V, 1 for external supply and 2 for internal 5V;
            // any other value adds no power line at all.
            switch (WriterProgramIO.VDDSource)
            {
                case 0:
                    PresentConfig.Content += "供电方式:内部3.3V\n";
                    break;
                case 1:
                    PresentConfig.Content += "供电方式:外部供电\n";
                    break;
                case 2:
                    PresentConfig.Content += "供电方式:内部5V\n";
                    break;
            }

            // The pioIndex fields are zero-based, and the +1 shows one-based pin numbers, so a VDD
            // index of 0 is displayed as 1.
            if ((int)WriterProgramIO.EnumPortMode.carrier == (WriterProgramIO.GetPortMode() & 3))
            {
                PresentConfig.Content += "烧录端口配置:\n";
                PresentConfig.Content += string.Format("VDD:{0}\n", WriterProgramIO.pioIndex.VDD + 1);
                PresentConfig.Content += string.Format("SWD:{0}\n", WriterProgramIO.pioIndex.SWD + 1);
                PresentConfig.Content += string.Format("GND:{0}\n", WriterProgramIO.pioIndex.GND + 1);
                PresentConfig.Content += string.Format("SWC:{0}\n", WriterProgramIO.pioIndex.SCLK + 1);
                PresentConfig.Content += string.Format("RST:{0}\n", WriterProgramIO.pioIndex.RST + 1);
            }
            if ((int)WriterProgramIO.EnumPortMode.Multi == (WriterProgramIO.GetPortMode() & 3))
            {
                PresentConfig.Content += "使能一拖多端口:\n";
                // Each true entry in MultiSplitPort is listed one-based as "PIO n" (index 2 shows
                // as PIO 3); when no entry is true, only the heading line appears.
                if (WriterProgramIO.MultiSplitPort.FindAll(x => x).Count() > 0)
                {
                    for (int i = 0; i < WriterProgramIO.MultiSplitPort.Count; i++)
                    {
                        if (WriterProgramIO.MultiSplitPort[i])
                        {
                            PresentConfig.Content += string.Format("PIO {0}\n", i + 1);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// 读取程序文件中的配置
        /// </summary>
        private void LoadMPConfig()
        {
            // Builds the same layout as LoadPresentConfig, but every value comes from the file's
            // custinfo byte array instead of WriterProgramIO.
            MPConfig.Content = string.Empty;

            //读取配置
            byte portmode = ConfigResource.ProgramConfigInfo.custinfo[(int)OffsetAddress.CUST_PARM_ADDR.CUST_IOMUX_PORT];
            byte powermode = ConfigResource.ProgramConfigInfo.custinfo[(int)OffsetAddress.CUST_PARM_ADDR.CUST_IOMUX_VDDSRC];

            // The same low-two-bit test is applied to the stored port byte, so both labels
            // classify modes identically.
            if ((int)WriterProgramIO.EnumPortMode.carrier == (portmode & 3))
            {
                MPConfig.Content += string.Format("烧录端口模式:{0}\n", "锁紧座");
            }
            else if ((int)WriterProgramIO.EnumPortMode.Multi == (portmode & 3))
            {
                MPConfig.Content += string.Format("烧录端口模式:{0}\n", "一拖多");
            }
            else
            {
                MPConfig.Content += string.Format("烧录端口模式:{0}\n", "空!请检查");
            }

            switch (powermode)
            {
                case 0:
                    MPConfig.Content += "供电方式:内部3.3V\n";
                    break;
                case 1:
                    MPConfig.Content += "供电方式:外部供电\n";
                    break;
                case 2:
                    MPConfig.Content += "供电方式:内部5V\n";
                    break;
            }
            if ((int)WriterProgramIO.EnumPortMode.carrier == (portmode & 3))
            {
                MPConfig.Content += "烧录端口配置:\n";
                // Bytes 0 to 4 of custinfo hold zero-based pin indices for VDD, SWD, GND, SWC and
                // RST, in the same order as the pioIndex lines of the current-config label.
                MPConfig.Content += string.Format("VDD:{0}\n", ConfigResource.ProgramConfigInfo.custinfo[0] + 1);
                MPConfig.Content += string.Format("SWD:{0}\n", ConfigResource.ProgramConfigInfo.custinfo[1] + 1);
                MPConfig.Content += string.Format("GND:{0}\n", ConfigResource.ProgramConfigInfo.custinfo[2] + 1);
                MPConfig.Content += string.Format("SWC:{0}\n", ConfigResource.ProgramConfigInfo.custinfo[3] + 1);
                MPConfig.Content += string.Format("RST:{0}\n", ConfigResource.ProgramConfigInfo.custinfo[4] + 1);
            }
            if ((int)WriterProgramIO.EnumPortMode.Multi == (portmode & 3))
            {
                MPConfig.Content += "使能一拖多端口:\n";
                // Byte 8 is a bitmask in which bit i enables port i+1. For example, 0x05 has bits
                // 0 and 2 set and lists PIO 1 and PIO 3; only eight ports can be expressed.
                byte splitPort = ConfigResource.ProgramConfigInfo.custinfo[8];
                if (splitPort != 0)
                {
                    for (int i = 0; i < 8; i++)
                    {
                        if ((splitPort & (1 << i))!=0)
                        {
                            MPConfig.Content += string.Format("PIO {0}\n", i + 1);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// 选择当前配置
        /// </summary>
        private void PresentConfig_PreviewMouseUp(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            // The clicked label gets the first border colour and the other label gets the second,
            // so only one appears picked.
            PresentConfig.BorderBrush = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#2495CF"));
            MPConfig.BorderBrush = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#A6AAB0"));

            // The flag is set before DialogResult, because assigning DialogResult on a modal
            // window closes it. A result of true means the programmer's current configuration was
            // chosen.
            selected = true;
            DialogResult = true;
        }

        /// <summary>
        /// 生效程序配置
        /// </summary>
        private void MPConfig_PreviewMouseUp(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            MPConfig.BorderBrush = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#2495CF"));
            PresentConfig.BorderBrush = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#A6AAB0"));

            selected = true;
            // A result of false marks the program file's configuration as chosen, as opposed to
            // true from the other label.
            DialogResult = false;
        }

        /// <summary>
        /// 未选择配置时提示
        /// </summary>
        private void Button_Click(object sender, RoutedEventArgs e)
        {
            // The click does nothing more when a label has already been picked; it only shows a
            // prompt asking for a choice.
            if (!selected)
            {
                MessageBox.Show("请选择生效的配置");
            }
        }
    }
}
