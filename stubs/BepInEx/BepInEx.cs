// Stand-in for BepInEx, the mod loader: BaseUnityPlugin with its Logger, the BepInPlugin attribute and
// a ManualLogSource that writes to the console.
using System;
using System.Reflection;
using BepInEx.Logging;

namespace BepInEx
{
    [AttributeUsage(AttributeTargets.Class)]
    public class BepInPlugin : Attribute
    {
        public string GUID { get; }
        public string Name { get; }
        public Version Version { get; }
        public BepInPlugin(string GUID, string Name, string Version) { this.GUID = GUID; this.Name = Name; this.Version = new Version(Version); }
    }

    public abstract class BaseUnityPlugin
    {
        /// <summary>The plug-in's log, named after its BepInPlugin attribute (its class name without one).</summary>
        protected ManualLogSource Logger { get; }
        protected BaseUnityPlugin()
        {
            BepInPlugin info = GetType().GetCustomAttribute<BepInPlugin>();
            Logger = new ManualLogSource(info?.Name ?? GetType().Name);
        }
    }
}

namespace BepInEx.Logging
{
    public class ManualLogSource
    {
        public string SourceName { get; }
        public ManualLogSource(string sourceName) { SourceName = sourceName; }
        public void LogDebug(object data) => Log("Debug", data);
        public void LogError(object data) => Log("Error", data);
        private void Log(string level, object data) => Console.WriteLine($"[{level,-7}:{SourceName,10}] {data}");
    }
}
