// The host's part, which Unity does for the game: builds in code what each scene holds, turns
// typed commands into taps, clicks and buttons, runs frames and prints what the screen shows.
using System;
using System.Linq;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public static class Play
{
    /// <summary>
    /// One frame at 60 frames a second. Every frame Run steps is this long, and wait turns its
    /// seconds into a count of these frames.
    /// </summary>
    public const float FrameTime = 1 / 60f;

    /// <summary>
    /// Prints the menu's first screen. Then it runs each line read from standard input as a command
    /// and prints its screen, until input ends.
    /// </summary>
    public static void Main()
    {
        Console.WriteLine(Start());
        string line;
        while ((line = Console.ReadLine()) != null)
        {
            Console.WriteLine(Run(line));
        }
    }

    // Registers the build's scenes and loads the first, the main menu.
    public static string Start()
    {
        // Each entry builds a scene's objects when SceneManager.LoadScene calls it. The puzzle
        // mode gets only a camera.
        Engine.Scenes["MainMenu"] = MainMenuScene;
        Engine.Scenes["ClassicGame"] = ClassicGame;
        Engine.Scenes["EndlessGame"] = EndlessGame;
        Engine.Scenes["PuzzleGame"] = () => MakeCamera();
        // Time.timeScale is static and outlives scene loads, so a stop left by an earlier round
        // would otherwise freeze the menu and the next game.
        Time.timeScale = 1;
        SceneManager.LoadScene("MainMenu");
        // wait 0 still runs one frame, so the menu's behaviours get their Start before the first
        // screen is printed.
        return Run("wait 0");
    }

    // Runs one command, at least one frame, and returns what the screen then shows.
    public static string Run(string command)
    {
        // Empty entries are dropped, so doubled spaces don't shift the words. An empty line leaves
        // no words and falls to the unknown-command case before words[0] is read.
        string[] words = command.Split(' ', StringSplitOptions.RemoveEmptyEntries);
        // Coordinates are read only when there are at least three words, so press and wait leave x
        // and y at 0. They are screen pixels, counted from the bottom left.
        float x = words.Length > 2 ? float.Parse(words[1]) : 0, y = words.Length > 2 ? float.Parse(words[2]) : 0;
        int frames = 1;
        switch (words.FirstOrDefault())
        {
            case "press":
                // Find skips inactive objects, so a button under a hidden panel, such as Retry
                // before a loss, reports no button.
                Button button = Find(words[1])?.GetComponent<Button>();
                if (button == null) return "no button " + words[1] + " on the screen";
                // The click handler runs at once, before the frames below, so the first frame
                // already sees its effect.
                button.onClick();
                break;
            case "touch":
                // A single touch in its Began phase. The loop below clears it after the first
                // frame, so it acts once.
                Input.touches = new[] { new Touch { position = new Vector2(x, y), phase = TouchPhase.Began } };
                break;
            case "mouse":
            case "click":
                // mouse only moves the pointer, while click also holds the left button. Both last
                // one frame.
                Input.mousePosition = new Vector3(x, y);
                Input.mouseButton = words[0] == "click";
                break;
            case "wait":
                // Seconds become whole frames, at least one: wait 1 gives 60 frames, wait 1.6
                // gives 96 and wait 0 gives 1.
                frames = Math.Max(1, (int)Math.Round(float.Parse(words[1]) / FrameTime));
                break;
            case "look":
                break;
            default:
                return "unknown command";
        }

        // After every frame, input is reset to no touches, the pointer at -1,-1 off the screen and
        // the button up. A command's input therefore reaches only the first frame of a wait.
        for (int i = 0; i < frames; i++)
        {
            Engine.Step(FrameTime);
            Input.touches = new Touch[0];
            Input.mousePosition = new Vector3(-1, -1);
            Input.mouseButton = false;
        }

        // look puts the grid above the usual one-line screen.
        return (words[0] == "look" ? Look() : "") + Screen();
    }

    /// <summary>
    /// Returns the first active object with that name. A hidden or destroyed object counts as
    /// absent, which is how a panel is seen to be hidden.
    /// </summary>
    public static GameObject Find(string name) => Engine.Objects.FirstOrDefault(o => o.activeInHierarchy && o.name == name);

    private static string Screen()
    {
        // The line lists the scene, the names of the visible buttons, each visible text as name:
        // text, and counts of blocks, power-ups and shots, all among active objects only.
        var shown = Engine.Objects.Where(o => o.activeInHierarchy).ToList();
        string screen = Engine.Scene + " | buttons: " + string.Join(" ", shown.Where(o => o.GetComponent<Button>() != null).Select(o => o.name))
            + string.Concat(shown.Where(o => o.GetComponent<Text>() != null).Select(o => " | " + o.name + ": " + o.GetComponent<Text>().text))
            + " | blocks " + shown.Count(o => o.tag == "block") + ", power-ups " + shown.Count(o => o.tag == "powerMore1")
            + ", shots " + shown.Count(o => o.GetComponent<ShootController>() != null);
        GameObject player = Find("Player"), alert = Find("AlertBar");
        // The cannon's z turn, printed with at most one decimal. The angle keeps its sign, so an
        // aim of -18.43 prints -18.4.
        screen += player == null ? "" : " | cannon " + player.transform.rotation.eulerAngles.z.ToString("0.#") + " deg";
        screen += alert == null ? "" : " | alert " + (alert.GetComponent<Animator>().GetBool("alert") ? "on" : "off");
        // Each active object whose name ends in Panel is listed, so a shown LosePanel or
        // StartPanel appears. time stopped means timeScale is 0.
        return screen + string.Concat(shown.Where(o => o.name.EndsWith("Panel")).Select(o => " | " + o.name + " shown"))
            + (Time.timeScale == 0 ? " | time stopped" : "");
    }

    // The play area (x -9..9, y -12.5..10.5) a character a cell of 1.5 by 1.25: # block,
    // + power-up, * shot, A cannon.
    private static string Look()
    {
        // 19 rows of 12 cells, all dots at first, with row 0 at the top (y 10.5 down to 9.25).
        char[][] rows = Enumerable.Range(0, 19).Select(i => new string('.', 12).ToCharArray()).ToArray();
        foreach (GameObject o in Engine.Objects.Where(o => o.activeInHierarchy))
        {
            // Tags are checked before the shot script. Anything else gives a space and is not
            // drawn, and a later object overwrites an earlier one in the same cell.
            char c = o.tag == "block" ? '#' : o.tag == "powerMore1" ? '+' : o.tag == "Player" ? 'A' : o.GetComponent<ShootController>() != null ? '*' : ' ';
            // For example, a block at x -8.25, y 9.75 gives column floor(0.75 / 1.5) = 0 and row
            // floor(0.75 / 1.25) = 0, the top left cell.
            int column = (int)Math.Floor((o.transform.position.x + 9) / 1.5f), row = (int)Math.Floor((10.5f - o.transform.position.y) / 1.25f);
            // Objects outside the area, such as a shot past an edge, are left out rather than
            // clamped.
            if (c != ' ' && column >= 0 && column < 12 && row >= 0 && row < 19) rows[row][column] = c;
        }

        return string.Join("\n", rows.Select(r => new string(r))) + "\n";
    }

    /// <summary>
    /// The GameObject constructor adds the object to Engine.Objects, so it is at once part of the
    /// scene. x and y are local, that is, relative to the parent when one is given.
    /// </summary>
    private static GameObject Make(string name, float x, float y, string tag = "Untagged", GameObject parent = null)
    {
        var o = new GameObject(name) { tag = tag };
        o.transform.parent = parent?.transform;
        o.transform.localPosition = new Vector3(x, y);
        return o;
    }

    /// <summary>
    /// The collider is a box of that width and height centred on the object. trigger decides
    /// whether contacts send OnTriggerEnter2D or OnCollisionEnter2D.
    /// </summary>
    private static GameObject Box(string name, float x, float y, float width, float height, bool trigger, string tag = "Untagged")
    {
        GameObject o = Make(name, x, y, tag);
        BoxCollider2D box = o.AddComponent<BoxCollider2D>();
        box.size = new Vector2(width, height);
        box.isTrigger = trigger;
        return o;
    }

    // A prefab: an asset outside the scene, with a body, that Instantiate copies into it.
    private static GameObject Prefab(GameObject o)
    {
        // Once out of Engine.Objects, the prefab is never stepped, drawn, counted or found, so its
        // scripts don't run. Only copies made by Instantiate are in the scene.
        Engine.Objects.Remove(o);
        // Copies get the body too, since Instantiate copies every component but the Transform. The
        // engine moves only objects with a Rigidbody2D, by their velocity.
        o.AddComponent<Rigidbody2D>();
        return o;
    }

    private static Text Label(string name, GameObject parent = null) => Make(name, 0, 0, "Untagged", parent).AddComponent<Text>();

    private static GameObject MakeButton(string name, Action onClick, GameObject parent = null)
    {
        GameObject o = Make(name, 0, 0, "Untagged", parent);
        o.AddComponent<Button>().onClick = onClick;
        return o;
    }

    // Shows world x -9..9, y -13.5..11.5 on a screen of 720 by 1000 pixels, 40 pixels a unit.
    private static void MakeCamera()
    {
        // Orthographic size 12.5 shows 25 units over 1000 pixels, 40 to a unit, centred on y -1.
        // So world (5, 4) is pixel (5·40 + 360, 5·40 + 500) = (560, 700).
        Make("Main Camera", 0, -1, "MainCamera").AddComponent<Camera>().orthographicSize = 12.5f;
    }

    private static void MainMenuScene()
    {
        // Each menu button calls the matching method of a MainMenu on its own object.
        MainMenu menu = Make("MainMenu", 0, 0).AddComponent<MainMenu>();
        MakeButton("Classic", menu.ClassicButton);
        MakeButton("Endless", menu.EndlessButton);
        MakeButton("Puzzle", menu.PuzzleButton);
    }

    private static void ClassicGame()
    {
        MakeCamera();
        GameController gc = Make("GameController", 0, 0, "GameController").AddComponent<GameController>();
        // The tests' timings rest on these values, such as blocks falling 0.5 a second and at most
        // 5 shots.
        gc.blockVelocity = 0.5f;
        gc.shootVelocity = 20;
        gc.initBlockDensity = 0.3f;
        gc.maxShoots = 5;
        gc.changeLevelBlocks = 20;

        // The cannon sits at y -11, and its ShootSpawn child is 1.5 above it, so the tip turns
        // with it: at a turn of 75° the tip is at x -1.45, y -10.61.
        gc.player = Make("Player", 0, -11, "Player");
        PlayerController pc = gc.player.AddComponent<PlayerController>();
        gc.player.AddComponent<LineRenderer>();
        // The controller and the cannon share one spawn transform and, below, one shot prefab.
        gc.shootSpawn = pc.shootSpaw = Make("ShootSpawn", 0, 1.5f, "Untagged", gc.player).transform;
        // The spawn is the centre of the play area's top left cell, at x -8.25, y 9.75.
        gc.blockSpawn = Make("BlockSpawn", -8.25f, 9.75f).transform;
        // y -9.5 is the tip's height when the cannon points straight up.
        gc.lostPosition = Make("LostPosition", 0, -9.5f).transform;

        gc.shoot = pc.shoot = Prefab(Box("Shoot", 0, 0, 0.5f, 0.5f, false));
        gc.shoot.AddComponent<ShootController>();
        gc.block = Prefab(Box("Block", 0, 0, 1.25f, 1.25f, false, "block"));
        gc.block.AddComponent<BlockController>();
        gc.powerMore1 = Prefab(Box("PowerMore1", 0, 0, 1.25f, 1.25f, true, "powerMore1"));
        gc.powerMore1.AddComponent<PowerController>();
        gc.powerMore1.AddComponent<Animator>();

        // Trigger edges just outside the play area remove the shots that miss.
        Box("LeftEdge", -9.5f, -1, 1, 25, true);
        // Each edge box's inner face lies on the play area's border: x ±9 at the sides, y 10.5 at
        // the top and -12.5 at the bottom, the same area Look draws.
        Box("RightEdge", 9.5f, -1, 1, 25, true);
        Box("TopEdge", 0, 11, 20, 1, true);
        Box("BottomEdge", 0, -13, 20, 1, true);

        gc.scoreText = Label("Score");
        // The fire button's label, FireText, is its child, and the tests read the shot count from
        // it.
        gc.fireButtonText = Label("FireText", MakeButton("Fire", gc.FireShoot));
        MakeButton("Pause", gc.PauseGame);
        gc.alertBar = Make("AlertBar", 0, 0);
        gc.alertBar.AddComponent<Animator>();
        // The lose panel starts hidden, and so do its LoseText and Retry children, since
        // activeInHierarchy follows the parent.
        gc.losePanel = Make("LosePanel", 0, 0);
        gc.losePanel.SetActive(false);
        gc.loseScoreText = Label("LoseText", gc.losePanel);
        MakeButton("Retry", gc.RetryGame, gc.losePanel);

        GameObject startPanel = Make("StartPanel", 0, 0);
        // The start panel's MainController gets the panel itself as InitPanel. Play calls
        // MainMenuClassigGame, after which the tests find the panel gone.
        MainController mc = startPanel.AddComponent<MainController>();
        mc.InitPanel = startPanel;
        MakeButton("Play", mc.MainMenuClassigGame, startPanel);
    }

    private static void EndlessGame()
    {
        MakeCamera();
        // Endless mode has no cannon or edges, only a grid controller, a block prefab without a
        // collider and five spawn points.
        GridController grid = Make("GridController", 0, 0).AddComponent<GridController>();
        grid.downTime = 1;
        grid.block = Prefab(Make("Block", 0, 0, "block"));
        // Spawn points at x -6, -3, 0, 3 and 6, all at the top height of 9.75.
        grid.spawBlock = new[] { -6f, -3f, 0f, 3f, 6f }.Select(x => Make("SpawnPoint", x, 9.75f)).ToArray();
    }
}
