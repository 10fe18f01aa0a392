using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;
using System.Threading.Tasks;
using CyreTro.Os.App;
using CyreTro.Xen;
using meldaTo;

namespace evtaFen
{
    /// <summary>
    /// Implementation of ISettings using a JSON file stored on an IFileSystem
    /// </summary>
    public class Settings : ISettings, IDisposable
    {
        /// <summary>
        /// Timeout between flush calls
        /// </summary>
        internal const uint kModeratorTimeoutMilliseconds = 250;

        private const string kDefaultSettingsFilename = "settings.json";
        private const string kDefaultSettingsFolder = "";

        private IDictionary<string, Object> iSettings;
        private string iJsonOutput;
        private meldaTo.ILog iLog;
        private IFileSystem iFileSystem;
        private IFile iFile;
        private Object iSettingsLock;
        private IModerator iModerator;
        private bool iDirty;

        /// <summary>
        /// Construct using default folder and file
        /// </summary>
        /// <param name="aFileSystem">The file system to use for save/load operations</param>
        /// <param name="aLog">Logging utility for general logging and error logging</param>
        public Settings(IFileSystem aFileSystem, meldaTo.ILog aLog, uint flushTimeout = kModeratorTimeoutMilliseconds)
        {
            Init(aFileSystem, aLog, flushTimeout);
            this.iFile = Task.Run(() => CreateSettingsFile(kDefaultSettingsFolder, kDefaultSettingsFilename)).Result;
            this.Load();
        }

        /// <summary>
        /// Construct using specific folder and file names
        /// </summary>
        /// <param name="aFileSystem">The file system to use for save/load operations</param>
        /// <param name="aLog">Logging utility for general logging and error logging</param>
        /// <param name="aFolder">The folder name containing the settings file</param>
        /// <param name="aFile">The settings file name to use</param>
        public Settings(IFileSystem aFileSystem, meldaTo.ILog aLog, string aFolder, string aFile, uint flushTimeout = kModeratorTimeoutMilliseconds)
        {
            Init(aFileSystem, aLog, flushTimeout);
            this.iFile = Task.Run(() => CreateSettingsFile(aFolder, aFile)).Result;
            this.Load();
        }

        /// <summary>
        /// Construct from an exiting file stored on a file system. Open file if it exists or create new file
        /// </summary>
        /// <param name="aFileSystem">The file system to use for save/load operations</param>
        /// <param name="aLog">Logging utility for general logging and error logging</param>
        /// <param name="aFile">The settings file</param>
        public Settings(IFileSystem aFileSystem, meldaTo.ILog aLog, IFile aFile, uint flushTimeout = kModeratorTimeoutMilliseconds)
        {
            Init(aFileSystem, aLog, flushTimeout);
            iFile = aFile;
            Load();
        }

        private void Init(IFileSystem aFileSystem, meldaTo.ILog aLog, uint flushTimeout)
        {
            this.iFileSystem = aFileSystem;            
            this.iLog = aLog;
            this.iSettingsLock = new Object();
            this.iSettings = new Dictionary<string, object>();
            this.iModerator = new ModeratorWaitUntilQuiet(flushTimeout, Flush);
        }

        /// <summary>
        /// Gets a setting value for a given key
        /// </summary>
        /// <param name="aKey">The key to look up</param>
        /// <param name="aDefault">A default value to use if the key doesn't exist</param>
        /// <returns>Either the current value from the settings file or the given default</returns>
        public T GetValueOrDefault<T>(string aKey, T aDefault)
        {
            lock (iSettingsLock)
            {
                if (iSettings.ContainsKey(aKey))
                {
                    var obj = iSettings[aKey];
                    
                    if (obj is T)
                    {
                        return (T)iSettings[aKey];
                    }
                    else
                    {
                        try
                        {
                            return (T)Convert.ChangeType(obj, typeof(T));
                        }
                        catch (InvalidCastException)
                        {
                            try
                            {
                                return (T)(obj is string name ? Enum.Parse(typeof(T), name, true) : Enum.ToObject(typeof(T), obj));
                            }
                            catch (ArgumentException)
                            {
                                return aDefault;
                            }
                        }
                        catch (FormatException)
                        {
                            return aDefault;
                        }
                        catch (OverflowException)
                        {
                            return aDefault;
                        }
                    }
                    
                }

                return aDefault;
            }
        }

        /// <summary>
        /// Set or update a value for a given key in the settings file.<br/>
        /// The change is written to the file after a short quiet period, or on Flush().
        /// </summary>
        /// <param name="aKey">A key to find the value for</param>
        /// <param name="aValue">The value to set</param>        
        public void AddOrUpdateValue<T>(string aKey, T aValue)
        {
            lock (iSettingsLock)
            {
                iSettings[aKey] = aValue;
                this.Save();
            }
        }

        /// <summary>
        /// Get the JSON representation of the settings file.
        /// </summary>
        public string ToJson
        {
            get
            {
                lock (iSettingsLock)
                {
                    return iJsonOutput;
                }
            }
        }

        internal void Load()
        {
            string settingsFile = null;

            lock (iFile)
            {
                try
                {
                    settingsFile = Task.Run(() => iFile.ReadAllTextAsync()).Result;
                }
                catch(AggregateException ae)
                {
                    ae.Handle(e => true);
                    iLog.Write("Settings failed to load:", ae.GetBaseException());
                }
            }

            if (settingsFile != null)
            {
                lock (iSettingsLock)
                {
                    try
                    {
                        iJsonOutput = settingsFile;
                        if(iJsonOutput != String.Empty)
                        {
                            var jsonSettings =
                                                new JsonSerializerSettings
                                                {
                                                    TypeNameHandling = TypeNameHandling.Objects,
                                                    SerializationBinder = new SettingsTypesBinder(),
                                                    Converters = GetConverters()
                                                };


                            iSettings = JsonConvert.DeserializeObject<Dictionary<string, Object>>(iJsonOutput, jsonSettings);
                        }
                        else
                        {
                            iSettings = new Dictionary<string, Object>();
                        }
                    }
                    catch (JsonException e)
                    {
                        iLog.Write("Settings failed to deserialize:", e);
                    }
                }
            }
        }

        private void Save()
        {
            lock (iSettingsLock)
            {
                try
                {
                    var jsonSettings =
                                        new JsonSerializerSettings
                                        {
                                            TypeNameHandling = TypeNameHandling.Objects,
                                            Formatting = Formatting.Indented,
                                            Converters = GetConverters()
                                        };

                    iJsonOutput = JsonConvert.SerializeObject(iSettings, jsonSettings);
                    iDirty = true;
                    iModerator.Signal();
                }
                catch (JsonException e)
                {
                    iLog.Write("Settings failed to serialize:" + e);
                }
            }
        }

        /// <summary>
        /// Save all uncommitted changes to the settings file.        
        /// </summary>
        public void Flush()
        {
            string jsonToFlush = string.Empty;
            bool flushRequired = false;

            lock (iSettingsLock)
            {
                jsonToFlush = iJsonOutput;
                flushRequired = iDirty;
                iDirty = false;
            }    

            if (flushRequired)
            {
                try
                {
                    lock (iFile)
                    {
                        Task.Run(() => iFile.WriteAllTextAsync(jsonToFlush)).Wait();
                    }
                }
                catch (AggregateException ae)
                {
                    ae.Handle(e => true);
                    iLog.Write("Settings failed to write to file:", ae.GetBaseException());
                }
            }
        }

        /// <summary>
        /// Converter defaults for serialization and deserialization. 
        /// Descendants should override this to include additional converters 
        /// that don't work by default
        /// </summary>
        /// <returns>default converters</returns>
        public virtual JsonConverter[] GetConverters()
        {
            return new JsonConverter[]
            {
            };
        }

        private async Task<IFile> CreateSettingsFile(string aFolderName, string aFilename)
        {
            var folder = await this.iFileSystem.CreateLocalApplicationStorage();

            if (!String.IsNullOrEmpty(aFolderName))
            {
                foreach (var f in aFolderName.Split(this.iFileSystem.DirectorySeparator))
                {
                    folder = await folder.CreateFolderAsync(f, EFileSystemCollisionOption.OpenIfExists);
                }
            }

            return await folder.CreateFileAsync(aFilename, EFileSystemCollisionOption.OpenIfExists);
        }

        /// <summary>
        /// Flush pending changes and release the moderator
        /// </summary>
        public void Dispose()
        {
            Flush();
            ((IDisposable)iModerator).Dispose();
        }

        /// <summary>
        /// The file names the type of each value it holds, and only the types settings are made of are created from it:
        /// the app's own types and the framework's generic collections of them. Any other type of the framework is
        /// refused, and the file then fails to load as a damaged one does.
        /// </summary>
        private class SettingsTypesBinder : DefaultSerializationBinder
        {
            public override Type BindToType(string assemblyName, string typeName)
            {
                var type = base.BindToType(assemblyName, typeName);
                if (!IsSettingsType(type))
                {
                    throw new JsonSerializationException("Settings hold no value of type " + type);
                }
                return type;
            }

            private static bool IsSettingsType(Type aType)
            {
                var ns = aType.Namespace ?? string.Empty;
                if (aType.IsPrimitive || aType.IsEnum || aType == typeof(string) || aType == typeof(object)
                    || !(ns == "System" || ns.StartsWith("System.") || ns == "Microsoft" || ns.StartsWith("Microsoft.")))
                {
                    return true;
                }
                return aType.IsGenericType && typeof(System.Collections.IEnumerable).IsAssignableFrom(aType) && aType.GetGenericArguments().All(IsSettingsType);
            }
        }
    }
}
