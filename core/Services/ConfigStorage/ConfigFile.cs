using System.IO;
using Newtonsoft.Json;

namespace PellaRa.BridaRa.Services.ConfigStorage
{
    /// <summary>
    /// The files under the config folder. Its getters for the instrument's correction files and
    /// the dye table (GetCrosstalkFile, GetFlrProportionFile, GetDyeFile) name model types and sit
    /// beside those types, in another part of this class.
    /// </summary>
    public partial class ConfigFiles
    {
        private readonly string dir;

        public ConfigFiles(string dir)
        {
            this.dir = dir;
        }

        /// <summary>The JSON file at the path under the config folder.</summary>
        public ConfigFile<T> GetFile<T>(params string[] parts)
        {
            return new ConfigFile<T>(Path.Combine(dir, Path.Combine(parts)));
        }
    }

    /// <summary>One model kept as a JSON file.</summary>
    public class ConfigFile<T>
    {
        public ConfigFile(string path)
        {
            Path = path;
        }

        public string Path { get; private set; }

        /// <summary>The model read by the last Load.</summary>
        public T Model { get; private set; }

        public bool Exists()
        {
            return File.Exists(Path);
        }

        public ConfigFile<T> Load()
        {
            Model = JsonConvert.DeserializeObject<T>(File.ReadAllText(Path));
            return this;
        }

        public void Save(T model)
        {
            Directory.CreateDirectory(System.IO.Path.GetDirectoryName(System.IO.Path.GetFullPath(Path)));
            File.WriteAllText(Path, JsonConvert.SerializeObject(model, Formatting.Indented));
            Model = model;
        }
    }
}
