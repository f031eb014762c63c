// Stand-in for the host's config engine: a setting is read from the environment variable <section>_<key>.
using System;

namespace ManagedConfigEngine
{
    public class ConfigEngine
    {
        public static ConfigEngine Instance { get; } = new ConfigEngine();

        /// <summary>The setting's value, or null when it is unset.</summary>
        public string GetValue(string section, string key)
        {
            return Environment.GetEnvironmentVariable(section + "_" + key);
        }
    }
}
