/*
 * Tests start the model through Program.Start, which fills the user data folder, then check the
 * files it unpacks, the series and model lists, the spec and options of a chosen chip, and when
 * the local chip model file is replaced. The tests share that folder and the static ConfigResource
 * state. A test that moves or edits a file either puts it back or leaves it for AddConfigMapFile
 * to handle.
 */
using Newtonsoft.Json.Linq;
using PRIROLOR.Model;
using System.IO;
using System.Linq;
using System.Reflection;
using Xunit;

namespace PRIROLOR.Tests
{
    public class StartTests
    {
        /// <summary>
        /// Names are given with a leading backslash and appended as they stand, so the result is
        /// the user data folder followed by that exact text.
        /// </summary>
        private static string DataFile(string name)
        {
            return User.UserDataFileFolder + name;
        }

        [Fact]
        public void StartUnpacksTheResourcesAndListsTheSeries()
        {
            Program.Start();
            Assert.True(File.Exists(DataFile("\\ConfigMap\\ChipModel.json")));
            Assert.True(File.Exists(DataFile("\\ConfigMap\\ALMENEXF1021\\E6M6.json")));
            Assert.True(File.Exists(DataFile("\\ConfigMap\\ALMENEXF1101\\C8T61.json")));
            Assert.True(File.Exists(DataFile("\\FirmwareFile\\app20220915.fw")));
            Assert.True(File.Exists(DataFile("\\FirmwareFile\\phder20211129.hfw")));
            Assert.True(File.Exists(DataFile("\\AttachFile\\用户手册.pdf")));
            Assert.Equal(new[] { "ALMENEXF1021", "ALMENEXF1022", "ALMENEXF1023", "ALMENEXF103", "ALMENEXF1101", "ALMENEXF1102",
                                 "ALMENEXF1103", "ALMENEXF1104", "ALMENEXF171", "ALMENEXF172", "ALMENEXS003" }, ConfigResource.GetSeries().Values);
        }

        [Fact]
        public void EveryModelHasAChipFile()
        {
            Program.Start();
            // Reflection lists the byte-array properties of the resources class. Each model needs
            // one named after its series without its leading prefix, followed by the model name;
            // for example, series ALMENEXF1022 with model F8U6 needs F1022F8U6.
            var names = typeof(PRIROLOR.Properties.Resources).GetProperties(BindingFlags.NonPublic | BindingFlags.Static)
                .Where(x => x.PropertyType == typeof(byte[])).Select(x => x.Name).ToList();
            int models = 0;
            foreach (string series in ConfigResource.GetSeries().Values)
            {
                foreach (string model in ConfigResource.GetModels(series).Values)
                {
                    Assert.Contains(series.Replace("ALMENEX", "") + model, names);
                    Assert.True(File.Exists(DataFile($"\\ConfigMap\\{series}\\{model}.json")), series + model);
                    models++;
                }
            }
            // The fixed total also fails the test when a model drops out of both the model lists
            // and the resources, which the per-model checks alone would miss.
            Assert.Equal(76, models);
        }

        [Fact]
        public void ChoosingAChipGivesItsSpecAndOptions()
        {
            Program.Start();
            // The ref arguments start as null, so each Assert shows a value that GetChipResource
            // itself wrote.
            string package = null, promSize = null, dromSize = null, vol = null;
            ConfigResource.GetChipResource("ALMENEXF1022", "F8U6", ref package, ref promSize, ref dromSize, ref vol);
            Assert.Equal(new[] { "QFN20", "64K", "2K", "1.8~5.5" }, new[] { package, promSize, dromSize, vol });
            Assert.Equal("APT32F102", ConfigResource.chipResource.content.info.chipstr);
            Assert.Equal(new[] { "WatchDog", "ResetPin" }, Option.GetUserOptions("ALMENEXF1022").Select(x => x.GetItemName));
            Assert.Equal(new[] { "DISABLE", "ENABLE" }, Option.GetProtectionOptions("ALMENEXF1022").First(x => x.GetItemName == "Build-In Encrypt").GetOptions);

            ConfigResource.GetChipResource("ALMENEXF172", "K4T6", ref package, ref promSize, ref dromSize, ref vol);
            Assert.Equal(new[] { "LQFP32", "16K", "4K", "2.4~5.5" }, new[] { package, promSize, dromSize, vol });
            // DFlash.MaxSize follows the chosen chip: the K4T6 spec lists 4K of data flash, and
            // the test expects 4096 bytes.
            Assert.Equal(4096u, DFlash.MaxSize);
            var user = Option.GetUserOptions("ALMENEXF172");
            Assert.Equal(new[] { "4K", "2K", "1K", "0K" }, user.First(x => x.GetItemName == "DFlash").GetOptions);
            Assert.Equal(new[] { "DISABLE", "PA0.0", "PC0.1" }, user.First(x => x.GetItemName == "ResetPin").GetOptions);

            // A chip whose file can't be read is not shown with the last chip's spec.
            string file = DataFile("\\ConfigMap\\ALMENEXF1022\\F8U6.json");
            // Moving the chip file aside makes it unreadable; finally moves it back, so later
            // tests still find it even if an Assert fails.
            File.Move(file, file + ".off");
            try
            {
                package = null;
                ConfigResource.GetChipResource("ALMENEXF1022", "F8U6", ref package, ref promSize, ref dromSize, ref vol);
                Assert.False(ConfigResource.Enable);
                // package was reset to null just before the call, so Null proves nothing was
                // written rather than that an old value was kept.
                Assert.Null(package);
            }
            finally
            {
                File.Move(file + ".off", file);
            }
            // Choosing K4T6 again leaves the static chip state on a readable chip after the failed
            // choice.
            ConfigResource.GetChipResource("ALMENEXF172", "K4T6", ref package, ref promSize, ref dromSize, ref vol);
        }

        [Fact]
        public void ALocalChipModelIsReplacedOnlyWhenItsVersionDiffers()
        {
            Program.Start();
            string path = DataFile("\\ConfigMap\\ChipModel.json");
            // AddConfigMapFile is private and is reached through reflection; it is the step that
            // writes ChipModel.json from the packaged copy.
            MethodInfo unpack = typeof(ConfigResource).GetMethod("AddConfigMapFile", BindingFlags.NonPublic | BindingFlags.Instance);
            JObject local = JObject.Parse(File.ReadAllText(path));
            // The emptied local copy keeps the packaged version string, so the call is expected to
            // leave it untouched and still empty.
            local["content"] = new JArray();
            File.WriteAllText(path, local.ToString());
            unpack.Invoke(ConfigResource.GetInstance(), null);
            Assert.Empty(JObject.Parse(File.ReadAllText(path))["content"]);

            // With a different version string the call replaces the file, and the packaged content
            // holds 11 entries, the same count as the series list checked in the first test.
            local["version"] = "PRIROLOR V0.9.0";
            File.WriteAllText(path, local.ToString());
            unpack.Invoke(ConfigResource.GetInstance(), null);
            Assert.Equal(11, JObject.Parse(File.ReadAllText(path))["content"].Count());
        }
    }
}
