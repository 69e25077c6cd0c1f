/*
 * Reads the example's typed commands and runs the frames they ask for; each command answers with
 * the screen (the GUI text of the last frame), or the world for `look`.
 */
using System;
using System.Globalization;
using System.Linq;
using FishNet.Managing;
using UnityEngine;

namespace Sherlock.Host;

public sealed class HostSession
{
    /// <summary>
    /// Length of each timed frame, so `w 1.5` runs 30 frames of 0.05 s.
    /// </summary>
    public const float FrameSeconds = 0.05f;
    private readonly NetworkManager _network;

    public HostSession(bool serverOnly) => _network = SherlockScene.Start(serverOnly);

    public static readonly string Help =
        "Komutlar: w 1.5 | shift+w 2 (tuşları saniyelerce bas) · e | p | esc (bas) · click N · type N metin · " +
        "mouse DX DY · lmb · wait S · look · join · as N · quit";

    /// <summary>Runs one command; null for quit.</summary>
    public string Run(string line)
    {
        // The count of 3 keeps the rest of the line whole as the third word, so `type 2 hello
        // there` gives the field the text with its space.
        var words = line.Trim().Split(' ', 3, StringSplitOptions.RemoveEmptyEntries);
        if (words.Length == 0) return FrameRunner.Screen;
        switch (words[0])
        {
            case "quit":
                return null;
            case "look":
                return FrameRunner.World();
            case "e" or "p" or "esc" or "lmb":
                // Pressed lasts one frame only, because FrameRunner clears it after each frame.
                FrameRunner.Pressed.Add(words[0]);
                FrameRunner.Frame(FrameSeconds);
                break;
            case "click" when words.Length > 1:
                FrameRunner.Click(Int(words[1]));
                // A zero-length frame delivers the click without letting time pass, and the frame
                // at the end then shows its effect.
                FrameRunner.Frame(0f);
                break;
            case "type" when words.Length > 2:
                FrameRunner.Type(Int(words[1]), words[2]);
                FrameRunner.Frame(0f);
                break;
            case "mouse" when words.Length > 2:
                FrameRunner.MouseDelta = new Vector2(Number(words[1]), Number(words[2]));
                FrameRunner.Frame(FrameSeconds);
                break;
            case "wait" when words.Length > 1:
                Hold(Number(words[1]));
                break;
            case "join":
                _network.ClientManager.Join();
                break;
            case "as" when words.Length > 1:
                if (!_network.ClientManager.SwitchTo(Int(words[1]))) return "Böyle bir istemci yok.";
                break;
            default:
                var keys = words[0].Split('+');
                // Any other word must be keys joined by '+' followed by a duration, such as
                // `shift+w 2`; otherwise the help text comes back.
                if (words.Length < 2 || !keys.All(k => k is "w" or "a" or "s" or "d" or "shift")) return Help;
                FrameRunner.Held.UnionWith(keys);
                Hold(Number(words[1]));
                // Releasing the keys here keeps them from staying down during later commands.
                FrameRunner.Held.Clear();
                break;
        }
        return FrameRunner.Frame(0f);
    }

    private static void Hold(float seconds)
    {
        // Runs whole frames plus a shorter last one: 0.12 s gives 0.05, 0.05 and 0.02. The 1e-4
        // margin stops float rounding from adding a tiny extra frame, and zero or less runs none.
        for (var t = 0f; t < seconds - 1e-4f; t += FrameSeconds) FrameRunner.Frame(Math.Min(FrameSeconds, seconds - t));
    }

    /// <summary>
    /// Invariant culture parses `1.5` with a dot on every machine; a word that is not a number
    /// throws out of Run.
    /// </summary>
    private static int Int(string s) => int.Parse(s, CultureInfo.InvariantCulture);
    private static float Number(string s) => float.Parse(s, CultureInfo.InvariantCulture);
}
