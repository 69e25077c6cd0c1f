/*
 * Spawns a primitive for a scene clue, shaped and coloured by its kind, and spins it until it is
 * marked inspected, when it stops and turns grey. Create is where Id, Kind and the cached renderer
 * are set, and MarkInspected recolours through that renderer.
 */
using Sherlock.Shared;
using UnityEngine;

namespace Sherlock.Game.Case;

/// <summary>
/// Sahnedeki delil parçası; baktıkça renk değiştirir.
/// </summary>
public sealed class EvidenceView : MonoBehaviour
{
    public static EvidenceView Create(string id, EvidenceKind kind, Vector3 position, Transform parent)
    {
        var go = GameObject.CreatePrimitive(KindShape(kind));
        go.name = "Kanıt " + id;
        go.transform.SetParent(parent, false);
        go.transform.position = position;
        go.transform.localScale = Vector3.one * 0.35f;

        // Removes the collider that CreatePrimitive adds, so the clue takes no part in physics or
        // raycasts.
        Object.Destroy(go.GetComponent<Collider>());

        var view = go.AddComponent<EvidenceView>();
        view.Id = id;
        view.Kind = kind;
        view._renderer = go.GetComponent<Renderer>();
        // Reading material gives this object its own material instance, so tinting one clue leaves
        // the others alone.
        view._renderer.material.color = KindColor(kind);

        return view;
    }

    public string Id { get; private set; }
    public EvidenceKind Kind { get; private set; }
    public bool IsInspected { get; private set; }

    private Renderer _renderer;

    public void MarkInspected()
    {
        IsInspected = true;
        _renderer.material.color = Inspected;
    }

    private void Update()
    {
        if (!IsInspected)
            transform.Rotate(0f, 45f * Time.deltaTime, 0f);
    }

    /// <summary>
    /// Digital clues are cubes, chemical ones capsules, and every other kind a sphere.
    /// </summary>
    private static PrimitiveType KindShape(EvidenceKind kind) => kind switch
    {
        EvidenceKind.Digital => PrimitiveType.Cube,
        EvidenceKind.Chemical => PrimitiveType.Capsule,
        _ => PrimitiveType.Sphere
    };

    /// <summary>
    /// Any kind not listed here is white.
    /// </summary>
    public static Color KindColor(EvidenceKind kind) => kind switch
    {
        EvidenceKind.Biological => new Color(0.8f, 0.15f, 0.15f),
        EvidenceKind.Trace => new Color(0.85f, 0.55f, 0.45f),
        EvidenceKind.Testimony => new Color(0.9f, 0.75f, 0.2f),
        EvidenceKind.Observation => new Color(0.3f, 0.85f, 0.35f),
        EvidenceKind.Digital => new Color(0.2f, 0.55f, 0.95f),
        EvidenceKind.Chemical => new Color(0.7f, 0.4f, 0.9f),
        _ => Color.white
    };

    private static readonly Color Inspected = new(0.35f, 0.35f, 0.35f);
}
