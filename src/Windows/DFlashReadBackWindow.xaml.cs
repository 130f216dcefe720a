/*
 * Shows the bytes held in DFlashReadBack as a hex dump with 16 bytes per row, and can export the
 * same bytes as a text file. The on-screen view labels rows from the chip's dromstart address,
 * while the export labels them from zero. Both paths take an array snapshot with ToArray, and both
 * ignore trailing bytes beyond the last full 16-byte row.
 */
using PRIROLOR.Model;
using static PRIROLOR.Model.DFlash;
using PRIROLOR.Util;
using Microsoft.Win32;
using System;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;

namespace PRIROLOR.Windows
{
    /// <summary>
    /// DFlashReadBackWindow.xaml 的交互逻辑
    /// </summary>
    public partial class DFlashReadBackWindow : Window
    {
        public DFlashReadBackWindow()
        {
            InitializeComponent();
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            var d = DFlashReadBack.ToArray();
            // Column 0 holds the row address, and columns 1 to 16 are the byte offsets within the
            // row.
            string[] columns = { "地址", "00", "01", "02", "03", "04", "05", "06", "07", "08", "09", "0A", "0B", "0C", "0D", "0E", "0F" };
            GridView gridView = new GridView();
            FileContentLvw.View = gridView;
            for (int i = 0; i < columns.Length; i++)
            {
                GridViewColumn gvc = new GridViewColumn();
                gvc.Header = columns[i];
                // The binding path "[i]" indexes into each row's string array, so column i shows
                // rowTexts[i].
                gvc.DisplayMemberBinding = new Binding($"[{i}]");
                gridView.Columns.Add(gvc);
            }

            // Integer division drops a partial last row; for example, 40 bytes give 2 rows, and
            // the final 8 bytes are not shown.
            int row = d.Length / 16;
            string[][] list = new string[row][];
            uint stAddr = ConfigResource.chipResource.content.info.dromstart;
            for (int i = 0; i < row; i++)
            {
                string[] rowTexts = new string[17];
                // Addresses are uppercase hex without padding; with dromstart 0x1000, row 2 shows
                // "1020".
                string addr = Convert.ToString(stAddr + 16 * i, 16).ToUpper();
                rowTexts[0] = addr;
                for (int j = 1; j < 17; j++)
                {
                    // Column j maps to byte 16*i + j - 1, shifted by one because column 0 holds
                    // the address.
                    rowTexts[j] = d[16 * i + j - 1].ToString("X2");
                }
                list[i] = rowTexts;
            }
            FileContentLvw.ItemsSource = list;
        }

        private void ExportToDFlashFile(object sender, RoutedEventArgs e)
        {
            SaveFileDialog saveFileDialog = new SaveFileDialog();
            saveFileDialog.Title = "请选择导出路径";
            saveFileDialog.Filter = "固定数据文件 | *.vhex;";
            saveFileDialog.FileName = "ExportFile";
            bool? bo = saveFileDialog.ShowDialog();
            if (bo == true)
            {
                if (string.IsNullOrEmpty(saveFileDialog.FileName))
                {
                    return;
                }

                // Only the .ihex and .vhex extensions write anything. The string switch is
                // case-sensitive, so a name ending in ".VHEX" writes nothing.
                string extends = System.IO.Path.GetExtension(saveFileDialog.FileName);
                switch (extends)
                {
                    case ".ihex":
                    case ".vhex":
                        var d = DFlashReadBack.ToArray();
                        StringBuilder stringBuilder = new StringBuilder();
                        int row = d.Length / 16;
                        uint stAddr = 0;
                        for (int i = 0; i < row; i++)
                        {
                            // Each line is an eight-digit zero-padded address, a colon, then 16
                            // bytes each followed by a space, ending with CRLF; for example, the
                            // second line starts "00000010:".
                            string addr = Convert.ToString(stAddr + 16 * i, 16).ToUpper().PadLeft(8, '0');
                            stringBuilder.Append(addr);
                            stringBuilder.Append(":");
                            for (int j = 0; j < 16; j++)
                            {
                                stringBuilder.Append(d[16 * i + j].ToString("X2"));
                                stringBuilder.Append(" ");
                            }
                            stringBuilder.Append("\r\n");
                        }
                        FileIO.writeTextTofile(saveFileDialog.FileName, stringBuilder.ToString());
                        break;
                    default:
                        break;
                }
            }
        }
    }
}
