/*
 * Each frame, for the owning player only, finds the nearest suspect within talking range and the
 * nearest clue within inspection range; DebugHud shows them as the prompt. E, with no window
 * holding UiFocus, talks to the suspect in reach and otherwise inspects the clue in reach, the
 * same precedence as the prompt.
 */
using FishNet.Object;
using Sherlock.Game.Case;
using Sherlock.Game.Core;
using Sherlock.Game.UI;
using UnityEngine.InputSystem;

namespace Sherlock.Game.Player;

/// <summary>Yakındaki şüpheliyle konuşma ya da kanıtı inceleme (E).</summary>
public sealed class PlayerInteractor : NetworkBehaviour
{
    public string CurrentSuspectId { get; private set; }
    public EvidenceView CurrentTarget { get; private set; }

    private void Update()
    {
        if (!IsOwner) return;
        var position = transform.position;
        var cases = CaseManager.Instance;
        CurrentSuspectId = InterrogationManager.Instance != null ? InterrogationManager.Instance.FindNearestSuspect(position, out _) : null;
        CurrentTarget = cases != null ? cases.FindNearest(position, cases.InspectRange) : null;

        if (UiFocus.Blocking || Keyboard.current == null || !Keyboard.current.eKey.wasPressedThisFrame) return;
        if (CurrentSuspectId != null) InterrogationHud.Open(CurrentSuspectId);
        else if (CurrentTarget != null) cases.RequestInspect(CurrentTarget.Id);
    }
}
