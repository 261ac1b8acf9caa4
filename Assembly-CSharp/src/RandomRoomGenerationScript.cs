/*
 * Builds a level out of room prefabs and copies the result to clients over Mirror.
 * StartRandomGeneration runs one coroutine. It grows corridor rooms breadth-first from
 * spawnPoints, throws away any room that overlaps an existing one, and then fills officePoints
 * with offices. Layout choices come from GetGenInt, which steps a static cursor through the game
 * manager's RandomGenNumbers table, so changing the number or order of its calls changes the map.
 * When the pass ends, control either passes to nextGenerationObj or, on the server, a NavMesh is
 * baked, documents, a bomb or corpses are placed, and completion is reported.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;
using Mirror;
using UnityEngine.AI;

public class RandomRoomGenerationScript : NetworkBehaviour
{
    /// <summary>
    /// Room budget. It is overwritten with MapSize / 3 when generation starts, so a MapSize of 300
    /// gives 100 rooms.
    /// </summary>
    [SerializeField] private int MaxRooms = 100;
    private int TotalRooms;
    public int floor;
    /// <summary>
    /// Static cursor into RandomGenNumbers. It is shared by every generator and by
    /// RandomRoomScript.PlaceRandomProps.
    /// </summary>
    public static int currentGenNumber;
    [SerializeField] private List<Transform> spawnPoints = new List<Transform>();
    [SerializeField] private List<Transform> officePoints = new List<Transform>();
    [SerializeField]
    private bool firstToGenerate;
    public static List<Light> lightstotal = new List<Light>();
    public static RandomRoomGenerationScript inst = null;
    /// <summary>
    /// Only bit 8 is set, so CheckRoom's overlap box sees only colliders on layer 8.
    /// </summary>
    private int layermask = 0b100000000;
    [SerializeField] private GameObject[] possibleRooms;
    [SerializeField] private GameObject[] possibleOffices;
    [SerializeField] private GameObject[] possibleEnds;
    [SerializeField] private GameObject generatorRoom;
    private bool GeneratorSpawned;
    [SerializeField] private GameObject[] randomObjects;
    [SerializeField] private GameObject[] randomRareObjects;
    [SerializeField] private GameObject docObject;
    public Material[] wallMats;
    public Material defMaterial;
    [SerializeField] private GameObject nextGenerationObj;
    NavMeshSurface navSurface;
    bool breakFor;

    private void OnEnable()
    {
        // Only the generator flagged firstToGenerate takes the static slot here. Later generators
        // get it when the previous one hands over at the end of its coroutine.
        if (firstToGenerate)
        {
            inst = this;
        }
    }
    void Start()
    {
        // Empties the static end-door dictionary when this component starts, so entries from
        // earlier scenes are dropped.
        EndDoorScript.endDoorDict.Clear();
    }

    public void StartRandomGeneration()
    {
        Debug.Log("game started: start random generation " + NetworkedGameManagerScript._instance.RandomGenerationSeed);
        // Integer division, so a MapSize of 100 gives 33 rooms.
        MaxRooms = NetworkedGameManagerScript._instance.MapSize / 3;
        StartCoroutine(RoomGeneration());
    }

    public int GetGenInt(int max)
    {
        // Advances the cursor, then wraps it within 0..510. For example, 510 becomes 511, which
        // wraps to 0, so the table is read in a cycle.
        currentGenNumber = (int)Mathf.Repeat(currentGenNumber + 1, 511);
        // Wraps the table value into 0..max-1. For example, 250 with max 100 gives 50.
        return (int)Mathf.Repeat(NetworkedGameManagerScript._instance.RandomGenNumbers[currentGenNumber], max);
    }

    IEnumerator RoomGeneration()
    {
        yield return null;
        int n = 0;
        Debug.Log("start random generation coroutine");
        // spawnPoints grows inside this loop as accepted rooms add their MapGen children. The loop
        // therefore also visits new exits and ends only when every exit has been filled or sealed.
        while (n < spawnPoints.Count)
        {
            if (TotalRooms < MaxRooms)
            {
                // These draws are part of the shared sequence. Inserting, removing or reordering
                // any GetGenInt call shifts every later choice.
                int GenBundle = GetGenInt(100);
                int GenRoom = GetGenInt(possibleRooms.Length);
                // Mirroring happens on odd values, 50 of 100. Lights turn on for values equal to 1
                // mod 8 (1, 9, … 97), 13 of 100. The game modifiers below then force lights off or
                // on.
                bool GenMirror = GetGenInt(100) % 2 == 1;
                bool GenLights = GetGenInt(100) % 8 == 1;
                if (NetworkedGameManagerScript._instance.gamemod == NetworkedGameManagerScript.GameModificator.LightsOut)
                {
                    GenLights = false;
                }

                if (NetworkedGameManagerScript._instance.gamemod == NetworkedGameManagerScript.GameModificator.LightenUp)
                {
                    GenLights = true;
                }

                var genRoom = GenerateRoom(spawnPoints[n].position, spawnPoints[n].rotation.eulerAngles.y, GenBundle, GenRoom, false, GenMirror, GenLights);
                breakFor = true;
                // The body runs once. Transforms are pushed into physics and two fixed steps pass
                // before the overlap test, so the new room's collider is in place when it is
                // queried.
                for(int i = 0; i < 1; i++)
                {
                    Physics.SyncTransforms();
                    yield return new WaitForFixedUpdate();
                    yield return new WaitForFixedUpdate();
                    breakFor = CheckRoom(genRoom);
                }

                // The room was rejected, so the exit is sealed with an end piece and the
                // overlapping room is destroyed.
                if (breakFor)
                {
                    Debug.Log("ROOM WAS DELETED");
                    GenerateBrickEnd(spawnPoints[n]);
                    Destroy(genRoom);
                }
                else
                {
                    genRoom.GetComponent<RandomRoomScript>()?.PlaceRandomProps();
                    genRoom.GetComponent<RandomRoomScript>().ChangeBundle(GenBundle);
                    // Accepted rooms are rebuilt on clients from the same parameters. The server's
                    // own copy is skipped inside RpcSpawnRoom.
                    RpcSpawnRoom(genRoom.transform.position, genRoom.transform.rotation.eulerAngles.y, GenBundle, GenRoom, false, GenMirror, GenLights);
                    TotalRooms++;
                    breakFor = false;
                    // Of the values 0..99, 34 are divisible by 3, so about a third of accepted
                    // rooms get a door at their entry point.
                    if (GetGenInt(100) % 3 == 0)
                    {
                        GenerateDoor(spawnPoints[n]);
                    }
                    
                    // New exits are appended to the lists, so later passes of both loops reach
                    // them.
                    foreach (Transform point in genRoom.GetComponentsInChildren<Transform>())
                    {
                        if (point.gameObject.tag == "MapGen")
                        {
                            spawnPoints.Add(point);
                        }
                        if(point.gameObject.tag == "MapGenOffice")
                        {
                            officePoints.Add(point);
                        }
                    }
                }
            }
            else
            {
                // Once the budget is used up, each remaining exit is sealed instead of grown.
                GenerateBrickEnd(spawnPoints[n]);
            }
            n++;
        }
        n = 0;
        // Offices are placed only after the corridor pass, at points collected from accepted
        // rooms. This loop adds no new points.
        while (n < officePoints.Count)
        {
            int GenRoom = GetGenInt(100);
            int GenBundle = GetGenInt(possibleOffices.Length);
            bool GenLights = GetGenInt(100) % 2 == 1;
            bool GenMirror = GetGenInt(100) % 8 == 1;
            if (NetworkedGameManagerScript._instance.gamemod == NetworkedGameManagerScript.GameModificator.LightsOut)
            {
                GenMirror = false;
            }

            if (NetworkedGameManagerScript._instance.gamemod == NetworkedGameManagerScript.GameModificator.LightenUp)
            {
                GenMirror = true;
            }

            // By parameter position, GenBundle selects the office prefab and GenRoom its bundle.
            // GenLights fills the mirrored slot and GenMirror the lights slot, so LightsOut and
            // LightenUp act on office lights.
            var genRoom = GenerateRoom(officePoints[n].position, officePoints[n].rotation.eulerAngles.y, GenRoom, GenBundle, true, GenLights, GenMirror);
            breakFor = true;
            for (int i = 0; i < 1; i++)
            {
                Physics.SyncTransforms();
                yield return new WaitForFixedUpdate();
                yield return new WaitForFixedUpdate();
                breakFor = CheckRoom(genRoom);
            }
            if (breakFor)
            {
                Debug.Log("ROOM WAS DELETED");
                GenerateBrickEnd(officePoints[n]);
                Destroy(genRoom);
            }
            else
            {
                genRoom.GetComponent<RandomRoomScript>().PlaceRandomProps();
                genRoom.GetComponent<RandomRoomScript>().ChangeBundle(GenRoom);
                RpcSpawnRoom(genRoom.transform.position, genRoom.transform.rotation.eulerAngles.y, GenRoom, GenBundle, true, GenLights, GenMirror);
                // Every accepted office also gets a chance of items and always gets a door.
                GenerateRandomItem(genRoom.transform);
                breakFor = false;
                GenerateDoor(officePoints[n]);
            }
            n++;
        }
        Debug.Log("end random generation coroutine");
        // When another generator is active, it becomes inst and starts its own pass. NavMesh
        // baking and spawning wait for the last generator in the chain.
        if (nextGenerationObj != null && nextGenerationObj.activeInHierarchy)
        {
            inst = nextGenerationObj.GetComponent<RandomRoomGenerationScript>();
            nextGenerationObj.GetComponent<RandomRoomGenerationScript>().StartRandomGeneration();
        }
        else if(NetworkedGameManagerScript._instance.isServer)
        {
            navSurface = gameObject.AddComponent<NavMeshSurface>();
            navSurface.useGeometry = UnityEngine.AI.NavMeshCollectGeometry.PhysicsColliders;
            // Layers 2, 9–12, 14 and 15 are left out of the bake. Every other physics collider
            // counts.
            int mask = ~(1 << 2 | 1 << 9 | 1 << 10 | 1 << 11 | 1 << 12 | 1 << 14 | 1 << 15);
            navSurface.layerMask = mask;
            Physics.SyncTransforms();
            yield return new WaitForFixedUpdate();
            yield return new WaitForFixedUpdate();
            navSurface.BuildNavMesh();

            GameObject[] randSpawns = GameObject.FindGameObjectsWithTag("InGameSpawn");

            if(NetworkedGameManagerScript._instance.currentGameMode == NetworkedGameManagerScript.GameMode.DocumentFetch || NetworkedGameManagerScript._instance.currentGameMode == NetworkedGameManagerScript.GameMode.DocumentFetchPlus) //docs spawn
            {
                int docsAmount;
                // A value of -5 selects a random count from 1 to 64, because Random.Range's
                // integer upper bound is exclusive.
                if(NetworkedGameManagerScript._instance.DocsAmount == -5)
                {
                    docsAmount = Random.Range(1, 65);
                }
                else
                {
                    docsAmount = NetworkedGameManagerScript._instance.DocsAmount;
                }
                for (int i =0; i < docsAmount; i++)
                {
                    // Uses UnityEngine.Random, not the shared table. Documents reach clients
                    // through NetworkServer.Spawn.
                    Transform randSpawn = randSpawns[Random.Range(0, randSpawns.Length)].transform;
                    GameObject newDoc = Instantiate(docObject);
                    NetworkServer.Spawn(newDoc);
                    // Placed one unit behind the marker's forward direction, then pushed along a
                    // random direction.
                    newDoc.transform.position = randSpawn.position - randSpawn.forward;
                    newDoc.transform.rotation = Random.rotation;
                    newDoc.GetComponent<Rigidbody>().AddForce(newDoc.transform.forward * 100f, ForceMode.Impulse);
                }
            }

            if (NetworkedGameManagerScript._instance.currentGameMode == NetworkedGameManagerScript.GameMode.DemoSquad)
            {
                Transform randSpawn = randSpawns[Random.Range(0, randSpawns.Length)].transform;
                DS_placeBomb(randSpawn.position);
            }
            else
            {
                // One draw of 8 to 15 corpses.
                for (int i = 0, corpses = Random.Range(8, 16); i < corpses; i++)
                {
                    Transform randSpawn = randSpawns[Random.Range(0, randSpawns.Length)].transform;
                    // Corpses are not network objects. Each client builds its own at the spot
                    // found by its raycast.
                    RpcCreateCorpse(randSpawn.position);
                }
            }
            NetworkedGameManagerScript._instance.MapGenerationCompleted();
        }
    }

    [ClientRpc]
    void RpcCreateCorpse(Vector3 pos)
    {
        CreateCorpse(pos);
    }

    void CreateCorpse(Vector3 pos)
    {
        RaycastHit hit;
        // Casts straight down to find the floor. The corpse sits 0.758 above the hit point, and
        // its yaw uses each client's own Random, so it can differ between clients.
        Physics.Raycast(pos, Vector3.down, out hit);
        Instantiate(Resources.Load("RandGen_roomCorpse"), hit.point + Vector3.up * 0.758f, Quaternion.Euler(0f,Random.Range(0,360), 0f));
    }

    void DS_placeBomb(Vector3 pos)
    {
        RaycastHit hit;
        Physics.Raycast(pos, Vector3.down, out hit);
        // The bomb is placed on the floor below the marker and spawned on the network.
        var dsbomb = Instantiate(Resources.Load("DemoSquadBomb"), hit.point, Quaternion.identity) as GameObject;
        NetworkServer.Spawn(dsbomb);
        dsbomb.transform.position = hit.point;
    }

    /// <summary>
    /// Used both by the server build and by the client replay, so equal arguments give equal rooms.
    /// The office flag decides whether room indexes possibleRooms or possibleOffices.
    /// </summary>
    GameObject GenerateRoom(Vector3 pos, float yrot, int bundle, int room, bool office, bool mirrored, bool lights)
    {
        GameObject genRoom;
        if (!office)
        {
            genRoom = Instantiate(possibleRooms[room]);
        }
        else {
            genRoom = Instantiate(possibleOffices[room]);
        }
        genRoom.transform.position = pos;
        genRoom.transform.rotation = Quaternion.Euler(0f, yrot, 0f);
        if (mirrored)
        {
            // The negative x scale mirrors the room while keeping the 1.027 size on all axes.
            genRoom.transform.localScale = new Vector3(-1.027f,1.027f,1.027f);
        }
        genRoom.GetComponent<RandomRoomScript>().ChangeBundle(bundle);
        genRoom.GetComponent<RandomRoomScript>().SwitchLights(lights);
        return genRoom;
    }

    [ClientRpc]
    void RpcSpawnRoom(Vector3 pos, float yrot, int bundle, int room, bool office, bool mirrored, bool lights)
    {
        // The host already holds this room from the coroutine.
        if (!isServer)
        {
            GenerateRoom(pos, yrot, bundle, room, office, mirrored, lights);
        }
    }

    void GenerateBrickEnd(Transform point)
    {
        // This draw also advances the shared cursor, so sealing an exit shifts later choices.
        RpcCreateBrickEnd(point.position, point.rotation.eulerAngles.y, GetGenInt(possibleEnds.Length));
    }

    [ClientRpc]
    void RpcCreateBrickEnd(Vector3 pos, float yrot, int end)
    {
        // The end prefab is drawn where the generation loop runs and sent along, so every client
        // places the same one whatever its own cursor holds.
        GameObject genRoom = Instantiate(possibleEnds[end]);
        genRoom.transform.position = pos;
        genRoom.transform.rotation = Quaternion.Euler(0f, yrot, 0f);
    }
    
    void GenerateDoor(Transform point)
    {
        // Doors are network objects, so only the server creates them.
        if (NetworkedGameManagerScript._instance.isServer)
        {
            var doorObj = Instantiate(Resources.Load("Door")) as GameObject;
            NetworkServer.Spawn(doorObj);
            // Clearance is 0..5 and the passcode 0..9998. The name is two letters and two digits,
            // for example "aB37".
            doorObj.GetComponent<DoorScript>().NetworkClearanceLevel = Random.Range(0, 6);
            doorObj.GetComponent<DoorScript>().NetworkPasscode = Random.Range(0, 9999);
            string tex = "abcdefghijklmnopqrstuvwxyzABCDEFGHIJKLMNOPQRSTUVWXYZ";
            doorObj.GetComponent<DoorScript>().NetworkDoorName = string.Format("{0}{1}{2}{3}", tex[Random.Range(0, tex.Length)], tex[Random.Range(0, tex.Length)], Random.Range(0, 10), Random.Range(0, 10));
            doorObj.GetComponent<DoorScript>().NetSetTransform(point.position, point.rotation.eulerAngles.y);
            // Values 76..99, 24 of 100, together with a clearance of 3 or less make the door be
            // operated once after placement.
            if(Random.Range(0,100) > 75 && doorObj.GetComponent<DoorScript>().ClearanceLevel <= 3)
            {
                doorObj.GetComponent<DoorScript>().InteractWithDoor();
            }
        }
    }

    void GenerateRandomItem(Transform point)
    {
        if (!NetworkedGameManagerScript._instance.isServer)
        {
            return;
        }
        // A value of 0..35 spawns nothing, 36..85 spawns common items and 86..99 spawns rare ones.
        int rng = Random.Range(0, 100);
        if (rng > 35)
        {
            // The bound is drawn again on every check, so the count varies but always comes to
            // between 1 and 3 items.
            for (int i = 0; i < Random.Range(0, 3) + 1; i++)
            {
                GameObject gameObj;
                if (rng > 85)
                {
                    gameObj = Instantiate(randomRareObjects[Random.Range(0, randomRareObjects.Length)]);
                }
                else
                {
                    gameObj = Instantiate(randomObjects[Random.Range(0, randomObjects.Length)]);
                }
                NetworkServer.Spawn(gameObj);
                gameObj.transform.position = point.position - point.forward;
                gameObj.transform.rotation = Random.rotation;
                gameObj.GetComponent<Rigidbody>().AddForce(gameObj.transform.forward * 100f, ForceMode.Impulse);
            }
        }
    }

    public void ActivateLights()
    {
        // Enables every light held in the static list.
        foreach(Light l in lightstotal)
        {
            l.gameObject.SetActive(true);
        }
    }

    bool CheckRoom(GameObject room)
    {
        var roomCol = room.GetComponent<RandomRoomScript>().roomCollider;
        Bounds bound = roomCol.bounds;
        Vector3 boundsExtents = bound.size / 2;
        // Half-sizes shrink to 90%, so rooms that only touch along shared walls don't register.
        // For example, a size of 10×4×20 gives extents of 4.5×1.8×9.
        boundsExtents.x = Mathf.Abs(boundsExtents.x) * .90f;
        boundsExtents.y = Mathf.Abs(boundsExtents.y) * .90f;
        boundsExtents.z = Mathf.Abs(boundsExtents.z) * .90f;
        // The box is centred on the world bounds and turned only by the collider's z angle.
        Collider[] overlaps = Physics.OverlapBox(bound.center, boundsExtents, Quaternion.identity * Quaternion.Euler(0f, 0f, roomCol.transform.rotation.eulerAngles.z), layermask);
        if (overlaps.Length != 0)
        {
            foreach(Collider c in overlaps)
            {
                // The room's own collider is skipped. Any other hit rejects the room.
                if(c.gameObject.GetInstanceID() != roomCol.gameObject.GetInstanceID())
                {
                    Debug.Log("[RGS] Room intersection detected: removing new room");
                    return true;
                }
                else
                {
                    Debug.Log("[RGS] Room is intersecting with itself: skipped");
                }
            }
        }
        else
        {
            Debug.Log("[RGS] New room is not intersecting with any of the current rooms");
        }


        return false;
    }
}
