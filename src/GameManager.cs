/*
 * Runs the level loop. On start it reads the saved level and total score, builds inactive wall and
 * obstacle objects for that level, then runs a coroutine that stacks the walls downward one by
 * one, places obstacles among them and switches the state to Playing. When ControlPlayer raises
 * OnLevelFinished, the level score is added to the saved total, fragments are reset, and the level
 * number is advanced and saved. The same build-then-start sequence then runs again. PrecreateWalls
 * must run before StartGame, because the layout coroutine reads CurrentLevelData and the wall,
 * zone and section lists that it fills.
 */
using DG.Tweening;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class GameManager : MySingleton<GameManager>
{
    /// <summary>
    /// Starts with an empty delegate so the property setter can invoke it without a null check when
    /// nobody has subscribed.
    /// </summary>
    public static event Action<GameState> GameStateChanged = delegate { };

    public GameState GameState
    {
        get { return gameState; }
        // Raises GameStateChanged only on a real change, so assigning the current state again is
        // silent.
        private set
        {
            if (value != gameState)
            {
                gameState = value;
                GameStateChanged(gameState);
            }
        }
    }

    /// <summary>
    /// Static so other scripts can read it without a reference. It indexes levelsData directly, so
    /// it must stay between 0 and levelsData.Length - 1.
    /// </summary>
    public static int CurrentLevel { get; private set; }

    /// <summary>
    /// Starts at GameOver so that the first assignment of Prepare in Start counts as a change and
    /// fires the event.
    /// </summary>
    private GameState gameState = GameState.GameOver;

    /// <summary>
    /// A non-zero testingLevel overrides the saved level at start and again after every finished
    /// level, so that level repeats.
    /// </summary>
    [Header("Gameplay Testing")]
    [Header("Put a level number to test that level. Set 0 to disable this feature.")]
    [SerializeField] private int testingLevel = 0;
    public bool deletePlayerPrefs = false;
    public bool debug = false;
    [Header("Gameplay References")]
    [SerializeField] private Transform startWall1 = null;
    [SerializeField] private Transform startWall2 = null;
    [SerializeField] private Transform parentWalls = null;
    [SerializeField] private Transform parentObstacles = null;
    public Transform finishTrans = null;
    public GameObject finishTxtInfo = null;
    [SerializeField] private FraggedController finishFrag1 = null;
    [SerializeField] private FraggedController finishFrag2 = null;
    /// <summary>
    /// Indexed by level number, so the saved default of 1 loads levelsData[1].
    /// </summary>
    [SerializeField] private LevelData[] levelsData = null;

    private List<GameObject> listObstacles = new List<GameObject>();
    private List<GameObject> listWalls = new List<GameObject>();
    private FraggedController[] fraggedControllers = null;

    [Header("LEVELS")]
    public float levelCreationTime = 0.2f;
    private Vector3 zeroV3 = Vector3.zero;
    private const string MaxPassedLevel_PPK = "MaxPassedLevel";
    private const string GlobalScore_PPK = "GlobalScore";
    /// <summary>
    /// Compared with SystemInfo.graphicsMemorySize, which is in megabytes; devices below it get a
    /// shadow distance of 0.
    /// </summary>
    private int DeviceMinMem = 1024;

    [HideInInspector] public LevelData CurrentLevelData;
    private List<EmtpyWallData> listEmptyWalls = new List<EmtpyWallData>();
    private List<LevelZone> listLevelZones = new List<LevelZone>();
    /// <summary>
    /// Parent objects built for level zones, each grouping one zone's walls so the zone can be
    /// rotated as one piece.
    /// </summary>
    private List<GameObject> listSections = new List<GameObject>();

    private int curScore;
    /// <summary>
    /// The level played before the current one; it is restored as CurrentLevel when advancing would
    /// run past the end of levelsData.
    /// </summary>
    private int lastLevelNum;

    private SetColor[] setColorAllWalls;
    private SetColor[] startWallsColor;

    /// <summary>
    /// Candidate Y rotations for zone sections, picked at random at the end of UseAndPosWalls.
    /// </summary>
    private float[] ranAngles = { 90f, -90f, 90f, -90f, 90f, -90f, -90f, -90f, -90f, 90f, -90f, 90f, -90f };

    private void OnEnable()
    {
        ControlPlayer.OnLevelFinished += OnLevelFinished;
    }

    private void OnDisable()
    {
        ControlPlayer.OnLevelFinished -= OnLevelFinished;
    }

    /// <summary>
    /// Order matters here. CurrentLevel must be resolved before PrecreateWalls reads
    /// levelsData[CurrentLevel], and walls and obstacles must exist before GameStart positions
    /// them.
    /// </summary>
    void Start()
    {
        if (deletePlayerPrefs) { PlayerPrefs.DeleteAll(); }
        GameState = GameState.Prepare;
        gameState = GameState.Prepare;

        if (SystemInfo.graphicsMemorySize < DeviceMinMem)
        {
            QualitySettings.shadowDistance = 0f;
        }

        // The first run stores 1, so play begins on level 1; later runs resume the saved level.
        if (!PlayerPrefs.HasKey(MaxPassedLevel_PPK)) { PlayerPrefs.SetInt(MaxPassedLevel_PPK, 1); }
        CurrentLevel = PlayerPrefs.GetInt(MaxPassedLevel_PPK);
        if (testingLevel != 0) { CurrentLevel = testingLevel; }
        lastLevelNum = CurrentLevel - 1;

        MenuController.Instance.SetTotalScoreStart(PlayerPrefs.GetInt(GlobalScore_PPK, 0));

        MenuController.Instance.SetStartLevel(CurrentLevel);
        // Colour setters of the default start walls. PrecreateWalls swaps them for a level's own
        // starting walls, and UseAndPosWalls recolours the first two.
        startWallsColor = startWall1.parent.GetComponentsInChildren<SetColor>();
        PrecreateWalls();
        PrecreateObstacles();
        GameStart();
        ChangeBackColor.Instance.DoChangeColor(0.5f);
    }

    #region LEVELS
    public void GameStart()
    {
        StartCoroutine(StartGame());
    }

    /// <summary>
    /// Resets the level score and shows the HUD. It waits for the whole wall and obstacle layout to
    /// finish before announcing Playing.
    /// </summary>
    public IEnumerator StartGame()
    {
        curScore = 0;
        GameState = GameState.Prepare;
        gameState = GameState.Prepare;
        MenuController.Instance.ShowHUDMenu();
        MenuController.Instance.SetHudLevel(CurrentLevel);
        MenuController.Instance.UpdateHudScore(curScore);
        // The wall count is drawn per play from the level's MinWalls/MaxWalls. UseAndPosWalls
        // needs it to be at least 1 and no larger than listWalls.Count.
        yield return StartCoroutine(UseAndPosWalls(levelCreationTime,
            UnityEngine.Random.Range(CurrentLevelData.MinWalls, CurrentLevelData.MaxWalls)));
        GameState = GameState.Playing;
        gameState = GameState.Playing;
        if (debug) Debug.Log("StartGame - END");
    }

    /// <summary>
    /// Switches CurrentLevelData to levelsData[CurrentLevel] and rebuilds the pool of inactive
    /// walls, parked 500 units below their parent. The old MaxWalls and empty-wall count are read
    /// first, because the reuse test compares them with the new level.
    /// </summary>
    void PrecreateWalls()
    {
        int prevMaxWalls = CurrentLevelData.MaxWalls;
        int prevEmptyWallsCnt = listEmptyWalls.Count;
        CurrentLevelData = levelsData[CurrentLevel];
        listEmptyWalls.Clear();
        listEmptyWalls.AddRange(CurrentLevelData.emptyWalls);
        listLevelZones.Clear();
        listLevelZones.AddRange(CurrentLevelData.levelZones);

        // Walls are reused when the new level needs no more than the old one, neither level has
        // empty walls or zones and the new one keeps the start walls; recolouring and repositioning
        // happen later in UseAndPosWalls.
        if (CurrentLevelData.MaxWalls <= prevMaxWalls
            && prevEmptyWallsCnt == 0
            && listEmptyWalls.Count == 0
            && listSections.Count == 0
            && listLevelZones.Count == 0
            && CurrentLevelData.startingWalls == null)
        {
            return;
        }

        // A level with its own starting walls hides the default ones and takes its colour setters
        // from the custom set.
        if (CurrentLevelData.startingWalls != null)
        {
            startWall1.parent.gameObject.SetActive(false);
            CurrentLevelData.startingWalls.gameObject.SetActive(true);
            startWallsColor = CurrentLevelData.startingWalls.GetComponentsInChildren<SetColor>();
        }

        //delete old
        for (int w = 0; w < listWalls.Count; w++)
        {
            Destroy(listWalls[w]);
        }
        listWalls.Clear();

        for (int w = 0; w < listSections.Count; w++)
        {
            Destroy(listSections[w]);
        }
        listSections.Clear();

        GameObject go = null;
        bool hasCustomWall = false;
        // At each position this loop adds an empty-wall prefab, a zone, or a plain wall. For
        // example, a zone at position 3 with zoneLen 2 adds its own prefab plus two plain walls
        // under one Section and moves i to 5, so positions 4 and 5 are not visited on their own.
        for (int i = 0; i < CurrentLevelData.MaxWalls; i++)
        {
            hasCustomWall = false;
            // A position with no entry is treated as having no empty-wall prefab.
            EmtpyWallData emtpyWall = listEmptyWalls.Find(w => { return w.wallPosNum == i; });
            if (emtpyWall.prefabEmptyWall != null)
            {
                go = Instantiate(emtpyWall.prefabEmptyWall, zeroV3, Quaternion.identity);
                go.SetActive(false);
                go.transform.SetParent(parentWalls);
                go.transform.localPosition = new Vector3(0, -500, 0);
                listWalls.Add(go);
                hasCustomWall = true;
            }

            LevelZone lZone = listLevelZones.Find(l => { return l.wallPosNum == i; });
            if (lZone.prefabEmptyWall != null)
            {
                // The Section gets a WallController so UseAndPosWalls can rotate the whole zone.
                GameObject goParent = new GameObject("Section");
                goParent.AddComponent<WallController>();
                goParent.transform.localPosition = zeroV3;
                goParent.transform.SetParent(parentWalls);
                listSections.Add(goParent);

                go = Instantiate(lZone.prefabEmptyWall, zeroV3, Quaternion.identity);
                go.SetActive(false);
                go.transform.SetParent(goParent.transform);
                go.transform.localPosition = new Vector3(0, -500, 0);
                listWalls.Add(go);
                hasCustomWall = true;

                for (int zl = 0; zl < lZone.zoneLen; zl++)
                {
                    i++;
                    go = Instantiate(CurrentLevelData.prefabWall, zeroV3, Quaternion.identity);
                    go.SetActive(false);
                    go.transform.SetParent(goParent.transform);
                    go.transform.localPosition = new Vector3(0, -500, 0);
                    listWalls.Add(go);
                    hasCustomWall = true;
                }
            }

            // A plain wall is added only where neither an empty-wall entry nor a zone supplied
            // one.
            if(!hasCustomWall)
            { 
                go = Instantiate(CurrentLevelData.prefabWall, zeroV3, Quaternion.identity);
                go.SetActive(false);
                go.transform.SetParent(parentWalls);
                go.transform.localPosition = new Vector3(0, -500, 0);
                listWalls.Add(go);
            }
        }
        if (debug) Debug.Log("PrecreateWalls - END");
    }

    /// <summary>
    /// Destroys the previous level's obstacles and creates one inactive instance per entry in
    /// CurrentLevelData.Obstacles. They stay parked below the obstacle parent until UseAndPosWalls
    /// places them.
    /// </summary>
    void PrecreateObstacles()
    {
        for (int i = 0; i < listObstacles.Count; i++)
        {
            Destroy(listObstacles[i]);
        }
        listObstacles.Clear();

        for (int i = 0; i < CurrentLevelData.Obstacles.Length; i++)
        {
            GameObject go = Instantiate(CurrentLevelData.Obstacles[i].perfabObstacle, zeroV3, Quaternion.identity);
            go.SetActive(false);
            go.transform.SetParent(parentObstacles);
            go.transform.localPosition = new Vector3(0, -50, 0);
            listObstacles.Add(go);
        }
        if (debug) { Debug.Log("PrecreateObstacles - END"); }
    }

    /// <summary>
    /// Lays out the level in two passes, walls first and then obstacles. The obstacle pass relies
    /// on the finish position set by the wall pass.
    /// </summary>
    IEnumerator UseAndPosWalls(float time, int numOfWalls = 0)
    {
        //reset all walls
        for (int i = 0; i < listWalls.Count; i++)
        {
            listWalls[i].SetActive(false);
        }

        //set all walls color
        setColorAllWalls = parentWalls.GetComponentsInChildren<SetColor>(true);
        for (int i = 0; i < setColorAllWalls.Length; i++)
        {
            setColorAllWalls[i].ChangeColors(CurrentLevelData.WallColor1, CurrentLevelData.WallColor2);
        }
        //first wall color
        startWallsColor[0].ChangeColors(CurrentLevelData.WallColor1, CurrentLevelData.WallColor2);
        startWallsColor[1].ChangeColors(CurrentLevelData.WallColor1, CurrentLevelData.WallColor2);

        #region Use walls and set POS
        yield return new WaitForEndOfFrame();
        Vector3 newPos = zeroV3;
        for (int i = 0; i < numOfWalls; i++)
        {
            GameObject GWall = listWalls[i];

            float t = 0;
            while (t < time)
            {
                t += Time.deltaTime;
                yield return null;
            }

            // When this position starts a zone, the zoneLen walls after it take the zone colour as
            // their second colour, overriding the level colour set above.
            LevelZone levelZ = listLevelZones.Find(l => { return l.wallPosNum == i; });
            if (levelZ.prefabEmptyWall != null)
            {
                int indx = i + 1;
                for (int zl = 0; zl < levelZ.zoneLen; zl++)
                {
                    setColorAllWalls = listWalls[indx].transform.GetComponentsInChildren<SetColor>(true);
                    for (int m = 0; m < setColorAllWalls.Length; m++)
                    {
                        setColorAllWalls[m].ChangeColors(CurrentLevelData.WallColor1, levelZ.zoneWallColor);
                    }
                    indx++;
                }
            }

            // Each wall waits time seconds, then rises to 4 below the previous wall's current
            // local Y, with the first at -6. So once the first wall sits at -6, the next target is
            // -10.
            newPos.y = (i == 0 ? -6 : listWalls[i - 1].transform.localPosition.y - 4);
            GWall.SetActive(true);
            GWall.GetComponent<WallController>().MoveUpToPos((levelCreationTime - 0.03f), newPos);
        }
        yield return new WaitForSeconds(levelCreationTime);
        finishTrans.localPosition = listWalls[numOfWalls - 1].transform.localPosition;
        // Only active fragment controllers are collected, so unused parked walls are left out;
        // RestLevelFrags resets exactly this set.
        fraggedControllers = parentWalls.GetComponentsInChildren<FraggedController>(false);
        yield return new WaitForEndOfFrame();
        // The progress maximum is the finish depth made positive and rounded up; for example, a Y
        // of -45.5 gives 46.
        MenuController.Instance.SetLevelProgressMax(Mathf.CeilToInt(finishTrans.localPosition.y * -1));
        if (debug) Debug.Log("Use Walls and POS - END");
        #endregion

        yield return new WaitForEndOfFrame();
        #region Use OBSTACLES
        // Obstacles are spaced evenly toward the finish height plus 2. With the finish at -38 and
        // 4 obstacles, posY is -9 and they go to -9, -18, -27 and -36. A single obstacle divides
        // by 2 instead, which puts it halfway.
        float posY = (finishTrans.localPosition.y+2)/ (listObstacles.Count == 1 ? 2 : listObstacles.Count);

        newPos.y = posY;

        int[] lastChildIx = new int[listSections.Count];
        for (int i = 0; i < listSections.Count; i++)
        {
            lastChildIx[i] = listSections[i].transform.childCount - 1;
        }

        WallController[] sectionWallCtrl = new WallController[listSections.Count];
        for (int i = 0; i < listObstacles.Count; i++)
        {
            newPos.y = posY * (i + 1);

            //Check if obstacles is not in empty wall
            for (int j = 0; j < listWalls.Count; j++)
            {
                GameObject go = listWalls[j];
                // A wall tagged Empty spans 4 units up from its local Y. An obstacle whose Y falls
                // in that span is moved down by its own Y scale plus 4, and later walls in the
                // list are checked against the moved value.
                if (go.CompareTag("Empty"))
                {
                    float goMaxY, goMinY;
                    goMinY = go.transform.localPosition.y;
                    goMaxY = goMinY + 4;

                    if (newPos.y >= goMinY && newPos.y <= goMaxY)
                    {
                        if (debug) Debug.Log("Obstalce in Empty Wall, move it down..");
                        newPos.y = newPos.y - (listObstacles[i].transform.localScale.y + 4);
                    }
                }
            }

            GameObject obj = listObstacles[i];
            obj.transform.localPosition = newPos;

            // An obstacle lying between a section's first and last child in Y is reparented to
            // that section, so it turns with the zone.
            for (int j = 0; j < listSections.Count; j++)
            {
                Transform firstChild = listSections[j].transform.GetChild(0);
                Transform lastChild = listSections[j].transform.GetChild(lastChildIx[j]);
                if (firstChild.localPosition.y >= newPos.y && lastChild.localPosition.y <= newPos.y)
                {
                    obj.transform.SetParent(listSections[j].transform);
                    break;
                }
            }
            obj.SetActive(true);
        }

        // Each section turns over one second to an angle picked from ranAngles.
        for (int j = 0; j < sectionWallCtrl.Length; j++)
        {
            sectionWallCtrl[j] = listSections[j].GetComponent<WallController>();
            sectionWallCtrl[j].RotateTo(1f, Quaternion.Euler(0, ranAngles[UnityEngine.Random.Range(0, ranAngles.Length - 1)], 0));
        }

        if (debug) Debug.Log("Use Walls and POS - OBSTCLES - END");
        #endregion
    }

    /// <summary>
    /// Adds the level score to the saved total before RestLevelFrags zeroes curScore, then
    /// advances, saves and builds the next level. On the last entry of levelsData, CurrentLevel
    /// falls back to lastLevelNum, so the final level repeats.
    /// </summary>
    void OnLevelFinished()
    {
        if (debug) { Debug.Log("Level Solved"); }
        int globalPoint = PlayerPrefs.GetInt(GlobalScore_PPK, 0);
        globalPoint += curScore;
        PlayerPrefs.SetInt(GlobalScore_PPK, globalPoint);

        System.GC.Collect();

        GameState = GameState.PassLevel;
        gameState = GameState.PassLevel;
        RestLevelFrags();

        #region ADVANCING NEXT LEVEL
        lastLevelNum = CurrentLevel;
        CurrentLevel++;
        if (testingLevel != 0) { CurrentLevel = testingLevel; }
        if (CurrentLevel >= levelsData.Length) { CurrentLevel = lastLevelNum; }
        PlayerPrefs.SetInt(MaxPassedLevel_PPK, CurrentLevel);
        // The finish hint is shown only while CurrentLevel is 1 or 2.
        finishTxtInfo.SetActive(CurrentLevel > 2 ? false : true);
        #endregion

        PrecreateWalls(); //Precreate Walls of next level
        PrecreateObstacles(); //Precreate Obstacles of next level
        ChangeBackColor.Instance.DoChangeColor(0.5f);
        GameStart();
    }

    /// <summary>
    /// Zeroes the level score. If the last layout found fragment controllers, it also disables
    /// fever, resets every wall's fragments and both finish pieces, and reactivates all obstacles.
    /// It needs UseAndPosWalls to have run once, because fraggedControllers is null until then.
    /// </summary>
    public void RestLevelFrags()
    {
        curScore = 0;
        MenuController.Instance.UpdateHudScore(curScore);
        if (fraggedControllers.Length == 0)
        {
            return;
        }

        TriggerFever.Instance.DisableIt();

        for (int i = 0; i < fraggedControllers.Length; i++)
        {
            fraggedControllers[i].ResetFrags();
        }

        finishFrag1.ResetFrags();
        finishFrag2.ResetFrags();

        for (int i = 0; i < listObstacles.Count; i++)
        {
            listObstacles[i].SetActive(true);
        }

        if (debug) Debug.Log("RestLevelFrags - END");
    }

    /// <summary>
    /// Changes only the level score; the saved total is updated in OnLevelFinished.
    /// </summary>
    public void ScoreIncrease(int value)
    {
        curScore += value;
        MenuController.Instance.UpdateHudScore(curScore);
    }

    public int GetCurScore()
    {
        return curScore;
    }
#endregion LEVELS
}
