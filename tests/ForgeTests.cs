using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using HarmonyLib;
using UnityEngine;
using WiresForgeOfPotentialRework;
using Xunit;

// The plug-in, its patches and the game's forge are process-wide, as they are in the game.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

public sealed class PluginLoadTests
{
    [Fact]
    public void StartingLogsAndPatchesTheGameAndDestroyingUnpatchesIt()
    {
        // AddItem is named by its full ten-parameter list because Inventory has a second,
        // six-parameter overload that is not among the targets.
        MethodBase[] targets =
        {
            AccessTools.Method(typeof(InventoryGui), "DoCrafting"),
            AccessTools.Method(typeof(InventoryGui), "UpdateRecipe"),
            AccessTools.Method(typeof(Inventory), "AddItem", new[]
            {
                typeof(string), typeof(int), typeof(int), typeof(int), typeof(long), typeof(string),
                typeof(Vector2i), typeof(bool), typeof(bool), typeof(bool)
            }),
            AccessTools.Method(typeof(Player), "Message")
        };
        Plugin plugin = null;

        string[] log = ForgeTests.Printed(() => plugin = ForgeWorld.StartPlugin());

        Assert.Equal(new[] { "[Info] Wire's Forge of Potential Rework 1.0.0 loaded." }, log);
        Assert.All(targets, target => Assert.Contains(Plugin.Guid, Harmony.GetPatchInfo(target).Owners));
        UnityEngine.Object.Destroy(plugin);
        Assert.All(targets, target => Assert.DoesNotContain(Plugin.Guid, Harmony.GetPatchInfo(target).Owners));
    }
}

public sealed class ForgeTests : IDisposable
{
    /// <summary>
    /// The one failure effect a failed forge craft should leave: a copy of the fail prefab standing
    /// at the player's position, the origin, not the forge's (3, 0, 0), and holding no IProjectile
    /// part although the prefab carries a Projectile.
    /// </summary>
    private static readonly string[] SafeFailureEffect =
    {
        "vfx_upgrade_fail(Clone) at the player, live projectile parts: 0"
    };

    private readonly Plugin _plugin;

    public ForgeTests()
    {
        // xUnit builds a new instance per test and parallel runs are off, so each test restarts
        // the static random sequence from seed 7 and gets repeatable rolls.
        UnityEngine.Random.InitState(7);
        _plugin = ForgeWorld.StartPlugin();
    }

    public void Dispose()
    {
        // Destroying the plug-in here keeps its patches from carrying into the next test.
        UnityEngine.Object.Destroy(_plugin);
    }

    /// <summary>
    /// With maxQuality 4, quality 4 is the first refinement, quality 10 shows Potential +6 at 70%
    /// and quality 12 shows Potential +8 with a chance of the item being destroyed.
    /// </summary>
    [Theory]
    [InlineData(4, "First refinement</b></color>  |  Success <color=yellow>90%</color>  |  Failure 10%\n" +
        "Fail: No effect + 35% materials back")]
    [InlineData(10, "Potential +6</b></color>  |  Success <color=yellow>70%</color>  |  Failure 30%\n" +
        "Fail: Lose 1 Potential + 15% materials back")]
    [InlineData(12, "Potential +8</b></color>  |  Success <color=yellow>65%</color>  |  Failure 35%\n" +
        "On failure: 50% lose 1 Potential + 15% materials back  |  50% item destroyed")]
    public void PanelShowsTheOddsOfEachTier(int quality, string odds)
    {
        Assert.Equal("<color=orange><b>" + odds + "  |  Jackpot: 20% of successes",
            new ForgeWorld(quality, 4, 100).Panel());
    }

    [Fact]
    public void SuccessGainsOneLevelAndJackpotTwoToFive()
    {
        // Iron 95: upgrading to quality 5 costs GetAmount(5), 1 per level times 5, and a success
        // gives none of it back.
        var success = FirstOutcome(4, world => world.Weapon.m_quality == 5);
        Assert.Equal(new[] { "Sword was upgraded to quality 5." }, success.Messages);
        Assert.Equal(95, success.World.Count(success.World.Iron));
        Assert.Empty(success.Effects);

        var jackpot = FirstOutcome(4, world => world.Weapon.m_quality > 5);
        // A jackpot is any result above quality 5; the gain counts from the starting quality 4.
        int gain = jackpot.World.Weapon.m_quality - 4;
        Assert.InRange(gain, 2, 5);
        Assert.Equal(new[] { "JACKPOT! Sword gained +" + gain + " quality (Q" + (4 + gain) + ")." }, jackpot.Messages);
    }

    [Fact]
    public void NoEffectFailureUpToPotential5KeepsTheLevelAndReturns35Percent()
    {
        var failure = FirstOutcome(9, world => world.Weapon.m_quality == 9);
        Assert.Equal(new[] { "Refinement had no effect on Sword (Q9)." }, failure.Messages);
        // The attempt at quality 10 costs 10 of each; ceil(3.5) iron comes back, no stone.
        Assert.Equal(94, failure.World.Count(failure.World.Iron));
        Assert.Equal(90, failure.World.Count(failure.World.Stone));
        Assert.Equal(SafeFailureEffect, failure.Effects);
    }

    [Fact]
    public void LossAtPotential6Or7DropsOneLevelAndReturns15Percent()
    {
        var loss = FirstOutcome(10, world => world.Weapon.m_quality == 9);
        Assert.Equal(new[] { "Sword lost 1 Potential level (Q9)." }, loss.Messages);
        // The attempt at quality 11 costs 11; ceil(1.65) iron comes back.
        Assert.Equal(91, loss.World.Count(loss.World.Iron));
        Assert.Equal(SafeFailureEffect, loss.Effects);
    }

    [Fact]
    public void BreakFromPotential8DestroysTheItemWithTheGamesMessageAndNothingBack()
    {
        var broken = FirstOutcome(12, world => world.Weapon == null);
        Assert.Equal(new[] { "The upgrade failed: Sword (quality 12) broke." }, broken.Messages);
        // The attempt at quality 13 costs 13, and none of it comes back.
        Assert.Equal(87, broken.World.Count(broken.World.Iron));
        Assert.Equal(SafeFailureEffect, broken.Effects);
    }

    [Fact]
    public void WinChanceAndBreakRiskFollowPotential()
    {
        // The win chance falls with Potential and stays at 0.65 from 7 on, as 7 and 30 show; the
        // comparisons use 4 decimal places.
        Assert.Equal(0.90f, ForgeRules.GetWinChance(0), 4);
        Assert.Equal(0.75f, ForgeRules.GetWinChance(5), 4);
        Assert.Equal(0.65f, ForgeRules.GetWinChance(7), 4);
        Assert.Equal(0.65f, ForgeRules.GetWinChance(30), 4);
        Assert.False(ForgeRules.BreakRiskActive(7));
        Assert.True(ForgeRules.BreakRiskActive(8));
    }

    [Fact]
    public void CraftsWithoutAForgeRollAreLeftToTheGame()
    {
        // With no materials the craft stops before removing anything, so the same sword object
        // stays at quality 9 and no message is printed.
        ForgeWorld unpaid = new ForgeWorld(9, 4, 0);
        ItemDrop.ItemData sword = unpaid.Weapon;
        var nothing = Craft(unpaid);
        Assert.Same(sword, nothing.World.Weapon);
        Assert.Equal(9, sword.m_quality);
        Assert.Empty(nothing.Messages);

        ForgeWorld workbench = new ForgeWorld(9, 4, 100);
        // A station that is not an upgrader gets the game's plain panel text and a plain craft,
        // even past maxQuality 4.
        workbench.Forge.m_upgrader = false;
        Assert.Equal("Upgrade Sword to quality 10", workbench.Panel());
        var plain = Craft(workbench);
        Assert.Equal(10, plain.World.Weapon.m_quality);
        Assert.Empty(plain.Messages);
        Assert.Empty(plain.Effects);
    }

    [Fact]
    public void WhenDoCraftingThrowsTheChancesAndFailEffectsAreRestored()
    {
        for (int attempt = 0; attempt < 12; attempt++)
        {
            // Each new ForgeWorld puts a Sword prefab back into the static table, so only this
            // round's craft lacks it.
            ForgeWorld world = new ForgeWorld(9, 4, 100);
            // The game cannot make the upgraded sword once its prefab is unknown.
            Inventory.m_itemPrefabs.Remove("Sword");
            Craft(world, throws: true);
        }
    }

    internal static string[] Printed(Action action)
    {
        TextWriter console = Console.Out;
        StringWriter output = new StringWriter();
        Console.SetOut(output);
        try
        {
            action();
        }
        finally
        {
            Console.SetOut(console);
        }
        // Empty entries are dropped, so a trailing newline or no output at all gives no blank
        // lines.
        return output.ToString().Split(Environment.NewLine, StringSplitOptions.RemoveEmptyEntries);
    }

    // Crafts fresh swords until one comes out as wanted.
    private static (ForgeWorld World, string[] Messages, string[] Effects) FirstOutcome(
        int quality, Func<ForgeWorld, bool> wanted)
    {
        for (int attempt = 0; attempt < 100; attempt++)
        {
            var result = Craft(new ForgeWorld(quality, 4, 100));
            if (wanted(result.World))
            {
                return result;
            }
        }
        throw new InvalidOperationException("no such outcome in 100 attempts");
    }

    // One press of craft; after it the upgrade stone's chances and the forge's fail effects are
    // what they were before it.
    private static (ForgeWorld World, string[] Messages, string[] Effects) Craft(ForgeWorld world, bool throws = false)
    {
        ItemDrop.ItemData.SharedData stone = world.Stone.m_itemData.m_shared;
        // The values are copied before the press so the checks after it hold whether the press
        // changed and restored them or left them alone.
        float upgradeChance = stone.m_upgradeChance;
        float breakChance = stone.m_breakChance;
        EffectList failEffects = world.Forge.m_craftItemDoneFailEffects;
        Exception error = null;

        // Record.Exception catches what Craft throws, so Printed restores the console and the
        // checks below still run.
        string[] messages = Printed(() => error = Record.Exception(world.Craft));

        if (throws)
        {
            Assert.IsType<KeyNotFoundException>(error);
        }
        else
        {
            Assert.Null(error);
        }
        Assert.Equal(upgradeChance, stone.m_upgradeChance);
        Assert.Equal(breakChance, stone.m_breakChance);
        // Same, not Equal: the forge must keep the very EffectList object, not an equal
        // replacement.
        Assert.Same(failEffects, world.Forge.m_craftItemDoneFailEffects);
        return (world, messages, world.ClearSpawnedEffects());
    }
}
