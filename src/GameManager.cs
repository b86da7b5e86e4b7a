/*
 * Runs the game as a singleton state machine over GameState. FixedUpdate handles one-shot states
 * by switching to Busy and then calling a handler, and each handler picks the next state with
 * ChangeState. The normal chain is Initializing, Building, CheckMoreSteps, then GamersTurn,
 * GameOver or Win. Update polls the per-frame states: line drawing on the player's turn and tile
 * taps while the hammer or 8888 booster is armed. Boosters and continue are paid from
 * CurrencyController, and each price doubles after every use. The session is kept as JSON in
 * CPlayerPrefs under "save" plus the mode number, with the board weights flattened to one array.
 */
using System.Collections.Generic;
using UnityEngine;
using System;
using UnityEngine.UI;
using ZKWCryptoPlayerPrefs;

public class GameManager : MonoBehaviour {

    #region UI BoosterTutorial
    
    [Space (3f)]
    [Header ("UI BoosterTutorial:")]
    public GameObject UIBoosterTutorialQuestionImage1;
    public GameObject UIBoosterTutorialQuestionImage2;
    public GameObject UIBoosterTutorialQuestionImage3;
    
    #endregion UI BoosterTutorial
    
    #region UI Buttons in GamePlayScreen
    
    [Space (3f)]
    [Header ("UI Buttons in GamePlayScreen:")]
    public GameObject HammerButtonGO;
    public GameObject ShuffleButtonGO;
    public GameObject Booster8888ButtonGO;
    [Header ("Boosters:")]
    public Text hammerPriceText;
    public Text shufflePriceText;
    public Text booster8888PriceText;
    
    #endregion UI Buttons in GamePlayScreen

    #region

    /// <summary>
    /// Stored in and restored from the saved session; ApplyContinue sets it to false.
    /// </summary>
    public bool isFirstUsegeContinueInCurrentSession = false;

    #endregion

    #region UI CongratWords

    [Space (3f)]
    [Header ("UI CongratWords:")]
    public GameObject CanvasCongratWord;
    public Text CongratWordText;
    public Animator CongratWordAnimator;
    /// <summary>
    /// While true, ShowCongratWord drops new words. ShowCongratWordFinishHandler clears it 1.8
    /// seconds after a word is shown.
    /// </summary>
    public bool IsRunningAnimation = false;

    #endregion UI CongratWords

    #region
    // public static instance
    private static GameManager _instance;
    /// <summary>
    /// Falls back to FindObjectOfType if accessed before Awake has run; Awake then sets it to this
    /// object.
    /// </summary>
    public static GameManager Instance {
        get {
            if (_instance == null) {
                _instance = FindObjectOfType<GameManager>();
            }
            return _instance;
        }
    }

    #endregion

    private void Awake () {
        _instance = this;
    }

    #region Words

    /// <summary>
    /// Match counts from 8 to 11 draw from wordsList1, counts of 12 or more draw from wordsList2,
    /// and counts below 8 show nothing.
    /// </summary>
    const int WORD_1_DELIMITER_1 = 8;
    const int WORD_1_DELIMITER_2 = 12;
    string[] wordsList1 = new string[] {
        "NICE!",
        "COOL!",
        "LUCKY!",
    };
    /// <summary>
    /// Parallel to wordsList1: the word and its color share the same index.
    /// </summary>
    string[] wordsColorsList1 = new string[] {
        "#7500C0",
        "#C0003F",
        "#004CF7",
    };
    /// <summary>
    /// Starts at -1 so the first increment selects index 0.
    /// </summary>
    int orderIndex1 = -1;

    string[] wordsList2 = new string[] {
        "INCREDIBLE!",
        "MARVELOUS! ",
    };
    string[] wordsColorsList2 = new string[] {
        "#00976E",
        "#EB4D00",
    };
    int orderIndex2 = -1;
    #endregion Words

    #region GameState
    // Start of GameState
    public GameState CurrentState;
    /// <summary>
    /// Single-slot snapshot: a second SaveState overwrites the first, and RestoreState returns only
    /// the latest one.
    /// </summary>
    private GameState SavedState;
    
    /// <summary>
    /// Initializing makes the first FixedUpdate run StateHandlerInitializing.
    /// </summary>
    private void Start () {
        ChangeState (GameState.Initializing);
    }

    public void ChangeState (GameState newState) {
        CurrentState = newState;
    }

    public void SaveState () {
        this.SavedState = this.CurrentState;
    }

    public void RestoreState () {
        this.CurrentState = this.SavedState;
    }

    /// <summary>
    /// Each branch sets Busy before calling its handler, so the handler runs once rather than on
    /// every physics step. Processing only becomes Busy, and Busy and Menu do nothing.
    /// </summary>
    void FixedUpdate () {
        if (CurrentState == GameState.Initializing) {
            CurrentState = GameState.Busy;
            StateHandlerInitializing ();
        } else if (CurrentState == GameState.Building) {
            CurrentState = GameState.Busy;
            StateHandlerBuilding ();
        } else if (CurrentState == GameState.Processing) {
            CurrentState = GameState.Busy;
        } else if (CurrentState == GameState.CheckMoreSteps) {
            CurrentState = GameState.Busy;
            StateHandlerCheckMoreSteps ();
        } else if (CurrentState == GameState.GameOver) {
            CurrentState = GameState.Busy;
            StateHandlerGameOver ();
        } else if (CurrentState == GameState.Win) {
            CurrentState = GameState.Busy;
            StateHandlerWin2048 ();
        } else if (CurrentState == GameState.Menu) {
        }
    }

    /// <summary>
    /// These states are polled every frame until a handler or a button changes the state.
    /// </summary>
    void Update () {
        if (CurrentState == GameState.GamersTurn) {
            StateUpdateGamersTurn ();
        } else if (CurrentState == GameState.GamersBoosterTurnBooster2) {
            StateGamersBoosterTurnHammer();
        } else if (CurrentState == GameState.GamersBoosterTurnBooster3) {
            StateGamersBoosterTurn8888();
        }
        
    }

    /// <summary>
    /// Static, so the value survives across GameManager instances; it selects the save key and the
    /// leaderboard to report to.
    /// </summary>
    public static GameMode CurrentMode = GameMode.MODE_2048;

    /// <summary>
    /// Writing an empty string makes the next LoadGameJson treat the mode as having no save.
    /// </summary>
    public void SaveGame0 () {
        string save = "save" + ((int) CurrentMode);
        CPlayerPrefs.SetString (save, string.Empty);
    }

    public void SaveGameJson () {
        print ("SaveGameJson");

        if (MapManager.instance == null || MapManager.instance.mapTiles == null) {
            return;
        }

        string serializedSavedSession = string.Empty;

        int xSize = MapManager.instance.xSize;
        int ySize = MapManager.instance.ySize;

        // Flattened as i * ySize + j; with ySize 6, tile (2,3) goes to index 15.
        int[] copiedMapWeightList = new int[xSize * ySize];

        MapTile[, ] mapTiles = MapManager.instance.mapTiles;
        MapTile mapTile;

        for (int i = 0; i < xSize; i++) {
            for (int j = 0; j < ySize; j++) {
                mapTile = mapTiles[i, j];
                copiedMapWeightList[i * ySize + j] = mapTile.weight;
            }
        }

        this.savedSession = new SavedSession ();
        this.savedSession.CurrentScore = ScoreController.GetBalance();
        this.savedSession.isFirstUsegeContinueInCurrentSession = isFirstUsegeContinueInCurrentSession;
        this.savedSession.continuePrice = continuePrice;
        this.savedSession.mapWeightList = copiedMapWeightList;

        // JsonUtility writes out the serializable fields of SavedSession.
        serializedSavedSession = JsonUtility.ToJson (this.savedSession);

        string save = "save" + ((int) CurrentMode);
        CPlayerPrefs.SetString (save, serializedSavedSession);
    }

    /// <summary>
    /// Returns false and leaves the board alone when the mode has no save. Otherwise it restores
    /// the score, the continue state and the continue price, then writes each saved weight into the
    /// existing tiles. The board must already be built and have the size it had when saved.
    /// </summary>
    public bool LoadGameJson () {

        string save = "save" + ((int) CurrentMode);
        string saveStr = CPlayerPrefs.GetString (save);

        if (string.IsNullOrEmpty (saveStr)) {
            CPlayerPrefs.SetString ("save" + ((int) CurrentMode), string.Empty);
            return false;
        }

        SavedSession savedSession = JsonUtility.FromJson<SavedSession> (saveStr);

        ScoreController.SetBalance (savedSession.CurrentScore);
        isFirstUsegeContinueInCurrentSession = savedSession.isFirstUsegeContinueInCurrentSession;
        continuePrice = savedSession.continuePrice;

        int[] mapWeightlist = savedSession.mapWeightList;

        int xSize = MapManager.instance.xSize;
        int ySize = MapManager.instance.ySize;

        MapTile[, ] mapTiles = MapManager.instance.mapTiles;
        MapTile mapTile;

        for (int i = 0; i < xSize; i++) {
            for (int j = 0; j < ySize; j++) {
                mapTile = mapTiles[i, j];
                mapTile.weight = mapWeightlist[(i * ySize) + j];
                // Refreshes each tile's shown value and color after its weight is set.
                mapTile.UpdateWeightAndColor ();
            }
        }

        return true;
    }
    #endregion GameState

    #region Boosters
    /// <summary>
    /// Starting prices; every use doubles the price, so the hammer costs 200, then 400, then 800.
    /// Only continuePrice is kept in the saved session.
    /// </summary>
    public int hammerPrice = 200;
    public int shufflePrice = 100;
    public int booster8888Price = 300;
    public int continuePrice = 450;

    // -------------- Common -----------
    public void OnClickStoreButton() {
        DialogController.instance.ShowDialog(DialogType.Shop, DialogShow.STACK);
    }

    /// <summary>
    /// Each question image shows while its booster's tutorial is unseen: image 1 for the hammer
    /// (BoosterType2), image 2 for shuffle (BoosterType1) and image 3 for 8888 (BoosterType3).
    /// </summary>
    public void UpdateUIBoosterTutorialQuestionImages () {
        UIBoosterTutorialQuestionImage1.SetActive (!Prefs.GetBoosterTutorialStateByType(BoosterType.BoosterType2));
        UIBoosterTutorialQuestionImage2.SetActive (!Prefs.GetBoosterTutorialStateByType(BoosterType.BoosterType1));
        UIBoosterTutorialQuestionImage3.SetActive (!Prefs.GetBoosterTutorialStateByType(BoosterType.BoosterType3));
    }

    private void UIUpdateBoosterPrices () {
        hammerPriceText.text = hammerPrice.ToString ();
        shufflePriceText.text = shufflePrice.ToString ();
        booster8888PriceText.text = booster8888Price.ToString ();
    }

    /// <summary>
    /// The first press only marks the hammer tutorial as seen and opens its dialog, without
    /// charging. A press while the hammer is armed cancels it. Otherwise an affordable hammer is
    /// armed without payment; the charge comes in ApplyHummer once a tile is tapped.
    /// </summary>
    public void OnHammerButtonClick () {

        if (!Prefs.GetBoosterTutorialStateByType(BoosterType.BoosterType2)) {
            Prefs.SetBoosterTutorialStateByType(BoosterType.BoosterType2, true);
            ShowUIBoosterTutorial (BoosterType.BoosterType2);
            return;
        }

        if (CurrentState == GameState.GamersBoosterTurnBooster2) {
            CancelHammer ();
            return;
        }

        // Any armed booster blocks arming another one.
        if (CurrentState == GameState.GamersBoosterTurnBooster1 || CurrentState == GameState.GamersBoosterTurnBooster2 || CurrentState == GameState.GamersBoosterTurnBooster3) {
            return;
        }

        int balance = CurrencyController.GetBalance ();
        if (balance >= hammerPrice) {
            ActivateHummer ();
            ChangeState (GameState.GamersBoosterTurnBooster2);
        } else {
            OnClickStoreButton();
        }
    }

    /// <summary>
    /// Unlike the hammer and 8888, shuffle is charged and applied at once when affordable, with no
    /// armed state set here.
    /// </summary>
    public void OnShuffleButtonClick () {

        if (!Prefs.GetBoosterTutorialStateByType(BoosterType.BoosterType1)) {
            Prefs.SetBoosterTutorialStateByType(BoosterType.BoosterType1, true);
            ShowUIBoosterTutorial (BoosterType.BoosterType1);
            return;
        }

        if (CurrentState == GameState.GamersBoosterTurnBooster1) {
            CancelShuffle ();
            return;
        }

        if (CurrentState == GameState.GamersBoosterTurnBooster2 || CurrentState == GameState.GamersBoosterTurnBooster1 || CurrentState == GameState.GamersBoosterTurnBooster3) {
            return;
        }

        int balance = CurrencyController.GetBalance ();
        if (balance >= shufflePrice) {
            ApplyShuffle ();
        } else {
            OnClickStoreButton();
        }
    }

    /// <summary>
    /// Same flow as the hammer: tutorial on the first press, cancel if already armed, then arm or
    /// open the shop.
    /// </summary>
    public void On8888ButtonClick () {

        if (!Prefs.GetBoosterTutorialStateByType(BoosterType.BoosterType3)) {
            Prefs.SetBoosterTutorialStateByType(BoosterType.BoosterType3, true);
            ShowUIBoosterTutorial (BoosterType.BoosterType3);
            return;
        }

        if (CurrentState == GameState.GamersBoosterTurnBooster3) {
            Cancel8888 ();
            return;
        }

        if (CurrentState == GameState.GamersBoosterTurnBooster2 || CurrentState == GameState.GamersBoosterTurnBooster1 || CurrentState == GameState.GamersBoosterTurnBooster3) {
            return;
        }

        int balance = CurrencyController.GetBalance ();
        if (balance >= booster8888Price) {
            Activate8888 ();
            ChangeState (GameState.GamersBoosterTurnBooster3);
        } else {
            OnClickStoreButton();
        }
    }

    /// <summary>
    /// No tutorial or state checks: an affordable continue is applied straight away.
    /// </summary>
    public void OnContinueButtonClick () {
        if (CurrencyController.GetBalance () >= continuePrice) {
            ApplyContinue ();
        } else {
            OnClickStoreButton();
        }

    }

    #endregion Boosters

    #region Shuffle
    /// <summary>
    /// The button shrinks to 0.85 to show the booster is armed; cancel and apply set it back to 1.
    /// </summary>
    void ActivateShuffle () {
        print ("[ActivateShuffle]");
        ShuffleButtonGO.transform.localScale = new Vector3(0.85f, 0.85f, 1);
    }

    void CancelShuffle () {
        print ("[CancelShuffle]");
        // CheckMoreSteps re-evaluates the board on the next FixedUpdate, leading back to
        // GamersTurn or to GameOver.
        ChangeState (GameState.CheckMoreSteps);
        ShuffleButtonGO.transform.localScale = new Vector3(1f, 1f, 1);
    }

    void ApplyShuffle () {
        print ("[ApplyShuffle]");
        CurrencyController.DebitBalance (shufflePrice);
        shufflePrice = shufflePrice * 2;
        UIUpdateBoosterPrices();

        MapManager.instance.CheckBoardAndShuffle (true, true);
        ChangeState (GameState.CheckMoreSteps);
        ShuffleButtonGO.transform.localScale = new Vector3(1f, 1f, 1);
    }
    #endregion Shuffle

    #region Hummer
    void ActivateHummer () {
        print ("[ActivateHummer]");
        HammerButtonGO.transform.localScale = new Vector3(0.85f, 0.85f, 1);
    }

    void CancelHammer () {
        print ("[CancelHammer]");
        ChangeState (GameState.CheckMoreSteps);
        HammerButtonGO.transform.localScale = new Vector3(1f, 1f, 1);
    }

    /// <summary>
    /// Charges and doubles the price, then explodes only the tapped tile. The return to
    /// CheckMoreSteps waits two hammer scale times so the animation can play first.
    /// </summary>
    void ApplyHummer (MapTile mapTile) {
        print ("[ApplyHummer]");
        CurrencyController.DebitBalance (hammerPrice);
        hammerPrice = hammerPrice * 2;
        UIUpdateBoosterPrices();
        List<MapTile> mapTilesForExplosion = new List<MapTile> ();        
        mapTile.ExplodeByHammerBooster ();
        mapTilesForExplosion.Add (mapTile);
        MapManager.instance.Explode2 (mapTilesForExplosion);

        Timer.Schedule (this, 2 * MapTile.SCALE_TIME_FOR_HAMMER_BOOSTER, () => {
            ChangeState (GameState.CheckMoreSteps);
        });

        HammerButtonGO.transform.localScale = new Vector3(1f, 1f, 1);

    }
    #endregion Hummer

    #region 8888
    void Activate8888 () {
        print ("[Activate8888]");
        Booster8888ButtonGO.transform.localScale = new Vector3(0.85f, 0.85f, 1);
    }

    void Cancel8888 () {
        print ("[Cancel8888]");
        ChangeState (GameState.CheckMoreSteps);
        Booster8888ButtonGO.transform.localScale = new Vector3(1f, 1f, 1);
    }

    /// <summary>
    /// Explodes every tile whose weight equals the tapped tile's, the tapped one included; tapping
    /// an 8 with three other 8s on the board removes four tiles.
    /// </summary>
    void Apply8888 (MapTile mapTile) {
        print ("[Apply8888]");
        CurrencyController.DebitBalance (booster8888Price);
        booster8888Price = booster8888Price * 2;
        UIUpdateBoosterPrices();

        int xSize = MapManager.instance.xSize;
        int ySize = MapManager.instance.ySize;
        MapTile[,] mapTiles = MapManager.instance.mapTiles;
        MapTile mapTileOnFor;

        List<MapTile> mapTilesForExplosion = new List<MapTile> ();
        for (int xIndex = 0; xIndex < xSize; xIndex++) {
            for (int yIndex = 0; yIndex < ySize; yIndex++) {
                mapTileOnFor = mapTiles[xIndex, yIndex];
                if (mapTileOnFor.weight == mapTile.weight) {
                    mapTileOnFor.ExplodeByHammerBooster ();
                    mapTilesForExplosion.Add (mapTileOnFor);
                }
            }
        }

        MapManager.instance.Explode2 (mapTilesForExplosion);

        Booster8888ButtonGO.transform.localScale = new Vector3(1f, 1f, 1);
    }

    /// <summary>
    /// Charges, doubles the price, clears the first-use flag, then clears tiles through
    /// ApplyContinueAlgorithm.
    /// </summary>
    void ApplyContinue () {
        print ("[ApplyContinue]");
        CurrencyController.DebitBalance (continuePrice);
        continuePrice = continuePrice * 2;
        UIUpdateBoosterPrices();
        isFirstUsegeContinueInCurrentSession = false;

        ApplyContinueAlgorithm ();
    }

    /// <summary>
    /// Explodes each tile whose weight sits in MapTile.INIT_WEIGHT at an index above 0. Weights at
    /// index 0, and weights not in the array (IndexOf gives -1), stay. It is public and charges
    /// nothing itself.
    /// </summary>
    public void ApplyContinueAlgorithm () {
        print ("[ApplyContinueAlgorithm]");
        int xSize = MapManager.instance.xSize;
        int ySize = MapManager.instance.ySize;
        MapTile[,] mapTiles = MapManager.instance.mapTiles;
        MapTile mapTileOnFor;

        List<MapTile> mapTilesForExplosion = new List<MapTile> ();
        for (int xIndex = 0; xIndex < xSize; xIndex++) {
            for (int yIndex = 0; yIndex < ySize; yIndex++) {
                mapTileOnFor = mapTiles[xIndex, yIndex];
                if (System.Array.IndexOf(MapTile.INIT_WEIGHT, mapTileOnFor.weight) > 0) {
                    mapTileOnFor.ExplodeByHammerBooster ();
                    mapTilesForExplosion.Add (mapTileOnFor);
                }

            }
        }

        MapManager.instance.Explode2 (mapTilesForExplosion);
    }

    /// <summary>
    /// Stores the booster as an int in Prefs.selectedBoosterId before opening the explanation
    /// dialog, and refreshes the question images first.
    /// </summary>
    private void ShowUIBoosterTutorial (BoosterType boosterType) {
        Prefs.selectedBoosterId = (int) boosterType;
        UpdateUIBoosterTutorialQuestionImages ();
        DialogController.instance.ShowDialog(DialogType.BoosterExplanation, DialogShow.STACK);
    }


    /// <summary>
    /// Holds the session built by the last SaveGameJson; LoadGameJson reads into its own local
    /// copy.
    /// </summary>
    private SavedSession savedSession;

    #endregion 8888

    #region handlers states

    /// <summary>
    /// The word cycles through its list: counts of 9 in a row give NICE!, COOL!, LUCKY!, then NICE!
    /// again. The index still advances when ShowCongratWord drops the word because an animation is
    /// running.
    /// </summary>
    public void CheckAndShowCongratWordByCountFigures (int count) {

        
        if (count >= WORD_1_DELIMITER_1 && count < WORD_1_DELIMITER_2) {
            orderIndex1++;
            if (orderIndex1 >= wordsList1.Length) {
                orderIndex1 = 0;
            }
            this.ShowCongratWord (wordsList1[orderIndex1], wordsColorsList1[orderIndex1]);
        } else if (count >= WORD_1_DELIMITER_2) {
            orderIndex2++;
            if (orderIndex2 >= wordsList2.Length) {
                orderIndex2 = 0;
            }
            this.ShowCongratWord (wordsList2[orderIndex2], wordsColorsList2[orderIndex2]);
        }

    }

    void ShowCongratWord (string word, string hexString) {

        if (IsRunningAnimation) {
            return;
        }

        IsRunningAnimation = true;

        Color color;
        // Parses the hex string into the text color.
        ColorUtility.TryParseHtmlString (hexString, out color);
        CongratWordText.color = color;
        CongratWordText.text = word;

        CanvasCongratWord.SetActive (true);

        // Jumping to Idle at time 0 on any layer resets the animator, so the show1 trigger starts
        // the animation from the beginning.
        CongratWordAnimator.Play ("Idle", -1, 0.0f);
        CongratWordAnimator.SetTrigger ("show1");

        // Invoke finds the handler by its name string, so renaming the method needs this string
        // changed too.
        Invoke ("ShowCongratWordFinishHandler", 1.8f);

    }

    public void ShowCongratWordFinishHandler () {

        CongratWordAnimator.Play ("Idle", -1, 0.0f);
        CongratWordAnimator.StopPlayback ();
        CanvasCongratWord.SetActive (false);

        IsRunningAnimation = false;

    }

    /// <summary>
    /// Resets the score to 0 first; a load in StateHandlerBuilding may then replace it.
    /// </summary>
    private void StateHandlerInitializing () {
        ScoreController.SetBalance (0);
        UpdateUIBoosterTutorialQuestionImages ();
        UIUpdateBoosterPrices();
        Instance.ChangeState (GameState.Building);
    }

    public GameObject UITutorialScreenPrefab;
    public GameObject UIBoosterButtonsPanelScreen;

    /// <summary>
    /// CreateBoard must run before LoadGameJson, which writes weights into the tiles it creates. A
    /// save is loaded only once the first tutorial has been seen. On the first launch the flag is
    /// set and the tutorial screen is created instead.
    /// </summary>
    private void StateHandlerBuilding () {
        MapManager.instance.CreateBoard ();

        if (Prefs.firstTutorialPanelState) {
            LoadGameJson ();
        }

        if (!Prefs.firstTutorialPanelState) {
            Prefs.firstTutorialPanelState = true;
            Instantiate (UITutorialScreenPrefab);
            UITutorial.Instance.Init ();
        } else {
            Prefs.firstTutorialPanelRunningState = false;
        }

        Instance.ChangeState (GameState.CheckMoreSteps);
    }

    private void StateUpdateGamersTurn () {
        LineDrawer.instance.UpdateLineDrawer ();
    }

    /// <summary>
    /// In MODE_2048 a largest tile of exactly 2048 wins. A board already past 2048, and every other
    /// mode, only checks for remaining moves.
    /// </summary>
    private void StateHandlerCheckMoreSteps () {

        if (CurrentMode == GameMode.MODE_2048 && MapManager.instance.GetMaxWeightOnMap () == 2048) {
            Instance.ChangeState (GameState.Win);
        } else {

            bool moreSteps = MapManager.instance.CheckMoreSteps ();
            if (moreSteps) {
                Instance.ChangeState (GameState.GamersTurn);
            } else {
                Instance.ChangeState (GameState.GameOver);
            }
        }

    }

    private void StateGamersBoosterTurnHammer () {
        MapTile mapTile = GetMapTileInStateGamersBoosterTurn ();
        if (mapTile != null) {
            ApplyHummer (mapTile);
        }
    }

    private void StateGamersBoosterTurn8888 () {
        MapTile mapTile = GetMapTileInStateGamersBoosterTurn ();
        if (mapTile != null) {
            Apply8888 (mapTile);
        }
    }

    /// <summary>
    /// Returns a tile only on the frame a touch or left mouse button is released, with touch taking
    /// priority. A zero-direction 2D raycast hits the collider under the point, which must be
    /// tagged "MapTile" and carry a MapTile component; otherwise the result is null.
    /// </summary>
    private MapTile GetMapTileInStateGamersBoosterTurn () {

        if ((Input.touchCount > 0 && Input.GetTouch (0).phase == TouchPhase.Ended) || Input.GetMouseButtonUp (0)) {

            Vector3 touchPosition;
            if (Input.touchCount > 0) {
                touchPosition = Camera.main.ScreenToWorldPoint (Input.touches[0].position);
            } else {
                touchPosition = Camera.main.ScreenToWorldPoint (Input.mousePosition);
            }

            RaycastHit2D hit = Physics2D.Raycast (touchPosition, Vector2.zero);

            if (!hit || !hit.transform) {
                return null;
            }

            if (!hit.transform.gameObject.tag.Equals ("MapTile")) {
                return null;
            }

            GameObject mapTileObject = hit.transform.gameObject;
            MapTile mapTile = mapTileObject.GetComponent<MapTile> ();
            if (mapTile != null) {
                return mapTile;
            }

        }

        return null;
    }

    /// <summary>
    /// Clears the mode's save so the ended game is not resumed, then shows the same Win dialog used
    /// for a win and reports the results.
    /// </summary>
    private void StateHandlerGameOver () {
        Instance.SaveGame0 ();
        DialogController.instance.ShowDialog (DialogType.Win, DialogShow.STACK);
        ReportData ();
    }

    private void StateHandlerWin2048 () {
        Instance.SaveGame0 ();
        DialogController.instance.ShowDialog (DialogType.Win, DialogShow.STACK);
        ReportData ();
    }

    /// <summary>
    /// Reports the score only when it equals the best score, so the game set or tied the best. The
    /// largest tile goes to the GameMode.NONE board only when it beats the value last reported,
    /// which is then remembered.
    /// </summary>
    private void ReportData () {
        if (BestScoreController.GetBalance () == ScoreController.GetBalance ()) {
            GSControler.instance.ReportScore (ScoreController.GetBalance (), CurrentMode);
        }

        int maxWeightOnMap = MapManager.instance.GetMaxWeightOnMap ();
        if (maxWeightOnMap > Prefs.maxWeightOnMapReported) {
            Prefs.maxWeightOnMapReported = maxWeightOnMap;
            GSControler.instance.ReportScore (maxWeightOnMap, GameMode.NONE);
        }
    }
    #endregion handlers states
}
