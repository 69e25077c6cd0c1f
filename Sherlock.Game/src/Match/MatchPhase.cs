/*
 * Match phases in order; the server accepts questions only during Investigation.
 */
namespace Sherlock.Game.Match
{
    public enum MatchPhase : byte
    {
        Lobby = 0,
        Investigation = 1,
        Accusation = 2,
        Resolution = 3,
    }
}
