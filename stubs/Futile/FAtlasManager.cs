// Stand-in for Futile's atlases (Futile, FAtlasManager, FAtlas, FAtlasElement): LoadAtlas reads an atlas
// data file (TexturePacker's JSON hash) from the mod folder and registers its element names; the game's
// own elements that the plug-in draws are built in. No texture is loaded and nothing is rendered.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text.RegularExpressions;
using UnityEngine;

public class FutileException : Exception
{
    public FutileException(string message) : base(message) { }
}

public static class Futile
{
    /// <summary>Where LoadAtlas looks for atlas files: the folder the assemblies were loaded from.</summary>
    public static string modFolder = Path.GetDirectoryName(typeof(Futile).Assembly.Location);
    public static FAtlasManager atlasManager = new FAtlasManager();
    /// <summary>There is no mouse: the host may set where the pointer is (screen pixels).</summary>
    public static Vector3 mousePosition;
}

public class FAtlasElement
{
    public string name;
    public FAtlas atlas;
    public Vector2 sourcePixelSize;
    public FAtlasElement(string name, FAtlas atlas, Vector2 sourcePixelSize) { this.name = name; this.atlas = atlas; this.sourcePixelSize = sourcePixelSize; }
}

public class FAtlas
{
    public readonly string name;
    public readonly List<FAtlasElement> elements = new List<FAtlasElement>();
    public FAtlas(string name) { this.name = name; }
}

public class FAtlasManager
{
    private readonly List<FAtlas> atlases = new List<FAtlas>();
    private readonly Dictionary<string, FAtlasElement> elementsByName = new Dictionary<string, FAtlasElement>();
    private static readonly Regex FrameRegex = new Regex(
        "\"(?<name>[^\"]+)\"\\s*:\\s*\\{\\s*\"frame\".*?\"sourceSize\"\\s*:\\s*\\{\\s*\"w\"\\s*:\\s*(?<w>\\d+)\\s*,\\s*\"h\"\\s*:\\s*(?<h>\\d+)",
        RegexOptions.Singleline);

    public FAtlasManager()
    {
        // The game's own art that the plug-in asks for, with its pixel sizes.
        FAtlas game = new FAtlas("gameSprites");
        AddAtlas(game, ("Futile_White", 16, 16), ("Circle20", 20, 20), ("Kill_BigSpider", 24, 18));
    }

    /// <summary>Reads atlasPath + ".txt" (and requires atlasPath + ".png") under Futile.modFolder; the atlas is named after its file.</summary>
    public FAtlas LoadAtlas(string atlasPath)
    {
        string atlasName = Path.GetFileName(atlasPath);
        FAtlas loaded = atlases.Find(a => a.name == atlasName);
        if (loaded != null) return loaded;
        string file = Path.Combine(Futile.modFolder, atlasPath);
        if (!File.Exists(file + ".png")) throw new FutileException("Couldn't load the atlas texture from: " + atlasPath);
        if (!File.Exists(file + ".txt")) throw new FutileException("Couldn't load the atlas data from: " + atlasPath);
        var frames = new List<(string, int, int)>();
        foreach (Match m in FrameRegex.Matches(File.ReadAllText(file + ".txt")))
        {
            string name = m.Groups["name"].Value;
            if (name.EndsWith(".png")) name = name.Substring(0, name.Length - 4);
            frames.Add((name, int.Parse(m.Groups["w"].Value), int.Parse(m.Groups["h"].Value)));
        }
        if (frames.Count == 0) throw new FutileException("No frames in the atlas data of: " + atlasPath);
        FAtlas atlas = new FAtlas(atlasName);
        AddAtlas(atlas, frames.ToArray());
        return atlas;
    }

    private void AddAtlas(FAtlas atlas, params (string name, int w, int h)[] frames)
    {
        foreach (var f in frames)
        {
            FAtlasElement element = new FAtlasElement(f.name, atlas, new Vector2(f.w, f.h));
            atlas.elements.Add(element);
            elementsByName[f.name] = element;
        }
        atlases.Add(atlas);
    }

    public bool DoesContainAtlas(string name) => atlases.Exists(a => a.name == name);

    public void UnloadAtlas(string name)
    {
        FAtlas atlas = atlases.Find(a => a.name == name);
        if (atlas == null) return;
        foreach (FAtlasElement e in atlas.elements)
        {
            if (elementsByName.TryGetValue(e.name, out FAtlasElement current) && current == e) elementsByName.Remove(e.name);
        }
        atlases.Remove(atlas);
    }

    public bool DoesContainElementWithName(string elementName) => elementsByName.ContainsKey(elementName);

    public FAtlasElement GetElementWithName(string elementName)
    {
        if (elementsByName.TryGetValue(elementName, out FAtlasElement element)) return element;
        throw new FutileException("Couldn't find element named '" + elementName + "'");
    }
}
