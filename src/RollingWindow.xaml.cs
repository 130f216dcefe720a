/*
 * Lets the user load, view, edit and export a rolling-number configuration held in the shared
 * RollNumber.RollNumberFile. An imported file is shown raw in the preview box and checked line by
 * line by CheckRollNumberFileContentFormat. Only if no errors are found is it parsed by
 * UpdateUIConfigParameters, which fills the header boxes and the field grid and replaces the
 * shared model; LoadDefaultRollNumber feeds built-in lines through the same parser without the
 * check. The two TextChanged handlers write edits from the header boxes and from the selected
 * row's detail boxes straight back into that model. The preview is regenerated from the model on
 * load and on save, and export writes the same generated text to a file.
 */
using PRIROLOR.Model;
using PRIROLOR.Util;
using Microsoft.Win32;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;

namespace PRIROLOR
{
    /// <summary>
    /// RollingWindow.xaml 的交互逻辑
    /// </summary>
    public partial class RollingWindow : Window
    {
        public RollingWindow()
        {
            InitializeComponent();
        }


        private void ImportRollNumberFile(object sender, RoutedEventArgs e)
        {

            OpenFileDialog op = new OpenFileDialog();
            op.Title = "请选择滚码配置文件";
            op.Filter = "滚码配置文件|*.roll;*.txt";
            if (op.ShowDialog() == true)
            {
                if (string.IsNullOrEmpty(op.FileName)) return;
                if (!File.Exists(op.FileName)) return;
                string content = string.Empty;
                content = File.ReadAllText(op.FileName);
                // The raw text is shown before the check, so a rejected file still appears in the
                // preview while the model keeps its previous values.
                RNFileContentRTbx.Document.Blocks.Clear();
                RNFileContentRTbx.AppendText(content);
                // The preview and the parse read the file the same way (UTF-8, as exported).
                string[] lines = File.ReadAllLines(op.FileName);
                string errmsg = string.Empty;
                CheckRollNumberFileContentFormat(lines, ref errmsg);
                // A file with format errors is reported and not taken.
                if (errmsg != string.Empty)
                {
                    MessageBox.Show(errmsg);
                    return;
                }
                UpdateUIConfigParameters(lines);
            }

        }

        public void LoadDefaultRollNumber()
        {
            // These lines go straight to UpdateUIConfigParameters without the format check, so
            // their chip line is never compared with the chip in settings. Layout: index 0 marker,
            // 1 chip, 2 address, 3 length, 4 field count, 5 format, 6 rewritable, 7 max count, 8
            // column header, then one line per field from index 9.
            string[] lines = new string[]{   "rollnumberconfigfile",
                                            "apt32F102",
                                            "0x0",
                                            "1",
                                            "1",
                                            "00000000{00000000}",
                                            "rewritable 1",
                                            "1000000",
                                            "name width bitDesp  rollEn ChgEn prior repmapStr",
                                            "{1,\t8,\tBit0-7,\t1,\t1,\t0,\t{ascii-dec,8,20000}}",
                                            "endofrollnumberconfig"};

            UpdateUIConfigParameters(lines);

        }
        /// <summary>
        /// Collects every problem into errMsg as one message per line ending in \r\n, and an empty
        /// errMsg means the lines passed. With fewer than 9 lines it stops at once with only that
        /// message. The marker line, the address line and the column-header line are not checked.
        /// </summary>
        private void CheckRollNumberFileContentFormat(string[] lines, ref string errMsg)
        {
            if (lines.Length < 9)
            {
                errMsg = "滚码文件行数不足" + "\r\n";
                return;
            }
            // The file's chip string is upper-cased first, so "apt32F102" is compared as
            // "APT32F102". A settings value containing lower-case letters can therefore never
            // match.
            string chipstr = lines[1].Trim().ToUpper();
            errMsg = string.Empty;
            if (chipstr != ConfigResource.chipResource.content.info.chipstr) errMsg += "第2行:滚码文件的芯片型号与软件设置不符" + "\r\n";

            string address = lines[2].Trim();
            string length = lines[3].Trim();
            if (!Validator.IsUnsignedInteger(length, 1)) errMsg += "第4行:滚码存储长度设置错误" + "\r\n";


            if (!Validator.IsUnsignedInteger(lines[4], 1)) errMsg += "第5行:域个数设置错误" + "\r\n";
            // A count that is not a number was reported above and counts as 0 here.
            int.TryParse(lines[4].Trim(), out int fieldcount);
            // A count above 16 is reported, but the row loop below still checks that many lines.
            if (fieldcount > 16) errMsg += "第5行:域个数设定值超过了允许的最大值(最大值为16)" + "\r\n";

            string formatStr = lines[5].Trim();
            // The pattern is not anchored, so any braced part anywhere in the line passes. For
            // example, "00000000{00000000}" matches through "00000000" followed by "{00000000}".
            if (!Regex.IsMatch(formatStr, @"(\w*)(?=[{]){(.*?)}")) errMsg += "第6行:滚码格式错误" + "\r\n";


            string rewritable = lines[6].Replace("rewritable", null).Trim();

            string maxcount = lines[7].Trim();
            // Commas are removed first, so "1,000,000" is checked as "1000000".
            if (!Validator.IsUnsignedInteger(maxcount.Replace(",", ""), 4)) errMsg += "第8行:最大滚动次数格式错误" + "\r\n";

            // Field rows begin at index 9 because index 8 is the column header. Messages use i + 1
            // so they report 1-based line numbers.
            for (int i = 9; i < 9 + fieldcount; i++)
            {
                // The whole line must match: braces around a name, a 1–3 digit width, BitN or
                // BitN-M, two flag columns, a 1–2 digit priority and a braced repmap string,
                // separated by a comma and a tab, as exported and as UpdateUIConfigParameters
                // splits them. A missing line is an error too.
                if (i >= lines.Length || !Regex.IsMatch(lines[i], @"^{(\w*),\t(\d{1,3}),\t((Bit(\d{1,3}))|(Bit(\d{1,3})-(\d{1,3}))),\t[0,1],\t[0,1],\t(\d{1,2}),\t{(.*?[^{}])}}$")) errMsg += string.Format("第{0}行:滚码配置行格式错误\r\n", i + 1);
            }
        }
        /// <summary>
        /// Expects lines that passed the check or are built in. Convert.ToInt32 throws on a
        /// non-numeric count, and lines[i] throws if the file has fewer field lines than the count.
        /// </summary>
        private void UpdateUIConfigParameters(string[] lines)
        {
            string chipstr = lines[1].Trim().ToUpper();
            string address = lines[2].Trim();
            string length = lines[3].Trim();

            int fieldcount = Convert.ToInt32(lines[4].Trim());

            string formatStr = lines[5].Trim();

            string rewritable = lines[6].Replace("rewritable", null).Trim();

            string maxcount = lines[7].Trim();

            // The boxes are filled before RollNumber.RollNumberFile is replaced below, so the
            // model that ends up current holds the values parsed here.
            SeriesLblTBx.Text = chipstr;
            AddressLblTBx.Text = address;
            LengthLblTBx.Text = length;
            FieldCountLblTBx.Text = fieldcount.ToString();
            FormatLblTBx.Text = formatStr;
            RewritableLblTBx.Text = rewritable;
            MaxCountLblTBx.Text = maxcount;


            List<RollNumber.StructRNField> lstFields = new List<RollNumber.StructRNField>();
            ObservableCollection<RollNumber.StructRNField> fields = new ObservableCollection<RollNumber.StructRNField>();
            for (int i = 9; i < 9 + fieldcount; i++)
            {
                // Example: "{1,\t8,\tBit0-7,\t1,\t1,\t0,\t{ascii-dec,8,20000}}" splits into seven
                // parts. Trimming commas, braces and tabs only at each end gives "1", "8",
                // "Bit0-7", "1", "1", "0" and "ascii-dec,8,20000", so commas inside the repmap
                // string are kept.
                string[] rnmemberline = lines[i].Split('\t');

                for (int j = 0; j < rnmemberline.Length; j++)
                {

                    rnmemberline[j] = rnmemberline[j].Trim(new char[] { ',', '{', '}', '\t' });

                }
                // Arguments follow the column order of the field line and of the header line at
                // index 8.
                var member = new RollNumber.StructRNField(
                    rnmemberline[0], // name
                    rnmemberline[1], // width
                    rnmemberline[2], // bitdesp
                    rnmemberline[3], // rollen
                    rnmemberline[4], // chgen
                    rnmemberline[5], // prior
                    rnmemberline[6]); //repmapstr
                // The grid is given the ObservableCollection, while the model built below receives
                // the List.
                fields.Add(member);
                lstFields.Add(member);
            }
            RNFieldDg.ItemsSource = fields;

            // Replaces the shared model, and every later edit handler, the preview refresh and the
            // export work on this object.
            RollNumber.RollNumberFile = new RollNumber.StructRollNumberFile(chipstr, address, length, fieldcount.ToString(), formatStr, rewritable, maxcount, lstFields);

        }

        /// <summary>
        /// An event that only removes a selection carries no added item, so the detail boxes keep
        /// the last row's values.
        /// </summary>
        private void RNFieldDg_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (e.AddedItems.Count < 1) return;

            var item = (RollNumber.StructRNField)e.AddedItems[0];
            FieldNameLblTBx.Text = item.Name;
            FieldWidthLblTBx.Text = item.BitWidth;
            FieldBitDespLblTbx.Text = item.BitDesp;
            FieldRollEnLblTbx.Text = item.RollEn;
            FieldChgEnLblTbx.Text = item.ChgEn;
            FieldPriorLblTbx.Text = item.Prior;
            FieldRepmapStrLblTBx.Text = item.RepmapStr;

        }

        /// <summary>
        /// Does nothing until a configuration has been loaded. Each box is picked by its control
        /// Name, so the names here must match the window's markup, and values are stored as typed
        /// without validation.
        /// </summary>
        private void Config_TextChanged(object sender, TextChangedEventArgs e)
        {
            if (RollNumber.RollNumberFile == null) return;

            switch (((TextBox)sender).Name)
            {
                case "SeriesLblTBx":
                    RollNumber.RollNumberFile.ChipStr = ((TextBox)sender).Text;
                    break;
                case "AddressLblTBx":
                    RollNumber.RollNumberFile.Address = ((TextBox)sender).Text;
                    break;
                case "LengthLblTBx":
                    RollNumber.RollNumberFile.Length = ((TextBox)sender).Text;
                    break;
                case "FieldCountLblTBx":
                    RollNumber.RollNumberFile.FieldCount = ((TextBox)sender).Text;
                    break;
                case "FormatLblTBx":
                    RollNumber.RollNumberFile.FormatStr = ((TextBox)sender).Text;
                    break;
                case "RewritableLblTBx":
                    RollNumber.RollNumberFile.Rewritable = ((TextBox)sender).Text;
                    break;
                case "MaxCountLblTBx":
                    RollNumber.RollNumberFile.MaxCount = ((TextBox)sender).Text;
                    break;
            }

        }

        /// <summary>
        /// Uses the selected row's position in the grid as an index into
        /// RollNumber.RollNumberFile.Fields, so the grid rows must stay in the same order as that
        /// list.
        /// </summary>
        private void Field_TextChanged(object sender, TextChangedEventArgs e)
        {
            if (RNFieldDg.Items == null || RNFieldDg.SelectedItem == null) return;

            int index;
            switch (((TextBox)sender).Name)
            {
                case "FieldNameLblTBx":
                    index = RNFieldDg.Items.IndexOf(RNFieldDg.SelectedItem);
                    RollNumber.RollNumberFile.Fields[index].Name = ((TextBox)sender).Text;
                    // After any field edit the grid is bound to the model's Fields list rather
                    // than the collection built during parsing.
                    RNFieldDg.ItemsSource = RollNumber.RollNumberFile.Fields;
                    break;
                case "FieldWidthLblTBx":
                    index = RNFieldDg.Items.IndexOf(RNFieldDg.SelectedItem);
                    RollNumber.RollNumberFile.Fields[index].BitWidth = ((TextBox)sender).Text;

                    RNFieldDg.ItemsSource = RollNumber.RollNumberFile.Fields;
                    break;
                case "FieldBitDespLblTbx":
                    index = RNFieldDg.Items.IndexOf(RNFieldDg.SelectedItem);
                    RollNumber.RollNumberFile.Fields[index].BitDesp = ((TextBox)sender).Text;
                    RNFieldDg.ItemsSource = RollNumber.RollNumberFile.Fields;
                    break;
                case "FieldRollEnLblTbx":
                    index = RNFieldDg.Items.IndexOf(RNFieldDg.SelectedItem);
                    RollNumber.RollNumberFile.Fields[index].RollEn = ((TextBox)sender).Text;
                    RNFieldDg.ItemsSource = RollNumber.RollNumberFile.Fields;
                    break;
                case "FieldChgEnLblTbx":
                    index = RNFieldDg.Items.IndexOf(RNFieldDg.SelectedItem);
                    RollNumber.RollNumberFile.Fields[index].ChgEn = ((TextBox)sender).Text;
                    RNFieldDg.ItemsSource = RollNumber.RollNumberFile.Fields;
                    break;
                case "FieldPriorLblTbx":
                    index = RNFieldDg.Items.IndexOf(RNFieldDg.SelectedItem);
                    RollNumber.RollNumberFile.Fields[index].Prior = ((TextBox)sender).Text;
                    RNFieldDg.ItemsSource = RollNumber.RollNumberFile.Fields;
                    break;
                case "FieldRepmapStrLblTBx":
                    index = RNFieldDg.Items.IndexOf(RNFieldDg.SelectedItem);
                    RollNumber.RollNumberFile.Fields[index].RepmapStr = ((TextBox)sender).Text;
                    RNFieldDg.ItemsSource = RollNumber.RollNumberFile.Fields;
                    break;
            }
        }

        /// <summary>
        /// Rebuilds the preview and boxes from the shared model, so reopening the window shows the
        /// last loaded or edited configuration; with no model the preview is left empty.
        /// </summary>
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            RNFileContentRTbx.Document.Blocks.Clear();
            if (RollNumber.RollNumberFile != null)
            {
                RNFileContentRTbx.AppendText(RollNumber.ExportToRollNumberFileContent());
                SeriesLblTBx.Text = RollNumber.RollNumberFile.ChipStr;
                AddressLblTBx.Text = RollNumber.RollNumberFile.Address;
                LengthLblTBx.Text = RollNumber.RollNumberFile.Length;
                FieldCountLblTBx.Text = RollNumber.RollNumberFile.FieldCount;
                FormatLblTBx.Text = RollNumber.RollNumberFile.FormatStr;
                RewritableLblTBx.Text = RollNumber.RollNumberFile.Rewritable;
                MaxCountLblTBx.Text = RollNumber.RollNumberFile.MaxCount;
                RNFieldDg.ItemsSource = RollNumber.RollNumberFile.Fields;
            }
        }

        private void CloseWindows(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        /// <summary>
        /// Only regenerates the preview from the model, which the TextChanged handlers already keep
        /// current; no file is written here.
        /// </summary>
        private void SaveChanges(object sender, RoutedEventArgs e)
        {
            RNFileContentRTbx.Document.Blocks.Clear();
            RNFileContentRTbx.AppendText(RollNumber.ExportToRollNumberFileContent());
        }
        /// <summary>
        /// Writes the text generated from the shared model to the chosen path, offering only the
        /// .roll filter and the default name RollNumberConfig.
        /// </summary>
        private void ExportToRollNumberConfigFile(object sender, RoutedEventArgs e)
        {
            SaveFileDialog sf = new SaveFileDialog();
            sf.Title = "请选择导出文件路径";
            sf.Filter = "滚码配置文件 | *.roll; ";
            sf.FileName = "RollNumberConfig";
            if (sf.ShowDialog() == true)
            {
                if (string.IsNullOrEmpty(sf.FileName)) return;
                string content = RollNumber.ExportToRollNumberFileContent();
                // Empty generated content is reported and no file is written.
                if (string.IsNullOrEmpty(content))
                    MessageBox.Show("滚码配置内容为空,请检查");
                else
                    FileIO.writeTextTofile(sf.FileName, content);
            }
            (sender as Button).Focus();
        }

       


        /// <summary>
        /// Holds the seven columns of one field line as strings, in the same order as the file's
        /// field lines.
        /// </summary>
        public class LineMember
        {
            public string Name { get; set; }
            public string Width { get; set; }
            public string BitDesp { get; set; }
            public string RollEn { get; set; }
            public string ChgEn { get; set; }
            public string Prior { get; set; }
            public string RepmapStr { get; set; }
        }
    }
}
