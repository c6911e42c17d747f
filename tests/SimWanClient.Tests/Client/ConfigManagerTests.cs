using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Xml.Linq;
using SimWanClient.mileFen.Dalrelio.Common;
using Xunit;

namespace SimWanClient.Tests
{
    // The local @config/app.xml: a relative value is joined to its section's server attribute, which
    // points at the server replacement on this machine.
    public class ConfigManagerTests
    {
        [Fact]
        public void LocalConfigUrlsStartWithTheServerAttribute()
        {
            XElement configs = XElement.Load(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "@config", "app.xml")).Element("configs");
            string server = configs.Attribute("server").Value;
            Func<string, string> value = name => configs.Elements().First(p => p.Attribute("name").Value == name).Value;

            string shareConfig;
            string appConfig = ConfigManager.GetLocalAppConfig(out shareConfig);

            Assert.Equal(server + value("ClientAppConfig"), appConfig);
            Assert.Equal(server + value("ClientShareConfig"), shareConfig);
            Assert.True(new Uri(appConfig).IsLoopback);
        }

        // The two documents fetched from the server: a name is read from the section asked for,
        // and an absolute address is kept whatever its scheme.
        [Fact]
        public void ServerValuesComeFromTheirOwnSection()
        {
            Load("_serverAppConfig", "<app><linkers server='http://server/'><add name='Site'>https://localhost/pages/</add><add name='Pic'>pages/pic</add></linkers></app>");
            Load("_shareConfig", "<share><shareInfo server='http://server/'><add name='Pic'>share/pic</add></shareInfo></share>");

            Assert.Equal("https://localhost/pages/", ConfigManager.GetAppConfig("linkers", "Site", true));
            Assert.Equal("http://server/pages/pic", ConfigManager.GetAppConfig("linkers", "Pic", true));
            Assert.Equal("http://server/share/pic", ConfigManager.GetAppConfig("shareInfo", "Pic", false));
        }

        private static void Load(string field, string xml)
        {
            typeof(ConfigManager).GetField(field, BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, XElement.Parse(xml));
        }
    }
}
