// Stand-in for MonoMod.RuntimeDetour, which the mod loader ships and no registry here serves: Hook and
// HookEndpointManager, a small working replacement that hands the detour itself on to Lib.Harmony.
// Only void instance methods are hooked.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Reflection;
using HarmonyLib;

namespace MonoMod.RuntimeDetour
{
    public class Hook
    {
        private readonly MethodBase from;
        private readonly Delegate to;
        private bool applied;

        // Applied at once, as MonoMod's is; Apply afterwards changes nothing.
        public Hook(MethodBase from, Delegate to)
        {
            this.from = from;
            this.to = to;
            Apply();
        }

        public void Apply()
        {
            if (applied) return;
            applied = true;
            HookGen.HookEndpointManager.Add(from, to);
        }
    }
}

namespace MonoMod.RuntimeDetour.HookGen
{
    public static class HookEndpointManager
    {
        private static readonly Harmony harmony = new Harmony("MonoMod.RuntimeDetour.HookGen");
        private static readonly Dictionary<MethodBase, List<Delegate>> chains = new Dictionary<MethodBase, List<Delegate>>();

        // The methods whose original body the innermost orig is about to run on this thread.
        [ThreadStatic] private static HashSet<MethodBase> runningOriginal;

        // Several hooks on one method chain, the last added outermost.
        public static void Add(MethodBase method, Delegate hookDelegate)
        {
            if (!chains.TryGetValue(method, out List<Delegate> chain))
            {
                chains[method] = chain = new List<Delegate>();
                harmony.Patch(method, prefix: new HarmonyMethod(typeof(HookEndpointManager).GetMethod(nameof(Prefix), BindingFlags.NonPublic | BindingFlags.Static)));
            }
            chain.Add(hookDelegate);
        }

        // Takes off the hook equal to the one given: the same method on the same target.
        public static void Remove(MethodBase method, Delegate hookDelegate)
        {
            if (chains.TryGetValue(method, out List<Delegate> chain)) chain.Remove(hookDelegate);
        }

        private static bool Prefix(MethodBase __originalMethod, object __instance, object[] __args)
        {
            if (runningOriginal != null && runningOriginal.Remove(__originalMethod)) return true;
            Delegate[] chain = chains[__originalMethod].ToArray();
            if (chain.Length == 0) return true;

            ParameterExpression instance = Expression.Parameter(typeof(object));
            ParameterExpression args = Expression.Parameter(typeof(object[]));
            IEnumerable<Expression> arguments = __originalMethod.GetParameters()
                .Select((parameter, i) => (Expression)Expression.ArrayIndex(args, Expression.Constant(i)));
            Expression call = CallHook((MethodInfo)__originalMethod, chain, chain.Length - 1, instance, arguments);
            Expression.Lambda<Action<object, object[]>>(call, instance, args).Compile()(__instance, __args);
            return false;
        }

        // Calls the hook at this level with its orig, the instance and the arguments, each of its exact type.
        private static Expression CallHook(MethodInfo method, Delegate[] chain, int level, Expression instance, IEnumerable<Expression> arguments)
        {
            Delegate hook = chain[level];
            Type[] types = hook.GetType().GetMethod("Invoke").GetParameters().Select(parameter => parameter.ParameterType).ToArray();
            Expression[] values = new[] { Expression.Constant(Orig(method, chain, level, types[0])), instance }
                .Concat(arguments).Select((value, i) => Expression.Convert(value, types[i])).ToArray();
            return Expression.Invoke(Expression.Constant(hook), values);
        }

        // The orig handed to the hook at this level: the next hook inward, or, under the innermost, the original.
        private static Delegate Orig(MethodInfo method, Delegate[] chain, int level, Type origType)
        {
            ParameterExpression[] parameters = origType.GetMethod("Invoke").GetParameters()
                .Select(parameter => Expression.Parameter(parameter.ParameterType)).ToArray();
            Expression body = level > 0
                ? CallHook(method, chain, level - 1, parameters[0], parameters.Skip(1))
                : Expression.Block(
                    Expression.Call(typeof(HookEndpointManager).GetMethod(nameof(MarkRunningOriginal), BindingFlags.NonPublic | BindingFlags.Static), Expression.Constant(method, typeof(MethodBase))),
                    Expression.Call(Expression.Convert(parameters[0], method.DeclaringType), method,
                        parameters.Skip(1).Select((parameter, i) => Expression.Convert(parameter, method.GetParameters()[i].ParameterType))));
            return Expression.Lambda(origType, body, parameters).Compile();
        }

        private static void MarkRunningOriginal(MethodBase method)
        {
            (runningOriginal ??= new HashSet<MethodBase>()).Add(method);
        }
    }
}
