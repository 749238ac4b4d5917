/*
 * Keeps a persistent index of the VehicleProperties under this object, keyed by vehicle ID, and
 * packs and unpacks their save data. Awake builds the index and keeps the object alive across
 * scene loads. The Data getter returns a dictionary whose "Vehicles" list holds each vehicle's
 * Data, and the setter sends each entry back by its "id".
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class GameDataProperties : MonoBehaviour
{
    private VehicleProperties[] _vehicles;
    private int[] _idmap;

    private void Initialize()
    {
        this._vehicles = GetComponentsInChildren<VehicleProperties>();
        // The map is sized by the vehicle count, so IDs must lie in 0..count-1; for example, IDs
        // 2, 0, 1 give _idmap [1, 2, 0]. With a duplicate ID, the later index wins.
        this._idmap = new int[this._vehicles.Length];
        for (int i = 0; i < this._vehicles.Length; ++i)
        {
            this._vehicles[i].DataIdx = i;
            this._idmap[this._vehicles[i].ID] = i;
        }
    }

    public VehicleProperties[] Vehicles
    {
        get
        {
            if (this._vehicles == null)
            {
                Initialize();
            }
            return this._vehicles;
        }
    }

    /// <summary>
    /// Unlike Vehicles, this does not initialize on demand, so it relies on Awake having run.
    /// </summary>
    public VehicleProperties GetVehicle(int id)
    {
        return this._vehicles[this._idmap[id]];
    }

    public object Data
    {
        get
        {
            var save = new Dictionary<string, object>();
            var vehicles = new List<object>();
            foreach (VehicleProperties vehicle in this.Vehicles)
            {
                vehicles.Add(vehicle.Data);
            }

            save.Add("Vehicles", vehicles);

            return save;
        }
        set
        {
            Dictionary<string, object> save = value as Dictionary<string, object>;

            IList vehicles = save["Vehicles"] as IList;

            foreach (object veh in vehicles)
            {
                IDictionary dict = veh as IDictionary;
                int id = SSTools.GetDictInt("id", dict);

                this.Vehicles[this._idmap[id]].Data = veh;
            }
        }
    }

    private void Awake()
    {
        GameObject.DontDestroyOnLoad(this.gameObject);
        this.Initialize();
    }

    public void UpdateXP(float change)
    {
    }

    public void SetDefaultLevelUnlocks()
    {
    }
}
