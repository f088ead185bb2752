/*
 * Drives the loaded plug-in through its keys and checks both the scene and the console log: F7
 * toggles a cigarette with smoke on the local character, F8 moves a shown cigarette to the mouth
 * and back, F9 reports how Hand_R was found, and with no local character the keys only warn.
 */
using UnityEngine;
using Xunit;

namespace SmokingMod.Tests;

public sealed class LocalCigaretteTests : HostTest
{
    /// <summary>
    /// xUnit makes a new instance for each test, so every test starts from a fresh load.
    /// </summary>
    public LocalCigaretteTests() => Host.Load();

    [Fact]
    public void F7ShowsTheCigaretteWithSmokeAtTheLitTipOnTheFirstPressAndHidesItOnTheSecond()
    {
        Host.Run("F7");
        GameObject cigarette = Host.LocalCigarette!;
        Assert.NotNull(cigarette);
        // The smoke is held before the second press, so once the cigarette is gone, its isPlaying,
        // which destruction in the stub leaves alone, shows that the plug-in stopped it.
        ParticleSystem smoke = cigarette.transform.GetComponentsInChildren<ParticleSystem>(true)[0];
        Assert.True(smoke.isPlaying);
        Assert.Equal(1f, smoke.transform.localPosition.y);
        Assert.Contains("Smoke: playing at the lit tip, rate=14.0/s.", Log);

        Host.Run("F7");
        Assert.Null(Host.LocalCigarette);
        Assert.False(smoke.isPlaying);
        Assert.Contains("Smoke: stopped and cleared.", Log);
    }

    [Fact]
    public void F8MovesTheShownCigaretteToTheMouthAndBack()
    {
        Host.Run("F8");
        Assert.Contains("F8: Cigarette is hidden; smoking unavailable.", Log);
        Host.Run("F7");
        // The hand position is kept so that the second F8 can be checked to bring the cigarette
        // back to within 1e-4.
        Vector3 atHand = Host.LocalCigarette!.transform.position;

        Host.Run("F8");
        Assert.Contains("F8: Cigarette reached the mouth.", Log);
        Assert.True(Distance(Host.LocalCigarette.transform.position, Example.Host.Mouth(Host.LocalCharacter)) < 0.1f);
        Host.Run("F8");
        Assert.Contains("F8: Cigarette back in the hand.", Log);
        Assert.True(Distance(Host.LocalCigarette.transform.position, atHand) < 1e-4f);
    }

    [Fact]
    public void F9LogsHandRFromTheBonesElseFromTheHierarchy()
    {
        Transform hand = Host.LocalCharacter.transform.Find("Torso/Arm_R/Elbow_R/Hand_R")!;
        Host.Run("F9");
        Assert.Contains("F9: Hand_R via SkinnedMeshRenderer.bones | path=Local/Torso/Arm_R/Elbow_R/Hand_R | world position=" + hand.position.ToString("F4"), Log);

        // With no bones left, the plug-in has to fall back to searching the transform hierarchy,
        // which the second log line shows.
        Host.LocalCharacter.GetComponent<SkinnedMeshRenderer>()!.bones = [];
        Host.Run("F9");
        Assert.Contains("F9: Hand_R via Transform hierarchy | path=Local/Torso/Arm_R/Elbow_R/Hand_R", Log);
    }

    [Fact]
    public void WithNoLocalCharacterTheKeysWarnAndShowNothing()
    {
        // With the character cleared before any key, each key warns and no cigarette is made.
        Character.localCharacter = null;
        Host.Run("F7");
        Host.Run("F9");
        Assert.Contains("[Warning:SmokingMod] F7: Local character is unavailable.", Log);
        Assert.Contains("[Warning:SmokingMod] F9: Local character is unavailable.", Log);
        Assert.Null(Host.LocalCigarette);
    }
}
