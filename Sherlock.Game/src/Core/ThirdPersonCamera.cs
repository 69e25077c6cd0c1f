/*
 * Orbits a camera around a target transform each LateUpdate, turning it with mouse movement only
 * while the cursor is locked. When UiFocus reports a blocking window, the cursor is freed, so
 * rotation stops until it is locked again. Otherwise a left click locks the cursor and Escape
 * frees it. The camera sits at a pivot above the target, shifted sideways by the shoulder offset
 * and pulled back along the view direction. A sphere cast then shortens that distance so walls
 * stay out of the view, and nothing moves until SetTarget is called.
 */
using UnityEngine;
using UnityEngine.InputSystem;

namespace Sherlock.Game.Core
{
    /// <summary>
    /// Yeni Input System Mouse zorunlu.
    /// </summary>
    public sealed class ThirdPersonCamera : MonoBehaviour
    {
        [SerializeField] private float _distance = 4.5f;
        [SerializeField] private float _height = 1.7f;
        [SerializeField] private float _shoulderOffset = 0.6f;
        [SerializeField] private float _sensitivity = 0.12f;
        [SerializeField] private float _minPitch = -30f;
        [SerializeField] private float _maxPitch = 60f;
        [SerializeField] private LayerMask _collisionMask = ~0;

        private Transform _target;
        private float _yaw;
        /// <summary>
        /// Starting pitch in degrees; once mouse input arrives it stays between _minPitch and
        /// _maxPitch.
        /// </summary>
        private float _pitch = 15f;

        public void SetTarget(Transform target)
        {
            _target = target;
            // Yaw starts from the target's heading so the camera begins behind it; pitch keeps its
            // current value.
            _yaw = target.eulerAngles.y;
        }

        private void LateUpdate()
        {
            if (_target == null) return;

            // Freeing the cursor here also makes the locked check below fail, which freezes yaw
            // and pitch while any window is open.
            if (UiFocus.Blocking)
            {
                Cursor.lockState = CursorLockMode.None;
                Cursor.visible   = true;
            }
            else
            {
                UpdateCursorLock();
            }

            if (Cursor.lockState == CursorLockMode.Locked && Mouse.current != null)
            {
                var delta = Mouse.current.delta.ReadValue() * _sensitivity;
                _yaw   += delta.x;
                // Moving the mouse up (positive delta.y) lowers pitch: delta.y 10 at sensitivity
                // 0.12 subtracts 1.2 degrees before the clamp.
                _pitch  = Mathf.Clamp(_pitch - delta.y, _minPitch, _maxPitch);
            }

            var rotation = Quaternion.Euler(_pitch, _yaw, 0f);
            var pivot    = _target.position + Vector3.up * _height
                           + rotation * Vector3.right * _shoulderOffset;
            var desired  = pivot - rotation * Vector3.forward * _distance;

            // The cast starts at the pivot and travels toward the desired spot; triggers are
            // skipped and hits on the target's own hierarchy are ignored.
            if (Physics.SphereCast(pivot, 0.2f, desired - pivot,
                out var hit, _distance, _collisionMask, QueryTriggerInteraction.Ignore)
                && !hit.transform.IsChildOf(_target))
            {
                // Moves the camera in to the hit point but never closer than 0.5: a hit at 1.2
                // places it 1.2 behind the pivot, a hit at 0.3 places it 0.5.
                desired = pivot + (desired - pivot).normalized
                                * Mathf.Max(0.5f, hit.distance);
            }

            transform.SetPositionAndRotation(desired, rotation);
        }

        // Yeni Input System: sol tık imleci yakalar, Escape serbest bırakır.
        private static void UpdateCursorLock()
        {
            if (Mouse.current != null && Mouse.current.leftButton.wasPressedThisFrame)
            {
                Cursor.lockState = CursorLockMode.Locked;
                Cursor.visible   = false;
            }
            // Escape is checked after the click, so pressing both in one frame leaves the cursor
            // free.
            if (Keyboard.current != null && Keyboard.current.escapeKey.wasPressedThisFrame)
            {
                Cursor.lockState = CursorLockMode.None;
                Cursor.visible   = true;
            }
        }
    }
}
