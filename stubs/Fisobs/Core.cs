// Replacement for the Fisobs library's core (Fisobs.Core): content that a mod registers through
// Content.Register, and the kill icon a critob shows.
using System.Linq;
using UnityEngine;
using Fisobs.Creatures;

namespace Fisobs.Core
{
    /// <summary>Anything a mod can register with Content.Register.</summary>
    public interface IContent { }

    public static class Content
    {
        /// <summary>Keeps each critob and builds its template, unlocks and relationships (see Critob.Register).</summary>
        public static void Register(params IContent[] content) => Critob.Register(content.OfType<Critob>());
    }

    /// <summary>The icon drawn for a creature; its colour also marks the creature on the devtools map.</summary>
    public abstract class Icon
    {
        public abstract Color SpriteColor(int data);
    }

    public sealed class SimpleIcon : Icon
    {
        readonly Color color;
        public SimpleIcon(string elementName, Color color) { this.color = color; }
        public override Color SpriteColor(int data) => color;
    }
}
