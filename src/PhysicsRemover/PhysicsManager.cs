/*
 * Freezes, unfreezes or deletes whatever the player aims at or stands near, and keeps enough state
 * to undo freezes. Aiming builds a ray from a hand or the head, casts it with player layers masked
 * out, and classifies the hit. ProcessTarget then widens the hit to a target GameObject and either
 * destroys it or toggles a freeze that snapshots each Rigidbody's settings into a record. The same
 * record object is held in three places: a lookup by target instance ID, an undo stack and an
 * ordered list. FreezeInRadius reuses ProcessTarget in freeze-only mode.
 */
using System.Collections.Generic;
using System.Linq;
using MelonLoader;
using UnityEngine;
using BoneLib;
using Il2CppSLZ.Marrow;

namespace PhysicsRemover
{
    /// <summary>
    /// Holds every property the freeze overwrites, so RestoreRecord can put each of them back.
    /// </summary>
    public class DisabledRigidbodyRecord
    {
        public Rigidbody Rigidbody { get; set; }
        public bool WasKinematic { get; set; }
        public bool WasDetectCollisions { get; set; }
        public bool WasUseGravity { get; set; }
        public RigidbodyConstraints PreviousConstraints { get; set; }
        public Vector3 PreviousVelocity { get; set; }
        public Vector3 PreviousAngularVelocity { get; set; }
    }

    /// <summary>
    /// One freeze of one target. ObjectName is copied at freeze time so that undo messages have a
    /// name without reading the GameObject. TargetGameObject supplies the lookup key and the object
    /// for Fusion broadcasts.
    /// </summary>
    public class PhysicsActionRecord
    {
        public string ObjectName { get; set; } = string.Empty;
        public bool IsMapObject { get; set; }
        public string ActionType { get; set; } = "Freeze";
        public List<DisabledRigidbodyRecord> Rigidbodies { get; set; } = new List<DisabledRigidbodyRecord>();
        public GameObject TargetGameObject { get; set; }
    }

    public static class PhysicsManager
    {
        // Track per-object frozen states for toggling (toggle freeze on/off)
        private static readonly Dictionary<int, PhysicsActionRecord> _activeFrozenObjects = new Dictionary<int, PhysicsActionRecord>();

        // Undo stack to revert back the last freeze action
        private static readonly Stack<PhysicsActionRecord> _undoStack = new Stack<PhysicsActionRecord>();

        // List of all modified records in current session still to restore, to reset globally
        private static readonly List<PhysicsActionRecord> _allModifiedRecords = new List<PhysicsActionRecord>();

        public static int UndoCount => _undoStack.Count;
        public static int ActiveFrozenCount => _activeFrozenObjects.Count;
        public static int TotalModifiedCount => _allModifiedRecords.Count;

        /// <summary>
        /// Drops all records without restoring any Rigidbody, so objects frozen before this call
        /// can no longer be unfrozen through undo or unfreeze-all.
        /// </summary>
        public static void ClearSceneHistory()
        {
            _activeFrozenObjects.Clear();
            _undoStack.Clear();
            _allModifiedRecords.Clear();
        }

        /// <summary>
        /// The key is the instance ID of the target that GetTargetObject chose. Passing another
        /// GameObject of the same prop, such as a child's, returns false.
        /// </summary>
        public static bool IsObjectFrozen(GameObject go)
        {
            if (go == null) return false;
            return _activeFrozenObjects.ContainsKey(go.GetInstanceID());
        }

        /// <summary>
        /// Starts from -1, where every bit is set and all layers are included, and clears the bit
        /// of each named layer that exists; NameToLayer returns -1 for unknown names. Example: with
        /// Player on layer 8, the mask becomes -1 &amp; ~256, which includes every layer except 8.
        /// </summary>
        public static int GetSafeRaycastMask()
        {
            int playerLayer = LayerMask.NameToLayer("Player");
            int noCollideLayer = LayerMask.NameToLayer("NoCollide");

            int mask = -1;
            if (playerLayer != -1) mask &= ~(1 << playerLayer);
            if (noCollideLayer != -1) mask &= ~(1 << noCollideLayer);
            return mask;
        }

        /// <summary>
        /// Uses the hand's position and forward only when AimSource is exactly "RightHand" or
        /// "LeftHand" and that hand exists. In every other case (HeadCrosshair, any other value, a
        /// missing hand or an exception) it falls back to the head. It returns false only when the
        /// head is unavailable too, leaving the zero origin and forward direction.
        /// </summary>
        public static bool GetAimRay(out Vector3 origin, out Vector3 direction)
        {
            origin = Vector3.zero;
            direction = Vector3.forward;

            string aimSource = ModConfig.AimSource.Value;

            try
            {
                if (aimSource == "RightHand")
                {
                    var rightHand = BoneLib.Player.RightHand;
                    if (rightHand != null && rightHand.transform != null)
                    {
                        origin = rightHand.transform.position;
                        direction = rightHand.transform.forward;
                        return true;
                    }
                }
                else if (aimSource == "LeftHand")
                {
                    var leftHand = BoneLib.Player.LeftHand;
                    if (leftHand != null && leftHand.transform != null)
                    {
                        origin = leftHand.transform.position;
                        direction = leftHand.transform.forward;
                        return true;
                    }
                }
            }
            catch { }

            // Fallback or HeadCrosshair mode
            try
            {
                var head = BoneLib.Player.Head;
                if (head != null)
                {
                    origin = head.position;
                    direction = head.forward;
                    return true;
                }
            }
            catch { }

            return false;
        }

        /// <summary>
        /// True only when neither the collider's own GameObject nor any parent has a Rigidbody or
        /// an InteractableHost.
        /// </summary>
        public static bool IsStaticMapObject(Collider col)
        {
            if (col == null) return false;

            // Dynamic VR props & weapons often have an InteractableHost or a Rigidbody parent.
            // Static map geometry (walls, floors) lacks a Rigidbody.
            if (col.GetComponentInParent<Rigidbody>() != null) return false;
            if (col.GetComponentInParent<InteractableHost>() != null) return false;

            return true;
        }

        /// <summary>
        /// IsChildOf is also true for the rig's own transform. If BoneLib throws, the collider is
        /// treated as not belonging to the player.
        /// </summary>
        public static bool IsPartOfPlayer(Collider col)
        {
            if (col == null) return false;
            try
            {
                var rigManager = BoneLib.Player.RigManager;
                if (rigManager != null && col.transform.IsChildOf(rigManager.transform))
                {
                    return true;
                }
            }
            catch { }
            return false;
        }

        /// <summary>
        /// The foot point is the rig's position, or 1.5 below the head when there is no rig. A hit
        /// counts when its normal's y exceeds 0.55, it lies within 1.1 horizontally, and it is at
        /// most 0.6 above the foot. Example: with the foot at (0,0,0), a hit at (0.5,0.2,0.5) with
        /// normal (0,1,0) is 0.71 away and 0.2 up, so it is protected; a hit at (1,0,1) is 1.41
        /// away, so it is not.
        /// </summary>
        public static bool IsFloorDirectlyUnderPlayer(RaycastHit hit)
        {
            try
            {
                var rigManager = BoneLib.Player.RigManager;
                Vector3 footPos = rigManager != null ? rigManager.transform.position : (BoneLib.Player.Head != null ? BoneLib.Player.Head.position - Vector3.up * 1.5f : Vector3.zero);

                bool isFloorUpright = hit.normal.y > 0.55f;
                bool isUnderFeet = Vector2.Distance(new Vector2(hit.point.x, hit.point.z), new Vector2(footPos.x, footPos.z)) < 1.1f && hit.point.y <= footPos.y + 0.6f;

                if (isFloorUpright && isUnderFeet) return true;
            }
            catch { }
            return false;
        }

        /// <summary>
        /// All four outputs are reset first. False means there was no aim ray, no hit within
        /// MaxRaycastDistance, or a hit on the player's own body; in that last case hit still holds
        /// the player collider and the flags stay false.
        /// </summary>
        public static bool PerformRaycast(out RaycastHit hit, out bool isMapObject, out bool isFloorProtected, out bool isAlreadyFrozen)
        {
            hit = default(RaycastHit);
            isMapObject = false;
            isFloorProtected = false;
            isAlreadyFrozen = false;

            if (!GetAimRay(out Vector3 origin, out Vector3 dir))
            {
                return false;
            }

            int mask = GetSafeRaycastMask();
            float dist = ModConfig.MaxRaycastDistance.Value;

            // The ray starts 0.15 along the aim direction, so colliders closer than that to the
            // hand or head are never hit; trigger colliders are ignored.
            if (Physics.Raycast(origin + dir * 0.15f, dir, out hit, dist, mask, QueryTriggerInteraction.Ignore))
            {
                // Ignore hits on player's own body (head, arms, hands, body)
                if (IsPartOfPlayer(hit.collider)) return false;

                isMapObject = IsStaticMapObject(hit.collider);
                isFloorProtected = ModConfig.ProtectFloorUnderPlayer.Value && IsFloorDirectlyUnderPlayer(hit);

                // Determine target object
                var rbParent = hit.collider.GetComponentInParent<Rigidbody>();
                GameObject targetGo = rbParent != null ? rbParent.gameObject : hit.collider.gameObject;
                isAlreadyFrozen = IsObjectFrozen(targetGo);

                return true;
            }

            return false;
        }

        /// <summary>
        /// Casts a fresh ray instead of reusing the laser's per-frame result. A miss or a protected
        /// floor only warns. Otherwise ProcessTarget decides between destroy, freeze and unfreeze.
        /// </summary>
        public static bool RemovePhysicsAtAim()
        {
            if (!PerformRaycast(out RaycastHit hit, out bool isMap, out bool isFloorProtected, out bool isFrozen))
            {
                NotificationHelper.ShowWarning("Physics Remover", "No target object in sight!");
                return false;
            }

            if (isFloorProtected)
            {
                NotificationHelper.ShowWarning("Floor Protected", "Cannot modify floor directly under player!\n(Disable 'Protect Floor' in BoneMenu if intended)");
                return false;
            }

            return ProcessTarget(hit.collider, isMap);
        }

        // Find the root object to freeze (e.g. whole weapon or target wall)
        private static GameObject GetTargetObject(Collider hitCollider, Rigidbody rbParent, out bool singleRigidbody)
        {
            // Priority order: in SingleColliderOnly mode with a Rigidbody, that Rigidbody's
            // object; otherwise the nearest InteractableHost; otherwise the nearest Rigidbody;
            // otherwise the collider's own object. With no Rigidbody, SingleColliderOnly therefore
            // behaves like the whole-object scope. Example: a gun part whose Rigidbody sits under
            // an InteractableHost resolves to the host, so the whole gun becomes the target.
            var interactable = hitCollider.GetComponentInParent<InteractableHost>();

            // SingleColliderOnly: only the Rigidbody that the hit collider belongs to
            singleRigidbody = ModConfig.TargetScope.Value == "SingleColliderOnly" && rbParent != null;

            if (singleRigidbody) return rbParent.gameObject;
            if (interactable != null) return interactable.gameObject;
            if (rbParent != null) return rbParent.gameObject;
            return hitCollider.gameObject;
        }

        /// <summary>
        /// freezeOnly forces FreezeInPlace even when RemoverMode is DestroyObject, which
        /// FreezeInRadius relies on. The target's instance ID is the lookup key, so a second hit on
        /// the same target unfreezes it.
        /// </summary>
        public static bool ProcessTarget(Collider hitCollider, bool isMapObject, bool freezeOnly = false)
        {
            if (hitCollider == null) return false;

            string targetMode = ModConfig.RemoverMode.Value;
            // Ensure DisablePhysics legacy setting converts to FreezeInPlace (a radius freeze always freezes)
            if (targetMode != "DestroyObject" || freezeOnly) targetMode = "FreezeInPlace";

            var rbParent = hitCollider.GetComponentInParent<Rigidbody>();
            GameObject targetGo = GetTargetObject(hitCollider, rbParent, out bool singleRigidbody);

            string objName = targetGo.name;
            int objId = targetGo.GetInstanceID();

            // ───────────────────────────────────────────────────────────────
            // Mode 1: DestroyObject (Permanent Deletion)
            // ───────────────────────────────────────────────────────────────
            if (targetMode == "DestroyObject")
            {
                try
                {
                    // Nothing is recorded for a destroy, so neither undo nor unfreeze-all can
                    // bring the object back.
                    GameObject.Destroy(targetGo);
                    NotificationHelper.ShowSuccess("Destroyed Object", $"[DELETED] {objName}\n({(isMapObject ? "MAP OBJECT" : "PROP")})");
                    MelonLogger.Msg("[PhysicsRemover] Destroyed GameObject: '" + objName + "'");
                    return true;
                }
                catch (System.Exception ex)
                {
                    NotificationHelper.ShowError("Error", "Failed to destroy object: " + ex.Message);
                    return false;
                }
            }

            // ───────────────────────────────────────────────────────────────
            // Mode 2: FreezeInPlace (Toggle Freeze Solid)
            // Rigidbodies kinematic, gravity off, but colliders stay 100% SOLID
            // ───────────────────────────────────────────────────────────────

            // TOGGLE: If already frozen, restore it (UNFREEZE)
            if (_activeFrozenObjects.TryGetValue(objId, out PhysicsActionRecord existingRecord))
            {
                RestoreRecord(existingRecord);
                _activeFrozenObjects.Remove(objId);
                // Its record is done: undo and unfreeze all must not restore it again
                _allModifiedRecords.Remove(existingRecord);
                // Rebuilds the stack without this record and keeps the order. Where walks from top
                // to bottom, Reverse turns that into bottom to top, and pushing in that order puts
                // the top back on top. Example: stack C (top), B, A with B unfrozen gives C, A,
                // which reversed is A, C, pushed as A then C.
                var otherRecords = _undoStack.Where(r => r != existingRecord).Reverse().ToList();
                _undoStack.Clear();
                otherRecords.ForEach(_undoStack.Push);
                PhysicsFusionIntegration.BroadcastFreeze(targetGo, false);
                NotificationHelper.ShowSuccess("Unfrozen", "🔥 Unfrozen: " + objName + "\n(Physics motion restored)");
                MelonLogger.Msg("[PhysicsRemover] Unfrozen: '" + objName + "'");
                return true;
            }

            // Freeze target Object & Children
            List<Rigidbody> targets = new List<Rigidbody>();

            // 1. Add all child rigidbodies (e.g. car wheels, elevator platform parts, weapon components)
            if (!singleRigidbody)
            foreach (var childRb in targetGo.GetComponentsInChildren<Rigidbody>(true))
            {
                // In whole-object scope, every Rigidbody under the target is collected, including
                // inactive ones because of the true argument, and Contains keeps duplicates out.
                if (childRb != null && !targets.Contains(childRb))
                {
                    targets.Add(childRb);
                }
            }

            // 2. Add the root rigidbody if it isn't a child (e.g. if root has RB but colliders are parented elsewhere)
            if (rbParent != null && !targets.Contains(rbParent))
            {
                // In SingleColliderOnly scope this is the only Rigidbody added. In whole-object
                // scope it picks up the hit's Rigidbody when that Rigidbody sits above the chosen
                // target, as when the nearest InteractableHost is below it.
                targets.Add(rbParent);
            }

            // 3. Ensure all target meshes/colliders are ENABLED & SOLID (collisions never dropped)
            foreach (var childCol in targetGo.GetComponentsInChildren<Collider>(true))
            {
                // Runs before the static check below, so static geometry also gets its colliders
                // switched on.
                if (childCol != null && !IsPartOfPlayer(childCol))
                {
                    childCol.enabled = true;
                }
            }

            // 4. Static map objects with no Rigidbody keep their SOLID colliders
            if (targets.Count == 0)
            {
                // No record is made here, so hitting the same geometry again shows this message
                // again instead of unfreezing it.
                NotificationHelper.ShowSuccess("Already Static & Solid", $"❄\uFE0F '{objName}' is static map geometry!\n(Collision is SOLID)");
                MelonLogger.Msg($"[PhysicsRemover] '{objName}' is already static map geometry with solid collision.");
                return true;
            }

            // 5. Freeze all targeted Rigidbodies in place
            var record = new PhysicsActionRecord { ObjectName = objName, IsMapObject = isMapObject, ActionType = "Freeze", TargetGameObject = targetGo };

            foreach (var rb in targets)
            {
                if (rb == null) continue;

                // The snapshot must come before the writes below, or RestoreRecord would put back
                // the frozen values.
                record.Rigidbodies.Add(new DisabledRigidbodyRecord
                {
                    Rigidbody = rb,
                    WasKinematic = rb.isKinematic,
                    WasDetectCollisions = rb.detectCollisions,
                    WasUseGravity = rb.useGravity,
                    PreviousConstraints = rb.constraints,
                    PreviousVelocity = rb.velocity,
                    PreviousAngularVelocity = rb.angularVelocity
                });

                // Stop all motion completely (bouncy elevator platforms, spinning rotors, sliding items)
                rb.velocity = Vector3.zero;
                rb.angularVelocity = Vector3.zero;

                // Freeze solid & motionless without disabling colliders!
                rb.isKinematic = true;
                rb.useGravity = false;
                rb.constraints = RigidbodyConstraints.FreezeAll;
                rb.detectCollisions = true; // Keep solid standing contacts!

                rb.Sleep();
            }

            // Release VR Hand Joints holding the frozen object so it doesn't stick to hands
            try
            {
                // DetachJoint is called on both hands whether or not either hand held this target.
                // A failure is ignored, so the freeze is still recorded.
                var rightHand = BoneLib.Player.RightHand;
                if (rightHand != null) rightHand.DetachJoint(false, null);
                var leftHand = BoneLib.Player.LeftHand;
                if (leftHand != null) leftHand.DetachJoint(false, null);
            }
            catch { }

            // Removal elsewhere compares records by reference, so these three entries must stay
            // the same object.
            _activeFrozenObjects[objId] = record;
            _undoStack.Push(record);
            _allModifiedRecords.Add(record);

            PhysicsFusionIntegration.BroadcastFreeze(targetGo, true);
            NotificationHelper.ShowSuccess("Frozen in Place", "❄\uFE0F Frozen: " + objName + "\n(Collisions remain 100% SOLID!)");
            MelonLogger.Msg($"[PhysicsRemover] Frozen in place: '{objName}' ({targets.Count} RBs frozen, collisions solid)");
            return true;
        }

        /// <summary>
        /// Pops the newest record, takes it out of the ordered list and the lookup, then restores
        /// it. Once a record is popped it reports success, even if none of its Rigidbodies still
        /// exist.
        /// </summary>
        public static bool UndoLast()
        {
            if (_undoStack.Count == 0)
            {
                NotificationHelper.ShowWarning("Undo", "No actions to undo!");
                return false;
            }

            var action = _undoStack.Pop();
            _allModifiedRecords.Remove(action);

            // Remove from active frozen tracker if present
            if (action.TargetGameObject != null)
            {
                _activeFrozenObjects.Remove(action.TargetGameObject.GetInstanceID());
            }

            RestoreRecord(action);

            if (action.TargetGameObject != null)
            {
                PhysicsFusionIntegration.BroadcastFreeze(action.TargetGameObject, false);
            }

            NotificationHelper.ShowSuccess("Unfrozen", "🔥 Unfrozen: " + action.ObjectName);
            MelonLogger.Msg("[PhysicsRemover] Undone freeze on '" + action.ObjectName + "'");
            return true;
        }

        // Unfreeze all objects in current scene
        public static void RestoreAllInScene()
        {
            if (_allModifiedRecords.Count == 0 && _activeFrozenObjects.Count == 0)
            {
                NotificationHelper.ShowWarning("Unfreeze All", "No frozen objects in current scene.");
                return;
            }

            int restoredCount = 0;
            // Restores newest first, so when a Rigidbody appears in several records its oldest
            // snapshot is written last. Example: freezing wheel W alone, then car C, stores W as
            // already frozen in C's record. Restoring C and then W's own record leaves W as it was
            // before either freeze.
            for (int i = _allModifiedRecords.Count - 1; i >= 0; i--)
            {
                var record = _allModifiedRecords[i];
                if (RestoreRecord(record))
                {
                    if (record.TargetGameObject != null)
                    {
                        PhysicsFusionIntegration.BroadcastFreeze(record.TargetGameObject, false);
                    }
                    // Counts only records with at least one surviving Rigidbody; the others are
                    // still cleared below.
                    restoredCount++;
                }
            }

            _activeFrozenObjects.Clear();
            _undoStack.Clear();
            _allModifiedRecords.Clear();

            NotificationHelper.ShowSuccess("Unfrozen All", $"🔥 Unfrozen all {restoredCount} objects in scene!");
            MelonLogger.Msg($"[PhysicsRemover] Unfrozen all {restoredCount} objects.");
        }

        /// <summary>
        /// Writes every captured field back onto each Rigidbody that still exists and wakes it,
        /// skipping destroyed ones, which Unity compares equal to null. Returns true if at least
        /// one was restored, and false for a null, empty or fully destroyed record.
        /// </summary>
        private static bool RestoreRecord(PhysicsActionRecord action)
        {
            if (action == null) return false;
            bool success = false;

            foreach (var entry in action.Rigidbodies)
            {
                if (entry.Rigidbody != null)
                {
                    entry.Rigidbody.isKinematic = entry.WasKinematic;
                    entry.Rigidbody.detectCollisions = entry.WasDetectCollisions;
                    entry.Rigidbody.useGravity = entry.WasUseGravity;
                    entry.Rigidbody.constraints = entry.PreviousConstraints;
                    entry.Rigidbody.velocity = entry.PreviousVelocity;
                    entry.Rigidbody.angularVelocity = entry.PreviousAngularVelocity;
                    entry.Rigidbody.WakeUp();
                    success = true;
                }
            }
            return success;
        }

        /// <summary>
        /// Collects colliders in a sphere around the rig's position, or else the head, or else the
        /// world origin. Each distinct target goes to ProcessTarget with freezeOnly set, so nothing
        /// is destroyed.
        /// </summary>
        public static void FreezeInRadius(float radius)
        {
            var rigManager = BoneLib.Player.RigManager;
            Vector3 center = rigManager != null ? rigManager.transform.position : (BoneLib.Player.Head != null ? BoneLib.Player.Head.position : Vector3.zero);

            int mask = GetSafeRaycastMask();
            Collider[] cols = Physics.OverlapSphere(center, radius, mask, QueryTriggerInteraction.Ignore);

            if (cols == null || cols.Length == 0)
            {
                NotificationHelper.ShowWarning("Radius Freeze", $"No objects found within {radius:0}m!");
                return;
            }

            int count = 0;
            HashSet<GameObject> processedGos = new HashSet<GameObject>();
            foreach (var col in cols)
            {
                if (col == null || IsPartOfPlayer(col)) continue;

                // Protect floor directly under player's feet during radius freeze
                if (ModConfig.ProtectFloorUnderPlayer.Value && Vector2.Distance(new Vector2(col.transform.position.x, col.transform.position.z), new Vector2(center.x, center.z)) < 1.0f)
                {
                    // A collider is skipped only when its transform lies within 1.0 horizontally
                    // and its bounds top is at most 0.3 above the center. Example: a slab under
                    // the player with its top at foot height is skipped, while a crate beside the
                    // feet rising 0.5 higher is frozen.
                    if (col.bounds.max.y <= center.y + 0.3f) continue; // Skip floor beneath feet
                }

                var rbParent = col.GetComponentInParent<Rigidbody>();
                // Same root as ProcessTarget, so a prop with several Rigidbodies is not frozen and then unfrozen
                GameObject targetGo = GetTargetObject(col, rbParent, out _);

                // HashSet.Add returns false for a target already seen, which skips the frozen
                // check, so each target reaches ProcessTarget at most once per call. Frozen
                // targets are left alone because ProcessTarget would toggle them back.
                if (processedGos.Add(targetGo) && !IsObjectFrozen(targetGo)) // a radius freeze never unfreezes
                {
                    bool isMap = IsStaticMapObject(col);
                    if (ProcessTarget(col, isMap, true))
                    {
                        // Static geometry also returns true and is counted. Each success has
                        // already shown its own pop-up before the summary below.
                        count++;
                    }
                }
            }

            NotificationHelper.ShowSuccess("Radius Freeze", $"❄\uFE0F Frozen {count} objects within {radius:0}m!");
            MelonLogger.Msg($"[PhysicsRemover] Radius freeze: {count} objects frozen within {radius}m");
        }
    }
}
