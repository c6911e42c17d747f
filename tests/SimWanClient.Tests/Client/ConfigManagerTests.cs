using System;
using System.IO;
using System.Linq;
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
    }
}
