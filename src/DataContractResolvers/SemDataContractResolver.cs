/*
 * Resolves serialized type names during data-contract deserialization in three steps. It first
 * asks the framework's known-type resolver, then retries with a legacy namespace segment rewritten
 * to its current form, and finally maps a few bare type names to fixed local types. Serialization
 * passes straight through to the known-type resolver.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using System.Xml;

namespace Plugin.SEM.Model.Project.DataContractResolvers
{
    public class SemDataContractResolver : DataContractResolver
    {
        /// <summary>
        /// Keys are substrings searched for inside an incoming namespace, and values replace them.
        /// For example, a namespace containing /AutoFuncLib.Autofunctions is retried with that part
        /// replaced by /AutoFunctionLibrarySem.AutoFunctions.
        /// </summary>
        private Dictionary<string, string> compatibilityNamespaceDictionary = new Dictionary<string, string>
        {
            {
                "/AutoFuncLib.Autofunctions",
                "/AutoFunctionLibrarySem.AutoFunctions"
            },
            
        };
        public override Type ResolveName(string typeName, string typeNamespace, Type declaredType, DataContractResolver knownTypeResolver)
        {
            // If the type is found, stop
            Type type = knownTypeResolver.ResolveName(typeName, typeNamespace, null, knownTypeResolver);
            if (type == null)
            {
                // When no key matches, FirstOrDefault yields a default pair whose Key is null,
                // which the next check filters out; when several match, only the first one found
                // is used.
                var compatibilityMapping = compatibilityNamespaceDictionary.FirstOrDefault(kv => typeNamespace.Contains(kv.Key));
                if (!String.IsNullOrEmpty(compatibilityMapping.Key))
                {
                    string compatibles = typeNamespace.Replace(compatibilityMapping.Key, compatibilityMapping.Value);
                    type = knownTypeResolver.ResolveName(typeName, compatibles, null, knownTypeResolver);
                }
            }
            // If it's not found, use Default
            if (type == null)
            {
                // Matches on the type name alone and ignores the namespace. BeamType and
                // QuadDefinition both land on UnknownTypeHolder, and any other name leaves the
                // result null.
                switch (typeName)
                {
                    case "BeamType":
                        return typeof(Infrastructure.Shared.UnknownTypeHolder);
                    case "QuadDefinition":
                        return typeof(Infrastructure.Shared.UnknownTypeHolder);
                    case "RegistrationTransformations":
                        return typeof(Datastructures.RegistrationTransformations);
                    case "FocusInterpolationData":
                        return typeof(FocusInterpolationData);
                    case "FocusStackingData":
                        return typeof(FocusStackingData);
                }
            }
            return type;
        }

        public override bool TryResolveType(Type type, Type declaredType, DataContractResolver knownTypeResolver, out XmlDictionaryString typeName, out XmlDictionaryString typeNamespace)
        {
            return knownTypeResolver.TryResolveType(type, declaredType, null, out typeName, out typeNamespace);
        }
    }
}
