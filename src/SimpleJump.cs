/*
 * Runs a 2D platformer player and the level loop around it. Update turns keyboard input into
 * running, double jumps, animation flags and debug keys, and trigger contacts handle fruit,
 * enemies, traps and the level exit. A death reloads the current layout from JSON, while a
 * completion builds a new level from a shared set of generation fields (counts, distances and the
 * MinX2/MaxX2/MinY2/MaxY2 bounds). Those fields change either by a rule-based difficulty step or
 * by a row read from a CSV file. Deaths per finished level go into totalAttempts, and on the exit
 * trigger the average of the last five picks between those two paths. Every rebuild goes through
 * TransitionController.PerformWithTransition, and PlacePlayer is called right after that coroutine
 * is started, not from inside its callback.
 */
using System;
using System.IO;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using System.Collections;
using System.Diagnostics;
using System.Linq;
using System.Collections.Generic;

/// <summary>
/// Counters such as time, fruit, kills, deaths and level are copied into UI Text fields by hand, so
/// every place that changes a counter also rewrites its label.
/// </summary>
public class SimpleJump : MonoBehaviour
{


    private Rigidbody2D rb;
    private Animator animator;
    private Vector3 initialPosition;
    /// <summary>
    /// Time.time at which the current level's clock started. Update shows Time.time minus this
    /// value. It is reset only on completion and on the G and T keys, so dying does not restart the
    /// clock.
    /// </summary>
    private float levelStartTime;
    /// <summary>
    /// Counts trigger entries with objects tagged Obstacle. It is zeroed in Start and again on each
    /// death through ResetPlayer.
    /// </summary>
    private int obstacleContacts;
    /// <summary>
    /// Layers that count as ground for the box cast in IsGrounded.
    /// </summary>
    [SerializeField] private LayerMask jumpableGround;
    /// <summary>
    /// Whole seconds of the current level, floored from timeElapsed each frame. It is serialized so
    /// it shows in the Inspector along with the counters below.
    /// </summary>
    [SerializeField] private int TimeCount;
    [SerializeField] private int CollectibleCount;
    [SerializeField] private int killCount;
    /// <summary>
    /// Deaths within the current level. It is pushed into totalAttempts and zeroed when the level
    /// is completed.
    /// </summary>
    [SerializeField] private int DeathCount;
    /// <summary>
    /// Set to 1 in Start whatever the Inspector holds, then raised by one on each completion path.
    /// </summary>
    [SerializeField] private int LevelCount;


    public GameObject ninaFrogPrefab;
    public PythonRunner pythonRunner;
    public DataRecorder dataRecorder;




    /// <summary>
    /// Horizontal speed at full axis input. Keyboard raw axis values are -1, 0 or 1, so the x
    /// velocity becomes -10, 0 or 10.
    /// </summary>
    private float moveSpeed = 10f;
    /// <summary>
    /// Set as the vertical velocity on a jump, replacing the old value instead of adding to it. An
    /// air jump made while falling therefore still starts at 5 upward.
    /// </summary>
    private float jumpForce = 5f;
    private bool isFacingRight = true;
    private float timeElapsed;
    /// <summary>
    /// Theme index handed to SetTheme. It steps 0, 1, ... 8 and then wraps to 0, so nine themes
    /// rotate.
    /// </summary>
    private int MapTheme = 0;


    private int maxJumpCount = 2;
    /// <summary>
    /// Starts at 1 and only rises, by one per rule-based step. The first such step makes it 2, and
    /// the modulo checks fire first at 3.
    /// </summary>
    private int Difficulty = 1;

    // Parameters for generating the level
    private float minPrefabDistance = 1.5f;
    /// <summary>
    /// The rule-based step raises these counts up to fixed caps, and ReadCSVAndAssignValues
    /// replaces each one whose CSV column parses.
    /// </summary>
    private int minRectangles = 4;
    private int maxRectangles = 5;
    private float targetAvgWidth = 3.0f;
    private float targetAvgHeight = 3.0f;
    private int numGoodPrefabs = 3;
    private int numBadPrefabs = 2;
    private float averageDistanceGood = 0.5f;
    private float averageDistanceBad = 3.5f;
    private int numberOfEnemies = 1;
    /// <summary>
    /// These bounds, together with MinX2 and MinY2, are the last four arguments to GenerateLevel.
    /// The rule-based step widens each one by one while it stays inside a fixed window.
    /// </summary>
    private int MaxX2 = 10;
    private int MaxY2 = 6;
    /// <summary>
    /// Holds DeathCount at each exit-trigger or P-key completion, oldest first, trimmed to the last
    /// 20. Its last five entries decide how the next level's parameters are chosen.
    /// </summary>
    private List<int> totalAttempts = new List<int>();

    [SerializeField] private Text CollectedText;
    [SerializeField] private Text DeathText;
    [SerializeField] private Text TimeText;
    [SerializeField] private Text KillText;
    [SerializeField] private Text LevelText;

    /// <summary>
    /// Summary labels filled at level end and on death, though on death only when dataRecorder is
    /// set. Start blanks them until then.
    /// </summary>
    [SerializeField] private Text TransitionCollectedText;
    [SerializeField] private Text TransitionDeathText;
    [SerializeField] private Text TransitionTimeText;
    [SerializeField] private Text TransitionKillText;

    //SpeechBubble
    public SpeechBubbleController speechBubbleController;

    [SerializeField] private AudioSource JumpAudio;
    [SerializeField] private AudioSource CollectAudio;
    [SerializeField] private AudioSource DieAudio;
    [SerializeField] private AudioSource FinishAudio;
    private bool isLevelCompleted = false;
    /// <summary>
    /// Seconds of uninterrupted downward velocity. Any frame that is not falling resets it to zero.
    /// </summary>
    private float fallTimer = 0f;
    private const float fallTimeForDeath = 3f;

    public Text statusText; // Text UI element to display the status
    /// <summary>
    /// Overwritten on every ReadCSVAndAssignValues call, which builds its own path.
    /// </summary>
    public string filePath; // Path to the CSV file
    /// <summary>
    /// Starts at -3 so the first finish sound plays even at Time.time 0, because 0 - (-3) = 3 meets
    /// the 3 s gap.
    /// </summary>
    private float lastTriggerTime = -3f;
    private float lastJumpTime;
    /// <summary>
    /// Jumps made since the last landing. Update zeroes it when the player is grounded and not
    /// rising.
    /// </summary>
    private int jumpCount;

    /// <summary>
    /// Its bounds size and place the box used by IsGrounded.
    /// </summary>
    private CapsuleCollider2D coll;

    // Reference to the LevelGenerator
    public LevelGenerator levelGenerator;
    public TransitionController transitionController;
    private int PathfindingObstacles = 0;    
    /// <summary>
    /// Stays at the int default 0 until a difficulty step or a CSV row changes it.
    /// </summary>
    private int MinX2;
    private int MinY2 = 0;

 private void LoadNextLevel()
    {
        int nextSceneIndex = SceneManager.GetActiveScene().buildIndex + 1;

        if (nextSceneIndex < SceneManager.sceneCountInBuildSettings)
        {
            SceneManager.LoadScene(nextSceneIndex);
        }
        else
        {
            UnityEngine.Debug.Log("No more levels to load. You've completed the game!");
        }
    }
    /// <summary>
    /// Gets the components, starts the level clock and the recorder's first attempt, then builds
    /// the first level from the field defaults and places the player.
    /// </summary>
    void Start()
    {
        // Initialisation
        rb = GetComponent<Rigidbody2D>();
        animator = GetComponent<Animator>();
        coll = GetComponent<CapsuleCollider2D>();
        initialPosition = transform.position;
        // On a fresh component this is still 0, so the clock starts here. A nonzero value set
        // before Start is kept.
        if (levelStartTime == 0f)
        {
            levelStartTime = Time.time;
        }
        obstacleContacts = 0;
        if (dataRecorder != null)
        {
            dataRecorder.OnPlayerAttemptStart();
        }


        // Start Values
        LevelCount = 1;
        // The transition summary labels stay blank until the first level end or death fills them.
        TransitionCollectedText.text = " ";
        TransitionDeathText.text = " ";
        TransitionTimeText.text = " ";
        TransitionKillText.text = " ";


        // Generating level
        StartCoroutine(transitionController.PerformWithTransition(() =>
        {
            // The lambda reads these fields when PerformWithTransition invokes it, not when it is
            // created, so it uses whatever values they hold at that moment.
            levelGenerator.GenerateLevel(
                        minPrefabDistance,
                        minRectangles,
                        maxRectangles,
                        targetAvgWidth,
                        targetAvgHeight,
                        numGoodPrefabs,
                        numBadPrefabs,
                        averageDistanceGood,
                        averageDistanceBad,
                        PathfindingObstacles,
                        numberOfEnemies, 
                        MinX2,
                        MaxX2,
                        MinY2,
                        MaxY2
            );
        }));

        // Placing Player
        levelGenerator.PlacePlayer();

        // Check if the speechBubbleController is assigned before calling the method
        if (speechBubbleController != null)
        {
            speechBubbleController.DisplaySpeechBubble("Hello, world!");
            UnityEngine.Debug.LogError("Success");
        }
        else
        {
            UnityEngine.Debug.LogError("SpeechBubbleController reference is missing!");
        }


    }

    /// <summary>
    /// Rebuilds the same layout after a death through LoadLevelFromJson, so the player retries the
    /// level just failed. Fruit and kills are cleared, but DeathCount and the level clock carry on.
    /// </summary>
    private void RestartLevel()
    {
        // Value Reset
        CollectibleCount = 0;
        killCount = 0;
        CollectedText.text = "Fruits Collected: " + CollectibleCount.ToString();
        KillText.text = "Enemies Killed: " + killCount.ToString();

        // Reset Player and Enemies status
        animator.Rebind();
        GetComponent<SpriteRenderer>().enabled = true;
        // Going back to Dynamic undoes the Static body set during the death sequence, so physics
        // and input move the player again.
        rb.bodyType = RigidbodyType2D.Dynamic;

        // Generating again the same level
        StartCoroutine(transitionController.PerformWithTransition(() =>
        {
            levelGenerator.LoadLevelFromJson();
        }));

        // Placing Player
        levelGenerator.PlacePlayer();

        // Check if the speechBubbleController is assigned before calling the method
        if (speechBubbleController != null)
        {
            speechBubbleController.DisplaySpeechBubble("Hello, world!");
            UnityEngine.Debug.LogError("Success");
        }
        else
        {
            UnityEngine.Debug.LogError("SpeechBubbleController reference is missing!");
        }
    }

    /// <summary>
    /// Runs each frame in this order: clock, horizontal movement and facing, fall timer, debug
    /// keys, ground check and jumps, animation flags, then the recorder's distance update. A debug
    /// key can rebuild the level earlier in the same frame than the jump logic.
    /// </summary>
    void Update()
    {
        // Update the time elapsed since the level started and display the total time
        timeElapsed = Time.time - levelStartTime;
        // Floored, so 12.7 s shows as 12.
        TimeCount = Mathf.FloorToInt(timeElapsed);
        TimeText.text = "Time: " + TimeCount.ToString();

        // Player Movements
        float horizontalInput = Input.GetAxisRaw("Horizontal");
        // Only x is overwritten, so gravity and jumps keep control of y. With no input the player
        // stops at once instead of sliding.
        rb.velocity = new Vector2(horizontalInput * moveSpeed, rb.velocity.y);


        // Flips only when the input sign disagrees with the current facing, so holding a direction
        // does not flip every frame.
        if (horizontalInput > 0f && !isFacingRight)
        {
            Flip();
        }
        else if (horizontalInput < 0f && isFacingRight)
        {
            Flip();
        }
        if (rb.velocity.y < 0)
        {
            // Accumulates only across consecutive falling frames. A landing, a jump or a hover at
            // zero vertical speed resets it in the else branch.
            fallTimer += Time.deltaTime;
            // Falling for 3 s in a row counts as a death, for example after dropping off the
            // bottom of the level.
            if (fallTimer >= fallTimeForDeath)
            {
                animator.SetBool("die", true);
                HandleFallDeath();
            }
        }
        else
        {
            fallTimer = 0f;
        }



        // The 0.01 threshold keeps the run animation off when the axis reads zero.
        animator.SetBool("run", Mathf.Abs(horizontalInput) > 0.01f);

        
        // Debug Reset Steps
        if (Input.GetKeyDown(KeyCode.G))
        {
            // G zeroes every counter and the clock, then builds a fresh level from the current
            // generation fields. Difficulty, theme and totalAttempts are left unchanged.
            TimeCount = 0;
            CollectibleCount = 0;
            killCount = 0;
            DeathCount = 0;
            timeElapsed = 0f;


            CollectedText.text = "Fruits Collected: " + CollectibleCount.ToString();
            KillText.text = "Enemies Killed: " + killCount.ToString();
            DeathText.text = "Deaths: " + DeathCount.ToString();

            levelStartTime = Time.time;
            timeElapsed = 0f;
            TimeCount = Mathf.FloorToInt(timeElapsed);
            TimeText.text = "Time: " + TimeCount.ToString();

            StartCoroutine(transitionController.PerformWithTransition(() =>
            {
                levelGenerator.GenerateLevel(
                            minPrefabDistance,
                            minRectangles,
                            maxRectangles,
                            targetAvgWidth,
                            targetAvgHeight,
                            numGoodPrefabs,
                            numBadPrefabs,
                            averageDistanceGood,
                            averageDistanceBad,
                            PathfindingObstacles,
                            numberOfEnemies,
                            MinX2,
                            MaxX2,
                            MinY2,
                            MaxY2
                );
            }));

            levelGenerator.PlacePlayer();

            // Check if the speechBubbleController is assigned before calling the method
            if (speechBubbleController != null)
            {
                speechBubbleController.DisplaySpeechBubble("Hello, world!");
                UnityEngine.Debug.LogError("Success");
            }
            else
            {
                UnityEngine.Debug.LogError("SpeechBubbleController reference is missing!");
            }
        }

        if (Input.GetKeyDown(KeyCode.L))
        {
            // L goes through the rule-based completion path and records nothing in totalAttempts.
            TriggerLevelCompletionActions();
        }
        // Debug Complete Level
       if (Input.GetKeyDown(KeyCode.P))
       {
            // P acts like reaching the exit but skips the five-attempt average. It records the
            // attempt, then always runs the Python scripts and loads a CSV row. Difficulty is not
            // stepped.
            totalAttempts.Add(DeathCount);

            // Keep at most the last 20 attempts
            if (totalAttempts.Count > 20)
            {
                // RemoveAt(0) drops the oldest entry, so a 21st completion leaves entries 2 to 21.
                totalAttempts.RemoveAt(0);
            }
            //Print all the attempts : 
            UnityEngine.Debug.Log("Total Attempts: " + string.Join(", ", totalAttempts));

            // The summary is built before the reset below, so it shows the finished level's
            // numbers. The time is the raw float from the last Update, not the floored TimeCount.
            TransitionCollectedText.text = "Collectibles : " + CollectibleCount.ToString();
            TransitionDeathText.text = "Deaths : " + DeathCount.ToString();
            TransitionTimeText.text = "Time :  " + timeElapsed.ToString();
            TransitionKillText.text = "Kills :  " + killCount.ToString();


            TimeCount = 0;
            CollectibleCount = 0;
            killCount = 0;
            DeathCount = 0;
            timeElapsed = 0f;


            CollectedText.text = "Fruits Collected: " + CollectibleCount.ToString();
            KillText.text = "Enemies Killed: " + killCount.ToString();
            DeathText.text = "Deaths: " + DeathCount.ToString();

            levelStartTime = Time.time;
            timeElapsed = 0f;
            TimeCount = Mathf.FloorToInt(timeElapsed);
            TimeText.text = "Time: " + TimeCount.ToString();
            LevelCount +=1;
            LevelText.text = LevelCount.ToString();

            if (dataRecorder != null)
            {
                // DeathCount is already 0 here, so the finished level's count is taken from the
                // entry just added to totalAttempts.
                dataRecorder.NumAttempts=totalAttempts.Last();
                dataRecorder.OnEndTriggerReached();
            }
        
            // Stops overlapping finish sounds when completions come less than 3 s apart. The level
            // change below still happens either way.
            if (Time.time - lastTriggerTime >= 3f) // If more than 3 seconds have passed since the last trigger
            {
                lastTriggerTime = Time.time; // Update the lastTriggerTime
                FinishAudio.Play(); // Play the audio
            }

            // 8 wraps to 0, and every other value steps up by one.
            if (MapTheme != 8)
            {
                MapTheme++;
            }
            else
            {
                MapTheme = 0;
            }
            levelGenerator.SetTheme(MapTheme);

            // Debug check for PythonRunner reference
            if (pythonRunner != null)
            {
                // Both scripts are looked up in the running executable's directory. train.py is
                // run first, then generate.py.
                string exePath = System.IO.Path.GetDirectoryName(Process.GetCurrentProcess().MainModule.FileName);
                string train = System.IO.Path.Combine(exePath, "train.py");
                UnityEngine.Debug.Log("Training using Python");
                pythonRunner.RunPythonScript(train);
                string scriptPath = System.IO.Path.Combine(exePath, "generate.py");
                pythonRunner.RunPythonScript(scriptPath);
            }
            else
            {
                UnityEngine.Debug.LogError("PythonRunner is not assigned.");
            }

            // The CSV is read after both RunPythonScript calls return. It overwrites the
            // generation fields before the new level is built below.
            ReadCSVAndAssignValues();
            UnityEngine.Debug.Log("Condition met. Average close to 3.");

            StartCoroutine(transitionController.PerformWithTransition(() =>
            {
                levelGenerator.GenerateLevel(
                            minPrefabDistance,
                            minRectangles,
                            maxRectangles,
                            targetAvgWidth,
                            targetAvgHeight,
                            numGoodPrefabs,
                            numBadPrefabs,
                            averageDistanceGood,
                            averageDistanceBad,
                            PathfindingObstacles,
                            numberOfEnemies,
                            MinX2,
                            MaxX2,
                            MinY2,
                            MaxY2
                );
            }));

            levelGenerator.PlacePlayer();

            // Check if the speechBubbleController is assigned before calling the method
            if (speechBubbleController != null)
            {
                speechBubbleController.DisplaySpeechBubble("Hello, world!");
                UnityEngine.Debug.LogError("Success");
            }
            else
            {
                UnityEngine.Debug.LogError("SpeechBubbleController reference is missing!");
            }
        }

        // Reposition player debug
        if (Input.GetKeyDown(KeyCode.R))
        {

            // R only moves the player back to the spawn chosen by the generator. The level and
            // counters stay as they are.
            levelGenerator.PlacePlayer();

            // Check if the speechBubbleController is assigned before calling the method
            if (speechBubbleController != null)
            {
                speechBubbleController.DisplaySpeechBubble("Hello, world!");
                UnityEngine.Debug.LogError("Success");
            }
            else
            {
                UnityEngine.Debug.LogError("SpeechBubbleController reference is missing!");
            }
        }

        // Reset Debug
        if (Input.GetKeyDown(KeyCode.T))
        {
            // T resets counters and clock like G, but reloads the stored layout through
            // LoadLevelFromJson instead of generating a new one.
            TimeCount = 0;
            CollectibleCount = 0;
            killCount = 0;
            DeathCount = 0;
            timeElapsed = 0f;


            CollectedText.text = "Fruits Collected: " + CollectibleCount.ToString();
            KillText.text = "Enemies Killed: " + killCount.ToString();
            DeathText.text = "Deaths: " + DeathCount.ToString();

            levelStartTime = Time.time;
            timeElapsed = 0f;
            TimeCount = Mathf.FloorToInt(timeElapsed);
            TimeText.text = "Time: " + TimeCount.ToString();

            StartCoroutine(transitionController.PerformWithTransition(() =>
            {
                levelGenerator.LoadLevelFromJson();
            }));

            levelGenerator.PlacePlayer();

            // Check if the speechBubbleController is assigned before calling the method
            if (speechBubbleController != null)
            {
                speechBubbleController.DisplaySpeechBubble("Hello, world!");
                UnityEngine.Debug.LogError("Success");
            }
            else
            {
                UnityEngine.Debug.LogError("SpeechBubbleController reference is missing!");
            }
        }


        // Jump Values
        bool isGrounded = IsGrounded();
        // The jump count is reset on the ground, but not while still rising from a jump, when the
        // ground check can still succeed.
        if (isGrounded && rb.velocity.y <= 0)
        {
            jumpCount = 0;
        }

        // Jump Commands
        if (Input.GetKeyDown(KeyCode.W))
        {
            // From the ground jumpCount is 0, so W raises it to 1, and a second W in the air
            // raises it to 2. A third press fails because 2 < 2 is false while airborne. Walking
            // off a ledge leaves the count at 0, so two air jumps remain.
            if (isGrounded || jumpCount < maxJumpCount)
            {
                JumpAudio.Play();
                // Keeps x and replaces y, so every jump reaches the same height whatever the
                // player was doing vertically.
                rb.velocity = new Vector2(rb.velocity.x, jumpForce);
                jumpCount++;
                animator.SetBool("jump", true);
                lastJumpTime = Time.time;
            }
        }

        // The fall flag follows the sign of vertical velocity. The jump flag is cleared once
        // descent starts, so the jump animation covers only the rising part.
        if (rb.velocity.y < 0)
        {
            animator.SetBool("fall", true);
            animator.SetBool("jump", false);
        }
        else
        {   
            animator.SetBool("fall", false);
        }

        // Hit Commands
       if (Input.GetKeyDown(KeyCode.H))
        {
            // GetKeyDown is true only on the press frame, so hit is set for one frame and cleared
            // on the next.
            animator.SetBool("hit", true);
        }
        else{
            animator.SetBool("hit", false);
        }

        // Wall Jump Commands
       if (Input.GetKeyDown(KeyCode.J) && Mathf.Abs(horizontalInput) > 0.01f)
        {
            // wallJump is raised only on a J press while a horizontal key is held, and it drops
            // the next frame.
            animator.SetBool("wallJump", true);
        }
        else{
            animator.SetBool("wallJump", false);
        }
        
        if (dataRecorder != null)
        {
            // The recorder gets the player's position every frame.
            dataRecorder.UpdateDistancesFromPlayer(transform.position);
        }
    }
    
    void HandleFallDeath()
    {
        // The rest of the fall death is shared with enemy contact through HandleDeath.
        DieAudio.Play();
        StartCoroutine(HandleDeath());
    }
    private void Flip()
    {
        // Negating localScale.x mirrors the sprite and any children, and isFacingRight tracks
        // which way the player now faces.
        isFacingRight = !isFacingRight;
        Vector3 scale = transform.localScale;
        scale.x *= -1;
        transform.localScale = scale;
    }

    /// <summary>
    /// Ends the level without looking at totalAttempts. It fills the summary, zeroes the counters,
    /// advances LevelCount and theme, applies one rule-based difficulty step and builds the next
    /// level. The finish sound here is not throttled.
    /// </summary>
    private void TriggerLevelCompletionActions()
    {

            TransitionCollectedText.text = "Collectibles : " + CollectibleCount.ToString();
            TransitionDeathText.text = "Deaths : " + DeathCount.ToString();
            TransitionTimeText.text = "Time :  " + timeElapsed.ToString();
            TransitionKillText.text = "Kills :  " + killCount.ToString();

            // These reset the counters only after the summary labels above have captured them.
            TimeCount = 0;
            CollectibleCount = 0;
            killCount = 0;
            DeathCount = 0;
            timeElapsed = 0f;


            CollectedText.text = "Fruits Collected: " + CollectibleCount.ToString();
            KillText.text = "Enemies Killed: " + killCount.ToString();
            DeathText.text = "Deaths: " + DeathCount.ToString();

            levelStartTime = Time.time;
            timeElapsed = 0f;
            TimeCount = Mathf.FloorToInt(timeElapsed);
            TimeText.text = "Time: " + TimeCount.ToString();
            LevelCount +=1;
            LevelText.text = LevelCount.ToString();

            if (dataRecorder != null)
            {
                dataRecorder.OnEndTriggerReached();
            }
            FinishAudio.Play();


            if (MapTheme != 8)
            {
                MapTheme++;
            }
            else
            {
                MapTheme = 0;
            }
            levelGenerator.SetTheme(MapTheme);

            Difficulty+=1;

            // Same bound widening and difficulty step as the end-trigger path.
            if (MinX2 <= 6 && MinX2 >= -12)
            {       
                // From the default 0, MinX2 can take 13 decrements inside the [-12, 6] window and
                // stops at -13. A CSV value above 6 or below -12 is never moved by this step.
                MinX2--;
            }
            if (MinY2 >= 0)
            {       
                MinY2--;
            }
            if (MaxX2 <= 20 && MaxX2 >= 10)
            {       
                // MaxX2 grows from 10 and stops at 21, because it only grows while in [10, 20].
                // MaxY2 below grows from 6 and stops at 9.
                MaxX2++;
            }

            if (MaxY2 <= 8 && MaxY2 >= 6)
            {       
                MaxY2++;
            }


            // Gradually increase difficulty
            // Peaks every 10 levels
            if (Difficulty % 10 == 0 && Difficulty > 0)
            {
                // Starting from 1.5, the first tenth step gives Max(0.5, 2) = 2 and later ones
                // keep it at 2. Only a value above 3, such as 4.5 from a CSV row, actually drops
                // by one, here to 3.5.
                minPrefabDistance = Mathf.Max(minPrefabDistance - 1, 2);
            }
            // Peaks every 3 levels
            if (Difficulty % 3 == 0 && Difficulty > 0)
            {
                // The checks can coincide. For example, Difficulty 12 passes the 3, 4 and 6 tests
                // at once and adds a good prefab, a bad prefab and an obstacle in the same step.
                numGoodPrefabs = Mathf.Min(numGoodPrefabs + 1, 10);
            }
            // Peaks every 4 levels
            if (Difficulty % 4 == 0 && Difficulty > 0)
            {
                numBadPrefabs = Mathf.Min(numBadPrefabs + 1,1000);
            }
            // Peaks every 6 levels
            if (Difficulty % 6 == 0 && Difficulty > 0)
            {
                PathfindingObstacles = Mathf.Min(PathfindingObstacles + 1,10);
            }
            // Peaks every 5 levels
            if (Difficulty % 5 == 0 && Difficulty > 0)
            {
                numberOfEnemies = Mathf.Min(numberOfEnemies + 1, 10);
            }
            

            // Generate new level parameters and create it
            StartCoroutine(transitionController.PerformWithTransition(() =>
            {
                levelGenerator.GenerateLevel(
                            minPrefabDistance,
                            minRectangles,
                            maxRectangles,
                            targetAvgWidth,
                            targetAvgHeight,
                            numGoodPrefabs,
                            numBadPrefabs,
                            averageDistanceGood,
                            averageDistanceBad,
                            PathfindingObstacles,
                            numberOfEnemies,
                            MinX2,
                            MaxX2,
                            MinY2,
                            MaxY2
                );
            }));

            levelGenerator.PlacePlayer();

            // Check if the speechBubbleController is assigned before calling the method
            if (speechBubbleController != null)
            {
                speechBubbleController.DisplaySpeechBubble("Hello, world!");
                UnityEngine.Debug.LogError("Success");
            }
            else
            {
                UnityEngine.Debug.LogError("SpeechBubbleController reference is missing!");
            }

    }

    /// <summary>
    /// Handles each trigger the player enters. The exit and obstacle checks are standalone ifs,
    /// while trap, enemy, big enemy, cherry and melon form one else-if chain.
    /// </summary>
    private void OnTriggerEnter2D(Collider2D collision)
    {
        if (collision.CompareTag("EndTrigger"))
        {
            // DeathCount here is the number of deaths during the level just finished, so
            // totalAttempts collects one per-level death count per completion.
            totalAttempts.Add(DeathCount);

            // Keep at most the last 20 attempts
            if (totalAttempts.Count > 20)
            {
                totalAttempts.RemoveAt(0);
            }
            //Print all the attempts : 
            UnityEngine.Debug.Log("Total Attempts: " + string.Join(", ", totalAttempts));

            
            TransitionCollectedText.text = "Collectibles : " + CollectibleCount.ToString();
            TransitionDeathText.text = "Deaths : " + DeathCount.ToString();
            TransitionTimeText.text = "Time :  " + timeElapsed.ToString();
            TransitionKillText.text = "Kills :  " + killCount.ToString();


            TimeCount = 0;
            CollectibleCount = 0;
            killCount = 0;
            DeathCount = 0;
            timeElapsed = 0f;


            CollectedText.text = "Fruits Collected: " + CollectibleCount.ToString();
            KillText.text = "Enemies Killed: " + killCount.ToString();
            DeathText.text = "Deaths: " + DeathCount.ToString();

            levelStartTime = Time.time;
            timeElapsed = 0f;
            TimeCount = Mathf.FloorToInt(timeElapsed);
            TimeText.text = "Time: " + TimeCount.ToString();
            LevelCount +=1;
            LevelText.text = LevelCount.ToString();
            
            if (dataRecorder != null)
            {
                dataRecorder.NumAttempts=totalAttempts.Last();
                dataRecorder.OnEndTriggerReached();
            }
        
            if (Time.time - lastTriggerTime >= 3f) // If more than 3 seconds have passed since the last trigger
            {
                lastTriggerTime = Time.time; // Update the lastTriggerTime
                FinishAudio.Play(); // Play the audio
            }

            if (MapTheme != 8)
            {
                MapTheme++;
            }
            else
            {
                MapTheme = 0;
            }
            levelGenerator.SetTheme(MapTheme);

            // Five completions are needed before the game adapts. Until then the level is rebuilt
            // with unchanged parameters.
            if (totalAttempts.Count >= 5)
            {
                // Calculate the average of the last five attempts
                float averageOfLastFive = (float)totalAttempts.Skip(Math.Max(0, totalAttempts.Count - 5)).Take(5).Average();
                
                // Skip keeps only the last five entries. [1,2,3,4,5,6] keeps [2,3,4,5,6], which
                // averages 4, and since |4-3| = 1 the rule-based step runs. [2,3,3,4,3] averages 3
                // and runs the Python scripts and CSV load instead. Only averages strictly between
                // 2.5 and 3.5 take that branch.
                if (Math.Abs(averageOfLastFive - 3) < 0.5f)
                {
                // Debug check for PythonRunner reference
                    if (pythonRunner != null)
                    {
                        string exePath = System.IO.Path.GetDirectoryName(Process.GetCurrentProcess().MainModule.FileName);
                        string train = System.IO.Path.Combine(exePath, "train.py");
                        UnityEngine.Debug.Log("Training using Python");
                        pythonRunner.RunPythonScript(train);
                        string scriptPath = System.IO.Path.Combine(exePath, "generate.py");
                        pythonRunner.RunPythonScript(scriptPath);
                    }
                    else
                    {
                        UnityEngine.Debug.LogError("PythonRunner is not assigned.");
                    }
                    UnityEngine.Debug.Log(Math.Abs(averageOfLastFive - 3) < 5);

                    ReadCSVAndAssignValues();
                    UnityEngine.Debug.Log("Condition met. Average close to 3.");
                }
                else
                {
                    // Gradually increase difficulty
                    Difficulty+=1;

                    if (MinX2 <= 6 && MinX2 >= -12)
                    {       
                        MinX2--;
                    }
                     // MinY2 drops by one on each rule-based step while it is 0 or more, so from
                     // the start value it stops at -1.
                     if (MinY2 >= 0)
                    {       
                        MinY2--;
                    }
                    if (MaxX2 <= 20 && MaxX2 >= 10)
                    {       
                        MaxX2++;
                    }
    
                    if (MaxY2 <= 8 && MaxY2 >= 6)
                    {       
                        MaxY2++;
                    }



                    // peaks about every 10 levels
                    if (Difficulty % 10 == 0 && Difficulty > 0)
                    {
                        minPrefabDistance = Mathf.Max(minPrefabDistance - 1, 2);
                    }
                    
                    if (Difficulty % 3 == 0 && Difficulty > 0)
                    {
                        numGoodPrefabs = Mathf.Min(numGoodPrefabs + 1, 10);
                    }
                
                    if (Difficulty % 4 == 0 && Difficulty > 0)
                    {
                        numBadPrefabs = Mathf.Min(numBadPrefabs + 1,1000);
                    }
                
                    if (Difficulty % 6 == 0 && Difficulty > 0)
                    {
                        PathfindingObstacles = Mathf.Min(PathfindingObstacles + 1,10);
                    }

                    if (Difficulty % 5 == 0 && Difficulty > 0)
                    {
                        numberOfEnemies = Mathf.Min(numberOfEnemies + 1, 10);
                    }
                }
            }
            else
            {
                UnityEngine.Debug.Log("Not enough data to calculate the average of last five attempts.");
            }


            // Whichever branch ran, the next level is generated from the fields as they now stand,
            // including when fewer than five attempts exist.
            StartCoroutine(transitionController.PerformWithTransition(() =>
            {
                levelGenerator.GenerateLevel(
                            minPrefabDistance,
                            minRectangles,
                            maxRectangles,
                            targetAvgWidth,
                            targetAvgHeight,
                            numGoodPrefabs,
                            numBadPrefabs,
                            averageDistanceGood,
                            averageDistanceBad,
                            PathfindingObstacles,
                            numberOfEnemies,
                            MinX2,
                            MaxX2,
                            MinY2,
                            MaxY2
                );
            }));

            levelGenerator.PlacePlayer();

            // Check if the speechBubbleController is assigned before calling the method
            if (speechBubbleController != null)
            {
                speechBubbleController.DisplaySpeechBubble("Hello, world!");
                UnityEngine.Debug.LogError("Success");
            }
            else
            {
                UnityEngine.Debug.LogError("SpeechBubbleController reference is missing!");
            }

        }

    if (collision.CompareTag("Trap"))
    {
        // A trap always kills, with no check on which side the player touched it from.
        StartCoroutine(HandleTrapCollision());
    }

    else if (collision.gameObject.CompareTag("Enemy"))
    {
            // A stomp needs the player's position above the enemy's and no upward motion. A side
            // hit, or a contact while rising, counts as the player's death.
            if (transform.position.y > collision.transform.position.y && rb.velocity.y <= 0)
            {
                DieAudio.Play();

                // Increase the kill count
                killCount++;
                KillText.text = "Enemies Killed: " + killCount.ToString();

                // Trigger the enemy's die animation
                Animator enemyAnimator = collision.gameObject.GetComponent<Animator>();
                // Enemies without an Animator are still destroyed, just without the die animation.
                if (enemyAnimator != null)
                {
                    enemyAnimator.SetBool("die", true);
                }

                // Destroy the enemy after the animation has played 
                StartCoroutine(DestroyAfterAnimation(collision.gameObject));
            }
            else
            {
                StartCoroutine(HandleDeath());
            }
    }

    else if (collision.gameObject.CompareTag("NinaFrogBig"))
    {
        // The counter is stored on the enemy object and added on first contact, so each big enemy
        // keeps its own tally across contacts.
        EnemyCollisionCounter collisionCounter = collision.gameObject.GetComponent<EnemyCollisionCounter>();
        if (collisionCounter == null)
        {
            collisionCounter = collision.gameObject.AddComponent<EnemyCollisionCounter>();
        }

        // Check if the player is above the enemy
        if (transform.position.y > collision.transform.position.y && rb.velocity.y <= 0)
        {   
            UnityEngine.Debug.Log("Enemy Position: " + collision.gameObject.transform.position);
            collisionCounter.IncrementCounter();
            // The enemy dies once CollisionCount reaches 4 after the increment above. Earlier
            // stomps have no other effect in this method.
            if (collisionCounter.CollisionCount >= 4)
            {
                DieAudio.Play();

                // Increase the kill count
                killCount++;
                KillText.text = "Enemies Killed: " + killCount.ToString();

                // Trigger the enemy's die animation
                Animator enemyAnimator = collision.gameObject.GetComponent<Animator>();
                if (enemyAnimator != null)
                {
                    enemyAnimator.SetBool("die", true);
                }

                // Destroy the enemy after the animation has played 
                StartCoroutine(DestroyAfterAnimation(collision.gameObject));
            }
        }
            else
            {
                // Any non-stomp contact kills the player, even when the big enemy has already
                // taken stomps.
                StartCoroutine(HandleDeath());
            }
    }

    else if (collision.gameObject.CompareTag("Cherry"))
    {
        // Cherry and Melon raise the same CollectibleCount but are reported to the recorder
        // through separate calls.
        dataRecorder.CollectCherry();

        // Increase the collectible count
        CollectibleCount++;
        CollectedText.text = "Fruits Collected: " + CollectibleCount.ToString();

        // Play a sound effect
        CollectAudio.Play();

        Animator animator = collision.gameObject.GetComponent<Animator>();
            if (animator != null)
            {

                // The fruit's animator gets the death flag, and the object itself is removed 0.2 s
                // later.
                animator.SetBool("death", true);
            }
            // Destroy the object after the animation has played 
            StartCoroutine(DestroyAfterAnimation(collision.gameObject));

    }


    else if (collision.gameObject.CompareTag("Melon"))
    {   
        dataRecorder.CollectMelon();

        // Increase the collectible count
        CollectibleCount++;
        CollectedText.text = "Fruits Collected: " + CollectibleCount.ToString();

        // Play a sound effect
        CollectAudio.Play();

        // Destroy the object after the animation has played 
        Animator animator = collision.gameObject.GetComponent<Animator>();
            if (animator != null)
            {

                animator.SetBool("death", true);
            }
        StartCoroutine(DestroyAfterAnimation(collision.gameObject));

    }
        // Checked separately from the tag chain above.
        if (collision.CompareTag("Obstacle"))
        {
            obstacleContacts++;
        }
    }

    /// <summary>
    /// Waits a fixed 0.2 s rather than the clip's real length before destroying.
    /// </summary>
    private IEnumerator DestroyAfterAnimation(GameObject objectToDestroy)
    {
        // Wait for a while to allow the animation to play
        yield return new WaitForSeconds(0.2f);

        // Destroy the object
        Destroy(objectToDestroy);
    }

    /// <summary>
    /// Picks one random data row from playable_levels.csv and copies its columns into the
    /// generation fields. Each field is parsed on its own, so one bad column does not block the
    /// rest.
    /// </summary>
    private void ReadCSVAndAssignValues()
    {

    // The first place tried is the MaRiNo2D_Data folder inside the running executable's directory.
    string directoryPath = System.IO.Path.GetDirectoryName(Process.GetCurrentProcess().MainModule.FileName);
    filePath = System.IO.Path.Combine(directoryPath, "MaRiNo2D_Data");
    filePath = System.IO.Path.Combine(filePath, "playable_levels.csv");

    if (System.IO.File.Exists(filePath))
    {
        statusText.text = "csv Found";
    }
    else
    {
        // The fallback is a relative path, resolved against the process's current working
        // directory.
        filePath = "playable_levels.csv";
        if (System.IO.File.Exists(filePath))
        {
            statusText.text = "csv Found";
        }
        else
        {
            statusText.text = "csv Not Found";

        }
    }

    if (System.IO.File.Exists(filePath))
        {
            statusText.text = "csv Found";
        }
        else
        {
            statusText.text = "csv Not Found";
            
        }

        try
        {
            // A missing or unreadable file throws here. The outer catch logs it and every field
            // keeps its previous value.
            string[] lines = System.IO.File.ReadAllLines(filePath);
            // At least seven lines are required, and Next(5, n) returns 5 to n-1. With 10 lines,
            // rows 5 to 9 are candidates, and rows 0 to 4 are never used.
            if (lines.Length > 6)
            {
                int randomRow = new System.Random().Next(5, lines.Length);
                // Columns are separated by ';'. 0 width, 1 height, 2 rectangle count, 3
                // minPrefabDistance, 4 good, 5 bad, 6 and 7 the two average distances, 8
                // obstacles, 9 enemies, 10 to 13 MinX2, MaxX2, MinY2, MaxY2.
                string[] values = lines[randomRow].Split(';');
                UnityEngine.Debug.Log($"Parsing row {randomRow}, columns count: {values.Length}");

                // Parsing minRectangles
                try
                {
                    // One column sets both rectangle bounds. "4.6" rounds to 5, giving min 3 and
                    // max 7. "2" gives min Max(1, 0) = 1 and max 4.
                    int rectNumber = (int)Mathf.Round(float.Parse(values[2]));
                    minRectangles = Mathf.Max(1, rectNumber-2);
                    maxRectangles = rectNumber+2;
                }
                catch
                {
                    UnityEngine.Debug.LogError($"Error parsing minRectangles and maxRectangles in row {randomRow}");
                }

                // PARSING averageDistanceGood
                try
                {
                    // A short row makes the index throw, and an unparsable value makes the parse
                    // throw. Either is caught here, and only this field keeps its old value.
                    averageDistanceGood = float.Parse(values[6]);
                }
                catch
                {
                    UnityEngine.Debug.LogError($"Error parsing averageDistanceGood in row {randomRow}");
                }

                // Parsing averageDistanceBad
                try
                {
                    averageDistanceBad = float.Parse(values[7]);
                }
                catch
                {
                    UnityEngine.Debug.LogError($"Error parsing averageDistanceBad in row {randomRow}");
                }

                // Parsing targetAvgWidth
                try
                {
                    targetAvgWidth = float.Parse(values[0]);
                }
                catch
                {
                    UnityEngine.Debug.LogError($"Error parsing targetAvgWidth in row {randomRow}");
                }

                // Parsing targetAvgHeight
                try
                {
                    targetAvgHeight = float.Parse(values[1]);
                }
                catch
                {
                    UnityEngine.Debug.LogError($"Error parsing targetAvgHeight in row {randomRow}");
                }

                // Parsing minPrefabDistance
                try
                {
                    minPrefabDistance = float.Parse(values[3]);
                }
                catch
                {
                    UnityEngine.Debug.LogError($"Error parsing minPrefabDistance in row {randomRow}");
                }

                // Parsingl numGoodPrefabs; 
                try
                {
                    // Counts are rounded to the nearest whole number, with halves going to the
                    // even one, so 2.5 gives 2 and 3.5 gives 4. float.Parse reads numbers in the
                    // current culture's format.
                    numGoodPrefabs = (int)Mathf.Round(float.Parse(values[4]));
                }
                catch
                {
                    UnityEngine.Debug.LogError($"Error parsing numGoodPrefabs in row {randomRow}");
                }

                // Parsingl numBadPrefabs; 
                try
                {
                    numBadPrefabs = (int)Mathf.Round(float.Parse(values[5]));
                }
                catch
                {
                    UnityEngine.Debug.LogError($"Error parsing numBadPrefabs in row {randomRow}");
                }                

                // Parsing PathfindingObstacles
                try
                {
                    PathfindingObstacles = (int)Mathf.Round(float.Parse(values[8]));
                }
                catch
                {
                    UnityEngine.Debug.LogError($"Error parsing PathfindingObstacles in row {randomRow}");
                }   

                // Parsing numberOfEnemies
                try
                {
                    numberOfEnemies = (int)Mathf.Round(float.Parse(values[9]));
                }
                catch
                {
                    UnityEngine.Debug.LogError($"Error parsing numberOfEnemies in row {randomRow}");
                }
                // Parsing MinX2
                try
                {
                    MinX2 = (int)Mathf.Round(float.Parse(values[10]));
                }
                catch
                {
                    UnityEngine.Debug.LogError($"Error parsing MinX2 in row {randomRow}");
                }
                // Parsing MaxX2
                try
                {
                    MaxX2 = (int)Mathf.Round(float.Parse(values[11]));
                }
                catch
                {
                    UnityEngine.Debug.LogError($"Error parsing MaxX2 in row {randomRow}");
                }
                // Parsing MinY2
                try
                {
                    MinY2 = (int)Mathf.Round(float.Parse(values[12]));
                }
                catch
                {
                    UnityEngine.Debug.LogError($"Error parsing MinY2 in row {randomRow}");
                }
                // Parsing MaxY2
                try
                {
                    MaxY2 = (int)Mathf.Round(float.Parse(values[13]));
                }
                catch
                {
                    UnityEngine.Debug.LogError($"Error parsing MaxY2 in row {randomRow}");
                }

                UnityEngine.Debug.Log("Read Parsed values successfully for row: " + randomRow.ToString());
                UnityEngine.Debug.Log("Read Average Widths: " + targetAvgWidth.ToString());
                UnityEngine.Debug.Log("Read Average Heights: " + targetAvgHeight.ToString());
                UnityEngine.Debug.Log("Read Min Rectangles: " + minRectangles.ToString());
                UnityEngine.Debug.Log("Read Max Rectangles: " + maxRectangles.ToString());
                UnityEngine.Debug.Log("Read Min Prefab Distance: " + minPrefabDistance.ToString());
                UnityEngine.Debug.Log("Read Num Good Prefabs: " + numGoodPrefabs.ToString());
                UnityEngine.Debug.Log("Read Num Bad Prefabs: " + numBadPrefabs.ToString());
                UnityEngine.Debug.Log("Read Average Distance Good: " + averageDistanceGood.ToString());
                UnityEngine.Debug.Log("Read Average Distance Bad: " + averageDistanceBad.ToString());
                UnityEngine.Debug.Log("Read Pathfinding Obstacles: " + PathfindingObstacles.ToString());
                UnityEngine.Debug.Log("Read Number Of Enemies: " + numberOfEnemies.ToString());
                UnityEngine.Debug.Log("Read Min X: " + MinX2.ToString());
                UnityEngine.Debug.Log("Read Max X: " + MaxX2.ToString());
                UnityEngine.Debug.Log("Read Min Y: " + MinY2.ToString());
                UnityEngine.Debug.Log("Read Max Y: " + MaxY2.ToString());
            }
            else
            {
                UnityEngine.Debug.LogError("Not enough data in the CSV file.");
            }
        }
        catch (Exception e)
        {
            // Reached when the file cannot be read, so no field changes.
            UnityEngine.Debug.LogError("Error reading CSV file: " + e.Message);
        }
    }

    IEnumerator TemporarilyChangeTag(string newTag, float duration)
    {
        string originalTag = this.gameObject.tag;  // Store the original tag
        this.gameObject.tag = newTag;  // Change the tag to the new tag
        yield return new WaitForSeconds(duration);  // Wait for a specified duration
        this.gameObject.tag = originalTag;  // Change the tag back to the original
    }
    /// <summary>
    /// A trap death runs the same sequence as HandleDeath: freeze the body, count the death, wait
    /// 0.4 s for the animation, report to the recorder, then reload the level.
    /// </summary>
    private IEnumerator HandleTrapCollision()
    {
        animator.SetBool("die", true);
        // Static stops the body moving or falling while the death plays. RestartLevel sets it back
        // to Dynamic.
        rb.bodyType = RigidbodyType2D.Static;
        DieAudio.Play();

        DeathCount++;

        DeathText.text = "Deaths: " + DeathCount.ToString();
        
        // Wait for a specific duration before restarting the level
        yield return new WaitForSeconds(0.4f);

        // The summary labels are filled only when a recorder is assigned.
        if (dataRecorder != null)
        {
            // NumAttempts gets the running death count for this level, including the death just
            // counted.
            dataRecorder.NumAttempts=DeathCount;
            TransitionCollectedText.text = "Collectibles : " + CollectibleCount.ToString();
            TransitionDeathText.text = "Deaths : " + DeathCount.ToString();
            TransitionTimeText.text = "Time :  " + timeElapsed.ToString();
            TransitionKillText.text = "Kills :  " + killCount.ToString();
            dataRecorder.OnPlayerDeath();
        }

        ResetPlayer();
    }

    private IEnumerator HandleDeath()
    {
        animator.SetBool("die", true);
        rb.bodyType = RigidbodyType2D.Static;
        DieAudio.Play();
        DeathCount++;
        DeathText.text = "Deaths: " + DeathCount.ToString();

        // Wait for a specific duration before restarting the level
        yield return new WaitForSeconds(0.4f);

        if (dataRecorder != null)
        {
            dataRecorder.NumAttempts=DeathCount;
            TransitionCollectedText.text = "Collectibles : " + CollectibleCount.ToString();
            TransitionDeathText.text = "Deaths : " + DeathCount.ToString();
            TransitionTimeText.text = "Time :  " + timeElapsed.ToString();
            TransitionKillText.text = "Kills :  " + killCount.ToString();
            dataRecorder.OnPlayerDeath();
        }
       

        ResetPlayer();
    }
    /// <summary>
    /// Clears the obstacle tally before reloading, so it counts per attempt.
    /// </summary>
    private void ResetPlayer()
    {

        obstacleContacts = 0;
        RestartLevel();
    }

    private bool IsGrounded()
    {
        // Sweeps a box the size of the collider's bounds 0.1 units downward against
        // jumpableGround. The returned hit converts to true when it found a collider, so ground up
        // to 0.1 units below counts as standing.
        return Physics2D.BoxCast(coll.bounds.center, coll.bounds.size, 0f, Vector2.down, 0.1f, jumpableGround);
    }
}
