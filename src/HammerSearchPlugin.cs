using BepInEx;
using BepInEx.Logging;
using HarmonyLib;

namespace HammerSearch
{
    /// <summary>
    /// Lets you type a few letters and have the build menu show only the pieces that match,
    /// in whichever categories they happen to live in.
    /// </summary>
    [BepInPlugin(PluginGuid, PluginName, PluginVersion)]
    [BepInProcess("valheim.exe")]
    public sealed class HammerSearchPlugin : BaseUnityPlugin
    {
        public const string PluginGuid = "com.rensator.hammersearch";
        public const string PluginName = "HammerSearch";
        public const string PluginVersion = "1.0.0";

        private Harmony _harmony;

        internal static ManualLogSource Log { get; private set; }

        private void Awake()
        {
            Log = Logger;
            SearchConfig.Bind(Config);

            // When disabled nothing is patched, so the field, the filter and the console command
            // never appear.
            if (!SearchConfig.Enabled.Value)
            {
                Log.LogWarning("HammerSearch is disabled in configuration; no patches applied.");
                return;
            }

            // The Harmony id is the plugin GUID, so UnpatchAll(PluginGuid) removes only this mod's patches.
            _harmony = new Harmony(PluginGuid);
            _harmony.PatchAll(typeof(HammerSearchPlugin).Assembly);
            Log.LogInfo($"{PluginName} {PluginVersion} loaded.");
        }

        /// <summary>
        /// _harmony stays null when the mod is disabled, hence the null-conditional.
        /// </summary>
        private void OnDestroy()
        {
            _harmony?.UnpatchAll(PluginGuid);
        }
    }
}
