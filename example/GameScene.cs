// The host's part for the Game scene (3): builds the board, the tiles, the hand, the score texts
// and the result panels from the game's own classes, drags tiles as a user's mouse would, and
// prints the turn, the board and the hand.
using System.IO;
using System.Linq;
using System.Text;
using UnityEngine;
using UnityEngine.UI;
using static SceneBuilder;

/// <summary>
/// Builds the Game scene and inspects it for the host. SceneBuilder.RegisterAll registers Build as
/// the Game scene's builder, and Host's drag and show actions call Drag and Show. All lookups
/// search the live scene on each call, so they see the state of the current frame.
/// </summary>
public static class GameScene
{
    /// <summary>
    /// This is the y of the first row of hand slots. The second row sits 4 units lower, at -12.
    /// </summary>
    private const float HandY = -8;

    /// <summary>Hands the board's cells to the GameController once BoardCreation has made them, as the inspector would.</summary>
    private class BoardReferences : MonoBehaviour
    {
        /// <summary>
        /// Build assigns this right after adding the component and before any frame runs, and Start
        /// reads it.
        /// </summary>
        public GameController controller;

        /// <summary>
        /// Copies the cells into an array when Start runs, so boardTiles holds the cells that exist
        /// at that moment.
        /// </summary>
        void Start()
        {
            var board = GetComponent<BoardCreation>();
            controller.boardTiles = board.GetAllGameObjects().ToArray();
            controller.boardTileStart = board.GetBoardtileStart();
        }
    }

    /// <summary>
    /// Builds one board cell or hand slot: a tagged object with a BoardTile, two named sprites, a
    /// SpriteRenderer and a circle collider of radius 1.
    /// </summary>
    private static BoardTile Cell(string name, string tag)
    {
        var go = new GameObject(name) { tag = tag };
        var cell = go.AddComponent<BoardTile>();
        // Each cell gets its own sprite objects. Show marks a cell "*" only when its renderer
        // holds this cell's SpritePlayable.
        cell.SpriteNormal = new Sprite { name = "normal" };
        cell.SpritePlayable = new Sprite { name = "playable" };
        go.AddComponent<SpriteRenderer>();
        go.AddComponent<CircleCollider2D>().radius = 1f;
        return cell;
    }

    /// <summary>
    /// Builds in this order: board, controller, tiles, hand slots, sounds, then UI. The controller
    /// must be handed to BoardReferences here, because its Start reads it.
    /// </summary>
    internal static void Build()
    {
        var boardObject = new GameObject("Board");
        var board = boardObject.AddComponent<BoardCreation>();
        // The two cell prefabs differ only in name and tag, GameTileUp or GameTileDown.
        board.BoardTileUp = Engine.Prefab(() => Cell("BoardTileUp", "GameTileUp").gameObject).GetComponent<BoardTile>();
        board.BoardTileDown = Engine.Prefab(() => Cell("BoardTileDown", "GameTileDown").gameObject).GetComponent<BoardTile>();
        var references = boardObject.AddComponent<BoardReferences>();

        var gameObject = new GameObject("GameController");
        var c = gameObject.AddComponent<GameController>();
        gameObject.AddComponent<NetworkView>();
        references.controller = c;

        var tiles = new GameObject("Tiles");
        tiles.transform.parent = gameObject.transform;
        // All tiles share one array of six named sprites.
        var sprites = Enumerable.Range(0, 6).Select(i => new Sprite { name = "tile" + i }).ToArray();
        int n = 0;
        // Each tile is one unordered set of three values from 0 to 5, taken with a <= b <= d. That
        // gives 56 tiles, named from Tile_000 through Tile_012 up to Tile_555.
        for (int a = 0; a <= 5; a++)
            for (int b = a; b <= 5; b++)
                for (int d = b; d <= 5; d++)
                {
                    var tile = new GameObject("Tile_" + a + b + d) { tag = "Tile" };
                    tile.transform.parent = tiles.transform;
                    // Tiles start in a row at y = -100, 3 units apart. The first is at x = 100 and
                    // the 56th at x = 265.
                    tile.transform.position = new Vector3(100 + 3 * n++, -100, 0);
                    tile.AddComponent<TilesController>().TileSprites = sprites;
                    tile.AddComponent<SpriteRenderer>();
                    tile.AddComponent<CircleCollider2D>();
                }

        c.PlayersTileArea = new GameObject("PlayersTileArea");
        // Makes 18 hand slots in two rows of nine, with tags alternating by index. Slot i sits at
        // x = 3*(i%9)+2 and y = HandY-4*(i/9). So slot 0 is at (2,-8), slot 8 at (26,-8), slot 9
        // at (2,-12) and slot 17 at (26,-12). InSlot finds hand tiles by these exact positions.
        for (int i = 0; i < 18; i++)
        {
            var slot = Cell("Slot" + i, i % 2 == 0 ? "PlayersTileAreaUp" : "PlayersTileAreaDown");
            slot.transform.parent = c.PlayersTileArea.transform;
            slot.transform.position = new Vector3(3 * (i % 9) + 2, HandY - 4 * (i / 9), 0);
        }

        c.audiosuccess1 = new GameObject("success1").AddComponent<AudioSource>();
        c.audiosuccess2 = new GameObject("success2").AddComponent<AudioSource>();
        c.audiopickup = new GameObject("pickup").AddComponent<AudioSource>();
        c.audiotile = new GameObject("tile").AddComponent<AudioSource>();

        var canvas = Ui("Canvas", null);
        var scores = Ui("Scores", canvas.transform);
        // Creates one human and four computer score texts. Show treats the white one among the
        // texts named "Score…" as the player whose turn it is.
        c.ScoreCountTextHuman = Label("ScoreHuman", scores.transform, string.Empty);
        c.ScoreCountTextComputer = Enumerable.Range(1, 4).Select(i => Label("ScoreComputer" + i, scores.transform, string.Empty)).ToArray();
        c.scrollbar = Ui("Scrollbar", canvas.transform).AddComponent<Scrollbar>();
        // The connection-lost text is built hidden.
        c.networkError = Label("NetworkError", canvas.transform, "Verbindung verloren", "Connection lost").gameObject;
        c.networkError.SetActive(false);
        Button("DrawPlayerTile", canvas.transform, c.DrawPlayerTile, "Stein ziehen", "Draw a tile");
        Button("GoBack", canvas.transform, c.GoBack, "Zurück", "Back");
        Button("QuitGame", canvas.transform, c.QuitGame, "Beenden", "Quit");

        // Both result panels start hidden. Each stores its own continue button on the controller,
        // and both buttons call ContinueGame.
        c.End = ResultPanel("End", canvas.transform, c, out c.buttonNewGame);
        c.EndRound = ResultPanel("EndRound", canvas.transform, c, out c.buttonContinue);
    }

    /// <summary>
    /// Builds a hidden panel with its own SceneController, two result texts and five name/score
    /// rows. The panel's name chooses which continue button is made.
    /// </summary>
    private static GameObject ResultPanel(string name, Transform parent, GameController c, out Button continueButton)
    {
        var panel = Panel(name, parent, false);
        var s = panel.AddComponent<SceneController>();
        s.Result = Label("Result", panel.transform, string.Empty);
        s.Result2 = Label("Result2", panel.transform, string.Empty);
        s.PlayerName = new Text[5];
        s.PlayerScore = new Text[5];
        for (int i = 0; i < 5; i++)
        {
            s.PlayerName[i] = Label("PlayerName" + i, panel.transform, string.Empty);
            s.PlayerScore[i] = Label("PlayerScore" + i, panel.transform, string.Empty);
        }
        // Only the exact name "End" gets the New game button; any other name gets Continue.
        continueButton = name == "End"
            ? Button("buttonNewGame", panel.transform, c.ContinueGame, "Neues Spiel", "New game")
            : Button("buttonContinue", panel.transform, c.ContinueGame, "Weiter", "Continue");
        Button("SwitchToGameScene", panel.transform, s.SwitchToGameScene, "Zurück", "Back");
        Button("EndGame", panel.transform, s.EndGame, "Beenden", "Quit");
        return panel;
    }

    /// <summary>
    /// Returns null outside the Game scene. Drag and Show both stop on null.
    /// </summary>
    private static GameController Controller()
    {
        return Object.FindObjectOfType<GameController>();
    }

    /// <summary>
    /// Returns only active tiles, found anew on each call, so Drag and InSlot never pick an
    /// inactive tile.
    /// </summary>
    private static TilesController[] Tiles()
    {
        return Engine.SceneObjects().Select(o => o.GetComponent<TilesController>()).Where(t => t != null && t.gameObject.activeInHierarchy).ToArray();
    }

    /// <summary>A tile's three values as they lie now, e.g. "504".</summary>
    internal static string Values(TilesController t)
    {
        // The leading empty string turns each + into a string join, so values 5, 0 and 4 give
        // "504" rather than 9.
        return "" + t.GetValueA() + t.GetValueB() + t.GetValueC();
    }

    /// <summary>The tile lying in a hand slot: a tile held by no board cell, at the slot's place.</summary>
    internal static TilesController InSlot(Transform slot)
    {
        // A tile counts as in a slot when its parent has no BoardTile and its x and y exactly
        // equal the slot's. z is ignored, and a tile even slightly off the slot's position is not
        // found.
        return Tiles().FirstOrDefault(t => t.transform.parent.GetComponent<BoardTile>() == null
            && t.transform.position.x == slot.position.x && t.transform.position.y == slot.position.y);
    }

    /// <summary>Drags a tile as the user's mouse would: press on it, move to the target, let go.</summary>
    internal static void Drag(string rest, TextWriter output)
    {
        // Accepts two forms: "Tile_005 slot 3" aims at hand slot 3, and "Tile_005 2 4" aims at the
        // board cell in row 2, column 4. Words after the third are ignored.
        string[] words = rest.Split(' ');
        var c = Controller();
        // The length check comes before words[1] and words[2] are read. With no controller, too
        // few words or an unknown tile name, tile stays null, so target does too and the usage
        // line is printed.
        TilesController tile = c == null || words.Length < 3 ? null
            : Tiles().FirstOrDefault(t => t.name == words[0]);
        Transform target = null;
        // The slot form is tried first. If it doesn't match, the row/column form is tried, and
        // "slot" fails to parse there, so target stays null.
        if (tile != null && words[1] == "slot" && int.TryParse(words[2], out int slot) && slot < c.PlayersTileArea.transform.childCount)
            target = c.PlayersTileArea.transform.GetChild(slot);
        else if (tile != null && int.TryParse(words[1], out int row) && int.TryParse(words[2], out int column))
            target = c.boardTiles.FirstOrDefault(b => b.Row == row && b.Column == column)?.transform;
        if (target == null)
        {
            output.WriteLine("usage: drag TILE ROW COLUMN, or drag TILE slot N, with a tile that is in play");
            return;
        }
        // Plays a real press, move and release in order: press while the pointer is on the tile,
        // run two frames with the pointer on the target, release, then run one more frame.
        Input.mousePosition = tile.transform.position;
        tile.gameObject.SendMessage("OnMouseDown");
        Input.mousePosition = target.position;
        Engine.Frame(0.02f);
        Engine.Frame(0.02f);
        tile.gameObject.SendMessage("OnMouseUp");
        Engine.Frame(0.02f);
    }

    /// <summary>Whose turn it is, the board (abc: a tile's values, *: playable, #: hidden, .: empty) and the hand.</summary>
    internal static void Show(TextWriter output)
    {
        // Prints nothing outside the Game scene or before BoardReferences.Start has set
        // boardTiles.
        var c = Controller();
        if (c == null || c.boardTiles == null) return;
        // Prints only the first line of the white score text, or "-" when no score text is white.
        var turn = Engine.SceneObjects().Select(o => o.GetComponent<Text>())
            .FirstOrDefault(t => t != null && t.gameObject.activeInHierarchy && t.name.StartsWith("Score") && t.color.Equals(Color.white));
        output.WriteLine("turn: " + (turn == null ? "-" : turn.text.Split('\r', '\n')[0]));
        // Columns count from 0, and every entry is padded to 4 characters. With three columns the
        // header reads "board  0   1   2".
        int columns = c.boardTiles.Max(b => b.Column) + 1;
        var header = new StringBuilder("board  ");
        for (int col = 0; col < columns; col++) header.Append(col.ToString().PadRight(4));
        output.WriteLine(header.ToString().TrimEnd());
        // Each row lists only the cells that exist, in column order, so a missing cell shifts
        // later marks left instead of leaving a gap.
        foreach (var row in c.boardTiles.GroupBy(b => b.Row).OrderBy(g => g.Key))
        {
            var line = new StringBuilder("row " + row.Key + "  ");
            foreach (var cell in row.OrderBy(b => b.Column))
            {
                // A placed tile is the cell's first child.
                var tile = cell.transform.childCount > 0 ? cell.transform.GetChild(0).GetComponent<TilesController>() : null;
                var sprite = cell.GetComponent<SpriteRenderer>().sprite;
                // Checks in this order: an inactive cell prints "#" even if it holds a tile, then
                // the tile's values, then "*" for the playable sprite, else ".".
                string mark = !cell.gameObject.activeSelf ? "#" : tile != null ? Values(tile) : sprite == cell.SpritePlayable ? "*" : ".";
                line.Append(mark.PadRight(4));
            }
            output.WriteLine(line.ToString().TrimEnd());
        }
        output.WriteLine("hand:");
        // Lists only filled slots, in slot order, as "slot N: NAME VALUES".
        for (int i = 0; i < c.PlayersTileArea.transform.childCount; i++)
        {
            var tile = InSlot(c.PlayersTileArea.transform.GetChild(i));
            if (tile != null) output.WriteLine("  slot " + i + ": " + tile.name + " " + Values(tile));
        }
    }
}
