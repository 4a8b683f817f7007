/*
 * Checks that a freeze made while a server runs goes out as one relay line, and that handing that
 * line back in another scene freezes the matching object and moves it to the sender's position.
 */
using System.Linq;
using UnityEngine;
using Xunit;

public class FusionJobTests : HostTest
{
    // Freezes the crate with a server running and returns the relayed line.
    private string RelayFreeze(string netprop)
    {
        string relayed = Run(netprop, "server on", "key F", "server off").Split('\n').Single(l => l.StartsWith("[LabFusion relay]"));
        // With the server off, freezes relay nothing.
        Assert.DoesNotContain("[LabFusion relay]", Run("key F", "key F"));
        return relayed;
    }

    [Fact]
    public void RelayedFreezeFreezesTheSameEntityInAnotherScene()
    {
        string relayed = RelayFreeze("netprop Crate 7");
        Run("scene Other", "box Copy 3 3 3 1 1 1 rb", "netprop Copy 7", "receive " + relayed);
        Assert.True(Body("Copy").isKinematic);
        Assert.Equal(new Vector3(0, 1, 5), GameObject.Find("Copy")!.transform.position);
    }

    [Fact]
    public void RelayedFreezeFallsBackToThePathAndLogsAMissingTarget()
    {
        // With no netprop set up, the message has to find its target by path, here the name Crate.
        string relayed = RelayFreeze("frame");
        Run("scene Other", "box Crate 3 3 3 1 1 1 rb", "receive " + relayed);
        Assert.True(Body("Crate").isKinematic);
        Assert.Equal(new Vector3(0, 1, 5), GameObject.Find("Crate")!.transform.position);
        Assert.Contains("Remote target not found: Crate", Run("scene Empty", "receive " + relayed));
    }
}
