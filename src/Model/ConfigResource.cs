/*
 * Unpacks the chip tables, firmware images and manual stored in the assembly resources into the
 * user data folder, then answers chip-selection queries and builds the programming parameter block
 * for the chosen chip. All state is static. GetInstance creates the single object once, and its
 * constructor does the unpacking and loads ChipModel.json into model, so GetSeries and GetModels
 * need GetInstance to have run first. GetChipResource reads the per-chip JSON into chipResource
 * and fills SelectedChip. GetPROMMaxSize, GetDFlashMaxSize and GetProgramInfo read chipResource,
 * so that step must have succeeded. GetProgramInfo combines chip data with user, source-file and
 * IO settings into ProgramConfigInfo, and SetTotalCheckSum later patches it.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Windows;
using static PRIROLOR.Model.Writer;

namespace PRIROLOR.Model
{
    public sealed class ConfigResource
    {
        /// <summary>
        /// Stays null until the first GetInstance call, which creates the object and so runs the
        /// resource unpacking.
        /// </summary>
        private static ConfigResource instance;

        private ConfigResource()
        {
            // This constructor is intentionally made private to enforce the singleton pattern.
            ChipModelInitial();
        }

        /// <summary>
        /// Stays null if ChipModel.json can't be read or parsed. GetSeries and GetModels
        /// dereference it without a check.
        /// </summary>
        private static ChipModelFile model { get; set; }

        /// <summary>
        /// Set by ChipResourceInfoInitial, and null when the chosen chip's file fails to load.
        /// Enable reports whether it is set.
        /// </summary>
        public static ChipResourceFile chipResource { get; set; }
        /// <summary>
        /// A static struct field, not a property, so callers can assign its members directly, as
        /// GetModels and GetChipResource do.
        /// </summary>
        public static StructChipResource SelectedChip;

        /// <summary>
        /// Check the connect chip info validation 
        /// </summary>
        public static bool Enable
        {
            // This is true while the chosen chip's resource file is loaded.
            get { return chipResource != null; }
        }

        /// <summary>
        /// Rebuilt from scratch by GetProgramInfo unless an MP file is enabled. In that case the
        /// existing value is returned as it is.
        /// </summary>
        public static PROG_CONFIG_TYP ProgramConfigInfo;

        public static ConfigResource GetInstance()
        {
            if (instance == null)
            {
                instance = new ConfigResource();
            }
            return instance;
        }

        /// <summary>
        /// Information of the selected chip
        /// </summary>
        public struct StructChipResource
        {
            /// <summary>
            /// chip source (e.g:MA31...)
            /// </summary>
            public string series;
            /// <summary>
            /// The part of the chip name after the series. GetChipResource joins series and model
            /// into chipStr and uses model as the JSON file name.
            /// </summary>
            public string model;

            /// <summary>
            /// the name shows on the front panel(e.g:MA31P5223)
            /// </summary>
            public string chipStr;
            /// <summary>
            /// Package (e.g:LQFP48)
            /// </summary>
            public string package;
            /// <summary>
            /// APP space size (e.g:128K)
            /// </summary>
            public string PRomSize;
            /// <summary>
            /// APP data area(e.g:12K)
            /// </summary>
            public string DRomSize;
            /// <summary>
            /// Reservered
            /// </summary>
            public string flash;
            /// <summary>
            /// Reservered
            /// </summary>
            public string ram;
            /// <summary>
            /// VDD(e.g:2.7~5.5)
            /// </summary>
            public string vol;
        }

        /// <summary>
        /// GetPROMMaxSize
        /// </summary>
        /// <returns></returns>
        public static UInt32 GetPROMMaxSize()
        {
            // Needs a successfully loaded chip. When chipResource is null, this throws
            // NullReferenceException, so check Enable first.
            return chipResource.content.info.promsize;
        }

        /// <summary>
        /// GetDROMMaxSize,canbe use for ConfigByteArray#Dsize and [Prog_conf] dromsize;
        /// </summary>
        /// <returns></returns>
        public static UInt32 GetDFlashMaxSize()
        {
            // Returns the raw size from the chip file. GetChipResource divides the same value by
            // 1024 to get its display string.
            return chipResource.content.info.dromsize;
        }

        /// <summary>
        /// Unpacks the embedded resource files and loads ChipModel.json, which holds the relationship of the chip series, model and package.
        /// </summary>
        public void ChipModelInitial()
        {
            // The steps run in order inside one try. An exception in one step skips all the later
            // ones. For example, a local JSON file that fails to parse stops the firmware and
            // manual from being unpacked.
            try
            {
                AddUserFile();
                AddConfigMapFile();
                AddFirmwareFile();
                AddUserManualFile();
            }
            catch (Exception)
            {
            }
            finally
            {

            }

            // Reads the copy that AddConfigMapFile has just refreshed. If the file is missing or
            // is not a JSON object, the exception is swallowed and model keeps its earlier value.
            try
            {
                string path = User.UserDataFileFolder + "\\ConfigMap\\ChipModel.json";
                using (StreamReader streamReader = new StreamReader(path))
                {
                    using (JsonTextReader jsonTextReader = new JsonTextReader(streamReader))
                    {
                        JObject _jObject = (JObject)JToken.ReadFrom(jsonTextReader);
                        // The JObject is turned back into text so that Json.NET can bind it to the
                        // typed ChipModelFile.
                        model = JsonConvert.DeserializeObject<ChipModelFile>(_jObject.ToString());
                    }//using JsonTextReader
                }//using StreamReader

            }
            catch (System.Exception ex)
            {
            }
        }

        public void AddUserFile()
        {
            Directory.CreateDirectory(User.UserDataFileFolder);
        }

        public void AddUserManualFile()
        {
            // The path has no ".json", so ConvertResourceFileToLocal skips its version check and
            // rewrites the manual at every start.
            string destinationFilePath = User.UserDataFileFolder + "\\AttachFile\\用户手册.pdf";
            Directory.CreateDirectory(User.UserDataFileFolder + "\\AttachFile");
            ConvertResourceFileToLocal("用户手册", destinationFilePath);
        }

        private void AddConfigMapFile()
        {
            Directory.CreateDirectory(User.UserDataFileFolder + "\\ConfigMap");
            string destinationFilePath = User.UserDataFileFolder + "\\ConfigMap\\ChipModel.json";
            // ChipModel.json is handled first. Its version decides whether the local copy is
            // replaced.
            ConvertResourceFileToLocal("ChipModel", destinationFilePath);

            var configMapFolder = User.UserDataFileFolder + "\\ConfigMap";
            // Each prefix gets its own folder named ALMENEX plus the prefix.
            // ChipResourceInfoInitial builds its path from the selected series and model, so a
            // chip is found only if its series in ChipModel.json equals one of these folder names
            // and its model equals the file name left after the prefix is removed.
            var embededResourceSerieses = new List<string>() { "S003", "F1021", "F1022", "F1023", "F1101", "F1102", "F1103", "F1104", "F171", "F172", "F103" };
            foreach (string item in embededResourceSerieses)
            {
                Directory.CreateDirectory(User.UserDataFileFolder + $"\\ConfigMap\\ALMENEX{item}");
            }
            PRIROLOR.Properties.Resources _resource = new PRIROLOR.Properties.Resources();
            // Reflection lists the non-public properties of the generated Resources class,
            // including ResourceManager and Culture. Only names that start with a listed prefix
            // are extracted.
            var properties = _resource.GetType().GetProperties(System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.Static);
            string destinationFilePath2 = string.Empty;
            foreach (var property in properties)
            {
                string checkoutFolderName = string.Empty;
                foreach (string series in embededResourceSerieses)
                {
                    // For example, "S003F7P6" matches "S003" and is written to
                    // ConfigMap\ALMENEXS003\F7P6.json.
                    if (property.Name.StartsWith(series))
                    {
                        // The series prefix is removed from the resource name to get the model
                        // file name. For example, "F1021E6M6" is written to
                        // ConfigMap\ALMENEXF1021\E6M6.json.
                        destinationFilePath2 = User.UserDataFileFolder + $"\\ConfigMap\\ALMENEX{series}\\{property.Name.Replace(series, string.Empty)}.json";
                        ConvertResourceFileToLocal(property.Name, destinationFilePath2);
                    }
                }

            }
        }

        private void ConvertResourceFileToLocal(string fileName, string destinationFilePath)
        {
            // The resource is read by name through the shared ResourceManager. Every caller passes
            // a property name from Resources or a fixed resource name.
            var sourceFileBytes = (byte[])PRIROLOR.Properties.Resources.ResourceManager.GetObject(fileName);
            // Targets without ".json" in the path, such as firmware and the manual, are always
            // written. A JSON target is written when it doesn't exist yet, and otherwise goes
            // through the version comparison below.
            if (!File.Exists(destinationFilePath) || !destinationFilePath.Contains(".json"))
            {
                WriteBytesToDestinationFile(sourceFileBytes, destinationFilePath);
            }
            else
            {
                //load localFile version;
                JToken localFileVersion;
                using (StreamReader streamReader = new StreamReader(destinationFilePath))
                {
                    using (JsonTextReader jsonTextReader = new JsonTextReader(streamReader))
                    {

                        // The local file must be a JSON object. Any other content makes the cast
                        // throw, and the exception goes up to the caller.
                        JObject _jObject = (JObject)JToken.ReadFrom(jsonTextReader);
                        _jObject.TryGetValue("version", out localFileVersion);
                    }
                }

                // The bundled bytes are decoded as UTF-8 before they are parsed.
                string str1 = Encoding.UTF8.GetString(sourceFileBytes);
                _ = JObject.Parse(str1).TryGetValue("version", out JToken newFileVersion);

                // The bundled file needs a top-level "version" token; a local file without one is
                // replaced. When the versions match, the local file is left unchanged.
                if (localFileVersion?.ToString() != newFileVersion.ToString())
                    WriteBytesToDestinationFile(sourceFileBytes, destinationFilePath);

            }
        }

        /// <summary>
        /// FileMode.Create makes a new file or truncates an existing one, so the target always ends
        /// up holding exactly these bytes.
        /// </summary>
        private void WriteBytesToDestinationFile(byte[] bytes, string filePath)
        {
            FileStream fs = new FileStream(filePath, FileMode.Create, FileAccess.Write);
            fs.Write(bytes, 0, bytes.Length);
            fs.Close();
        }

        private void AddFirmwareFile()
        {
            // The whole FirmwareFile folder is deleted and rebuilt at every start. Any other file
            // placed in it is lost, and only the current bundled images remain.
            DirectoryInfo dirInfo = new DirectoryInfo(User.UserDataFileFolder + "\\FirmwareFile");
            if (dirInfo.Exists) dirInfo.Delete(true);
            Directory.CreateDirectory(User.UserDataFileFolder + "\\FirmwareFile");
            PRIROLOR.Properties.Resources _resource = new PRIROLOR.Properties.Resources();
            var properties = _resource.GetType().GetProperties(System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.Static);
            foreach (var property in properties)
            {
                string destinationFilePath = string.Empty;
                // Names starting with "app" or "gdp" get a .fw extension and those starting with
                // "phder" get .hfw. None of these paths contain ".json", so each image is always
                // written.
                if (property.Name.StartsWith("app") || property.Name.StartsWith("gdp"))
                {
                    destinationFilePath = User.UserDataFileFolder + $"\\FirmwareFile\\{property.Name}.fw";
                    ConvertResourceFileToLocal(property.Name, destinationFilePath);
                }
                if (property.Name.StartsWith("phder"))
                {
                    destinationFilePath = User.UserDataFileFolder + $"\\FirmwareFile\\{property.Name}.hfw";
                    ConvertResourceFileToLocal(property.Name, destinationFilePath);
                }
            }
        }

        /// <summary>
        /// A HashSet removes duplicate series. Each distinct series then gets the next integer key,
        /// so keys run 0 to n-1 in the set's enumeration order. For example, entries A, B, A give
        /// two items.
        /// </summary>
        public static Dictionary<int, string> GetSeries()
        {
            HashSet<string> seriesSet = new HashSet<string>();
            foreach (var item in model.content)
            {
                seriesSet.Add(item.series);
            }

            Dictionary<int, string> result = new Dictionary<int, string>();
            foreach (string item in seriesSet)
            {
                result.Add(result.Count, item);
            }
            return result;
        }

        /// <summary>
        /// Stores the series in SelectedChip, then lists the models of the first entry whose series
        /// matches exactly. If no entry matches, Find returns null and reading .list throws.
        /// </summary>
        public static Dictionary<int, string> GetModels(string series)
        {
            SelectedChip.series=series;
            HashSet<string> modelSet = new HashSet<string>();
            foreach (var item in model.content.Find(x => x.series == series).list)
            {
                modelSet.Add(item.model);
            }

            // As in GetSeries, duplicate models are dropped and the keys run from 0. For example,
            // models X, Y, X give {0: X, 1: Y}.
            Dictionary<int, string> result = new Dictionary<int, string>();
            foreach (string item in modelSet)
            {
                result.Add(result.Count, item);
            }

            return result;
        }

        /// <summary>
        /// Updates SelectedChip and loads the chip file. If loading fails, it returns early and
        /// leaves the ref arguments and the older package, size and voltage fields unchanged, while
        /// series and model already hold the new choice.
        /// </summary>
        public static void GetChipResource(string selectedSeries, string selectedModel, ref string package,
            ref string promSize, ref string dromSize, ref string vol)
        {
            SelectedChip.series = selectedSeries;
            SelectedChip.model = selectedModel;
            SelectedChip.chipStr = selectedSeries + selectedModel;

            ChipResourceInfoInitial();
            // A chip whose file can't be read leaves no chip chosen, and nothing to show.
            if (chipResource == null)
                return;
            SelectedChip.package = chipResource.content.spec.package;
            // Integer division truncates. For example, 131072 bytes gives "128K", and 1536 gives
            // "1K".
            SelectedChip.PRomSize = (chipResource.content.info.promsize / 1024).ToString() + "K";
            // A side effect outside this class: DFlash.MaxSize takes the data area size of the
            // selected chip.
            DFlash.MaxSize = chipResource.content.info.dromsize;
            SelectedChip.DRomSize = (DFlash.MaxSize / 1024).ToString() + "K";
            SelectedChip.vol = chipResource.content.spec.voltagerange;
            package = SelectedChip.package;
            promSize = SelectedChip.PRomSize;
            dromSize = SelectedChip.DRomSize;
            vol = SelectedChip.vol;
        }

        /// <summary>
        /// Loads ConfigMap\{series}\{model}.json into chipResource.
        /// </summary>
        private static void ChipResourceInfoInitial()
        {
            try
            {
                string series = SelectedChip.series;
                string model = SelectedChip.model;
                if(SelectedChip.chipStr == null) return;
                // The path is ConfigMap\{series}\{model}.json, built from the selected series and
                // model. On any error no chip is loaded, not the previous one.
                string path = string.Format(User.UserDataFileFolder + "\\ConfigMap\\{0}\\{1}.json", series, model);
                // For example, series "ALMENEXF1021" with model "E6M6" opens
                // ConfigMap\ALMENEXF1021\E6M6.json.
                using (StreamReader streamReader = new StreamReader(path))
                {
                    using (JsonTextReader jsonTextReader = new JsonTextReader(streamReader))
                    {
                        JObject _jObject = (JObject)JToken.ReadFrom(jsonTextReader);
                        chipResource = JsonConvert.DeserializeObject<ChipResourceFile>(_jObject.ToString());
                    }//using JsonTextReader
                }//using StreamReader

            }
            catch (System.Exception ex)
            {
                chipResource = null;
            }
        }

        public static PROG_CONFIG_TYP GetProgramInfo()
        {
            // In MP-file mode, nothing is rebuilt and the block from an earlier call comes back
            // unchanged.
            if (SourceFile.MPFileEnableFlag) return ProgramConfigInfo;

            DataInfo datainfo = chipResource.content.info;
            // Every array is allocated afresh: 32 hexinfo words, 16 Verifyinfo words, and 64 bytes
            // each for EFPIinfo, custinfo and hexFilename. Slots not written below stay zero.
            ProgramConfigInfo = new PROG_CONFIG_TYP();
            ProgramConfigInfo.hexinfo = new UInt32[32];
            ProgramConfigInfo.EFPIinfo = new byte[64];
            ProgramConfigInfo.Verifyinfo = new UInt32[16];
            ProgramConfigInfo.custinfo = new byte[64];
            ProgramConfigInfo.hexFilename = new byte[64];
            ProgramConfigInfo.autoprogitem = User.GetAutoProgrammeItem();
            for (int i = 0; i < ProgramConfigInfo.hexinfo.Length; i++)
            {
                ProgramConfigInfo.hexinfo[i] = 0u;
            }
            ProgramConfigInfo.proginfoEn = 0x55;
            // The name bytes are copied from index 0. A name longer than 64 bytes would index past
            // hexFilename and throw.
            byte[] inputFileNameArray = SourceFile.GetFileNameByteArray();
            if (inputFileNameArray != null)
            {
                for (int i = 0; i < inputFileNameArray.Length; i++)
                {
                    ProgramConfigInfo.hexFilename[i] = inputFileNameArray[i];
                }
            }

            // HEX_ROM_START and HEX_FLASH_START both hold promstart.
            ProgramConfigInfo.hexinfo[(int)OffsetAddress.HEX_PARM_ADDR.HEX_ROM_START] = datainfo.promstart;
            ProgramConfigInfo.hexinfo[(int)OffsetAddress.HEX_PARM_ADDR.HEX_PAGE_SIZE] = datainfo.prompagesize;
            ProgramConfigInfo.hexinfo[(int)OffsetAddress.HEX_PARM_ADDR.HEX_CHIPID] = datainfo.chipid;
            ProgramConfigInfo.hexinfo[(int)OffsetAddress.HEX_PARM_ADDR.HEX_PADDING] = datainfo.prompading;
            ProgramConfigInfo.hexinfo[(int)OffsetAddress.HEX_PARM_ADDR.HEX_IFX_PAGESIZE] = datainfo.ifxrompagesize;
            ProgramConfigInfo.hexinfo[(int)OffsetAddress.HEX_PARM_ADDR.HEX_DFLASH_BASE] = datainfo.dromstart;
            ProgramConfigInfo.hexinfo[(int)OffsetAddress.HEX_PARM_ADDR.HEX_DFLASH_ROMSIZE] = datainfo.dromsize;
            ProgramConfigInfo.hexinfo[(int)OffsetAddress.HEX_PARM_ADDR.HEX_DFLASH_PAGESIZE] = datainfo.drompagesize;
            ProgramConfigInfo.hexinfo[(int)OffsetAddress.HEX_PARM_ADDR.HEX_START_ADDR] = (UInt32)SourceFile.StartAddress;
            // The stop address is one past the last byte. For example, EndAddress 0x7FFF is stored
            // as 0x8000.
            ProgramConfigInfo.hexinfo[(int)OffsetAddress.HEX_PARM_ADDR.HEX_STOP_ADDR] = (UInt32)(SourceFile.EndAddress + 1);
            ProgramConfigInfo.hexinfo[(int)OffsetAddress.HEX_PARM_ADDR.HEX_VERIFY] = (UInt32)SourceFile.CheckSumVerify;
            ProgramConfigInfo.hexinfo[(int)OffsetAddress.HEX_PARM_ADDR.HEX_FLASH_START] = datainfo.promstart;
            ProgramConfigInfo.hexinfo[(int)OffsetAddress.HEX_PARM_ADDR.HEX_FLASH_SIZE] = datainfo.promsize;
            ProgramConfigInfo.hexinfo[(int)OffsetAddress.HEX_PARM_ADDR.HEX_CheckSumDisplay] = User.TotalCheckSum;

            if (RollNumber.Enable)
            {
                // A Rewritable value of "1" selects 0x35. Any other value stores 0xFFFFFFCA.
                ProgramConfigInfo.hexinfo[(int)OffsetAddress.HEX_PARM_ADDR.HEX_ROLL_CHG_ABLE] = "1" == RollNumber.RollNumberFile.Rewritable ? 0x35u : 0xFFFFFFCAu;
            }
            else
            {
                ProgramConfigInfo.hexinfo[(int)OffsetAddress.HEX_PARM_ADDR.HEX_ROLL_CHG_ABLE] = 0x35u;
            }
            // This line runs only after the MP-file early return has been passed, so here FILETYPE
            // always gets 0x47.
            ProgramConfigInfo.hexinfo[(int)OffsetAddress.HEX_PARM_ADDR.HEX_FILETYPE] = (UInt32)(SourceFile.MPFileEnableFlag ? 0 : 0x47);
            ProgramConfigInfo.hexinfo[(int)OffsetAddress.HEX_PARM_ADDR.HEX_SIGNATURE_EN] = (UInt32)(Signature.Enable ? 0x33 : 0x0);

            // The PIO bytes are copied first, starting at index 0. The named custinfo offsets
            // written next overwrite any copied byte at the same position, so this loop must stay
            // before them. More than 64 PIO bytes would throw.
            for (int i = 0; i < WriterProgramIO.GetPIOConfig().Length; i++)
            {
                ProgramConfigInfo.custinfo[i] = WriterProgramIO.GetPIOConfig()[i];
            }
            ProgramConfigInfo.custinfo[(int)OffsetAddress.CUST_PARM_ADDR.CUST_IOMUX_PORT] = WriterProgramIO.GetPortMode();
            ProgramConfigInfo.custinfo[(int)OffsetAddress.CUST_PARM_ADDR.CUST_IOMUX_VDDSRC] = WriterProgramIO.VDDSource;
            ProgramConfigInfo.custinfo[(int)OffsetAddress.CUST_PARM_ADDR.CUST_INPUT_BAPASS] = 0;
            ProgramConfigInfo.custinfo[(int)OffsetAddress.CUST_PARM_ADDR.CUST_SKIP_IDCHK] = (byte)(User.SkipIDCheck?1u:0);
            ProgramConfigInfo.custinfo[(int)OffsetAddress.CUST_PARM_ADDR.CUST_RST_AFTER_PRG] = (byte)(User.ResetAfterWrite?1u:0);

            // Each delay is stored as two bytes, low byte first, and bits above 16 are dropped.
            // For example, 500 (0x01F4) gives DLY0 = 0xF4 and DLY1 = 0x01.
            ProgramConfigInfo.custinfo[(int)OffsetAddress.CUST_PARM_ADDR.CUST_PWRUP_STABLE_DLY0] = (byte)(User.EnterModeDelay[0] & 0xFF);
            ProgramConfigInfo.custinfo[(int)OffsetAddress.CUST_PARM_ADDR.CUST_PWRUP_STABLE_DLY1] = (byte)((User.EnterModeDelay[0] & 0xFF00) >> 8);

            ProgramConfigInfo.custinfo[(int)OffsetAddress.CUST_PARM_ADDR.CUST_PWRUP_STABLE_DLY2] = (byte)(User.EnterModeDelay[1] & 0xFF);
            ProgramConfigInfo.custinfo[(int)OffsetAddress.CUST_PARM_ADDR.CUST_PWRUP_STABLE_DLY3] = (byte)((User.EnterModeDelay[1] & 0xFF00) >> 8);

            ProgramConfigInfo.custinfo[(int)OffsetAddress.CUST_PARM_ADDR.CUST_PWRUP_STABLE_DLY4] = (byte)(User.EnterModeDelay[2] & 0xFF);
            ProgramConfigInfo.custinfo[(int)OffsetAddress.CUST_PARM_ADDR.CUST_PWRUP_STABLE_DLY5] = (byte)((User.EnterModeDelay[2] & 0xFF00) >> 8);

            ProgramConfigInfo.custinfo[(int)OffsetAddress.CUST_PARM_ADDR.CUST_PWRUP_STABLE_DLY6] = (byte)(User.EnterModeDelay[3] & 0xFF);
            ProgramConfigInfo.custinfo[(int)OffsetAddress.CUST_PARM_ADDR.CUST_PWRUP_STABLE_DLY7] = (byte)((User.EnterModeDelay[3] & 0xFF00) >> 8);

            ProgramConfigInfo.custinfo[(int)OffsetAddress.CUST_PARM_ADDR.CUST_ERROR_CHIPCHECK_SW] = (byte)(User.ErrorChipCheckEnable ? 1u : 0);

            ProgramConfigInfo.EFPIinfo[(int)OffsetAddress.EFPI_PARM_ADDR.PROM_VRF_CMD] = User.GetVryCmd();
            ProgramConfigInfo.EFPIinfo[(int)OffsetAddress.EFPI_PARM_ADDR.PRG_MODE] = User.WriterMode;
            ProgramConfigInfo.EFPIinfo[(int)OffsetAddress.EFPI_PARM_ADDR.PROM_DSRC] = User.PROMSource;
            ProgramConfigInfo.EFPIinfo[(int)OffsetAddress.EFPI_PARM_ADDR.DROM_DSRC] = User.DROMSource;
            ProgramConfigInfo.EFPIinfo[(int)OffsetAddress.EFPI_PARM_ADDR.FROM_DSRC] = User.FROMSource;

            // The chip's own prom_puid is used only when the "Build-In Encrypt" option returns
            // 0xFF. Any other value stores 0x05.
            if (0xFF == Option.GetSelectedValue("Build-In Encrypt"))
                ProgramConfigInfo.EFPIinfo[(int)OffsetAddress.EFPI_PARM_ADDR.PROM_P_UID] = (byte)datainfo.prom_puid;
            else
                ProgramConfigInfo.EFPIinfo[(int)OffsetAddress.EFPI_PARM_ADDR.PROM_P_UID] = 0x05;
            ProgramConfigInfo.EFPIinfo[(int)OffsetAddress.EFPI_PARM_ADDR.PROM_E_UID] = (byte)datainfo.prom_euid;
            ProgramConfigInfo.EFPIinfo[(int)OffsetAddress.EFPI_PARM_ADDR.PROM_R_UID] = (byte)datainfo.prom_ruid;
            // promstart is spread over four bytes, least significant first. For example,
            // 0x08000000 gives 00 00 00 08.
            ProgramConfigInfo.EFPIinfo[(int)OffsetAddress.EFPI_PARM_ADDR.PROM_P_ADDR] = (byte)(datainfo.promstart & 0xFF);
            ProgramConfigInfo.EFPIinfo[(int)OffsetAddress.EFPI_PARM_ADDR.PROM_P_ADDR + 1] = (byte)((datainfo.promstart >> 8) & 0xFF);
            ProgramConfigInfo.EFPIinfo[(int)OffsetAddress.EFPI_PARM_ADDR.PROM_P_ADDR + 2] = (byte)((datainfo.promstart >> 16) & 0xFF);
            ProgramConfigInfo.EFPIinfo[(int)OffsetAddress.EFPI_PARM_ADDR.PROM_P_ADDR + 3] = (byte)((datainfo.promstart >> 24) & 0xFF);

            ProgramConfigInfo.EFPIinfo[(int)OffsetAddress.EFPI_PARM_ADDR.FROM_P_UID] = (byte)(datainfo.from_puid);
            ProgramConfigInfo.EFPIinfo[(int)OffsetAddress.EFPI_PARM_ADDR.FROM_E_UID] = (byte)(datainfo.from_euid);
            ProgramConfigInfo.EFPIinfo[(int)OffsetAddress.EFPI_PARM_ADDR.FROM_K_UID] = (byte)(datainfo.from_kuid);
            ProgramConfigInfo.EFPIinfo[(int)OffsetAddress.EFPI_PARM_ADDR.FROM_R_UID] = (byte)(datainfo.from_ruid);
            // ifxromstart uses the same least-significant-first layout over four bytes.
            ProgramConfigInfo.EFPIinfo[(int)OffsetAddress.EFPI_PARM_ADDR.FROM_P_ADDR] = (byte)(datainfo.ifxromstart & 0xFF);
            ProgramConfigInfo.EFPIinfo[(int)OffsetAddress.EFPI_PARM_ADDR.FROM_P_ADDR + 1] = (byte)((datainfo.ifxromstart >> 8) & 0xFF);
            ProgramConfigInfo.EFPIinfo[(int)OffsetAddress.EFPI_PARM_ADDR.FROM_P_ADDR + 2] = (byte)((datainfo.ifxromstart >> 16) & 0xFF);
            ProgramConfigInfo.EFPIinfo[(int)OffsetAddress.EFPI_PARM_ADDR.FROM_P_ADDR + 3] = (byte)((datainfo.ifxromstart >> 24) & 0xFF);

            ProgramConfigInfo.EFPIinfo[(int)OffsetAddress.EFPI_PARM_ADDR.DROM_P_UID] = (byte)(datainfo.drom_puid);
            ProgramConfigInfo.EFPIinfo[(int)OffsetAddress.EFPI_PARM_ADDR.DROM_E_UID] = (byte)(datainfo.drom_euid);
            ProgramConfigInfo.EFPIinfo[(int)OffsetAddress.EFPI_PARM_ADDR.DROM_K_UID] = (byte)(datainfo.drom_kuid);
            ProgramConfigInfo.EFPIinfo[(int)OffsetAddress.EFPI_PARM_ADDR.DROM_R_UID] = (byte)(datainfo.drom_ruid);
            return ProgramConfigInfo;
        }

        /// <summary>
        /// GetProgramInfo must have built the block first, or hexinfo is null. This overwrites only
        /// HEX_CheckSumDisplay.
        /// </summary>
        public static void SetTotalCheckSum(UInt32 totalCheckSum)
        {
            ProgramConfigInfo.hexinfo[(int)OffsetAddress.HEX_PARM_ADDR.HEX_CheckSumDisplay] = totalCheckSum;
        }
    }

    /// <summary>
    /// The shape of ChipModel.json: a version string and a list of series entries.
    /// ConvertResourceFileToLocal reads the same "version" token straight from the JSON.
    /// </summary>
    public class ChipModelFile
    {
        /// <summary>
        /// Compared only as text, so any difference replaces the local file. For example, "1.10"
        /// against "1.9" counts as changed, and so does an older bundled version.
        /// </summary>
        public string version { get; set; }
        public List<SeriesItem> content { get; set; }
    }
}
