// Stand-in for the parts of BepInEx that the mod uses; not BepInEx itself.
using System;
using System.Reflection;

namespace BepInEx;

[AttributeUsage(AttributeTargets.Class)]
public class BepInPlugin : Attribute
{
    public string GUID, Name, Version;
    public BepInPlugin(string GUID, string Name, string Version) { this.GUID = GUID; this.Name = Name; this.Version = Version; }
}

public class ManualLogSource
{
    private readonly string sourceName;
    public ManualLogSource(string sourceName) => this.sourceName = sourceName;
    /// <summary>
    /// Prints straight to the console; BepInEx hands it to its log listeners.
    /// </summary>
    public void LogInfo(object data) => Console.WriteLine($"[Info   :{sourceName,10}] {data}");
}

public abstract class BaseUnityPlugin
{
    protected ManualLogSource Logger { get; }
    protected BaseUnityPlugin() => Logger = new ManualLogSource(GetType().GetCustomAttribute<BepInPlugin>().Name);
}
