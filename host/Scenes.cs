/*
 * Builds the home scene and the two gameplay scenes in code as the Unity loader would; Host.Boot
 * registers Home as scene 0 and Block or Link as scene 1. Each builder creates an inactive root,
 * adds child objects with components, sets their fields and child visibility, and activates the
 * root last, so components first wake with their references filled. Block and Link share
 * GameplayScene, which also makes a separate root for prefabs. That root is left inactive, so the
 * templates the game fields point at never run or show. The helpers below build those templates,
 * and the child order they create matches the indices their docs give.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Builds the scenes in code, as Unity would load them: each scene under one inactive root whose
/// objects get their components and fields first, then the root is activated. Prefabs live under an
/// inactive root of their own. Art is blank placeholders and audio is empty sources.
/// </summary>
public static class Scenes
{
    public static void Home()
    {
        // The root stays inactive while everything under it is wired.
        GameObject root = Make("HomeScene", null);
        root.SetActive(false);

        // The how-to-play panel starts hidden.
        GameObject htp = HTPDialogObject("CanvasHTP", root.transform);
        htp.SetActive(false);

        GameObject hexName = Make("HexFormName", root.transform);
        GameObject squareName = Make("SquareFormName", root.transform);

        HomeController home = Make("HomeController", root.transform).AddComponent<HomeController>();
        home.CanvasHTP = htp;
        // Index 0 is hex and 1 is square, the same order View uses when it names the selected
        // figure form.
        home.modeNameTextArray = new GameObject[] { hexName, squareName };

        // The settings dialog starts hidden; its toggles and shadow images are children, so they
        // become visible with it.
        GameObject settings = DialogObject("SettingsDialog", root.transform);
        settings.SetActive(false);
        SettingsDialog settingsDialog = settings.AddComponent<SettingsDialog>();
        settingsDialog.toggleCircle = Make("ToggleCircle", settings.transform).AddComponent<Toggle>();
        settingsDialog.toggleSquare = Make("ToggleSquare", settings.transform).AddComponent<Toggle>();
        settingsDialog.toggleHex = Make("ToggleHex", settings.transform).AddComponent<Toggle>();
        settingsDialog.toggleCircleShadowImage = Make("CircleShadow", settings.transform).AddComponent<Image>();
        settingsDialog.toggleSquareShadowImage = Make("SquareShadow", settings.transform).AddComponent<Image>();

        // Activating the root last brings every active child in at once with its fields already
        // set.
        root.SetActive(true);
    }

    public static void Block()
    {
        GameObject prefabs;
        GameObject root = GameplayScene("Block", out prefabs);
        Transform r = root.transform;

        Game game = Make("Game", r).AddComponent<Game>();
        // Each template lives under the inactive prefab root, so only copies made from them become
        // active.
        game.CellPrefab = CellPrefab(prefabs.transform);
        game.BlockPrefab = BlockPrefab(prefabs.transform);
        // The figure template carries the "Figure" tag.
        game.FigurePrefab = Make("Figure", prefabs.transform, "Figure");
        game.TrashBinPrefab = Make("TrashBin", prefabs.transform);
        game.TrashBinPrefab.AddComponent<SpriteRenderer>();
        game.MergeAn1 = MergePrefab("MergeAn1", prefabs.transform);
        game.Merge7An1 = MergePrefab("Merge7An1", prefabs.transform);
        game.Blast = BlastPrefab(prefabs.transform);
        game.rubyFly = RubyFlyPrefab(prefabs.transform);

        // Three rotate markers sit at x = -1.4, 1.6 and 4.6 on y = -5.4, each starting inactive.
        game.RotateList = new GameObject[3];
        for (int i = 0; i < 3; i++)
        {
            game.RotateList[i] = Make("Rotate" + i, r);
            game.RotateList[i].transform.position = new Vector3(-3 + 3 * i + 1.6f, -5.4f, 0);
            game.RotateList[i].SetActive(false);
        }

        game.ParticlesExplode = Make("ParticlesExplode", r);
        game.ParticlesExplode.AddComponent<ParticleSystem>();
        game.ParticlesExplode.SetActive(false);

        game.Highlights = Make("Highlights", r);
        // Four highlight children start hidden, and so does their parent.
        for (int i = 0; i < 4; i++)
        {
            Make("Highlight" + i, game.Highlights.transform).SetActive(false);
        }
        game.Highlights.SetActive(false);

        game.Hand = Make("Hand", r);
        game.Hand.AddComponent<Animator>();
        game.Hand.SetActive(false);

        game.Demo = Make("Demo", r);
        game.Demo.SetActive(false);
        // TapText sits under the inactive Demo, so it is hidden with it.
        game.TapText = Make("TapText", game.Demo.transform);

        // Two empty-field sprites, hex first at size 1.9, then square at size 1.7.
        game.FnSpritesEmptyFields = new Sprite[] { new Sprite("EmptyHex", new Vector2(1.9f, 1.9f)), new Sprite("EmptySquare", new Vector2(1.7f, 1.7f)) };
        // Seven sprites per form, named Hex1 to Hex7 and Square1 to Square7.
        game.FnSpritesHex = Sprites("Hex", 7, 1.8f);
        game.FnSpritesSquare = Sprites("Square", 7, 1.6f);

        GameObject canvas = Make("Canvas", r);
        game.rubyFlyCanvasTr = canvas.transform;

        GameObject timedPanel = Make("TimedPanel", canvas.transform);
        game.TimedPanel = timedPanel;
        // The Timed component sits on the panel, which starts hidden; View reads its current time
        // in timed mode.
        game.timed = timedPanel.AddComponent<Timed>();
        game.timed.timeText = Make("TimeText", timedPanel.transform).AddComponent<Text>();
        timedPanel.SetActive(false);

        GameObject boosterPanel = Make("UIBoosterButtonsPanelScreen", canvas.transform);
        game.UIBoosterButtonsPanelScreen = boosterPanel;
        UIBoosterManager boosterManager = Make("UIBoosterManager", r).AddComponent<UIBoosterManager>();
        BoostersAnimation boostersAnimation = Make("BoostersAnimation", r).AddComponent<BoostersAnimation>();
        GameObject[] buttons = new GameObject[3];
        GameObject[] questions = new GameObject[3];
        Text[] prices = new Text[3];
        // Three booster buttons at y = 3, 1 and -1, each with a Question child and a Price text
        // child.
        for (int i = 0; i < 3; i++)
        {
            buttons[i] = Make("Booster" + (i + 1) + "Button", boosterPanel.transform);
            buttons[i].transform.position = new Vector3(-6.5f, 3 - 2 * i, 0);
            questions[i] = Make("Question", buttons[i].transform);
            prices[i] = Make("Price", buttons[i].transform).AddComponent<Text>();
        }
        // The manager and the animation share the same three button objects.
        boosterManager.Booster1ButtonGO = boostersAnimation.Booster1ButtonGO = buttons[0];
        boosterManager.Booster2ButtonGO = boostersAnimation.Booster2ButtonGO = buttons[1];
        boosterManager.Booster3ButtonGO = boostersAnimation.Booster3ButtonGO = buttons[2];
        boosterManager.UIBoosterTutorialQuestionImage1 = questions[0];
        boosterManager.UIBoosterTutorialQuestionImage2 = questions[1];
        boosterManager.UIBoosterTutorialQuestionImage3 = questions[2];
        boosterManager.booster1PriceText = prices[0];
        boosterManager.booster2PriceText = prices[1];
        boosterManager.booster3PriceText = prices[2];

        UICongratWords congratWords = Make("UICongratWords", r).AddComponent<UICongratWords>();
        // The out parameters write the text and animator straight into the component's fields.
        congratWords.CanvasCongratWord = CongratWord(canvas.transform, out congratWords.CongratWordText, out congratWords.CongratWordAnimator);

        Audio audio = Make("Audio", r).AddComponent<Audio>();
        // Each sound gets its own child AudioSource with no clip.
        audio.AudioMerge1 = Source(audio, "Merge1");
        audio.AudioMerge2 = Source(audio, "Merge2");
        audio.AudioRotate = Source(audio, "Rotate");
        audio.AudioGameOver = Source(audio, "GameOver");
        audio.AudioSpendCoins = Source(audio, "SpendCoins");
        audio.AudioReturned = Source(audio, "Returned");
        audio.AudioExploded = Source(audio, "Exploded");
        audio.AudioPositioned = Source(audio, "Positioned");

        // The tag on this object is how it can be found by tag rather than by a field.
        Make("RubyBalance", canvas.transform, "RubyBalance").transform.position = new Vector3(5, 8, 0);
        Make("DailyRewardController", r).AddComponent<DailyRewardController>();
        RateController rate = Make("RateController", r).AddComponent<RateController>();
        rate.ratePanel = Make("RatePanel", canvas.transform);
        // The rate panel starts hidden.
        rate.ratePanel.SetActive(false);

        root.SetActive(true);
    }

    public static void Link()
    {
        GameObject prefabs;
        GameObject root = GameplayScene("Link", out prefabs);
        Transform r = root.transform;
        GameObject canvas = Make("Canvas", r);

        GameManager gameManager = Make("GameManager", r).AddComponent<GameManager>();
        GameObject boosterPanel = Make("UIBoosterButtonsPanelScreen", canvas.transform);
        gameManager.UIBoosterButtonsPanelScreen = boosterPanel;
        gameManager.HammerButtonGO = Make("HammerButton", boosterPanel.transform);
        gameManager.ShuffleButtonGO = Make("ShuffleButton", boosterPanel.transform);
        gameManager.Booster8888ButtonGO = Make("Booster8888Button", boosterPanel.transform);
        gameManager.UIBoosterTutorialQuestionImage1 = Make("Question", gameManager.HammerButtonGO.transform);
        gameManager.UIBoosterTutorialQuestionImage2 = Make("Question", gameManager.ShuffleButtonGO.transform);
        gameManager.UIBoosterTutorialQuestionImage3 = Make("Question", gameManager.Booster8888ButtonGO.transform);
        gameManager.hammerPriceText = Make("Price", gameManager.HammerButtonGO.transform).AddComponent<Text>();
        gameManager.shufflePriceText = Make("Price", gameManager.ShuffleButtonGO.transform).AddComponent<Text>();
        gameManager.booster8888PriceText = Make("Price", gameManager.Booster8888ButtonGO.transform).AddComponent<Text>();
        // The same congratulation helper as in the block scene, writing into the GameManager's
        // fields.
        gameManager.CanvasCongratWord = CongratWord(canvas.transform, out gameManager.CongratWordText, out gameManager.CongratWordAnimator);

        // The tutorial screen is a template under the prefab root, with its three fields hidden.
        GameObject tutorial = Make("UITutorial", prefabs.transform);
        UITutorial uiTutorial = tutorial.AddComponent<UITutorial>();
        uiTutorial.fields = new GameObject[3];
        for (int i = 0; i < 3; i++)
        {
            uiTutorial.fields[i] = Make("Field" + i, tutorial.transform);
            uiTutorial.fields[i].SetActive(false);
        }
        gameManager.UITutorialScreenPrefab = tutorial;

        MapManager mapManager = Make("MapManager", r).AddComponent<MapManager>();
        // The board origin is at -2.6,-2.6 with a 5 by 5 grid, which matches the 0..4 range
        // Host.CellPosition accepts.
        mapManager.transform.position = new Vector3(-2.6f, -2.6f, 0);
        mapManager.xSize = 5;
        mapManager.ySize = 5;
        // Both the tile and the flying-ruby templates sit under the prefab root.
        mapManager.tile = TilePrefab(prefabs.transform);
        mapManager.rubyFly = RubyFlyPrefab(prefabs.transform);
        mapManager.rubyFlyCanvasTr = canvas.transform;

        // No fields are set on the line drawer; Host reads its tile positions once the game has
        // filled them.
        Make("LineDrawer", r).AddComponent<LineDrawer>();
        Make("RubyBalance", canvas.transform, "RubyBalance").transform.position = new Vector3(3, 5, 0);

        root.SetActive(true);
    }

    /// <summary>
    /// What scene 1 holds in both programs: the inactive scene root with MainController and
    /// DialogController, and the inactive prefab root.
    /// </summary>
    static GameObject GameplayScene(string name, out GameObject prefabs)
    {
        // The prefab root is created and deactivated before the scene root and is never activated
        // here.
        prefabs = Make(name + "Prefabs", null);
        prefabs.SetActive(false);
        GameObject root = Make(name + "Scene", null);
        root.SetActive(false);

        // An empty music list is given in place of world tracks.
        Make("MainController", root.transform).AddComponent<MainController>().musicByWorld = new Music.Type[0];
        // The dialog templates go under the prefab root, while their controller goes under the
        // scene root.
        DialogControllerObject(root.transform, prefabs.transform);
        return root;
    }

    static GameObject Make(string name, Transform parent, string tag = null)
    {
        GameObject go = new GameObject(name);
        if (parent != null)
        {
            // With worldPositionStays false the child keeps its local zero position, so it sits on
            // its parent.
            go.transform.SetParent(parent, false);
        }
        if (tag != null)
        {
            go.tag = tag;
        }
        return go;
    }

    /// <summary>
    /// Sprite names are 1-based: with name Hex and count 7 they run from Hex1 to Hex7.
    /// </summary>
    static Sprite[] Sprites(string name, int count, float size)
    {
        Sprite[] sprites = new Sprite[count];
        for (int i = 0; i < count; i++)
        {
            sprites[i] = new Sprite(name + (i + 1), new Vector2(size, size));
        }
        return sprites;
    }

    /// <summary>
    /// The source is a child of the owner, named after the sound.
    /// </summary>
    static AudioSource Source(Component owner, string name)
    {
        return Make(name, owner.transform).AddComponent<AudioSource>();
    }

    static TextMesh TextMeshObject(string name, Transform parent)
    {
        GameObject go = Make(name, parent);
        // The MeshRenderer is added before the TextMesh so the text has a renderer on the same
        // object.
        go.AddComponent<MeshRenderer>();
        return go.AddComponent<TextMesh>();
    }

    /// <summary>
    /// The animator goes on the canvas object itself, and the canvas starts hidden.
    /// </summary>
    static GameObject CongratWord(Transform parent, out Text text, out Animator animator)
    {
        GameObject canvas = Make("CanvasCongratWord", parent);
        text = Make("CongratWordText", canvas.transform).AddComponent<Text>();
        animator = canvas.AddComponent<Animator>();
        canvas.SetActive(false);
        return canvas;
    }

    /// <summary>
    /// A dialog panel that animates in when shown.
    /// </summary>
    static GameObject DialogObject(string name, Transform parent)
    {
        GameObject go = Make(name, parent);
        go.AddComponent<Animator>();
        // Every dialog built here gets the same animator and delayed-start pair.
        go.AddComponent<DelayStartAnim>();
        return go;
    }

    static GameObject HTPDialogObject(string name, Transform parent)
    {
        // Panel 1 stays active. Panel 2 starts hidden with all of its children hidden except the
        // return button.
        GameObject go = DialogObject(name, parent);
        HTPDialog htp = go.AddComponent<HTPDialog>();
        htp.UIHTPPanel1 = Make("UIHTPPanel1", go.transform);
        htp.UIHTPPanel2 = Make("UIHTPPanel2", go.transform);
        htp.UIHTPClassic = Make("UIHTPClassic", htp.UIHTPPanel2.transform);
        htp.UIHTPClassicPlus = Make("UIHTPClassicPlus", htp.UIHTPPanel2.transform);
        htp.UIHTPTimed = Make("UIHTPTimed", htp.UIHTPPanel2.transform);
        htp.UIHTPBomb = Make("UIHTPBomb", htp.UIHTPPanel2.transform);
        htp.UIHTPReturnButton = Make("UIHTPReturnButton", htp.UIHTPPanel2.transform);
        htp.UIHTPOkButton = Make("UIHTPOkButton", htp.UIHTPPanel2.transform);
        htp.UIHTPClassic.SetActive(false);
        htp.UIHTPClassicPlus.SetActive(false);
        htp.UIHTPTimed.SetActive(false);
        htp.UIHTPBomb.SetActive(false);
        htp.UIHTPOkButton.SetActive(false);
        htp.UIHTPPanel2.SetActive(false);
        return go;
    }

    static void DialogControllerObject(Transform parent, Transform prefabs)
    {
        DialogController controller = Make("DialogController", parent).AddComponent<DialogController>();
        List<Dialog> dialogs = new List<Dialog>();
        // Walks DialogType from Pause to HowtoPlay in enum order, naming each dialog after its
        // type, for example "PauseDialog". The baseDialogs array keeps that order.
        for (DialogType type = DialogType.Pause; type <= DialogType.HowtoPlay; type++)
        {
            string name = type + "Dialog";
            if (type == DialogType.Pause)
            {
                dialogs.Add(DialogObject(name, prefabs).AddComponent<PauseDialog>());
            }
            else if (type == DialogType.HowtoPlay)
            {
                // HTPDialogObject already added the component, so it is fetched rather than added
                // again.
                dialogs.Add(HTPDialogObject(name, prefabs).GetComponent<HTPDialog>());
            }
            else
            {
                dialogs.Add(DialogObject(name, prefabs).AddComponent<Dialog>());
            }
        }
        controller.baseDialogs = dialogs.ToArray();
    }

    static GameObject CellPrefab(Transform prefabs)
    {
        GameObject cell = Make("Cell", prefabs);
        // The cell's own sprite is fully transparent; the visible field is its child.
        cell.AddComponent<SpriteRenderer>().color = new Color(0, 0, 0, 0);
        Make("Field", cell.transform).AddComponent<SpriteRenderer>();
        return cell;
    }

    /// <summary>
    /// Children by index: 0 shape, 1 shadow, 2 the explosion-help marker, 3 glow, 4 the hammer
    /// overlay (hex, square); then the number text, the dots of each form and the bomb.
    /// </summary>
    static GameObject BlockPrefab(Transform prefabs)
    {
        // The block template carries the "Block" tag.
        GameObject block = Make("Block", prefabs, "Block");
        block.AddComponent<BoxCollider2D>().size = new Vector2(1.7f, 1.7f);
        Make("Shape", block.transform).AddComponent<SpriteRenderer>();
        Make("Shadow", block.transform).AddComponent<SpriteRenderer>();
        GameObject special = Make("Special", block.transform);
        // The marker is tagged "DHelp" and has a 0.6 collider, smaller than the block's 1.7.
        Make("DHelp", special.transform, "DHelp").AddComponent<BoxCollider2D>().size = new Vector2(0.6f, 0.6f);
        Make("Glow", block.transform).AddComponent<SpriteRenderer>();
        GameObject hammer = Make("Hammer", block.transform);
        Make("Hex", hammer.transform).AddComponent<SpriteRenderer>();
        Make("Square", hammer.transform).AddComponent<SpriteRenderer>();
        // The hammer overlay and both its form sprites start hidden.
        hammer.SetActive(false);

        GameObject number = Make("NumberText", block.transform);
        TextMeshObject("Text", number.transform);
        TextMeshObject("TextShadow", number.transform);
        GameObject dots = Make("DotsList", block.transform);
        // Hex and square each get seven dot sprites, Dots1 to Dots7, and both groups start hidden.
        foreach (string form in new string[] { "Hex", "Square" })
        {
            GameObject formDots = Make(form, dots.transform);
            for (int i = 1; i <= 7; i++)
            {
                Make("Dots" + i, formDots.transform).AddComponent<SpriteRenderer>();
            }
            formDots.SetActive(false);
        }

        Bomb bomb = block.AddComponent<Bomb>();
        // The countdown text object is also the bomb object, so hiding one hides the other.
        bomb.countDownText = TextMeshObject("Bomb", block.transform);
        bomb.bombObject = bomb.countDownText.gameObject;
        bomb.bombObject.SetActive(false);
        return block;
    }

    static GameObject MergePrefab(string name, Transform prefabs)
    {
        GameObject merge = Make(name, prefabs);
        merge.AddComponent<MergeAnimation>();
        Make("Streak", merge.transform).AddComponent<SpriteRenderer>();
        // An event with no clip name fires AnimationEnd at 0.4 seconds.
        merge.AddComponent<Animator>().AddClipEvent(null, 0.4f, "AnimationEnd");
        return merge;
    }

    static GameObject BlastPrefab(Transform prefabs)
    {
        GameObject blast = Make("Blast", prefabs);
        blast.AddComponent<BlastAnimation>();
        blast.AddComponent<SpriteRenderer>();
        Animator animator = blast.AddComponent<Animator>();
        // The blast fires AnimationMiddle at 0.25 seconds and AnimationEnd at 0.5.
        animator.AddClipEvent("blast", 0.25f, "AnimationMiddle");
        animator.AddClipEvent("blast", 0.5f, "AnimationEnd");
        return blast;
    }

    static GameObject RubyFlyPrefab(Transform prefabs)
    {
        GameObject rubyFly = Make("rubyFly", prefabs);
        rubyFly.AddComponent<RubyFly>();
        Make("Title", rubyFly.transform).AddComponent<Text>();
        return rubyFly;
    }

    /// <summary>
    /// A link-game tile; its sprite lists hold one entry per figure choice (circle, square, hex).
    /// </summary>
    static GameObject TilePrefab(Transform prefabs)
    {
        GameObject tile = Make("MapTile", prefabs, "MapTile");
        tile.AddComponent<BoxCollider2D>();
        MapTile mapTile = tile.AddComponent<MapTile>();
        mapTile.spriteRendererFigure = Make("FigureSprite", tile.transform).AddComponent<SpriteRenderer>();
        mapTile.spriteRendererShadow = Make("ShadowSprite", tile.transform).AddComponent<SpriteRenderer>();
        mapTile.spriteRendererFigureSubstrate = Make("SubstrateSprite", tile.transform).AddComponent<SpriteRenderer>();
        // The substrate renderer starts disabled.
        mapTile.spriteRendererFigureSubstrate.enabled = false;
        mapTile.textMesh = TextMeshObject("Text", tile.transform);
        mapTile.textMeshShadow = TextMeshObject("TextShadow", tile.transform);
        // Circle, square, hex is the same order View uses for the figure-numbering setting.
        foreach (string shape in new string[] { "Circle", "Square", "Hex" })
        {
            mapTile.figuresSprites.Add(new Sprite(shape, new Vector2(1, 1)));
            mapTile.figuresShadowSprites.Add(new Sprite(shape + "Shadow", new Vector2(1, 1)));
            mapTile.substrateSprites.Add(new Sprite(shape + "Substrate", new Vector2(1, 1)));
        }
        // The tile starts with the circle sprite, entry 0.
        mapTile.spriteRendererFigure.sprite = mapTile.figuresSprites[0];
        return tile;
    }
}
