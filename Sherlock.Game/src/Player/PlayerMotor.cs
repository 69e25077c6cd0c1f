/*
 * Walks the owning player with W/A/S/D relative to the camera's yaw, faster while Shift is held,
 * and never while a window holds UiFocus. When the owner's client starts, the scene's
 * ThirdPersonCamera gets this player as its target. Teleport puts the player at a point, which
 * MatchManager uses to gather everyone at the lobby spawns.
 */
using FishNet.Object;
using Sherlock.Game.Core;
using UnityEngine;
using UnityEngine.InputSystem;

namespace Sherlock.Game.Player;

/// <summary>Oyuncunun yürüyüşü: kameraya göre WASD, Shift ile koşu.</summary>
public sealed class PlayerMotor : NetworkBehaviour
{
    [SerializeField] private float _walkSpeed = 3.5f;
    [SerializeField] private float _runSpeed = 6.5f;

    private ThirdPersonCamera _camera;

    public override void OnStartClient()
    {
        base.OnStartClient();
        _camera = FindAnyObjectByType<ThirdPersonCamera>();
        // Kamera yalnız yerel oyuncuyu izler.
        if (IsOwner && _camera != null) _camera.SetTarget(transform);
    }

    private void Update()
    {
        var keys = Keyboard.current;
        if (!IsOwner || UiFocus.Blocking || keys == null) return;
        var input = new Vector3(Axis(keys.dKey.isPressed, keys.aKey.isPressed), 0f, Axis(keys.wKey.isPressed, keys.sKey.isPressed));
        if (input.x == 0f && input.z == 0f) return;

        // Yalnız kameranın yatay açısı sayılır; bakış eğimi yürüyüşü yavaşlatmaz.
        var yaw = _camera != null ? _camera.transform.eulerAngles.y : 0f;
        var speed = keys.leftShiftKey.isPressed ? _runSpeed : _walkSpeed;
        transform.position += Quaternion.Euler(0f, yaw, 0f) * input.normalized * (speed * Time.deltaTime);
    }

    private static float Axis(bool positive, bool negative) => (positive ? 1f : 0f) - (negative ? 1f : 0f);

    /// <summary>Oyuncuyu verilen noktaya taşır (yeni vakada lobi spawn noktası).</summary>
    public void Teleport(Vector3 position) => transform.position = position;
}
