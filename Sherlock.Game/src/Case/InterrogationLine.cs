/*
 * A plain record of one interrogation line: the answering suspect, the topic, the linked evidence,
 * the text and a lie flag.
 */
using FishNet.Connection;
using FishNet.Object;
using FishNet.Object.Synchronizing;
using Sherlock.CaseGen;
using Sherlock.Game.Match;
using Sherlock.Game.Player;
using Sherlock.Shared;

namespace Sherlock.Game.Case;

public sealed class InterrogationLine
{
    public string SuspectId;
    public InterrogationTopic Topic;
    public string EvidenceId;
    public string Text;
    /// <summary>Bot cevabı: sorgulanmakta olan başkasından biri hakkında yalan sinyali.</summary>
    public bool LieSignal;
}
