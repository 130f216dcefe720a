/*
 * Holds the chip option tables, records which choice is picked for each option, and turns a picked
 * display text into a register value and an address offset. GetInstance must run first, because
 * the private constructor fills the static UserOptionList and ProtectionOptionList through
 * InitialOptionTables. GetUserOptions and GetProtectionOptions then read the loaded chip's
 * configuration. They copy the matching table entries into SelectedUserOption and
 * SelectedProtectionOption and build bindable UserOption and ProtectionOption rows into
 * DisplayUserOption and DisplayProtectionOption. The Modify methods change a row's selected text.
 * GetSelectedValue, GetIndexOfSelectedValue and GetOptionAddressOffset read that text back, find
 * it in the matching entry's Display array, and return the Value at the same index or the entry's
 * offset.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Runtime.InteropServices;

namespace PRIROLOR.Model
{
    class Option
    {
        /// <summary>
        /// The single instance, created on the first GetInstance call and kept for the life of the
        /// program.
        /// </summary>
        static Option instance;

        #region 所有Option信息
            /// <summary>
            /// Each of these lists holds the variants of one option kind, told apart by TypeID.
            /// </summary>
            List<StructOptionInfo> WatchDogList               = new List<StructOptionInfo>();
            List<StructOptionInfo> ResetPinList               = new List<StructOptionInfo>();
            List<StructOptionInfo> SWDPortList                = new List<StructOptionInfo>();
            List<StructOptionInfo> DFlashList                 = new List<StructOptionInfo>();
            List<StructOptionInfo> ISOSCList                  = new List<StructOptionInfo>();
            List<StructOptionInfo> HSOSCList                  = new List<StructOptionInfo>();
            List<StructOptionInfo> IMOSCList                  = new List<StructOptionInfo>();
            List<StructOptionInfo> PromReadProtectionList     = new List<StructOptionInfo>();
            List<StructOptionInfo> PromWriteProtectionList    = new List<StructOptionInfo>();
            List<StructOptionInfo> SWDPortLockList            = new List<StructOptionInfo>();
            List<StructOptionInfo> BuildInEncryptList         = new List<StructOptionInfo>();
        #endregion

        #region 根据芯片系列可以设置的选项
            /// <summary>
            /// These are static fields, but only the instance constructor fills them. Any static
            /// lookup made before GetInstance finds them null.
            /// </summary>
            static List<StructOptionInfo>       UserOptionList;
            static List<StructOptionInfo>       ProtectionOptionList;
        #endregion
        #region 已选择的选项
            /// <summary>
            /// These stay in the same order as the chip configuration's items. GetUserOptions and
            /// GetProtectionOptions clear and refill them each time.
            /// </summary>
            public static List<StructOptionInfo> SelectedUserOption;
            public static List<StructOptionInfo> SelectedProtectionOption;
            /// <summary>
            /// These rows hold the selected text that the Modify methods write and
            /// GetSelectedOptionName reads. Each is null until GetUserOptions or
            /// GetProtectionOptions has run once.
            /// </summary>
            static List<UserOption> DisplayUserOption;
            static List<ProtectionOption> DisplayProtectionOption;
        #endregion

        /// <summary>
        /// Calling this once is what makes the static tables usable, since the constructor is the
        /// only caller of InitialOptionTables.
        /// </summary>
        public static Option GetInstance()
        {
            if (instance == null)
            {
                instance = new Option();
            }

            return instance;
        }

        Option()
        {
            InitialOptionTables();
        }

        /// <summary>
        /// Fills the per-kind lists. The constructor calls InitialOptionTables instead, and no code
        /// reads these lists.
        /// </summary>
        void InitialOptionInfo()
        {
            #region USER OPTION

            // WatchDog   WDTCR.WDTAUTO                      132            0 1 
            WatchDogList.Add(new StructOptionInfo("WatchDog", 0, 132, new uint[] { 0xFFFF0000, 0x55550000 }, new string[] { "ENABLE", "DISABLE" }));
            // WatchDog   WDTE                               192            0 1 
            WatchDogList.Add(new StructOptionInfo("WatchDog", 1, 192, new uint[] { 0xFFFF0000, 0x55AA0000 }, new string[] { "ENABLE", "DISABLE" }));
            // ResetPin   RC.RST_EN, RC.RST_SELEXT           132            0 1 2 
            ResetPinList.Add(new StructOptionInfo("ResetPin", 0, 132, new uint[] { 0x000000F0, 0x00000050, 0x000000A0 }, new string[] { "DISABLE", "PA0.0", "PC0.1" }));
            // ResetPin   RC.RST_EN, RC.RST_SELEXT           132            0 1 
            ResetPinList.Add(new StructOptionInfo("ResetPin", 1, 132, new uint[] { 0x000000F0, 0x00000050 }, new string[] { "DISABLE", "PA0.0" }));
            // ResetPin   RE.RST_EN, RE.RST_SELEXT                             0 1 
            ResetPinList.Add(new StructOptionInfo("ResetPin", 2, 192, new uint[] { 0x0000000F, 0x00000005 }, new string[] { "DISABLE", "PA0.5" }));

            // SWDPort    EASE0.SWD_IO_MUX                   132            0 1 2 
            SWDPortList.Add(new StructOptionInfo("SWDPort", 0, 132, new uint[] { 0x0000000C, 0x00000000 }, new string[] { "PA0.12 PA0.13", "DISABLE" }));
            // SWDPort    EASE0.SWD_IO_MUX                   132            0 1 
            SWDPortList.Add(new StructOptionInfo("SWDPort", 1, 132, new uint[] { 0x00000000 }, new string[] { "PA0.3 PA0.4" }));
            // SWDPort    EASE0.SWD_IO_MUX                   0x1C0                
            SWDPortList.Add(new StructOptionInfo("SWDPort", 2 , 0x1C0, new uint[] { 0x000000FF, 0x00000055, 0x000000AA, 0x00000030 }, new string[] { "Default", "PA0.6 PA0.7", "PA0.1 PA0.0", "PA0.5 PA0.12" }));

            // DFlash     RB.DFLASH_SIZE                     132            0 1 2 3 
            DFlashList.Add(new StructOptionInfo("DFlash", 0, 132, new uint[] { 0x00000300, 0x00000200, 0x00000100, 0x00000000 }, new string[] { "4K", "2K", "1K", "0K" }));
            // DFlash     RB.DFLASH_EN                       192            0 1 
            DFlashList.Add(new StructOptionInfo("DFlash", 1, 192, new uint[] { 0x55550000, 0x00000000 }, new string[] { "DISABLE", "ENABLE" }));


            // ISOSC      RB.ISOSC_FREQ                      132            0 1 
            ISOSCList.Add(new StructOptionInfo("ISOSC", 0, 132, new uint[] { 0x00000003, 0x00000002 }, new string[] { "3M", "500K" }));
            // ISOSC      RB.ISOSC_EN                        192            0 1 
            ISOSCList.Add(new StructOptionInfo("ISOSC", 1, 192, new uint[] { 0x55550000, 0x00000000 }, new string[] { "DISABLE", "ENABLE" }));

            // HSOSC      RB.HSOSC_FREQ                      132            0 1 
            HSOSCList.Add(new StructOptionInfo("HSOSC", 0, 132, new uint[] { 0x0000000C, 0x00000008 }, new string[] { "48M", "96M" }));
            // HSOSC      RB.HSOSC_EN                        192            0 1 
            HSOSCList.Add(new StructOptionInfo("HSOSC", 1, 192, new uint[] { 0x55550000, 0x00000000 }, new string[] { "DISABLE", "ENABLE" }));

            // IMOSC      RB.IMOSC_EN                        132            0 1 
            IMOSCList.Add(new StructOptionInfo("IMOSC", 0, 132, new uint[] { 0x55550000, 0x00000000 }, new string[] { "DISABLE", "ENABLE" }));
            // IMOSC      RB.IMOSC_DIS                       192            0 1 
            IMOSCList.Add(new StructOptionInfo("IMOSC", 1, 192, new uint[] { 0x55550000, 0x00000000 }, new string[] { "DISABLE", "ENABLE" }));


            #endregion



            #region PROTECTION OPTION

            // PROM Read Protection       MEMEN.RD, MEM_UBASAddress  0x80             0 1 
            PromReadProtectionList.Add(new StructOptionInfo("PROM Read Protection", 0, 0x80, new uint[] { 0xFF000000, 0x00000000 }, new string[] { "DISABLE", "ENABLE" }));
            // PROM Read Protection       MEMEN.RD, MEM_UBASAddress  0xD4             0 1 
            PromReadProtectionList.Add(new StructOptionInfo("PROM Read Protection", 1, 0xD4, new uint[] { 0xFF000000, 0xA1000000 }, new string[] { "DISABLE", "ENABLE" }));

            // PROM Write Protection      MEMEN.WP_FLS, MEM_LBASAddress 0x80            0 1 2 3 4 
            PromWriteProtectionList.Add(new StructOptionInfo("PROM Write Protection", 0, 0x80, new uint[] { 0x00FF0000, 0x00010000, 0x00020000, 0x00040000, 0x00550000 }, new string[] { "DISABLE", "1K", "2K", "4K", "ALL" }));
            // PROM Write Protection      MEMEN.WPA, MEM_LBASAddress 0xD4            0 1 2 
            PromWriteProtectionList.Add(new StructOptionInfo("PROM Write Protection", 1, 0xD4, new uint[] { 0x00FF0000, 0x00A20000, 0x00A40000 }, new string[] { "DISABLE", "ALL", "4K" }));

            // SWDPort Lock                               EASE0.SWD_DIS  0x80            0 1 
            SWDPortLockList.Add(new StructOptionInfo("SWDPort Lock", 0, 0x80, new uint[] { 0x0000FF00, 0x00000000 }, new string[] { "DISABLE", "ENABLE" }));
            // SWDPort Lock                               EASE0.SWD_DIS  0xD4            0 1 
            SWDPortLockList.Add(new StructOptionInfo("SWDPort Lock", 1, 0xD4, new uint[] { 0x0000FF00, 0x0000A500 }, new string[] { "DISABLE", "ENABLE" }));

            // Build-In Encrypt                           MEM_UBASAddress 0x80          0 1 
            BuildInEncryptList.Add(new StructOptionInfo("Build-In Encrypt", 0, 0x80, new uint[] { 0x000000FF, 0x00000000 }, new string[] { "DISABLE", "ENABLE"  }));
            // Build-In Encrypt                           MEM_UBASAddress 0xD4          0 1 
            BuildInEncryptList.Add(new StructOptionInfo("Build-In Encrypt", 1, 0xD4, new uint[] { 0x000000FF, 0x000000A9 }, new string[] { "DISABLE", "ENABLE" }));
        #endregion
    }

        /// <summary>
        /// Each call creates new lists, so anything picked before is dropped. ResetPin types 2 and
        /// 3 share offset 192 and the same values and differ only in the second display text. In
        /// each protection pair, the four options at one offset keep their values in separate bytes
        /// of the word: read uses 0xFF000000, write 0x00FF0000, lock 0x0000FF00 and encrypt
        /// 0x000000FF.
        /// </summary>
        void InitialOptionTables()
        {
            UserOptionList = new List<StructOptionInfo>();
            ProtectionOptionList = new List<StructOptionInfo>();
            SelectedUserOption = new List<StructOptionInfo>();
            SelectedProtectionOption = new List<StructOptionInfo>();
            #region USER OPTION
            // WatchDog   WDTCR.WDTAUTO                      132            0 1 
            UserOptionList.Add(new StructOptionInfo("WatchDog", 0, 132, new uint[] { 0xFFFF0000, 0x55550000 }, new string[] { "ENABLE", "DISABLE" }));
            // WatchDog   WDTE                               192            0 1 
            UserOptionList.Add(new StructOptionInfo("WatchDog", 1, 192, new uint[] { 0xFFFF0000, 0x55AA0000 }, new string[] { "ENABLE", "DISABLE" }));

            // ResetPin   RC.RST_EN, RC.RST_SELEXT           132            0 1 2 
            UserOptionList.Add(new StructOptionInfo("ResetPin", 0, 132, new uint[] { 0x000000F0, 0x00000050, 0x000000A0 }, new string[] { "DISABLE", "PA0.0", "PC0.1" }));
            // ResetPin   RC.RST_EN, RC.RST_SELEXT           132            0 1 
            UserOptionList.Add(new StructOptionInfo("ResetPin", 1, 132, new uint[] { 0x000000F0, 0x00000050 }, new string[] { "DISABLE", "PA0.0" }));
            // ResetPin   RE.RST_EN, RE.RST_SELEXT                             0 1 
            UserOptionList.Add(new StructOptionInfo("ResetPin", 2, 192, new uint[] { 0x0000000F, 0x00000005 }, new string[] { "DISABLE", "PA0.2" }));
            // ResetPin   RE.RST_EN, RE.RST_SELEXT                             0 1 
            UserOptionList.Add(new StructOptionInfo("ResetPin", 3, 192, new uint[] { 0x0000000F, 0x00000005 }, new string[] { "DISABLE", "PA0.5" }));

            // SWDPort    EASE0.SWD_IO_MUX                   132            0 1 2 
            UserOptionList.Add(new StructOptionInfo("SWDPort", 0, 132, new uint[] { 0x0000000C, 0x00000000 }, new string[] { "PA0.12 PA0.13", "DISABLE" }));
            // SWDPort    EASE0.SWD_IO_MUX                   132            0 1 
            UserOptionList.Add(new StructOptionInfo("SWDPort", 1, 132, new uint[] { 0x00000000 }, new string[] { "PA0.3 PA0.4" }));
            // SWDPort    EASE0.SWD_IO_MUX                   0x1C0                
            UserOptionList.Add(new StructOptionInfo("SWDPort", 2, 0x1C0, new uint[] { 0x000000FF, 0x00000055, 0x000000AA, 0x00000030 }, new string[] { "Default", "PA0.6 PA0.7", "PA0.1 PA0.0", "PA0.5 PA0.12" }));

            // DFlash     RB.DFLASH_SIZE                     132            0 1 2 3 
            UserOptionList.Add(new StructOptionInfo("DFlash", 0, 132, new uint[] { 0x00000300, 0x00000200, 0x00000100, 0x00000000 }, new string[] { "4K", "2K", "1K", "0K" }));
            // DFlash     RB.DFLASH_EN                       192            0 1 
            UserOptionList.Add(new StructOptionInfo("DFlash", 1, 192, new uint[] { 0x55550000, 0x00000000 }, new string[] { "DISABLE", "ENABLE" }));

            // ISOSC      RB.ISOSC_FREQ                      132            0 1 
            UserOptionList.Add(new StructOptionInfo("ISOSC", 0, 132, new uint[] { 0x00000003, 0x00000002 }, new string[] { "3M", "500K" }));
            // ISOSC      RB.ISOSC_EN                        192            0 1 
            UserOptionList.Add(new StructOptionInfo("ISOSC", 1, 192, new uint[] { 0x55550000, 0x00000000 }, new string[] { "DISABLE", "ENABLE" }));

            // HSOSC      RB.HSOSC_FREQ                      132            0 1 
            UserOptionList.Add(new StructOptionInfo("HSOSC", 0, 132, new uint[] { 0x0000000C, 0x00000008 }, new string[] { "48M", "96M" }));
            // HSOSC      RB.HSOSC_EN                        192            0 1 
            UserOptionList.Add(new StructOptionInfo("HSOSC", 1, 192, new uint[] { 0x55550000, 0x00000000 }, new string[] { "DISABLE", "ENABLE" }));

            // IMOSC      RB.IMOSC_EN                        132            0 1 
            UserOptionList.Add(new StructOptionInfo("IMOSC", 0, 132, new uint[] { 0x55550000, 0x00000000 }, new string[] { "DISABLE", "ENABLE" }));
            // IMOSC      RB.IMOSC_DIS                       192            0 1 
            UserOptionList.Add(new StructOptionInfo("IMOSC", 1, 192, new uint[] { 0x55550000, 0x00000000 }, new string[] { "DISABLE", "ENABLE" }));
            #endregion
            #region PROTECTION OPTION

            // PROM Read Protection       MEMEN.RD, MEM_UBASAddress  0x80             0 1 
            ProtectionOptionList.Add(new StructOptionInfo("PROM Read Protection", 0, 0x80, new uint[] { 0xFF000000, 0x00000000 }, new string[] { "DISABLE", "ENABLE" }));
            // PROM Read Protection       MEMEN.WPA, MEM_UBASAddress 0xD4            0 1 
            ProtectionOptionList.Add(new StructOptionInfo("PROM Read Protection", 1, 0xD4, new uint[] { 0xFF000000, 0xA1000000 }, new string[] { "DISABLE", "ENABLE" })); //两款芯片的不同点（portting）

            // PROM Write Protection      MEMEN.WP_FLS, MEM_LBASAddress 0x80            0 1 2 3 4 
            ProtectionOptionList.Add(new StructOptionInfo("PROM Write Protection", 0, 0x80, new uint[] { 0x00FF0000, 0x00010000, 0x00020000, 0x00040000, 0x00550000 }, new string[] { "DISABLE", "1K", "2K", "4K", "ALL" })); //两款芯片的不同点（portting）
            // PROM Write Protection      MEMEN.WPA, MEM_LBASAddress 0xD4            0 1 2              
            ProtectionOptionList.Add(new StructOptionInfo("PROM Write Protection", 1, 0xD4, new uint[] { 0x00FF0000, 0x00A20000, 0x00A40000 }, new string[] { "DISABLE", "ALL", "4K" }));   //两款芯片的不同点（portting）

            // SWDPort Lock                               EASE0.SWD_DIS  0x80            0 1 
            ProtectionOptionList.Add(new StructOptionInfo("SWDPort Lock", 0, 0x80, new uint[] { 0x0000FF00, 0x00000000 }, new string[] { "DISABLE", "ENABLE" }));
            // SWDPort Lock                               EASE0.SWD_DIS  0xD4            0 1 
            ProtectionOptionList.Add(new StructOptionInfo("SWDPort Lock", 1, 0xD4, new uint[] { 0x0000FF00, 0x0000A500 }, new string[] { "DISABLE", "ENABLE" }));

            // Build-In Encrypt                           MEM_UBASAddress 0x80          0 1 
            ProtectionOptionList.Add(new StructOptionInfo("Build-In Encrypt", 0, 0x80, new uint[] { 0x000000FF, 0x00000000 }, new string[] { "DISABLE", "ENABLE" }));
            // Build-In Encrypt                           MEM_UBASAddress 0xD4          0 1 
            ProtectionOptionList.Add(new StructOptionInfo("Build-In Encrypt", 1, 0xD4, new uint[] { 0x000000FF, 0x000000A9 }, new string[] { "DISABLE", "ENABLE" }));
            #endregion
        }

        /// <summary>
        /// 设置选项设置属性
        /// </summary>

        public static List<UserOption> GetUserOptions(string series)
        {
            // A new list is built on every call, so rows from an earlier call are no longer what
            // the Modify methods change.
            List<UserOption> userOptions = new List<UserOption>();
            // The entries of an earlier chip give way to this chip's.
            SelectedUserOption.Clear();
            // The configuration must hold an option group whose type is "user". Each of its items
            // must name a pair of Name and TypeID that exists in UserOptionList, because the
            // Display loop below reads the found entry directly.
            foreach (var item in ConfigResource.chipResource.content.option.Find(x => x.type == "user").item)
            {
                // 得到选项信息
                StructOptionInfo optionInfo = UserOptionList.Find(x => x.Name == item.name && x.TypeID == item.type);

                // 得到选项的所有显示内容
                ObservableCollection<string> tables = new ObservableCollection<string>();
                foreach (var display in optionInfo.Display)
                {
                    tables.Add(display);
                }

                // 将项和内容合在一起
                userOptions.Add(new UserOption(optionInfo.Name, tables));

                // This is the same entry whose Display texts became the row, so an index found in
                // the row's text is valid in this entry's Value array.
                SelectedUserOption.Add(optionInfo);
            }
            // Later Modify and GetSelectedOptionName calls work on this list, so the UI must bind
            // to the list this call returns.
            DisplayUserOption = userOptions;
            return userOptions;
        }

        /// <summary>
        /// This mirrors GetUserOptions for the configuration's "protection" group and
        /// ProtectionOptionList. The same precondition holds: each item's Name and TypeID pair must
        /// exist in the table.
        /// </summary>
        public static List<ProtectionOption> GetProtectionOptions(string series)
        {
            List<ProtectionOption> protectionOptions = new List<ProtectionOption>();
            SelectedProtectionOption.Clear();
            foreach (var item in ConfigResource.chipResource.content.option.Find(x => x.type == "protection").item)
            {
                // 得到选项信息
                StructOptionInfo optionInfo = ProtectionOptionList.Find(x => x.Name == item.name && x.TypeID == item.type);

                // 得到选项的所有显示内容
                ObservableCollection<string> tables = new ObservableCollection<string>();
                foreach (var display in optionInfo.Display)
                {
                    tables.Add(display);
                }

                // 将项和内容合在一起
                protectionOptions.Add(new ProtectionOption(optionInfo.Name, tables));

                // This is kept parallel to the returned rows, the same way as SelectedUserOption.
                SelectedProtectionOption.Add(optionInfo);
            }
            // From here on, ModifySelectedProtectionOption and GetSelectedOptionName use these
            // rows.
            DisplayProtectionOption = protectionOptions;
            return protectionOptions;
        }

        /// <summary>
        /// errMsg is written only when a DFlash choice is refused. On that path the row keeps its
        /// old selection. Every other option name goes straight to the row update at the end.
        /// </summary>
        public static void ModifySelectedUserOption(string optionName, object value, ref string errMsg)
        {
            // The match here ignores case, but the row lookup at the end compares the name
            // exactly. The caller must still pass the row's exact GetItemName.
            if (("dflash" == optionName.ToLower()))
            {
                uint size = 0;
                // A text other than the four sizes and ENABLE leaves size at 0. For example, "4K"
                // gives 0x1000 = 4096 bytes, and ENABLE the chip's whole DFlash.
                switch (value.ToString().ToLower())
                {
                    // ENABLE comes from the two-entry DFlash table and means the chip's whole data
                    // flash size, taken from the configuration.
                    case "enable":
                        size = ConfigResource.chipResource.content.info.dromsize;
                        break;
                    case "0k":
                        size = 0;
                        break;
                    case "1k":
                        size = 0x400;
                        break;
                    case "2k":
                        size = 0x800;
                        break;
                    case "4k":
                        size = 0x1000;
                        break;
                }
                // The new size becomes DFlash.MaxSize only while no DFlash data is loaded. Once
                // data is loaded, the size is used only for the check below and MaxSize is left as
                // it was.
                if (!DFlash.Enable)
                {
                    DFlash.MaxSize = size;
                }
                else
                {
                    // Here is an example. Choosing "2K" gives 0x800 = 2048. With fixed data of
                    // 3000 bytes, 2048 < 3000 and the choice is refused. With dynamic data
                    // starting at 0x200 and 0x700 bytes long, the end is 0x900 = 2304 > 2048, so
                    // it is refused too.
                    if ((DFlash.Fix.Enable && (size < DFlash.Fix.Bins.Length)) || (DFlash.Dynamic.Enable && size < (DFlash.Dynamic.StartAddress + DFlash.Dynamic.Bins.Length)))
                    {
                        // The return below comes before the row update, so the displayed selection
                        // stays on the last accepted size.
                        errMsg = "选择DFlash配置小于导入的DFlash文件大小,请检查";
                        return;
                    }
                }
            }
            // The text is stored as given and is not checked against the row's GetOptions. Later
            // value lookups expect it to be one of those texts.
            DisplayUserOption.Find(x => x.GetItemName == optionName).GetSelectedOption = value.ToString();
        }

        public static void ModifySelectedProtectionOption(string optionName, object value)
        {
            // There is no size check here: any protection choice is stored directly on the row
            // found by exact name.
            DisplayProtectionOption.Find(x => x.GetItemName == optionName).GetSelectedOption = value.ToString();
        }

      /// <summary>
      /// 获取所选的选项名称
      /// </summary>

        public static string GetSelectedOptionName(string optionName)
        {
            // User rows are searched before protection rows, and null means neither list has the
            // name. Both Display lists must already be built.
            if (DisplayUserOption.Exists(x => x.GetItemName == optionName))
                return DisplayUserOption.Find(x => x.GetItemName == optionName).GetSelectedOption;
            else if (DisplayProtectionOption.Exists(x => x.GetItemName == optionName))
                return DisplayProtectionOption.Find(x => x.GetItemName == optionName).GetSelectedOption;
            else
                return null;
        }

        /// <summary>
        /// A match is by Name only, so the first entry with that name in the selected list wins. A
        /// missing name returns the default struct, whose Name is null. Callers test that to tell
        /// "not configured" apart.
        /// </summary>
        public static StructOptionInfo GetSelectedOption(string optionName)
        {
            if (SelectedUserOption.Exists(x => x.Name == optionName))
                return SelectedUserOption.Find(x => x.Name == optionName);
            else if (SelectedProtectionOption.Exists(x => x.Name == optionName))
                return SelectedProtectionOption.Find(x => x.Name == optionName);
            else
                return new StructOptionInfo();
        }

        /// <summary>
        /// This returns the Value paired with the selected display text, or 0 for an option the
        /// chip doesn't configure.
        /// </summary>
        public static uint GetSelectedValue(string optionName)
        {
            string selected = GetSelectedOptionName(optionName);

            // For this chip string, Build-In Encrypt always gives 0x000000FF, whatever is
            // selected. That is the same number both encrypt tables use for DISABLE.
            if (ConfigResource.chipResource.content.info.chipstr == "MIBELIX" && optionName == "Build-In Encrypt")
                return 0x000000FF;
            else

            {
                StructOptionInfo o = GetSelectedOption(optionName);
                if (o.Name != null)
                {
                    // Here is an example. DFlash type 0 with "2K" selected gives index 1 in {
                    // "4K", "2K", "1K", "0K" } and returns 0x00000200. The selected text must be
                    // in Display, or the index is -1 and no Value exists for it.
                    int index = o.Display.ToList().IndexOf(selected);
                    return o.Value[index];
                }
                else
                    // An option the chip doesn't configure has no table and adds no bits.
                    return 0;
            }
        }

        /// <summary>
        /// This gives the selected text's position in the entry's Display array, or 0 when the chip
        /// doesn't configure the option. An unconfigured option and a first-entry selection
        /// therefore both give 0.
        /// </summary>
        public static uint GetIndexOfSelectedValue(string optionName)
        {
            string selected = GetSelectedOptionName(optionName);

            StructOptionInfo o = GetSelectedOption(optionName);
            if (o.Name != null)
            { 
                // A text missing from Display makes IndexOf return -1, which the unchecked cast
                // turns into 0xFFFFFFFF.
                int index = o.Display.ToList().IndexOf(selected);
                return (uint)index;
            }
            else
                return 0;
        }

        /// <summary>
        /// Both branches return the same field. For a name the chip doesn't configure, the default
        /// struct supplies an offset of 0.
        /// </summary>
        public static uint GetOptionAddressOffset(string optionName)
        {
            StructOptionInfo o = GetSelectedOption(optionName);
            if (o.Name != null)
            {

                return o.AddressOffset;
            }
            else
                return o.AddressOffset;//sboot未操作
        }
    

        /// <summary>
        /// One table row: a TypeID variant of a named option. Name and TypeID are matched against
        /// the configuration's items.
        /// </summary>
        public struct StructOptionInfo
        {
            public string Name;
            public uint TypeID;
            public uint AddressOffset;
            /// <summary>
            /// Value and Display are parallel arrays, so Display[i] is the text for Value[i]. Their
            /// lengths run from one, for SWDPort type 1, to five, for PROM Write Protection type 0.
            /// </summary>
            public uint[] Value;
            public string[] Display;


            public StructOptionInfo(string name, uint typeID, uint addressOffset, uint[] value, string[] display)
            {
                Name = name;
                TypeID = typeID;
                AddressOffset = addressOffset;
                Value = value;
                Display = display;
            }
        }

        /// <summary>
        /// This is one bindable row: an option name, its possible texts and the picked text. Each
        /// setter raises PropertyChanged with its own property name so that bound controls refresh.
        /// </summary>
        public class UserOption : INotifyPropertyChanged
        {
            string name;
            string selectedOption;
            ObservableCollection<string> optionTables;

            #region 构造方法
            /// <summary>
            /// The first text is selected by default, so a fresh row maps to Value[0]. With an
            /// empty collection, the index throws, the catch swallows it, and the selection stays
            /// null while the name and collection are already set.
            /// </summary>
            public UserOption(string itemName, ObservableCollection<string> options)
            {
                try
                {
                    name = itemName;
                    optionTables = options;
                    selectedOption = options[0];
                }
                catch (System.Exception)
                {
                }
            }

            #endregion

            public event PropertyChangedEventHandler PropertyChanged;

            public string GetItemName
            {
                get { return name; }
                set
                {
                    name = value;
                    // The string must match the property name exactly, or bindings won't pick up
                    // the change.
                    PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("GetItemName"));
                }
            }

            public string GetSelectedOption
            {
                get { return selectedOption; }
                set
                {
                    selectedOption = value;
                    // This event fires when the Modify methods store a new choice, and the bound
                    // control then shows it.
                    PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("GetSelectedOption"));
                }
            }

            public ObservableCollection<string> GetOptions
            {
                get { return optionTables; }
                set
                {
                    optionTables = value;
                    PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("GetOptions"));
                }
            }

        }
        /// <summary>
        /// This has the same shape and behaviour as UserOption and holds the protection rows. A
        /// change to one class has to be made in the other as well.
        /// </summary>
        public class ProtectionOption : INotifyPropertyChanged
        {
            string name;
            string selectedOption;
            ObservableCollection<string> optionTables;

            #region 构造方法
            /// <summary>
            /// As in UserOption, the selection starts at the first text, and an empty or null
            /// collection leaves it null without throwing.
            /// </summary>
            public ProtectionOption(string itemName, ObservableCollection<string> options)
            {
                try
                {
                    name = itemName;
                    optionTables = options;
                    selectedOption = options[0];
                }
                catch (System.Exception)
                {
                }
            }

            #endregion

            public event PropertyChangedEventHandler PropertyChanged;

            public string GetItemName
            {
                get { return name; }
                set
                {
                    name = value;
                    PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("GetItemName"));
                }
            }

            public string GetSelectedOption
            {
                get { return selectedOption; }
                set
                {
                    selectedOption = value;
                    // Raised from ModifySelectedProtectionOption's write, so the bound control
                    // shows the new protection choice.
                    PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("GetSelectedOption"));
                }
            }

            public ObservableCollection<string> GetOptions
            {
                get { return optionTables; }
                set
                {
                    optionTables = value;
                    PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("GetOptions"));
                }
            }
        }
    }
}
