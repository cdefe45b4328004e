/*
 * Tests of the mod's jobs, with the mod loaded by the game stand-in's host.
 */
using System;
using System.Linq;
using HarmonyLib;
using RimWorld;
using TheDemiordGardenGrowCheck;
using TwilightSight;
using Verse;
using Xunit;

public class ModTests
{
    /// <summary>
    /// The mod is loaded once for the class, from four folders above the test output, so its
    /// patches and hediff defs serve every test.
    /// </summary>
    static ModTests() => Host.LoadMod(AppDomain.CurrentDomain.BaseDirectory + "/../../../..");

    /// <summary>
    /// xUnit builds a new instance per test and the Map constructor makes each new map current, so
    /// every test ticks its own map starting at -10 degrees.
    /// </summary>
    private readonly Map map = new Map { temperature = -10f };
    private readonly HediffDef buff = HediffDef.Named("TwilightSight_Buff");

    private void Ticks(int count)
    {
        for (var i = 0; i < count; i++) Find.TickManager.DoSingleTick();
    }

    private Plant PlantAt(int x, float? min, float max)
    {
        var plant = new Plant { def = new Def() };
        // A null min gives the plant no temperature extension at all.
        if (min != null) plant.def.modExtensions.Add(new DemiordTempProps { customTemperatureRange = new FloatRange { min = min.Value, max = max } });
        plant.SpawnAt(new IntVec3(x, x), map);
        return plant;
    }

    private Pawn PawnWith(HediffDef hediff)
    {
        var pawn = new Pawn();
        pawn.health.hediffSet.Add(hediff);
        pawn.SpawnAt(new IntVec3(3, 3), map);
        return pawn;
    }

    [Fact]
    public void StartupInstallsTheThreeGardenPatches()
    {
        Assert.Equal(3, Harmony.GetAllPatchedMethods().Count(m => Harmony.GetPatchInfo(m).Owners.Contains("PeltaRex.DemiordGarden")));
    }

    [Theory]
    [InlineData(-20f, 20f, -20f, 0.2f)]
    [InlineData(-20f, 20f, 20f, 0.2f)]
    [InlineData(-20f, 20f, -21f, 0f)]
    [InlineData(-20f, 20f, 21f, 0f)]
    [InlineData(null, 0f, -10f, 0f)]
    [InlineData(0f, 0f, -10f, 0f)]
    [InlineData(-20f, 20f, -10f, 0f, true)]
    public void GrowthRateComesFromTheRangeFertilityLightAndHaze(float? min, float max, float temperature, float expected, bool blighted = false)
    {
        // Fertility 0.8 times glow 0.5 gives 0.4, so the expected 0.2 means the haze halves it;
        // -20 and 20 count as inside the range, -21 and 21 outside, and a blighted plant gets 0.
        map.temperature = temperature;
        map.noxiousHaze = true;
        map.fertilityGrid.fertility = 0.8f;
        map.glowGrid.glow = 0.5f;
        var plant = PlantAt(1, min, max);
        plant.Blighted = blighted;
        Assert.Equal(expected, plant.GrowthRate, 4);
    }

    [Theory]
    [InlineData(-20f, 20f, 1, 1, -10f, true)]
    [InlineData(-20f, 20f, 1, 1, 40f, false)]
    [InlineData(-20f, 20f, 1, 2, -10f, false)]
    [InlineData(0f, 0f, 1, 1, -10f, false)]
    [InlineData(-20f, 20f, -1, -1, -10f, false)]
    public void GrowingSeasonComesFromThePlantOnTheCell(float min, float max, int plantX, int cellX, float temperature, bool expected)
    {
        map.temperature = temperature;
        PlantAt(plantX, min, max);
        Assert.Equal(expected, PlantUtility.GrowthSeasonNow(new IntVec3(cellX, cellX), map, false));
    }

    [Fact]
    public void OutOfRangePlantRotsAPointEvery60To180TicksUntilBackInRangeOrGone()
    {
        // A 30 to 40 range leaves the plant out of range at -10, and the loop stops at the first
        // lost hit point or after 200 ticks.
        var plant = PlantAt(1, 30f, 40f);
        var ticks = 0;
        for (; plant.HitPoints == 100 && ticks < 200; ticks++) Ticks(1);
        // The first tick only schedules, so the hit lands on tick 61 to 181.
        Assert.InRange(ticks, 61, 181);
        // Since hits come at most 180 ticks apart, 180 more ticks must cost at least one more
        // point.
        Ticks(180);
        Assert.True(plant.HitPoints < 99);
        var hitPoints = plant.HitPoints;
        // A stretch in range followed by one cold tick must not strike at once, and neither may a
        // direct Tick on the despawned plant nor its return to the map.
        map.temperature = 35f;
        Ticks(180);
        map.temperature = -10f;
        Ticks(1);
        Assert.Equal(hitPoints, plant.HitPoints);
        plant.DeSpawn();
        plant.Tick();
        Ticks(180);
        plant.SpawnAt(new IntVec3(1, 1), map);
        Ticks(1);
        Assert.Equal(hitPoints, plant.HitPoints);
    }

    [Fact]
    public void TwilightSightTakesAwayTheDarkThought()
    {
        var worker = new ThoughtWorker_Dark();
        map.glowGrid.glow = 0f;
        Assert.False(worker.CurrentStateInternal(PawnWith(buff)).Active);
        Assert.True(worker.CurrentStateInternal(PawnWith(null)).Active);
        map.glowGrid.glow = 1f;
        Assert.False(worker.CurrentStateInternal(PawnWith(buff)).Active);
    }

    [Fact]
    public void GlowStatPartIsInactiveOnlyForBuffedPawns()
    {
        var statPart = new StatPart_Glow();
        Assert.False(statPart.ActiveFor(PawnWith(buff)));
        Assert.True(statPart.ActiveFor(PawnWith(null)));
        // A plant is no pawn, so the stat part stays active for it.
        Assert.True(statPart.ActiveFor(PlantAt(1, null, 0f)));
    }

    [Fact]
    public void NoPawnOrHealthTrackerMeansNoTwilightSight()
    {
        Assert.False(TwilightSightUtility.HasTwilightSight(null));
        Assert.False(TwilightSightUtility.HasTwilightSight(new Pawn { health = null }));
    }
}
