/*
 * Runs one round of a block-shooting game: Start measures the play area in screen pixels and calls
 * StartNewGame, which resets score, level, shot limit and prefab speeds and destroys every object
 * left from the last round. Each running frame, Update finds the lowest and highest block, raises
 * the alert or ends the game, and then either adds a new row or waits for the field to clear
 * before levelling up. After that it aims the player from touch or mouse. Shots, blocks and powers
 * are tracked in three lists, and ShootController reports hits back through DestroyBlock,
 * DestroyShoot and GetPower, which keep those lists and the score in step.
 */
using GoogleMobileAds.Api;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class GameController : MonoBehaviour
{
	/// <summary>
	/// Values of gameState; only STATE_BEGIN lets Update and FireShoot act.
	/// </summary>
	private const int STATE_BEGIN = 1;
	private const int STATE_PAUSE = 2;
	private const int STATE_LOSE = 3;

    #region CONFIGURATION_VARIABLES
    /// <summary>
    /// Applied to the prefabs on each new game; blockVelocity is also the base that ChangeLevel
    /// adds to.
    /// </summary>
    public float blockVelocity;
    public float shootVelocity;
    public float initBlockDensity;
    /// <summary>
    /// Limit on shots in flight at once; GetPower raises it during a round and StartNewGame
    /// restores it from initMaxShoots.
    /// </summary>
    public int maxShoots;
    /// <summary>
    /// Both the number of blocks generated per level and the score needed per level; Update divides
    /// by it, so it must not be zero.
    /// </summary>
    public int changeLevelBlocks;
    #endregion

    #region VARIABLES
    private int gameState;

    private int score;
    private int level;

    /// <summary>
    /// Lowest and highest block y for this frame, recomputed by CalculateMinMaxY before any use.
    /// </summary>
    private float minY;
    private float maxY;

    // Game variables
    private int blocksToNextLevel;
    private float blockDensity;
    private int initMaxShoots;
    #endregion

    #region GAMEOBJECTS
    public GameObject player;
    public GameObject shoot;
    public GameObject block;
    public GameObject powerMore1;

    public Transform blockSpawn;
    public Transform shootSpawn;
    public Transform lostPosition;
    #endregion

    #region OBJECTS_CONTROLER
    /// <summary>
    /// Every spawned object is added here so StartNewGame can destroy it; shots count against
    /// maxShoots while listed, and listed blocks hold back a level change.
    /// </summary>
    private List<GameObject> spawnedBlocks;
    private List<GameObject> spawnedShoots;
    private List<GameObject> spawnedPowers;
    #endregion

    #region GAME_VIEWS
    public Text scoreText;
    /// <summary>
    /// Screen-pixel rectangle of the play area; touch and mouse positions outside it are ignored.
    /// </summary>
    private Rect gridRect;
    public Text fireButtonText;
    public Text loseScoreText;
    #endregion

    // ADS
    private BannerView bannerView;

    #region PANELS
    public GameObject losePanel;
    public GameObject alertBar;
    #endregion

    #region PRIVATE_METHODS
    void RequestBanner()
    {
        string adUnitId = "YOUR_AD_UNIT_ID";
        // Drops any banner from an earlier round, since StartNewGame requests a fresh one each
        // time.
        this.bannerView?.Destroy();

        // Create a banner at the top of the screen.
        this.bannerView = new BannerView(adUnitId, AdSize.Banner, AdPosition.Top);
        // Create an empty ad request.
        AdRequest request = new AdRequest.Builder().Build();
        // Load the banner with the request.
        this.bannerView.LoadAd(request);
        this.bannerView.OnAdLoaded += this.HandleOnAdLoaded;
    }

    public void HandleOnAdLoaded(object sender, System.EventArgs args)
    {
        MonoBehaviour.print("HandleAdLoaded event received");
    }
    #endregion

    // Init game controller
    void Start()
    {
        string appId = "YOUR_ADMOB_APP_ID";
        MobileAds.Initialize(appId);

        spawnedBlocks = new List<GameObject>();
        spawnedShoots = new List<GameObject>();
        spawnedPowers = new List<GameObject>();

        // Converts the world region from (-9, -12.5) to (9, 10.5) into screen pixels; Abs keeps
        // the width and height positive.
        Vector3 minScreen = Camera.main.WorldToScreenPoint(new Vector3(-9.0f, -12.5f));
        Vector3 maxScreen = Camera.main.WorldToScreenPoint(new Vector3(9.0f, 10.5f));

        float w = Mathf.Abs(maxScreen.x - minScreen.x);
        float h = Mathf.Abs(maxScreen.y - minScreen.y);

        gridRect = new Rect(minScreen.x, minScreen.y, w, h);

        // Kept before the first round so each new game can undo power-up increases to maxShoots.
        this.initMaxShoots = this.maxShoots;
        this.StartNewGame();
    }

    void UpdateFireCount()
    {
        // Shots left: with maxShoots 3 and one shot in flight this shows 2.
        fireButtonText.text = (this.maxShoots - spawnedShoots.Count).ToString();
    }

    private void StartNewGame()
    {
        this.RequestBanner();

        this.gameState = STATE_BEGIN;

        // Game variables
        this.level = 0;
        this.score = 0;
        this.blocksToNextLevel = this.changeLevelBlocks;
        this.blockDensity = this.initBlockDensity;
        this.maxShoots = this.initMaxShoots;

        // Removes every leftover object of the last round before the lists are emptied.
        foreach (GameObject spawnedBlock in spawnedBlocks)
        {
            Destroy(spawnedBlock);
        }

        foreach (GameObject spawnedShoot in spawnedShoots)
        {
            Destroy(spawnedShoot);
        }

        foreach (GameObject spawnedPower in spawnedPowers)
        {
            Destroy(spawnedPower);
        }

        spawnedBlocks.Clear();
        spawnedShoots.Clear();
        spawnedPowers.Clear();

        // Sets speed on the prefabs, so only instances created afterwards take it.
        this.SetShootVelocity(this.shootVelocity);
        this.SetBlockVelocity(this.blockVelocity);

        this.UpdateScore();

        // Undoes the freeze set by LoseGame or PauseGame.
        Time.timeScale = 1;
    }

    private void SetShootVelocity(float speed)
    {
        this.shoot.GetComponent<ShootController>().speed = speed;
    }

    private void SetBlockVelocity(float speed)
    {
        this.block.GetComponent<BlockController>().speed = speed;
        this.powerMore1.GetComponent<PowerController>().speed = speed;
    }

    // Update is called once per frame
    void Update()
    {
        // Paused or lost rounds skip all logic, including input.
        if (this.gameState != STATE_BEGIN) return;

        this.CalculateMinMaxY();

        this.AlertBarControl();

        // A block sinking below lostPosition ends the round; with no blocks, minY is the spawn
        // height.
        if (minY < this.lostPosition.position.y)
        {
            this.LoseGame();
        }

        // Level comes from score: score 45 with changeLevelBlocks 20 gives level 2, and power
        // pickups add 10 points that can push it over a boundary.
        int newLevel = score / this.changeLevelBlocks;

        if (newLevel > this.level)
        {
            // Once the threshold is passed no rows are added, and the level changes only after
            // every block is cleared.
            if (spawnedBlocks.Count <= 0) this.ChangeLevel(newLevel);
        }
        else
        {
            this.RowControl();
        }

        UpdateFireCount();
        this.TouchInput();
        this.MouseInput();
    }

    /// <summary>
    /// Density cycles with level: level 7 gives initBlockDensity + 0.2 and level 10 goes back to +
    /// 0. Velocity gains 1 every five levels because level / 5 is integer division, so level 7 adds
    /// 1.
    /// </summary>
    private void ChangeLevel(int newLevel)
    {
        this.level = newLevel;
        this.blocksToNextLevel = this.changeLevelBlocks;
        this.blockDensity = this.initBlockDensity + (this.level % 5) / 10.0f;

        float velocity = this.blockVelocity + Mathf.Floor(this.level / 5);

        this.SetBlockVelocity(velocity);
    }

    /// <summary>
    /// Starts maxY one row (1.25) below the spawn, so an empty field reads as room for a new row.
    /// </summary>
    private void CalculateMinMaxY()
    {
        this.minY = this.blockSpawn.position.y;
        this.maxY = this.blockSpawn.position.y - 1.25f;

        foreach (GameObject block in spawnedBlocks)
        {
            if (block.transform.position.y < this.minY)
            {
                this.minY = block.transform.position.y;
            }

            if (block.transform.position.y > this.maxY)
            {
                this.maxY = block.transform.position.y;
            }
        }
    }

    private void RowControl()
    {
        // A new row is added once the highest block has moved a full row height below the spawn
        // point.
        if (this.maxY <= this.blockSpawn.position.y - 1.25f)
        {
            this.GenerateBlockRow();
        }
    }

    private void GenerateBlockRow()
    {
        // Twelve columns 1.5 apart, starting at blockSpawn and going right.
        for (var x = 0; x < 12; x++)
        {
            Vector3 position = this.blockSpawn.position;
            position.x += x * 1.5f;

            // Stops producing blocks and powers once this level's block count is used up.
            if (this.blocksToNextLevel > 0)
            {
                if (Random.value < this.blockDensity)
                {
                    GameObject b = Instantiate(this.block, position, this.blockSpawn.rotation);

                    spawnedBlocks.Add(b);

                    this.blocksToNextLevel -= 1;
                } else if (Random.value <= 0.01f)
                {
                    // A cell with no block gets a power on a fresh draw, with about a 1 percent
                    // chance.
                    GameObject power = Instantiate(this.powerMore1, position, this.blockSpawn.rotation);

                    spawnedPowers.Add(power);
                }
            }
        }
    }

    public void DestroyBlock(GameObject b)
    {
        // The Contains check keeps a block hit by two shots from scoring twice.
        if (spawnedBlocks.Contains(b))
        {
            this.score++;

            this.UpdateScore();

            spawnedBlocks.Remove(b);
            Destroy(b);
        }
    }

    public void DestroyShoot(GameObject s)
    {
        if (spawnedShoots.Contains(s))
        {
            spawnedShoots.Remove(s);
            Destroy(s);
        }
    }

    /// <summary>
    /// Gives one extra shot slot and 10 points.
    /// </summary>
    public void GetPower(GameObject p)
    {
        this.maxShoots++;

        this.score += 10;

        this.UpdateScore();

        // Stops further trigger hits while the power flies to the player.
        p.GetComponent<BoxCollider2D>().enabled = false;

        p.GetComponent<PowerController>().power();

        // Removed without Destroy here; PowerController destroys the object itself after its
        // animation.
        if (spawnedPowers.Contains(p))
        {
            spawnedPowers.Remove(p);
        }
    }

    public void PauseGame()
    {
        // Toggles: a running game pauses, and any other state switches to running.
        if (this.gameState == STATE_BEGIN)
        {
            this.gameState = STATE_PAUSE;
            Time.timeScale = 0;
        }
        else
        {
            this.gameState = STATE_BEGIN;
            Time.timeScale = 1;
        }
    }

    public void LoseGame()
    {
        this.gameState = STATE_LOSE;

        Time.timeScale = 0;

        loseScoreText.text = "Score: " + this.score.ToString();
        losePanel.SetActive(true);
    }

    public void RetryGame()
    {
        losePanel.SetActive(false);
        this.StartNewGame();
    }

    private void UpdateScore()
    {
        scoreText.text = score.ToString();
    }

    private void TouchInput()
    {
        foreach (Touch finger in Input.touches)
        {
            // Touches outside the play area, and ended or cancelled ones, are skipped; touch only
            // aims, and firing goes through FireShoot.
            if (!this.gridRect.Contains(finger.position)) continue;
            if (finger.phase == TouchPhase.Canceled) continue;
            if (finger.phase == TouchPhase.Ended) continue;

            Vector2 direction = finger.position;

            Vector3 playerScreenPos = Camera.main.WorldToScreenPoint(player.transform.position);

            direction.x -= playerScreenPos.x;
            direction.y -= playerScreenPos.y;

            // Angle measured from straight up: pointing up gives 0 and pointing right gives -90.
            float newRot = Mathf.Atan2(direction.y, direction.x) * Mathf.Rad2Deg - 90.0f;

            // Clamps to ±75 degrees. Angles below -180 come from aiming down-left, so (-1, -1)
            // gives -225 and snaps to 75, while down-right (1, -1) gives -135 and snaps to -75.
            if (newRot < -75.0f && newRot > -180.0f)
            {
                newRot = -75.0f;
            }
            else if ((newRot > 75.0f) || (newRot < -180.0f))
            {
                newRot = 75.0f;
            }

            player.transform.rotation = Quaternion.Euler(new Vector3(0, 0, newRot));
        }
    }

    private void MouseInput()
    {
        // Mouse aiming uses the same clamp as touch, and a left click inside the area also fires.
        if (!this.gridRect.Contains(Input.mousePosition)) return;

        Vector3 mousePos = Input.mousePosition;
        Vector3 playerScreenPos = Camera.main.WorldToScreenPoint(player.transform.position);

        mousePos.z = playerScreenPos.z;

        mousePos.x -= playerScreenPos.x;
        mousePos.y -= playerScreenPos.y;

        float newRot = Mathf.Atan2(mousePos.y, mousePos.x) * Mathf.Rad2Deg - 90.0f;

        if (newRot < -75.0f && newRot > -180.0f)
        {
            newRot = -75.0f;
        }
        else if ((newRot > 75.0f) || (newRot < -180.0f))
        {
            newRot = 75.0f;
        }

        player.transform.rotation = Quaternion.Euler(new Vector3(0, 0, newRot));

        if (Input.GetMouseButtonDown(0))
        {
            this.FireShoot();
        }
    }

    public void FireShoot()
    {
        // Caps shots in flight at maxShoots; a shot frees its slot only through DestroyShoot.
        if (this.gameState != STATE_BEGIN || spawnedShoots.Count >= this.maxShoots) return;

        GameObject s = Instantiate(this.shoot, shootSpawn.position, shootSpawn.rotation);

        spawnedShoots.Add(s);
    }

    private void AlertBarControl()
    {
        Animator alert = alertBar.GetComponent<Animator>();

        // The alert turns on once the lowest block is below world y 0.
        if (this.minY < 0)
        {
            alert.SetBool("alert", true);
        }
        else
        {
            alert.SetBool("alert", false);
        }
    }
}
