using System.Collections.Generic;
using Veltetec.Model;
using Xunit;

public class ConfigurationTests
{
    [Fact]
    public void WhatSaveWritesANewLoadReads()
    {
        var configuration = new Configuration();
        configuration.recentGames.AddRange(new[] { "frontier", "starfall" });
        configuration.gameConfigMap["starfall"] = new Dictionary<string, string> { ["ExecutablePath"] = @"C:\Games\starfall.exe" };

        Configuration.Save(configuration);
        var loaded = Configuration.Load();

        // Equal compares the sequences element by element, so the order is checked too.
        Assert.Equal(new[] { "frontier", "starfall" }, loaded.recentGames);
        Assert.Equal(@"C:\Games\starfall.exe", loaded.gameConfigMap["starfall"]["ExecutablePath"]);
    }
}
