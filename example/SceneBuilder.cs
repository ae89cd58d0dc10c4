// The host's part: builds each scene of the Scenes enum from the game's own classes, as the Unity
// scene would hold them (objects, components, the inspector's references, one button for each
// public handler), with a language component holding the English text on each title.
using System;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Builds every scene the way the Unity scene would hold it, plus the small UI factories that
/// GameScene uses through its using static.
/// </summary>
public static class SceneBuilder
{
    /// <summary>
    /// Maps each Scenes value to its builder; Host.Start calls this before the first load.
    /// </summary>
    public static void RegisterAll()
    {
        Engine.Scenes[(int)Scenes.Start] = BuildStart;
        Engine.Scenes[(int)Scenes.PlaySolo] = BuildPlaySolo;
        Engine.Scenes[(int)Scenes.PlayNetwork] = BuildPlayNetwork;
        Engine.Scenes[(int)Scenes.Game] = GameScene.Build;
        Engine.Scenes[(int)Scenes.Login] = BuildLogin;
        Engine.Scenes[(int)Scenes.Register] = BuildRegister;
    }

    /// <summary>What a scene prints beyond its controls.</summary>
    internal static void ShowExtra(System.IO.TextWriter output)
    {
        // Only the Game scene prints anything beyond its controls.
        if (Engine.LoadedLevel == (int)Scenes.Game) GameScene.Show(output);
    }

    internal static GameObject Ui(string name, Transform parent)
    {
        // Every UI object gets a RectTransform when it is made, which is what Host.ShowObject
        // needs to walk into it.
        var go = new GameObject(name, typeof(RectTransform));
        // A null parent makes the object a root, and Host.Show starts printing from roots.
        go.transform.parent = parent;
        return go;
    }

    internal static GameObject Panel(string name, Transform parent, bool active = true)
    {
        var go = Ui(name, parent);
        // A panel built inactive is skipped by Find and Show until code turns it on.
        go.SetActive(active);
        return go;
    }

    /// <summary>A text holding the German text, with its English text on a language component.</summary>
    internal static Text Label(string name, Transform parent, string de, string en = null)
    {
        var go = Ui(name, parent);
        var text = go.AddComponent<Text>();
        text.text = de;
        if (en != null) go.AddComponent<language>().en = en;
        return text;
    }

    internal static Button Button(string name, Transform parent, Action onClick, string de, string en)
    {
        var go = Ui(name, parent);
        var button = go.AddComponent<Button>();
        // The label is created as the button's first child, which LabelOf reads. With a null
        // onClick the button has no listener.
        Label("Text", go.transform, de, en);
        if (onClick != null) button.onClick.AddListener(onClick);
        return button;
    }

    internal static Toggle Toggle(string name, Transform parent, string de, string en)
    {
        var go = Ui(name, parent);
        var toggle = go.AddComponent<Toggle>();
        // As with buttons, the label is the toggle's first child, so Find can match the toggle by
        // its text.
        Label("Label", go.transform, de, en);
        return toggle;
    }

    internal static InputField Field(string name, Transform parent)
    {
        return Ui(name, parent).AddComponent<InputField>();
    }

    internal static Slider Slider(string name, Transform parent, float min, float max)
    {
        var slider = Ui(name, parent).AddComponent<Slider>();
        // Host.Slide clamps typed values to these bounds.
        slider.minValue = min;
        slider.maxValue = max;
        return slider;
    }

    /// <summary>Start (0): statistics, options, rules, language and the ways into the other scenes.</summary>
    private static void BuildStart()
    {
        // Each scene puts its controller on a child of the canvas and hands it its references, as
        // the inspector would.
        var canvas = Ui("Canvas", null);
        var c = Ui("StartSceneController", canvas.transform).AddComponent<StartSceneController>();
        Label("Title", canvas.transform, "Dreiecke legen", "Triangle tiles");
        c.statistics = Label("Statistics", canvas.transform, string.Empty);
        c.textFree = Label("TextFree", canvas.transform, "kostenlose Version", "free version").gameObject;
        c.rotatingTile = new GameObject("RotatingTile");
        // The rotating tile is a root outside the canvas. Host.Show prints it only while it is
        // turned.
        c.rotatingTile.AddComponent<SpriteRenderer>().sprite = new Sprite();

        Button("StartSolo", canvas.transform, c.StartSolo, "Solo spielen", "Play solo");
        Button("StartNetwork", canvas.transform, c.StartNetwork, "Netzwerkspiel", "Network game");
        Button("LoadLogin", canvas.transform, c.LoadLogin, "Anmelden", "Log in");
        Button("ShowOptions", canvas.transform, c.ShowOptions, "Optionen", "Options");
        Button("ShowRules", canvas.transform, c.ShowRules, "Regeln", "Rules");
        // Its labels name the other language: German text "English", English text "Deutsch".
        Button("OnButton_SwitchLanguage", canvas.transform, c.OnButton_SwitchLanguage, "English", "Deutsch");
        Button("EndGame", canvas.transform, c.EndGame, "Beenden", "Quit");

        // The options and rules panels start hidden; the show and hide buttons are wired to the
        // same controller.
        var options = Panel("OptionsPanel", canvas.transform, false);
        c.options = options;
        Label("OptionsTitle", options.transform, "Optionen", "Options");
        c.DrawRestriction = Toggle("DrawRestriction", options.transform, "Ziehen nur ohne Zug", "Draw only without a move");
        c.HideImpossibleTiles = Toggle("HideImpossibleTiles", options.transform, "Unmögliche Felder ausblenden", "Hide impossible cells");
        c.ShowPossibleTiles = Toggle("ShowPossibleTiles", options.transform, "Mögliche Felder zeigen", "Show possible cells");
        c.UseSound = Toggle("UseSound", options.transform, "Ton", "Sound");
        c.toggleEnd200 = Toggle("toggleEnd200", options.transform, "Ende bei 200", "End at 200");
        c.toggleEnd300 = Toggle("toggleEnd300", options.transform, "Ende bei 300", "End at 300");
        c.toggleEnd400 = Toggle("toggleEnd400", options.transform, "Ende bei 400", "End at 400");
        Button("HideOptions", options.transform, c.HideOptions, "Schließen", "Close");

        var rules = Panel("RulesPanel", canvas.transform, false);
        c.rules = rules;
        Label("RulesTitle", rules.transform, "Spielregeln", "Rules");
        Label("RulesText", rules.transform,
            "Lege deine Steine so an, dass die Zahlen an den Kanten passen. Sechseck +60, Brücke +30.",
            "Place your tiles so that the numbers on touching edges match. Hexagon +60, bridge +30.");
        Button("HideRules", rules.transform, c.HideRules, "Schließen", "Close");
    }

    /// <summary>PlaySolo (1): the player's name and the number of computer opponents.</summary>
    private static void BuildPlaySolo()
    {
        var canvas = Ui("Canvas", null);
        // This is a separate StartSceneController, and only the fields this scene uses are set.
        var c = Ui("StartSceneController", canvas.transform).AddComponent<StartSceneController>();
        Label("Title", canvas.transform, "Solospiel", "Solo game");
        Label("NameLabel", canvas.transform, "Dein Name", "Your name");
        c.PlayerName = Field("PlayerName", canvas.transform);
        // Allows 1 to 4 computer opponents, matching the four computer score texts the Game scene
        // builds.
        c.slider = Slider("ComputerPlayers", canvas.transform, 1, 4);
        // Host.Slide's invoke reaches OnComputerAmountChanged through this listener.
        c.slider.onValueChanged.AddListener(c.OnComputerAmountChanged);
        c.amountComputer = Label("AmountComputer", canvas.transform, string.Empty);
        Button("StartGame", canvas.transform, c.StartGame, "Spiel starten", "Start game");
        Button("LoadStart", canvas.transform, c.LoadStart, "Zurück", "Back");
    }

    /// <summary>Login (4): id, password, keep logged on, and the way to registration.</summary>
    private static void BuildLogin()
    {
        var canvas = Ui("Canvas", null);
        var c = Ui("LoginController", canvas.transform).AddComponent<LoginController>();
        Label("Title", canvas.transform, "Anmelden", "Log in");
        c.inputId = Field("inputId", canvas.transform);
        c.inputPassword = Field("inputPassword", canvas.transform);
        c.keepLogon = Toggle("keepLogon", canvas.transform, "Angemeldet bleiben", "Keep me logged in");
        c.textStatus = Label("textStatus", canvas.transform, string.Empty);
        Button("Login", canvas.transform, c.Login, "Anmelden", "Log in");
        Button("Register", canvas.transform, c.Register, "Registrieren", "Register");
        Button("LoadStart", canvas.transform, c.LoadStart, "Zurück", "Back");
        Button("EndGame", canvas.transform, c.EndGame, "Beenden", "Quit");
    }

    /// <summary>Register (5): id, password, screen name and e-mail.</summary>
    private static void BuildRegister()
    {
        var canvas = Ui("Canvas", null);
        var c = Ui("RegistrationController", canvas.transform).AddComponent<RegistrationController>();
        Label("Title", canvas.transform, "Registrieren", "Register");
        c.inputId = Field("inputId", canvas.transform);
        c.inputPassword = Field("inputPassword", canvas.transform);
        c.inputScreenName = Field("inputScreenName", canvas.transform);
        c.inputEmail = Field("inputEmail", canvas.transform);
        c.textStatus = Label("textStatus", canvas.transform, string.Empty);
        Button("Register", canvas.transform, c.Register, "Registrieren", "Register");
        Button("LoadLogin", canvas.transform, c.LoadLogin, "Zurück", "Back");
        Button("EndGame", canvas.transform, c.EndGame, "Beenden", "Quit");
    }

    /// <summary>The master server's game type, as the inspector sets it on PHPMasterServerConnect.</summary>
    internal const string GameType = "TriangleTilesNetworkGame";

    /// <summary>PlayNetwork (2): host a game with its rules, or join one from the server list.</summary>
    private static void BuildPlayNetwork()
    {
        // The network controller, the master server connector and a NetworkView share one root
        // object outside the canvas.
        var controllerObject = new GameObject("NetworkController");
        var c = controllerObject.AddComponent<NetworkController>();
        // PHPMasterServerConnect sends this gameType when it registers a game.
        controllerObject.AddComponent<PHPMasterServerConnect>().gameType = GameType;
        controllerObject.AddComponent<NetworkView>();
        var canvas = Ui("Canvas", null);
        // This StartSceneController serves only the Back button's LoadStart.
        var start = Ui("StartSceneController", canvas.transform).AddComponent<StartSceneController>();
        Label("Title", canvas.transform, "Netzwerkspiel", "Network game");
        c.PlayerName = Field("PlayerName", canvas.transform);
        // Host's type action calls onEndEdit, so typing a name reaches UpdateRegUserName.
        c.PlayerName.onEndEdit.AddListener(c.UpdateRegUserName);
        c.slider = Slider("slider", canvas.transform, 1, 4);
        c.toggleDrawRestriction = Toggle("toggleDrawRestriction", canvas.transform, "Ziehen nur ohne Zug", "Draw only without a move");
        c.toggleHideImpossibleTiles = Toggle("toggleHideImpossibleTiles", canvas.transform, "Unmögliche Felder ausblenden", "Hide impossible cells");
        c.toggleShowPossibleTiles = Toggle("toggleShowPossibleTiles", canvas.transform, "Mögliche Felder zeigen", "Show possible cells");
        c.toggleEnd200 = Toggle("toggleEnd200", canvas.transform, "Ende bei 200", "End at 200");
        c.toggleEnd300 = Toggle("toggleEnd300", canvas.transform, "Ende bei 300", "End at 300");
        c.toggleEnd400 = Toggle("toggleEnd400", canvas.transform, "Ende bei 400", "End at 400");
        c.buttonCreateGame = Button("buttonCreateGame", canvas.transform, c.StartServer, "Spiel erstellen", "Create game");
        Button("RefreshHostList", canvas.transform, c.RefreshHostList, "Aktualisieren", "Refresh");
        Button("StartNetwork", canvas.transform, c.StartNetwork, "Anmelden", "Log in");
        Button("LoadStart", canvas.transform, start.LoadStart, "Zurück", "Back");

        // The server list's items go under PanelNetworkServerList inside a ScrollRect.
        var scroll = Ui("ServerList", canvas.transform);
        scroll.AddComponent<ScrollRect>();
        c.PanelNetworkServerList = Ui("PanelNetworkServerList", scroll.transform);
        c.ServerItem = Engine.Prefab(() =>
        {
            // A server item is a button whose first child is its Text, so LabelOf reads the host
            // text. Six icons follow it.
            var item = Ui("ServerItem", null);
            item.AddComponent<Button>();
            Ui("Text", item.transform).AddComponent<Text>();
            foreach (var icon in new[] { "Icon200", "Icon300", "Icon400", "IconDrawRestriction", "IconShowPossibleTiles", "IconHideImpossibleTiles" })
                Ui(icon, item.transform).SetActive(false);
            return item;
        });
    }
}
