// The host's part, played around the plug-in: the loader that loads it, and the game with a
// terminal, an event system, the HUD and a local player holding a hammer.
using System;
using System.Collections.Generic;
using System.Linq;
using BepInEx;
using GUIFramework;
using HammerSearch;
using HarmonyLib;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using static Piece.PieceCategory;

public static class Host
{
    /// <summary>The hammer's pieces: id, tab, English name and description, materials.</summary>
    private static readonly (string Id, Piece.PieceCategory Tab, string Name, string Description, string[] Materials)[] Pieces =
    {
        ("campfire", Misc, "Campfire", "Cook meat and warm up.", new[] { "stone", "wood" }),
        ("torch", Misc, "Torch", "Lights up the dark.", new[] { "wood", "resin" }),
        ("workbench", Crafting, "Workbench", "Needed to build and repair.", new[] { "wood" }),
        ("forge", Crafting, "Forge", "Smelts ore into metal tools.", new[] { "stone", "copper" }),
        ("stonecutter", Crafting, "Stonecutter", "Cuts blocks for masonry.", new[] { "wood", "iron" }),
        ("woodwall", Building, "Wood wall", "A sturdy wall.", new[] { "wood" }),
        ("stonewall", Building, "Stone wall", "A wall that will outlast you.", new[] { "stone" }),
        ("stonefloor", Building, "Stone floor", "A floor to stand on.", new[] { "stone" }),
        ("woodstair", Building, "Wood stair", "Goes up.", new[] { "wood" }),
        ("bed", Furniture, "Bed", "Rest here and wake here.", new[] { "wood", "leather" }),
        ("chair", Furniture, "Chair", "Sit down.", new[] { "wood" }),
    };

    /// <summary>Token, English word, German word (empty where German keeps none).</summary>
    private static readonly (string Token, string English, string German)[] Words =
    {
        ("item_stone", "Stone", "Stein"), ("item_wood", "Wood", "Holz"), ("item_resin", "Resin", ""),
        ("item_copper", "Copper", ""), ("item_iron", "Iron", ""), ("item_leather", "Leather scraps", ""),
        ("piece_stonewall", "Stone wall", "Steinmauer"), ("piece_bed", "Bed", "Bett"),
    };

    private static readonly AccessTools.FieldRef<PieceTable, List<List<Piece>>> AvailablePieces =
        AccessTools.FieldRefAccess<PieceTable, List<List<Piece>>>("m_availablePieces");

    private static readonly List<GameObject> Objects = new List<GameObject>();

    public static Hud Hud { get; private set; }
    public static Player Player { get; private set; }
    public static PieceTable Hammer { get; private set; }
    public static Terminal Terminal { get; private set; }

    /// <summary>The loader's part: the plug-in on a game object of its own, its config in the folder.</summary>
    public static void Load(string configFolder)
    {
        Paths.ConfigPath = configFolder;
        Spawn("BepInEx_Manager").AddComponent<HammerSearchPlugin>();
    }

    /// <summary>The game's part: event system, terminal, player with the hammer, the HUD.</summary>
    public static void WakeGame()
    {
        EventSystem.current = Spawn("EventSystem").AddComponent<EventSystem>();
        Terminal = Spawn("Terminal").AddComponent<Terminal>();
        foreach (var (token, english, german) in Words)
        {
            Localization.instance.AddWord("English", token, english);
            if (german.Length > 0) Localization.instance.AddWord("German", token, german);
        }

        Hammer = new PieceTable { m_categories = { Misc, Crafting, Building, Furniture } };
        foreach (var (id, tab, name, description, materials) in Pieces)
        {
            Piece piece = Spawn(id).AddComponent<Piece>();
            piece.m_name = "$piece_" + id;
            piece.m_description = "$piece_" + id + "_description";
            piece.m_category = tab;
            piece.m_resources = materials.Select(m => new Piece.Requirement { m_resItem = Item(m) }).ToArray();
            Localization.instance.AddWord("English", "piece_" + id, name);
            Localization.instance.AddWord("English", "piece_" + id + "_description", description);
            Hammer.m_pieces.Add(piece);
        }

        Player = new Player();
        Traverse.Create(Player).Field("m_buildPieces").SetValue(Hammer);
        Player.m_localPlayer = Player;
        AccessTools.Method(typeof(Player), "UpdateAvailablePiecesList").Invoke(Player, null);
        WakeHud();
    }

    /// <summary>A HUD whose fields are in place before it wakes, its build menu hidden.</summary>
    public static Hud WakeHud()
    {
        GameObject go = Spawn("Hud");
        go.SetActive(false);
        Hud = go.AddComponent<Hud>();
        Hud.m_pieceSelectionWindow = Child("PieceSelectionWindow", go);
        Hud.m_pieceSelectionWindow.SetActive(false);
        Hud.m_buildSelection = Child("BuildSelection", Hud.m_pieceSelectionWindow).AddComponent<TextMeshProUGUI>();
        Hud.m_buildSelection.font = new TMP_FontAsset("HudFont");
        go.SetActive(true);
        return Hud;
    }

    /// <summary>Runs one command of the example (see README.md); each runs one frame.</summary>
    public static void Run(string line)
    {
        string word = line.Split(' ')[0];
        string rest = line.Length > word.Length ? line.Substring(word.Length + 1) : string.Empty;
        switch (word)
        {
            case "menu": Hud.TogglePieceSelection(); break;
            case "key":
                MonoBehaviour.StepFrame(string.Empty, rest.Split('+').Select(k => Enum.Parse<KeyCode>(k.Trim(), true)).ToArray());
                return;
            case "type": MonoBehaviour.StepFrame(rest); return;
            case "click":
                Button clear = Hud.GetComponentInChildren<Button>(true);
                if (rest == "clear" && clear != null && clear.gameObject.activeInHierarchy) clear.onClick.Invoke();
                break;
            case "console": Terminal.TryRunCommand(rest); break;
            case "language": Localization.instance.SetLanguage(rest); break;
            default: Console.WriteLine("Unknown command: " + line); return;
        }
        MonoBehaviour.StepFrame(string.Empty);
    }

    public static GuiInputField Field => Hud?.GetComponentInChildren<GuiInputField>(true);

    /// <summary>Whether the player's movement keys steer, asked as the game asks each frame.</summary>
    public static bool Movement => (bool)AccessTools.Method(typeof(Player), "TakeInput").Invoke(Player, null);

    public static string[] TabNames(Piece.PieceCategory tab) =>
        AvailablePieces(Hammer)[Hammer.m_categories.IndexOf(tab)].Select(p => Localization.instance.Localize(p.m_name)).ToArray();

    public static string Describe()
    {
        Button clear = Hud.GetComponentInChildren<Button>(true);
        GuiInputField field = Field;
        var lines = new List<string>
        {
            $"menu: {(Hud.IsPieceSelectionVisible() ? "open" : "closed")} | field: \"{field?.text}\" | " +
            $"caret: {(field != null && field.isFocused ? "yes" : "no")} | " +
            $"clear button: {(clear != null && clear.gameObject.activeInHierarchy ? "shown" : "hidden")} | " +
            $"movement: {(Movement ? "on" : "off")}"
        };
        foreach (Piece.PieceCategory tab in Hammer.m_categories)
            lines.Add($"{(tab == Hammer.m_selectedCategory ? "*" : " ")} {tab}: {string.Join(", ", TabNames(tab))}");
        return string.Join(Environment.NewLine, lines);
    }

    /// <summary>The HUD goes away, then the loader unloads the plug-in.</summary>
    public static void Unload()
    {
        for (int i = Objects.Count - 1; i >= 0; i--) UnityEngine.Object.Destroy(Objects[i]);
        Objects.Clear();
        Player.m_localPlayer = null;
        EventSystem.current = null;
    }

    private static GameObject Spawn(string name)
    {
        var go = new GameObject(name, typeof(RectTransform));
        Objects.Add(go);
        return go;
    }

    private static GameObject Child(string name, GameObject parent)
    {
        var go = new GameObject(name, typeof(RectTransform));
        go.transform.SetParent(parent.transform, false);
        return go;
    }

    private static ItemDrop Item(string id)
    {
        ItemDrop item = Spawn(id).AddComponent<ItemDrop>();
        item.m_itemData.m_shared.m_name = "$item_" + id;
        return item;
    }
}
