/*
 * Assembles in code the objects, components and serialized references the game's scene would hold,
 * then lets callers advance it frame by frame. The constructor goes from the camera, ads, fever
 * effect and player to an inactive holder of prefabs, the menu canvas with its panels and texts,
 * the wall, obstacle and finish objects, three levels, and then the GameManager. Non-public fields
 * are filled by reflection through Set, public ones by plain assignment.
 */
using System.Reflection;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Builds what the scene file holds, as the engine loads it, and runs its frames. Prefabs sit under
/// an inactive holder, as the engine keeps them outside the scene; art is blank.
/// </summary>
public class Scene
{
    /// <summary>
    /// Handles kept so callers such as Print can read the built scene; comboText is the prefab, not
    /// a live copy.
    /// </summary>
    public GameManager game;
    public MenuController menu;
    public ControlPlayer player;
    public Transform walls, obstacles;
    public GameObject comboPanel, comboText, rewardPanel, feverEffect;

    public Scene()
    {
        // Destroys every root object an earlier Scene left, children included, so a second build
        // starts from an empty object list.
        Engine.NewScene();
        // ChangeBackColor shares the camera's object because it looks the Camera up with
        // GetComponent.
        Make("Main Camera").AddComponent<Camera>().gameObject.AddComponent<ChangeBackColor>();
        Make("AdsManager").AddComponent<LanteroAdsMgr>();
        GameObject fever = Make("Fever");
        feverEffect = Make("FeverEffect", fever.transform, false);
        Set(fever.AddComponent<TriggerFever>(), "feverEffect", feverEffect);
        player = Make("Player").AddComponent<ControlPlayer>();

        // Nothing under this inactive holder is awoken, while each Instantiate copy takes the
        // prefab's own active flag and wakes when it is synced.
        Transform prefabs = Make("Prefabs", null, false).transform;
        GameObject wall = Make("Wall", prefabs);
        Piece(wall.transform);
        Piece(wall.transform);
        wall.AddComponent<WallController>();
        // The pieces come before FraggedController, so each copy, cloned with its children,
        // records both pieces when its Awake runs.
        wall.AddComponent<FraggedController>();
        GameObject emptyWall = Make("EmptyWall", prefabs);
        emptyWall.tag = "Empty";
        Piece(emptyWall.transform);
        emptyWall.AddComponent<WallController>();
        GameObject zoneWall = Make("ZoneWall", prefabs);
        Piece(zoneWall.transform);
        zoneWall.AddComponent<WallController>();
        GameObject obstacle = Make("Obstacle", prefabs);
        obstacle.AddComponent<Collider>();
        comboText = Make("ComboText", prefabs);
        comboText.AddComponent<TextMeshProUGUI>().text = "COMBO";
        // A clip of 0.8 s lasts 40 frames at 0.02 s each; the Animator reports it as the current
        // clip.
        comboText.AddComponent<Animator>().clip = new AnimationClip { length = 0.8f };

        menu = Make("Canvas").AddComponent<MenuController>();
        // Panel parents to menu.transform, so menu must be assigned first.
        menu.startMenu = Panel("StartMenu", true);
        menu.totalScore = Text("TotalScore", menu.startMenu);
        menu.curLevel = Text("Level", menu.startMenu);
        menu.hudMenu = Panel("HUD", false);
        menu.hudScore = Text("Score", menu.hudMenu);
        menu.hudLevel = Text("Level", menu.hudMenu);
        menu.hudLevelProgress = Make("Progress", menu.hudMenu.transform).AddComponent<Slider>();
        menu.levelPassedMenu = Panel("LevelPassed", false);
        menu.levelPassedInfo = Text("Info", menu.levelPassedMenu);
        comboPanel = Make("ComboPanel", menu.transform);
        rewardPanel = Panel("RewardPanel", false);
        // These MenuController fields are non-public, so they go through Set, and each name must
        // match its field exactly.
        Set(menu, "ComboBoxPanel", comboPanel);
        Set(menu, "prebafComboTxt", comboText);
        Set(menu, "RewardPanel", rewardPanel);
        Set(menu, "RewardPanelCanvasGrp", rewardPanel.GetComponent<CanvasGroup>());

        Transform startWalls = Make("StartWalls").transform;
        Transform level2StartWalls = Make("Level2StartWalls", null, false).transform;
        walls = Make("Walls").transform;
        obstacles = Make("Obstacles").transform;
        GameObject finish = Make("Finish");
        finish.tag = "Finish";
        finish.AddComponent<Collider>();

        LevelData level1 = Level(6, 9, wall, obstacle, 3, new Color(0.9f, 0.3f, 0.3f), new Color(0.3f, 0.3f, 0.9f));
        LevelData level2 = Level(10, 11, wall, obstacle, 3, new Color(0.3f, 0.9f, 0.3f), new Color(0.9f, 0.9f, 0.9f));
        // Level 2 adds one empty wall at slot 2 and a zone from slot 4.
        level2.emptyWalls = new[] { new EmtpyWallData { wallPosNum = 2, prefabEmptyWall = emptyWall } };
        level2.levelZones = new[] { new LevelZone { wallPosNum = 4, prefabEmptyWall = zoneWall, zoneLen = 3, zoneWallColor = new Color(1f, 0.8f, 0f) } };
        level2.startingWalls = level2StartWalls;
        LevelData level3 = Level(8, 11, wall, obstacle, 4, new Color(0.2f, 0.2f, 0.2f), new Color(0.9f, 0.5f, 0.1f));

        // Its Awake and OnEnable run on this line, before the Set calls below, so only Start, on
        // the first frame, finds its references filled.
        game = Make("GameManager").AddComponent<GameManager>();
        Set(game, "startWall1", Piece(startWalls).transform);
        Set(game, "startWall2", Piece(startWalls).transform);
        Piece(level2StartWalls);
        Piece(level2StartWalls);
        Set(game, "parentWalls", walls);
        Set(game, "parentObstacles", obstacles);
        game.finishTrans = finish.transform;
        game.finishTxtInfo = Make("FinishHint", finish.transform);
        Set(game, "finishFrag1", Fragged(finish.transform));
        Set(game, "finishFrag2", Fragged(finish.transform));
        // Levels are numbered from 1; entry 0 is never played.
        Set(game, "levelsData", new[] { level1, level1, level2, level3 });
        // The scene file holds a value for every serialized field, this one too.
        game.CurrentLevelData = new LevelData();
    }

    /// <summary>
    /// Runs frames until the level plays, then a second more so that its sections have turned.
    /// </summary>
    public void RunUntilPlaying()
    {
        // At most 5000 frames, 100 s of game time; the 60 frames after the loop, 1.2 s, run
        // whether or not Playing was reached.
        for (int i = 0; i < 5000 && game.GameState != GameState.Playing; i++)
        {
            Engine.RunFrames(1);
        }
        Engine.RunFrames(60);
    }

    /// <summary>
    /// Sets a serialized field, as the engine does when it loads the scene.
    /// </summary>
    public static void Set(object target, string field, object value)
    {
        // Only non-public instance fields are looked up, so a public field or a misspelt name gets
        // null from GetField and the call throws NullReferenceException.
        target.GetType().GetField(field, BindingFlags.Instance | BindingFlags.NonPublic).SetValue(target, value);
    }

    static GameObject Make(string name, Transform parent = null, bool active = true)
    {
        GameObject go = new GameObject(name);
        go.transform.SetParent(parent, false);
        // Turning the object off before any AddComponent means behaviours later added to it or its
        // children are never awoken.
        go.SetActive(active);
        return go;
    }

    GameObject Panel(string name, bool active)
    {
        GameObject panel = Make(name, menu.transform, active);
        panel.AddComponent<CanvasGroup>();
        return panel;
    }

    static TextMeshProUGUI Text(string name, GameObject panel)
    {
        return Make(name, panel.transform).AddComponent<TextMeshProUGUI>();
    }

    static GameObject Piece(Transform parent)
    {
        GameObject piece = Make("Piece", parent);
        // Two materials, because SetColor writes indices 0 and 1.
        piece.AddComponent<Renderer>().materials = new[] { new Material(), new Material() };
        piece.AddComponent<SetColor>();
        return piece;
    }

    static FraggedController Fragged(Transform parent)
    {
        // The fragments must exist before AddComponent, since Awake on the active finish runs at
        // once and sizes its arrays from the child count; fragments added later would not be
        // restored.
        GameObject go = Make("Fragments", parent);
        Make("Fragment", go.transform);
        Make("Fragment", go.transform);
        return go.AddComponent<FraggedController>();
    }

    static LevelData Level(int minWalls, int maxWalls, GameObject wall, GameObject obstacle, int obstacles, Color color1, Color color2)
    {
        LevelData level = new LevelData
        {
            MinWalls = minWalls,
            MaxWalls = maxWalls,
            prefabWall = wall,
            emptyWalls = new EmtpyWallData[0],
            levelZones = new LevelZone[0],
            Obstacles = new ObstacleData[obstacles],
            WallColor1 = color1,
            WallColor2 = color2
        };
        for (int i = 0; i < obstacles; i++)
        {
            level.Obstacles[i] = new ObstacleData { perfabObstacle = obstacle };
        }
        return level;
    }
}
