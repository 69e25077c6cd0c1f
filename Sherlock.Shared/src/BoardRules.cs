/*
 * Builds and parses board card ids made of a prefix letter, a colon and an id. It also normalises
 * user labels and decides whether a new link may be added. CanLink compares against keys built the
 * same order-free way as BoardLinkKey.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Sherlock.Shared;

public static class BoardRules
{
    public const int MaxLabelLength = 40;
    public const int MaxLinks = 120;

    public static string CardId(BoardCardKind kind, string id) => $"{Prefix(kind)}:{id}";

    public static bool TryParse(string? cardId, out BoardCardKind kind, out string id)
    {
        kind = BoardCardKind.Suspect;
        id = null!;
        // The id needs a prefix letter, a colon at index 1 and at least one id character, so "S:"
        // and "X" both fail.
        if (string.IsNullOrEmpty(cardId) || cardId.Length < 3 || cardId[1] != ':') return false;
        kind = cardId[0] switch
        {
            'S' => BoardCardKind.Suspect,
            'W' => BoardCardKind.Weapon,
            'L' => BoardCardKind.Location,
            'E' => BoardCardKind.Evidence,
            _ => kind,
        };
        // An unknown prefix falls through the switch with kind still set to Suspect, so this check
        // is what rejects it.
        if (cardId[0] is not ('S' or 'W' or 'L' or 'E')) return false;
        id = cardId.Substring(2);
        return id.Length > 0;
    }

    public static string CleanLabel(string? label)
    {
        if (string.IsNullOrWhiteSpace(label)) return string.Empty;
        // Control characters such as tabs and newlines become spaces, and runs of spaces then
        // collapse: "  Knife\t\tused " becomes "Knife used".
        var sanitized = new string(label.Select(c => char.IsControl(c) ? ' ' : c).ToArray());
        var words = sanitized.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
        var normalized = string.Join(" ", words);
        // Cutting at 40 characters may end on a space, which TrimEnd removes, so the result can be
        // shorter than 40.
        return normalized.Length <= MaxLabelLength ? normalized : normalized.Substring(0, MaxLabelLength).TrimEnd();
    }

    public static bool CanLink(
        IEnumerable<BoardLinkKey> existing,
        string from, string to,
        Func<string, bool> cardExists)
    {
        if (cardExists is null) throw new ArgumentNullException(nameof(cardExists));
        if (string.IsNullOrEmpty(from) || string.IsNullOrEmpty(to) || from == to) return false;
        if (!cardExists(from) || !cardExists(to)) return false;
        var links = existing?.ToList() ?? new List<BoardLinkKey>();
        return links.Count < MaxLinks && !links.Contains(new BoardLinkKey(from, to));
    }

    private static char Prefix(BoardCardKind kind) => kind switch
    {
        BoardCardKind.Suspect => 'S',
        BoardCardKind.Weapon => 'W',
        BoardCardKind.Location => 'L',
        BoardCardKind.Evidence => 'E',
        _ => throw new ArgumentOutOfRangeException(nameof(kind)),
    };
}
