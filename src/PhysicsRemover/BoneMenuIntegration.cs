/*
 * Builds a BoneMenu page tree for the mod and keeps the labels of its selector and status buttons
 * in step with the saved preferences. SetupMenu has to run first. It creates a root page with
 * three subpages and wires each toggle or button to write a ModConfig entry, save the preference
 * category and call RefreshUI. The Cycle methods step a string preference through a fixed order,
 * save it and post a notification. RefreshUI then rewrites the stored button names from the
 * current values and from PhysicsManager's counters.
 */
using MelonLoader;
using BoneLib.BoneMenu;
using UnityEngine;
using BoneLib.Notifications;

namespace PhysicsRemover
{
    internal static class BoneMenuIntegration
    {
        /// <summary>
        /// Subpages created by SetupMenu; each stays null until it runs.
        /// </summary>
        private static Page? _mainPage;
        private static Page? _laserPage;
        private static Page? _modesPage;
        private static Page? _statusPage;
        /// <summary>
        /// Buttons whose labels show live state; RefreshUI rewrites their ElementName and skips any
        /// that are still null.
        /// </summary>
        private static FunctionElement? _modeSelectorBtn;
        private static FunctionElement? _scopeSelectorBtn;
        private static FunctionElement? _aimSourceBtn;
        private static FunctionElement? _vrShootBtn;
        private static FunctionElement? _statusInfoBtn;

        /// <summary>
        /// NoInlining makes the JIT compile this as its own method instead of folding it into a
        /// caller.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        internal static void SetupMenu()
        {
            _mainPage = Page.Root.CreatePage("Physics Remover", new Color(0.2f, 0.85f, 1f), 0, true);

            // Each toggle starts from the current preference, writes the new value back and saves
            // the category at once so it persists. Switching the mod off also hides the beam
            // immediately instead of waiting for the next laser update.
            _mainPage.CreateBool("Mod Enabled", Color.white, ModConfig.Enabled.Value, (bool val) =>
            {
                ModConfig.Enabled.Value = val;
                ModConfig.PrefCategory.SaveToFile(false);
                if (!val) LaserVisualizer.Hide();
                RefreshUI();
            });

            // Writes the same LaserAimingEnabled preference as the "Laser Beam & Dot" toggle on
            // the laser page; only this one posts a notification.
            _mainPage.CreateBool("Laser Pointer", Color.cyan, ModConfig.LaserAimingEnabled.Value, (bool val) =>
            {
                ModConfig.LaserAimingEnabled.Value = val;
                ModConfig.PrefCategory.SaveToFile(false);
                if (!val) LaserVisualizer.Hide();
                NotificationHelper.Show("Laser Pointer", val ? "Laser: ENABLED" : "Laser: DISABLED", NotificationType.Information, 2.5f);
                RefreshUI();
            });

            // Only switching on posts a confirmation.
            _mainPage.CreateBool("Show Notifications", Color.yellow, ModConfig.ShowNotifications.Value, (bool val) =>
            {
                ModConfig.ShowNotifications.Value = val;
                ModConfig.PrefCategory.SaveToFile(false);
                if (val) NotificationHelper.ShowSuccess("Notifications", "Notifications: ENABLED", 2.5f);
                RefreshUI();
            });

            // Each action button calls into PhysicsManager and then refreshes, so the status line
            // picks up the new frozen and modified counts.
            _mainPage.CreateFunction("❄️ Freeze / Unfreeze at Aim", new Color(0.15f, 0.9f, 1f), () =>
            {
                PhysicsManager.RemovePhysicsAtAim();
                RefreshUI();
            });

            _mainPage.CreateFunction("↩️ Undo Last", Color.yellow, () =>
            {
                PhysicsManager.UndoLast();
                RefreshUI();
            });

            _mainPage.CreateFunction("🔥 Unfreeze All in Scene", new Color(1f, 0.5f, 0.2f), () =>
            {
                PhysicsManager.RestoreAllInScene();
                RefreshUI();
            });

            // Labels are built from the preference values at creation time; after that, only
            // RefreshUI changes them.
            _modesPage = _mainPage.CreatePage("Modes & Settings", new Color(0.3f, 0.7f, 1f), 0, true);

            // Pressing cycles the mode, then RefreshUI renames this same button to show the new
            // value.
            _modeSelectorBtn = _modesPage.CreateFunction($"Mode: {GetModeDisplayName(ModConfig.RemoverMode.Value)}", Color.white, () =>
            {
                CycleRemoverMode();
                RefreshUI();
            });

            _scopeSelectorBtn = _modesPage.CreateFunction($"Scope: {GetScopeDisplayName(ModConfig.TargetScope.Value)}", Color.yellow, () =>
            {
                CycleTargetScope();
                RefreshUI();
            });

            _modesPage.CreateBool("Notifications", Color.white, ModConfig.ShowNotifications.Value, (bool val) =>
            {
                ModConfig.ShowNotifications.Value = val;
                ModConfig.PrefCategory.SaveToFile(false);
                RefreshUI();
            });

            _modesPage.CreateBool("Protect Floor Under Player", Color.green, ModConfig.ProtectFloorUnderPlayer.Value, (bool val) =>
            {
                ModConfig.ProtectFloorUnderPlayer.Value = val;
                ModConfig.PrefCategory.SaveToFile(false);
                NotificationHelper.ShowSuccess("Floor Guard", val ? "Floor protection: ON" : "Floor protection: OFF", 2.5f);
                RefreshUI();
            });

            // The three radius buttons differ only in the distance passed to FreezeInRadius, which
            // matches the meters in each label.
            _modesPage.CreateFunction("💥 Freeze in 3m Radius", new Color(0.3f, 0.9f, 1f), () =>
            {
                PhysicsManager.FreezeInRadius(3.0f);
                RefreshUI();
            });

            _modesPage.CreateFunction("💥 Freeze in 5m Radius", new Color(0.2f, 0.8f, 1f), () =>
            {
                PhysicsManager.FreezeInRadius(5.0f);
                RefreshUI();
            });

            _modesPage.CreateFunction("💥 Freeze in 10m Radius", new Color(0.1f, 0.7f, 1f), () =>
            {
                PhysicsManager.FreezeInRadius(10.0f);
                RefreshUI();
            });

            _laserPage = _mainPage.CreatePage("Laser & Controls", new Color(0.3f, 0.8f, 1f), 0, true);

            _laserPage.CreateBool("Laser Beam & Dot", Color.cyan, ModConfig.LaserAimingEnabled.Value, (bool val) =>
            {
                ModConfig.LaserAimingEnabled.Value = val;
                ModConfig.PrefCategory.SaveToFile(false);
                if (!val) LaserVisualizer.Hide();
                RefreshUI();
            });

            // Aim source and shoot button labels show the raw preference strings, with no
            // display-name mapping.
            _aimSourceBtn = _laserPage.CreateFunction($"Aim From: {ModConfig.AimSource.Value}", Color.white, () =>
            {
                CycleAimSource();
                RefreshUI();
            });

            _vrShootBtn = _laserPage.CreateFunction($"VR Shoot Button: {ModConfig.VRShootTrigger.Value}", Color.yellow, () =>
            {
                CycleVRShootButton();
                RefreshUI();
            });

            _statusPage = _mainPage.CreatePage("Status & Info", new Color(0.7f, 0.7f, 0.7f), 0, true);
            // Pressing the status line only re-reads the counters. Its "Status: Ready" text is
            // replaced by the final RefreshUI call in SetupMenu.
            _statusInfoBtn = _statusPage.CreateFunction("Status: Ready", Color.white, () => RefreshUI());
            // Both info lines have empty actions and act as labels.
            _statusPage.CreateFunction("PhysicsRemover v1.1.0 by seldera", new Color(0.4f, 0.8f, 1f), () => { });
            _statusPage.CreateFunction("Freezes physics with 100% SOLID collisions", Color.gray, () => { });

            RefreshUI();
        }

        /// <summary>
        /// Maps known mode strings to readable labels. An unknown value passes through unchanged;
        /// for example, a saved "Foo" shows as "Mode: Foo".
        /// </summary>
        private static string GetModeDisplayName(string mode) => mode switch
        {
            "FreezeInPlace" => "Freeze Solid (Collisions Active) [Default]",
            "DisablePhysics" => "Ghost / No-Collision (Pass-Through)",
            "DestroyObject" => "Destroy Object (Permanent Delete)",
            _ => mode
        };

        private static string GetScopeDisplayName(string scope) => scope switch
        {
            "ObjectAndChildren" => "Object & Children (Whole Structure)",
            "SingleColliderOnly" => "Single Hit Collider Only",
            _ => scope
        };

        /// <summary>
        /// Cycle order is FreezeInPlace → DisablePhysics → DestroyObject → FreezeInPlace. Any other
        /// value, including an unrecognised saved string, resets to FreezeInPlace.
        /// </summary>
        private static void CycleRemoverMode()
        {
            string mode = ModConfig.RemoverMode.Value;
            string next = mode switch
            {
                "FreezeInPlace" => "DisablePhysics",
                "DisablePhysics" => "DestroyObject",
                _ => "FreezeInPlace"
            };
            ModConfig.RemoverMode.Value = next;
            ModConfig.PrefCategory.SaveToFile(false);
            NotificationHelper.Show("Physics Remover", $"Mode: {GetModeDisplayName(next)}", NotificationType.Information, 2.5f);
        }

        private static void CycleTargetScope()
        {
            // A two-state toggle: anything other than ObjectAndChildren, including an invalid
            // saved value, becomes ObjectAndChildren.
            string scope = ModConfig.TargetScope.Value == "ObjectAndChildren" ? "SingleColliderOnly" : "ObjectAndChildren";
            ModConfig.TargetScope.Value = scope;
            ModConfig.PrefCategory.SaveToFile(false);
            NotificationHelper.Show("Physics Remover", $"Scope: {GetScopeDisplayName(scope)}", NotificationType.Information, 2.5f);
        }

        /// <summary>
        /// Order is RightHand → LeftHand → HeadCrosshair → RightHand; an unknown value restarts at
        /// RightHand.
        /// </summary>
        private static void CycleAimSource()
        {
            string src = ModConfig.AimSource.Value;
            string next = src switch
            {
                "RightHand" => "LeftHand",
                "LeftHand" => "HeadCrosshair",
                _ => "RightHand"
            };
            ModConfig.AimSource.Value = next;
            ModConfig.PrefCategory.SaveToFile(false);
            NotificationHelper.Show("Physics Remover", $"Aim Source: {next}", NotificationType.Information, 2.5f);
        }

        /// <summary>
        /// A six-step loop through Disabled and five controller inputs. An unknown saved value maps
        /// to Disabled, so the next press goes to RightSecondary.
        /// </summary>
        private static void CycleVRShootButton()
        {
            string trigger = ModConfig.VRShootTrigger.Value;
            string next = trigger switch
            {
                "Disabled" => "RightSecondary",
                "RightSecondary" => "RightPrimary",
                "RightPrimary" => "LeftSecondary",
                "LeftSecondary" => "LeftPrimary",
                "LeftPrimary" => "LeftStickClick",
                "LeftStickClick" => "Disabled",
                _ => "Disabled"
            };
            ModConfig.VRShootTrigger.Value = next;
            ModConfig.PrefCategory.SaveToFile(false);
            NotificationHelper.Show("Physics Remover", $"VR Shoot: {next}", NotificationType.Information, 2.5f);
        }

        /// <summary>
        /// Can run before SetupMenu or from any handler, because each element is null-checked. It
        /// reads every label fresh from ModConfig and PhysicsManager rather than from cached state.
        /// </summary>
        public static void RefreshUI()
        {
            if (_modeSelectorBtn != null) _modeSelectorBtn.ElementName = $"Mode: {GetModeDisplayName(ModConfig.RemoverMode.Value)}";
            if (_scopeSelectorBtn != null) _scopeSelectorBtn.ElementName = $"Scope: {GetScopeDisplayName(ModConfig.TargetScope.Value)}";
            if (_aimSourceBtn != null) _aimSourceBtn.ElementName = $"Aim From: {ModConfig.AimSource.Value}";
            if (_vrShootBtn != null) _vrShootBtn.ElementName = $"VR Shoot Button: {ModConfig.VRShootTrigger.Value}";
            // Shows the two PhysicsManager counters, for example "Active Frozen: 2 | Total: 5".
            if (_statusInfoBtn != null) _statusInfoBtn.ElementName = $"Active Frozen: {PhysicsManager.ActiveFrozenCount} | Total: {PhysicsManager.TotalModifiedCount}";
        }
    }
}
