/*
 * Spawns the player's single vehicle at a spawn point and makes the main camera follow it, on top
 * of the GameManager lifecycle. SpawnLocalVehicle gets a transform from GetSpawnPoint, drops it
 * onto ground found by a raycast, instantiates the prefab looked up through GameData, then moves
 * the spawn transform back. Any exception on that path is logged, not thrown.
 */
using System;
using UnityEngine;

public class CarGameManager : GameManager
{
    public UnityEngine.Light DirectionalLight;
    public Camera MainCamera;
    public Terrain MainTerrain;
    public int LocalTestVehicle = -1;
    /// <summary>
    /// Set once by SpawnLocalVehicle; while it is non-null, later spawn calls return at once.
    /// </summary>
    protected GameObject _localVehicle;

    public GameObject LocalVehicle
    {
        get { return this._localVehicle; }
    }

    protected override void Awake()
    {
        base.Awake();
    }

    /// <summary>
    /// Moves each spawn point back by 2 units times the retry count, and the move stays on its
    /// transform. The first point that PossibleCollision accepts ends both loops, because retries
    /// is set to 100. As shown, PossibleCollision returns false, so the first point is returned
    /// with zero offset. An empty LocalSpawnPoints leaves chosen null, and the return throws.
    /// </summary>
    protected virtual Transform GetSpawnPoint()
    {
        GameObject chosen = null;

        for (int retries = 0; retries < 10; retries++)
        {
            foreach (GameObject go in this.LocalSpawnPoints)
            {
                chosen = go;
                chosen.transform.Translate(Vector3.back * 2.0f * retries);
                Vector3 pos = chosen.transform.position;

                if (this.PossibleCollision(pos))
                {
                    continue;
                }

                retries = 100;
                break;
            }
        }

        return chosen.transform;
    }

    protected virtual void SpawnLocalVehicle(int vehicleID)
    {
        try
        {
            if (_localVehicle != null) return;

            Transform spawn = GetSpawnPoint();

            Vector3 playerPos = spawn.position;

            // hack to bring spawn locations from the sky in, still better then random failure to set spawns
            RaycastHit info;

            // Only a hit within 10 units below, against layer mask 4096, moves the spawn; the
            // vehicle then starts 0.8 units above the hit point.
            if (Physics.Raycast(playerPos, Vector3.down, out info, 10.0f, 4096))
            {
                spawn.position = info.point;
                spawn.Translate(0.8f * Vector3.up); // up a bit off deck
            }

            this._localVehicle = (GameObject)Instantiate(this.GameData.GetVehicle(vehicleID).Prefab, spawn.position, spawn.rotation);
            this._localVehicle.SetActive(true);

            // Restoring the position keeps ground snaps from building up on the stored spawn point
            // across calls.
            spawn.position = playerPos;

            Renderer[] renderers = this._localVehicle.GetComponentsInChildren<Renderer>();
            foreach (Renderer r in renderers)
            {
                r.useLightProbes = true;
            }

            // Light probes are set on every renderer before the split. With ExtractChildObjects
            // present, MainObject becomes the vehicle, the listed objects are unparented, and the
            // holder object is destroyed.
            ExtractChildObjects extractor = this._localVehicle.GetComponent<ExtractChildObjects>();
            if (extractor != null)
            {
                this._localVehicle = extractor.MainObject;
                foreach (GameObject detachedClone in extractor.Objects)
                {
                    detachedClone.transform.parent = null;
                }
                DestroyImmediate(extractor.gameObject);
            }

            if (MainCamera != null)
            {
                CameraSmoothFollow cameraFollow = this.MainCamera.GetComponent<CameraSmoothFollow>();
                if (cameraFollow)
                {
                    cameraFollow.Target = this._localVehicle.transform;
                    CameraSettings settings = this._localVehicle.GetComponent<CameraSettings>();
                    if (settings)
                    {
                        cameraFollow.Distance = settings.Distance;
                        cameraFollow.Height = settings.Height;
                    }
                    cameraFollow.Reset();
                }
            }
        }
        catch (Exception e)
        {
            Debug.LogError("CarGameManager.SpawnLocalVehicle: " + e.Message);
        }
    }

    public virtual TrafficWaypoint GetPlayerVehicleWaypoint()
    {
        return null;
    }

    private bool PossibleCollision(Vector3 pos)
    {
        return false;
    }

    protected override void Start()
    {
        base.Start();
    }

    protected override void Update()
    {
        base.Update();
    }

    public override void EnableCharacter(bool enable, bool input)
    {
    }
}
