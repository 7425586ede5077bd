/*
 * Provides one console command, hammersearch_persist, that reads and writes the KeepFilterOnClose
 * setting at runtime. Register can be called more than once, for example on each terminal init,
 * but a static flag means it creates the command only once. OnPersist takes an optional argument
 * through TryParseState, or toggles the setting when no argument is given. It then stores the
 * value, drops a filter left over while the menu is closed if persistence was just turned off, and
 * prints the new state to the console.
 */
using System.Collections.Generic;

namespace HammerSearch
{
    /// <summary>
    /// Registers the mod's console commands.
    /// </summary>
    internal static class ConsoleCommands
    {
        private const string PersistCommand = "hammersearch_persist";

        private static bool _registered;

        public static void Register()
        {
            if (_registered) return;
            // The flag is set before the try block, so a registration that throws is logged and
            // never tried again on later calls.
            _registered = true;

            try
            {
                new Terminal.ConsoleCommand(
                    PersistCommand,
                    "Hammer Search: keep the piece filter after the build menu closes. " +
                        "No argument toggles it; 'on' or 'off' sets it explicitly.",
                    OnPersist,
                    optionsFetcher: () => new List<string> { "on", "off" });

                HammerSearchPlugin.Log.LogInfo($"Registered console command: {PersistCommand}");
            }
            catch (System.Exception e)
            {
                HammerSearchPlugin.Log.LogError("Failed to register console commands: " + e);
            }
        }

        private static void OnPersist(Terminal.ConsoleEventArgs args)
        {
            try
            {
                bool value;
                // The user's argument is read from index 1, so a length of 1 means the command was
                // typed with no argument.
                if (args.Length > 1)
                {
                    if (!TryParseState(args[1], out value))
                    {
                        args.Context.AddString($"Usage: {PersistCommand} [on|off]");
                        return;
                    }
                }
                else
                {
                    // With no argument the stored value is flipped: on becomes off and off becomes
                    // on.
                    value = !SearchConfig.KeepFilterOnClose.Value;
                }

                SearchConfig.KeepFilterOnClose.Value = value;

                // Switching it off while the menu is closed drops a lingering filter now
                // rather than the next time the menu closes.
                if (!value && !Hud.IsPieceSelectionVisible() && SearchState.IsActive)
                {
                    SearchState.ClearEverywhere();
                    args.Context.AddString("Hammer Search: filter cleared.");
                }

                args.Context.AddString(value
                    ? "Hammer Search: filter PERSISTS after the build menu closes."
                    : "Hammer Search: filter CLEARS when the build menu closes.");
            }
            catch (System.Exception e)
            {
                HammerSearchPlugin.Log.LogError("Console command failed: " + e);
            }
        }

        /// <summary>
        /// Matching ignores case through ToLowerInvariant, so "ON" and "Yes" are accepted. Any
        /// other word, such as "maybe", returns false with value left false, and the caller prints
        /// the usage line.
        /// </summary>
        private static bool TryParseState(string raw, out bool value)
        {
            value = false;
            if (string.IsNullOrEmpty(raw)) return false;

            switch (raw.ToLowerInvariant())
            {
                case "on":
                case "true":
                case "1":
                case "yes":
                    value = true;
                    return true;
                case "off":
                case "false":
                case "0":
                case "no":
                    value = false;
                    return true;
            }

            return false;
        }
    }
}
