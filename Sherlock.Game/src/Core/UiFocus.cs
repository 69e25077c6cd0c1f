/*
 * Counts blocking windows by owner object: Blocking stays true while any owner is registered, and
 * each owner removes only its own entry.
 */
using System.Collections.Generic;

namespace Sherlock.Game.Core
{
    /// <summary>
    /// "Bir açık pencere varsa kamera/dolaşma dondur" bayrağı.
    /// Her pencere bayrağı kendi adına tutar: biri kapanınca diğerlerininki düşmez.
    /// </summary>
    public static class UiFocus
    {
        private static readonly HashSet<object> Owners = new HashSet<object>();

        public static bool Blocking => Owners.Count > 0;

        public static void Set(object owner, bool blocking)
        {
            // A null owner is ignored; adding the same owner twice or removing one that is absent
            // changes nothing, because a set is used.
            if (owner == null) return;
            if (blocking) Owners.Add(owner);
            else Owners.Remove(owner);
        }
    }
}
