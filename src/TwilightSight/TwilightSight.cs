/*
 * Lets pawns carrying the TwilightSight_Buff hediff ignore darkness. A postfix clears the dark
 * thought after the game works it out. A prefix makes the glow stat part report itself inactive
 * for those pawns. A startup class applies both patches.
 */
using RimWorld;
using Verse;
using HarmonyLib;

namespace TwilightSight
{

    [StaticConstructorOnStartup]
    public static class TwilightSightStartup
    {
        static TwilightSightStartup()
        {
            new Harmony("PeltaRex.TwilightSight").PatchAll();
        }
    }

    public static class TwilightSightUtility
    {
        public static bool HasTwilightSight(Pawn pawn)
        {
            // A null pawn, or one without a health tracker or hediff set, counts as not having the
            // buff, so callers need no null checks.
            if (pawn?.health?.hediffSet == null) return false;
            return pawn.health.hediffSet.HasHediff(HediffDef.Named("TwilightSight_Buff"));
        }
    }


    [HarmonyPatch(typeof(ThoughtWorker_Dark), "CurrentStateInternal")]
    public static class Patch_ThoughtWorker_Dark
    {
        static void Postfix(Pawn p, ref ThoughtState __result)
        {
            // Only a thought that is already active is replaced, so other results pass through
            // unchanged.
            if (__result.Active && TwilightSightUtility.HasTwilightSight(p))
            {
                __result = ThoughtState.Inactive;
            }
        }
    }


    [HarmonyPatch(typeof(StatPart_Glow), "ActiveFor")]
    public static class Patch_StatPart_Glow_ActiveFor
    {
        static bool Prefix(Thing t, ref bool __result)
        {
            if (t is Pawn pawn && TwilightSightUtility.HasTwilightSight(pawn))
            {
                __result = false;
                // Returning false skips the original ActiveFor, so the forced false stands and no
                // glow modifier applies.
                return false;
            }
            return true;
        }
    }
}
