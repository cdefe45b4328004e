/*
 * Tests of the mod's jobs, with the mod loaded from the repo root by the game stand-in's host.
 */
using System;
using System.IO;
using System.Linq;
using HarmonyLib;
using Xunit;

public class ModTests
{
    static ModTests() => Verse.Host.LoadMod(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "../../../.."));

    [Fact]
    public void StartupInstallsTheThreeGardenPatches()
    {
        Assert.Equal(3, Harmony.GetAllPatchedMethods().Count(m => Harmony.GetPatchInfo(m).Owners.Contains("PeltaRex.DemiordGarden")));
    }
}
