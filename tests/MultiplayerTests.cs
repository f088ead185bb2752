/*
 * Drives the example host through peer commands, key presses and room changes to check that each
 * player's state goes out as a custom property and that remote cigarettes appear, move and are
 * destroyed in step with it. Every test starts from a freshly loaded host.
 */
using ExitGames.Client.Photon;
using Photon.Pun;
using Photon.Realtime;
using SmokingMod.Example;
using UnityEngine;
using Xunit;

namespace SmokingMod.Tests;

public sealed class MultiplayerTests : HostTest
{
    public MultiplayerTests() => Host.Load();

    /// <summary>
    /// Expected published value for the local player: its view ID shifted left one bit, leaving bit
    /// 0 for the flag F8 sets; a view ID of 1001 gives 2002, and 2003 after F8.
    /// </summary>
    private int LocalState => Host.LocalCharacter.photonView!.ViewID << 1;

    [Fact]
    public void EachPlayersStateGoesOutAndTheOthersCigarettesFollowIt()
    {
        Host.Run("peer hand");
        Vector3 otherAtHand = Host.OtherCigarette!.transform.position;
        // Nothing is published before a key is pressed, even though the peer already shows a
        // cigarette.
        Assert.Equal(0, Host.PublishedState);
        Host.Run("F7");
        Assert.Equal(LocalState, Host.PublishedState);
        Host.Run("F8");
        Assert.Equal(LocalState | 1, Host.PublishedState);

        Host.Run("peer mouth");
        Assert.True(Distance(Host.OtherCigarette.transform.position, Host.Mouth(Host.OtherCharacter)) < 0.1f);
        Host.Run("peer hand");
        // Going back to the hand must restore the earlier position almost exactly, not just
        // somewhere nearby.
        Assert.True(Distance(Host.OtherCigarette.transform.position, otherAtHand) < 1e-4f);
        Host.Run("peer off");
        Assert.Null(Host.OtherCigarette);
    }

    [Fact]
    public void InactiveOrLeavingPlayersAndAnotherActorsViewShowNothing()
    {
        Host.Run("peer hand");
        Host.OtherPlayer.IsInactive = true;
        // RunSecond advances the host so it notices that the peer went inactive.
        Host.RunSecond();
        Assert.Null(Host.OtherCigarette);

        Host.OtherPlayer.IsInactive = false;
        Host.Run("peer hand");
        Assert.NotNull(Host.OtherCigarette);
        PhotonNetwork.CurrentRoom!.Players.Remove(Host.OtherPlayer);
        Host.RunSecond();
        Assert.Null(Host.OtherCigarette);

        PhotonNetwork.CurrentRoom.Players.Add(Host.OtherPlayer);
        // The other actor publishes a state naming the local character's view; since that view
        // belongs to a different actor, no cigarette may be drawn from it.
        Host.OtherPlayer.SetCustomProperties(new Hashtable { [Host.StateKey] = LocalState });
        Host.RunSecond();
        Assert.Null(Host.LocalCigarette);
    }

    [Fact]
    public void LeavingTheRoomDropsRemoteCigarettesAndTheNextRoomGetsTheStateAgain()
    {
        Host.Run("peer hand");
        Host.Run("F7");
        PhotonNetwork.CurrentRoom = null;
        Host.RunSecond();
        Assert.Null(Host.OtherCigarette);

        // Clearing the local properties makes the later assertion prove the state was published
        // again for the new room rather than left over.
        Host.LocalPlayer.CustomProperties.Clear();
        PhotonNetwork.CurrentRoom = new Room(Host.LocalPlayer, Host.OtherPlayer);
        Host.RunSecond();
        Assert.Equal(LocalState, Host.PublishedState);
        Assert.NotNull(Host.OtherCigarette);
    }

    [Fact]
    public void UnloadPublishesZeroAndDestroysEveryCigarette()
    {
        Host.Run("peer hand");
        Host.Run("F7");
        GameObject local = Host.LocalCigarette!;
        GameObject other = Host.OtherCigarette!;
        Host.Unload();
        Assert.Equal(0, Host.PublishedState);
        // Unity's overloaded equality reports destroyed objects as null, so this checks that both
        // were destroyed.
        Assert.True(local == null && other == null);
    }
}
