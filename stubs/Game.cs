// Stand-in for the game the plug-in is loaded into, not the game itself: the build pieces and
// the hammer's piece table, the local player, the HUD's build menu, the console and the
// translations, with the members the plug-in reaches. Methods the plug-in patches keep their
// names and are never inlined, so the patches run.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Text.RegularExpressions;
using TMPro;
using UnityEngine;

public class ItemDrop : MonoBehaviour
{
    public ItemData m_itemData = new ItemData();

    public class ItemData
    {
        public SharedData m_shared = new SharedData();

        public class SharedData
        {
            public string m_name;
        }
    }
}

public class Piece : MonoBehaviour
{
    public enum PieceCategory { Misc, Crafting, Building, Furniture }

    public string m_name;
    public string m_description;
    public PieceCategory m_category;
    public Requirement[] m_resources = new Requirement[0];

    public class Requirement
    {
        public ItemDrop m_resItem;
    }
}

public class PieceTable
{
    public List<Piece> m_pieces = new List<Piece>();
    public List<Piece.PieceCategory> m_categories = new List<Piece.PieceCategory>();
    public Piece.PieceCategory m_selectedCategory;
    public Vector2Int m_selectedPiece;

    /// <summary>One list per entry of m_categories, in the table's order.</summary>
    private List<List<Piece>> m_availablePieces = new List<List<Piece>>();

    /// <summary>Rebuilds every tab from the table's pieces.</summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public void UpdateAvailable()
    {
        m_availablePieces = m_categories.Select(c => m_pieces.Where(p => p.m_category == c).ToList()).ToList();
    }

    public void SetCategory(int index) => m_selectedCategory = m_categories[index];

    public void SetSelected(Vector2Int selected) => m_selectedPiece = selected;

    public int GetAvailablePiecesInSelectedCategory() => GetAvailablePiecesInCategory(m_selectedCategory);

    public int GetAvailablePiecesInCategory(Piece.PieceCategory category)
    {
        int index = m_categories.IndexOf(category);
        return index >= 0 && index < m_availablePieces.Count ? m_availablePieces[index].Count : 0;
    }
}

public class Player
{
    public static Player m_localPlayer;

    /// <summary>The hammer's table, handed over when the hammer is equipped.</summary>
    private PieceTable m_buildPieces = null;

    [MethodImpl(MethodImplOptions.NoInlining)]
    private void UpdateAvailablePiecesList() => m_buildPieces?.UpdateAvailable();

    /// <summary>Whether the player's movement keys steer the character this frame.</summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    private bool TakeInput() => true;
}

public class Hud : MonoBehaviour
{
    public static Hud instance;

    public GameObject m_pieceSelectionWindow;
    public TMP_Text m_buildSelection;
    public TMP_Text m_pieceDescription;

    [MethodImpl(MethodImplOptions.NoInlining)]
    private void Awake() => instance = this;

    [MethodImpl(MethodImplOptions.NoInlining)]
    private void OnDestroy()
    {
        if (instance == this) instance = null;
    }

    /// <summary>Opens or closes the build menu.</summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public void TogglePieceSelection() => m_pieceSelectionWindow.SetActive(!m_pieceSelectionWindow.activeSelf);

    public static bool IsPieceSelectionVisible() => instance != null && instance.m_pieceSelectionWindow.activeSelf;
}

public class Terminal : MonoBehaviour
{
    public static readonly Dictionary<string, ConsoleCommand> commands = new Dictionary<string, ConsoleCommand>();

    public delegate void ConsoleEvent(ConsoleEventArgs args);

    private void Awake() => InitTerminal();

    /// <summary>Runs each time a terminal wakes; the game's own commands need no registering here.</summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public void InitTerminal() { }

    public void AddString(string text) => Console.WriteLine(text);

    /// <summary>Runs a line typed into the console.</summary>
    public void TryRunCommand(string line)
    {
        var args = new ConsoleEventArgs(line, this);
        if (args.Length == 0) return;
        if (commands.TryGetValue(args[0], out ConsoleCommand command)) command.RunAction(args);
        else AddString("Unknown command: " + args[0]);
    }

    public class ConsoleCommand
    {
        private readonly ConsoleEvent _action;

        /// <summary>Registers the command under its name.</summary>
        public ConsoleCommand(string command, string description, ConsoleEvent action, Func<List<string>> optionsFetcher = null)
        {
            Command = command;
            Description = description;
            OptionsFetcher = optionsFetcher;
            _action = action;
            commands[command] = this;
        }

        public string Command { get; }
        public string Description { get; }
        public Func<List<string>> OptionsFetcher { get; }

        public void RunAction(ConsoleEventArgs args) => _action(args);
    }

    public class ConsoleEventArgs
    {
        private readonly string[] _words;

        public ConsoleEventArgs(string line, Terminal context)
        {
            _words = (line ?? string.Empty).Split(' ', StringSplitOptions.RemoveEmptyEntries);
            Context = context;
        }

        public int Length => _words.Length;
        public string this[int i] => _words[i];
        public Terminal Context { get; }
    }
}

public class Localization
{
    public static readonly Localization instance = new Localization();

    private const string Fallback = "English";
    private readonly Dictionary<string, Dictionary<string, string>> _words = new Dictionary<string, Dictionary<string, string>>();
    private string _language = Fallback;

    public string GetSelectedLanguage() => _language;

    public void SetLanguage(string language) => _language = language;

    /// <summary>Adds a language's word for a token (given without its '$').</summary>
    public void AddWord(string language, string token, string word)
    {
        if (!_words.TryGetValue(language, out Dictionary<string, string> words)) _words[language] = words = new Dictionary<string, string>();
        words[token] = word;
    }

    /// <summary>
    /// Replaces each $token with the selected language's word, else the English one; an unknown
    /// token stays as it is.
    /// </summary>
    public string Localize(string text) =>
        text == null ? null : Regex.Replace(text, @"\$(\w+)", m => Word(_language, m.Groups[1].Value) ?? Word(Fallback, m.Groups[1].Value) ?? m.Value);

    private string Word(string language, string token) =>
        _words.TryGetValue(language, out Dictionary<string, string> words) && words.TryGetValue(token, out string word) ? word : null;
}
