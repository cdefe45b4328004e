/*
 * The stand-in host: loads the mod folder in the working directory as the game does, prints the
 * patched methods and, given <min> <max> <temperature>, plays a short scene.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Xml.Linq;
using HarmonyLib;
using RimWorld;

namespace Verse
{
    public static class Host
    {
        public static void LoadMod(string folder)
        {
            Console.WriteLine("Loaded " + XDocument.Load(folder + "/About/About.xml").Root.Element("name").Value);
            var assemblies = Directory.GetFiles(folder + "/Assemblies", "*.dll").Select(Assembly.LoadFrom).ToList();
            // The stand-in knows only hediff defs, and reads only their defName.
            foreach (var def in Directory.GetFiles(folder + "/Defs", "*.xml", SearchOption.AllDirectories).SelectMany(f => XDocument.Load(f).Root.Elements("HediffDef")))
            {
                DefDatabase<HediffDef>.defs.Add(new HediffDef { defName = def.Element("defName").Value });
            }
            // Only types in this mod's own assemblies get their static constructors run, right
            // after its hediff defs are read.
            foreach (var type in assemblies.SelectMany(a => a.GetTypes()).Where(t => t.IsDefined(typeof(StaticConstructorOnStartupAttribute))))
            {
                RuntimeHelpers.RunClassConstructor(type.TypeHandle);
            }
        }

        public static void Main(string[] args)
        {
            LoadMod(Directory.GetCurrentDirectory());
            foreach (var method in Harmony.GetAllPatchedMethods())
            {
                Console.WriteLine($"Patched {method.DeclaringType.Name}.{method.Name.Replace("get_", "")} by {string.Join(", ", Harmony.GetPatchInfo(method).Owners)}");
            }
            if (args.Length == 0) return;
            var values = args.Select(float.Parse).ToArray();
            var map = new Map { temperature = values[2] };
            var props = (DefModExtension)Assembly.LoadFrom("Assemblies/DemiordGarden.dll").CreateInstance("TheDemiordGardenGrowCheck.DemiordTempProps");
            props.GetType().GetField("customTemperatureRange").SetValue(props, new FloatRange { min = values[0], max = values[1] });
            var plant = new Plant { def = new Def { modExtensions = { props } } };
            plant.SpawnAt(new IntVec3(1, 1), map);
            Console.WriteLine($"Growth rate {plant.GrowthRate}, growing season {PlantUtility.GrowthSeasonNow(plant.Position, map, false)}, empty cell {PlantUtility.GrowthSeasonNow(new IntVec3(5, 5), map, false)}");
            Console.Write($"Hit points {plant.HitPoints}");
            for (var i = 0; i < 3000; i++) Find.TickManager.DoSingleTick();
            Console.WriteLine($", after 3000 ticks {plant.HitPoints}");
            map.glowGrid.glow = 0f;
            foreach (var buffed in new[] { true, false })
            {
                var pawn = new Pawn();
                if (buffed) pawn.health.hediffSet.Add(HediffDef.Named("TwilightSight_Buff"));
                pawn.SpawnAt(new IntVec3(3, 3), map);
                var stat = 1f;
                new StatPart_Glow().TransformValue(pawn, ref stat);
                Console.WriteLine($"Pawn in the dark, buffed {buffed}: dark thought {new ThoughtWorker_Dark().CurrentStateInternal(pawn).Active}, stat {stat}");
            }
        }
    }
}
