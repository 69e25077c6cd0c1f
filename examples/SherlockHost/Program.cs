// The start: builds the scene, starts host mode (or the server alone with --server; --seed N fixes
// the case) and reads one command a line from standard input, printing the screen after each.
using System;
using Sherlock.Game.Case;
using Sherlock.Host;
using UnityEngine;

var seed = Array.IndexOf(args, "--seed");
if (seed >= 0 && seed + 1 < args.Length) CaseManager.SeedOverride = ulong.Parse(args[seed + 1]);
FrameRunner.Echo = true;
var session = new HostSession(Array.IndexOf(args, "--server") >= 0);
Console.WriteLine(HostSession.Help);
Console.WriteLine(FrameRunner.Screen);
for (var line = Console.ReadLine(); line != null; line = Console.ReadLine())
{
    var output = session.Run(line);
    if (output == null) break;
    Console.WriteLine(output);
}
