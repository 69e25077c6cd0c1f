/*
 * One player's end-of-match result: points, accusation, which of killer, weapon and motive they
 * got right, and evidence found.
 */
namespace Sherlock.Game.Match
{
    /// <summary>Maç sonunda bir oyuncunun sonucu.</summary>
    public struct PlayerResult
    {
        public string Name;
        public int Points;
        public bool Accused;
        public bool KillerCorrect;
        public bool WeaponCorrect;
        public bool MotiveCorrect;
        public int EvidenceFound;
    }
}
