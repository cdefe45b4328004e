/*
 * Gives plants whose def carries a DemiordTempProps extension their own temperature range. A
 * startup static constructor installs three Harmony patches. The growth-rate and growing-season
 * checks are answered from that range, and a tick postfix slowly rots plants that are outside it.
 * The postfix keeps, for each out-of-range plant, the tick at which it next takes damage, and
 * drops that entry once the plant is back in range or gone. Plants without the extension, or with
 * a default range, fall through to the game's own logic.
 */
using HarmonyLib;
using RimWorld;
using Verse;
using System.Collections.Generic;

namespace TheDemiordGardenGrowCheck
{

    public class DemiordTempProps : DefModExtension
    {
        /// <summary>
        /// A value equal to default, with min and max both 0, is treated as unset by every patch
        /// below.
        /// </summary>
        public FloatRange customTemperatureRange;
    }
    [StaticConstructorOnStartup]
    public static class Patch_DemiordGarden
    {

        /// <summary>
        /// Keyed by thingIDNumber, with the game tick at which that plant's next rot damage falls
        /// due; only Tick_Postfix reads or writes it.
        /// </summary>
        private static Dictionary<int, int> nextDamageTick = new Dictionary<int, int>();
        static Patch_DemiordGarden()
        {
            var harmony = new Harmony("PeltaRex.DemiordGarden");

            harmony.Patch(
                original: AccessTools.PropertyGetter(typeof(Plant), "GrowthRate"),
                prefix: new HarmonyMethod(typeof(Patch_DemiordGarden), nameof(GrowthRate_Prefix))
            );

            harmony.Patch(
                original: AccessTools.Method(typeof(PlantUtility), "GrowthSeasonNow"),
                prefix: new HarmonyMethod(typeof(Patch_DemiordGarden), nameof(GrowthSeasonNow_Prefix))
            );

            harmony.Patch(
                original: AccessTools.Method(typeof(Plant), "Tick"),
                postfix: new HarmonyMethod(typeof(Patch_DemiordGarden), nameof(Tick_Postfix))
            );
        }

        public static bool GrowthRate_Prefix(Plant __instance, ref float __result)
        {
            var extension = __instance?.def?.GetModExtension<DemiordTempProps>();
            if (extension == null || extension.customTemperatureRange == default) return true;
            float ambientTemp = __instance.AmbientTemperature;
            // Bounds are inclusive, so a plant at exactly min or max still grows.
            if (__instance.Blighted || ambientTemp < extension.customTemperatureRange.min || ambientTemp > extension.customTemperatureRange.max)
            {
                __result = 0f;
                return false;
            }
            // In range, the rate is built from fertility, light and haze only, with no temperature
            // term. For example, a fertility factor of 1.0 and a light factor of 0.8 under haze
            // give 1.0 × 0.8 × 0.5 = 0.4.
            float fertilityFactor = PlantUtility.GrowthRateFactorFor_Fertility(__instance.def, __instance.Map.fertilityGrid.FertilityAt(__instance.Position));
            float lightFactor = PlantUtility.GrowthRateFactorFor_Light(__instance.def, __instance.Map.glowGrid.GroundGlowAt(__instance.Position, false, false));
            float hazeFactor = NoxiousHazeUtility.IsExposedToNoxiousHaze(__instance) ? 0.5f : 1.0f;

            __result = fertilityFactor * lightFactor * hazeFactor;
            return false;
        }

        public static bool GrowthSeasonNow_Prefix(IntVec3 c, Map map, bool forSowing, ref bool __result)
        {
            Plant plant = c.GetPlant(map);
            // Only a plant already standing on the cell is checked; for an empty cell the original
            // method decides.
            if (plant == null) return true;

            var extension = plant.def.GetModExtension<DemiordTempProps>();
            if (extension == null || extension.customTemperatureRange == default) return true;

            if (!GenTemperature.TryGetTemperatureForCell(c, map, out float temperature))
            {
                // If the cell's temperature can't be read, the original method decides.
                return true;
            }
            // Uses the same inclusive range as GrowthRate_Prefix; forSowing is not consulted.
            if (temperature >= extension.customTemperatureRange.min && temperature <= extension.customTemperatureRange.max)
            {
                __result = true;
                return false;
            }
            else
            {
                __result = false;
                return false;
            }
        }
        public static void Tick_Postfix(Plant __instance)
        {

            var props = __instance.def?.GetModExtension<DemiordTempProps>();
            if (props == null || props.customTemperatureRange == default) return;

            if (__instance.Destroyed || !__instance.Spawned)
            {
                // Dropping the entry here stops the dictionary from keeping IDs of plants that are
                // no longer on a map.
                nextDamageTick.Remove(__instance.thingIDNumber);
                return;
            }


            float temp = __instance.AmbientTemperature;
            bool isTooCold = temp < props.customTemperatureRange.min;
            bool isTooHot = temp > props.customTemperatureRange.max;

            if (!isTooCold && !isTooHot)
            {
                // Clearing the timer means the next time the plant leaves its range, it starts
                // again with a fresh delay before any damage.
                nextDamageTick.Remove(__instance.thingIDNumber);
                return;
            }


            int currentTick = Find.TickManager.TicksGame;
            int plantId = __instance.thingIDNumber;


            if (!nextDamageTick.TryGetValue(plantId, out int damageThreshold))
            {

                // The first out-of-range tick only schedules damage and deals none yet. At tick
                // 1000 the first hit falls due between 1060 and 1181.
                nextDamageTick[plantId] = currentTick + Rand.Range(60, 181);
            }
            else if (currentTick >= damageThreshold)
            {

                // One point of Rotting damage per due tick, repeated at random intervals until the
                // plant dies or the temperature returns to range.
                __instance.TakeDamage(new DamageInfo(
                    DamageDefOf.Rotting,
                    1f,
                    0f,
                    -1f,
                    null, null, null,
                    DamageInfo.SourceCategory.ThingOrUnknown,
                    null
                ));


                // TakeDamage can destroy the plant, so its entry is removed instead of
                // rescheduled.
                if (!__instance.Destroyed)
                    nextDamageTick[plantId] = currentTick + Rand.Range(60, 181);
                else
                    nextDamageTick.Remove(plantId);
            }


        }
    }
}
