// Stand-in for MonoMod's HookGen endpoint manager: real detours, handed on to Lib.Harmony. A hook takes
// orig, then self; only void instance methods without parameters are hooked here.
using System;
using System.Collections.Generic;
using System.Reflection;
using HarmonyLib;

namespace MonoMod.RuntimeDetour.HookGen {
    public static class HookEndpointManager {
        private static readonly Harmony harmony = new Harmony("MonoMod.RuntimeDetour.HookGen");
        private static readonly Dictionary<MethodBase, List<Delegate>> hooks = new Dictionary<MethodBase, List<Delegate>>();

        [ThreadStatic]
        private static bool runOriginal;

        public static void Add(MethodBase method, Delegate hook) {
            if(!hooks.TryGetValue(method, out var list)) {
                hooks[method] = list = new List<Delegate>();
                harmony.Patch(method, new HarmonyMethod(typeof(HookEndpointManager), nameof(Prefix)));
            }
            list.Add(hook);
        }

        public static void Remove(MethodBase method, Delegate hook) {
            if(hooks.TryGetValue(method, out var list)) {
                list.Remove(hook);
            }
        }

        // Returns true to run the original body: when no hook is attached, or when an orig asked for it.
        private static bool Prefix(object __instance, MethodBase __originalMethod) {
            var list = hooks[__originalMethod];
            if(runOriginal || list.Count == 0) {
                runOriginal = false;
                return true;
            }
            Call(__originalMethod, list.ToArray(), list.Count - 1, __instance);
            return false;
        }

        // Runs hook i with an orig that runs hook i - 1, or the original body below the first hook.
        private static void Call(MethodBase method, Delegate[] list, int i, object self) {
            if(i < 0) {
                runOriginal = true;
                method.Invoke(self, null);
                return;
            }
            Action<object> next = target => Call(method, list, i - 1, target);
            var origType = list[i].GetType().GetMethod("Invoke").GetParameters()[0].ParameterType;
            list[i].DynamicInvoke(Delegate.CreateDelegate(origType, next.Target, next.Method), self);
        }
    }
}
