// Vaka verisinin ağ üzerinden taşınan yapıları.

using Sherlock.Shared;
using UnityEngine;

namespace Sherlock.Game.Case
{
    /// <summary>Bir ipucunun 3D'deki yeri — herkesin eşleyeceği tek veri.</summary>
    public struct EvidencePlacement
    {
        public string Id;
        public Vector3 Position;
        public EvidenceKind Kind;
    }

    /// <summary>Şüpheli seçeneği: kimlik + server'ın ürettiği ad, herkes aynı
    /// adla görsün diye taşınır.</summary>
    public struct CaseOption
    {
        /// <summary>
        /// CmdAsk and FindNearestSuspect compare and return Id. Name is used only as the text over
        /// the figure.
        /// </summary>
        public string Id;
        public string Name;
    }

    /// <summary>Panoya asılan kart notu.</summary>
    public struct PinnedCard
    {
        /// <summary>
        /// Matched against the evidenceId of a contradiction question. A pinned card with that id
        /// lets the question through even for a player who never inspected the card.
        /// </summary>
        public string EvidenceId;
        public string Text;
        public bool IsExpert;
        public string PinnedBy;
    }

    /// <summary>Elenen şüpheli ve onu eleyen.</summary>
    public struct Elimination
    {
        public string SuspectId;
        public string By;
    }

    /// <summary>Bekleyen bot işlemi: kanıt, birim ve hazır olacağı tick.</summary>
    public struct BotPending
    {
        public string EvidenceId;
        public InvestigationUnit Unit;
        public uint ReadyTick;
    }

    /// <summary>Pano üzerindeki iki kart arasındaki bağ.</summary>
    public struct BoardLink
    {
        public string From;
        public string To;
        public string Label;
        public string By;
    }
}
