// Sahnedeki bir odanın dizini, kanıt noktaları ve etiketi.

using Sherlock.Shared;
using UnityEngine;

namespace Sherlock.Game.Case
{
    public sealed class RoomAnchor : MonoBehaviour
    {
        public int Index => _index;
        public Transform[] EvidencePoints => _evidencePoints;

        /// <summary>
        /// Defaults to an empty array, so EvidencePoints is not null unless Configure is given
        /// null.
        /// </summary>
        [SerializeField]
        Transform[] _evidencePoints = System.Array.Empty<Transform>();

        [SerializeField]
        int _index;

        [SerializeField]
        TextMesh _label;

        /// <summary>
        /// Sets all three serialized fields at once for anchors built in code. The array reference
        /// is stored as given.
        /// </summary>
        public void Configure(int index, Transform[] evidencePoints, TextMesh label)
        {
            _index = index;
            _evidencePoints = evidencePoints;
            _label = label;
        }

        public void SetLabel(string text)
        {
            // With no label assigned, the text is simply ignored.
            if (_label != null) _label.text = text;
        }
    }
}
