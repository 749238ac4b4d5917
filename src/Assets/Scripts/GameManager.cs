/*
 * Base scene manager for the game modes. Awake takes the LocalPlayer singleton and registers
 * itself as Instance. Start loads saved data into GameData once per LocalPlayer, and overrides
 * call the base methods to keep that order. GameData finds the shared "_GameData_" object or
 * creates it from GameDataPrefab.
 */
using UnityEngine;

public class GameManager : MonoBehaviour
{
    public GameObject GameDataPrefab;
    public GameObject[] LocalSpawnPoints;
    private PerformanceStats _stats;
    protected GameObject _localPlayer;
    protected int _lastReceiveTime = 0;
    protected string _onscreenText;
    protected vp_Timer _onscreenTextTimer;
    public bool LoadSavedData = true;
    protected LocalPlayer _local;
    private GameDataProperties _gamedata;

    private static GameManager _instance;

    public GameManager()
    {
    }

    // Static singleton property
    public static GameManager Instance()
    {
        return _instance;
    }

    public PerformanceStats PerfStats
    {
        get { return this._stats; }
    }

    public GameObject LocalPlayer
    {
        get { return this._localPlayer; }
    }

    public LocalPlayer Local
    {
        get { return _local; }
    }

    /// <summary>
    /// Naming the new object "_GameData_" lets later lookups find it, including in other scenes,
    /// since GameDataProperties keeps it alive. Later calls then reuse it instead of instantiating
    /// again.
    /// </summary>
    public GameDataProperties GameData
    {
        get
        {
            if (this._gamedata == null)
            {
                GameObject go = GameObject.Find("_GameData_");
                if (go == null)
                {
                    go = Instantiate(GameDataPrefab) as GameObject;
                    go.name = "_GameData_";
                }
                this._gamedata = go.GetComponent<GameDataProperties>();
            }
            return this._gamedata;
        }
    }

    protected virtual void Awake()
    {
        this._local = global::LocalPlayer.Instance();
        // The latest manager to wake replaces any earlier instance.
        _instance = this;
        Application.runInBackground = false;
    }

    void OnDestroy()
    {
        if (this._onscreenTextTimer)
        {
            this._onscreenTextTimer.Cancel();
            this._onscreenTextTimer = null;
        }
    }

    protected virtual void Start()
    {
        this._stats = this.GetComponent<PerformanceStats>();

        if (!this._local.SaveGameLoaded)
        {
            if (this.LoadSavedData)
            {
                if (!this._local.Load(this.GameData))
                {
                    Debug.Log("Unable to load saved data!");
                }
            }

            // Set even when loading fails or LoadSavedData is false, so no later Start tries the
            // load again.
            this._local.SaveGameLoaded = true;
        }
    }

    protected virtual void Update()
    {
    }

    public GameObject GetLocalSpawnPoint()//still weird, a game can have many local spawn points
    {
        return this.LocalSpawnPoints[0];
    }

    void OnApplicationQuit()
    {
    }

    /// <summary>
    /// Searches depth-first below parent: each child's name is tested, then its whole subtree,
    /// before the next sibling. Parent itself is never matched, and null means nothing matched.
    /// </summary>
    public static Transform FindChildTransform(string name, Transform parent)
    {
        for (int i = 0; i < parent.childCount; ++i)
        {
            Transform child = parent.GetChild(i);

            if (child.name == name)
            {
                return child;
            }

            if (child.childCount > 0)
            {
                Transform search = FindChildTransform(name, child);
                if (search != null)
                {
                    return search;
                }
            }
        }
        
        return null;
    }

    public void ShowOnScreenText(string text, float timeout)
    {
        Debug.Log("TODO: ShowOnScreenText " + text);
    }

    public virtual void EnableCharacter(bool enable, bool input = false)
    {

    }
}
