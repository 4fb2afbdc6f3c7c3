/*
 * Checks the settings file the plugin writes at start, one plain chat line, and how
 * EnableConfiguration gates the other settings.
 */
using System.IO;
using System.Text.RegularExpressions;
using Xunit;

namespace ChatBox.Tests;

public class PluginTests : GameTest
{
    [Fact]
    public void Start_WritesTheTwelveSettings_AndDropsKeysThatNothingBinds()
    {
        var file = File.ReadAllText(Game.ConfigPath);
        // The regex counts lines that start with "Key = ". UnusedKey is gone even though
        // ConfigFile.Save writes orphaned keys back, so it is dropped from them before a save.
        Assert.Equal(12, Regex.Matches(file, @"^\w+ = ", RegexOptions.Multiline).Count);
        Assert.DoesNotContain("UnusedKey", file);
    }

    [Fact]
    public void LineSent_ShowsWithTheSendersColourAndName()
    {
        Game.Say("hello");

        Assert.Equal("\n<color=#ff5454> Alice </color>: <color=white>  hello </color>", Game.Text);
        Assert.Equal("hello", Game.Avatars[0].lastChatMessage);
    }

    [Fact]
    public void Settings_GatedReadDefaultsUntilEnabled_AndWritesReachTheFile()
    {
        Game.Config.messageLimit.Value = 7;
        Assert.Contains("MessageLimit = 7", File.ReadAllText(Game.ConfigPath));

        // While the switch is off, messageLimit reads its default of 4 though 7 is stored. Turning
        // the switch back on restores 7.
        Game.Config.EnableConfiguration.Value = false;
        Assert.Equal(4, Game.Config.messageLimit.Value);
        Assert.False(Game.Config.EnableConfiguration.Value);

        Game.Config.EnableConfiguration.Value = true;
        Assert.Equal(7, Game.Config.messageLimit.Value);
    }
}
