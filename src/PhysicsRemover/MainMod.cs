/*
 * Connects the mod to MelonLoader's lifecycle. Settings are created at initialization, and the
 * BoneLib menu, laser visual and Fusion integration are set up at late initialization. Each scene
 * load clears PhysicsManager's freeze history. Each frame, while the master toggle is on, it aims
 * through PhysicsManager to drive the laser, then polls one configured VR button and the F/P, U, L
 * and N keys, passing fire and undo to PhysicsManager. ModConfig.Initialize must run before any of
 * this, because every later step reads its entries.
 */
using System;
using MelonLoader;
using UnityEngine;
using BoneLib;

[assembly: MelonInfo(typeof(PhysicsRemover.MainMod), "PhysicsRemover", "1.1.0", "seldera")]
[assembly: MelonGame("Stress Level Zero", "BONELAB")]

namespace PhysicsRemover
{
    public class MainMod : MelonMod
    {
        public override void OnInitializeMelon()
        {
            ModConfig.Initialize();
            MelonLogger.Msg("PhysicsRemover initialized successfully!");
        }

        /// <summary>
        /// Set only by TryInitBoneLib and read only on scene load to decide whether to refresh the
        /// menu; the input handlers call RefreshUI whatever its value.
        /// </summary>
        private static bool _boneLibLoaded = false;

        public override void OnLateInitializeMelon()
        {
            TryInitBoneLib();
            LaserVisualizer.Initialize();
            PhysicsFusionIntegration.Initialize();
        }

        /// <summary>
        /// The flag is set before SetupMenu runs. If SetupMenu throws, the flag goes back to false
        /// and only a warning is logged, so the mod keeps running without a menu.
        /// </summary>
        private void TryInitBoneLib()
        {
            try
            {
                _boneLibLoaded = true;

                BoneMenuIntegration.SetupMenu();
                MelonLogger.Msg("[PhysicsRemover] BoneLib BoneMenu initialized!");
            }
            catch (Exception ex)
            {
                _boneLibLoaded = false;
                MelonLogger.Warning("[PhysicsRemover] BoneLib menu setup skipped or failed: " + ex.Message);
            }
        }

        public override void OnSceneWasLoaded(int buildIndex, string sceneName)
        {
            // Clear history when changing maps to avoid errors
            PhysicsManager.ClearSceneHistory();
            LaserVisualizer.Hide();

            if (_boneLibLoaded)
            {
                BoneMenuIntegration.RefreshUI();
            }
        }

        public override void OnUpdate()
        {
            // This early return also skips both input checks, so the L and N shortcuts cannot
            // change settings while Enabled is off.
            if (!ModConfig.Enabled.Value)
            {
                LaserVisualizer.Hide();
                return;
            }

            // Draw laser beam & reticle
            if (PhysicsManager.GetAimRay(out var origin, out var direction))
            {
                // PerformRaycast builds its own aim ray, and origin and direction from the call
                // above only position the beam. A miss, or a hit on the player's own body, still
                // reaches UpdateLaser with hit set to false.
                bool hit = PhysicsManager.PerformRaycast(out RaycastHit raycastHit, out bool isMapObject, out bool isFloorProtected, out bool isAlreadyFrozen);
                LaserVisualizer.UpdateLaser(origin, direction, hit, raycastHit, isFloorProtected, isMapObject, isAlreadyFrozen);
            }
            else
            {
                LaserVisualizer.Hide();
            }

            // Process VR Controller Trigger Input
            CheckVRControllerInput();

            // Process Keyboard Shortcuts (Fire: F/P, Undo: U, Toggle Laser: L, Toggle Notifications: N)
            CheckKeyboardInput();
        }

        /// <summary>
        /// Only the one button named by VRShootTrigger is polled. "Disabled" is matched ignoring
        /// case, but the switch labels are case-sensitive, so a value such as "rightprimary"
        /// matches no case and nothing fires. Any exception from the controller queries or the fire
        /// path is swallowed, so the frame carries on.
        /// </summary>
        private static void CheckVRControllerInput()
        {
            string triggerMode = ModConfig.VRShootTrigger.Value;
            if (string.Equals(triggerMode, "Disabled", StringComparison.OrdinalIgnoreCase)) return;

            try
            {
                var leftCtrl = BoneLib.Player.LeftController;
                var rightCtrl = BoneLib.Player.RightController;
                bool triggered = false;

                switch (triggerMode)
                {
                    case "RightSecondary":
                        if (rightCtrl != null && rightCtrl.GetSecondaryInteractionButtonDown()) triggered = true;
                        break;
                    case "RightPrimary":
                        if (rightCtrl != null && rightCtrl.GetPrimaryInteractionButtonDown()) triggered = true;
                        break;
                    case "LeftSecondary":
                        if (leftCtrl != null && leftCtrl.GetSecondaryInteractionButtonDown()) triggered = true;
                        break;
                    case "LeftPrimary":
                        if (leftCtrl != null && leftCtrl.GetPrimaryInteractionButtonDown()) triggered = true;
                        break;
                    case "LeftStickClick":
                        if (leftCtrl != null && leftCtrl.GetThumbStickDown()) triggered = true;
                        break;
                }

                if (triggered)
                {
                    PhysicsManager.RemovePhysicsAtAim();
                    BoneMenuIntegration.RefreshUI();
                }
            }
            catch { }
        }

        /// <summary>
        /// The else-if chain handles at most one shortcut per frame, in the order F/P, U, L, N.
        /// Pressing U and F together therefore only fires. Exceptions are swallowed as in the
        /// controller check.
        /// </summary>
        private static void CheckKeyboardInput()
        {
            try
            {
                // F or P = Fire Noclip Beam
                if (Input.GetKeyDown(KeyCode.P) || Input.GetKeyDown(KeyCode.F))
                {
                    PhysicsManager.RemovePhysicsAtAim();
                    BoneMenuIntegration.RefreshUI();
                }
                // U = Undo Last Action
                else if (Input.GetKeyDown(KeyCode.U))
                {
                    PhysicsManager.UndoLast();
                    BoneMenuIntegration.RefreshUI();
                }
                // L = Toggle Laser
                else if (Input.GetKeyDown(KeyCode.L))
                {
                    ModConfig.LaserAimingEnabled.Value = !ModConfig.LaserAimingEnabled.Value;
                    // The toggled value is written to file at once. Show checks ShowNotifications
                    // itself, so this announcement is dropped while notifications are off.
                    ModConfig.PrefCategory.SaveToFile(false);
                    NotificationHelper.Show("Laser Aim", ModConfig.LaserAimingEnabled.Value ? "Laser: ON" : "Laser: OFF", BoneLib.Notifications.NotificationType.Information, 2.5f);
                    BoneMenuIntegration.RefreshUI();
                }
                // N = Toggle Notifications
                else if (Input.GetKeyDown(KeyCode.N))
                {
                    ModConfig.ShowNotifications.Value = !ModConfig.ShowNotifications.Value;
                    ModConfig.PrefCategory.SaveToFile(false);
                    // Switching notifications off announces nothing, and ShowSuccess would drop
                    // the message anyway because Show reads the flag that was just cleared.
                    if (ModConfig.ShowNotifications.Value)
                    {
                        NotificationHelper.ShowSuccess("Notifications", "Notifications: ENABLED");
                    }
                    BoneMenuIntegration.RefreshUI();
                }
            }
            catch { }
        }

        public override void OnApplicationQuit()
        {
            LaserVisualizer.Destroy();
        }
    }
}
