/*
 * Adds optional LabFusion multiplayer sync for freeze and unfreeze actions. Initialize registers a
 * module and a message handler only when an assembly named LabFusion is loaded, and it sets
 * IsFusionAvailable, which gates every broadcast. BroadcastFreeze describes the target by a
 * matching network entity id, its hierarchy path and its world pose, and relays this reliably to
 * other clients. On receipt, PhysicsFreezeMessage reads the data and ApplyRemoteFreeze resolves
 * the object, trying the id first and then the path, before changing its rigidbodies.
 * GetTransformPath and FindByTransformPath are the two halves of that path fallback.
 */
using System;
using MelonLoader;
using UnityEngine;
using UnityEngine.SceneManagement;
using LabFusion.Entities;
using LabFusion.Network;
using LabFusion.Network.Serialization;
using LabFusion.SDK.Modules;

namespace PhysicsRemover
{
    /// <summary>
    /// Module metadata reported to Fusion's module registry.
    /// </summary>
    public class PhysicsRemoverFusionModule : Module
    {
        public override string Name => "PhysicsRemover";
        public override string Author => "seldera";
        public override Version Version => new Version(1, 2, 0);
        public override ConsoleColor Color => ConsoleColor.Cyan;
    }

    /// <summary>
    /// Network payload. Serialize uses ref for every field, so the same method both writes and
    /// reads, and this field order is the wire layout both peers must share.
    /// </summary>
    public class PhysicsFreezeData : INetSerializable
    {
        public bool IsFreeze = true;
        /// <summary>
        /// Zero means no network entity was matched; the receiver then falls back to TargetPath.
        /// </summary>
        public ushort EntityId;
        public string TargetPath = string.Empty;
        public float PosX, PosY, PosZ;
        /// <summary>
        /// RotW defaults to 1, so an unset rotation is the identity quaternion (0,0,0,1).
        /// </summary>
        public float RotX, RotY, RotZ, RotW = 1.0f;

        public void Serialize(INetSerializer serializer)
        {
            serializer.SerializeValue(ref IsFreeze);
            serializer.SerializeValue(ref EntityId);
            serializer.SerializeValue(ref TargetPath);
            serializer.SerializeValue(ref PosX);
            serializer.SerializeValue(ref PosY);
            serializer.SerializeValue(ref PosZ);
            serializer.SerializeValue(ref RotX);
            serializer.SerializeValue(ref RotY);
            serializer.SerializeValue(ref RotZ);
            serializer.SerializeValue(ref RotW);
        }

        /// <summary>
        /// Returns null rather than a byte count, since the string field makes the size variable.
        /// </summary>
        public int? GetSize() => null;
    }

    public class PhysicsFreezeMessage : ModuleMessageHandler
    {
        /// <summary>
        /// Any exception while reading or applying the data is caught and logged, so a bad packet
        /// does not escape the handler.
        /// </summary>
        protected override void OnHandleMessage(ReceivedMessage received)
        {
            try
            {
                var data = received.ReadData<PhysicsFreezeData>();
                if (data == null) return;

                PhysicsFusionIntegration.ApplyRemoteFreeze(data);
            }
            catch (Exception ex)
            {
                MelonLogger.Warning("[PhysicsRemover] Failed to handle received network freeze: " + ex.Message);
            }
        }
    }

    public static class PhysicsFusionIntegration
    {
        public static bool IsFusionAvailable { get; private set; } = false;

        public static void Initialize()
        {
            try
            {
                // Returns without registering when no LabFusion assembly is loaded, which leaves
                // IsFusionAvailable false.
                if (!IsLabFusionPresent()) return;

                ModuleManager.RegisterModule<PhysicsRemoverFusionModule>();
                ModuleMessageManager.RegisterHandler<PhysicsFreezeMessage>();
                // Set only after both registrations succeed. An exception in either one lands in
                // the catch, which keeps the flag false.
                IsFusionAvailable = true;

                MelonLogger.Msg("[PhysicsRemover] LabFusion Network Module registered! Full multiplayer sync ACTIVE.");
            }
            catch (Exception ex)
            {
                IsFusionAvailable = false;
                MelonLogger.Warning("[PhysicsRemover] LabFusion registration skipped: " + ex.Message);
            }
        }

        /// <summary>
        /// Matches the simple assembly name exactly and scans only assemblies already loaded when
        /// called.
        /// </summary>
        private static bool IsLabFusionPresent()
        {
            foreach (var asm in AppDomain.CurrentDomain.GetAssemblies())
            {
                if (asm.GetName().Name == "LabFusion") return true;
            }
            return false;
        }

        public static void BroadcastFreeze(GameObject targetGo, bool isFreeze)
        {
            // Nothing is sent without a server connection or when Fusion was not registered.
            if (!IsFusionAvailable || !NetworkInfo.HasServer || targetGo == null) return;

            try
            {
                ushort entityId = 0;

                var lookup = NetworkEntityManager.IDManager?.RegisteredEntities?.IDEntityLookup;
                if (lookup != null)
                {
                    // A linear scan over all registered entities, comparing each prop's
                    // MarrowEntity GameObject with the target. Only an exact match on that object
                    // sets the id, so a child of an entity leaves it at 0.
                    foreach (var kvp in lookup)
                    {
                        var netEntity = kvp.Value;
                        if (netEntity == null || netEntity.IsDestroyed) continue;

                        var netProp = netEntity.GetExtender<NetworkProp>();
                        if (netProp != null && netProp.MarrowEntity != null && netProp.MarrowEntity.gameObject == targetGo)
                        {
                            entityId = kvp.Key;
                            break;
                        }
                    }
                }

                // The world pose is captured at send time. On freeze the receiver snaps the object
                // to it, so all peers hold it at the same spot.
                Vector3 pos = targetGo.transform.position;
                Quaternion rot = targetGo.transform.rotation;

                string objPath = GetTransformPath(targetGo.transform);

                // ReliableToOtherClients delivers to every client except the sender.
                MessageRelay.RelayModule<PhysicsFreezeMessage, PhysicsFreezeData>(
                    new PhysicsFreezeData
                    {
                        IsFreeze = isFreeze,
                        EntityId = entityId,
                        TargetPath = objPath,
                        PosX = pos.x,
                        PosY = pos.y,
                        PosZ = pos.z,
                        RotX = rot.x,
                        RotY = rot.y,
                        RotZ = rot.z,
                        RotW = rot.w
                    },
                    CommonMessageRoutes.ReliableToOtherClients
                );

                MelonLogger.Msg($"[PhysicsRemover] Network sync sent: '{(isFreeze ? "FREEZE" : "UNFREEZE")}' on '{targetGo.name}' (EntityId: {entityId})");
            }
            catch (Exception ex)
            {
                MelonLogger.Warning("[PhysicsRemover] Failed to broadcast network freeze: " + ex.Message);
            }
        }

        public static void ApplyRemoteFreeze(PhysicsFreezeData data)
        {
            try
            {
                GameObject? targetGo = null;

                // A nonzero id that resolves to a prop wins; if the lookup fails, the path is
                // tried next.
                if (data.EntityId > 0)
                {
                    var lookup = NetworkEntityManager.IDManager?.RegisteredEntities?.IDEntityLookup;
                    if (lookup != null && lookup.TryGetValue(data.EntityId, out var netEntity) && netEntity != null)
                    {
                        var netProp = netEntity.GetExtender<NetworkProp>();
                        if (netProp != null && netProp.MarrowEntity != null)
                        {
                            targetGo = netProp.MarrowEntity.gameObject;
                        }
                    }
                }

                if (targetGo == null && !string.IsNullOrEmpty(data.TargetPath))
                {
                    targetGo = FindByTransformPath(data.TargetPath);
                }

                // If neither the id nor the path resolves on this client, the message is logged
                // and dropped.
                if (targetGo == null)
                {
                    MelonLogger.Warning($"[PhysicsRemover] Remote target not found: {data.TargetPath} (ID: {data.EntityId})");
                    return;
                }

                // Passing true includes inactive children in both searches.
                var rbs = targetGo.GetComponentsInChildren<Rigidbody>(true);
                var localCols = targetGo.GetComponentsInChildren<Collider>(true);
                // Colliders are re-enabled for both freeze and unfreeze, except those that
                // PhysicsManager reports as part of the player.
                foreach (var col in localCols)
                {
                    if (col != null && !PhysicsManager.IsPartOfPlayer(col)) col.enabled = true;
                }

                if (data.IsFreeze)
                {
                    // Snaps to the sender's pose before locking the bodies, so the frozen position
                    // matches the sender's.
                    targetGo.transform.position = new Vector3(data.PosX, data.PosY, data.PosZ);
                    targetGo.transform.rotation = new Quaternion(data.RotX, data.RotY, data.RotZ, data.RotW);

                    // A frozen body has zero velocity, is kinematic, has no gravity and has all
                    // constraints set. Collisions stay on, so other objects still hit it while it
                    // stays put.
                    foreach (var rb in rbs)
                    {
                        if (rb == null) continue;
                        rb.velocity = Vector3.zero;
                        rb.angularVelocity = Vector3.zero;
                        rb.isKinematic = true;
                        rb.useGravity = false;
                        rb.constraints = RigidbodyConstraints.FreezeAll;
                        rb.detectCollisions = true;
                        rb.Sleep();
                    }
                    MelonLogger.Msg("[PhysicsRemover] [FUSION SYNC] Applied remote FREEZE on '" + targetGo.name + "'");
                }
                else
                {
                    // Unfreeze does not move the object; it clears constraints and turns gravity
                    // and dynamics back on.
                    foreach (var rb in rbs)
                    {
                        if (rb == null) continue;
                        rb.isKinematic = false;
                        rb.useGravity = true;
                        rb.constraints = RigidbodyConstraints.None;
                        rb.WakeUp();
                    }
                    MelonLogger.Msg("[PhysicsRemover] [FUSION SYNC] Applied remote UNFREEZE on '" + targetGo.name + "'");
                }
            }
            catch (Exception ex)
            {
                MelonLogger.Warning("[PhysicsRemover] Error applying remote freeze: " + ex.Message);
            }
        }

        /// <summary>
        /// Builds a slash-separated path from the scene root down. For example, "Lid" under "Crate"
        /// under root "Props" gives "Props/Crate/Lid". Only names are used, so siblings that share
        /// a name resolve to whichever one the lookup finds first.
        /// </summary>
        public static string GetTransformPath(Transform transform)
        {
            if (transform == null) return string.Empty;
            string path = transform.name;
            Transform? parent = transform.parent;
            while (parent != null)
            {
                path = parent.name + "/" + path;
                parent = parent.parent;
            }
            return path;
        }

        public static GameObject? FindByTransformPath(string path)
        {
            if (string.IsNullOrEmpty(path)) return null;
            // GameObject.Find is tried first; it only returns active objects.
            var go = GameObject.Find(path);
            if (go != null) return go;

            // Manual walk: parts[0] is matched against the active scene's root objects, and
            // Transform.Find follows each later segment. For example, "Props/Crate/Lid" goes root
            // Props → Crate → Lid, and this walk can also reach inactive children.
            string[] parts = path.Split('/');
            if (parts.Length == 0) return null;

            var scene = SceneManager.GetActiveScene();
            var roots = scene.GetRootGameObjects();
            foreach (var root in roots)
            {
                if (root.name == parts[0])
                {
                    Transform current = root.transform;
                    bool found = true;
                    for (int i = 1; i < parts.Length; i++)
                    {
                        var next = current.Find(parts[i]);
                        if (next == null)
                        {
                            found = false;
                            break;
                        }
                        current = next;
                    }
                    // If the chain breaks under one root, the loop goes on to any other root with
                    // the same name.
                    if (found) return current.gameObject;
                }
            }
            return null;
        }
    }
}
