using System;
using System.IO;
using System.Linq;
using HammerSearch;
using HarmonyLib;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace HammerSearch.Tests
{
    /// <summary>
    /// Loads the plug-in and wakes the example's game around it, with a config folder of the
    /// test's own; the plug-in's state is static, so it is emptied again afterwards.
    /// </summary>
    public abstract class World : IDisposable
    {
        private readonly string _folder = Path.Combine(Path.GetTempPath(), "hammersearch-" + Guid.NewGuid());
        private readonly TextWriter _console = Console.Out;
        protected readonly StringWriter Output = new StringWriter();

        protected string ConfigText => File.ReadAllText(Path.Combine(_folder, HammerSearchPlugin.PluginGuid + ".cfg"));

        /// <summary>Starts with the given lines already in the config file.</summary>
        protected void Start(params string[] config)
        {
            Directory.CreateDirectory(_folder);
            if (config.Length > 0) File.WriteAllLines(Path.Combine(_folder, HammerSearchPlugin.PluginGuid + ".cfg"), config);
            Console.SetOut(Output);
            Host.Load(_folder);
            Host.WakeGame();
        }

        protected static void Run(params string[] commands)
        {
            foreach (string command in commands) Host.Run(command);
        }

        protected static int PatchedMethods() =>
            Harmony.GetAllPatchedMethods().Count(m => Harmony.GetPatchInfo(m).Owners.Contains(HammerSearchPlugin.PluginGuid));

        public void Dispose()
        {
            Host.Unload();
            SearchState.SetText(string.Empty);
            Localization.instance.SetLanguage("English");
            Console.SetOut(_console);
            Directory.Delete(_folder, true);
        }
    }
}
