/*
 * Reads the log Host collected while the plugin loaded without the optional mods. It checks for
 * the success line, for no SLS patch and no error, and that each of the 22 classes marked
 * HarmonyPatch has patched its target under the id com.melteno.qolfixes.
 */
using System.Linq;
using HarmonyLib;
using PelriZo;
using Xunit;

public class LoadTests
{
    [Fact]
    public void LoadingThePluginPatchesEveryTargetAndLogsSuccessWithoutTheOptionalMods()
    {
        Assert.Contains("[Info   :MelteNo QoL Fixes] [MelteNoFixes] Successfully applied all stability and progression patches!", Host.Log);
        Assert.DoesNotContain("Patched SLS", Host.Log);
        Assert.DoesNotContain("Error", Host.Log);
        var patchClasses = typeof(MelteNoFixesPlugin).Assembly.GetTypes().Where(t => t.GetCustomAttributes(typeof(HarmonyPatch), false).Length > 0).ToList();
        Assert.Equal(22, patchClasses.Count);
        foreach (var patchClass in patchClasses)
        {
            HarmonyMethod target = HarmonyMethod.Merge(HarmonyMethodExtensions.GetFromType(patchClass));
            var original = AccessTools.Method(target.declaringType, target.methodName, target.argumentTypes);
            Assert.Contains("com.melteno.qolfixes", Harmony.GetPatchInfo(original).Owners);
        }
    }
}
