// Stand-in for the game's extensible enums (ExtEnum): named values kept in a per-type registry
// (values.entries), an Index into it, and registering or unregistering a value at run time.
using System;
using System.Collections.Generic;

public class ExtEnumType
{
    public List<string> entries = new List<string>();
    public int Count => entries.Count;
    public void AddEntry(string name) { if (!entries.Contains(name)) entries.Add(name); }
    public void RemoveEntry(string name) => entries.Remove(name);
}

public abstract class ExtEnumBase : IEquatable<ExtEnumBase>
{
    public readonly string value;
    protected ExtEnumBase(string value) { this.value = value; }
    protected abstract ExtEnumType Values { get; }
    /// <summary>Position of this value in its type's registry, or -1 when it is not registered.</summary>
    public int Index => Values.entries.IndexOf(value);
    public virtual void Unregister() => Values.RemoveEntry(value);
    public bool Equals(ExtEnumBase other) => other is object && other.GetType() == GetType() && other.value == value;
    public override bool Equals(object obj) => obj is ExtEnumBase e && Equals(e);
    public override int GetHashCode() => value == null ? 0 : value.GetHashCode();
    public override string ToString() => value;
    public static bool operator ==(ExtEnumBase a, ExtEnumBase b) => a is null ? b is null : a.Equals(b);
    public static bool operator !=(ExtEnumBase a, ExtEnumBase b) => !(a == b);
}

public abstract class ExtEnum<T> : ExtEnumBase where T : ExtEnum<T>
{
    public static ExtEnumType values = new ExtEnumType();
    protected override ExtEnumType Values => values;
    public ExtEnum(string value, bool register = false) : base(value)
    {
        if (register) values.AddEntry(value);
    }
}
