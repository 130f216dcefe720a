/*
 * Lets the user choose which socket pins of the programmer carry VDD, SWD, GND, SCK and RST, which
 * of eight split ports are on, the port mode and the VDD source, reading and writing all of these
 * in WriterProgramIO's static state. On load the window copies the stored settings into its
 * controls, using the fixed default pin layout when the stored VDD index is 0 and the editable
 * custom layout otherwise. Every pin box starts from one shared static list of ZIFPortInfo entries
 * that InitialPorts refills, and opening a box narrows its choices to pins the other four boxes
 * don't hold. Saving checks that the five pins differ, writes pins, split ports and VDD source
 * back, and closes with DialogResult true, while the port mode is written as soon as it is picked.
 */
using PRIROLOR.Model;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

namespace PRIROLOR
{
    /// <summary>
    /// ZIFCFGWindow.xaml 的交互逻辑
    /// </summary>
    public partial class ZIFCFGWindow : Window, INotifyPropertyChanged
    {
        /// <summary>
        /// Pin list shared by every instance of this window and by all five pin boxes; InitialPorts
        /// clears and refills it in place, and because a List raises no change events, a box shows
        /// new contents only after its ItemsSource is assigned again.
        /// </summary>
        private static List<ZIFPortInfo> ports = new List<ZIFPortInfo>();
        /// <summary>
        /// Backing list for Options; after a pin box is opened it holds the filtered pins built for
        /// that box.
        /// </summary>
        private List<ZIFPortInfo> options = new List<ZIFPortInfo>();

        public ZIFCFGWindow()
        {
            InitializeComponent();
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // A null split-port list is taken to mean no programmer is connected, so the window
            // shows a message and closes before any control is filled.
            if (WriterProgramIO.MultiSplitPort == null)
            {
                MessageBox.Show("请连接烧录器后重试");
                this.Close();
                return;
            }

            Dictionary<int, string> carrierSources = new Dictionary<int, string>();
            Dictionary<int, string> multiSources = new Dictionary<int, string>();
            // Only the low two bits of the reported mode choose the branch; a value matching
            // neither case leaves the mode box, both group boxes and the VDD source list as they
            // were.
            switch (WriterProgramIO.GetPortMode() & 3)
            {
                case (int)WriterProgramIO.EnumPortMode.carrier:
                    this.PortModeCbx.SelectedIndex = 0;
                    this.CarrierGbx.IsEnabled = true;
                    this.MultiGbx.IsEnabled = false;

                    carrierSources.Add(0, "内部供电(3.3V)");
                    carrierSources.Add(1, "外部供电");
                    this.VDDSourceCbx.ItemsSource = carrierSources;
                    // The stored source byte is used directly as an index, which works because
                    // keys 0 and 1 are added in order and so match the item positions.
                    this.VDDSourceCbx.SelectedIndex = WriterProgramIO.VDDSource;
                    break;
                case (int)WriterProgramIO.EnumPortMode.Multi:
                    this.PortModeCbx.SelectedIndex = 1;
                    this.CarrierGbx.IsEnabled = false;
                    this.MultiGbx.IsEnabled = true;

                    multiSources.Add(0, "内部供电(3.3V)");
                    multiSources.Add(1, "外部供电");
                    // Multi mode offers a third source, the internal 5.0V supply, at key and index
                    // 2.
                    multiSources.Add(2, "内部供电(5.0V)");
                    this.VDDSourceCbx.ItemsSource = multiSources;
                    this.VDDSourceCbx.SelectedIndex = WriterProgramIO.VDDSource;
                    break;
            }
            
            // 加载烧写器时引脚默认配置
            if (WriterProgramIO.pioIndex.VDD == 0U)
            {
                // A stored VDD index of 0 marks the default layout: saving that layout stores VDD
                // pin 1 as 0, so the next open lands here again, while any custom VDD pin has a
                // Value of 3 or more.
                this.ZIFCFGTypeCbx.SelectedIndex = 0;
                this.InitialPorts(ref ports, "default");
                this.VDDCbx.ItemsSource = ports;
                this.SWDCbx.ItemsSource = ports;
                this.GNDCbx.ItemsSource = ports;
                this.SCKCbx.ItemsSource = ports;
                this.RSTCbx.ItemsSource = ports;
                
                this.VDDCbx.DisplayMemberPath = "PortNo";
                this.VDDCbx.SelectedValuePath = "Value";
                this.SWDCbx.DisplayMemberPath = "PortNo";
                this.SWDCbx.SelectedValuePath = "Value";
                this.GNDCbx.DisplayMemberPath = "PortNo";
                this.GNDCbx.SelectedValuePath = "Value";
                this.SCKCbx.DisplayMemberPath = "PortNo";
                this.SCKCbx.SelectedValuePath = "Value";
                this.RSTCbx.DisplayMemberPath = "PortNo";
                this.RSTCbx.SelectedValuePath = "Value";
                // Indices 0, 1, 2, 26 and 27 of the 28-entry default list are pins 1, 2, 3, 27 and
                // 28 (Values 0, 1, 2, 26, 27); the boxes are then disabled so this layout can't be
                // edited.
                this.VDDCbx.SelectedIndex = 0;
                this.SWDCbx.SelectedIndex = 1;
                this.GNDCbx.SelectedIndex = 2;
                this.SCKCbx.SelectedIndex = 26;
                this.RSTCbx.SelectedIndex = 27;
                this.VDDCbx.IsEnabled = false;
                this.SWDCbx.IsEnabled = false;
                this.GNDCbx.IsEnabled = false;
                this.SCKCbx.IsEnabled = false;
                this.RSTCbx.IsEnabled = false;
                this.PinEnableChkBx.IsChecked = true;
            }
            else
            {
                this.ZIFCFGTypeCbx.SelectedIndex = 1;
                // The custom list holds only pins 4 to 25, so the five stored indices are matched
                // against Values 3 to 24, and the boxes stay editable.
                this.InitialPorts(ref ports, "custom");
                this.VDDCbx.IsEnabled = true;
                this.SWDCbx.IsEnabled = true;
                this.GNDCbx.IsEnabled = true;
                this.SCKCbx.IsEnabled = true;
                this.RSTCbx.IsEnabled = true;

                this.VDDCbx.ItemsSource = ports;
                this.VDDCbx.DisplayMemberPath = "PortNo";
                this.VDDCbx.SelectedValuePath = "Value";
                // A stored pin is selected by its Value, so stored VDD 5 shows as pin "6"; a pin
                // the custom list doesn't hold leaves its box empty.
                this.VDDCbx.SelectedValue = WriterProgramIO.pioIndex.VDD.ToString();
                this.SWDCbx.ItemsSource = ports;
                this.SWDCbx.DisplayMemberPath = "PortNo";
                this.SWDCbx.SelectedValuePath = "Value";
                this.SWDCbx.SelectedValue = WriterProgramIO.pioIndex.SWD.ToString();
                this.GNDCbx.ItemsSource = ports;
                this.GNDCbx.DisplayMemberPath = "PortNo";
                this.GNDCbx.SelectedValuePath = "Value";
                this.GNDCbx.SelectedValue = WriterProgramIO.pioIndex.GND.ToString();
                this.SCKCbx.ItemsSource = ports;
                this.SCKCbx.DisplayMemberPath = "PortNo";
                this.SCKCbx.SelectedValuePath = "Value";
                this.SCKCbx.SelectedValue = WriterProgramIO.pioIndex.SCLK.ToString();
                this.RSTCbx.ItemsSource = ports;
                this.RSTCbx.DisplayMemberPath = "PortNo";
                this.RSTCbx.SelectedValuePath = "Value";
                this.RSTCbx.SelectedValue = WriterProgramIO.pioIndex.RST.ToString();
                this.PinEnableChkBx.IsChecked = false;
            }

            // Reads the first eight split-port flags, so the stored list must hold at least eight
            // entries; UpdateZIFConfig rebuilds it with exactly eight in this same order.
            this.P1.IsChecked = WriterProgramIO.MultiSplitPort[0];
            this.P2.IsChecked = WriterProgramIO.MultiSplitPort[1];
            this.P3.IsChecked = WriterProgramIO.MultiSplitPort[2];
            this.P4.IsChecked = WriterProgramIO.MultiSplitPort[3];
            this.P5.IsChecked = WriterProgramIO.MultiSplitPort[4];
            this.P6.IsChecked = WriterProgramIO.MultiSplitPort[5];
            this.P7.IsChecked = WriterProgramIO.MultiSplitPort[6];
            this.P8.IsChecked = WriterProgramIO.MultiSplitPort[7];
        }

        /// <summary>
        /// Clears the given list and refills it with entries whose Value is PortNo minus one. The
        /// "default" model gives all 28 pins, 1 to 28; any other string gives only pins 4 to 25, 22
        /// entries without the first three and last three. The list object itself is kept, so boxes
        /// bound to it still hold the same instance.
        /// </summary>
        private void InitialPorts(ref List<ZIFPortInfo> ports, string model)
        {
            ports.Clear();
            if ("default" == model)
            {
                ports.Add(new ZIFPortInfo()
                {
                    PortNo = "1",
                    Value = "0"
                });
                ports.Add(new ZIFPortInfo()
                {
                    PortNo = "2",
                    Value = "1"
                });
                ports.Add(new ZIFPortInfo()
                {
                    PortNo = "3",
                    Value = "2"
                });
            }
            ports.Add(new ZIFPortInfo()
            {
                PortNo = "4",
                Value = "3"
            });
            ports.Add(new ZIFPortInfo()
            {
                PortNo = "5",
                Value = "4"
            });
            ports.Add(new ZIFPortInfo()
            {
                PortNo = "6",
                Value = "5"
            });
            ports.Add(new ZIFPortInfo()
            {
                PortNo = "7",
                Value = "6"
            });
            ports.Add(new ZIFPortInfo()
            {
                PortNo = "8",
                Value = "7"
            });
            ports.Add(new ZIFPortInfo()
            {
                PortNo = "9",
                Value = "8"
            });
            ports.Add(new ZIFPortInfo()
            {
                PortNo = "10",
                Value = "9"
            });
            ports.Add(new ZIFPortInfo()
            {
                PortNo = "11",
                Value = "10"
            });
            ports.Add(new ZIFPortInfo()
            {
                PortNo = "12",
                Value = "11"
            });
            ports.Add(new ZIFPortInfo()
            {
                PortNo = "13",
                Value = "12"
            });
            ports.Add(new ZIFPortInfo()
            {
                PortNo = "14",
                Value = "13"
            });
            ports.Add(new ZIFPortInfo()
            {
                PortNo = "15",
                Value = "14"
            });
            ports.Add(new ZIFPortInfo()
            {
                PortNo = "16",
                Value = "15"
            });
            ports.Add(new ZIFPortInfo()
            {
                PortNo = "17",
                Value = "16"
            });
            ports.Add(new ZIFPortInfo()
            {
                PortNo = "18",
                Value = "17"
            });
            ports.Add(new ZIFPortInfo()
            {
                PortNo = "19",
                Value = "18"
            });
            ports.Add(new ZIFPortInfo()
            {
                PortNo = "20",
                Value = "19"
            });
            ports.Add(new ZIFPortInfo()
            {
                PortNo = "21",
                Value = "20"
            });
            ports.Add(new ZIFPortInfo()
            {
                PortNo = "22",
                Value = "21"
            });
            ports.Add(new ZIFPortInfo()
            {
                PortNo = "23",
                Value = "22"
            });
            ports.Add(new ZIFPortInfo()
            {
                PortNo = "24",
                Value = "23"
            });
            ports.Add(new ZIFPortInfo()
            {
                PortNo = "25",
                Value = "24"
            });
            // Pins 26 to 28 come last so that, in the default list, their indices 25 to 27 line up
            // with the fixed selections 26 and 27 used for SCK and RST.
            if ("default" == model)
            {
                ports.Add(new ZIFPortInfo()
                {
                    PortNo = "26",
                    Value = "25"
                });
                ports.Add(new ZIFPortInfo()
                {
                    PortNo = "27",
                    Value = "26"
                });
                ports.Add(new ZIFPortInfo()
                {
                    PortNo = "28",
                    Value = "27"
                });
            }
        }

        private void InitialOptions()
        {
            this.Options.Clear();
            this.Options.Add(new ZIFPortInfo()
            {
                PortNo = "1",
                Value = "0"
            });
            this.Options.Add(new ZIFPortInfo()
            {
                PortNo = "2",
                Value = "1"
            });
            this.Options.Add(new ZIFPortInfo()
            {
                PortNo = "3",
                Value = "2"
            });
            this.Options.Add(new ZIFPortInfo()
            {
                PortNo = "4",
                Value = "3"
            });
            this.Options.Add(new ZIFPortInfo()
            {
                PortNo = "5",
                Value = "4"
            });
            this.Options.Add(new ZIFPortInfo()
            {
                PortNo = "6",
                Value = "5"
            });
            this.Options.Add(new ZIFPortInfo()
            {
                PortNo = "7",
                Value = "6"
            });
            this.Options.Add(new ZIFPortInfo()
            {
                PortNo = "8",
                Value = "7"
            });
            this.Options.Add(new ZIFPortInfo()
            {
                PortNo = "9",
                Value = "8"
            });
            this.Options.Add(new ZIFPortInfo()
            {
                PortNo = "10",
                Value = "9"
            });
            this.Options.Add(new ZIFPortInfo()
            {
                PortNo = "11",
                Value = "10"
            });
            this.Options.Add(new ZIFPortInfo()
            {
                PortNo = "12",
                Value = "11"
            });
            this.Options.Add(new ZIFPortInfo()
            {
                PortNo = "13",
                Value = "12"
            });
            this.Options.Add(new ZIFPortInfo()
            {
                PortNo = "14",
                Value = "13"
            });
            this.Options.Add(new ZIFPortInfo()
            {
                PortNo = "15",
                Value = "14"
            });
            this.Options.Add(new ZIFPortInfo()
            {
                PortNo = "16",
                Value = "15"
            });
            this.Options.Add(new ZIFPortInfo()
            {
                PortNo = "17",
                Value = "16"
            });
            this.Options.Add(new ZIFPortInfo()
            {
                PortNo = "18",
                Value = "17"
            });
            this.Options.Add(new ZIFPortInfo()
            {
                PortNo = "19",
                Value = "18"
            });
            this.Options.Add(new ZIFPortInfo()
            {
                PortNo = "20",
                Value = "19"
            });
            this.Options.Add(new ZIFPortInfo()
            {
                PortNo = "21",
                Value = "20"
            });
            this.Options.Add(new ZIFPortInfo()
            {
                PortNo = "22",
                Value = "21"
            });
            this.Options.Add(new ZIFPortInfo()
            {
                PortNo = "23",
                Value = "22"
            });
            this.Options.Add(new ZIFPortInfo()
            {
                PortNo = "24",
                Value = "23"
            });
            this.Options.Add(new ZIFPortInfo()
            {
                PortNo = "25",
                Value = "24"
            });
            this.Options.Add(new ZIFPortInfo()
            {
                PortNo = "26",
                Value = "25"
            });
            this.Options.Add(new ZIFPortInfo()
            {
                PortNo = "27",
                Value = "26"
            });
            this.Options.Add(new ZIFPortInfo()
            {
                PortNo = "28",
                Value = "27"
            });
        }

        /// <summary>
        /// Each get builds a new ObservableCollection copied from the backing list, so every read
        /// returns a separate collection; a set copies the given items into a new List. A box bound
        /// to a value read from here therefore no longer shares the static pin list.
        /// </summary>
        public ObservableCollection<ZIFPortInfo> Options
        {
            get
            {
                ObservableCollection<ZIFPortInfo> res = new ObservableCollection<ZIFPortInfo>();
                this.options.ForEach(item => res.Add(item));
                return res;
            }
            set
            {
                this.options = value.ToList();
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Rebuilds the custom pin list (the boxes open only in the custom layout), then removes
        /// the pin selected in each of the other four boxes, compared by Value, so the opened box
        /// is given only pins not already taken. The opened box keeps its own selection.
        /// </summary>
        private void PortsDropDownOpened(object sender, EventArgs e)
        {
            // The opened box's own selection is saved first because giving the box a new
            // ItemsSource can clear it; it is put back by Value after the swap.
            object selected = ((ComboBox)sender).SelectedValue;
            // Refills the shared list with new ZIFPortInfo objects, which is why the removals
            // below compare Values rather than item references.
            this.InitialPorts(ref ports, "custom");
            // Each removal skips the box being opened, and a box with nothing selected gives a
            // null Value, which no entry has, so it removes nothing. Example: with VDD on pin 4
            // (Value "3") and SWD on pin 5 (Value "4"), opening GND drops pins 4 and 5 and the
            // pins held by SCK and RST, while GND's own pin stays.
            ports.RemoveAll(x => sender != this.VDDCbx && x.Value == (this.VDDCbx.SelectedItem as ZIFPortInfo)?.Value);
            ports.RemoveAll(x => sender != this.SWDCbx && x.Value == (this.SWDCbx.SelectedItem as ZIFPortInfo)?.Value);
            ports.RemoveAll(x => sender != this.GNDCbx && x.Value == (this.GNDCbx.SelectedItem as ZIFPortInfo)?.Value);
            ports.RemoveAll(x => sender != this.SCKCbx && x.Value == (this.SCKCbx.SelectedItem as ZIFPortInfo)?.Value);
            ports.RemoveAll(x => sender != this.RSTCbx && x.Value == (this.RSTCbx.SelectedItem as ZIFPortInfo)?.Value);
            // Passing the filtered pins through Options binds the opened box to its own
            // ObservableCollection copy instead of the shared static list.
            this.Options = new ObservableCollection<ZIFPortInfo>(ports);
            ((ComboBox)sender).ItemsSource = this.Options;
            ((ComboBox)sender).SelectedValue = selected;
        }

        private void UpdateZIFConfig(object sender, RoutedEventArgs e)
        {
            // Saving needs all five pins and a VDD source chosen; if any is missing the window
            // stays open and no message is shown.
            if (this.VDDCbx.SelectedItem == null || this.SWDCbx.SelectedItem == null || this.GNDCbx.SelectedItem == null || this.SCKCbx.SelectedItem == null || this.RSTCbx.SelectedItem == null)
                return;

            if (this.VDDSourceCbx.SelectedItem == null)
            {
                return;
            }

            // Each Value string is the 0-based pin index, so pin 6 is stored as 5.
            uint vddIndex = Convert.ToUInt32(((ZIFPortInfo)this.VDDCbx.SelectedItem).Value);
            uint swdIndex = Convert.ToUInt32(((ZIFPortInfo)this.SWDCbx.SelectedItem).Value);
            uint gndIndex = Convert.ToUInt32(((ZIFPortInfo)this.GNDCbx.SelectedItem).Value);
            uint sckIndex = Convert.ToUInt32(((ZIFPortInfo)this.SCKCbx.SelectedItem).Value);
            uint rstIndex = Convert.ToUInt32(((ZIFPortInfo)this.RSTCbx.SelectedItem).Value);

            List<uint> ports = new List<uint>() { vddIndex, swdIndex, gndIndex, sckIndex, rstIndex };

            // The query keeps every element of each group with more than one member, so any
            // repeated pin gives a count of at least 2 and is rejected; for example VDD and SWD
            // both on Value 3 form a group of two and give 2. Five distinct pins give 0.
            if (1 < (from x in ports
                     group x by x into x
                     where x.Count() > 1
                     from x2 in x
                     select x2).Count())
            {
                MessageBox.Show("端口冲突");
                return;
            }
            // Pins are written only after the conflict check passes, so a rejected save changes
            // none of the stored pins.
            WriterProgramIO.pioIndex.VDD = vddIndex;
            WriterProgramIO.pioIndex.SWD = swdIndex;
            WriterProgramIO.pioIndex.GND = gndIndex;
            WriterProgramIO.pioIndex.SCLK = sckIndex;
            WriterProgramIO.pioIndex.RST = rstIndex;
            
            // A new list replaces the stored one with eight flags in P1 to P8 order, matching the
            // indices read on load; IsChecked.Value needs each box to be checked or unchecked
            // rather than indeterminate.
            WriterProgramIO.MultiSplitPort = new List<bool>();
            WriterProgramIO.MultiSplitPort.Add( P1.IsChecked.Value);
            WriterProgramIO.MultiSplitPort.Add( P2.IsChecked.Value);
            WriterProgramIO.MultiSplitPort.Add( P3.IsChecked.Value);
            WriterProgramIO.MultiSplitPort.Add( P4.IsChecked.Value);
            WriterProgramIO.MultiSplitPort.Add( P5.IsChecked.Value);
            WriterProgramIO.MultiSplitPort.Add( P6.IsChecked.Value);
            WriterProgramIO.MultiSplitPort.Add( P7.IsChecked.Value);
            WriterProgramIO.MultiSplitPort.Add( P8.IsChecked.Value);

            // The source is stored as the selected position, which equals the dictionary key
            // because keys are added from 0 in order; for example the external supply at index 1
            // is stored as 1.
            byte vddSource = Convert.ToByte(VDDSourceCbx.SelectedIndex);
            WriterProgramIO.VDDSource = vddSource;

            // DialogResult true tells the caller of ShowDialog that the new settings were written.
            this.DialogResult = true;
            this.Close();
        }

        private void CloseWindow(object sender, RoutedEventArgs e)
        {
            // Cancelling leaves pins, split ports and VDD source as stored, but a port mode picked
            // meanwhile has already been written by PortModeCbx_SelectionChanged.
            this.DialogResult = false;
            this.Close();
        }

        /// <summary>
        /// Switches the pin boxes between the two layouts by the Name of the chosen ComboBoxItem,
        /// "default" or "custom"; a name matching neither changes nothing.
        /// </summary>
        private void ZIFCFGTypeCbx_DropDownClosed(object sender, EventArgs e)
        {
            if (this.ZIFCFGTypeCbx.SelectedItem == null)
                return;
            ComboBoxItem selectedItem = this.ZIFCFGTypeCbx.SelectedItem as ComboBoxItem;
      
            switch (selectedItem.Name)
            {
                case "default":

                    // The shared list is refilled in place, so each box's ItemsSource is cleared
                    // and set again below to make it show the new entries.
                    this.InitialPorts(ref ports, "default");
                    // 清空选项
                    this.VDDCbx.ItemsSource = null;
                    this.SWDCbx.ItemsSource = null;
                    this.GNDCbx.ItemsSource = null;
                    this.SCKCbx.ItemsSource = null;
                    this.RSTCbx.ItemsSource = null;
                    // 重新赋值
                    this.VDDCbx.ItemsSource = ports;
                    this.SWDCbx.ItemsSource = ports;
                    this.GNDCbx.ItemsSource = ports;
                    this.SCKCbx.ItemsSource = ports;
                    this.RSTCbx.ItemsSource = ports;
                    // 默认设置
                    this.VDDCbx.DisplayMemberPath = "PortNo";
                    this.VDDCbx.SelectedValuePath = "Value";
                    this.SWDCbx.DisplayMemberPath = "PortNo";
                    this.SWDCbx.SelectedValuePath = "Value";
                    this.GNDCbx.DisplayMemberPath = "PortNo";
                    this.GNDCbx.SelectedValuePath = "Value";
                    this.SCKCbx.DisplayMemberPath = "PortNo";
                    this.SCKCbx.SelectedValuePath = "Value";
                    this.RSTCbx.DisplayMemberPath = "PortNo";
                    this.RSTCbx.SelectedValuePath = "Value";
                    // Same fixed choice as on load: pins 1, 2, 3, 27 and 28, with the boxes then
                    // locked.
                    this.VDDCbx.SelectedIndex = 0;
                    this.SWDCbx.SelectedIndex = 1;
                    this.GNDCbx.SelectedIndex = 2;
                    this.SCKCbx.SelectedIndex = 26;
                    this.RSTCbx.SelectedIndex = 27;

                    this.VDDCbx.IsEnabled = false;
                    this.SWDCbx.IsEnabled = false;
                    this.GNDCbx.IsEnabled = false;
                    this.SCKCbx.IsEnabled = false;
                    this.RSTCbx.IsEnabled = false;
                    this.PinEnableChkBx.IsChecked = true;
                    break;
                case "custom":
                    // Rebuilds the shared list as pins 4 to 25 and rebinds every box to it, which
                    // also replaces any private list a box was given when last opened.
                    this.InitialPorts(ref ports, "custom");

                    this.VDDCbx.IsEnabled = true;
                    this.SWDCbx.IsEnabled = true;
                    this.GNDCbx.IsEnabled = true;
                    this.SCKCbx.IsEnabled = true;
                    this.RSTCbx.IsEnabled = true;
                    // 清空选项
                    this.VDDCbx.ItemsSource = null;
                    this.VDDCbx.ItemsSource = ports;

                    this.SWDCbx.ItemsSource = null;
                    this.SWDCbx.ItemsSource = ports;

                    this.GNDCbx.ItemsSource = null;
                    this.GNDCbx.ItemsSource = ports;

                    this.SCKCbx.ItemsSource = null;
                    this.SCKCbx.ItemsSource = ports;

                    this.RSTCbx.ItemsSource = null;
                    this.RSTCbx.ItemsSource = ports;

                    this.VDDCbx.DisplayMemberPath = "PortNo";
                    this.VDDCbx.SelectedValuePath = "Value";
                    this.SWDCbx.DisplayMemberPath = "PortNo";
                    this.SWDCbx.SelectedValuePath = "Value";
                    this.GNDCbx.DisplayMemberPath = "PortNo";
                    this.GNDCbx.SelectedValuePath = "Value";
                    this.SCKCbx.DisplayMemberPath = "PortNo";
                    this.SCKCbx.SelectedValuePath = "Value";
                    this.RSTCbx.DisplayMemberPath = "PortNo";
                    this.RSTCbx.SelectedValuePath = "Value";
                    // Indices 0 to 4 of the 22-pin custom list are pins 4 to 8, Values 3 to 7, so
                    // a fresh custom layout starts with five different pins and passes the
                    // conflict check.
                    this.VDDCbx.SelectedIndex = 0;
                    this.SWDCbx.SelectedIndex = 1;
                    this.GNDCbx.SelectedIndex = 2;
                    this.SCKCbx.SelectedIndex = 3;
                    this.RSTCbx.SelectedIndex = 4;

                    this.PinEnableChkBx.IsChecked = false;
                    break;
            }
        }

        /// <summary>
        /// Unlike the other settings, the chosen mode goes to WriterProgramIO.PortMode at once, and
        /// the matching group box is enabled while the other is disabled.
        /// </summary>
        private void PortModeCbx_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (this.PortModeCbx.SelectedItem == null)
                return;
            ComboBoxItem selectedItem = this.PortModeCbx.SelectedItem as ComboBoxItem;
            Dictionary<int, string> carrierSources = new Dictionary<int, string>();
            Dictionary<int, string> multiSources = new Dictionary<int, string>();
            switch (selectedItem.Name)
            {
                case "carrier":
                    WriterProgramIO.PortMode = WriterProgramIO.EnumPortMode.carrier;
                    this.CarrierGbx.IsEnabled = true;
                    this.MultiGbx.IsEnabled = false;

                    carrierSources.Add(0, "内部供电(3.3V)");
                    carrierSources.Add(1, "外部供电");
                    this.VDDSourceCbx.ItemsSource = carrierSources;
                    // Restores the stored source within the two-entry carrier list.
                    this.VDDSourceCbx.SelectedIndex = WriterProgramIO.VDDSource;
                    break;
                case "multi":
                    WriterProgramIO.PortMode = WriterProgramIO.EnumPortMode.Multi;
                    this.CarrierGbx.IsEnabled = false;
                    this.MultiGbx.IsEnabled = true;

                    multiSources.Add(0, "内部供电(3.3V)");
                    multiSources.Add(1, "外部供电");
                    multiSources.Add(2, "内部供电(5.0V)");
                    // The multi list adds the internal 5.0V supply at index 2; no stored source is
                    // selected in this branch.
                    this.VDDSourceCbx.ItemsSource = multiSources;
                    break;
            }
        }

        /// <summary>
        /// One pin choice: PortNo is the 1-based label the boxes display, and Value is the 0-based
        /// index string used as SelectedValue and saved; every list built here sets Value to PortNo
        /// minus one.
        /// </summary>
        public class ZIFPortInfo
        {
            public string PortNo { get; set; }

            public string Value { get; set; }
        }
    }
}
