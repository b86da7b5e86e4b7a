/*
 * Runs a number-merging puzzle on a 5x5 board of hex or square cells as a state machine that
 * Update steps once per frame. The player drags dealt figures of one or two numbered blocks onto
 * free cells. SnapToMap links the blocks to cells and queues them in LastSnapped. Merge
 * flood-fills equal values and upgrades groups of three or more into the next value.
 * CheckMoreSteps then tests for game over, deals new figures, ticks bombs and saves. Boosters, a
 * scripted tutorial and the timed and bomb modes hook into these states, and each mode and figure
 * form saves to its own PlayerPrefs string.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Scene singleton holding the board, the tray of dealt figures, the booster flags and the turn
/// state; other components reach it through Game.Instance.
/// </summary>
public class Game : MonoBehaviour
{
    //Constants
    private const int GridSize = 5;

    //Prefabs
    public GameObject CellPrefab;
    public GameObject BlockPrefab;
    public GameObject FigurePrefab;
    public GameObject TrashBinPrefab;
    public GameObject MergeAn1;
    public GameObject Merge7An1;
    public GameObject Blast;
    /// <summary>
    /// Rotate buttons, indexed by FigureObjectProperties.NextFigureIndex; the single-figure modes
    /// use index 1, and OtherUpdate spins whichever ones are active.
    /// </summary>
    public GameObject[] RotateList;
    public GameObject ParticlesExplode;
    /// <summary>
    /// Tutorial highlight overlays; child n is shown for tutorial step n and hidden when the step
    /// advances.
    /// </summary>
    public GameObject Highlights;
    /// <summary>
    /// Tutorial pointer whose Animator receives the "next" trigger each time the tutorial advances
    /// a step.
    /// </summary>
    public GameObject Hand;
    
    /// <summary>
    /// Empty-cell sprites: index 0 is used for the hex form and index 1 for the square form.
    /// </summary>
    public Sprite[] FnSpritesEmptyFields;
    /// <summary>
    /// Block shape sprites for the hex form, indexed by value - 1, so values 1 to 7 need seven
    /// entries.
    /// </summary>
    public Sprite[] FnSpritesHex;
    /// <summary>
    /// Block shape sprites for the square form, indexed by value - 1 like FnSpritesHex.
    /// </summary>
    public Sprite[] FnSpritesSquare;

    /// <summary>
    /// Tutorial root object, activated by AddFigure while the tutorial has not been watched.
    /// </summary>
    public GameObject Demo;
    public GameObject TapText;
    

    /// <summary>
    /// Angle pairs for the hex form in 3-block mode. Each row holds one orientation and the same
    /// orientation turned by 180 degrees, and a dealt figure gets a random cell of this table.
    /// </summary>
    int[,] rotateMeNowAnglesArray0 = new int[3, 2] { { 0, 180 }, { -60, 120 }, { -120, 60 } };
    /// <summary>
    /// Angle pairs for the square form: vertical (0, 180) and horizontal (-90, 90).
    /// </summary>
    int[,] rotateMeNowAnglesArray1 = new int[2, 2] { { 0, 180 }, { -90, 90 } };

    #region Session States
    /// <summary>
    /// Highest value that random dealing draws from. It starts at 2, is raised when a merge creates
    /// a larger value, and is capped at 6.
    /// </summary>
    private int AllTimeMaxValue;
    /// <summary>
    /// Highest value on the board, recomputed by each CheckMoreSteps. When it is 7, AddFigure has a
    /// chance to deal a 7 block.
    /// </summary>
    private int MaxValueNow;
    /// <summary>
    /// Read by Update every frame to pick the handler to run; change it only through ChangeState so
    /// the hammer flag is reset as well.
    /// </summary>
    public GameStatePixmania CurrentState = GameStatePixmania.Initializing;
    private bool IsPaused = false;
    /// <summary>
    /// 0 disables danger-aware dealing in AddFigure; 1 to 3 enable it, with higher values making it
    /// more likely.
    /// </summary>
    private int Difficulty;
    /// <summary>
    /// Counts the StartGame calls in this session, including continues.
    /// </summary>
    private int GamesPlayed = 0;

    /// <summary>
    /// Set by StartAfterDelay so that StartGame keeps the score and the board instead of starting a
    /// new game.
    /// </summary>
    private bool ContinueRevive = false;
    /// <summary>
    /// Set once per game when the score first equals a nonzero best score.
    /// </summary>
    private bool HighScoreAchievedAnimationShown = false;
    #endregion
    #region BoosterStates
    /// <summary>
    /// While set, the next figure the player taps is handed to the booster manager instead of being
    /// picked up.
    /// </summary>
    public bool TrashBinON;
    /// <summary>
    /// Set by UIHammer, cleared by EndHammer and by every ChangeState call.
    /// </summary>
    public bool HammerON;
    /// <summary>
    /// Set by UIBomb and cleared by ApplyBomb or EndBomb. While it is set, taps on figures are
    /// ignored.
    /// </summary>
    public bool BombON;
    /// <summary>
    /// Reset by SnapToMap and set by Merge when a placement produces at least one merge.
    /// </summary>
    public bool WasMerge;
    #endregion

    //Game Session Elements
    public static GameMode CurrentMode;
    /// <summary>
    /// Figures waiting in the tray: three in 3-block mode, one in the other modes.
    /// </summary>
    public List<GameObject> NextFigureList = new List<GameObject>();
    /// <summary>
    /// Cell objects indexed [column, row]. In the hex form the six cut-off corner positions stay
    /// null, so every scan must skip null entries.
    /// </summary>
    public GameObject[,] Map = new GameObject[GridSize, GridSize];

    #region Timed Mode
    public TypeGameOver typeGameOver;
    public GameObject TimedPanel;
    public Timed timed;
    #endregion
    #region Bonus Panel at Left
    public GameObject UIBoosterButtonsPanelScreen;
    #endregion

    //Rules!
    private float _ReturnSpeed = 30f;
    private float _BonusSpeed = 0.04f; //скорость добавления бонусных очков при срабатывании комбинации

    //Figure Colors
    public Color[] Colors;
    /// <summary>
    /// Bombs currently ticking. It is filled by PutBombOnMap and LoadGame and pruned whenever their
    /// blocks are cleared.
    /// </summary>
    public List<Bomb> bombList = new List<Bomb>();

    /// <summary>
    /// Seconds accumulated in WaitingBeforeMergingNext before the next merge check runs.
    /// </summary>
    private float waitTime;

    //Accomodation stuff
    float dx = 1.95f;
    float dx2 = 1.77f;
    /// <summary>
    /// Hex row spacing; Dy returns this or dy2.
    /// </summary>
    float dy = 1.8f;
    float dy2 = 1.77f;

    /// <summary>
    /// Free cells counted by the last CheckMoreSteps; AddFigure runs danger-aware dealing only when
    /// at least 5 are free.
    /// </summary>
    private int FreeRooms;
    /// <summary>
    /// Danger flags indexed by block value. Indices 1 to 6 are reset per use, and the size of 8
    /// lets a value of 7 be indexed without overflow.
    /// </summary>
    bool[] dangers = new bool[8];

    /// <summary>
    /// Group found by the last MergeValue call; Merge clears it before each flood fill.
    /// </summary>
    LinkedList<MapBlock> matches = new LinkedList<MapBlock>();
    /// <summary>
    /// Cells whose blocks still have to be checked for a merge. SnapToMap, CleanupAnimated and
    /// upgrade merges append to it, and Merge consumes it one cell per step.
    /// </summary>
    LinkedList<MapBlock> LastSnapped = new LinkedList<MapBlock>();

    /// <summary>
    /// Upgrade merges in the current chain; it is passed to the timed bonus and to the
    /// congratulation words, then reset.
    /// </summary>
    int countMerges;
    /// <summary>
    /// Visited flags for MergeValue, cleared at the start of every call.
    /// </summary>
    bool[,] marked = new bool[GridSize, GridSize];

    /// <summary>
    /// Transform of the figure being slid back, latched on the first frame of FigureReturningBack.
    /// </summary>
    Transform _FigTransform;
    /// <summary>
    /// False until the slide-back animation has latched its transform, and false again once it
    /// ends.
    /// </summary>
    bool _FigureReturning = false;

    public GameObject rubyFly;
    public Transform rubyFlyCanvasTr;

    //Touch
    private Vector3 FigureStartPosition = new Vector2(0, -4.25f);
    private GameObject SelectedFigure;
    private Vector3 SliderStartPosition;
    /// <summary>
    /// Distance from the touch point to the figure's origin at pick time, so the figure does not
    /// jump under the finger.
    /// </summary>
    private Vector3 _Offset;
    /// <summary>
    /// Maximum lift, in world units, added above the finger while dragging.
    /// </summary>
    private float _DeltaUpSet = 1f;
    private float _DeltaUpNow = 0;
    /// <summary>
    /// True while the figure is dragged more than 0.1 units above its slot. On release it chooses
    /// placement over a tap-to-rotate.
    /// </summary>
    private bool _Raised = false;

    /// <summary>
    /// Set in Awake, so it exists before any Start method reads it.
    /// </summary>
    public static Game Instance = null;

    void Awake()
    {
        Instance = this;
    }

    /// <summary>
    /// Initialises preferences and colours before UIStartGame, because starting a game reads both.
    /// </summary>
    void Start()
    {
        LoadPreferences();
        InitColors();

        // Only the first touch drives dragging, so multi-touch is turned off.
        Input.multiTouchEnabled = false;

        if(UIBoosterManager.Instance != null)
        {
            UIBoosterManager.Instance.UpdateUIBoosterTutorialQuestionImages();
        }

        // When a dialog opens, any held figure is put back. The handler is removed in OnDestroy.
        DialogController.instance.onDialogsOpened += OnDialogOpened;
        // Starts a fresh game; the state becomes Initializing, and the next Update builds the
        // board.
        UIStartGame();
    }

    private void OnDestroy()
    {
        DialogController.instance.onDialogsOpened -= OnDialogOpened;
    }

    /// <summary>
    /// Resets per-game values for a new game or a continue. Only a new game returns to
    /// Initializing, where InitGame builds the board and loads or deals figures.
    /// </summary>
    void StartGame()
    {
       
        if (CurrentMode == GameMode.MODE_TIMED)
        {
            TimedPanel.SetActive(true);
            timed.enabled = true;
        }
        if (CurrentMode == GameMode.MODE_BOMB)
        {
            // Bomb-mode counter restarts at 1 each game; SaveGame and LoadGame persist it.
            Bomb.Increment = 1;
        }

        GamesPlayed++;
        // A continue keeps the score; only a new game zeroes it.
        if (!ContinueRevive)ScoreController.SetBalance(0);
        if (Audio.Instance != null)
        {
            Audio.Instance.StopPlayingGameOver();
            Audio.Instance.PlayPositioned();
        }
        // While the tutorial is unwatched, Cleanup wipes the board and marks the game completed,
        // so InitGame deals the scripted figures instead of loading a save. The booster panel is
        // shown again when the tutorial ends in Merge.
        if(!Preferences.HasDemoWatched()) {
            Preferences.DemoStep = 0;
            Cleanup();
            UIBoosterButtonsPanelScreen.SetActive(false);
        }

        // The integer Random.Range excludes its upper bound, so this gives 1, 2 or 3.
        Difficulty = UnityEngine.Random.Range(1, 4);
        if(!Preferences.HasDemoWatched()) Difficulty = 0; //0 для демки!
        AllTimeMaxValue = 2;
        MaxValueNow = 2;
        IsPaused = false;
        UpdateDifficulty();
        HighScoreAchievedAnimationShown = false;

        // On a continue the state is left as CleanupAnimated set it (Merging), so the board is
        // kept and the three placed 7 blocks are resolved first.
        if(!ContinueRevive) ChangeState(GameStatePixmania.Initializing);
    }

    /// <summary>
    /// If a dialog opens while a figure is held, it is snapped back and the cell highlights are
    /// cleared, so the figure is not left stuck mid-drag under the dialog.
    /// </summary>
    void OnDialogOpened()
    {
        if (CurrentState == GameStatePixmania.PlayerTurn)
        {
            if (SelectedFigure == null) return;

            FigureReturningBackNow();
            ClearHighlight();
        }
    }

    /// <summary>
    /// Runs the handler for the current state, then OtherUpdate, which runs in every state.
    /// </summary>
    void Update()
    {
        switch (CurrentState)
        {
            case GameStatePixmania.Pause:
                { break; }
            case GameStatePixmania.TitleScreen:
                {
                    break;
                }
            case GameStatePixmania.Initializing:
                {
                    InitGame();
                    break;
                }
            case GameStatePixmania.PlayerTurn:
                {
                    PlayerTurn();
                    break;
                }
            case GameStatePixmania.Processing:
                {
                    Process();
                    break;
                }
            case GameStatePixmania.Merging:
                {
                    Merge();
                    break;
                }
            // Adds a 0.3 second pause between chained merges so each upgrade can be seen before
            // the next check runs.
            case GameStatePixmania.WaitingBeforeMergingNext:
                {
                    waitTime += Time.deltaTime;
                    if (waitTime >= 0.3f)
                    {
                        waitTime = 0;
                        ChangeState(GameStatePixmania.Merging);
                    }
                    break;
                }
            case GameStatePixmania.CheckMoreSteps:
                {
                    CheckMoreSteps();
                    break;
                }
            case GameStatePixmania.FigureReturningBack:
                {
                    StateUpdateFigureReturningBack();
                    break;
                }
            // Moving to TitleScreen first makes GameOver run only once; TitleScreen does nothing
            // on later frames.
            case GameStatePixmania.GameOver:
                {
                    ChangeState(GameStatePixmania.TitleScreen);
                    GameOver();
                    break;
                }
        }
        OtherUpdate();
    }


    /// <summary>
    /// Spins every active rotate button clockwise at 40 degrees per second; 3-block mode has no
    /// rotate buttons and skips this.
    /// </summary>
    void OtherUpdate()
    {
        if (CurrentMode != GameMode.MODE_3_BLOCKS)
        {
            foreach (GameObject r in RotateList)
            {
                if(r != null)
                {
                    if (r.activeSelf)
                    {
                        r.transform.Rotate(Vector3.forward, -1 * Time.deltaTime * 40);
                    }
                }
            }
        }
    }

    /// <summary>
    /// Destroys the tray figures, every active object tagged Block, and every cell, then marks the
    /// game completed so the next InitGame deals a fresh board instead of loading the save.
    /// </summary>
    public void Cleanup()
    {
        foreach (GameObject go in NextFigureList)
        {
            Destroy(go);
        }
        NextFigureList.Clear();

        // FindGameObjectsWithTag returns only active objects, so inactive blocks are not reached
        // here.
        GameObject[] blockGameObjects = GameObject.FindGameObjectsWithTag("Block");
        foreach (GameObject go in blockGameObjects)
        {
            Destroy(go);
        }

        for (int i = 0; i < GridSize; i++)
        {
            for (int j = 0; j < GridSize; j++)
            {
                GameObject map = Map[i, j];
                Destroy(map);
            }
        }

        // Rotate buttons are used only outside 3-block mode, so only there are they hidden.
        if (CurrentMode != GameMode.MODE_3_BLOCKS)
        {
            for (int i = 0; i < RotateList.Length; i++)
            {
                GameObject map = RotateList[i];
                map.SetActive(false);
            }
        }
        Preferences.MarkGameCompleted();
    }

    /// <summary>
    /// Every transition disarms the hammer, so an armed hammer lasts only until the next state
    /// change.
    /// </summary>
    public void ChangeState(GameStatePixmania newState)
    {
        CurrentState = newState;
        //remove booster!
        HammerON = false;
    }

    //Check for more Steps, mostly for the player
    void CheckMoreSteps() {
        // Scans every cell once. It counts free cells, records the highest value on the board, and
        // notes whether any two free cells are index-adjacent, which in both layouts means they
        // are neighbours that can take a double figure.
        FreeRooms = 0;
        MaxValueNow = 0;
        bool gameOver = true;
        // Passed to AddFigure, which deals a double figure only when this is true.
        bool canFit2 = false;

        for (int i = 0; i < GridSize; ++i)
        {
            for (int j = 0; j < GridSize; ++j)
            {
                GameObject room = Map[i, j];
                if (room == null) continue;
                MapBlock mb = room.GetComponent<MapBlock>();
                if (!mb.IsOccupied)
                {
                    gameOver = false;
                    FreeRooms++;
                    if (i > 0) {
                        GameObject room2 = Map[i - 1, j];
                        if (room2 != null)
                        {
                            MapBlock mb2 = room2.GetComponent<MapBlock>();
                            if (!mb2.IsOccupied)
                            {
                                canFit2 = true;
                            }
                        }
                    }
                    if (i < 4)
                    {
                        GameObject room2 = Map[i + 1, j];
                        if (room2 != null)
                        {
                            MapBlock mb2 = room2.GetComponent<MapBlock>();
                            if (!mb2.IsOccupied)
                            {
                                canFit2 = true;
                            }
                        }
                    }
                    if (j > 0)
                    {
                        GameObject room2 = Map[i, j - 1];
                        if (room2 != null)
                        {
                            MapBlock mb2 = room2.GetComponent<MapBlock>();
                            if (!mb2.IsOccupied)
                            {
                                canFit2 = true;
                            }
                        }
                    }
                    if (j < 4)
                    {
                        GameObject room2 = Map[i, j + 1];
                        if (room2 != null)
                        {
                            MapBlock mb2 = room2.GetComponent<MapBlock>();
                            if (!mb2.IsOccupied)
                            {
                                canFit2 = true;
                            }
                        }
                    }
                }else
                {
                    int myValue = mb.LinkedBlock.GetComponent<BlockProperties>().Value;
                    if(myValue > MaxValueNow)
                    {
                        MaxValueNow = myValue;
                    }
                }
                // Consistency checks between the occupied flag and the linked block; they only
                // write to the log.
                if(mb.IsOccupied && mb.LinkedBlock == null)
                {
                    Debug.Log("Oooops3a");
                }
                if(!mb.IsOccupied && mb.LinkedBlock != null)
                {
                    Debug.Log("Oooops3b");
                }
            }
        }
        UpdateDifficulty();

        if (!HighScoreAchievedAnimationShown)
        {
            // Sets the flag only; nothing in this class reads it again.
            if(ScoreController.GetBalance() != 0 && ScoreController.GetBalance() == BestScoreController.GetBalance())
            {
                HighScoreAchievedAnimationShown = true;
            }
        }
        
        // A board with no free cell ends the game before anything is dealt or saved.
        if (gameOver) { 
            ChangeState(GameStatePixmania.GameOver);
            return;
        }
        else if (NextFigureList.Count == 0) {
            // Empty tray: deal new figures. In single-figure mode,
            // CheckGameOverByCurrentNextFigure only animates the boosters as a hint and does not
            // change state.
            InitNextFigureList(canFit2);
            CheckGameOverByCurrentNextFigure();
            // A fresh 3-block set keeps its dealt angles, so it may not fit anywhere.
            if (CurrentMode == GameMode.MODE_3_BLOCKS && IsGameOverByFitAbsent3BlocksMode())
            {
                ChangeState(GameStatePixmania.GameOver);
                return;
            }
        }
        else {
            // Figures are still in the tray: check whether any of them still fits. 3-block figures
            // cannot be rotated, so their fit depends on the dealt angle.
            if (CurrentMode == GameMode.MODE_3_BLOCKS)
            {
                if (IsGameOverByFitAbsent3BlocksMode())
                {
                    ChangeState(GameStatePixmania.GameOver);
                    return;
                }
            }
            else
            {
                print("[IsGameOverByFitAbsent]");
                if (IsGameOverByFitAbsent())
                {
                    ChangeState(GameStatePixmania.GameOver);
                    return;
                }
            }
        }

        // Each live bomb counts down once per completed turn. Reaching zero ends the game before
        // SaveGame, so the stored game is the one from the previous turn.
        if (CurrentMode == GameMode.MODE_BOMB)
        {
            foreach(Bomb b in bombList)
            {
                if (!b.IsCountDownZero())
                {
                    b.Decrement();
                    if (b.IsCountDownZero())
                    {
                        ChangeState(GameStatePixmania.GameOver);
                        return;
                    }
                }
            }

            // Bomb.IsCanPutBomb decides whether a new bomb is placed this turn.
            if (Bomb.IsCanPutBomb())
            {
                PutBombOnMap();
            }
        }

        // Every completed turn is saved before control returns to the player.
        SaveGame();
        ChangeState(GameStatePixmania.PlayerTurn);
    }

    //Init Next Figure
    void InitNextFigureList(bool canFit2) {

        // 3-block mode deals three figures, and the other modes deal one.
        int count = CurrentMode == GameMode.MODE_3_BLOCKS ? 3 : 1;
        for (int i=0;i< count; ++ i)
        {
            GameObject cont = AddFigure(canFit2);
            NextFigureList.Add(cont);
            FigureObjectProperties fop = cont.GetComponent<FigureObjectProperties>();
            // In 3-block mode the index is the tray slot 0 to 2. Otherwise it is 1, here and in
            // LoadGame, so those modes use RotateList[1].
            fop.NextFigureIndex = CurrentMode == GameMode.MODE_3_BLOCKS ? i : 1;
            if (CurrentMode != GameMode.MODE_3_BLOCKS)
            {
                GameObject r = RotateList[fop.NextFigureIndex];
                // The rotate button is shown only for two-block figures.
                r.SetActive(cont.transform.childCount == 2 ? true : false);
            }
            else
            {
                int nextAngle = 0;
                // Picks a random row and column of the angle table. For example, row 2 and column
                // 1 of the hex table give 60, and the figure is turned by that angle at once.
                if (Prefs.selectedFigureForm == 0) nextAngle = rotateMeNowAnglesArray0[UnityEngine.Random.Range(0, 3), UnityEngine.Random.Range(0, 2)];
                else nextAngle = rotateMeNowAnglesArray1[UnityEngine.Random.Range(0, 2), UnityEngine.Random.Range(0, 2)];
                fop.NextFigureRotateAngle = nextAngle;
                RotateMeNow(cont, Vector3.forward * nextAngle);
            }
        }

        // Spreads the dealt figures across the tray.
        UpdatePositionsInNextFigureList();
    }

    /// <summary>
    /// For the single figure of the non-3-block modes, checks whether it can still merge when few
    /// cells are free. If it cannot, the booster buttons are animated as a hint; the state is not
    /// changed.
    /// </summary>
    void CheckGameOverByCurrentNextFigure()
    {
        // Only the one-figure tray is checked.
        if (NextFigureList.Count != 1) return;

        GameObject cont = NextFigureList[0];
        Transform[] blocks = new Transform[2];
        Transform[] reverseBlocks = new Transform[2];
        List<MapBlock> roomsList = new List<MapBlock>();

        int count = cont.transform.childCount;
        for (int i = 0; i < count; ++i)
        {
            blocks[i] = cont.transform.GetChild(i);
            // For two blocks [a, b] this builds [b, a], so both assignments of the blocks to the
            // free cells can be tried; for one block both arrays are the same.
            reverseBlocks[count - i - 1] = blocks[i];
        }

        for (int i = 0; i < GridSize; ++i)
        {
            for (int j = 0; j < GridSize; ++j)
            {
                GameObject room = Map[i, j];
                if (room == null) continue;
                MapBlock mb = room.GetComponent<MapBlock>();
                if (mb.IsOccupied)
                {
                    continue;
                }
                roomsList.Add(mb);
            }
        }

        // When more cells are free than the figure has blocks, the check stops here and no hint is
        // shown.
        if (count == 1)
        {
            if (roomsList.Count > 1) return;
        }
        else if (count == 2)
        {
            if (roomsList.Count > 2) return;
        }

        bool gameOver = true;

        bool isCanBeMerge = false;
        if (count == 1)
        {
            isCanBeMerge = IsCanBeMergeForBlocks(count, roomsList, blocks);
            if (isCanBeMerge)
            {
                gameOver = false;
            }
        }else if (count == 2)
        {
            isCanBeMerge = IsCanBeMergeForBlocks(count, roomsList, blocks);
            if (isCanBeMerge)
            {
                gameOver = false;
            }
            else
            {
                isCanBeMerge = IsCanBeMergeForBlocks(count, roomsList, reverseBlocks);
                if (isCanBeMerge)
                {
                    gameOver = false;
                }
            }
        }

        // Clears the temporary placement so later TempMergeValue calls see only real blocks.
        for (int i = 0; i < roomsList.Count; ++i)
        {
            MapBlock mb = roomsList[i];
            mb.TempIsOccupied = false;
            mb.TempLinkedBlock = null;
        }

        if (gameOver)
        {
            if(BoostersAnimation.Instance != null)
            {
                BoostersAnimation.Instance.AnimateBoosters();
            }
        }
    }

    /// <summary>
    /// Places block i on free cell i in the temporary fields, gives the block that cell's position,
    /// then asks IsCanBeMerge whether any group of three or more would form.
    /// </summary>
    bool IsCanBeMergeForBlocks(int count, List<MapBlock> roomsList, Transform[] blocks)
    {
        for (int i = 0; i < count; ++i)
        {
            Transform block = blocks[i];
            MapBlock mb = roomsList[i];
            mb.TempIsOccupied = true;
            mb.TempLinkedBlock = block.gameObject;
            block.GetComponent<BlockProperties>().Position = mb.Position;
        }

        for (int i = 0; i < count; ++i)
        {
            if (IsCanBeMerge(roomsList))
            {
                return true;
            }
        }

        return false;
    }

    /// <summary>
    /// Flood-fills from each temporarily filled cell over real and temporary blocks. For example, a
    /// temporary 2 next to two placed 2 blocks gives TempMatches a count of 3, so the method
    /// returns true.
    /// </summary>
    bool IsCanBeMerge(List<MapBlock> roomsList)
    {
        for(int i = 0; i < roomsList.Count; ++i)
        {
            MapBlock mb = roomsList[i];
            TempMatches.Clear();
            int val = mb.TempLinkedBlock.GetComponent<BlockProperties>().Value;
            int x = mb.Position.X;
            int y = mb.Position.Y;
            TempMergeValue(val, x, y);
            if(TempMatches.Count >= 3)
            {
                return true;
            }
        }

        return false;
    }

    /// <summary>
    /// Non-3-block fit test. A single-block figure always counts as placeable, because
    /// CheckMoreSteps has already found a free cell. A double figure needs two index-adjacent free
    /// cells, since it can be rotated into either direction.
    /// </summary>
    bool IsGameOverByFitAbsent()
    {
        bool gameOver = true;
        int countF = NextFigureList.Count;

        for(int i = 0; i < countF; ++i)
        {
            GameObject cont = NextFigureList[i];
            if (cont.transform.childCount == 1)
            {
                gameOver = false;
                break;
            }

            bool canFit2 = false;
            for (int j = 0; j < GridSize; ++j)
            {
                for (int k = 0; k < GridSize; ++k)
                {
                    GameObject room = Map[j, k];
                    if (room == null) continue;
                    MapBlock mb = room.GetComponent<MapBlock>();
                    if (!mb.IsOccupied)
                    {
                        if (j > 0)
                        {
                            GameObject room2 = Map[j - 1, k];
                            if (room2 != null)
                            {
                                MapBlock mb2 = room2.GetComponent<MapBlock>();
                                if (!mb2.IsOccupied)
                                {
                                    canFit2 = true;
                                }
                            }
                        }
                        if (j < 4)
                        {
                            GameObject room2 = Map[j + 1, k];
                            if (room2 != null)
                            {
                                MapBlock mb2 = room2.GetComponent<MapBlock>();
                                if (!mb2.IsOccupied)
                                {
                                    canFit2 = true;
                                }
                            }
                        }
                        if (k > 0)
                        {
                            GameObject room2 = Map[j, k - 1];
                            if (room2 != null)
                            {
                                MapBlock mb2 = room2.GetComponent<MapBlock>();
                                if (!mb2.IsOccupied)
                                {
                                    canFit2 = true;
                                }
                            }
                        }
                        if (k < 4)
                        {
                            GameObject room2 = Map[j, k + 1];
                            if (room2 != null)
                            {
                                MapBlock mb2 = room2.GetComponent<MapBlock>();
                                if (!mb2.IsOccupied)
                                {
                                    canFit2 = true;
                                }
                            }
                        }
                    }
                }
            }

            // The result reflects the last figure checked; in these modes the tray holds one
            // figure.
            gameOver = !canFit2;
        }
        return gameOver;
    }

    /// <summary>
    /// Game-over test for 3-block mode. The game continues if any tray figure fits. A single block
    /// fits on any free cell. A double fits only if a free cell has a free neighbour in the
    /// direction given by its dealt angle, because these figures are not rotated by the player.
    /// </summary>
    bool IsGameOverByFitAbsent3BlocksMode()
    {
        bool gameOver = true;
        int countF = NextFigureList.Count;

        for (int i = 0; i < countF; ++i)
        {
            GameObject cont = NextFigureList[i];
            if (cont.transform.childCount == 1)
            {
                gameOver = false;
                break;
            }

            FigureObjectProperties fop = cont.GetComponent<FigureObjectProperties>();
            bool canFit2 = false;
            for (int j = 0; j < GridSize; ++j)
            {
                for (int k = 0; k < GridSize; ++k)
                {
                    GameObject room = Map[j, k];
                    if (room == null) continue;
                    MapBlock mb = room.GetComponent<MapBlock>();
                    if (!mb.IsOccupied)
                    {
                        // Hex form: odd rows are shifted right by Dx/2, so the column of a
                        // diagonal neighbour depends on the parity of the row.
                        if(Prefs.selectedFigureForm == 0)
                        {
                            // At 0 or 180 degrees the blocks sit Dx/2 right and Dy up from each
                            // other, so a free cell pairs with its lower-left or upper-right
                            // neighbour. For example, (2,2) pairs with (1,1) or (2,3), and (2,1)
                            // pairs with (2,0) or (3,2).
                            if (fop.NextFigureRotateAngle == 0 || fop.NextFigureRotateAngle == 180)
                            {
                                int ic = 0;
                                if (k > 0)
                                {
                                    if (k % 2 == 0) ic = 1;
                                    else ic = 0;
                                    if (j - ic >= 0)
                                    {
                                        GameObject room2 = Map[j - ic, k - 1];
                                        if (room2 != null)
                                        {
                                            MapBlock mb2 = room2.GetComponent<MapBlock>();
                                            if (!mb2.IsOccupied)
                                            {
                                                canFit2 = true;
                                            }
                                        }
                                    }
                                }
                                if (k < 4)
                                {
                                    ic = k % 2 == 0 ? 0 : 1;
                                    if (j + ic <= 4)
                                    {
                                        GameObject room2 = Map[j + ic, k + 1];
                                        if (room2 != null)
                                        {
                                            MapBlock mb2 = room2.GetComponent<MapBlock>();
                                            if (!mb2.IsOccupied)
                                            {
                                                canFit2 = true;
                                            }
                                        }
                                    }
                                }
                            }
                            else if (fop.NextFigureRotateAngle == -60 || fop.NextFigureRotateAngle == 120)
                            {
                                // At -60 or 120 degrees the pair lies in one row, so the left and
                                // right cells are checked.
                                if (j > 0)
                                {
                                    GameObject room2 = Map[j - 1, k];
                                    if (room2 != null)
                                    {
                                        MapBlock mb2 = room2.GetComponent<MapBlock>();
                                        if (!mb2.IsOccupied)
                                        {
                                            canFit2 = true;
                                        }
                                    }
                                }
                                if (j < 4)
                                {
                                    GameObject room2 = Map[j + 1, k];
                                    if (room2 != null)
                                    {
                                        MapBlock mb2 = room2.GetComponent<MapBlock>();
                                        if (!mb2.IsOccupied)
                                        {
                                            canFit2 = true;
                                        }
                                    }
                                }
                            }
                            else if (fop.NextFigureRotateAngle == -120 || fop.NextFigureRotateAngle == 60)
                            {
                                // At 60 or -120 degrees the pair runs lower-right to upper-left.
                                // For example, (2,2) pairs with (2,1) below or (1,3) above.
                                int ic = 0;
                                if (k > 0)
                                {
                                    ic = k % 2 == 0 ? 0 : 1;
                                    if (j + ic <= 4)
                                    {
                                        GameObject room2 = Map[j + ic, k - 1];
                                        if (room2 != null)
                                        {
                                            MapBlock mb2 = room2.GetComponent<MapBlock>();
                                            if (!mb2.IsOccupied)
                                            {
                                                canFit2 = true;
                                            }
                                        }
                                    }
                                }
                                if (k < 4)
                                {
                                    if (k % 2 == 0) ic = 1;
                                    else ic = 0;
                                    if (j - ic >= 0)
                                    {
                                        GameObject room2 = Map[j - ic, k + 1];
                                        if (room2 != null)
                                        {
                                            MapBlock mb2 = room2.GetComponent<MapBlock>();
                                            if (!mb2.IsOccupied)
                                            {
                                                canFit2 = true;
                                            }
                                        }
                                    }
                                }
                            }
                        }
                        else
                        {
                            // Square form at 0 or 180 degrees: the pair is vertical, so the cells
                            // one row below and above are checked.
                            if (fop.NextFigureRotateAngle == 0 || fop.NextFigureRotateAngle == 180 )
                            {
                                if (k > 0)
                                {
                                    GameObject room2 = Map[j, k - 1];
                                    if (room2 != null)
                                    {
                                        MapBlock mb2 = room2.GetComponent<MapBlock>();
                                        if (!mb2.IsOccupied)
                                        {
                                            canFit2 = true;
                                        }
                                    }
                                }
                                if (k < 4)
                                {
                                    GameObject room2 = Map[j, k + 1];
                                    if (room2 != null)
                                    {
                                        MapBlock mb2 = room2.GetComponent<MapBlock>();
                                        if (!mb2.IsOccupied)
                                        {
                                            canFit2 = true;
                                        }
                                    }
                                }
                            }
                            else if (fop.NextFigureRotateAngle == -90 || fop.NextFigureRotateAngle == 90)
                            {
                                // At -90 or 90 degrees the square pair is horizontal.
                                if (j > 0)
                                {
                                    GameObject room2 = Map[j - 1, k];
                                    if (room2 != null)
                                    {
                                        MapBlock mb2 = room2.GetComponent<MapBlock>();
                                        if (!mb2.IsOccupied)
                                        {
                                            canFit2 = true;
                                        }
                                    }
                                }
                                if (j < 4)
                                {
                                    GameObject room2 = Map[j + 1, k];
                                    if (room2 != null)
                                    {
                                        MapBlock mb2 = room2.GetComponent<MapBlock>();
                                        if (!mb2.IsOccupied)
                                        {
                                            canFit2 = true;
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }

            // One fitting figure is enough to continue.
            if (canFit2)
            {
                gameOver = false;
                break;
            }
        }
        return gameOver;
    }

    //Move the dropped figure back to its start position
    void StateUpdateFigureReturningBack()
    {
        // The first call only latches the held figure. Later frames move it ReturnSpeed *
        // deltaTime toward its slot, which is 0.5 units a frame at 60 fps, and snap it home once
        // it is within 0.05 on both axes.
        if (_FigureReturning)
        {
            float step = Time.deltaTime * _ReturnSpeed; // calculate distance to move
            _FigTransform.position = Vector3.MoveTowards(_FigTransform.position, FigureStartPosition, step);
            if (Mathf.Abs(_FigTransform.position.x - FigureStartPosition.x) <= 0.05f)
            {
                if (Mathf.Abs(_FigTransform.position.y - FigureStartPosition.y) <= 0.05f)
                {
                    FigureReturningBackNow();
                }
            }
        }
        else
        {
            _FigTransform = SelectedFigure.transform;
            _FigureReturning = true;
        }
    }

    //Put the selected figure back to its start position at once
    public void FigureReturningBackNow(bool endFigureReturning = true)
    {
        // Puts the held figure back at once: slot position, tray scale, default sorting layer and
        // rotate button. With endFigureReturning it also ends the slide-back animation and returns
        // to PlayerTurn.
        if (SelectedFigure == null) return;
        SelectedFigure.transform.position = FigureStartPosition;
        // 0.7 matches the scale given to new containers; dragging raises the figure to full size.
        SelectedFigure.transform.localScale = 0.7f * Vector3.one;
        SetSortingLayerNameForSelectedFigure("Default");

        if (CurrentMode != GameMode.MODE_3_BLOCKS)
        {
            FigureObjectProperties fop = SelectedFigure.GetComponent<FigureObjectProperties>();
            GameObject r = RotateList[fop.NextFigureIndex];
            // A two-block figure gets its rotate button back, except in tutorial step 2, where
            // rotating is disabled.
            if (SelectedFigure.transform.childCount == 2)
            {
                if (Preferences.DemoStep != 2)
                {
                    r.SetActive(true);
                }
            }
            else
            {
                r.SetActive(false);
            }
        }
        

        SelectedFigure = null;
        // PlayerTurn passes false after a tap, because the state is already PlayerTurn and no
        // animation is running.
        if(endFigureReturning)
        {
            _FigureReturning = false;
            Audio.Instance.PlayReturned();
            ChangeState(GameStatePixmania.PlayerTurn);
        }
    }

    //Up difficulty depends of score
    public void UpdateDifficulty() {
        // Raises difficulty only from 0, which is the tutorial setting, once the score reaches
        // 750; the new value is 1 or 2. Nonzero values are left alone.
        if (Difficulty == 0 && ScoreController.GetBalance() >= 750) Difficulty = UnityEngine.Random.Range(1, 3);
    }

    void LoadPreferences()
    {
        Preferences.Init();
    }

    /// <summary>
    /// IsPaused blocks the booster buttons and tells UIResume there is something to resume.
    /// </summary>
    public void Pause()
    {
        IsPaused = true;
        ChangeState(GameStatePixmania.Pause);
    }

    /// <summary>
    /// Resuming always returns to PlayerTurn, whichever state was active before the pause.
    /// </summary>
    public void UIResume() {
        if (IsPaused)
        {
            IsPaused = false;
            ChangeState(GameStatePixmania.PlayerTurn);
        }
    }
    /// <summary>
    /// Shows the explosion help only during the player's turn and records that it has been seen,
    /// which stops new 7 blocks from showing their hint.
    /// </summary>
    public void ShowExplosionDemo () {
        if (CurrentState != GameStatePixmania.PlayerTurn) return;
        DialogController.instance.ShowDialog(DialogType.DHelpExplanation, DialogShow.STACK);
        Preferences.MarkExplosionWatched();
    }

    /// <summary>
    /// Writes one string: header | tray figures | board cells. For example, a tray with a 3-over-2
    /// double at 0 degrees and a single 1 at 120 degrees becomes "3_2_0, 1_120". A 4 block in cell
    /// (2,1) at (0.975, 0) becomes "2,1,4,0.975,0|". LoadGame parses this same layout.
    /// </summary>
    public void SaveGame()
    {
        int count = NextFigureList.Count;
        string saveFigures = string.Empty;
        for (int i = 0; i < count; ++i)
        {
            GameObject cont = NextFigureList[i];
            int ccount = cont.transform.childCount;
            string figureSave = string.Empty;
            for (int j = 0; j < ccount; ++j)
            {
                GameObject go = cont.transform.GetChild(j).gameObject;
                BlockProperties bp = go.GetComponent<BlockProperties>();
                // Block values joined by underscores in child order; the rotation angle is
                // appended last, so a piece has two parts for a single block and three for a
                // double.
                if (j != 0) figureSave += "_";
                figureSave += bp.Value;
            }
            FigureObjectProperties fop = cont.GetComponent<FigureObjectProperties>();
            figureSave += "_" + fop.NextFigureRotateAngle.ToString();
            // Figures are separated by a comma and a space, so the header and cell sections keep
            // their own commas.
            if (i != 0) saveFigures += ", ";
            saveFigures += figureSave;
        }

        string line = string.Empty;
        line += ScoreController.GetBalance();
        line += ",";
        line += UIBoosterManager.Instance.isFirstUsegeContinueInCurrentSession ? 1 : 0;
        line += ",";
        line += UIBoosterManager.Instance.continuePrice;
        line += ",";
        line += UIBoosterManager.Instance.booster1Price;
        line += ",";
        line += UIBoosterManager.Instance.booster2Price;
        line += ",";
        line += UIBoosterManager.Instance.booster3Price;

        // The optional seventh header field holds the remaining time in timed mode or
        // Bomb.Increment in bomb mode; LoadGame reads both from index 6.
        if(CurrentMode == GameMode.MODE_TIMED)
        {
            line += ",";
            line += (int)timed.currentTime;
        }

        if (CurrentMode == GameMode.MODE_BOMB)
        {
            line += ",";
            line += Bomb.Increment;
        }

        line += "|";

        line += saveFigures;

        line += "|";

        // One entry per occupied cell, each ending with "|", so splitting the whole line leaves an
        // empty last piece, which LoadGame skips.
        for (int i = 0; i < GridSize; ++i)
        {
            for (int j = 0; j < GridSize; ++j)
            {
               
                GameObject room = Map[i, j];
                if (room == null) continue;
                MapBlock mb = room.GetComponent<MapBlock>();
                if (mb.LinkedBlock == null) continue;
                line += string.Empty;
                line += i;
                line += ",";
                line += j;
                line += ",";
                line += mb.LinkedBlock.GetComponent<BlockProperties>().Value;
                line += ",";
                // Invariant culture keeps "." as the decimal point; a comma decimal would collide
                // with the field separator.
                line += mb.LinkedBlock.transform.position.x.ToString(CultureInfo.InvariantCulture);
                line += ",";
                line += mb.LinkedBlock.transform.position.y.ToString(CultureInfo.InvariantCulture);

                // Bomb mode appends whether the block holds a bomb (1 or 0) and its remaining
                // countdown.
                if(CurrentMode == GameMode.MODE_BOMB)
                {
                    line += ",";
                    line += mb.LinkedBlock.GetComponent<Bomb>().Occupied ? 1 : 0;
                    line += ",";
                    line += mb.LinkedBlock.GetComponent<Bomb>().countDownCurrent;
                }

                line += "|";
            }
        }
        // The key combines mode and figure form. For example, mode value 2 with the square form
        // (1) gives "save2_1", so each combination keeps its own game.
        PlayerPrefs.SetString("save"+((int)CurrentMode).ToString()+"_"+Prefs.selectedFigureForm, line);
        PlayerPrefs.Save();
    }

    /// <summary>
    /// Rebuilds the board, header values and tray from the string SaveGame wrote. Any parse failure
    /// wipes the save and returns false, which makes InitGame reload the scene.
    /// </summary>
    bool LoadGame()
    {
        // A missing key yields an empty string. The header then fails to parse and the catch block
        // handles it as a failed load.
        string loads = PlayerPrefs.GetString("save" + ((int)CurrentMode).ToString() + "_" + Prefs.selectedFigureForm, string.Empty);
        try
        {
            string[] split = loads.Split('|');
            // Pieces from index 2 on are board cells; empty pieces, such as the trailing one, are
            // skipped.
            for (int i = 2; i < split.Length; ++i)
            {
                if (string.IsNullOrEmpty(split[i])) continue;
                string[] data = split[i].Split(',');
                int x = int.Parse(data[0]);
                int y = int.Parse(data[1]);
                int v = int.Parse(data[2]);
                float wx = float.Parse(data[3], CultureInfo.InvariantCulture);
                float wy = float.Parse(data[4], CultureInfo.InvariantCulture);

                int val_occ=0;
                int val_cdc = 0;

                if(CurrentMode == GameMode.MODE_BOMB)
                {
                    val_occ = int.Parse(data[5]);
                    val_cdc = int.Parse(data[6]);
                }

                // An entry pointing at a null hex corner cell is ignored.
                GameObject room = Map[x, y];
                if (room != null)
                {
                    MapBlock mb = room.GetComponent<MapBlock>();
                    mb.IsOccupied = true;
                    mb.LinkedBlock = BuildBlock(v);
                    // The block goes back to its saved world position rather than to the cell
                    // centre.
                    mb.LinkedBlock.transform.position = new Vector2(wx, wy);
                    mb.LinkedBlock.GetComponent<BlockProperties>().Position = mb.Position;
                    // Same sorting orders that SnapToMap and Merge give placed blocks.
                    mb.LinkedBlock.transform.GetChild(0).gameObject.GetComponent<SpriteRenderer>().sortingOrder = 2;
                    mb.LinkedBlock.transform.GetChild(1).gameObject.GetComponent<SpriteRenderer>().sortingOrder = 3;
                    // Only blocks saved with a bomb get their countdown back and rejoin bombList.
                    if (CurrentMode == GameMode.MODE_BOMB && val_occ == 1)
                    {
                        Bomb bomb = mb.LinkedBlock.GetComponent<Bomb>();
                        bomb.countDownCurrent = val_cdc;
                        bomb.OccupyBlock();
                        bombList.Add(bomb);
                    }
                }
            }
            string[] dataHeader = split[0].Split(',');
            int headerScore = int.Parse(dataHeader[0]);
            ScoreController.SetBalance(headerScore);
            // A loaded score above the stored best also raises the best.
            if (headerScore > BestScoreController.GetBalance())
            {
                BestScoreController.SetBalance(headerScore);
            }

            UIBoosterManager.Instance.isFirstUsegeContinueInCurrentSession = int.Parse(dataHeader[1])==1?true:false;
            UIBoosterManager.Instance.continuePrice = int.Parse(dataHeader[2]);
            UIBoosterManager.Instance.booster1Price = int.Parse(dataHeader[3]);
            UIBoosterManager.Instance.booster2Price = int.Parse(dataHeader[4]);
            UIBoosterManager.Instance.booster3Price = int.Parse(dataHeader[5]);

            if (CurrentMode == GameMode.MODE_TIMED)
            {
                timed.currentTime = int.Parse(dataHeader[6]);
            }

            if (CurrentMode == GameMode.MODE_BOMB)
            {
                Bomb.Increment = int.Parse(dataHeader[6]);
            }

            string[] dataF = split[1].Split(',');
            for (int i = 0; i < dataF.Length; ++i)
            {
                string[] PorF = dataF[i].Split('_');
                GameObject cont = null;
                int rotateAngle = 0;
                // Two parts mean a single block, three a double. Any other shape leaves cont null,
                // and the next line throws into the catch block.
                if (PorF.Length == 2)
                {
                    int bl1 = int.Parse(PorF[0]);
                    rotateAngle = int.Parse(PorF[1]);
                    cont = BuildSingleContainer(bl1);
                }
                else if (PorF.Length == 3)
                {
                    int bl1 = int.Parse(PorF[0]);
                    int bl2 = int.Parse(PorF[1]);
                    rotateAngle = int.Parse(PorF[2]);
                    cont = BuildDoubleContainer(bl1, bl2);
                }

                FigureObjectProperties fop = cont.GetComponent<FigureObjectProperties>();
                // Same slot rule as InitNextFigureList.
                fop.NextFigureIndex = CurrentMode == GameMode.MODE_3_BLOCKS ? i : 1;

                if(CurrentMode != GameMode.MODE_3_BLOCKS)
                {
                    GameObject r = RotateList[fop.NextFigureIndex];
                    r.SetActive(cont.transform.childCount == 2 ? true : false);
                }
                else
                {
                    // The saved angle is applied only in 3-block mode; other modes rebuild the
                    // figure unrotated.
                    fop.NextFigureRotateAngle = rotateAngle;
                    RotateMeNow(cont, Vector3.forward * rotateAngle);
                }
                NextFigureList.Add(cont);
            }

            // Positions the figures in the tray after all are rebuilt, then applies the
            // score-based difficulty rule to the loaded score.
            UpdatePositionsInNextFigureList();
            UpdateDifficulty();

            return true;
        }
        catch (Exception)
        {
            // Clears the bad save and marks the game completed, so the next InitGame deals a fresh
            // board.
            Debug.Log("oops: " + loads);
            PlayerPrefs.SetString("save" + ((int)CurrentMode).ToString() + "_" + Prefs.selectedFigureForm, string.Empty);
            PlayerPrefs.Save();
            Preferences.MarkGameCompleted();
            return false;
        }
    }

    //Init Collected AnimationEffect
    void ClaimEffect(Vector3 position, int bonusQuantity)
    {
        // Flies a "+N" label from a board position to the object tagged RubyBalance, along a
        // three-point curve whose middle point comes from CUtils.GetMiddlePoint.
        var target = GameObject.FindWithTag("RubyBalance");

        var endPosition = target.transform;

        var middlePoint = CUtils.GetMiddlePoint(position, endPosition.position, -0.4f);

        var path = new[] { position, middlePoint, endPosition.position };


        GameObject instantiatedPrefab = Instantiate(rubyFly);
        instantiatedPrefab.transform.SetParent(rubyFlyCanvasTr);
        instantiatedPrefab.transform.position = path[0];
        instantiatedPrefab.transform.localScale = Vector3.one;
        Text valueLabel = instantiatedPrefab.transform.Find("Title").GetComponent<Text>();

        valueLabel.text = "+" + bonusQuantity;

        // iTween follows the path at speed 300 and, on arrival, sends the named completion message
        // with the bonus count as its parameter.
        iTween.MoveTo(instantiatedPrefab, iTween.Hash(
            "path", path,
            "speed", 300,
            "oncomplete", "OnMoveCompleteWithCountRuby",
            "oncompleteparams", bonusQuantity
            ));
    }

    /// <summary>
    /// With several figures the slots sit at x = -3, 0, 3; a lone figure is centred at x = 0. The
    /// list must not be empty, because the else branch reads element 0.
    /// </summary>
    public void UpdatePositionsInNextFigureList()
    {
        int count = NextFigureList.Count;
        if (count > 1)
        {
            for (int i = 0; i < count; ++i)
            {
                GameObject cont = NextFigureList[i];
                cont.transform.position = new Vector3(-3 + i * 3, cont.transform.position.y, cont.transform.position.z);
            }
        }
        else
        {
            GameObject cont = NextFigureList[0];
            cont.transform.position = new Vector3(0, cont.transform.position.y, cont.transform.position.z);
        }
    }

    //Put a bomb on a random occupied block that has none yet
    public void PutBombOnMap()
    {
        // Places a bomb on a random occupied block that does not hold one yet; if every block
        // holds one, or the board is empty, nothing happens.
        List<GameObject> candidates = new List<GameObject>();
        for (int i = 0; i < GridSize; ++i)
        {
            for (int j = 0; j < GridSize; ++j)
            {
                GameObject room = Map[i, j];
                if (room == null) continue;
                MapBlock mb = room.GetComponent<MapBlock>();
                if (!mb.IsOccupied)
                {
                    continue;
                }
                candidates.Add(mb.LinkedBlock);
            }
        }

        bool occupied = true;
        // Draws candidates without replacement until it finds a block without a bomb, so each
        // block is tried at most once.
        while (candidates.Count > 0 && occupied)
        {
            int index = UnityEngine.Random.Range(0, candidates.Count);
            GameObject block = candidates[index];
            candidates.RemoveAt(index);
            Bomb bomb = block.GetComponent<Bomb>();
            occupied = bomb.Occupied;
            if (!occupied)
            {
                bombList.Add(bomb);
                bomb.OccupyBlock();
            }
        }
    }

    /// <summary>
    /// Arms the trash booster: each tray figure gets a child named "TrashBin" holding the icon,
    /// which EndTrashBin later finds by that name.
    /// </summary>
    public void UITrashBin()
    {
        if (IsPaused) return;
        int count = NextFigureList.Count;
        for (int i = 0; i < count; ++i)
        {
            GameObject cont = NextFigureList[i];
            int childCount = cont.transform.childCount;
            GameObject ParentTrashBin = new GameObject();
            ParentTrashBin.transform.SetParent(cont.transform, false);
            // Cancels the figure's own rotation. A figure at 60 degrees gets a holder at -60, so
            // the icon stays upright.
            ParentTrashBin.transform.Rotate(new Vector3(0, 0, -cont.transform.rotation.eulerAngles.z));
            ParentTrashBin.name = "TrashBin";
            GameObject gt = Instantiate(TrashBinPrefab);
            gt.transform.SetParent(ParentTrashBin.transform, false);

            // Single and double figures need different icon offsets to sit at the figure's
            // lower-right.
            if (childCount == 1)
            {
                gt.transform.localPosition = new Vector2(1.2f, -0.8f);
            }
            else
            {
                gt.transform.localPosition = new Vector2(1.4f, -1.6f);
            }
        }
        
        // With this set, the next figure the player taps goes to UIBoosterManager.ApplyBooster1
        // instead of being dragged.
        TrashBinON = true;
    }

    /// <summary>
    /// Arms the hammer: every occupied block shows its overlay child. If the board is empty, the
    /// booster is cancelled.
    /// </summary>
    public void UIHammer()
    {
        if (IsPaused) return;
        int count = 0;
        //Look Through the blocks for the hammer
        for (int i = 0; i < GridSize; ++i)
        {
            for (int j = 0; j < GridSize; ++j)
            {
                GameObject room = Map[i, j];
                if (room == null) continue;
                MapBlock mb = room.GetComponent<MapBlock>();
                if (!mb.IsOccupied)
                {
                    continue;
                }

                GameObject rl = mb.LinkedBlock;
                // Child 4 of a block is the hammer overlay; its child 0 is used for the hex form
                // and child 1 for the square form.
                Transform t = rl.transform.GetChild(4);
                t.gameObject.SetActive(true);
                if(Prefs.selectedFigureForm == 0)
                {
                    t.GetChild(0).gameObject.SetActive(true);
                    t.GetChild(1).gameObject.SetActive(false);
                }
                else
                {
                    t.GetChild(0).gameObject.SetActive(false);
                    t.GetChild(1).gameObject.SetActive(true);
                }
                // A 7 block hides its hint child 2, so it does not cover the overlay.
                if (rl.GetComponent<BlockProperties>().Value == 7)
                {
                    rl.transform.GetChild(2).gameObject.SetActive(false);
                }
                ++count;
            }
        }

        if (count == 0)
        {
            UIBoosterManager.Instance.CancelBooster2();
            return;
        }

        // While set, taps on figures are ignored. Any ChangeState clears it, and EndHammer also
        // hides the overlays.
        HammerON = true;
    }

    /// <summary>
    /// Arms the bomb booster only if at least one block is on the board; otherwise the booster is
    /// cancelled.
    /// </summary>
    public void UIBomb()
    {
        if (IsPaused) return;
        int count = 0;
        //Count blocks, that can be bombed
        for (int i = 0; i < GridSize; ++i)
        {
            for (int j = 0; j < GridSize; ++j)
            {
                GameObject room = Map[i, j];
                if (room == null) continue;
                MapBlock mb = room.GetComponent<MapBlock>();
                if (!mb.IsOccupied)
                {
                    continue;
                }
                count++;
            }
        }

        if (count == 0)
        {
            UIBoosterManager.Instance.CancelBooster3();
            return;
        }

        BombON = true;
    }

    /// <summary>
    /// Used by the trash booster: discards the held figure, removes the trash icons, and runs
    /// CheckMoreSteps, which deals again if the tray is now empty. A figure must be held.
    /// </summary>
    public void TrashFigureNow()
    {
        if (IsPaused) return;
        FigureObjectProperties fop = SelectedFigure.GetComponent<FigureObjectProperties>();
        GameObject r = RotateList[fop.NextFigureIndex];
        r.SetActive(false);
        NextFigureList.Remove(SelectedFigure);
        Destroy(SelectedFigure.gameObject);
        EndTrashBin();
        ChangeState(GameStatePixmania.CheckMoreSteps);
    }

    /// <summary>
    /// Bomb booster: removes every block that has the same value as the chosen one. For example,
    /// choosing a 3 clears every 3 on the board. Bomb markers on those blocks are freed as well.
    /// </summary>
    public void ApplyBomb(MapBlock mapBlock)
    {
        BombON = false;
        UpdateDifficulty();
        int val = 0;
        int BV = mapBlock.LinkedBlock.GetComponent<BlockProperties>().Value;
        for (int i = 0; i < GridSize; ++i)
        {
            for (int j = 0; j < GridSize; ++j)
            {
                GameObject room = Map[i, j];
                if (room == null) continue;
                MapBlock mb = room.GetComponent<MapBlock>();
                if (!mb.IsOccupied)
                {
                    continue;
                }

                val = mb.LinkedBlock.GetComponent<BlockProperties>().Value; 
                if (val == BV)
                {
                    if(mb.LinkedBlock != null)
                    {
                        Bomb bomb = mb.LinkedBlock.GetComponent<Bomb>();
                        bomb.FreeBlock();
                        bombList.Remove(bomb);
                    }

                    mb.IsOccupied = false;
                    Destroy(mb.LinkedBlock);
                    mb.LinkedBlock = null;
                }
            }
        }

        if(mapBlock.LinkedBlock != null)
        {
            Bomb bomb = mapBlock.LinkedBlock.GetComponent<Bomb>();
            bomb.FreeBlock();
            bombList.Remove(bomb);
        }

        mapBlock.IsOccupied = false;
        Destroy(mapBlock.LinkedBlock);
        mapBlock.LinkedBlock = null;

        // Clears BombON and applies the score-based difficulty rule; the state is not changed
        // here.
        EndBomb();
    }

    /// <summary>
    /// Disarms the trash booster and destroys the icon holder that UITrashBin added to each figure.
    /// </summary>
    public void EndTrashBin()
    {
        TrashBinON = false;
        int count = NextFigureList.Count;
        for (int i = 0; i < count; ++i)
        {
            GameObject cont = NextFigureList[i];
            Transform tb = cont.transform.Find("TrashBin");
            if(tb != null)
            {
                Destroy(tb.gameObject);
            }
        }
    }

    /// <summary>
    /// Disarms the hammer and hides the overlay child 4 that UIHammer showed on each occupied
    /// block.
    /// </summary>
    public void EndHammer()
    {
        HammerON = false;
        UpdateDifficulty();
        for (int i = 0; i < GridSize; ++i)
        {
            for (int j = 0; j < GridSize; ++j)
            {
                GameObject room = Map[i, j];
                if (room == null) continue;
                MapBlock mb = room.GetComponent<MapBlock>();
                if (!mb.IsOccupied)
                {
                    continue;
                }

                GameObject rl = mb.LinkedBlock;
                rl.transform.GetChild(4).gameObject.SetActive(false);
            }
        }
    }

    public void EndBomb()
    {
        BombON = false;
        UpdateDifficulty();
    }
    //Parse color from hex string
    private static Color StringToColor(string col)
    {
        // Adds the "#" that ColorUtility's HTML parser expects and returns whatever colour it
        // writes to the out value.
        Color color;
        ColorUtility.TryParseHtmlString("#" + col, out color);
        return color;
    }

    /// <summary>
    /// Index i is the colour for block value i, with white at index 0.
    /// </summary>
    void InitColors()
    {
        Colors = new Color[] {
            Color.white,
            StringToColor("f2c500ff"),
            StringToColor("ff7910ff"),
            StringToColor("ff3853ff"),
            StringToColor("902cc4ff"),
            StringToColor("15b1ffff"),
            StringToColor("00cbb8ff"),
            StringToColor("9200FFFF"),
            StringToColor("9200FFFF")
        };
    }

    //Build block with value equals integer parameter
    public GameObject BuildBlock(int value)
    {
        // Creates a block from the prefab and dresses it for the current numbering and form
        // settings. Callers set its position and parent.
        GameObject Block = Instantiate(BlockPrefab, Vector2.zero, Quaternion.identity);
        Block.AddComponent<BlockProperties>();
        Block.SetActive(true);
        BlockProperties bp = Block.GetComponent<BlockProperties>();
        bp.Value = value;
        Transform number = Block.transform.Find("NumberText");
        Transform dotsList = Block.transform.Find("DotsList");

        // Numbering 0 writes the value into the text and its shadow. Any other setting shows the
        // value - 1 dot child under the dot set for the current form.
        if (Prefs.selectedFigureNumbering == 0) //Arabic Numbering
        {
            TextMesh tm = number.Find("Text").GetComponent<TextMesh>();
            TextMesh tm_shadow = number.Find("TextShadow").GetComponent<TextMesh>();
            tm.text = value.ToString();
            tm_shadow.text = value.ToString();
            dotsList.gameObject.SetActive(false);
        }
        else //Dots numbering
        {
            dotsList = dotsList.GetChild(Prefs.selectedFigureForm);
            dotsList.gameObject.SetActive(true);
            foreach (Transform if_child in dotsList) //Clear dots
            {
                if_child.gameObject.SetActive(false);
            }
            dotsList.GetChild(value - 1).gameObject.SetActive(true);
            number.gameObject.SetActive(false);
        }

        // A 7 block shows no digits.
        if (value == 7)
        {
            TextMesh tm = number.Find("Text").GetComponent<TextMesh>();
            TextMesh tm_shadow = number.Find("TextShadow").GetComponent<TextMesh>();
            tm.text = string.Empty;
            tm_shadow.text = string.Empty;
        }

        SpriteRenderer block_shape_sprite = Block.transform.GetChild(0).gameObject.GetComponent<SpriteRenderer>();
        // Value 0 keeps the prefab's default shape sprite.
        if (value > 0)
        {
            if(Prefs.selectedFigureForm == 0){ block_shape_sprite.sprite = FnSpritesHex[value - 1]; }
            else{ block_shape_sprite.sprite = FnSpritesSquare[value - 1]; }
        }

        // Child 2 is the hint marker. It starts hidden, and SnapToMap or Merge show it on a first
        // 7 block until the explosion help has been seen.
        Transform specialChild = Block.transform.GetChild(2);
        specialChild.gameObject.SetActive(false);

        // In the square form the shape sprite is nudged by (-0.05, -0.05).
        if(Prefs.selectedFigureForm == 1) Block.transform.GetChild(0).localPosition = new Vector2(-0.05f, -0.05f);
        return Block;
    }

    /// <summary>
    /// Horizontal spacing for the current form: dx for hex, dx2 for square.
    /// </summary>
    public float Dx
    {
        get
        {
            if(Prefs.selectedFigureForm == 0)
            {
                return dx;
            }
            else
            {
                return dx2;
            }
        }
    }

    /// <summary>
    /// Vertical spacing for the current form: dy for hex, dy2 for square.
    /// </summary>
    public float Dy
    {
        get
        {
            if(Prefs.selectedFigureForm == 0)
            {
                return dy;
            }
            else
            {
                return dy2;
            }
        }
    }

    /// <summary>
    /// Builds a one-block figure at the tray slot at tray scale 0.7; it is kept inactive while its
    /// FigureObjectProperties and block are attached.
    /// </summary>
    GameObject BuildSingleContainer(int value1)
    {
        GameObject cont = Instantiate(FigurePrefab, FigureStartPosition, Quaternion.identity);
        cont.transform.localScale = 0.7f * Vector3.one;
        cont.SetActive(false);
        cont.AddComponent<FigureObjectProperties>();
        GameObject b = BuildBlock(value1);
        b.transform.SetParent(cont.transform, false);
        cont.SetActive(true);
        return cont;
    }

    /// <summary>
    /// Builds a two-block figure: child 0 holds value1 and child 1 holds value2. In the hex form
    /// the offsets are (-0.4875, -0.9) and (0.4875, 0.9), a gap of (Dx/2, Dy) that equals the step
    /// to an upper-right neighbour. In the square form the blocks sit 1.77 apart vertically.
    /// </summary>
    GameObject BuildDoubleContainer(int value1, int value2)
    {
        GameObject cont = Instantiate(FigurePrefab, FigureStartPosition, Quaternion.identity);
        cont.transform.localScale = 0.7f * Vector3.one;
        cont.SetActive(false);
        cont.AddComponent<FigureObjectProperties>();
        GameObject b = BuildBlock(value1);
        b.transform.SetParent(cont.transform, false);
        GameObject b2 = BuildBlock(value2);
        b2.transform.SetParent(cont.transform, false);

        if (Prefs.selectedFigureForm == 0)
        {
            b.transform.localPosition = new Vector2(-Dx / 4, -Dy / 2);
            b2.transform.localPosition = new Vector2(Dx / 4, Dy / 2);
        }
        else
        {
            b.transform.localPosition = new Vector2(0, -Dy / 2);
            b2.transform.localPosition = new Vector2(0, Dy / 2);
        }
        cont.SetActive(true);
        return cont;
    }

    /// <summary>
    /// Builds the board cells for the current form, then deals a new tray (when the last game was
    /// completed) or loads the save. It moves to PlayerTurn unless loading fails.
    /// </summary>
    void InitGame()
    {
        float XStart = -3.9f;
        float YStart = -1.8f;
        if(Prefs.selectedFigureForm == 0)
        {
            XStart = -3.9f;
            YStart = -1.8f;
        }else
        {
            XStart = -3.6f;
            YStart = -1.7f;
        }
        for (int i = 0; i < GridSize; ++i)
        {
            for (int j = 0; j < GridSize; ++j)
            {
                Map[i, j] = null;
                float hb = 0;

                if(Prefs.selectedFigureForm == 0)
                {
                    // The hex board drops (0,0), (4,0), (0,4), (4,4), (4,1) and (4,3), leaving 19
                    // cells; the square board keeps all 25.
                    if (j == 0 || j == 4)
                    {
                        if (i == 0 || i == 4)
                        {
                            continue;
                        }
                    }
                    else if (j == 1 || j == 3)
                    {
                        if (i == 4)
                        {
                            continue;
                        }
                    }

                    // Odd hex rows are shifted right by half a column, which is what the neighbour
                    // rules in MergeValue and the fit tests assume.
                    if (j % 2 == 1)
                    {
                        hb = Dx / 2;
                    }
                }

                // For example, hex cell (2,1) is at x = -3.9 + 2 * 1.95 + 0.975 = 0.975 and y =
                // -1.8 + 1.8 = 0; square cell (2,2) is at (-0.06, 1.84).
                GameObject cell = Instantiate(CellPrefab, new Vector2(XStart + (i * Dx) + hb, YStart + (j * Dy)), Quaternion.AngleAxis(0f, Vector3.forward));
                cell.SetActive(true);
                cell.AddComponent<MapBlock>();
                MapBlock mb = cell.GetComponent<MapBlock>();
                mb.Position = new Point(i, j);
                SpriteRenderer spriteRenderer = cell.transform.GetChild(0).gameObject.GetComponent<SpriteRenderer>();

                SpriteRenderer cell_sprite_renderer = cell.GetComponent<SpriteRenderer>();
                if (Prefs.selectedFigureForm == 0)
                {
                    spriteRenderer.sprite = FnSpritesEmptyFields[0];
                    cell_sprite_renderer.sprite = FnSpritesEmptyFields[0];
                }else
                {
                    spriteRenderer.sprite = FnSpritesEmptyFields[1];
                    cell_sprite_renderer.sprite = FnSpritesEmptyFields[1];
                }

                // The cell's sprite centre becomes the point where blocks snap and the reference
                // for all proximity tests.
                Bounds bounds1 = cell_sprite_renderer.bounds;
                mb.Center = bounds1.center;
                Map[i, j] = cell;
                // If the cell prefab has a text label, it shows the cell's "i,j" index.
                TextMesh point = cell.GetComponentInChildren<TextMesh>();
                if (point != null)
                {
                    point.text = i + "," + j;
                }
            }
        }
        if (Preferences.HasGameCompleted())
        {
            print("[Preferences.HasGameCompleted]");
            // A fresh deal assumes a double fits. The game is marked started and saved at once, so
            // a restart resumes this board.
            if(NextFigureList.Count == 0) InitNextFigureList(true);
            Preferences.MarkGameStarted();
            SaveGame();
        }
        else
        {
            bool Loaded = LoadGame();
            if (!Loaded)
            {
                // A damaged save may have left part of its board: the scene starts again as a new
                // game.
                CUtils.LoadScene(1);
                return;
            }
        }

        if(UIBoosterManager.Instance != null)
        {
            UIBoosterManager.Instance.UIUpdateBoosterPrices();
        }

        // Enters the player's turn once the board and tray exist.
        ChangeState(GameStatePixmania.PlayerTurn);
    }

    /// <summary>
    /// Returns one new tray figure. The tutorial deals fixed figures; otherwise values are random,
    /// with optional danger-aware choices and an occasional 7.
    /// </summary>
    GameObject AddFigure(bool canFit2)
    {
        GameObject cont = null;
        // Tutorial: step 0 deals a single 1; steps 1 and 2 deal a (1,2) double tilted 60 degrees
        // with its blocks kept upright. Each call moves the highlight to the next step and
        // advances DemoStep.
        if (!Preferences.HasDemoWatched()) {
            Demo.SetActive(true);
            if (Preferences.DemoStep == 0)
            {
                Highlights.SetActive(true);
                for (int i = 0; i < 4; ++i) { Highlights.transform.GetChild(i).gameObject.SetActive(false); }
                cont = BuildSingleContainer(1);
                Hand.SetActive(true);
            }
            else if (Preferences.DemoStep == 1)
            {
                cont = BuildDoubleContainer(1, 2);
                cont.transform.eulerAngles = new Vector3(0, 0, 60);
                for (int i = 0; i < cont.transform.childCount; ++i)
                {
                    GameObject go = cont.transform.GetChild(i).gameObject;
                    go.transform.rotation = Quaternion.identity;
                }
            }
            else if (Preferences.DemoStep == 2)
            {
                cont = BuildDoubleContainer(1, 2);
                cont.transform.eulerAngles = new Vector3(0, 0, 60);
                for (int i = 0; i < cont.transform.childCount; ++i)
                {
                    GameObject go = cont.transform.GetChild(i).gameObject;
                    go.transform.rotation = Quaternion.identity;
                }
            }
            
            if(Preferences.DemoStep > 0)
            {
                Highlights.transform.GetChild(Preferences.DemoStep - 1).gameObject.SetActive(false);
                Hand.GetComponent<Animator>().SetTrigger("next");
            }

            Highlights.transform.GetChild(Preferences.DemoStep).gameObject.SetActive(true);
            Preferences.DemoStep++;
            return cont;
        }

        // Random values from 1 to AllTimeMaxValue inclusive; h is used only if a double is dealt.
        int g = UnityEngine.Random.Range(1, AllTimeMaxValue + 1);
        int h = UnityEngine.Random.Range(1, AllTimeMaxValue + 1);

        if (Difficulty > 0)
        {
            // Danger-aware dealing needs nonzero difficulty, values up to 6 unlocked, and at least
            // 5 free cells. It fires one time in 6 - Difficulty - 1: difficulty 1 gives 1 in 4,
            // difficulty 3 gives 1 in 2.
            if (AllTimeMaxValue == 6 && UnityEngine.Random.Range(1, 6 - Difficulty) == 1 && FreeRooms >= 5)
            {
                // Clears the flags for the dealable values 1 to 6.
                for (int i = 1; i < 7; ++i) { dangers[i] = false; }
                for (int i = 0; i < GridSize; ++i)
                {
                    for (int j = 0; j < GridSize; ++j)
                    {
                        GameObject room = Map[i, j];
                        if (room == null) continue;
                        MapBlock mb = room.GetComponent<MapBlock>();
                        if (mb.IsOccupied)
                        {
                            bool danger = false;
                            for (int i2 = -1; i2 <= 1; ++i2)
                            {
                                for (int j2 = -1; j2 <= 1; ++j2)
                                {
                                    // Skipping equal offsets leaves six neighbours: (-1,0), (1,0),
                                    // (0,-1), (0,1), (-1,1) and (1,-1).
                                    if (Math.Abs(i2 - j2) == 0) continue;
                                    int x = i + i2;
                                    int y = j + j2;
                                    if (x < 0 || y < 0 || x >= GridSize || y >= GridSize) continue;
                                    GameObject room1 = Map[x, y];
                                    if (room1 == null) continue;
                                    MapBlock mb1 = room1.GetComponent<MapBlock>();
                                    // A value is marked dangerous when two neighbouring blocks
                                    // share it and a free cell touches either one, since one more
                                    // block of that value could complete a group.
                                    if (mb1.IsOccupied && mb.LinkedBlock.GetComponent<BlockProperties>().Value == mb1.LinkedBlock.GetComponent<BlockProperties>().Value)
                                    {
                                        if (j < 4)
                                        {
                                            GameObject room2 = Map[i, j + 1];
                                            if (room2 != null)
                                            {
                                                MapBlock mb2 = room2.GetComponent<MapBlock>();
                                                if (!mb2.IsOccupied)
                                                {
                                                    danger = true;
                                                }
                                            }
                                        }
                                        if (y < 4)
                                        {
                                            GameObject room2 = Map[x, y + 1];
                                            if (room2 != null)
                                            {
                                                MapBlock mb2 = room2.GetComponent<MapBlock>();
                                                if (!mb2.IsOccupied)
                                                {
                                                    danger = true;
                                                }
                                            }
                                        }
                                        if (j > 0)
                                        {
                                            GameObject room2 = Map[i, j - 1];
                                            if (room2 != null)
                                            {
                                                MapBlock mb2 = room2.GetComponent<MapBlock>();
                                                if (!mb2.IsOccupied)
                                                {
                                                    danger = true;
                                                }
                                            }
                                        }
                                        if (y > 0)
                                        {
                                            GameObject room2 = Map[x, y - 1];
                                            if (room2 != null)
                                            {
                                                MapBlock mb2 = room2.GetComponent<MapBlock>();
                                                if (!mb2.IsOccupied)
                                                {
                                                    danger = true;
                                                }
                                            }
                                        }
                                        if (i > 0)
                                        {
                                            GameObject room2 = Map[i - 1, j];
                                            if (room2 != null)
                                            {
                                                MapBlock mb2 = room2.GetComponent<MapBlock>();
                                                if (!mb2.IsOccupied)
                                                {
                                                    danger = true;
                                                }
                                            }
                                        }
                                        if (x > 0)
                                        {
                                            GameObject room2 = Map[x - 1, y];
                                            if (room2 != null)
                                            {
                                                MapBlock mb2 = room2.GetComponent<MapBlock>();
                                                if (!mb2.IsOccupied)
                                                {
                                                    danger = true;
                                                }
                                            }
                                        }
                                        if (i < 4)
                                        {
                                            GameObject room2 = Map[i + 1, j];
                                            if (room2 != null)
                                            {
                                                MapBlock mb2 = room2.GetComponent<MapBlock>();
                                                if (!mb2.IsOccupied)
                                                {
                                                    danger = true;
                                                }
                                            }
                                        }
                                        if (x < 4)
                                        {
                                            GameObject room2 = Map[x + 1, y];
                                            if (room2 != null)
                                            {
                                                MapBlock mb2 = room2.GetComponent<MapBlock>();
                                                if (!mb2.IsOccupied)
                                                {
                                                    danger = true;
                                                }
                                            }
                                        }
                                    }
                                }
                            }

                            if (danger)
                            {
                                dangers[mb.LinkedBlock.GetComponent<BlockProperties>().Value] = true;
                            }
                        }
                    }
                }
                g = -1;
                h = -1;
                // Picks the two lowest safe values. For example, if only 1 and 2 are dangerous, g
                // = 3 and h = 4.
                for (int i = 1; i < 7; ++i)
                {
                    if (!dangers[i])
                    {
                        if (g == -1)
                        {
                            g = i;
                        }
                        else if (h == -1)
                        {
                            h = i;
                        }
                    }
                }

                // When no value is safe, the integer Range excludes its upper bound, so with
                // AllTimeMaxValue at 6 this draws 1 to 5.
                if (g == -1)
                {
                    g = UnityEngine.Random.Range(1, AllTimeMaxValue);
                }
                if (h == -1)
                {
                    h = UnityEngine.Random.Range(1, AllTimeMaxValue);
                }
            }
        }


        // When a 7 is on the board, there is a 1 in 10 chance to deal a single 7 block; forcing
        // canFit2 false makes it a single block.
        if (MaxValueNow == 7 && UnityEngine.Random.Range(0, 10) == 1)
        {
            canFit2 = false;
            g = 7;
        }

        // A double is dealt half the time, and only when two adjacent free cells exist.
        if (UnityEngine.Random.Range(0, 2) == 1 && canFit2)
        {
            cont = BuildDoubleContainer(g, h);
        }
        else
        {
            cont = BuildSingleContainer(g);
        }
        return cont;
    }

    /// <summary>
    /// Used on a continue: writes three 7 blocks into row y at columns 1, 2 and 3 (x is 1, y is 1
    /// or 2), replacing whatever was there. Merging then explodes them. None of these cells is a
    /// hex corner, so Map returns a cell for each.
    /// </summary>
    void CleanupAnimated()
    {
        int x = UnityEngine.Random.Range(1, 2);
        int y = UnityEngine.Random.Range(1, 3);
        GameObject bm2 = BuildBlock(7);
        GameObject room = Map[1 + x, y];
        MapBlock mb = room.GetComponent<MapBlock>();

        if (CurrentMode == GameMode.MODE_BOMB)
        {
            if(mb.LinkedBlock != null)
            {
                Bomb bomb = mb.LinkedBlock.GetComponent<Bomb>();
                bomb.FreeBlock();
                bombList.Remove(bomb);
            }
        }

        Destroy(mb.LinkedBlock);
        mb.LinkedBlock = bm2;
        mb.IsOccupied = true;
        bm2.transform.position = mb.Center;
        bm2.GetComponent<BlockProperties>().Value = 7;
        // Only the centre is queued; its flood fill reaches the other two 7 blocks, so the three
        // merge and explode.
        LastSnapped.AddLast(mb);
        for (int i = 0; i < 3; ++i)
        {
            if (i == 1) continue;
            GameObject bm = BuildBlock(7);
            GameObject room1 = Map[i + x, y];
            MapBlock mb1 = room1.GetComponent<MapBlock>();
            if (CurrentMode == GameMode.MODE_BOMB)
            {
                if(mb1.LinkedBlock != null)
                {
                    Bomb bomb = mb1.LinkedBlock.GetComponent<Bomb>();
                    bomb.FreeBlock();
                    bombList.Remove(bomb);
                }
            }
            Destroy(mb1.LinkedBlock);
            mb1.LinkedBlock = bm;
            mb1.IsOccupied = true;
            bm.transform.position = mb1.Center;
            bm.GetComponent<BlockProperties>().Value = 7;
        }
        ChangeState(GameStatePixmania.Merging);
    }

    #region Triggers View when merging
    /// <summary>
    /// Adds one point and keeps the best score at least equal to the current score.
    /// </summary>
    void UpdateScore()
    {
        ScoreController.CreditBalance(1);
        if (ScoreController.GetBalance() > BestScoreController.GetBalance())
        {
            BestScoreController.SetBalance(ScoreController.GetBalance());
        }
    }

    /// <summary>
    /// Adds points one by one, _BonusSpeed seconds apart; 24 points take about 0.96 seconds.
    /// </summary>
    IEnumerator AddScoreDynamic(int score)
    {
        for(int i=0;i<score; ++i)
        {
            UpdateScore();
            yield return new WaitForSeconds(_BonusSpeed);
        }
    }

    /// <summary>
    /// Merging-state handler: checks one queued cell per step, then either waits and chains or,
    /// once the queue is empty, finishes the turn through CheckMoreSteps.
    /// </summary>
    void Merge()
    {
        if (LastSnapped.Count == 0)
        {
            Debug.Log("Oooops2");
            ChangeState(GameStatePixmania.PlayerTurn);
            return;
        }
        // Picks the smallest queued cell using MapBlock's default comparer.
        MapBlock act = LastSnapped.OrderBy(a => a).FirstOrDefault();
        bool merged = Merge(act);
        if (merged) WasMerge = true;
        // Tutorial step 4 is reached after the final tutorial placement. The tutorial is closed,
        // the booster panel returns, and the bonus dialog is scheduled once, one second later.
        if (Preferences.DemoStep == 4) {
            Preferences.MarkDemoWatched();
            Highlights.transform.GetChild(Preferences.DemoStep - 1).gameObject.SetActive(false);
            Hand.SetActive(false);
            Preferences.DemoStep = 0;

            if (Prefs.firstBonusPanelState == false)
            {
                Prefs.firstBonusPanelState = true;
                Timer.Schedule(this, 1f, delegate ()
                {
                    DialogController.instance.ShowDialog(DialogType.Bonus, DialogShow.STACK);
                }, null, false);
            }

            UIBoosterButtonsPanelScreen.SetActive(true);
        }
        LastSnapped.Remove(act);

        // An upgrade requeues its cell, so a successful merge always leaves work. The pause lets
        // the player see it before the chained check.
        if (LastSnapped.Count > 0)
        {
            if (merged)
            {
                countMerges++;
                ChangeState(GameStatePixmania.WaitingBeforeMergingNext);
            }else
            {
                ChangeState(GameStatePixmania.Merging);
            }
        }else
        {
            // The chain is over: timed mode gets bonus time by merge count, and congratulation
            // words are shown after the tutorial.
            if (CurrentMode == GameMode.MODE_TIMED)
            {
                timed.AddTimeByCountLine(countMerges);
            }
            
            if (Preferences.HasDemoWatched())
            {
                if(UICongratWords.Instance != null)
                {
                    UICongratWords.Instance.CheckAndShowCongratWordByCountMerges(countMerges);
                }
            }
            countMerges = 0;
            ChangeState(GameStatePixmania.CheckMoreSteps);
        }
    }

    /// <summary>
    /// Flood-fills from mb. With three or more equal blocks it clears them and scores them. Below 7
    /// it builds the next value in mb and requeues mb, returning true. For 7 it blasts the
    /// surrounding cells and returns false.
    /// </summary>
    bool Merge(MapBlock mb)
    {
        matches.Clear();
        if(mb.LinkedBlock == null)
        {
            return false;
        }

        int val = mb.LinkedBlock.GetComponent<BlockProperties>().Value;
        int x = mb.Position.X;
        int y = mb.Position.Y;
        MergeValue(val, x, y);
        if (matches.Count >= 3)
        {
            // Group-size multiplier: 3 blocks score x1, 4 score x2, 5 or more score x3.
            int cf = 1;
            if(matches.Count == 4)
            {
                cf = 2;
            }else if(matches.Count > 4)
            {
                cf = 3;
            }
            int score = 0;
            foreach (MapBlock mx in matches)
            {
                if (mx.LinkedBlock != null)
                {
                    // The merge effect is drawn only toward matched cells within one index step of
                    // mb.
                    if (mx.LinkedBlock != mb.LinkedBlock
                        && Mathf.Abs(mb.Position.X - mx.Position.X) <= 1
                        && Mathf.Abs(mb.Position.Y - mx.Position.Y) <= 1
                        )
                    {
                        GameObject an = null;
                        if (val < 7)
                        {
                            an = Instantiate(MergeAn1);
                            if (val == 6)
                            {
                                an.GetComponent<MergeAnimation>().IsSix = true;
                            }
                            an.GetComponent<MergeAnimation>().Color = Colors[val + 1];
                        }
                        else
                        {
                            an = Instantiate(Merge7An1);
                            an.GetComponent<MergeAnimation>().Color = Color.white;
                        }
                        an.transform.position = mb.Center;
                        Vector2 dir = mx.Center - mb.Center;
                        // Vector3.Angle is unsigned, so the sign is flipped for targets in a
                        // higher row.
                        float angle = 180 - Vector3.Angle(dir, Vector2.right);
                        if (mx.Position.Y > mb.Position.Y) angle = -angle ;
                        an.transform.rotation = Quaternion.Euler(0, 0, angle);
                    }
                    // Every block carries a Bomb component; freeing it before the destroy keeps
                    // bombList free of dead entries.
                    Bomb bomb = mx.LinkedBlock.GetComponent<Bomb>();
                    bomb.FreeBlock();
                    bombList.Remove(bomb);
                    mx.IsOccupied = false;
                    Destroy(mx.LinkedBlock);
                    mx.LinkedBlock = null;
                    // Each matched block adds its value, so three 2 blocks score 6 and four 3
                    // blocks score 12 * 2 = 24.
                    score += val;
                }
            }

            StartCoroutine(AddScoreDynamic(score * cf));
            Audio.Instance.PlayMerge1();
            if (val < 7)
            {
                ClaimEffect(mb.Center, matches.Count);
                int v = val + 1;
                // A new 7 does not raise the dealing range; it stays capped at 6.
                if (v > AllTimeMaxValue)
                {
                    AllTimeMaxValue = v;
                    if (AllTimeMaxValue == 7) AllTimeMaxValue = 6;
                }
                GameObject Block = BuildBlock(v);
                Block.transform.position = mb.Center;
                mb.IsOccupied = true;
                mb.LinkedBlock = Block;

                if(v == 7 && Preferences.HasExplosionWatched() == false)
                {
                    Block.transform.GetChild(2).gameObject.SetActive(true);
                }

                Block.GetComponent<BlockProperties>().Position = mb.Position;
                // The upgraded cell is queued again so it can start the next merge in the chain.
                LastSnapped.AddLast(mb);
                Block.transform.GetChild(0).gameObject.GetComponent<SpriteRenderer>().sortingOrder = 2;
                Block.transform.GetChild(1).gameObject.GetComponent<SpriteRenderer>().sortingOrder = 3;
            }
            else //7 value processing
            {
                // A group of 7 blocks explodes around the centre cell.
                Audio.Instance.PlayExploded();
                GameObject blast = Instantiate(Blast);
                BlastAnimation ba = blast.GetComponent<BlastAnimation>();
                for (int ax = x - 1; ax <= x + 1; ++ax)
                {
                    for (int ay = y - 1; ay <= y + 1; ++ay)
                    {
                        if (ax < 0 || ay < 0 || ax >= GridSize || ay >= GridSize) continue;

                        // In hex rows above and below, only the two touching columns count. An
                        // even row skips x - 1 and an odd row skips x + 1, which leaves the six
                        // hex neighbours plus the centre.
                        if(Prefs.selectedFigureForm == 0 && ay != y)
                        {
                            if(ay % 2 == 0)
                            {
                                if (ax == x - 1)
                                    continue;
                            }else
                            {
                                if (ax == x + 1)
                                    continue;
                            }
                        }
                        GameObject room = Map[ax, ay];
                        if (room == null) continue;
                        MapBlock mbAx = room.GetComponent<MapBlock>();
                        if (mbAx.IsOccupied && mbAx.LinkedBlock != null)
                        {
                            Bomb bomb = mbAx.LinkedBlock.GetComponent<Bomb>();
                            bomb.FreeBlock();
                            bombList.Remove(bomb);
                            // Blasted blocks are handed to BlastAnimation.Zombies instead of being
                            // destroyed here, and their cells are freed at once.
                            ba.Zombies.AddLast(mbAx.LinkedBlock);
                            mbAx.IsOccupied = false;
                            mbAx.LinkedBlock = null;
                            // Each blasted block credits one unit of currency.
                            CurrencyController.CreditBalance(1);
                        }
                    }
                }

                blast.transform.position = mb.Center;
                blast.GetComponent<Animator>().SetTrigger("blast");
                // Returning false makes the caller skip the wait, because nothing is requeued.
                return false;
            }
            return true;
        }
        return false;
    }

    /// <summary>
    /// Depth-first fill with an explicit stack, collecting every connected block of value val into
    /// matches; the caller clears matches first. Out-of-range positions, null cells and other
    /// values are dropped without marking, so only matching cells are expanded.
    /// </summary>
    public void MergeValue(int val, int initialX, int initialY)
    {
        Stack<Point> stack = new Stack<Point>();
        stack.Push(new Point(initialX, initialY));
        for (int i = 0; i < GridSize; ++i)
        {
            for (int j = 0; j < GridSize; ++j)
            {
                marked[i, j] = false;
            }
        }

        while (stack.Count > 0)
        {
            Point p = stack.Pop();
            int x = p.X;
            int y = p.Y;
            if (x < 0 || y < 0 || x >= GridSize || y >= GridSize)
            {
                continue;
            }

            if (marked[x, y])
            {
                continue;
            }

            GameObject room = Map[x, y];
            if (room == null) continue;
            MapBlock mb = room.GetComponent<MapBlock>();
            if (mb.LinkedBlock != null && mb.IsOccupied && mb.LinkedBlock.GetComponent<BlockProperties>().Value == val)
            {
                matches.AddLast(mb);
                stack.Push(new Point(x + 1, y));
                stack.Push(new Point(x - 1, y));
                stack.Push(new Point(x, y + 1));
                stack.Push(new Point(x, y - 1));

                // Hex diagonals depend on row parity: even rows reach x - 1 in the rows above and
                // below, and odd rows reach x + 1.
                if(Prefs.selectedFigureForm == 0)
                {
                    if(y % 2 == 0)
                    {
                        stack.Push(new Point(x - 1, y + 1));
                        stack.Push(new Point(x - 1, y - 1));
                    }else
                    {
                        stack.Push(new Point(x + 1, y + 1));
                        stack.Push(new Point(x + 1, y - 1));
                    }
                }

                marked[x, y] = true;
            }
        }
    }

    /// <summary>
    /// Scratch state for TempMergeValue, kept apart from marked and matches so hypothetical checks
    /// do not disturb a real merge.
    /// </summary>
    bool[,] TempMarked = new bool[GridSize, GridSize];
    LinkedList<MapBlock> TempMatches = new LinkedList<MapBlock>();
    /// <summary>
    /// Same fill as MergeValue, but an empty cell counts its temporary block, so placements can be
    /// tested without touching the board.
    /// </summary>
    public void TempMergeValue(int val, int initialX, int initialY)
    {
        Stack<Point> stack = new Stack<Point>();
        stack.Push(new Point(initialX, initialY));
        for (int i = 0; i < GridSize; ++i)
        {
            for (int j = 0; j < GridSize; ++j)
            {
                TempMarked[i, j] = false;
            }
        }

        while (stack.Count > 0)
        {
            Point p = stack.Pop();
            int x = p.X;
            int y = p.Y;
            if (x < 0 || y < 0 || x >= GridSize || y >= GridSize)
            {
                continue;
            }

            if (TempMarked[x, y])
            {
                continue;
            }

            GameObject room = Map[x, y];
            if (room == null) continue;
            MapBlock mb = room.GetComponent<MapBlock>();
            GameObject MBlock = null;
            bool MBIsOccupied = false;
            // A real block takes precedence over a temporary one in the same cell.
            if (mb.LinkedBlock != null)
            {
                MBlock = mb.LinkedBlock;
                MBIsOccupied = mb.IsOccupied;
            }
            else
            {
                MBlock = mb.TempLinkedBlock;
                MBIsOccupied = mb.TempIsOccupied;
            }
            if (MBlock != null && MBIsOccupied && MBlock.GetComponent<BlockProperties>().Value == val)
            {
                TempMatches.AddLast(mb);
                stack.Push(new Point(x + 1, y));
                stack.Push(new Point(x - 1, y));
                stack.Push(new Point(x, y + 1));
                stack.Push(new Point(x, y - 1));

                if (Prefs.selectedFigureForm == 0)
                {
                    if (y % 2 == 0)
                    {
                        stack.Push(new Point(x - 1, y + 1));
                        stack.Push(new Point(x - 1, y - 1));
                    }
                    else
                    {
                        stack.Push(new Point(x + 1, y + 1));
                        stack.Push(new Point(x + 1, y - 1));
                    }
                }

                TempMarked[x, y] = true;
            }
        }
    }

    #endregion

    #region Triggers View when choose a Figure
    /// <summary>
    /// Touch or mouse input during the player's turn: a press picks up a figure, dragging moves it
    /// and tints the free cells under its blocks, and release either places it or counts as a tap
    /// that rotates it.
    /// </summary>
    void PlayerTurn()
    {
        // While a dialog is open, input is ignored.
        if (DialogController.instance.IsDialogShowing()) return;
        // && binds tighter than ||, so this reads as (first touch began) or (mouse pressed).
        if (Input.touchCount > 0 && Input.GetTouch(0).phase == TouchPhase.Began || Input.GetMouseButtonDown(0))
        {
            Vector3 p;
            if (Input.touchCount > 0)
            {
                p = Camera.main.ScreenToWorldPoint(Input.touches[0].position);
            }
            else
            {
                p = Camera.main.ScreenToWorldPoint(Input.mousePosition);
            }
            // A zero-direction raycast is a point test: it returns the collider under p.
            RaycastHit2D hit = Physics2D.Raycast(p, Vector2.zero);
            if (!hit || !hit.transform)
            {
                return;
            }
            GameObject go = hit.transform.gameObject;

            // A tapped block inside a figure stands for its figure. A loose board block with value
            // 7 instead opens the explosion help and hides its hint.
            if (go.tag.Equals("Block"))
            {
                if (go.transform.parent != null)
                {
                    go = go.transform.parent.gameObject;
                    if (go == null)
                    {
                        return;
                    }
                }
                else
                {
                    if(go.GetComponent<BlockProperties>().Value == 7)
                    {
                        ShowExplosionDemo();
                        go.transform.GetChild(2).gameObject.SetActive(false);
                        return;
                    }
                }
            }

            // The DHelp marker opens the same help and hides its parent.
            if(go.tag.Equals("DHelp"))
            {
                ShowExplosionDemo();
                go.transform.parent.gameObject.SetActive(false);
                return;
            }

            if (!go.tag.Equals("Figure")) return;

            //Check for Hummer/Bomb
            if (HammerON)
            {
                return;
            }
            if (BombON)
            {
                return;
            }

            //Selector
            _Offset = p - go.transform.position;
            // The picked figure's own position becomes the slot it returns to.
            SelectedFigure = go;
            // A figure returns to its own slot; 3-block mode has three.
            FigureStartPosition = go.transform.position;
            // With the trash booster armed, the tap is routed to the booster manager and the
            // figure is not dragged.
            if (TrashBinON)
            {
                UIBoosterManager.Instance.ApplyBooster1();
                return;
            }
            // While held, the figure draws on the UI layer above the board.
            SetSortingLayerNameForSelectedFigure("UI");
        }
        else if (Input.touchCount > 0 && Input.GetTouch(0).phase == TouchPhase.Ended || Input.GetMouseButtonUp(0))
        {
            if (SelectedFigure != null)
            {
                if(SelectedFigure.transform.childCount == 2)
                {
                    // On release a two-block figure gets its rotate button back, except in
                    // tutorial step 2 and in 3-block mode.
                    if (Preferences.DemoStep != 2) //if not the tutorial case
                    {
                        if (CurrentMode != GameMode.MODE_3_BLOCKS)
                        {
                            FigureObjectProperties fop = SelectedFigure.GetComponent<FigureObjectProperties>();
                            GameObject r = RotateList[fop.NextFigureIndex];

                            r.SetActive(true);
                            print("fop.NextFigureIndex = " + fop.NextFigureIndex);
                        }
                    }
                }

                // A figure dragged above its slot is placed: the rotate button is hidden and
                // Processing tries to snap it.
                if (_Raised)
                {
                    _Raised = false;
                    if (CurrentMode != GameMode.MODE_3_BLOCKS)
                    {
                        FigureObjectProperties fop = SelectedFigure.GetComponent<FigureObjectProperties>();
                        GameObject r = RotateList[fop.NextFigureIndex];
                        r.SetActive(false);
                    }
                    ChangeState(GameStatePixmania.Processing);
                }
                else
                {
                    // A release without lifting is a tap: outside 3-block mode a two-block figure
                    // rotates one step, and the figure goes back to its slot without leaving
                    // PlayerTurn.
                    if (CurrentMode != GameMode.MODE_3_BLOCKS)
                    {
                        if(SelectedFigure.transform.childCount > 1) Rotate();
                    }
                    FigureReturningBackNow(false);
                }
            }
        }
        else
        {
            if (SelectedFigure != null)
            {
                //if is Tutorial move 3 
                if (Preferences.DemoStep == 3)
                {
                    return;
                }

                Vector3 p = Input.mousePosition;
                if (Input.touchCount > 0)
                {
                    if (Input.GetTouch(0).phase == TouchPhase.Moved)
                    {
                        p = Input.touches[0].position;
                    }
                }
                Vector3 position = Camera.main.ScreenToWorldPoint(p);
                _DeltaUpNow = 0;
                _Raised = false;
                // Once the finger is more than 0.1 units above the slot, the figure is lifted by
                // that distance, capped at _DeltaUpSet. For example, 0.6 above lifts it 0.6, and
                // 1.5 above lifts it 1.
                if (position.y - _Offset.y - FigureStartPosition.y > 0.1)
                {
                    _Raised = true;
                    _DeltaUpNow = position.y - _Offset.y - FigureStartPosition.y;
                    if (_DeltaUpNow > _DeltaUpSet) _DeltaUpNow = _DeltaUpSet;
                    if (CurrentMode != GameMode.MODE_3_BLOCKS)
                    {
                        if (SelectedFigure.transform.childCount == 2)
                        {
                            FigureObjectProperties fop = SelectedFigure.GetComponent<FigureObjectProperties>();
                            GameObject r = RotateList[fop.NextFigureIndex];
                            r.SetActive(false);
                        }
                    }

                    // Full scale while lifted, so block spacing matches the board cells and the
                    // proximity test lines up.
                    SelectedFigure.transform.localScale = Vector3.one;
                }

                SelectedFigure.transform.position = new Vector2(position.x - _Offset.x, position.y - _Offset.y + _DeltaUpNow);
                // Re-tints every free cell each frame: a cell is cleared, then coloured with a
                // block's value colour if that block is within 0.75 units on both axes, which is
                // the same window SnapToMap uses.
                for(int i = 0; i < GridSize; ++i)
                {
                    for (int j = 0; j < GridSize; ++j)
                    {
                        GameObject room = Map[i, j];
                        if (room == null) continue;
                        MapBlock mb = room.GetComponent<MapBlock>();
                        if (mb.IsOccupied)
                        {
                            continue;
                        }
                        room.GetComponent<SpriteRenderer>().color = NoColor;
                        for (int k = 0; k < SelectedFigure.transform.childCount; ++k)
                        {
                            Transform block = SelectedFigure.transform.GetChild(k);
                            if (Mathf.Abs(mb.Center.x - block.position.x) < 0.75f)
                            {
                                if(Mathf.Abs(mb.Center.y - block.position.y) < 0.75f)
                                {
                                    Color color = Colors[block.gameObject.GetComponent<BlockProperties>().Value];
                                    room.GetComponent<SpriteRenderer>().color = new Color(color.r, color.g, color.b, 1);
                                }
                            }
                        }
                    }
                }
            }
        }
    }
    #endregion

    #region Rotate
    /// <summary>
    /// Set when a tap arrives during a rotation; the running RotateMe then finishes at once and
    /// starts one more step.
    /// </summary>
    bool exitAndRotateNext;
    /// <summary>
    /// One tap rotates the held figure clockwise by one step, 60 degrees for hex and 90 for square,
    /// over 0.2 seconds; a tap during a rotation queues another step.
    /// </summary>
    private void Rotate()
    {
        if (Preferences.DemoStep == 2) return; //turn off rotate for tutorial
        Audio.Instance.PlayRotate();
        exitAndRotateNext = false;
        if (!isRotating)
        {
            float angle = Prefs.selectedFigureForm == 0 ? 60f : 90f;
            StartCoroutine(RotateMe(SelectedFigure, Vector3.forward * -1 * angle, 0.2f));
        }
        else
        {
            exitAndRotateNext = true;
        }
    }

    private bool isRotating;
    int startRotation = -1;
    /// <summary>
    /// Lerps the figure toward its target angle, keeping its blocks upright, then snaps to the
    /// exact angle computed from where the first queued step began. It also advances the tutorial's
    /// rotation step and runs any queued step.
    /// </summary>
    private IEnumerator RotateMe(GameObject obj, Vector3 byAngles, float inTime)
    {
        isRotating = true;
        // -1 marks no rotation in progress; eulerAngles.z lies between 0 and 360, so it is never
        // -1.
        if(startRotation == -1)
        {
            startRotation = (int)Math.Round(obj.transform.eulerAngles.z);
        }
        var fromAngle = obj.transform.rotation;
        var toAngle = Quaternion.Euler(obj.transform.eulerAngles + byAngles);
        for (var t = 0f; t < 1; t += Time.deltaTime / inTime)
        {
            obj.transform.rotation = Quaternion.Lerp(fromAngle, toAngle, t);
            for(int i = 0; i < obj.transform.childCount; ++i)
            {
                GameObject go = obj.transform.GetChild(i).gameObject;
                go.transform.rotation = Quaternion.identity;
            }
            // Once another step is queued, the loop stops yielding and runs to the end within this
            // frame.
            if (!exitAndRotateNext) yield return null;
        }
        float angle = Prefs.selectedFigureForm == 0 ? 60f : 90f;
        // The final angle is exact: starting at z = 0 the figure ends at -60, which reads back as
        // 300; the next step starts from 300 and ends at 240.
        obj.transform.eulerAngles = new Vector3(0, 0, startRotation - angle);
        for (int i = 0; i < obj.transform.childCount; ++i)
        {
            GameObject go = obj.transform.GetChild(i).gameObject;
            go.transform.rotation = Quaternion.identity;
        }
        startRotation = -1;
        isRotating = false;

        // In tutorial step 3 a completed rotation moves the highlight on and advances the step.
        if (!Preferences.HasDemoWatched())
        {
            if (Preferences.DemoStep == 3)
            {
                Highlights.transform.GetChild(Preferences.DemoStep - 1).gameObject.SetActive(false);
                Highlights.transform.GetChild(Preferences.DemoStep).gameObject.SetActive(true);
                Hand.GetComponent<Animator>().SetTrigger("next");
                Preferences.DemoStep++;
            }
        }

        if (exitAndRotateNext)
        {
            exitAndRotateNext = false;
            StartCoroutine(RotateMe(obj, Vector3.forward * -1 * angle, 0.2f));
        }
    }

    /// <summary>
    /// Turns the figure by the given angle at once, without animation, keeping each block upright.
    /// </summary>
    void RotateMeNow(GameObject obj, Vector3 byAngles)
    {
        obj.transform.rotation = Quaternion.Euler(obj.transform.eulerAngles + byAngles);
        for (int i = 0; i < obj.transform.childCount; ++i)
        {
            GameObject go = obj.transform.GetChild(i).gameObject;
            go.transform.rotation = Quaternion.identity;
        }
    }
    #endregion

    #region Triggers View when processing a Figure
    /// <summary>
    /// Fully transparent tint for free cells that are not highlighted.
    /// </summary>
    private Color NoColor = new Color(0, 0, 0, 0);
    /// <summary>
    /// Clears the drag tint from every free cell; occupied cells keep their colour.
    /// </summary>
    void ClearHighlight()
    {
        for (int i = 0; i < GridSize; ++i)
        {
            for (int j = 0; j < GridSize; ++j)
            {
                GameObject room = Map[i, j];
                if (room == null) continue;
                MapBlock mb = room.GetComponent<MapBlock>();
                if (mb.IsOccupied)
                {
                    continue;
                }
                room.GetComponent<SpriteRenderer>().color = NoColor;
            }
        }
    }

    /// <summary>
    /// Processing-state handler: clears the highlights, then either commits the drop and moves to
    /// Merging, or starts the slide back to the tray.
    /// </summary>
    void Process()
    {
        ClearHighlight();
        if (SelectedFigure != null)
        {
            if (SnapToMap())
            {
                ChangeState(GameStatePixmania.Merging);
            } else
            {
                ChangeState(GameStatePixmania.FigureReturningBack);
            }
        }
        else
        {
            Debug.Log("Oops!");
        }
    }




    /// <summary>
    /// Scratch arrays sized for the largest figure, which has two blocks.
    /// </summary>
    Transform[] blocks = new Transform[2];
    MapBlock[] rooms = new MapBlock[2];
    /// <summary>
    /// Drops the held figure only if every block lies within 0.75 units of a distinct free cell
    /// centre. Cells are at least 1.77 units apart, so at most one cell matches a block. The
    /// tutorial steps also restrict where the drop is allowed.
    /// </summary>
    private bool SnapToMap()
    {
        int count = SelectedFigure.transform.childCount;
        int NowCount = 0;
        rooms[0] = null; rooms[1] = null;
        WasMerge = false;
        for (int c = 0; c < count; ++c)
        {
            blocks[c] = SelectedFigure.transform.GetChild(c);
            Transform block = blocks[c];
            for (int i = 0; i < GridSize; ++i)
            {
                for (int j = 0; j < GridSize; ++j)
                {
                    GameObject room = Map[i, j];
                    if (room == null) continue;
                    MapBlock mb = room.GetComponent<MapBlock>();
                    if (mb.IsOccupied)
                    {
                        continue;
                    }
                    if (Mathf.Abs(mb.Center.x - block.position.x) < 0.75f)
                    {
                        if (Mathf.Abs(mb.Center.y - block.position.y) < 0.75f)
                        {
                            rooms[c] = mb;
                            ++NowCount;
                        }
                    }
                }
            }
        }
        // All-or-nothing: if any block lacks a free cell under it, the whole figure returns.
        if (NowCount != count) return false;

        // Tutorial drops must land on the scripted cells. Step 3 is the rotation step, so any drop
        // is refused. Step 4 accepts the pair at (2,1) and (3,2) in either order.
        if (Preferences.DemoStep == 1)
        {
            if (rooms[0].Position.X != 2 || rooms[0].Position.Y != 2) return false;
        } else if (Preferences.DemoStep == 2) {
            if (rooms[0].Position.X != 1 || rooms[0].Position.Y != 1 || rooms[1].Position.X != 1 || rooms[1].Position.Y != 2) return false;
        } else if (Preferences.DemoStep == 3) {
            return false;
        } else if (Preferences.DemoStep == 4) {
            bool good = false;
            if (rooms[0].Position.X == 2 && rooms[0].Position.Y == 1 && rooms[1].Position.X == 3 && rooms[1].Position.Y == 2) good = true;
            if (rooms[0].Position.X == 3 && rooms[0].Position.Y == 2 && rooms[1].Position.X == 2 && rooms[1].Position.Y == 1) good = true;
            if (!good) return false;
        }

        for (int c = 0; c < NowCount; ++c)
        {
            Transform block = blocks[c];
            MapBlock mb = rooms[c];
            mb.IsOccupied = true;
            block.position = mb.Center;
            mb.LinkedBlock = block.gameObject;
            // Blocks are unparented before the container is destroyed, so they survive on the
            // board.
            blocks[c].SetParent(null);
            LastSnapped.AddLast(mb);
            block.GetChild(0).gameObject.GetComponent<SpriteRenderer>().sortingOrder = 2;
            block.GetChild(1).gameObject.GetComponent<SpriteRenderer>().sortingOrder = 3;
            int value = block.GetComponent<BlockProperties>().Value;
            // The hint marker shows on a newly placed 7 only if no other 7 is on the board and the
            // explosion help has not been seen.
            if (value == 7 && Preferences.HasExplosionWatched() == false)
            {
                bool b7 = true;

                for (int i = 0; i < GridSize; ++i)
                {
                    for (int j = 0; j < GridSize; ++j)
                    {
                        GameObject room = Map[i, j];
                        if (room == null) continue;
                        MapBlock mb2 = room.GetComponent<MapBlock>();
                        if (mb2.LinkedBlock == null) continue;
                        if (mb2.LinkedBlock == block.gameObject)
                        {
                            continue;
                        }
                        if (mb2.LinkedBlock.GetComponent<BlockProperties>().Value == 7)
                        {
                            b7 = false;
                            break;
                        }
                    }
                }

                if (b7)
                {
                    block.GetChild(2).gameObject.SetActive(true);
                }
            }

            block.GetComponent<BlockProperties>().Position = mb.Position;
            SetSortingLayerNameForTargetGO(block.gameObject, "Default");
        }
        Audio.Instance.PlayPositioned();
        // The emptied container leaves the tray and is destroyed; the held reference is cleared.
        NextFigureList.Remove(SelectedFigure);
        Destroy(SelectedFigure);
        SelectedFigure = null;
        return true;
    }

    /// <summary>
    /// Moves every sprite and text mesh of the held figure to the given sorting layer: "UI" while
    /// dragging, "Default" when it returns.
    /// </summary>
    public void SetSortingLayerNameForSelectedFigure (string LayerName)
	{
        if (SelectedFigure == null) return;
        SpriteRenderer[] SpriteRenderers = SelectedFigure.GetComponentsInChildren<SpriteRenderer>();

        foreach (SpriteRenderer spriteRenderer in SpriteRenderers)
        {
            spriteRenderer.sortingLayerName = LayerName;
        }

        MeshRenderer[] MeshRenderers = SelectedFigure.GetComponentsInChildren<MeshRenderer>();

        foreach (MeshRenderer meshRenderer in MeshRenderers)
        {
            meshRenderer.sortingLayerName = LayerName;
        }
    }

    /// <summary>
    /// Same as SetSortingLayerNameForSelectedFigure, for any object; it does nothing when given
    /// null.
    /// </summary>
    public void SetSortingLayerNameForTargetGO(GameObject targetGO, string LayerName)
    {
        if (targetGO == null) return;
        SpriteRenderer[] SpriteRenderers = targetGO.GetComponentsInChildren<SpriteRenderer>();

        foreach (SpriteRenderer spriteRenderer in SpriteRenderers)
        {
            spriteRenderer.sortingLayerName = LayerName;
        }

        MeshRenderer[] MeshRenderers = targetGO.GetComponentsInChildren<MeshRenderer>();

        foreach (MeshRenderer meshRenderer in MeshRenderers)
        {
            meshRenderer.sortingLayerName = LayerName;
        }
    }
    #endregion

    #region Triggers view when pressing Buttons
    /// <summary>
    /// Button entry for a new game: clears the continue flag so StartGame resets the score and
    /// rebuilds the board.
    /// </summary>
    public void UIStartGame()
    {
        ContinueRevive = false;
        StartGame();
        print("CurrentMode = " + CurrentMode);
    }

    /// <summary>
    /// Paid continue: timed mode restarts its timer at half the maximum time, and bomb mode drops
    /// the bombs that reached zero. After 0.2 seconds StartAfterDelay clears a row with three 7
    /// blocks.
    /// </summary>
    public void UIContinueForCoins()
    {
        Audio.Instance.PlaySpendCoins();
        if (CurrentMode == GameMode.MODE_TIMED)
        {
            timed.enabled = true;
            timed.SetTimeOnHalfOfMaxTime();
        }

        if(CurrentMode == GameMode.MODE_BOMB)
        {
            List<Bomb> bombExplodableList = new List<Bomb>();
            for (int i = 0; i < bombList.Count; ++i)
            {
                Bomb b = bombList[i];
                if (b.IsCountDownZero())
                {
                    b.FreeBlock();
                    bombExplodableList.Add(b);
                }
            }

            // Exploded bombs are collected first and removed afterwards, so bombList is not
            // changed while the loop above walks it.
            while(bombExplodableList.Count > 0)
            {
                bombList.Remove(bombExplodableList[0]);
                bombExplodableList.RemoveAt(0);
            }
        }

        // Invoke finds the method by name, so renaming StartAfterDelay needs this string changed
        // too.
        Invoke("StartAfterDelay", 0.2f);
    }

    /// <summary>
    /// Marks the game completed, so the next InitGame deals fresh instead of loading. It then plays
    /// the end sound, opens the result dialog and reports the score.
    /// </summary>
    void GameOver()
    {
        Preferences.MarkGameCompleted();
        Audio.Instance.PlayGameOver();
        DialogController.instance.ShowDialog(DialogType.Win, DialogShow.STACK);
        ReportData();
    }

    /// <summary>
    /// Reports the best score for the current mode when it is not below the current score.
    /// </summary>
    void ReportData()
    {
        if (BestScoreController.GetBalance() >= ScoreController.GetBalance())
        {
            if (GSControler.instance != null)
            {
                GSControler.instance.ReportScore(BestScoreController.GetBalance(), CurrentMode);
            }
        }
    }
    #endregion

    /// <summary>
    /// Finishes a continue: keeps the score, marks the game started so it is saved, places the
    /// three 7 blocks, and restarts per-game values without resetting the state.
    /// </summary>
    public void StartAfterDelay()
    {
        ContinueRevive = true;
        Preferences.MarkGameStarted();
        CleanupAnimated();
        StartGame();
    }
}
