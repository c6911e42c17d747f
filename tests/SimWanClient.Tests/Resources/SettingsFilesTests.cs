/*
 * Checks the shipped settings and data files in the form their readers take. The appSettings
 * values must parse as the code parses them, referenced files must exist, ConfigManager's title
 * and exam lookups must load, and the license text must not be empty.
 */
using System;
using System.IO;
using System.Linq;
using System.Text;
using System.Xml.Linq;
using SimWanClient.mileFen.Dalrelio.Common;
using Xunit;

namespace SimWanClient.Tests
{
    // The settings and data files shipped with the client, in the form their readers take.
    public class SettingsFilesTests
    {
        private static string AppPath(string relative)
        {
            // Settings use backslash separators; they are turned into the platform's separator
            // before joining with APP_PATH.
            return Path.Combine(ResourceUtil.APP_PATH, relative.Replace('\\', Path.DirectorySeparatorChar));
        }

        [Fact]
        public void AppSettingsParseAsTheCodeReadsThem()
        {
            // The assembly's own .config file sits next to it. Single throws if a key is missing
            // or repeated.
            XElement config = XElement.Load(typeof(ConfigManager).Assembly.Location + ".config");
            Func<string, string> setting = key => config.Element("appSettings").Elements("add").Single(e => e.Attribute("key").Value == key).Attribute("value").Value;

            // These parses throw on a malformed value, which fails the test; their results are not
            // checked.
            bool.Parse(setting("IsShowLogConsole"));
            bool.Parse(setting("isShowControlBtn"));
            Convert.ToInt32(setting("VolumeLevel"));
            Assert.True(int.Parse(setting("UpOnlineTime")) > 0);
            Assert.True(int.Parse(setting("ProductId")) > 0);
            Assert.True(File.Exists(AppPath(setting("HelpFile"))));
            Assert.True(File.Exists(AppPath(setting("AboutFile"))));
            Assert.NotNull(config.Element("log4net").Element("root"));
        }

        [Fact]
        public void ReadTitleAndExamSettingsLoad()
        {
            // A known section must give some text, while an unknown exam type gives an empty
            // string rather than throwing.
            Assert.NotEqual(string.Empty, ConfigManager.GetReadTitleSetting("SpeakRead"));
            Assert.Equal(string.Empty, ConfigManager.GetExamSetting("None", "TNodeShow"));
        }

        [Fact]
        public void LicenseTextIsShipped()
        {
            // The license is read with Encoding.Default, and whitespace alone counts as empty.
            Assert.NotEqual(string.Empty, File.ReadAllText(AppPath("license.txt"), Encoding.Default).Trim());
        }
    }
}
