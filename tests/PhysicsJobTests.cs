/*
 * Drives the game from HostTest's scene, where the right hand aims along z at the crate with the
 * lid as its child, and checks freezing, restoring, undo, unfreeze-all, radius freeze, destroy
 * mode, refusals and the loading of old preferences.
 */
using System.IO;
using MelonLoader;
using PhysicsRemover;
using UnityEngine;
using Xunit;

public class PhysicsJobTests : HostTest
{
    [Fact]
    public void LoadKeepsSavedValuesMigratesOldOnesAndSaves()
    {
        // An older preferences file: the saved distance 20 must survive, the two old option values
        // must be rewritten to Disabled and FreezeInPlace, and entries it lacks, such as
        // LaserAimingEnabled, must be written out.
        File.WriteAllText(MelonPreferences.FilePath, "[PhysicsRemover]\nMaxRaycastDistance = 20.0\nVRShootTrigger = \"RightStickClick\"\nRemoverMode = \"DisablePhysics\"\n");

        Assert.Contains("PhysicsRemover initialized successfully!", Start());
        Assert.Equal(20f, ModConfig.MaxRaycastDistance.Value);
        Assert.True(ModConfig.Enabled.Value && ModConfig.ShowNotifications.Value && ModConfig.ProtectFloorUnderPlayer.Value);
        Assert.Equal("ObjectAndChildren", ModConfig.TargetScope.Value);
        string saved = File.ReadAllText(MelonPreferences.FilePath);
        Assert.Contains("VRShootTrigger = \"Disabled\"", saved);
        Assert.Contains("RemoverMode = \"FreezeInPlace\"", saved);
        Assert.Contains("LaserAimingEnabled = false", saved);
    }

    [Fact]
    public void AimedPropFreezesWithItsChildrenAndHitAgainIsRestored()
    {
        // The lid gets velocity (0,3,0) before the freeze, so the restore must hand back that
        // saved velocity rather than the zero the freeze left.
        Run("push Lid 0 3 0", "key F");
        foreach (var rb in new[] { Body("Crate"), Body("Lid") })
        {
            Assert.True(rb.isKinematic && !rb.useGravity && rb.detectCollisions);
            Assert.Equal(RigidbodyConstraints.FreezeAll, rb.constraints);
            Assert.Equal(Vector3.zero, rb.velocity);
        }

        // Clicking the item moves the VR button off Disabled so that RightSecondary shoots;
        // hitting the frozen crate again restores it and the lid together.
        Assert.Contains("Unfrozen: Crate", Run("click VR Shoot Button: Disabled", "button RightSecondary"));
        Assert.False(Body("Lid").isKinematic || Body("Crate").isKinematic);
        Assert.Equal(new Vector3(0, 3, 0), Body("Lid").velocity);
        Assert.Equal(RigidbodyConstraints.None, Body("Lid").constraints);
    }

    [Fact]
    public void DestroyModeDeletesTheAimedObject()
    {
        // Two clicks step the mode past Freeze Solid and Ghost to Destroy.
        Run("click Mode: Freeze Solid (Collisions Active) [Default]", "click Mode: Ghost / No-Collision (Pass-Through)", "key P");
        Assert.Null(GameObject.Find("Crate"));
        Assert.NotNull(GameObject.Find("Wall"));
    }

    [Fact]
    public void UndoRestoresTheLastFreezeOnly()
    {
        Run("box Ball 3 1 5 1 1 1 rb", "key F", "aim right 3 1.2 0 0 0 1", "key F", "key U");
        Assert.False(Body("Ball").isKinematic);
        Assert.True(Body("Crate").isKinematic);
        // The menu's undo takes back the crate's freeze, leaving the next undo nothing.
        Assert.Contains("No actions to undo!", Run("click ↩️ Undo Last", "key U"));
        Assert.False(Body("Crate").isKinematic);
        // unfrozen by a second hit: nothing left to undo
        Assert.Contains("No actions to undo!", Run("key F", "key F", "key U"));
    }

    [Fact]
    public void UnfreezeAllRestoresEveryFrozenObject()
    {
        string output = Run("box Ball 3 1 5 1 1 1 rb", "key F", "aim right 3 1.2 0 0 0 1", "key F", "click 🔥 Unfreeze All in Scene");
        // Three bodies are freed but the count is 2, one per freeze: the lid went with the crate.
        Assert.True(output.Contains("Unfrozen all 2 objects"), output);
        Assert.False(Body("Ball").isKinematic || Body("Crate").isKinematic || Body("Lid").isKinematic);
        // unfrozen by a second hit or by undo: nothing left to unfreeze
        Assert.Contains("No frozen objects in current scene.", Run("key F", "key F", "key F", "key U", "click 🔥 Unfreeze All in Scene"));
    }

    [Fact]
    public void RadiusFreezeTakesWhatIsInReachOnce()
    {
        // Near stands 2 along x and Far 9; the 5m click counts only the crate, since Near is
        // already frozen and is not taken twice.
        string output = Run("box Near 2 0.5 0 1 1 1 rb", "box Far 9 0.5 0 1 1 1 rb", "click 💥 Freeze in 3m Radius", "click 💥 Freeze in 5m Radius");
        Assert.True(Body("Near").isKinematic && Body("Crate").isKinematic && Body("Lid").isKinematic);
        Assert.False(Body("Far").isKinematic);
        Assert.Contains("Frozen 1 objects within 3m", output);
        Assert.Contains("Frozen 1 objects within 5m", output);
        // in Destroy mode too, a radius freeze freezes
        Run("click Mode: Freeze Solid (Collisions Active) [Default]", "click Mode: Ghost / No-Collision (Pass-Through)", "player 9 0 0", "click 💥 Freeze in 3m Radius");
        Assert.True(Body("Far").isKinematic);
        Assert.Contains("No objects found within 3m", Run("player 100 0 100", "click 💥 Freeze in 3m Radius"));
    }

    [Fact]
    public void RefusalsAndScope()
    {
        // the floor under the feet, while protected
        Assert.Contains("Floor Protected", Run("aim right 0 1.2 0 0 -1 0", "key F"));
        Assert.Contains("'Floor' is static map geometry", Run("click Protect Floor Under Player", "key F"));
        Assert.Equal(0, PhysicsManager.TotalModifiedCount);
        // the NoCollide layer is seen through
        Run("box Glass 0 1 3 2 2 0.1");
        GameObject.Find("Glass")!.layer = LayerMask.NameToLayer("NoCollide");
        // The glass on NoCollide stands between hand and crate; the second press unfreezes the
        // crate again for the scope check below.
        Assert.Contains("Frozen: Crate", Run("aim right 0 1.2 0 0 0 1", "key F", "key F"));
        // nothing in reach, or only the player's own body
        Assert.Contains("No target object in sight!", Run("aim right 0 1.2 0 0 1 0", "key F"));
        // A hit on a child of RigManager gives no target, even with the crate behind it.
        Assert.Contains("No target object in sight!", Run("box Body 0 1.2 0.5 0.3 0.3 0.3 under RigManager", "aim right 0 1.2 0 0 0 1", "key F"));
        // a VR button that was not chosen does nothing
        Assert.DoesNotContain("Pop-up", Run("aim right 0 1.6 3 0 0 1", "button RightSecondary"));
        // single scope: only the Rigidbody that was hit
        Run("click Scope: Object & Children (Whole Structure)", "key F");
        Assert.True(Body("Lid").isKinematic);
        Assert.False(Body("Crate").isKinematic);
    }
}
