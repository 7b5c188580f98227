/*
 * Builds a mod-init hook that runs the game's own init first and then calls the resource loader
 * once per process, logging any exception instead of letting it escape.
 */
using System;
using BepInEx;

internal static class Extras
{
    private static bool _initialized;

    public static On.RainWorld.hook_OnModsInit WrapInit(Action<RainWorld> loadResources)
    { 
        return new On.RainWorld.hook_OnModsInit((orig, self) =>
        {
            orig.Invoke(self);

            try
            {
                if (!_initialized)
                {
                    _initialized = true;
                    loadResources(self);
                }
            }
            catch (Exception e)
            {
                UnityEngine. Debug.LogException(e);
            }
        });
    }
}
