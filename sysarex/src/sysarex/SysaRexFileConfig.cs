/*
 * Loads and saves the user's settings as indented JSON through Newtonsoft.Json, and caches the
 * deserialized object in m_cfg. ReadData without an argument serves that cache once it is loaded.
 * The Get and Save helpers reload from disk first, so that a single field is changed on the file's
 * current content. A missing file is first written with the defaults of SysaRexFileCfg. The
 * classes below are plain public fields that map one to one onto the JSON's properties.
 */
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using Newtonsoft.Json;

namespace sysarex
{
    /// <summary>
    /// The user's file config (JSON in the user's program data folder), written with its defaults when missing.
    /// </summary>
    public class SysaRexFileConfig
    {
        /// <summary>
        /// Null until the first ReadData. A reload replaces it with a new object, so references
        /// handed out earlier keep the old values.
        /// </summary>
        private SysaRexFileCfg m_cfg = null;

        public static string ConfigPath()
        {
            return Path.Combine(Program.GetUserDataFolder(), "sysarex.json");
        }

        public SysaRexFileCfg ReadData()
        {
            return ReadData(false);
        }

        /// <summary>Returns the config read before, or reads the file again when Reload is set.</summary>
        public SysaRexFileCfg ReadData(bool Reload)
        {
            if (m_cfg == null || Reload)
            {
                if (!File.Exists(ConfigPath()))
                {
                    // Writes the defaults so that the read below always finds a file.
                    Save(new SysaRexFileCfg());
                }
                // Json.NET starts from SysaRexFileCfg's field initializers, so a property absent
                // from the file keeps its default.
                m_cfg = JsonConvert.DeserializeObject<SysaRexFileCfg>(File.ReadAllText(ConfigPath()));
            }
            return m_cfg;
        }

        public void SaveCurrentMode(string Mode)
        {
            // Reloading makes cfg the same object as m_cfg, so the cache already holds the new
            // mode once Save has written it.
            SysaRexFileCfg cfg = ReadData(true);
            cfg.DefaultMode = Mode;
            Save(cfg);
        }

        public bool GetCurrentCollectionState()
        {
            return ReadData(true).CollectionState;
        }

        public void SaveCurrentCollectionState(bool State)
        {
            SysaRexFileCfg cfg = ReadData(true);
            cfg.CollectionState = State;
            Save(cfg);
        }

        private void Save(SysaRexFileCfg cfg)
        {
            // Rewrites the whole file, so every field of cfg is stored, not only the changed one.
            File.WriteAllText(ConfigPath(), JsonConvert.SerializeObject(cfg, Formatting.Indented));
        }
    }

    public class SysaRexFileCfg
    {
        public string DefaultMode = "outlook";
        public bool Customizable = true;
        public bool CollectionState = false;
        public SysaRexMenuItemsConfiguration MenuItemsConfiguration = new SysaRexMenuItemsConfiguration();
    }

    public class SysaRexMenuItemsConfiguration
    {
        public bool OutlookVisible = true;
        public bool WebclientVisible = true;
        public bool NotesVisible = true;
        public List<SysaRexMenuItemCustom> CustomItems = new List<SysaRexMenuItemCustom>();
        public SysaRexQueueConfig Queue = new SysaRexQueueConfig();
    }

    public class SysaRexMenuItemCustom
    {
        public string Name;
        public string Executable;
        // The icon's image file; without one the item shows no image.
        [JsonProperty("Icon")]
        public string IconFile;

        /// <summary>
        /// Only the path goes into the JSON, under the name "Icon". The image is built on each
        /// read.
        /// </summary>
        [JsonIgnore]
        public Image Icon
        {
            get
            {
                // Each access loads a new Image from disk. Any failure, such as a missing path or
                // an unreadable file, yields null.
                try { return Image.FromFile(IconFile); }
                catch { return null; }
            }
        }
    }

    public class SysaRexQueueConfig
    {
        public int MaxDays = 7;
    }
}
