/*
 * Runs in-process World games that check the document-round rules: collecting a document counts
 * once and removes it, collecting every document opens each exit, a human at an open exit escapes
 * to the win screen, the escape sequence is sent once, and HurtPlayer damages both players and
 * bots.
 */
using System.Linq;
using Mirror;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

public class RoundTests
{
    /// <summary>
    /// Returns the document pickups that are still in the scene, so its length drops as documents
    /// are taken.
    /// </summary>
    static InteractScriptNet[] Documents() => Object.FindObjectsOfType<InteractScriptNet>().Where(i => i.task == InteractScriptNet.InteractTask.DocumentPickup).ToArray();

    [Fact]
    public void DocumentsCountOnceOpenTheExitsAndAHumanAtAnOpenExitEscapesToTheWinScreen()
    {
        PlayerHumanScript player = World.Play(m => m.DocsAmount = 3);
        InteractScriptNet[] docs = Documents();
        LobbyPlayerScript lobby = World.First<LobbyPlayerScript>();
        // The command and a direct StartInteraction on the same document must count it once and
        // leave two of the three.
        player.CmdUseInteractScript(docs[0].netId);
        docs[0].StartInteraction();
        World.Step();
        Assert.Equal(1, World.Manager.DocumentsCollected);
        Assert.Contains("HQ: Folder secured. Keep searching. (1)", GUI.ScreenText);
        Assert.Equal(2, Documents().Length);

        // Going to the ending point before every document is in must not end the round, so the
        // player object still exists afterwards.
        player.UselessVoidToTeleportToEndingPoint();
        World.Step(10);
        Assert.True(player);
        foreach (InteractScriptNet doc in Documents()) player.CmdUseInteractScript(doc.netId);
        World.Step();
        Assert.Contains("HQ: That is everything we need.", GUI.ScreenText);
        Assert.All(EndDoorScript.endDoorDict.Values, Assert.True);

        // After all exits have opened, the player is moved away and then sent to the ending point
        // again, which must reach the win screen within 20 frames and mark the lobby player as
        // escaped.
        player.transform.position = Vector3.zero;
        World.Step(5);
        player.UselessVoidToTeleportToEndingPoint();
        World.Until(() => SceneManager.GetActiveScene().name == "WinScreen", 20);
        Assert.True(lobby.Escaped);
        Assert.False(World.Manager.GameHasStarted);
    }

    [Fact]
    public void TheEscapeSequenceIsSentOnceAndTheChargeIsDefusedOnce()
    {
        World.Host();
        World.Manager.DocumentsAmount = 2;
        World.Manager.AddDocument();
        // With two documents needed, the first one opens no exit and the second one opens the exit
        // keyed by its instance id.
        Assert.Empty(EndDoorScript.endDoorDict);
        var exit = World.First<EndDoorScript>();
        World.Manager.AddDocument();
        Assert.True(EndDoorScript.endDoorDict[exit.GetInstanceID()]);
        // After the dictionary is cleared, a third document and a defused charge must not fill it
        // again, so the sequence is sent only once.
        EndDoorScript.endDoorDict.Clear();
        World.Manager.AddDocument();
        World.Manager.DS_DefuseCharge();
        Assert.Empty(EndDoorScript.endDoorDict);
    }

    [Fact]
    public void HurtPlayerTakesHealthOffAPlayerOrABot()
    {
        PlayerHumanScript player = World.Play();
        BotScript bot = World.First<BotScript>();
        World.Manager.HurtPlayer(25f, bot.netId);
        World.Manager.HurtPlayer(10f, player.netId);
        // The bot starts at 100 health and the player at 100, so hits of 25 and 10 leave 75 and
        // 90.
        Assert.Equal(75f, bot.BotHealth);
        Assert.Equal(90f, player.PlayerHealth);
    }
}
