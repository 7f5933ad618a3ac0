/*
 * Runs the tutorial level as a scripted sequence layered on the normal gameplay loop. The
 * constructor turns off automatic item spawning and item drops, adds the scripted player
 * behaviour, reads the border points, pre-builds a pool of decorative tutorial enemies and loads
 * the face textures. When the first wave starts, OnWaveStarted shows the UI and launches the
 * CTutorial coroutine. CTutorial plays the CIntro cutscene, then moves through movement, punch,
 * ammo, gun and boss stages. Each stage reveals a control, polls the ranger's state every frame
 * until the player has used it, and ticks the checklist that UpdateMission builds. The level ends
 * only through OnWin after the boss is gone.
 */
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using System.Collections;
using System.Collections.Generic;

using ObvoTo.UI;

internal class TutorialGameplay : Gameplay
{
    /// <summary>
    /// Line templates for the mission checklist; the open box is used for pending entries and the
    /// crossed box for completed ones, with the mission name substituted for {0}.
    /// </summary>
    const string missionFormat = "[     ] {0}";
    const string completedFormat = "[ X ] {0}";

    /// <summary>
    /// World positions of the children of "BoredomBorders", stored in hierarchy order.
    /// SpawnTutorialEnemy indexes at least the first four of them, so the scene must provide four
    /// or more.
    /// </summary>
    private Vector3[] borderPositions;

    private TutorialTako tutorialTako;
    private BoredomKing boss;
    private Ovo ovo;

    private Transform playGUIControlTransform;

    /// <summary>
    /// Checklist text returned by GetMissionText and rebuilt by both UpdateMission overloads.
    /// </summary>
    private string missionText = string.Empty;
    /// <summary>
    /// Mission names from the last string-overload call; the bool overload reuses them so it can
    /// re-render the same lines with ticks.
    /// </summary>
    private string[] missionStrings;

    /// <summary>
    /// Taken from playGUI only in OnWaveStarted, so UpdateMission and CWaitMissionExit must not run
    /// before the first wave starts.
    /// </summary>
    private HorizontalAnimator missionAnimator;

    // Tutorial tako face
    private Material faceMat;
    private Texture faceNormalTex;
    private Texture faceShockTex;
    private Texture faceSmileTex;
    private Texture faceBlingTex;
    private Texture faceDeadTex;
    private Texture faceDyingTex;
    private Texture faceGrumbleTex;
    private Texture faceHappyTex;

    /// <summary>
    /// Pool of tutorial enemies; GetTutorialEnemy reuses inactive ones and grows the list when all
    /// are in use.
    /// </summary>
    private List<TutorialEnemy> tutorialEnemies = new List<TutorialEnemy>();

    /// <summary>
    /// Handle of the running spawn loop, kept so StopSpawnTutorialEnemyLoop can stop the same
    /// enumerator it started.
    /// </summary>
    private IEnumerator spawnLoopRoutine;

    public TutorialGameplay()
        : base(GameLevel.GetEmptyLevel(new RangerType[1], true, true, GameMode.Tutorial, 6))
    {
        // The tutorial spawns ammo, enemies and the boss itself at fixed points in the script, so
        // random spawns and enemy drops are switched off. Enemy.ItemDrop is static, so it affects
        // every Enemy.
        autoSpawnAmmo = false;
        autoSpawnBox = false;
        autoSpawnWeapon = false;
        Enemy.ItemDrop = false;

        // Add tutorial behavior to the player
        tutorialTako = activeRanger.gameObject.AddComponent<TutorialTako>();

        // Hide UI
        playGUI.Show(false);

        // The whole script is started from this handler, not from the constructor, because the
        // mission panel and control transforms are read from playGUI there.
        WaveStarted += OnWaveStarted;

        Transform specialLevel = GameObject.FindWithTag("SpecialLevel").transform;
        Transform borderPos = specialLevel.Find("BoredomBorders");
        borderPositions = new Vector3[borderPos.childCount];
        int index = 0;
        foreach (Transform t in borderPos)
        {
            borderPositions[index++] = t.position;
        }

        // Pre-warms the pool with six hidden enemies so the intro burst (five immediate spawns,
        // then one per second) starts without instantiating.
        while (tutorialEnemies.Count < 6)
        {
            CreateTutorialEnemy().gameObject.SetActive(false);
        }

        InitTakoFace();

        SoundManager.PlayBGM(SoundManager.LoadBGM("Own Super Squad Tutorial 1"), true);
    }

    /// <summary>
    /// The wave never counts as down to its last enemy, because progress is driven by CTutorial
    /// rather than by enemy counts.
    /// </summary>
    public override bool LastEnemy { get { return false; } }

    private void OnWaveStarted(int wave)
    {
        missionAnimator = playGUI.MissionPanelAnimator;

        // Show UI
        playGUI.Show(true);

        playGUIControlTransform = playGUI.transform.Find("Control");

        gameManager.StartGameCoroutine(CTutorial());
    }

    /// <summary>
    /// Returning false keeps the base class from ending the wave; only OnWin at the end of
    /// CTutorial finishes the level.
    /// </summary>
    protected override bool OnWaveEnd()
    {
        return false;
    }

    protected override string GetMissionText()
    {
        return missionText;
    }

    /// <summary>
    /// Replaces the whole mission text verbatim, bypassing the checklist templates.
    /// </summary>
    private void UpdateMissionText(string text)
    {
        missionText = text;
        UpdateMissionText();
    }

    /// <summary>
    /// Rebuilds the checklist with every entry unticked, one line per mission. For example, ("Walk
    /// around", "Jump!", "Dash!") yields three "[     ] ..." lines. The panel is only told to Enter
    /// when its object is inactive, so calling this again while it is showing just rewrites the
    /// text. This is how the kill counter "(1/2)" is refreshed.
    /// </summary>
    private void UpdateMission(params string[] missions)
    {
        missionStrings = missions;

        string text = string.Empty;
        for (int i = 0; i < missionStrings.Length; i++)
        {
            text += string.Format(missionFormat, missionStrings[i]) + '\n';
        }

        missionText = text;
        UpdateMissionText();
        if (!missionAnimator.gameObject.activeSelf)
        {
            missionAnimator.Enter();
        }
    }

    /// <summary>
    /// Ticks entries by position against the names saved by the string overload. The array must
    /// have at least as many flags as there are saved missions, or the indexing throws.
    /// UpdateMission(true) therefore works only after a single-mission call. A literal bool
    /// argument selects this overload, and a string selects the other.
    /// </summary>
    private void UpdateMission(params bool[] missionsCompleted)
    {
        string text = string.Empty;
        for (int i = 0; i < missionStrings.Length; i++)
        {
            var format = missionsCompleted[i] ? completedFormat : missionFormat;
            text += string.Format(format, missionStrings[i]) + '\n';
        }

        missionText = text;
        UpdateMissionText();

        SoundManager.PlaySFX("ButtonClick", 1);
    }

    private void InitTakoFace()
    {
        faceMat = tutorialTako.FaceMaterial;
        string facePath = "Character/Tako/TakoFace";
        faceNormalTex = GameUtil.LoadTexture(facePath + "Normal");
        faceShockTex = GameUtil.LoadTexture(facePath + "Shock");
        faceSmileTex = GameUtil.LoadTexture(facePath + "Smile");
        faceHappyTex = GameUtil.LoadTexture(facePath + "Happy");
        faceBlingTex = GameUtil.LoadTexture(facePath + "Bling");
        faceDeadTex = GameUtil.LoadTexture(facePath + "Dead");
        faceDyingTex = GameUtil.LoadTexture(facePath + "Dying");
        // The grumble face reuses the "Attack2" texture.
        faceGrumbleTex = GameUtil.LoadTexture(facePath + "Attack2");
    }


    private void CloseRangerChat()
    {
        playGUI.CloseChat(activeRanger);
    }

    private void CloseOvoChat()
    {
        playGUI.CloseChat(ovo);
    }

    /// <summary>
    /// A negative duration is passed straight to ShowChat. The script pairs such calls with
    /// WaitForUser and CloseRangerChat.
    /// </summary>
    private void ShowRangerChat(string text, float duration = -1)
    {
        playGUI.ShowChat(activeRanger, text, duration);
    }

    /// <summary>
    /// Any line containing "Great" also makes Ovo do its happy jump. Ovo exists only after CIntro
    /// instantiates it, so this must not be called earlier.
    /// </summary>
    private void ShowOvoChat(string text, float duration = -1)
    {
        if (text.Contains("Great"))
        {
            ovo.DoHappyJump();
        }

        playGUI.ShowChat(ovo, text, duration);
    }

    /// <summary>
    /// Yields before testing the click, so the click that ended one wait cannot also end the next
    /// wait in the same frame. Consecutive waits therefore need separate taps.
    /// </summary>
    private IEnumerator WaitForUser()
    {
        while (true)
        {
            yield return null;
            if (Input.GetMouseButtonDown(0))
                break;
        }
    }

    /// <summary>
    /// Scripted intro: Tako walks, talks, falls and breaks the console, enemies pour out of it, and
    /// Ovo appears. Most steps wait for a tap. Face textures are swapped directly on the face
    /// material before each line.
    /// </summary>
    private IEnumerator CIntro()
    {
        camera.Set(new Vector3(9f, 4.5f, -5f), Quaternion.Euler(16f, 300f, 0));

        yield return StartCoroutine(tutorialTako.WalkOneStep());
        yield return StartCoroutine(tutorialTako.WalkOneStep());

        // Chat
        faceMat.mainTexture = faceSmileTex;
        ShowRangerChat("This latest game is awesome!");
        yield return StartCoroutine(WaitForUser());
        CloseRangerChat();

        faceMat.mainTexture = faceBlingTex;
        ShowRangerChat("Omg!!");
        yield return StartCoroutine(tutorialTako.WalkOneStep());

        ShowRangerChat("I can transform my character into a super hero!");
        yield return StartCoroutine(WaitForUser());
        CloseRangerChat();

        faceMat.mainTexture = faceNormalTex;
        yield return StartCoroutine(tutorialTako.WalkOneStep());

        ShowRangerChat("Err... the name is \"Own Red\", huh?");
        yield return StartCoroutine(WaitForUser());
        CloseRangerChat();

        faceMat.mainTexture = faceHappyTex;
        ShowRangerChat("What a lame name! Haha!");
        yield return StartCoroutine(tutorialTako.WalkOneStep());

        faceMat.mainTexture = faceSmileTex;
        ShowRangerChat("Omg! He's strong!");
        yield return StartCoroutine(WaitForUser());
        CloseRangerChat();

        yield return StartCoroutine(tutorialTako.WalkOneStep());
        faceMat.mainTexture = faceShockTex;
        ShowRangerChat("Ouch!");
        SoundManager.PlayVA(SoundManager.LoadVA("Tako/jatuh(4)"));
        camera.ShakeBit();

        SoundManager.PlayBGM(SoundManager.LoadBGM("Own Super Squad Tutorial 2"), true);

        // From this point the second tutorial track plays until the boss music takes priority.
        yield return StartCoroutine(tutorialTako.Fall());

        faceMat.mainTexture = faceShockTex;
        ShowRangerChat("Oh no!!\nThe game cownsole!");

        yield return StartCoroutine(tutorialTako.StareCownsole());

        yield return StartCoroutine(WaitForUser());

        // Scared face
        faceMat.mainTexture = faceDyingTex;
        ShowRangerChat("What should I do?!\nIt is borrowed from Jasteen!");
        yield return StartCoroutine(tutorialTako.DoOTL());

        yield return StartCoroutine(WaitForUser());
        CloseRangerChat();

        SoundManager.PlayVA(SoundManager.LoadVA("Boredom/1"));

        // Five tutorial enemies spawn 0.1 s apart, then the loop keeps adding one per second until
        // the player has tapped through the next two lines.
        for (int i = 0; i < 5; ++i)
        {
            SpawnTutorialEnemy(tutorialTako.CownsolePosition);
            yield return new WaitForSeconds(0.1f);
        }

        StartSpawnTutorialEnemyLoop(tutorialTako.CownsolePosition, 1);

        faceMat.mainTexture = faceShockTex;
        ShowRangerChat("Whattt??!");
        SoundManager.PlayVA(SoundManager.LoadVA("Tako/kaget"));

        yield return StartCoroutine(tutorialTako.DoSurprised());

        // Not yielded, so the confused animation runs while the script waits for the tap.
        StartCoroutine(tutorialTako.DoConfused());
        yield return StartCoroutine(WaitForUser());

        ShowRangerChat("Isn't that the monsters\nfrom inside the game?");

        yield return StartCoroutine(WaitForUser());
        CloseRangerChat();

        // Stopped before Ovo appears so no new tutorial enemies leave the console during the rest
        // of the dialogue.
        StopSpawnTutorialEnemyLoop();

        tutorialTako.OnSpawnOvo();

        GameObject ovoObj = (GameObject)Object.Instantiate(Resources.Load("Prefabs/OVO"));
        ovoObj.transform.forward = Vector3.left;
        ovo = ovoObj.GetComponent<Ovo>();
        // Ovo appears at the console position, facing world -X.
        ovo.Position = tutorialTako.CownsolePosition;

        ShowRangerChat("Whoa!");
        SoundManager.PlayVA(SoundManager.LoadVA("Tako/kaget"));
        ovo.animation.Play("HappyJump");
        // Waits exactly one play of the clip before returning to Idle.
        yield return new WaitForSeconds(ovo.animation["HappyJump"].length);
        ovo.animation.Play("Idle");
        ShowRangerChat("Something even stranger appears!\nWhat is that?");

        yield return StartCoroutine(tutorialTako.Fear());

        yield return StartCoroutine(WaitForUser());
        CloseRangerChat();

        ShowOvoChat("Aaarghhhhhhh!!!!!\nThe boredoms escaped!");
        yield return StartCoroutine(WaitForUser());

        ShowOvoChat("What should I do, Bip?\nWhat should I do, Bop?");
        yield return StartCoroutine(WaitForUser());

        ShowOvoChat("Hey you! Help me catch the boredoms!");
        yield return new WaitForSeconds(.5f);

        faceMat.mainTexture = faceShockTex;
        yield return StartCoroutine(tutorialTako.WakeUp());
        tutorialTako.ShowNormalTako();

        ShowRangerChat("Catch them?! Why me?!");
        yield return StartCoroutine(WaitForUser());
        CloseRangerChat();

        ShowOvoChat("Because you are the one\nwho let them out!");
        yield return new WaitForSeconds(1);

        faceMat.mainTexture = faceGrumbleTex;
        ShowRangerChat("Grumble..grumble...");
        SoundManager.PlayVA(SoundManager.LoadVA("Tako/grumble"));

        yield return new WaitForSeconds(2);

        ShowOvoChat("Ohh come on...");
        yield return StartCoroutine(WaitForUser());
        CloseRangerChat();
        CloseOvoChat();

        faceMat.mainTexture = faceNormalTex;

        // Restores the camera moved by camera.Set at the start of the intro before control is
        // handed to the player.
        camera.Reset();
    }

    /// <summary>
    /// Plays the mission panel's exit and waits until it stops animating, so the next UpdateMission
    /// starts from a settled panel.
    /// </summary>
    private IEnumerator CWaitMissionExit()
    {
        missionAnimator.Exit();
        while (missionAnimator.Animating)
            yield return null;
    }

    /// <summary>
    /// Main tutorial script. Each region shows a control, waits in a per-frame polling loop until
    /// the player has used it, ticks the checklist, then closes the panel before the next region.
    /// Regions run strictly in order because each reads state set up by the one before.
    /// </summary>
    private IEnumerator CTutorial()
    {
        // Hide all buttons
        playGUI.PauseButtonVisible = false;
        playGUI.MissionVisible = false;
        playGUI.MoveJoystickVisible = false;
        playGUI.BottomRightPanelVisible = false;
        playGUI.AttackButtonVisible = false;
        playGUI.DashButtonVisible = false;
        playGUI.JumpButtonVisible = false;
        playGUI.StatusBarVisible = false;

        activeRanger.Forward = Vector3.right;

        // The ranger ignores input through the intro and is re-enabled only when the joystick is
        // revealed.
        activeRanger.enabled = false;

        yield return new WaitForSeconds(.1f);

        // Intro 
        yield return StartCoroutine(CIntro());

        #region Joystick, Jump, dash
        playGUI.MissionVisible = true;

        ShowOvoChat("Use the joystick\nto move around, Bip!", 5);
        UpdateMission("Walk around", "Jump!", "Dash!");

        playGUI.MoveJoystickVisible = true;
        activeRanger.enabled = true;

        ovo.Target = activeRanger;
        
        var controller = activeRanger.Controller;
        // A do-while waits at least one frame, then continues until the controller reports any
        // non-zero movement.
        do
        {
            yield return null;
        } while (controller.Movement == Vector3.zero);

        UpdateMission(true, false, false);

        // Hides the hint overlay on the move joystick once it has been used.
        DisableJoystickOverlay("MoveJoystick");

        yield return new WaitForSeconds(2);

        // One slot per enemy; the punch section uses two slots, and the gun section refills all
        // three with new spawns.
        int[] enemyIds = new int[3];

        enemyIds[0] = SpawnEnemy(EnemyType.Boredom1, enemySpawnPos[0], true, false);
        enemyIds[1] = SpawnEnemy(EnemyType.Boredom1, enemySpawnPos[1], true, false);
        ovo.DoWarning();

        ShowOvoChat("Use the up arrow button to jump\nand the other one to dash, Bop!", 5);

        playGUI.JumpButtonVisible = true;
        playGUI.DashButtonVisible = true;
        playGUI.DefendButtonVisible = true;

        // Health at this point serves as the cap for the training refill. Whenever health drops
        // below it, AddHealth is called with that value, so the practice enemies cannot wear the
        // player down.
        int maxHP = activeRanger.Health;
        StateMachine<OwnRanger> fsm = activeRanger.GetFSM();
        State<OwnRanger> dashState = activeRanger.DashState;
        bool jump = false;
        bool dash = false;
        do
        {
            yield return null;

            if (!jump)
            {
                // An upward vertical velocity is taken as proof that the player jumped.
                if (activeRanger.Velocity.y > 0)
                {
                    jump = true;
                    UpdateMission(true, jump, dash);
                    DisableButtonOverlay("JumpButton");
                }
            }
            if (!dash)
            {
                // A dash is detected by the ranger's state machine being in the ranger's dash
                // state on a polled frame.
                if (fsm.CurrentState == dashState)
                {
                    dash = true;
                    UpdateMission(true, jump, dash);
                    DisableButtonOverlay("DashButton");
                }
            }
            if (activeRanger.Health < maxHP)
            {
                activeRanger.AddHealth(maxHP);
            }
        } while (!jump || !dash);

        yield return new WaitForSeconds(1);

        ShowOvoChat("Great, Bip!", 1);
        yield return new WaitForSeconds(1);

        yield return StartCoroutine(CWaitMissionExit());
        #endregion

        #region Punch
        UpdateMission("Defeat Boredoms! (0/2)");
        ShowOvoChat("Tap the punch button to attack\nthe boredoms in front of you, Bip!", 5);

        playGUI.AttackButtonVisible = true;
        yield return new WaitForSeconds(2);

        // Training enemies are still present here, so health keeps being topped up until the first
        // punch.
        while (!activeRanger.Attacking)
        {
            yield return null;
            if (activeRanger.Health < maxHP)
            {
                activeRanger.AddHealth(maxHP);
            }
        }

        DisableButtonOverlay("AttackButton");

        playGUI.PauseButtonVisible = true;
        playGUI.StatusBarVisible = true;
        yield return new WaitForSeconds(1f);

        ShowOvoChat("The green bar on the top left corner\nis your life, Bip!", 3f);
        yield return new WaitForSeconds(2f);
        ShowOvoChat("The blue bar is the Special Bar, Bop!", 3f);
        yield return new WaitForSeconds(2f);
        ShowOvoChat("The bar will be filled\neverytime you hit the boredoms, Bip!", 3f);
        yield return new WaitForSeconds(3f);

        // If both first enemies were already gone during the jump and dash practice, two new ones
        // are spawned so the kill counter has targets. If only one was gone, the existing IDs are
        // kept.
        if (!IsEnemySeen(enemyIds[0]) && !IsEnemySeen(enemyIds[1]))
        {
            enemyIds[0] = SpawnEnemy(EnemyType.Boredom1, enemySpawnPos[0], true, false);
            enemyIds[1] = SpawnEnemy(EnemyType.Boredom1, enemySpawnPos[1], true, false);
        }

        // Both enemies start as seen. A slot counts one kill the first frame IsEnemySeen turns
        // false, and the flag stops it from counting twice. For example, if enemy 1 vanished
        // earlier, the first frame sets killed to 1 and shows "(1/2)".
        bool[] enemySeen = new bool[] { true, true };
        int killed = 0;

        while (enemySeen[0] || enemySeen[1])
        {
            yield return null;

            bool seen = IsEnemySeen(enemyIds[0]);
            if (enemySeen[0] && !seen)
            {
                enemySeen[0] = false;
                killed++;

                UpdateMission("Defeat Boredoms! (" + killed + "/2)");
            }

            seen = IsEnemySeen(enemyIds[1]);
            if (enemySeen[1] && !seen)
            {
                enemySeen[1] = false;
                killed++;

                UpdateMission("Defeat Boredoms! (" + killed + "/2)");
            }
        }

        // The string-overload calls above left one mission stored, so a single flag ticks it.
        UpdateMission(true);

        ShowOvoChat("Great! Bop Bop!", 2f);
        yield return new WaitForSeconds(2f);

        yield return StartCoroutine(CWaitMissionExit());
        #endregion

        #region Ammo
        UpdateMission("Collect Ammo!");
        SpawnAmmo();                            // Ammo

        yield return new WaitForSeconds(.5f);

        // If ammo was already picked up during the half-second wait, the prompt and wait are
        // skipped.
        if (activeRanger.Ammo == 0)
        {
            ShowOvoChat("Ammo has been spawned!\nCollect the Ammo, Bop!", 3f);
            while (activeRanger.Ammo == 0)
                yield return null;
        }

        UpdateMission(true);
        // Ammo count after pickup; a later drop below this value is how the first shot is
        // detected.
        int ammo = activeRanger.Ammo;

        yield return new WaitForSeconds(1);

        yield return StartCoroutine(CWaitMissionExit());
        #endregion

        #region Switch weapon
        UpdateMission("Shoot them!\nTap the switch button to equip laser gun");

        ShowOvoChat("Tap the switch button\nto equip Laser Gun, Bip!", 3f);
        playGUI.BottomRightPanelVisible = true;
        yield return new WaitForSeconds(1f);
        ovo.DoWarning();

        enemyIds[0] = SpawnEnemy(EnemyType.Boredom1, enemySpawnPos[0], true, false);
        enemyIds[1] = SpawnEnemy(EnemyType.Boredom1, enemySpawnPos[1], true, false);
        enemyIds[2] = SpawnEnemy(EnemyType.Boredom1, enemySpawnPos[2], true, false);

        while (!activeRanger.UsingGun)
        {
            yield return null;
        }

        DisableButtonOverlay("BottomRightPanel/SwapWeaponButton");

        ShowOvoChat("Tap the laser gun button\nto shoot, Bip!", 3f);
        yield return new WaitForSeconds(2f);

        // Any change in ammo from the recorded count counts as having fired the gun.
        while (activeRanger.Ammo == ammo)
        {
            yield return null;
        }

        DisableJoystickOverlay("GunJoystick");

        // The three enemies are waited on in turn, so the mission ticks only after all three are
        // gone, whatever order they die in.
        while (IsEnemySeen(enemyIds[0]))
            yield return null;

        while (IsEnemySeen(enemyIds[1]))
            yield return null;

        while (IsEnemySeen(enemyIds[2]))
            yield return null;

        UpdateMission(true);
        yield return new WaitForSeconds(.5f);

        ShowOvoChat("Great! Bop Bop!", 2f);
        yield return new WaitForSeconds(2f);

        ovo.DoWarning();

        boss = SpawnBoredomKing();
        gameManager.PlayBGMPriority(GameManager.BGMType.BossBattle);

        var personalManager = PersonalManager.Instance;
        // Fighting the boss unlocks its almanac entry immediately, before the player wins.
        if (!personalManager.IsAlmanacUnlocked(boss.Type))
        {
            personalManager.UnlockAlmanac(boss.Type);
        }

        yield return StartCoroutine(CWaitMissionExit());

        #endregion

        #region Henshin
        UpdateMission("Defeat Boredom King");

        // Henshin
        bool henshinTutor = true;
        bool attackTutor = true;
        bool specialTutor = true;

        // Boss loop, run every 0.2 s until the boss is no longer visible. Each pass waits for a
        // full special bar, has the boss stomp, and plays whichever of the transform, attack and
        // special tips have not yet been shown. The three flags make each tip appear once, except
        // that the transform prompt repeats while the player keeps only punching.
        do
        {
            yield return new WaitForSeconds(.2f);

            int maxSP = activeRanger.Stat.maxSP;
            if (activeRanger.SpecialPoint < maxSP)
            {
                // First waits for any active ranger mode to end, then for the special bar to
                // refill. Both waits stop early if the boss disappears.
                while (activeRanger.RangerMode && boss.Visible)
                    yield return null;

                while (activeRanger.SpecialPoint < maxSP && boss.Visible)
                    yield return null;

                // Keeps the transform button hidden until the script has told the player to use
                // it.
                if (henshinTutor)
                {
                    playGUI.HenshinButtonVisible = false;
                }

                if (boss.Visible)
                {
                    boss.Stomp();
                    // WaitOnBoss gives the stomp up to 3 s but returns as soon as the boss is
                    // gone.
                    yield return StartCoroutine(WaitOnBoss(3));

                    if (henshinTutor)
                    {
                        if (!activeRanger.RangerMode)
                        {
                            henshinTutor = false;

                            ShowOvoChat("You are not strong enough!", 2);
                            yield return new WaitForSeconds(2);

                            ShowOvoChat("Let's transform into\nOwn Super Squad, Bip!", 3);
                            playGUI.HenshinButtonVisible = true;

                            bool hit = false;
                            int nHit = 0;
                            // Counts combo hits on the rising edge of ComboHit, so each hit adds
                            // one to nHit. After three hits without transforming, the counter
                            // resets, the boss stomps again and the prompt repeats. The loop ends
                            // once transformation has started or is already active.
                            do
                            {
                                if (nHit >= 3)
                                {
                                    nHit = 0;
                                    boss.Stomp();
                                    yield return StartCoroutine(WaitOnBoss(3));
                                    ShowOvoChat("You are not strong enough!", 2);
                                    yield return new WaitForSeconds(2);
                                    ShowOvoChat("Let's transform into\nOwn Super Squad, Bip!", 3);
                                }
                                else if (hit)
                                {
                                    if (!activeRanger.ComboHit)
                                        hit = false;
                                }
                                else if (activeRanger.ComboHit)
                                {
                                    hit = true;
                                    nHit++;
                                }
                                yield return null;
                            } while (!activeRanger.IsStartingRangerMode && !activeRanger.RangerMode);

                            CloseOvoChat();
                            playGUI.HenshinButtonVisible = false;

                            // Waits out the transformation before praising it, so the message
                            // appears in ranger mode.
                            while (activeRanger.IsStartingRangerMode)
                            {
                                yield return null;
                            }

                            ShowOvoChat("Cool!! Bop Bop!!", 1);
                            yield return StartCoroutine(WaitOnBoss(1));
                        }
                    }
                    else
                    {
                        // After the first lesson, the script waits for the player to transform on
                        // their own before any other tip.
                        while (!activeRanger.RangerMode)
                        {
                            yield return null;
                        }
                        while (activeRanger.IsStartingRangerMode)
                        {
                            yield return null;
                        }
                    }

                    if (attackTutor)
                    {
                        var maxBossHP = boss.Stat.maxHP;
                        // Thresholds: 40 % of boss max HP and half of max SP, using integer
                        // division. For example, maxHP 1000 gives 400, and maxSP 101 gives 50. The
                        // attack tip plays only while the player is transformed, the boss is above
                        // 400 and SP is above 50, and it holds until one of those stops being
                        // true.
                        int lowBossHP = (int)(0.4f * maxBossHP);

                        int halfSP = maxSP / 2;
                        if (activeRanger.RangerMode && boss.Health > lowBossHP && activeRanger.SpecialPoint > halfSP)
                        {
                            attackTutor = false;
                            ShowOvoChat("Now let's beat the Boredom King!", 3);

                            while (activeRanger.RangerMode && (boss.Health > lowBossHP && activeRanger.SpecialPoint > halfSP))
                                yield return null;
                        }
                    }
                    // The special-power tip re-shows every 10 s until the boss is gone or the
                    // special bar is empty.
                    if (specialTutor && activeRanger.RangerMode && activeRanger.SpecialPoint > 0)
                    {
                        specialTutor = false;
                        playGUI.HenshinButtonVisible = true;

                        do
                        {
                            ShowOvoChat("Let's use special power!", 4);
                            yield return StartCoroutine(WaitOnBoss(10));
                        } while (boss.Visible && activeRanger.SpecialPoint > 0);

                        CloseOvoChat();
                    }
                }
            }
            else
            {
                // With the bar already full, the loop just pauses briefly and checks again.
                yield return StartCoroutine(WaitOnBoss(.1f));
            }
        } while (boss.Visible);

        #endregion

        UpdateMission(true);

        yield return new WaitForSeconds(2);
        playGUI.ShowObjectiveCompleted();

        ShowOvoChat("Yeah! You did it!", 2);
        yield return new WaitForSeconds(2);

        ShowRangerChat("Woohoo", 3);
        yield return new WaitForSeconds(1);

        // OnWin is the only way this level ends, since OnWaveEnd always returns false.
        OnWin();
    }

    /// <summary>
    /// Waits up to duration seconds, counted by summing frame deltas, and returns early once the
    /// boss is no longer visible. For example, a duration of 3 at 60 fps is about 180 frames.
    /// </summary>
    private IEnumerator WaitOnBoss(float duration)
    {
        float t = 0;
        while (t < duration && boss.Visible)
        {
            yield return null;
            t += Time.deltaTime;
        }
    }

    /// <summary>
    /// The boss is instantiated directly rather than through SpawnEnemy, then parented under the
    /// enemy manager and spawned at the first enemy spawn point with its vortex effect.
    /// GetActiveEnemyList adds it separately.
    /// </summary>
    private BoredomKing SpawnBoredomKing()
    {
        GameObject bk = (GameObject)Object.Instantiate(Resources.Load("Prefabs/Enemy/Boss/BoredomKing"));
        Transform tf = bk.GetComponent<Transform>();
        tf.parent = enemyManagerTransform;

        BoredomKing boredomKing = bk.GetComponent<BoredomKing>();
        boredomKing.SpawnVortex = true;
        Vector3 spawnPos = enemySpawnPos[0];

        boredomKing.Spawn(-1, spawnPos);

        return boredomKing;
    }

    private TutorialEnemy CreateTutorialEnemy()
    {
        GameObject enemy = (GameObject)Object.Instantiate(Resources.Load("Prefabs/Enemy/TutorialEnemy"));
        enemy.transform.parent = enemyManagerTransform;
        TutorialEnemy tutorialEnemy = enemy.GetComponent<TutorialEnemy>();
        tutorialEnemies.Add(tutorialEnemy);
        return tutorialEnemy;
    }

    /// <summary>
    /// Returns the first inactive pooled enemy. If all are active, it creates a new one, which
    /// CreateTutorialEnemy also adds to the pool.
    /// </summary>
    private TutorialEnemy GetTutorialEnemy()
    {
        int poolSize = tutorialEnemies.Count;
        foreach (TutorialEnemy tutorialEnemy in tutorialEnemies)
        {
            if (!tutorialEnemy.Active)
            {
                return tutorialEnemy;
            }
        }

        return CreateTutorialEnemy();
    }

    private void SpawnTutorialEnemy(Vector3 spawnPos)
    {
        // Random.Range with int arguments excludes the upper bound, giving 0 to 99 before the
        // modulo picks a border. Borders 0 and 1 get a random x between the x of borders 3 and 2.
        // Other borders get a random z between the z of borders 1 and 0.
        int borderIndex = Random.Range(0, 100) % borderPositions.Length;
        Vector3 targetPos = borderPositions[borderIndex];

        if (borderIndex < 2)
        {
            targetPos.x = Random.Range(borderPositions[3].x, borderPositions[2].x);
        }
        else
        {
            targetPos.z = Random.Range(borderPositions[1].z, borderPositions[0].z);
            if (borderIndex == 3)
            {
                // For border 3, the z from the line above is overwritten. The int Random.Range(-1,
                // 1) returns -1 or 0, so -1 yields -14 and 0 yields 10.
                targetPos.z = Random.Range(-1, 1) < 0 ? -14 : 10;
            }
        }

        TutorialEnemy tutorialEnemy = GetTutorialEnemy();
        tutorialEnemy.name = "Tutorial Enemy";
        tutorialEnemy.Spawn(spawnPos, targetPos);
    }

    /// <summary>
    /// Never finishes on its own; it runs until StopSpawnTutorialEnemyLoop stops it.
    /// </summary>
    private IEnumerator CSpawnTutorialEnemyLoop(Vector3 spawnPos, float delay)
    {
        while (true)
        {
            SpawnTutorialEnemy(spawnPos);
            yield return new WaitForSeconds(delay);
        }
    }

    private void StartSpawnTutorialEnemyLoop(Vector3 spawnPos, float delay)
    {
        // Stopping any earlier loop first keeps at most one loop running under spawnLoopRoutine.
        StopSpawnTutorialEnemyLoop();
        spawnLoopRoutine = CSpawnTutorialEnemyLoop(spawnPos, delay);
        gameManager.StartCoroutine(spawnLoopRoutine);
    }

    private void StopSpawnTutorialEnemyLoop()
    {
        if (spawnLoopRoutine != null)
        {
            gameManager.StopCoroutine(spawnLoopRoutine);
        }
    }

    /// <summary>
    /// Returns the started enumerator so the caller can pass it to StopBlink later.
    /// </summary>
    private IEnumerator StartBlink(Image img)
    {
        var blinkRoutine = CBlink(img);
        StartCoroutine(blinkRoutine);
        return blinkRoutine;
    }

    private void StopBlink(Image img, IEnumerator blinkRoutine)
    {
        gameManager.StopCoroutine(blinkRoutine);
        // After stopping, the image fades back to white over 0.2 s.
        img.CrossFadeColor(Color.white, .2f, true, false);
    }

    /// <summary>
    /// Cross-fades the image between white and a cyan tint every half second, forever.
    /// </summary>
    private IEnumerator CBlink(Image img)
    {
        Color color1 = Color.white;
        Color color2 = new Color32(0, 244, 255, 255);

        while (true)
        {
            img.CrossFadeColor(color2, .5f, false, false);
            yield return new WaitForSeconds(.5f);
            img.CrossFadeColor(color1, .5f, false, false);
            yield return new WaitForSeconds(.5f);
        }
    }

    /// <summary>
    /// Paths are relative to the "Control" child found in OnWaveStarted. A wrong path makes Find
    /// return null, and reading .gameObject then throws.
    /// </summary>
    private void DisableButtonOverlay(string buttonPath)
    {
        playGUIControlTransform.Find(buttonPath + "/Overlay").gameObject.SetActive(false);
    }

    private void DisableJoystickOverlay(string joystickPath)
    {
        playGUIControlTransform.Find(joystickPath + "/Knob/Overlay").gameObject.SetActive(false);
    }


    /// <summary>
    /// The enum value is converted to its name with "Tutorial" appended, so the tutorial loads a
    /// separate ranger variant.
    /// </summary>
    protected override GameObject CreateRanger(RangerType type)
    {
        return CreateRanger(type + "Tutorial");
    }

    protected override List<Enemy> GetActiveEnemyList()
    {
        var enemyList = base.GetActiveEnemyList();

        // The boss is not spawned through SpawnEnemy, so it is appended while visible so that code
        // reading this list includes it.
        if (boss != null && boss.Visible)
        {
            enemyList.Add(boss);
        }

        return enemyList;
    }

}
