/*
 * Declares the enums shared by the case model, the board, the bot queue and unit assignment.
 */
namespace Sherlock.Shared;

/// <summary>
/// Declaration order sets the order of AllUnits and the tie-break in CompleteAssignments, and
/// adding a member changes Capacity.
/// </summary>
public enum InvestigationUnit
{
    CrimeScene,
    MedicalExaminer,
    Laboratory,
    Digital,
    Field,
    Interrogation,
    Analyst,
    Lead,
}

public enum EvidenceKind
{
    Biological,
    Bodily,
    Trace,
    Chemical,
    Digital,
    Testimony,
    Observation,
}

public enum BoardCardKind
{
    Suspect,
    Weapon,
    Location,
    Evidence,
}

public enum DeductionKind
{
    None,
    EliminateSuspect,
    EliminateWeapon,
    EliminateLocation,
    ConfirmWeapon,
    ConfirmLocation,
}

#region Bağlantı katmanı
public enum PlayerRole
{
    Investigator,
    Mole,
}
#endregion
