/*
 * Checks the laser's colour and end point for each kind of target, the menu's toggles and cycles
 * and what they save, and the reset on scene change.
 */
using System.IO;
using MelonLoader;
using PhysicsRemover;
using UnityEngine;
using Xunit;

public class SettingsJobTests : HostTest
{
    private static LineRenderer Beam => GameObject.Find("PhysicsRemover_LaserRoot")!.GetComponent<LineRenderer>()!;

    [Fact]
    public void LaserIsColouredByTargetAndHidesWhenOff()
    {
        Run("key L", "frame");
        Assert.Equal(new Color(0.15f, 0.95f, 1f), Beam.startColor);
        // The beam ends on the crate's near face: centre z 5 minus half its size 1 gives 4.5.
        Assert.Equal(new Vector3(0, 1.2f, 4.5f), Beam.GetPosition(1));
        Run("key F", "frame");
        Assert.Equal(new Color(1f, 0.85f, 0.2f), Beam.startColor);
        Run("aim right 3 1.2 0 0 0 1", "frame");
        // At x 3 the ray misses the crate and meets the wall.
        Assert.Equal(new Color(0.35f, 0.7f, 1f), Beam.startColor);
        Run("aim right 0 1.2 0 0 -1 0", "frame");
        Assert.Equal(Color.red, Beam.startColor);
        Run("aim right 0 1.2 0 0 1 0", "frame");
        Assert.Equal(new Color(0.2f, 0.5f, 1f, 0.4f), Beam.startColor);
        // With nothing hit, the beam runs 35 up from the hand at y 1.2.
        Assert.Equal(36.2f, Beam.GetPosition(1).y, 3);

        Run("click Mod Enabled", "frame");
        Assert.False(Beam.enabled);
        Run("click Mod Enabled", "frame");
        Assert.True(Beam.enabled);
        Run("quit");
        Assert.Null(GameObject.Find("PhysicsRemover_LaserRoot"));
    }

    [Fact]
    public void NotificationsOffSendNothing()
    {
        Assert.DoesNotContain("Pop-up", Run("click Notifications", "key F", "key U"));
        Assert.Contains("ShowNotifications = false", File.ReadAllText(MelonPreferences.FilePath));
        // Key N turns notifications back on.
        Assert.Contains("Pop-up", Run("key N", "key F"));
    }

    [Fact]
    public void MenuCycleIsSavedAndRelabelled()
    {
        string menu = Run("click Aim From: RightHand", "click Aim From: LeftHand", "menu");
        // Two clicks step RightHand to LeftHand to HeadCrosshair.
        Assert.Contains("Aim From: HeadCrosshair", menu);
        Assert.Contains("AimSource = \"HeadCrosshair\"", File.ReadAllText(MelonPreferences.FilePath));
        Assert.Contains("Active Frozen: 1 | Total: 1", Run("aim head 0 1.2 0 0 0 1", "key F", "menu"));
    }

    [Fact]
    public void SceneChangeClearsHistoryAndHidesLaser()
    {
        Run("key L", "key F", "frame", "scene Other");
        // Changing scene clears the frozen count, the undo history and the totals, and hides the
        // beam.
        Assert.Equal(0, PhysicsManager.ActiveFrozenCount);
        Assert.False(Beam.enabled);
        Assert.Contains("Active Frozen: 0 | Total: 0", Run("menu"));
        Assert.Contains("No actions to undo!", Run("key U"));
    }
}
