/*
 * Schedules evidence analysis for units played by bots. Each submitted evidence id becomes a job
 * that finishes after its unit's duration, and one unit's jobs run back to back. Callers poll
 * CollectDue with the current time to take the finished jobs. SetBotUnits must run first, because
 * Submit only accepts units in the bot set.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Sherlock.Shared;

public sealed class BotAnalysisJob
{
    public string EvidenceId { get; }
    public InvestigationUnit Unit { get; }
    public double ReadyAt { get; }

    public BotAnalysisJob(string evidenceId, InvestigationUnit unit, double readyAt)
    {
        EvidenceId = evidenceId;
        Unit = unit;
        ReadyAt = readyAt;
    }
}

public sealed class BotAnalysisQueue
{
    private readonly Func<InvestigationUnit, double> _duration;
    private readonly HashSet<InvestigationUnit> _botUnits = new();
    private readonly List<BotAnalysisJob> _pending = new();
    /// <summary>
    /// Ids stay here after their job is collected, so each evidence id is analysed only once until
    /// Reset runs or SetBotUnits drops its job.
    /// </summary>
    private readonly HashSet<string> _seen = new();

    public BotAnalysisQueue(Func<InvestigationUnit, double>? duration = null)
    {
        _duration = duration ?? DefaultSeconds;
    }

    public IReadOnlyList<BotAnalysisJob> Pending => _pending;

    public static double DefaultSeconds(InvestigationUnit unit) => unit switch
    {
        InvestigationUnit.Laboratory => 60.0,
        InvestigationUnit.MedicalExaminer => 50.0,
        InvestigationUnit.Digital => 45.0,
        _ => 30.0,
    };

    public void SetBotUnits(IEnumerable<InvestigationUnit>? units)
    {
        _botUnits.Clear();
        foreach (var unit in units ?? Enumerable.Empty<InvestigationUnit>()) _botUnits.Add(unit);
        // Jobs of units that are no longer bots are dropped and their ids forgotten, so that
        // evidence can be submitted again later.
        for (var i = _pending.Count - 1; i >= 0; i--)
        {
            if (!_botUnits.Contains(_pending[i].Unit))
            {
                _seen.Remove(_pending[i].EvidenceId);
                _pending.RemoveAt(i);
            }
        }
    }

    public bool IsBot(InvestigationUnit unit) => _botUnits.Contains(unit);

    public bool Submit(string? evidenceId, InvestigationUnit? readableBy, double now)
    {
        // Evidence whose ReadableBy is null has no single unit, so it is refused here.
        if (string.IsNullOrEmpty(evidenceId) || readableBy is not InvestigationUnit unit) return false;
        if (!_botUnits.Contains(unit) || _seen.Contains(evidenceId)) return false;

        // A new job starts after the unit's latest pending job: with a Laboratory job ready at 60
        // and a submit at 10, the new job is ready at 60 + 60 = 120.
        var readyAt = now;
        foreach (var job in _pending)
        {
            if (job.Unit == unit && job.ReadyAt > readyAt) readyAt = job.ReadyAt;
        }
        var duration = Math.Max(0.0, _duration(unit));

        _seen.Add(evidenceId);
        _pending.Add(new BotAnalysisJob(evidenceId, unit, readyAt + duration));
        // Keeps Pending ordered by ready time, so CollectDue returns jobs in the order they
        // finish.
        _pending.Sort((a, b) => a.ReadyAt.CompareTo(b.ReadyAt));
        return true;
    }

    public IReadOnlyList<BotAnalysisJob> CollectDue(double now)
    {
        var due = _pending.Where(j => j.ReadyAt <= now).ToList();
        if (due.Count > 0) _pending.RemoveAll(j => j.ReadyAt <= now);
        return due;
    }

    public void Reset()
    {
        _pending.Clear();
        _seen.Clear();
    }
}
