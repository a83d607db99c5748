// Stand-in for the game's add-on loading, scenarios, save nodes, events, clock and calendar.
using System;
using System.Collections.Generic;
using System.Text;
using UnityEngine;

[AttributeUsage(AttributeTargets.Class)]
public class KSPAddon : Attribute
{
    public enum Startup { SpaceCentre }
    /// <summary>
    /// Both arguments are dropped here, whereas the game's attribute keeps them and its loader uses
    /// them to choose when to create the class.
    /// </summary>
    public KSPAddon(Startup startup, bool once) { }
}

public enum ScenarioCreationOptions { AddToAllGames }

public enum GameScenes { SPACECENTER, FLIGHT, TRACKSTATION, EDITOR }

[AttributeUsage(AttributeTargets.Class)]
public class KSPScenario : Attribute
{
    /// <summary>
    /// These arguments are dropped too, whereas in the game they decide which games and scenes get
    /// the scenario.
    /// </summary>
    public KSPScenario(ScenarioCreationOptions options, params GameScenes[] scenes) { }
}

public class ScenarioModule : MonoBehaviour
{
    void Awake() { OnAwake(); }
    public virtual void OnAwake() { }
    public virtual void OnSave(ConfigNode node) { }
    public virtual void OnLoad(ConfigNode node) { }
}

/// <summary>A node of the save: named values and child nodes, both kept in order.</summary>
public class ConfigNode
{
    readonly string name;
    readonly List<KeyValuePair<string, string>> values = new List<KeyValuePair<string, string>>();
    readonly List<ConfigNode> nodes = new List<ConfigNode>();

    public ConfigNode(string name) { this.name = name; }

    public ConfigNode AddNode(string name)
    {
        var node = new ConfigNode(name);
        nodes.Add(node);
        return node;
    }

    public void AddValue(string name, string value) { values.Add(new KeyValuePair<string, string>(name, value)); }

    public ConfigNode[] GetNodes(string name) { return nodes.FindAll(n => n.name == name).ToArray(); }

    public string GetValue(string name)
    {
        var i = values.FindIndex(v => v.Key == name);
        return i < 0 ? null : values[i].Value;
    }

    /// <summary>The save file's text form, a tab per level.</summary>
    public override string ToString()
    {
        var sb = new StringBuilder();
        Write(sb, "");
        return sb.ToString();
    }

    void Write(StringBuilder sb, string indent)
    {
        sb.Append(indent).Append(name).Append('\n').Append(indent).Append("{\n");
        foreach (var v in values) sb.Append(indent).Append('\t').Append(v.Key).Append(" = ").Append(v.Value).Append('\n');
        foreach (var n in nodes) n.Write(sb, indent + "\t");
        sb.Append(indent).Append("}\n");
    }
}

public class EventData<T>
{
    public delegate void OnEvent(T data);
    readonly List<OnEvent> handlers = new List<OnEvent>();

    public void Add(OnEvent handler) { handlers.Add(handler); }
    public void Remove(OnEvent handler) { handlers.Remove(handler); }

    public void Fire(T data)
    {
        foreach (var h in handlers.ToArray()) h(data);
    }
}

public static class GameEvents
{
    public static class Contract
    {
        public static readonly EventData<Contracts.Contract> onAccepted = new EventData<Contracts.Contract>();
        public static readonly EventData<Contracts.Contract> onCompleted = new EventData<Contracts.Contract>();
        public static readonly EventData<Contracts.Contract> onFailed = new EventData<Contracts.Contract>();
    }
}

public static class Planetarium
{
    /// <summary>Host side: the universal time, in seconds.</summary>
    public static double UT;
    public static double GetUniversalTime() { return UT; }
}

public static class HighLogic
{
    public static readonly GUISkin Skin = new GUISkin();
}

public static class KSPUtil
{
    const double DaySeconds = 6 * 3600;
    const double YearDays = 426;

    // Only the date is written: the mod asks for neither time nor seconds.
    public static string PrintDateCompact(double time, bool includeTime, bool includeSeconds)
    {
        var days = Math.Floor(time / DaySeconds);
        return "Y" + (Math.Floor(days / YearDays) + 1) + ", D" + (days % YearDays + 1);
    }
}
