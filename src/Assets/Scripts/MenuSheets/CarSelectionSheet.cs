/*
 * Builds a horizontal carousel of car items, one per CarPaintManager under MenuCarsRoot, each
 * showing a render texture of its car, and keeps the paint and upgrade panels in step with it. As
 * the panel scrolls, OnMove finds the item nearest the centre, rebuilds the panels for that car
 * and scales them by how close it is. When centring ends, OnCenterVehicle selects the car if the
 * player has enough XP, or shows the shortfall and a shop button. Item i, CarPaintManagers[i] and
 * _data.Vehicles[i] are read with the same index, so their orders must match. Update fades the
 * item lights using flags set by the sheet transitions.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;


public class CarSelectionSheet : MenuSheet
{
    public GameObject MenuCarsRoot;
    public RenderTexture[] RenderTexs;
    public int[] Layers;

    public GameObject CarItemPrefab;

    public UICenterOnChild CoC;
    public UIButton NextButton;

    public UIWidget PaintContainer;
    public UIWidget UpgradeContainer;
    public UILabel XPValue;

    public ShopSheet Shop;
    public OfferSheet Offer;
    public GameObject OfferBtn;

    /// <summary>
    /// Slot i shows paint i of the current car, so PaintContainer needs at least as many children
    /// as any car has paints; the same holds for upgrades.
    /// </summary>
    private List<PaintHelper> _paintUpgrades = new List<PaintHelper>();
    private List<VehicleUpgradeHelper> _vehicleUpgrades = new List<VehicleUpgradeHelper>();
    private List<Transform> _vehicles = new List<Transform>();
    private bool _fadein = false;
    private bool _fadeout = false;
    private UIPanel _panel;
    private Transform _transf;
    /// <summary>
    /// Index of the item OnMove last found nearest the centre; the panels are rebuilt only when it
    /// changes.
    /// </summary>
    private int _activeVehicle;
    /// <summary>
    /// True while the panels are being filled, so callbacks arriving during setup neither apply a
    /// paint nor post a notification.
    /// </summary>
    private bool _upgradeInit = false;

    private CarPaintManager[] _carPaintManagers;

    /// <summary>
    /// Includes inactive children and is cached on first use; its order fixes the order of the
    /// carousel items.
    /// </summary>
    public CarPaintManager[] CarPaintManagers {
        get {
            if (_carPaintManagers == null) {
                _carPaintManagers = MenuCarsRoot.GetComponentsInChildren<CarPaintManager>(true);
            }
            return _carPaintManagers;
        }
    }

    protected override void Awake()
    {
        base.Awake();
        _transf = transform;

        _panel = NGUITools.FindInParents<UIPanel>(CoC.gameObject);
        _panel.onClipMove += OnMove;
        CoC.onFinished += OnCenterVehicle;

        // DestroyImmediate removes the placeholder items at once, so Reposition below does not lay
        // them out alongside the new ones.
        UIGrid grid = CoC.GetComponent<UIGrid>();
        List<Transform> children = grid.GetChildList();
        foreach (Transform child in children) {
            DestroyImmediate(child.gameObject);
        }

        for (int i = 0; i < CarPaintManagers.Length; i++)
        {
            CarPaintManager carpaint = CarPaintManagers[i];

            // Textures and layers are picked modulo four, so items 0 and 4 share one texture and
            // layer.
            carpaint.Initialize(Layers[i % 4], RenderTexs[i % 4]);
            GameObject item = NGUITools.AddChild(grid.gameObject, CarItemPrefab);

            UIButton button = item.GetComponent<UIButton>();
            button.onClick.Add(new EventDelegate(OnSelectVehicle));

            CarItem carItem = item.GetComponent<CarItem>();
            carItem.Tex.mainTexture = RenderTexs[i % 4];

            button = carItem.ShopButton;
            button.onClick.Add(new EventDelegate(OnShopButton));
            _vehicles.Add(item.transform);
        }

        grid.Reposition();

        for (int i = 0; i < PaintContainer.transform.childCount; ++i) {
            Transform paint = PaintContainer.transform.GetChild(i);
            _paintUpgrades.Add(paint.GetComponent<PaintHelper>());
        }

        for (int i = 0; i < UpgradeContainer.transform.childCount; ++i) {
            Transform upg = UpgradeContainer.transform.GetChild(i);
            _vehicleUpgrades.Add(upg.GetComponent<VehicleUpgradeHelper>());
        }
    }

    /// <summary>
    /// MoveTowards with Time.deltaTime moves intensity by at most one unit per second, so 0 to 0.5
    /// takes about half a second.
    /// </summary>
    protected override void Update()
    {
        if (_fadein) {
            foreach (CarPaintManager carpaint in CarPaintManagers) {
                carpaint.ItemLight.intensity = Mathf.MoveTowards(carpaint.ItemLight.intensity, 0.5f, Time.deltaTime);
            }
        }

        if (_fadeout) {
            foreach (CarPaintManager carpaint in CarPaintManagers) {
                carpaint.ItemLight.intensity = Mathf.MoveTowards(carpaint.ItemLight.intensity, 0f, Time.deltaTime);
            }
        }
    }

    /// <summary>
    /// Also runs from the base Awake, before Initialize, while _local is still null, hence the
    /// guarded save; lights drop to zero for the next fade-in.
    /// </summary>
    public override void DeactivateSheet()
    {
        base.DeactivateSheet();

        if (_manager)
            _manager.Notification.CancelActiveMessage(true);

        foreach (CarPaintManager carpaint in CarPaintManagers) {
            carpaint.ItemLight.intensity = 0f;
        }

        _fadeout = false;

        Resources.UnloadUnusedAssets();

        if (_local != null)
            _local.Save(_data);
    }

    public override void ActivateSheet()
    {
        base.ActivateSheet();

        RefreshData();
    }

    /// <summary>
    /// Locks each car whose unlock cost exceeds the player's XP (equal XP unlocks), hides every
    /// shop button and, for the current vehicle, fills both panels and schedules centring on it.
    /// </summary>
    public void RefreshData()
    {
        for (int i = 0; i < _data.Vehicles.Length; ++i) {
            VehicleProperties vp = _data.Vehicles[i];
            CarPaintManagers[i].SetLocked(vp.UnlockCost > _local.XP);

            CarItem car = _vehicles[i].GetComponent<CarItem>();
            car.ShowShop(false, true);

            if (_local.VehicleID == vp.ID) {
                UpdatePaintUpgrades(vp);
                UpdateVehicleUpgrades(vp);
                StartCoroutine(InitialSelectVehicle());
            }
        }

        XPValue.text = _local.XP.ToString();
    }

    /// <summary>
    /// The item is found by the vehicle's DataIdx, which must equal its position in _vehicles.
    /// </summary>
    IEnumerator InitialSelectVehicle() {
        yield return new WaitForEndOfFrame();

        VehicleProperties vp = _data.GetVehicle(_local.VehicleID);
        CoC.CenterOn(_vehicles[vp.DataIdx]);
    }

    public override void OnFadeInCompleted()
    {
        base.OnFadeInCompleted();

        _fadein = false;
        foreach (CarPaintManager carpaint in CarPaintManagers) {
            carpaint.ItemLight.intensity = 0.5f;
        }
    }

    public override void OnFadeInStarted()
    {
        base.OnFadeInStarted();

        _fadein = true;
    }

    public override void OnFadeOutStarted()
    {
        base.OnFadeOutStarted();

        _fadeout = true;
    }

    public void OnSelectVehicle()
    {

    }

    /// <summary>
    /// Stores the chosen index as the vehicle's ActivePaint, shows it on the matching model and
    /// announces the paint name.
    /// </summary>
    public void OnCarPaintSelected(object arg) {
        if (_upgradeInit)
            return;

        PaintHelper ph = arg as PaintHelper;
        if (ph != null) {
            ph.PaintProps.Vehicle.ActivePaint = ph.Index;
            CarPaintManagers[ph.PaintProps.Vehicle.DataIdx].SetPaint(ph.PaintProps);
            _manager.Notification.Add(ph.PaintProps.Name, false);
        }
    }

    public override void OnNextButton()
    {
        base.OnNextButton();
    }

    private void UpdatePaintUpgrades(VehicleProperties vp) {
        _upgradeInit = true;

        for (int i = 0; i < vp.Paints.Length; ++i) {
            PaintProperties pp = vp.Paints[i];
            // Locked when the paint costs more than the XP earned on this vehicle, or the vehicle
            // itself is locked; cost 200 with vehicle XP 150 stays locked whatever the player's
            // total.
            bool locked = pp.UnlockCost > pp.Vehicle.XP || vp.UnlockCost > _local.XP;
            bool active = vp.ActivePaint == i;
            _paintUpgrades[i].Initialize(_manager.Notification, pp, locked, active, i, OnCarPaintSelected);

            // A locked active paint is not applied, so the model keeps its last paint.
            if (active && !locked)
                CarPaintManagers[vp.DataIdx].SetPaint(pp);
        }

        _upgradeInit = false;
    }

    private void UpdateVehicleUpgrades(VehicleProperties vp) {
        _upgradeInit = true;
        
        for (int i = 0; i < vp.Upgrades.Length; ++i) {
            UpgradeProperties up = vp.Upgrades[i];
            bool locked = up.UnlockCost > up.Vehicle.XP || vp.UnlockCost > _local.XP;
            _vehicleUpgrades[i].Initialize(_manager.Notification, up, locked, OnVehicleUpgradeChanged);
        }

        _upgradeInit = false;
    }

    private void OnVehicleUpgradeChanged(object arg) {
        // Changes while the sheet is hidden or fading, or during panel setup, post nothing.
        if (!_sheetVisible)
            return;

        if (_upgradeInit)
            return;

        // The argument is an object array whose first element is the helper that changed.
        object[] args = (object[])arg;
        VehicleUpgradeHelper vuh = args[0] as VehicleUpgradeHelper;

        _manager.Notification.Add(vuh.UpgradeProperties.Name, false);
    }

    /// <summary>
    /// Acts only on the centred item; every other item hides its shop button, and each model's
    /// visibility follows whether its widget lies inside the panel.
    /// </summary>
    private void OnCenterVehicle() {
        for(int i = 0; i < _vehicles.Count; ++i) {
            Transform vehicle = _vehicles[i];
            CarItem car = vehicle.GetComponent<CarItem>();

            if (vehicle.gameObject == CoC.centeredObject) {
                if (_local.XP >= _data.Vehicles[i].UnlockCost) {
                    // Only a change of car rewrites VehicleID, announces it and rebuilds the
                    // panels; re-centring the same car just re-enables Next.
                    if (_local.VehicleID != _data.Vehicles[i].ID) {
                        _local.VehicleID = _data.Vehicles[i].ID;
                        _manager.Notification.CancelActiveMessage(true);
                        _manager.Notification.Add(_data.Vehicles[i].Name, true);

                        UpdatePaintUpgrades(_data.Vehicles[i]);
                        UpdateVehicleUpgrades(_data.Vehicles[i]);
                    }

                    NextButton.isEnabled = true;
                    car.ShowShop(false, false);
                }
                else {
                    // Unlock cost 1000 with 750 XP posts "250 XP short", disables Next and offers
                    // the shop.
                    int diff = _data.Vehicles[i].UnlockCost - _local.XP;
                    _manager.Notification.CancelActiveMessage(true);
                    _manager.Notification.Add(diff.ToString() + " XP short", true);

                    NextButton.isEnabled = false;
                    car.ShowShop(true, false);
                }
            }
            else {
                car.ShowShop(false, false);
            }

            UIWidget w = vehicle.GetComponent<UIWidget>();
            CarPaintManagers[i].SetItemVisible(_panel.IsVisible(w));
        }
    }

    /// <summary>
    /// The centre is the midpoint of the first and third world corners; half the x gap between the
    /// first two items sets the weight's reach, so at least two items are needed.
    /// </summary>
    void OnMove(UIPanel panel) {
        Vector3[] corners = _panel.worldCorners;
        Vector3 center = Vector3.Lerp(corners[0], corners[2], 0.5f);

        float distance = _vehicles[1].position.x - _vehicles[0].position.x;
        distance /= 2;

        int closest = -1;
        float closestd = float.MaxValue;
        for (int i = 0; i < _vehicles.Count; ++i) {
            Transform vehicle = _vehicles[i];
            float sqrDist = (center - vehicle.position).sqrMagnitude;
            if (closestd > sqrDist) {
                closestd = sqrDist;
                closest = i;
            }
        }

        // Weight is one minus distance over half the gap: gap 400 and nearest item 50 away gives 1
        // - 50/200 = 0.75; at 200 or more it is zero or below.
        if (closest >= 0) {
            closestd = (center - _vehicles[closest].position).magnitude;
            OnUpdateScrollWeights(closest, 1f - closestd / distance);

            for (int i = 0; i < _vehicles.Count; ++i) {
                UIWidget w = _vehicles[i].GetComponent<UIWidget>();
                CarPaintManagers[i].SetItemVisible(_panel.IsVisible(w));
            }
        }
    }

    void OnUpdateScrollWeights(int closest, float f) {
        if (closest != _activeVehicle) {
            _activeVehicle = closest;
            UpdatePaintUpgrades(_data.Vehicles[_activeVehicle]);
            UpdateVehicleUpgrades(_data.Vehicles[_activeVehicle]);
        }

        // A weight of zero or less leaves the previous scale in place.
        if (f > 0) {
            PaintContainer.transform.localScale = new Vector3(f, f, 1);
            UpgradeContainer.transform.localScale = new Vector3(f, f, 1);
        }
    }

    /// <summary>
    /// Setting PrevSheet first lets the shop's back button return here; the offer button below
    /// works the same way.
    /// </summary>
    public void OnShopButton() {

        Shop.PrevSheet = this;
        _manager.ActivateSheet(Shop);

    }

    public void OnOfferButton() {
        Offer.PrevSheet = this;
        _manager.ActivateSheet(Offer);

    }
}
