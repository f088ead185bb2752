/*
 * Checks that the first load writes a config file with every setting, its default and its
 * description. It then checks that a later start reads hand edits, clamps an out-of-range rate,
 * falls back on an invalid color and writes the corrected value back.
 */
using System.IO;
using UnityEngine;
using Xunit;

namespace SmokingMod.Tests;

public sealed class SettingsTests : HostTest
{
    [Fact]
    public void LoadWritesEverySettingAndTheNextStartReadsEditsClamped()
    {
        Host.Load();
        string path = Path.Combine(Folder, "MelvoVia.SmokingMod.cfg");
        string text = File.ReadAllText(path);
        Assert.Contains("[Smoking]\n\n## Offset along Head local X.\nMouthOffsetX = 0\n", text);
        foreach (string line in new[] { "MouthOffsetY = 0", "MouthOffsetZ = 0", "TravelSeconds = 0.45", "[Smoke]", "Color = #F5F5F580", "StartSize = 0.035", "Lifetime = 2.2", "RiseSpeed = 0.2" })
            Assert.Contains(line + "\n", text);
        Assert.Contains("## Particles per second (0 disables emission).\nRate = 14\n", text);
        Host.Unload();

        File.WriteAllText(path, text.Replace("Rate = 14", "Rate = 100").Replace("Color = #F5F5F580", "Color = smoky"));
        // A new host on the same folder stands for the next game start, so it must read the edited
        // file.
        Host = new Example.Host(Folder);
        Host.Load();
        Host.Run("F7");
        Assert.Contains("Smoke: playing at the lit tip, rate=60.0/s.", Log);
        Assert.Contains("Smoke: invalid color; using #F5F5F580.", Log);
        ParticleSystem smoke = Host.LocalCigarette!.transform.GetComponentsInChildren<ParticleSystem>(true)[0];
        // The fallback color's alpha byte 0x80 is 128, so the particle alpha is 128/255.
        Assert.Equal(128 / 255f, smoke.main.startColor.a);
        Assert.Contains("Rate = 60\n", File.ReadAllText(path));
    }
}
