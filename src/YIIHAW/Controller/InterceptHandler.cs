/*
 * Weaves around-advice into a target assembly. For one Around statement it first collects the
 * advice methods with the given name from the given aspect type. It then walks the non-interface
 * types in the target's main module and filters their methods by the pointcut's type, name,
 * access, return type, invocation kind, arguments and inheritance. For each method that passes, it
 * picks the closest advice and hands the pair to the Interception weaver, which shares the local
 * and global mapper collections with this handler.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Mono.Cecil;
using YIIHAW.Exceptions;
using YIIHAW.Pointcut;
using YIIHAW.Weaver;
using YIIHAW.Output;

namespace YIIHAW.Controller
{
    internal class InterceptHandler
    {
        private AssemblyDefinition _aspectAssembly;
        private AssemblyDefinition _targetAssembly;
        private LocalMapperCollection _localMaps;
        private GlobalMapperCollection _globalMaps;
        private Interception _weaver;

        public InterceptHandler(AssemblyDefinition aspectAssembly, AssemblyDefinition targetAssembly, LocalMapperCollection localMaps, GlobalMapperCollection globalMaps)
        {
            _localMaps = localMaps;
            _globalMaps = globalMaps;
            _aspectAssembly = aspectAssembly;
            _targetAssembly = targetAssembly;
            // The weaver gets the same mapper collections this handler reads, so mappings it
            // records are visible to the check on target methods below.
            _weaver = new Interception(localMaps, globalMaps);
        }
        public void ProcessStatement(Around around)
        {
            // If no advice is found the list is empty, so every target that passes the filters is
            // reported as not intercepted by FindBestMatch.
            var adviceMethods = FindAdviceMethods(around.AdviceName, around.AdviceType);
            InterceptTargetMethods(adviceMethods, around);
        }
        private void InterceptTargetMethods(List<MethodDefinition> adviceMethods, Around around)
        {
            foreach (TypeDefinition targetClass in _targetAssembly.MainModule.Types)
            {
                if (targetClass.IsInterface || !Helper.CheckTarget(around.TargetType, targetClass.FullName))
                    continue;
                
                foreach (MethodDefinition targetMethod in targetClass.Methods)
                {
                    // Target methods already recorded as values in the local method map are
                    // skipped.
                    if (_localMaps.Methods.ContainsValue(targetMethod))
                        continue;
                    if (!Helper.CheckTarget(around.TargetMethod.Name, targetMethod.Name))
                        continue;

                    if (!Helper.CheckAccessSpecifier(targetMethod.Attributes, around.Access))
                        continue;

                    // A void pointcut requires the target's return type full name to equal
                    // System.Void, Any accepts every return type, and any other kind is compared
                    // with IsTypeEqual.
                    if (around.ReturnType.Type == ReturnTypeEnum.Void)
                    {
                        if (!targetMethod.ReturnType.ReturnType.FullName.Equals(typeof(void).FullName))
                            continue;
                    }
                    else if (around.ReturnType.Type != ReturnTypeEnum.Any && !Helper.IsTypeEqual(around.ReturnType.SpecificType, targetMethod.ReturnType.ReturnType))
                    {
                        continue;
                    }

                    if (!Helper.CheckInvocationKind(targetMethod, around.InvocationrType))
                        continue;
                    if (!Helper.CheckArguments(around.TargetMethod.ArgumentList, targetMethod.Parameters))
                        continue;
                    if (!Helper.CheckInherit(around.Inherit, targetClass))
                        continue;
                    // FindBestMatch returns null and logs the target as not intercepted when no
                    // advice fits, so only a non-null match is woven.
                    var match = FindBestMatch(targetMethod, adviceMethods);
                    if (match != null)
                    {
                        OutputFormatter.AddMethodIntercepted(Helper.MethodToString(targetMethod), Helper.MethodToString(match));
                        _weaver.AroundIntercept(match, targetMethod);
                    }
                }
            }
        }
        /// <summary>
        /// Find the advice method that is the closest match to the target method
        /// </summary>
        /// <param name="targetMethod">The method that you wish to replace with the advice</param>
        /// <param name="adviceMethods">The advice methods to be used</param>
        /// <returns>The advice method that is the closest match to the target method</returns>
        private MethodDefinition FindBestMatch(MethodDefinition targetMethod, List<MethodDefinition> adviceMethods)
        {
            // Worked example for target int Foo(int, string): generic T A() scores 0 and is kept;
            // int B(int) has an exact return, scores 1 and replaces it; a later int C() scores 0,
            // which does not beat 1.
            MethodDefinition result = null;
            int maxMatch = -1;
            bool foundExactReturn = false;
            // An instance advice cannot stand in for a static target, but a static advice may
            // serve either kind.
            foreach (var adviceMethod in adviceMethods)
                if (!adviceMethod.IsStatic && targetMethod.IsStatic)
                    continue;
                else
                {
                    // A constrained generic return comes back as its constraint, which is not a
                    // GenericParameter, so it is only accepted through the exact full-name
                    // comparison.
                    var adviceReturnType = GetReturnType(adviceMethod);
                    if (adviceReturnType.FullName.Equals(targetMethod.ReturnType.ReturnType.FullName))
                    {
                        int match = GetParametersThatMatch(targetMethod, adviceMethod);
                        // Exact-return matches always beat generic ones: the first exact match
                        // wins over any earlier generic pick regardless of score, because the
                        // threshold stays -1 until foundExactReturn is set; later exact matches must then
                        // score higher.
                        if (match > (foundExactReturn ? maxMatch : -1))
                        {
                            maxMatch = match;
                            result = adviceMethod;
                            foundExactReturn = true;
                        }
                    }
                    else if (!foundExactReturn && adviceReturnType is GenericParameter)
                    {
                        int match = GetParametersThatMatch(targetMethod, adviceMethod);
                        if (match > maxMatch)
                        {
                            maxMatch = match;
                            result = adviceMethod;
                        }
                    }
                }

            if (result == null)
            {
                OutputFormatter.AddMethodNotIntercepted(Helper.MethodToString(targetMethod));
                return null;
            }
            return result;
        }
        /// <summary>
        /// Finds how many of the advice's parameters match the targets
        /// </summary>
        /// <param name="targetMethod">The method that you wish to replace with the advice</param>
        /// <param name="adviceMethod">The advice to be used</param>
        protected int GetParametersThatMatch(MethodDefinition targetMethod, MethodDefinition adviceMethod)
        {
            if (targetMethod.Parameters.Count == 0 && adviceMethod.Parameters.Count == 0)
                return 0;
            // An advice cannot take more parameters than the target supplies.
            if (adviceMethod.Parameters.Count > targetMethod.Parameters.Count)
                return -1;
            // Advice parameters must match a prefix of the target's parameters by position, full
            // type name and scope name; for target (int, string), advice (int) scores 1, while
            // advice (string) returns -1.
            int matched = 0;
            foreach (ParameterDefinition item in adviceMethod.Parameters)
                if (item.ParameterType.FullName.Equals(targetMethod.Parameters[matched].ParameterType.FullName) && item.ParameterType.Scope.Name.Equals(targetMethod.Parameters[matched].ParameterType.Scope.Name))
                    matched++;
                else
                    return -1;

            return matched;
        }
        /// <summary>
        /// Gets the return type of a method, accounting for generics
        /// </summary>
        /// <param name="advice">The method</param>
        /// <returns>The return type of the method</returns>
        protected TypeReference GetReturnType(MethodDefinition advice)
        {
            // Only the return type is examined; generic parameters elsewhere in the signature are
            // not resolved here.
            if (advice.ReturnType.ReturnType is GenericParameter)
            {
                GenericParameter generic = advice.ReturnType.ReturnType as GenericParameter;
                if (generic.Constraints.Count != 0)
                {
                    // Two or more constraints on the generic return type throw a
                    // NotSupportedOperationException.
                    if (generic.Constraints.Count != 1)
                        throw new NotSupportedOperationException("It is illegal to have more than one constraint on a generic parameter (type '" + advice.DeclaringType.FullName + "." + advice.Name + "').");
                    return generic.Constraints[0];
                }
                // An unconstrained generic return is passed back unchanged so the caller can
                // recognise it as a GenericParameter.
                return generic;

            }
            return advice.ReturnType.ReturnType;
        }
        /// <summary>
        /// Collects all overloads named adviceName from types whose full name equals adviceType
        /// exactly, in module and declaration order; the comparisons are case-sensitive.
        /// </summary>
        protected List<MethodDefinition> FindAdviceMethods(string adviceName, string adviceType)
        {
            var list = new List<MethodDefinition>();
            foreach (TypeDefinition adviceClass in _aspectAssembly.MainModule.Types)
                if (adviceClass.FullName.Equals(adviceType))
                    foreach (MethodDefinition adviceMethod in adviceClass.Methods)
                        if (adviceMethod.Name.Equals(adviceName))
                            list.Add(adviceMethod);
            return list;
        }
    }
}
