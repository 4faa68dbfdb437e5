// Stand-in for MelonLoader: the mod base class, its logger, coroutines, the MelonInfo attribute and the loader.
using System;
using System.Collections;
using System.Reflection;

namespace MelonLoader
{
    [AttributeUsage(AttributeTargets.Assembly)]
    public class MelonInfoAttribute : Attribute
    {
        /// <summary>
        /// The version and author are dropped here, whereas MelonLoader's attribute keeps them as
        /// Version and Author.
        /// </summary>
        public MelonInfoAttribute(Type type, string name, string version, string author)
        {
            SystemType = type;
            Name = name;
        }

        public Type SystemType { get; }
        public string Name { get; }
    }

    public static class MelonLogger
    {
        public class Instance
        {
            private readonly string name;

            internal Instance(string name) => this.name = name;

            public void Msg(string txt) => Console.WriteLine($"[{name}] {txt}");

            public void Msg(string txt, params object[] args) => Msg(string.Format(txt, args));
        }
    }

    public abstract class MelonMod
    {
        public MelonLogger.Instance LoggerInstance { get; private set; }

        public virtual void OnInitializeMelon() { }

        // Loads a mod's assembly from its file as MelonLoader loads Mods/*.dll.
        public static MelonMod Load(string path)
        {
            Assembly assembly = Assembly.LoadFrom(path);
            MelonInfoAttribute info = assembly.GetCustomAttribute<MelonInfoAttribute>();
            MelonMod mod = (MelonMod)Activator.CreateInstance(info.SystemType);
            mod.LoggerInstance = new MelonLogger.Instance(info.Name);
            new HarmonyLib.Harmony(info.Name).PatchAll(assembly);
            mod.OnInitializeMelon();
            return mod;
        }
    }

    public static class MelonCoroutines
    {
        public static object Start(IEnumerator routine)
        {
            UnityEngine.Coroutines.Start(routine);
            return routine;
        }
    }
}
