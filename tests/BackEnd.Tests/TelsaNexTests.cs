/*
 * Tests the TelsaNex configuration and file helpers against the real ConfigHelper directory. They
 * cover SMTP settings saved to and loaded from the CONFIG file, finding Azure application files by
 * name, and daily log file names. Files the tests create are deleted in finally blocks, so the
 * next run starts from the same state.
 */
using System;
using System.IO;
using System.Linq;
using Newtonsoft.Json;
using TelsaNex;
using Xunit;

namespace BackEnd.Tests
{
    /// <summary>
    /// One class, so that its tests share the service's directory one at a time.
    /// </summary>
    public class TelsaNexTests
    {
        [Fact]
        public void SettingsSaveLoadAndDefault()
        {
            Directory.CreateDirectory(ConfigHelper.DIRECTORY);
            // With no config file present, the constructor falls back to defaults, port 25 among
            // them.
            File.Delete(ConfigHelper.CONFIG);
            try
            {
                Assert.Equal(25u, new SmtpEmailServiceConfig().ConfigModel.Port);

                var config = new SmtpEmailServiceConfig();
                config.ConfigModel.Port = 2525;
                config.ConfigModel.ServerWhiteList.Add("relay.northwind.example");
                config.ConfigModel.ErrorMailTo = "ops@northwind.example";
                // Save writes the model to CONFIG, and a new instance reads it back, so the
                // constructor loads an existing file.
                config.Save();

                var loaded = new SmtpEmailServiceConfig().ConfigModel;
                Assert.Equal(2525u, loaded.Port);
                Assert.Equal(new[] { "relay.northwind.example" }, loaded.ServerWhiteList);
                Assert.Equal("ops@northwind.example", loaded.ErrorMailTo);

                // A truncated JSON file is not replaced by defaults: the constructor lets the
                // Json.NET exception through.
                File.WriteAllText(ConfigHelper.CONFIG, "{\"Port\": ");
                Assert.ThrowsAny<JsonException>(() => new SmtpEmailServiceConfig());
            }
            finally
            {
                File.Delete(ConfigHelper.CONFIG);
            }
        }

        [Fact]
        public void PathsAndNames()
        {
            Directory.CreateDirectory(ConfigHelper.DIRECTORY);
            // Both names starting with Azure are expected to be found, in either spelling, and
            // Other.json is not; empty files suffice, as only names are compared.
            var names = new[] { "AzureApplication1.json", "AzureAplication2.json", "Other.json" };
            foreach (var name in names)
            {
                File.WriteAllText(Path.Combine(ConfigHelper.DIRECTORY, name), "");
            }
            try
            {
                Assert.Equal(names.Take(2).OrderBy(n => n), ConfigHelper.ApplicationPaths.Select(Path.GetFileName).OrderBy(n => n));
            }
            finally
            {
                foreach (var name in names)
                {
                    File.Delete(Path.Combine(ConfigHelper.DIRECTORY, name));
                }
            }

            // Log names depend on the day alone, in dd.MM.yyyy form: any time on the same day
            // gives the same path, and the next day a different one.
            var morning = ConfigHelper.GetLogFileName(new DateTime(2024, 3, 3, 8, 0, 0));
            Assert.Equal("log.03.03.2024.txt", Path.GetFileName(morning));
            Assert.Equal(morning, ConfigHelper.GetLogFileName(new DateTime(2024, 3, 3, 23, 59, 0)));
            Assert.NotEqual(morning, ConfigHelper.GetLogFileName(new DateTime(2024, 3, 4)));
        }
    }
}
