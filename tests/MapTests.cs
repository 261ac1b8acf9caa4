/*
 * Tests random room generation. Layouts are fingerprinted as strings so that runs from the same
 * Random seed can be compared. Generate reruns the manager's scene setup with a chosen modificator
 * and waits until a local game player exists. The tests then check rooms, lights, wall textures,
 * doors, the nav mesh, and the documents, corpses or charge each game mode places.
 */
using System.Linq;
using System.Text.RegularExpressions;
using UnityEngine;
using UnityEngine.AI;
using Xunit;

public class MapTests
{
    /// <summary>
    /// Each room becomes its name, position, y rotation in whole degrees and x scale, so two runs
    /// compare as string arrays element by element.
    /// </summary>
    static string[] Layout() => Object.FindObjectsOfType<RandomRoomScript>()
        .Select(r => r.name + r.transform.position + r.transform.rotation.eulerAngles.y.ToString("F0") + r.transform.localScale.x).ToArray();

    static void Generate(NetworkedGameManagerScript.GameModificator mod = NetworkedGameManagerScript.GameModificator.Nothing)
    {
        World.Manager.Networkgamemod = mod;
        World.Manager.OnGameSceneLoaded();
        World.Until(() => World.Manager.localGamePlayer != null);
    }

    [Fact]
    public void TheSameSeedGivesTheSameLayoutOverEveryFloor()
    {
        Random.InitState(11);
        World.Play();
        string[] first = Layout();
        // Rooms at heights 20 and 40 show that the upper floors were built.
        Assert.Contains(first, r => r.Contains("(0.0, 20.0,"));
        Assert.Contains(first, r => r.Contains("(0.0, 40.0,"));
        Random.InitState(11);
        World.Play();
        Assert.Equal(first, Layout());
        Assert.Contains(Object.FindObjectsOfType<Transform>(), t => t.name.StartsWith("BrickEnd"));
    }

    [Fact]
    public void AnOverlappingRoomIsRemovedAndItsPointBricked()
    {
        World.Host();
        // The trigger box spans -2 to 2 in x and y and 18 to 22 in z on layer 8. Every first-floor
        // room must then be gone, with the opening bricked 4 units short of the box's centre.
        var blocker = new GameObject("Blocker") { layer = 8 };
        blocker.transform.position = new Vector3(0f, 0f, 20f);
        var box = blocker.AddComponent<BoxCollider>();
        box.size = new Vector3(4f, 4f, 4f);
        box.isTrigger = true;
        Generate();
        Assert.DoesNotContain(Object.FindObjectsOfType<RandomRoomScript>(), r => r.transform.position.y < 10f);
        Assert.Contains(Object.FindObjectsOfType<Transform>(), t => t.name.StartsWith("BrickEnd") && t.position == new Vector3(0f, 0f, 16f));
    }

    [Fact]
    public void RoomsGetWallMaterialsLightsByModificatorDoorsAndANavMeshOnTheLastFloor()
    {
        World.Host();
        Generate(NetworkedGameManagerScript.GameModificator.LightsOut);
        // LightsOut leaves no light inside any room, while LightenUp below gives every room at
        // least one.
        Assert.DoesNotContain(Object.FindObjectsOfType<Light>(), l => l.GetComponentInParent<RandomRoomScript>() != null);
        foreach (RandomRoomScript room in Object.FindObjectsOfType<RandomRoomScript>())
        {
            // The materials getter hands back copies, so textures rather than materials are
            // compared with the generator's list.
            Texture wall = room.GetComponentInChildren<MeshRenderer>().materials[0].mainTexture;
            Assert.Contains(wall, RandomRoomGenerationScript.inst.wallMats.Select(m => m.mainTexture));
            Assert.Single(World.Field<GameObject[]>(room, "bundles"), b => b.activeSelf);
        }
        DoorScript[] doors = Object.FindObjectsOfType<DoorScript>();
        Assert.NotEmpty(doors);
        // Door names are two letters followed by two digits, as in ab12.
        Assert.All(doors, d => Assert.Matches(new Regex("^[a-zA-Z]{2}[0-9]{2}$"), d.DoorName));
        Assert.All(doors.Where(d => d.isOpened), d => Assert.InRange(d.ClearanceLevel, 0, 3));
        // Only the third floor's generator carries a NavMeshSurface, and its bake must have
        // gathered colliders.
        Assert.NotEmpty(GameObject.Find("Floor3Generator").GetComponent<NavMeshSurface>().bakedSources);
        Assert.Null(GameObject.Find("Floor1Generator").GetComponent<NavMeshSurface>());

        World.Host();
        Generate(NetworkedGameManagerScript.GameModificator.LightenUp);
        Assert.All(Object.FindObjectsOfType<RandomRoomScript>(), r => Assert.NotEmpty(r.GetComponentsInChildren<Light>()));
    }

    [Fact]
    public void DocumentModesSpawnTheirDocumentsAndOtherModesTheChargeOrCorpses()
    {
        World.Host();
        World.Manager.DocsAmount = 6;
        Generate();
        // A DocsAmount of 6 places exactly six documents and 8 to 15 corpses; -5 in
        // DocumentFetchPlus still yields 1 to 64 documents, matching DocumentsAmount.
        Assert.Equal(6, Object.FindObjectsOfType<InteractScriptNet>().Count(i => i.task == InteractScriptNet.InteractTask.DocumentPickup));
        Assert.InRange(Object.FindObjectsOfType<Transform>().Count(t => t.name == "RandGen_roomCorpse(Clone)"), 8, 15);

        World.Host();
        World.Manager.DocsAmount = -5;
        World.Manager.currentGameMode = NetworkedGameManagerScript.GameMode.DocumentFetchPlus;
        Generate();
        int docs = Object.FindObjectsOfType<InteractScriptNet>().Count(i => i.task == InteractScriptNet.InteractTask.DocumentPickup);
        Assert.InRange(docs, 1, 64);
        Assert.Equal(docs, World.Manager.DocumentsAmount);

        World.Host();
        World.Manager.currentGameMode = NetworkedGameManagerScript.GameMode.DemoSquad;
        World.Manager.DocsAmount = 6;
        Generate();
        // DemoSquad places one interactable, the bomb, and no corpses; starting it hides the
        // special objects and sets the only end-door entry to true.
        Assert.Single(Object.FindObjectsOfType<InteractScriptNet>());
        InteractScriptNet charge = World.First<InteractScriptNet>();
        Assert.Equal(InteractScriptNet.InteractTask.DemoSquadBomb, charge.task);
        Assert.DoesNotContain(Object.FindObjectsOfType<Transform>(), t => t.name == "RandGen_roomCorpse(Clone)");
        charge.StartInteraction();
        Assert.All(World.Field<GameObject[]>(charge, "specObjs"), o => Assert.False(o.activeSelf));
        Assert.True(EndDoorScript.endDoorDict.Values.Single());
    }
}
