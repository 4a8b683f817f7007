/*
 * Declares the mod's MelonPreferences category and its nine entries and loads them in Initialize,
 * which must run before any entry is read because every property is null until then. String
 * settings are compared elsewhere with exact literals: AimSource chooses a hand or falls back to
 * the head, RemoverMode changes behaviour only for "DestroyObject", and TargetScope only for
 * "SingleColliderOnly". After the entries are created, two retired values are rewritten and the
 * category is saved.
 */
using MelonLoader;

namespace PhysicsRemover
{
    public static class ModConfig
    {
        /// <summary>
        /// MainMod calls SaveToFile on this after flipping a toggle from the keyboard.
        /// </summary>
        public static MelonPreferences_Category PrefCategory { get; private set; }

        public static MelonPreferences_Entry<bool> Enabled { get; private set; }
        public static MelonPreferences_Entry<bool> ShowNotifications { get; private set; }
        public static MelonPreferences_Entry<bool> LaserAimingEnabled { get; private set; }

        public static MelonPreferences_Entry<string> AimSource { get; private set; }
        public static MelonPreferences_Entry<string> VRShootTrigger { get; private set; }
        public static MelonPreferences_Entry<bool> ProtectFloorUnderPlayer { get; private set; }
        public static MelonPreferences_Entry<string> RemoverMode { get; private set; }
        public static MelonPreferences_Entry<string> TargetScope { get; private set; }
        public static MelonPreferences_Entry<float> MaxRaycastDistance { get; private set; }

        public static void Initialize()
        {
            // CreateEntry returns an entry that holds any value already saved in the preferences
            // file, so the defaults below apply only to entries that have never been saved.
            PrefCategory = MelonPreferences.CreateCategory("PhysicsRemover", "Physics Remover Settings");

            Enabled = PrefCategory.CreateEntry("Enabled", true, "Mod Enabled", "Master toggle for the Physics Remover mod.");
            ShowNotifications = PrefCategory.CreateEntry("ShowNotifications", true, "Show Notifications", "Show BoneLib UI pop-up notifications when physics is frozen or restored.");
            LaserAimingEnabled = PrefCategory.CreateEntry("LaserAimingEnabled", false, "Laser Aiming Beam", "Draw a visible laser beam and targeting reticle showing the targeted object.");

            AimSource = PrefCategory.CreateEntry("AimSource", "RightHand", "Aim Source",
                "Origin of the aiming raycast (RightHand, LeftHand, HeadCrosshair).");
            // Besides the values listed here, MainMod's button switch also accepts
            // "LeftStickClick"; any other value fires nothing.
            VRShootTrigger = PrefCategory.CreateEntry("VRShootTrigger", "Disabled", "VR Quick Button",
                "Controller button to freeze/unfreeze target (Disabled, RightSecondary [B], RightPrimary [A], LeftSecondary [Y], LeftPrimary [X]).");
            ProtectFloorUnderPlayer = PrefCategory.CreateEntry("ProtectFloorUnderPlayer", true, "Protect Floor Under Player",
                "Prevents accidentally modifying the floor directly underneath the player's feet.");
            RemoverMode = PrefCategory.CreateEntry("RemoverMode", "FreezeInPlace", "Removal Mode",
                "FreezeInPlace (Freeze solid, keep collisions), DisablePhysics (Ghost / No-Collision), DestroyObject (Permanent Delete).");
            TargetScope = PrefCategory.CreateEntry("TargetScope", "ObjectAndChildren", "Target Scope",
                "ObjectAndChildren (Freezes all rigidbodies on target GameObject & children), SingleColliderOnly (Only the specific collider/RB hit).");
            // Used unchanged as the maximum length of PerformRaycast's ray, in world units.
            MaxRaycastDistance = PrefCategory.CreateEntry("MaxRaycastDistance", 75.0f, "Max Distance",
                "Maximum raycast distance for targeting objects.");

            // Reset right stick click to Disabled
            if (VRShootTrigger.Value == "RightStickClick")
            {
                // A stored "RightStickClick" would otherwise match no case in MainMod's button
                // switch.
                VRShootTrigger.Value = "Disabled";
            }

            // Migrated DisablePhysics to FreezeInPlace as Ghost mode is removed
            if (RemoverMode.Value == "DisablePhysics")
            {
                // ProcessTarget already treats every mode except DestroyObject as FreezeInPlace,
                // so this only brings the stored value in line with that behaviour.
                RemoverMode.Value = "FreezeInPlace";
            }

            // Saving writes the rewritten values back, so each rewrite happens only once.
            PrefCategory.SaveToFile(false);
        }
    }
}
