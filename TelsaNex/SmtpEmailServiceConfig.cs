/*
 * Persists ConfigModel as JSON at ConfigHelper.CONFIG. The constructor loads at once, so
 * ConfigModel is set as soon as an instance exists, and Save rewrites the whole file.
 */
using Newtonsoft.Json;
using System.IO;

namespace TelsaNex
{
    public class SmtpEmailServiceConfig : ISmtpEmailServiceConfig
    {

        public ConfigModel ConfigModel
        {
            get;
            set;
        }

        public SmtpEmailServiceConfig()
        {
            Load();
        }
        public void Load()
        {
            //Check if File exists and create default if not
            if (File.Exists(ConfigHelper.CONFIG))
            {
                var configstring = File.ReadAllText(ConfigHelper.CONFIG);
                // Properties missing from the JSON keep ConfigModel's defaults; file text of just
                // "null" leaves ConfigModel null.
                this.ConfigModel = JsonConvert.DeserializeObject<ConfigModel>(configstring);
            }
            else
                this.ConfigModel = new ConfigModel();
        }

        public void Save()
        {
            var configstring = JsonConvert.SerializeObject(this.ConfigModel);
            // Replaces any existing content, and throws if DIRECTORY does not exist.
            File.WriteAllText(ConfigHelper.CONFIG, configstring);
        }
    }
}
