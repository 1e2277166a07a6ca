/*
 * BepInEx entry point that applies every Harmony patch in this assembly on load and removes them
 * on destroy.
 */
using BepInEx;
using HarmonyLib;

namespace WiresForgeOfPotentialRework
{
    [BepInPlugin(Guid, Name, Version)]
    [BepInProcess("valheim.exe")]
    public sealed class Plugin : BaseUnityPlugin
    {
        public const string Guid = "wire.valheim.forgeofpotentialrework";
        public const string Name = "Wire's Forge of Potential Rework";
        public const string Version = "1.0.0";

        private Harmony _harmony;

        private void Awake()
        {
            _harmony = new Harmony(Guid);
            _harmony.PatchAll();
            Logger.LogInfo(Name + " " + Version + " loaded.");
        }

        /// <summary>
        /// Clears the shared forge context, then removes only the patches registered under this
        /// Guid.
        /// </summary>
        private void OnDestroy()
        {
            ForgeContext.Clear();
            if (_harmony != null)
            {
                _harmony.UnpatchSelf();
            }
        }
    }
}
