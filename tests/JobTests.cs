// One test a job of shared/JOBS.md, through play/, with the rules it rests on.
using System.IO;
using System.Linq;
using System.Reflection;
using UnityEngine;
using UnityEngine.UI;
using Xunit;
using static Play;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

public class JobTests
{
    /// <summary>
    /// Seeding first makes the rows of blocks repeatable. Start goes back to the menu, Classic
    /// loads the scene and Play starts the round.
    /// </summary>
    private static GameController Classic(int seed = 1)
    {
        Random.InitState(seed);
        Start();
        Run("press Classic");
        Run("press Play");
        return Find("GameController").GetComponent<GameController>();
    }

    /// <summary>
    /// Searches Engine.Objects with inactive objects included. Prefabs are not there, so only
    /// copies count.
    /// </summary>
    private static GameObject[] Tagged(string tag) => Engine.Objects.Where(o => o.tag == tag).ToArray();

    private static GameObject[] Shots() => Engine.Objects.Where(o => o.GetComponent<ShootController>() != null).ToArray();

    private static string Text(string name) => Find(name).GetComponent<Text>().text;

    /// <summary>
    /// The angle in degrees, with left positive, so a turn to the right gives a negative value.
    /// </summary>
    private static float Angle() => Find("Player").transform.rotation.eulerAngles.z;

    // Touches, moves or clicks at the pixel of a world point on the screen of play/'s camera.
    private static string At(string command, float x, float y) => Run(command + " " + (x * 40 + 360) + " " + ((y + 1) * 40 + 500));

    [Fact]
    public void Job01_MenuButtonsLoadTheirModes()
    {
        // Start reloads the menu each time, since pressing a mode button replaces its scene.
        foreach ((string button, string scene) in new[] { ("Classic", "ClassicGame"), ("Endless", "EndlessGame"), ("Puzzle", "PuzzleGame") })
        {
            Start();
            Run("press " + button);
            Assert.Equal(scene, Engine.Scene);
        }
    }

    [Fact]
    public void Job02_PlayHidesTheStartPanel()
    {
        Start();
        Run("press Classic");
        Assert.NotNull(Find("StartPanel"));
        Run("press Play");
        // Find skips inactive objects, so null here means the panel is hidden or gone.
        Assert.Null(Find("StartPanel"));
    }

    [Fact]
    public void Job03_RowsAppearAndFall()
    {
        Classic();
        GameObject[] first = Tagged("block");
        // With seed 1 the first row has five blocks.
        Assert.Equal(5, first.Length);
        Run("wait 1");
        // After 60 frames at 0.5 a second, the row has fallen from 9.75 to 9.25.
        Assert.All(first, b => Assert.Equal(9.25f, b.transform.position.y, 1));
        Run("wait 1.6");
        // By 2.6 seconds a second row has been added, eight blocks in all for this seed.
        Assert.Equal(8, Tagged("block").Length);
    }

    [Fact]
    public void Job04_TouchTurnsTheCannonWithinItsLimits()
    {
        Classic();
        LineRenderer line = Find("Player").GetComponent<LineRenderer>();
        Assert.Equal(Find("Player").transform.position, line.GetPosition(0));
        Assert.Equal("Foreground", line.sortingLayerName);
        // From the cannon at (0, -11), the point (5, 4) is 5 right and 15 up: atan(5/15) = 18.43°,
        // negative because it is to the right.
        At("touch", 5, 4);
        Assert.Equal(-18.43f, Angle(), 2);
        // (-8, -10) lies 8 left and 1 up, about 83°, so the turn is held at the 75° limit. (8,
        // -10) mirrors it to -75.
        At("touch", -8, -10);
        Assert.Equal(75, Angle());
        At("touch", 8, -10);
        Assert.Equal(-75, Angle());
        // A point below the cannon also stops at the limit on its side rather than turning past
        // it.
        At("touch", -2, -12);
        Assert.Equal(75, Angle());
        // Outside the play area, ended or cancelled: ignored.
        Run("touch 700 20");
        // Ended and cancelled touches at pixel (560, 700), world (5, 4), which would give -18.43
        // if they were taken.
        Input.touches = new[] { TouchPhase.Ended, TouchPhase.Canceled }.Select(p => new Touch { position = new Vector2(560, 700), phase = p }).ToArray();
        Run("wait 0");
        Assert.Equal(75, Angle());
    }

    [Fact]
    public void Job05_MouseTurnsTheCannonAndClickFires()
    {
        Classic();
        // Moving the mouse turns the cannon but fires nothing. A click both turns and fires in the
        // same frame.
        At("mouse", 5, 4);
        Assert.Equal(-18.43f, Angle(), 2);
        Assert.Empty(Shots());
        At("click", -8, -10);
        Assert.Equal(75, Angle());
        Assert.Single(Shots());
    }

    [Fact]
    public void Job06_FireShootsFromTheTipAlongTheAimUpToTheCap()
    {
        Classic();
        At("touch", -8, -10);
        Run("press Fire");
        Run("wait 0");
        // One shot fired leaves 4 of the 5 on the label.
        Assert.Equal("4", Text("FireText"));
        // 20 units a second along a 75° aim gives -20 · sin 75° = -19.32.
        Assert.Equal(-19.32f, Shots().Single().GetComponent<Rigidbody2D>().velocity.x, 2);
        // Five more presses still leave only five shots in flight, the cap set by maxShoots.
        for (int i = 0; i < 5; i++)
        {
            Run("press Fire");
        }

        Assert.Equal(5, Shots().Length);
    }

    [Fact]
    public void Job07_HitBlockScoresOnceEvenWhenHitTwiceInOneFrame()
    {
        GameController gc = Classic();
        GameObject block = Tagged("block")[0];
        // Aiming 0.6 below the block's centre points the cannon straight at it, and 1.5 seconds
        // lets the shot reach it.
        At("click", block.transform.position.x, block.transform.position.y - 0.6f);
        Run("wait 1.5");
        Assert.Equal("1", Text("Score"));
        Assert.DoesNotContain(block, Engine.Objects);
        Assert.Empty(Shots());

        block = Tagged("block")[0];
        // Two shots placed on the same block meet it in the same contact pass, and the score must
        // still rise by only one.
        Object.Instantiate(gc.shoot, block.transform.position, block.transform.rotation);
        Object.Instantiate(gc.shoot, block.transform.position, block.transform.rotation);
        Run("wait 0");
        Assert.Equal("2", Text("Score"));
    }

    [Fact]
    public void Job08_CaughtPowerUpScoresAddsAShotAndFliesToTheCannon()
    {
        // Seed 17 puts one power-up in the first row.
        GameController gc = Classic(17);
        GameObject power = Tagged("powerMore1").Single();
        At("click", power.transform.position.x, power.transform.position.y - 0.6f);
        Run("wait 1");
        // A caught power-up is worth 10 points. Half a second later the label shows one more shot,
        // 6.
        Assert.Equal("10", Text("Score"));
        Run("wait 0.5");
        Assert.Equal("6", Text("FireText"));
        Assert.Equal(Find("Player").transform.position, power.transform.position);
        // It then sits on the cannon with its anim bool set, and is gone a second later.
        Assert.True(power.GetComponent<Animator>().GetBool("anim"));
        Assert.Contains(power, Engine.Objects);
        Run("wait 1");
        Assert.DoesNotContain(power, Engine.Objects);
        // A new round puts the count back to 5.
        gc.RetryGame();
        Run("wait 0");
        Assert.Equal("5", Text("FireText"));
    }

    [Fact]
    public void Job09_MissedShotIsRemovedAtTheEdge()
    {
        Classic();
        At("touch", -8, -10);
        Run("press Fire");
        // Fired at 75°, the shot leaves the tip at x -1.45 and moves left at 19.32 a second. It
        // overlaps the left edge box from x -8.75, after about 0.38 seconds, and the count returns
        // to 5.
        Run("wait 0.5");
        Assert.Empty(Shots());
        Assert.Equal("5", Text("FireText"));
    }

    [Fact]
    public void Job10_LevelWaitsForAnEmptyFieldThenRaisesDensityAndSpeed()
    {
        GameController gc = Classic(2);
        Run("wait 5");
        GameObject[] blocks = Tagged("block");
        Assert.Equal(7, blocks.Length);
        // With a threshold of one, a single destroyed block is enough. Still, no new row comes
        // while blocks remain, so three seconds later there are 6.
        gc.changeLevelBlocks = 1;
        gc.DestroyBlock(blocks[0]);
        Run("wait 3");
        Assert.Equal(6, Tagged("block").Length);

        foreach (GameObject b in blocks)
        {
            gc.DestroyBlock(b);
        }

        // Once the field is empty, the next row starts the new level: density goes from 0.3 to 0.5
        // and blocks fall at 1.5. The private field is read by reflection.
        Run("wait 0.1");
        Assert.Equal(0.5f, (float)typeof(GameController).GetField("blockDensity", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(gc), 3);
        Assert.Equal(-1.5f, Tagged("block")[0].GetComponent<Rigidbody2D>().velocity.y, 3);
    }

    [Fact]
    public void Job11_AlertIsOnWhileTheLowestBlockIsBelowZero()
    {
        GameController gc = Classic();
        Animator alert = Find("AlertBar").GetComponent<Animator>();
        // The first row starts at y 9.75 and falls 0.5 a second, so it is at 0.25 at 19 seconds
        // and at -0.25, below zero, at 20.
        Run("wait 19");
        Assert.False(alert.GetBool("alert"));
        Run("wait 1");
        Assert.True(alert.GetBool("alert"));
        // Removing every block below zero turns the alert off again on the next frame.
        foreach (GameObject b in Tagged("block").Where(b => b.transform.position.y < 0))
        {
            gc.DestroyBlock(b);
        }

        Run("wait 0");
        Assert.False(alert.GetBool("alert"));
    }

    [Fact]
    public void Job12_BlockPastTheLostPositionLosesAndStopsFiring()
    {
        GameController gc = Classic();
        // One destroyed block gives a score of 1 to read on the lose text.
        gc.DestroyBlock(Tagged("block")[0]);
        // The row falls from 9.75 to the lost position at -9.5 in 19.25 / 0.5 = 38.5 seconds, so
        // there is no loss at 38 and a loss by 39.
        Run("wait 38");
        Assert.Null(Find("LosePanel"));
        Run("wait 1");
        Assert.Equal("Score: 1", Text("LoseText"));
        Assert.Equal(0, Time.timeScale);
        Run("press Fire");
        Assert.Empty(Shots());
    }

    [Fact]
    public void Job13_PauseStopsTheRoundUntilPressedAgain()
    {
        Classic();
        GameObject block = Tagged("block")[0];
        float y = block.transform.position.y;
        // While paused, touches and Fire are ignored and blocks keep still. The second press
        // resumes the fall.
        Run("press Pause");
        At("touch", -8, -10);
        Run("press Fire");
        Run("wait 1");
        Assert.Equal(y, block.transform.position.y);
        Assert.Equal(0, Angle());
        Assert.Empty(Shots());
        Run("press Pause");
        Run("wait 1");
        Assert.True(block.transform.position.y < y);
    }

    [Fact]
    public void Job14_RetryStartsANewRound()
    {
        GameController gc = Classic();
        gc.DestroyBlock(Tagged("block")[0]);
        // 40 seconds is past the loss at 38.5, so Retry is on the screen.
        Run("wait 40");
        Run("press Retry");
        Assert.Null(Find("LosePanel"));
        Assert.Equal("0", Text("Score"));
        Assert.Equal(1, Time.timeScale);
        // Every block is part of a new row at the spawn height of 9.75.
        Assert.All(Tagged("block"), b => Assert.True(b.transform.position.y > 9.7f));
    }

    [Fact]
    public void Job15_EachRoundLoadsABanner()
    {
        var output = new StringWriter();
        // Console output is captured. Each loaded banner prints the handler's message once, so the
        // first round and the retry give two.
        System.Console.SetOut(output);
        Classic().RetryGame();
        Assert.Equal(2, output.ToString().Split("HandleAdLoaded event received").Length - 1);
    }

    [Fact]
    public void Job16_GridMovesBlocksDownThenAddsOne()
    {
        Start();
        Run("press Endless");
        // The endless grid starts with one block at one of the five spawn points.
        GameObject first = Tagged("block").Single();
        Assert.Contains(first.transform.position.x, new[] { -6f, -3f, 0f, 3f, 6f });
        Run("wait 1.1");
        Assert.Equal(2, Tagged("block").Length);
        // After one downTime the block has moved down 1.25, from 9.75 to 8.5, and a new block is
        // added.
        Assert.Equal(8.5f, first.transform.position.y);
    }

    [Fact]
    public void Job17_MoverFliesAlongItsFacingUntilATrigger()
    {
        Start();
        var body = new GameObject("Mover");
        // A turn of 90° makes up point to -x, so at speed 6 half a second carries the body to x
        // -3.
        body.transform.rotation = Quaternion.Euler(new Vector3(0, 0, 90));
        body.AddComponent<Rigidbody2D>();
        body.AddComponent<BoxCollider2D>();
        body.AddComponent<Mover>().speed = 6;
        Run("wait 0.5");
        Assert.Equal(-3, body.transform.position.x, 2);
        var wall = new GameObject("Wall");
        wall.transform.position = new Vector3(-5, 0);
        // The trigger at x -5 overlaps the body, both boxes 1 wide, once the body passes x -4. The
        // body is then destroyed.
        wall.AddComponent<BoxCollider2D>().isTrigger = true;
        Run("wait 0.5");
        Assert.DoesNotContain(body, Engine.Objects);
    }
}
