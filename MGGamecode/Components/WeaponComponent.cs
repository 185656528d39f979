/*
 * Holds a weapon's state flags (loaded, sucking, switching mode, aiming, shot, sucked in), its
 * range and bullet speed, and a list of suck targets. No behavior is defined here.
 */
using System.Collections.Generic;
using MGGamecode.Core;

namespace MGGamecode.Components
{
    public class WeaponComponent : Component<WeaponComponent>
    {
        public bool IsLoaded { get; set; }

        public int Range { get; set; }

        public float BulletSpeed { get; set; }

        public bool IsSucking { get; set; }

        /// <summary>
        /// Stays null until something assigns a list.
        /// </summary>
        public List<Entity> SuckTarget { get; set; }

        public bool SwitchingMode { get; set; }

        public bool IsAiming { get; set; }

        public bool HasBeenShot { get; set; }

        public bool HasSuckedIn { get; set; }

        public WeaponComponent()
        {
            // Only BulletSpeed gets a default here; Range stays 0.
            BulletSpeed = 8f;
        }

        public WeaponComponent(bool isLoaded, int range, float bulletSpeed)
        {
            IsLoaded = isLoaded;
            Range = range;
            BulletSpeed = bulletSpeed;
        }

        public override WeaponComponent Clone()
        {
            // Clone copies only IsLoaded, Range and BulletSpeed. Every mode flag starts false in
            // the copy, and the target list starts null.
            return new WeaponComponent(IsLoaded, Range, BulletSpeed);
        }
    }
}
