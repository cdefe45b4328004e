/*
 * A plain stand-in of the game: only what the mod calls, with simple rules of its own.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using RimWorld;
using Verse;

namespace Verse
{
    public class DefModExtension
    {
    }

    public class Def
    {
        public string defName;
        public List<DefModExtension> modExtensions = new List<DefModExtension>();

        public T GetModExtension<T>() where T : DefModExtension => modExtensions.OfType<T>().FirstOrDefault();
    }

    public class HediffDef : Def
    {
        /// <summary>
        /// An unknown defName throws here, since First finds no match, where the game's lookup logs
        /// an error and returns null.
        /// </summary>
        public static HediffDef Named(string defName) => DefDatabase<HediffDef>.defs.First(d => d.defName == defName);
    }

    public static class DefDatabase<T>
    {
        public static List<T> defs = new List<T>();
    }

    public class StaticConstructorOnStartupAttribute : Attribute
    {
    }

    public struct FloatRange
    {
        public float min, max;

        public static bool operator ==(FloatRange a, FloatRange b) => a.min == b.min && a.max == b.max;
        public static bool operator !=(FloatRange a, FloatRange b) => !(a == b);
    }

    public struct IntVec3
    {
        public int x, z;

        public IntVec3(int x, int z) => (this.x, this.z) = (x, z);
    }

    public static class GridsUtility
    {
        public static Plant GetPlant(this IntVec3 c, Map map) => map.things.OfType<Plant>().FirstOrDefault(p => p.Position.Equals(c));
    }

    public class FertilityGrid
    {
        /// <summary>
        /// Every cell shares one fertility value here, and the glow grid below does the same, where
        /// the game keeps a value per cell.
        /// </summary>
        public float fertility = 1f;

        public float FertilityAt(IntVec3 c) => fertility;
    }

    public class GlowGrid
    {
        public float glow = 1f;

        public float GroundGlowAt(IntVec3 c, bool ignoreCavePlants, bool ignoreSky) => glow;
    }

    public class Map
    {
        public float temperature = 21f;
        public bool noxiousHaze;
        public FertilityGrid fertilityGrid = new FertilityGrid();
        public GlowGrid glowGrid = new GlowGrid();
        public List<Thing> things = new List<Thing>();

        /// <summary>
        /// Building a map makes it the current one, which the game does not do, so the last map
        /// built is the one TickManager ticks.
        /// </summary>
        public Map() => Find.CurrentMap = this;
    }

    public class Thing
    {
        private static int nextID;
        public Def def;
        public int thingIDNumber = nextID++;
        public int HitPoints = 100;
        public IntVec3 Position;
        public Map Map;

        public bool Spawned => Map != null;
        public bool Destroyed => HitPoints <= 0;
        public float AmbientTemperature => Spawned ? Map.temperature : 21f;

        public void SpawnAt(IntVec3 c, Map map)
        {
            Position = c;
            Map = map;
            map.things.Add(this);
        }

        public void DeSpawn()
        {
            Map.things.Remove(this);
            Map = null;
        }

        public virtual void Tick()
        {
        }

        public void TakeDamage(DamageInfo dinfo)
        {
            HitPoints -= (int)dinfo.Amount;
            if (Destroyed) DeSpawn();
        }
    }

    public struct DamageInfo
    {
        public enum SourceCategory
        {
            ThingOrUnknown
        }

        public float Amount;

        public DamageInfo(Def def, float amount, float armorPenetration, float angle, Thing instigator, object hitPart, Def weapon, SourceCategory category, Thing intendedTarget) => Amount = amount;
    }

    /// <summary>
    /// The set holds defs rather than hediff objects as in the game, so adding a def alone gives
    /// the pawn that hediff.
    /// </summary>
    public class HediffSet : List<HediffDef>
    {
        public bool HasHediff(HediffDef def) => Contains(def);
    }

    public class Pawn_HealthTracker
    {
        public HediffSet hediffSet = new HediffSet();
    }

    public class Pawn : Thing
    {
        public Pawn_HealthTracker health = new Pawn_HealthTracker();
    }

    public class TickManager
    {
        public int TicksGame;

        /// <summary>
        /// Every spawned thing on the current map ticks on every tick, with no rare or long tick
        /// groups as in the game.
        /// </summary>
        public void DoSingleTick()
        {
            TicksGame++;
            foreach (var thing in Find.CurrentMap.things.ToList())
            {
                if (thing.Spawned) thing.Tick();
            }
        }
    }

    public static class Find
    {
        public static Map CurrentMap;
        public static TickManager TickManager = new TickManager();
    }

    public static class Rand
    {
        private static Random random = new Random();

        public static int Range(int min, int max) => random.Next(min, max);
    }

    public static class GenTemperature
    {
        public static bool TryGetTemperatureForCell(IntVec3 c, Map map, out float temperature)
        {
            temperature = map.temperature;
            // The map is 10 by 10 cells.
            return c.x >= 0 && c.z >= 0 && c.x < 10 && c.z < 10;
        }
    }
}

namespace RimWorld
{
    public class Plant : Thing
    {
        public float Growth;
        public bool Blighted;

        public float GrowthRate
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get => !Blighted && PlantUtility.GrowthSeasonNow(Position, Map, false) ? Map.fertilityGrid.FertilityAt(Position) * Map.glowGrid.GroundGlowAt(Position, false, false) : 0f;
        }

        public override void Tick() => Growth = Math.Min(1f, Growth + GrowthRate / 60000f);
    }

    public static class PlantUtility
    {
        // The game's own season: 0 to 58 degrees.
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static bool GrowthSeasonNow(IntVec3 c, Map map, bool forSowing) =>
            GenTemperature.TryGetTemperatureForCell(c, map, out var temperature) && temperature >= 0f && temperature <= 58f;

        public static float GrowthRateFactorFor_Fertility(Def plantDef, float fertilityAtCell) => fertilityAtCell;

        public static float GrowthRateFactorFor_Light(Def plantDef, float glow) => glow;
    }

    public static class NoxiousHazeUtility
    {
        public static bool IsExposedToNoxiousHaze(Thing thing) => thing.Map.noxiousHaze;
    }

    public static class DamageDefOf
    {
        public static Def Rotting = new Def { defName = "Rotting" };
    }

    public struct ThoughtState
    {
        public bool Active;

        public static ThoughtState Inactive => default;
    }

    public class ThoughtWorker_Dark
    {
        [MethodImpl(MethodImplOptions.NoInlining)]
        public ThoughtState CurrentStateInternal(Pawn p) =>
            new ThoughtState { Active = p.Map.glowGrid.GroundGlowAt(p.Position, false, false) < 0.3f };
    }

    public class StatPart_Glow
    {
        public void TransformValue(Thing t, ref float val)
        {
            if (ActiveFor(t)) val *= 0.8f + 0.2f * t.Map.glowGrid.GroundGlowAt(t.Position, false, false);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public bool ActiveFor(Thing t) => t.Spawned;
    }
}
