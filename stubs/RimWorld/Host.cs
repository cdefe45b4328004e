/*
 * The stand-in host: loads the mod folder in the working directory as the game does and prints
 * which game methods now carry a patch. Given <min> <max> <temperature>, it then plays a short
 * scene: a plant with that range on a map at that temperature, and two pawns in the dark.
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
            Console.WriteLine("Loaded " + XDocument.Load(Path.Combine(folder, "About/About.xml")).Root.Element("name").Value);
            var assemblies = Directory.GetFiles(Path.Combine(folder, "Assemblies"), "*.dll").Select(Assembly.LoadFrom).ToList();
            // The stand-in knows only hediff defs; each child element sets a text field.
            foreach (var node in Directory.GetFiles(Path.Combine(folder, "Defs"), "*.xml", SearchOption.AllDirectories).SelectMany(f => XDocument.Load(f).Root.Elements("HediffDef")))
            {
                var def = new HediffDef();
                foreach (var child in node.Elements()) typeof(HediffDef).GetField(child.Name.LocalName).SetValue(def, child.Value);
                DefDatabase<HediffDef>.Add(def);
            }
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
        }
    }
}
