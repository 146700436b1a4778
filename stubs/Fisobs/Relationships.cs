// Replacement for the Fisobs library's relationship helper (Fisobs.Creatures.Relationships): how a
// critob's creature relates to other types and they to it, each written through the game's
// StaticWorld.EstablishRelationship.
namespace Fisobs.Creatures
{
    public sealed class Relationships
    {
        readonly CreatureTemplate.Type self;
        public Relationships(CreatureTemplate.Type self) { this.self = self; }

        static void Set(CreatureTemplate.Type a, CreatureTemplate.Type b, CreatureTemplate.Relationship.Type type, float intensity)
            => StaticWorld.EstablishRelationship(a, b, new CreatureTemplate.Relationship(type, intensity));

        public void Ignores(CreatureTemplate.Type other) => Set(self, other, CreatureTemplate.Relationship.Type.Ignores, 0f);
        public void IgnoredBy(CreatureTemplate.Type other) => Set(other, self, CreatureTemplate.Relationship.Type.Ignores, 0f);
        public void Eats(CreatureTemplate.Type other, float intensity) => Set(self, other, CreatureTemplate.Relationship.Type.Eats, intensity);
        public void EatenBy(CreatureTemplate.Type other, float intensity) => Set(other, self, CreatureTemplate.Relationship.Type.Eats, intensity);
        public void Fears(CreatureTemplate.Type other, float intensity) => Set(self, other, CreatureTemplate.Relationship.Type.Afraid, intensity);
        public void FearedBy(CreatureTemplate.Type other, float intensity) => Set(other, self, CreatureTemplate.Relationship.Type.Afraid, intensity);
        public void Attacks(CreatureTemplate.Type other, float intensity) => Set(self, other, CreatureTemplate.Relationship.Type.Attacks, intensity);
        public void AttackedBy(CreatureTemplate.Type other, float intensity) => Set(other, self, CreatureTemplate.Relationship.Type.Attacks, intensity);
        public void Antagonizes(CreatureTemplate.Type other, float intensity) => Set(self, other, CreatureTemplate.Relationship.Type.Antagonizes, intensity);
        public void AntagonizedBy(CreatureTemplate.Type other, float intensity) => Set(other, self, CreatureTemplate.Relationship.Type.Antagonizes, intensity);
        /// <summary>Keeps out of the other's way.</summary>
        public void IntimidatedBy(CreatureTemplate.Type other, float intensity) => Set(self, other, CreatureTemplate.Relationship.Type.StayOutOfWay, intensity);
        public void UncomfortableAround(CreatureTemplate.Type other, float intensity) => Set(self, other, CreatureTemplate.Relationship.Type.Uncomfortable, intensity);
        public void PlaysWith(CreatureTemplate.Type other, float intensity) => Set(self, other, CreatureTemplate.Relationship.Type.PlaysWith, intensity);

        /// <summary>Aggressive rivals, each toward the other.</summary>
        public void Rivals(CreatureTemplate.Type other, float intensity)
        {
            Set(self, other, CreatureTemplate.Relationship.Type.AgressiveRival, intensity);
            Set(other, self, CreatureTemplate.Relationship.Type.AgressiveRival, intensity);
        }
    }
}
