// Tries the plug-in as a player would: builds the forge from the command line, starts Plugin as the
// loader does, and upgrades the sword until it is gone or the attempts are used.
// Arguments: <quality> <maxQuality> <attempts> <materials>
using System;
using WiresForgeOfPotentialRework;

if (args.Length != 4)
{
    Console.WriteLine("usage: dotnet run --project example -- <quality> <maxQuality> <attempts> <materials>");
    return 1;
}

ForgeWorld world = new ForgeWorld(int.Parse(args[0]), int.Parse(args[1]), int.Parse(args[3]));
Plugin plugin = ForgeWorld.StartPlugin();
for (int attempt = 1; attempt <= int.Parse(args[2]) && world.Weapon != null; attempt++)
{
    Console.WriteLine("-- Attempt " + attempt + ". Panel: " + world.Panel().Replace("\n", "\n   "));
    world.Craft();
    Console.WriteLine(world.Weapon != null ? "Sword: quality " + world.Weapon.m_quality : "Sword: gone");
    Console.WriteLine("Left: iron " + world.Count(world.Iron) + ", upgrade stones " + world.Count(world.Stone));
    foreach (string effect in world.ClearSpawnedEffects())
    {
        Console.WriteLine("Failure effect: " + effect);
    }
}
UnityEngine.Object.Destroy(plugin);
return 0;
