// Replacement for the Fisobs library's sandbox part (Fisobs.Sandbox): a critob's sandbox unlock with
// its kill score, and its performance cost in sandbox.
namespace Fisobs.Sandbox
{
    public struct KillScore
    {
        public int Value;
        /// <summary>A kill score that starts at value and that the player may change in sandbox.</summary>
        public static KillScore Configurable(int value) => new KillScore { Value = value };
    }

    public struct SandboxPerformanceCost
    {
        public SandboxPerformanceCost(float linear, float exponential) { }
    }

    /// <summary>An unlock registered by a critob; it joins MultiplayerUnlocks.CreatureUnlockList when the critob is registered.</summary>
    public sealed class SandboxUnlock
    {
        public readonly MultiplayerUnlocks.SandboxUnlockID Type;
        public readonly KillScore KillScore;
        public SandboxUnlock(MultiplayerUnlocks.SandboxUnlockID type, KillScore killScore) { Type = type; KillScore = killScore; }
    }
}
