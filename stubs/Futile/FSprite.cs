// Stand-in for Futile's display nodes (FNode, FContainer, FSprite, FShader) and the game's sprite kinds
// built on them (TriangleMesh, CustomFSprite, VertexColorSprite): they keep their properties and their
// place in a container; nothing is rendered.
using System.Collections.Generic;
using UnityEngine;

public class FShader
{
    public FShader(string name) { }
}

public class FNode
{
    public float x, y, rotation, scaleX = 1f, scaleY = 1f, alpha = 1f;
    public bool isVisible = true;
    public FContainer container { get; internal set; }
    public float scale { get => scaleX; set { scaleX = value; scaleY = value; } }
    public void SetPosition(Vector2 pos) { x = pos.x; y = pos.y; }
    public void RemoveFromContainer() => container?.RemoveChild(this);
}

public class FContainer : FNode
{
    private readonly List<FNode> children = new List<FNode>();

    /// <summary>Takes the node out of its old container and puts it on top of this one.</summary>
    public void AddChild(FNode node)
    {
        node.RemoveFromContainer();
        children.Add(node);
        node.container = this;
    }

    public void RemoveChild(FNode node)
    {
        if (children.Remove(node)) node.container = null;
    }
}

public class FSprite : FNode
{
    public FAtlasElement element;
    public FShader shader;
    public Color color = Color.white;
    public float anchorY = 0.5f;

    /// <summary>Throws, as Futile does, when no loaded atlas has the element.</summary>
    public FSprite(string elementName, bool quadType = true) { element = Futile.atlasManager.GetElementWithName(elementName); }
}

/// <summary>A sprite whose four corners take their own colours.</summary>
public class VertexColorSprite : FSprite
{
    public Color[] verticeColors = { Color.white, Color.white, Color.white, Color.white };
    public VertexColorSprite(string elementName) : base(elementName) { }
}

/// <summary>A quad whose four corners are placed freely, each with its own colour.</summary>
public class CustomFSprite : FSprite
{
    public Vector2[] vertices = new Vector2[4];
    public Color[] verticeColors = { Color.white, Color.white, Color.white, Color.white };
    public CustomFSprite(string elementName) : base(elementName) { }
    public void MoveVertice(int ind, Vector2 pos) { vertices[ind] = pos; }
}

public class TriangleMesh : FSprite
{
    public class Triangle
    {
        public int a, b, c;
        public Triangle(int a, int b, int c) { this.a = a; this.b = b; this.c = c; }
    }

    public Vector2[] vertices;

    /// <summary>One vertex for each index the triangles name.</summary>
    public TriangleMesh(string elementName, Triangle[] tris, bool customColor, bool atlasedImage = false) : base(elementName)
    {
        int count = 0;
        foreach (Triangle t in tris) count = System.Math.Max(count, System.Math.Max(t.a, System.Math.Max(t.b, t.c)) + 1);
        vertices = new Vector2[count];
    }

    public void MoveVertice(int ind, Vector2 pos) { vertices[ind] = pos; }

    /// <summary>A strip of quads, four vertices per segment; a pointy tip drops the last triangle.</summary>
    public static TriangleMesh MakeLongMesh(int segments, bool pointyTip, bool customColor)
    {
        Triangle[] tris = new Triangle[(segments - 1) * 4 + (pointyTip ? 1 : 2)];
        for (int i = 0; i < segments - 1; i++)
        {
            for (int j = 0; j < 4; j++) tris[i * 4 + j] = new Triangle(i * 4 + j, i * 4 + j + 1, i * 4 + j + 2);
        }
        int last = (segments - 1) * 4;
        tris[last] = new Triangle(last, last + 1, last + 2);
        if (!pointyTip) tris[last + 1] = new Triangle(last + 1, last + 2, last + 3);
        return new TriangleMesh("Futile_White", tris, customColor);
    }
}

/// <summary>Futile's random helpers: a list shuffled in place with the game's Random.</summary>
public static class RXRandom
{
    public static void Shuffle<T>(System.Collections.Generic.List<T> list)
    {
        for (int i = list.Count - 1; i > 0; i--)
        {
            int j = UnityEngine.Random.Range(0, i + 1);
            T t = list[i]; list[i] = list[j]; list[j] = t;
        }
    }
}
