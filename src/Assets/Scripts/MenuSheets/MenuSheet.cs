/*
 * Base for menu screens: activation shows the Objs list, deactivation hides it. Awake finds the
 * manager in a parent and deactivates at once, so overrides of DeactivateSheet run before
 * Initialize supplies player and data. _sheetVisible is true only from fade-in completion until
 * deactivation; Next and Prev go through the manager and do nothing when unset.
 */
using UnityEngine;


public class MenuSheet : MonoBehaviour
{
    public GameObject[] Objs;
    public MenuSheet NextSheet;
    public MenuSheet PrevSheet;

    protected MenuSheetManager _manager;
    protected LocalPlayer _local;
    protected APIManager _api;
    /// <summary>
    /// Lets subclasses ignore input while a transition runs.
    /// </summary>
    protected bool _sheetVisible = false;

    protected GameDataProperties _data;

	// Use this for initialization
    protected virtual void Awake()
    {
        _manager = GetComponentInParent<MenuSheetManager>();
        DeactivateSheet();
	}
	
    protected virtual void Start()
	{
	
	}

    // Update is called once per frame
    protected virtual void Update()
	{
	
	}

    public virtual void Initialize(MenuSheetManager mgr, APIManager api, LocalPlayer local, GameDataProperties gd)
    {
        _manager = mgr;
        _api = api;
        _local = local;
        _data = gd;
    }

    public virtual void ActivateSheet() {
        foreach (GameObject go in Objs)
            go.SetActive(true);
    }

    public virtual void DeactivateSheet() {
        foreach (GameObject go in Objs)
            go.SetActive(false);

        _sheetVisible = false;
    }

    public virtual void OnFadeInCompleted() {
        _sheetVisible = true;
    }

    public virtual void OnFadeInStarted() {
    }

    public virtual void OnFadeOutStarted() {
    }

    public virtual void OnNextButton() {
        if(NextSheet)
            _manager.ActivateSheet(NextSheet);
    }

    public virtual void OnPrevButton() {
        if (PrevSheet)
            _manager.ActivateSheet(PrevSheet);
    }

    protected virtual void OnDestroy() {
    }
}
