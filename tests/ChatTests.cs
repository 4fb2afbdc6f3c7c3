/*
 * Drives the chat through the GameTest fixture and checks the rich text that ends up in Game.Text.
 * Game.Say sends a line as the local player, avatar 0, who is shown as Alice. Game.From sends a
 * line from another avatar chosen by index. The tests also check the message history and how
 * changes to Game.Config take effect.
 */
using System.Threading;
using ChatBox.NonPatch;
using Xunit;

namespace ChatBox.Tests;

public class ChatTests : GameTest
{
    [Fact]
    public void PlayerCodes_BecomeNames_AndPastTheLastPlayerAnEmptySlot()
    {
        // There are only three players, so @player6 becomes "Empty slot". The two leading spaces
        // and one trailing space come from the message format and appear in every rendered line.
        Game.Say("@player1 @player3 @player6");

        Assert.Contains("<color=white>  Alice Carol Empty slot </color>", Game.Text);
    }

    [Fact]
    public void SameMessageTwiceInARow_ShowsOnce()
    {
        // Only avatar 1's "again" is dropped, leaving three entries. The repeat check ignores the
        // sender, and the last "again" survives because "once more" came between.
        Game.Say("again");
        Game.From(1, "again");
        Game.Say("once more");
        Game.Say("again");

        Assert.Equal(3, NonPatches.Instance.ChatMessageHistory.Count);
    }

    [Fact]
    public void MessageLimit_KeepsThatManyLines_NeverFewerThanFour()
    {
        Game.Config.messageLimit.Value = 1;
        for (int i = 0; i < 6; i++)
            Game.Say("line " + i);
        Assert.Equal(4, NonPatches.Instance.ChatMessageHistory.Count);
        Assert.StartsWith("\n<color=#ff5454> Alice </color>: <color=white>  line 2 </color>", Game.Text);

        // The new limit of 5 applies to later lines, so the history grows from 4 to 5.
        Game.Config.messageLimit.Value = 5;
        for (int i = 6; i < 9; i++)
            Game.Say("line " + i);
        Assert.Equal(5, NonPatches.Instance.ChatMessageHistory.Count);
    }

    [Fact]
    public void ChatBox_ShowsAtBeforeFadeVisibility_ThenFadesAfterFadeDelay()
    {
        // Alpha is startAlpha right after a line and lateTargetAlpha after the delay. The
        // one-second sleep leaves room beyond the 0.4 s delay.
        Game.Config.fadeDelay.Value = 0.4f;
        Game.Config.startAlpha.Value = 0.9f;
        Game.Config.lateTargetAlpha.Value = 0.05f;

        Game.Say("fade");
        Assert.Equal(0.9f, Host.ChatText.color.a);
        Thread.Sleep(1000);
        Assert.Equal(0.05f, Host.ChatText.color.a);
    }

    [Fact]
    public void Proximity_HidesFarSenders_UnlessInTheLobby_OrReportsThem()
    {
        Game.Config.proximityChat.Value = true;
        // Avatar 1 is 30 units off along x and out of range. Avatar 2 is 10 units off along y and
        // in range.
        Game.Avatars[1].clientPosition = new UnityEngine.Vector3(30, 0, 0);
        Game.Avatars[2].clientPosition = new UnityEngine.Vector3(0, 10, 0);

        Game.From(1, "far away");
        Game.From(2, "close by");
        Assert.DoesNotContain("far away", Game.Text);
        Assert.Contains("Carol </color>: <color=white>  close by", Game.Text);

        // With outOfRangeMessage on, a far line still appears, but as a red "Unknown" with
        // "<decoding failed>" in place of its text.
        Game.Config.outOfRangeMessage.Value = true;
        Game.From(1, "still far");
        Assert.EndsWith("<color=#ff0000> Unknown </color>: <color=white>  <decoding failed> </color>", Game.Text);

        // In the lobby the proximity filter is off, so the same far avatar shows by name.
        SemiFunc.levelCurrent = "Lobby";
        Game.From(1, "from the lobby");
        Assert.Contains("Bob </color>: <color=white>  from the lobby", Game.Text);
    }

    [Fact]
    public void DeadSender_IsStruckThrough_UnlessOutOfRange_AndADeadLocalPlayerIsBlockedWhenSet()
    {
        Game.From(1, "boo", dead: true);
        Assert.Contains("<color=#00ff00><s> Bob </color></s>: <color=white>  boo </color>", Game.Text);
        Game.Config.proximityChat.Value = true;
        Game.Avatars[1].clientPosition = new UnityEngine.Vector3(30, 0, 0);
        Game.From(1, "far boo", dead: true);
        Assert.DoesNotContain("far boo", Game.Text);

        // This hits the dead-player block in the send prefix, so neither the RPC nor the game's
        // own send runs and lastChatMessage stays null.
        Game.Avatars[0].deadSet = true;
        Game.Config.deadPlayerTransmitBlock.Value = true;
        Game.Say("can anyone hear me");
        Assert.DoesNotContain("can anyone hear me", Game.Text);
        Assert.Null(Game.Avatars[0].lastChatMessage);
    }
}
