/*
 * Looks up localized phrases by id through process-wide static state. Initialize must run before
 * any lookup, or both lookups throw InvalidOperationException. InitializeForDefaultPhrases
 * switches on a mode that wins over Initialize whichever was called first: every phrase is then
 * "Default" and HasPhraseForId is false. Nothing here turns that mode off.
 */
using System;
using System.Resources;
using System.Globalization;
using System.Reflection;

namespace Utils.Localisation
{
    public static class XmlStringProvider
    {
        private static ResourceManager resourceMan;
        private static CultureInfo resourceCulture;
        private static bool isInitialized;
        private static bool isInitializedForDefaultPhrases;


        public static void Initialize(Assembly assemblyWithResources, string resourcesPathInAssembly, CultureInfo ci)
        {
            if (assemblyWithResources == null)
            {
                throw new ArgumentNullException("assemblyWithResources");
            }

            if (string.IsNullOrEmpty(resourcesPathInAssembly))
            {
                throw new ArgumentException("resourcesPathInAssembly cannot be empty or null.");
            }

            // resourcesPathInAssembly is the base name of the .resources set inside the assembly.
            // A later call replaces the manager and culture for all callers.
            resourceMan = new ResourceManager(resourcesPathInAssembly, assemblyWithResources);
            // A null culture makes GetString use the thread's current UI culture.
            resourceCulture = ci;
            isInitialized = true;
        }

        public static void InitializeForDefaultPhrases()
        {
            isInitializedForDefaultPhrases = true;
        }

        public static string GetLocalizedString(string id)
        {
            if (isInitializedForDefaultPhrases)
            {
                return "Default";
            }

            if (isInitialized == false)
            {
                throw new InvalidOperationException("Call Initialize before any other method.");
            }
            else
            {
                // GetString returns null for an id that has no entry.
                return resourceMan.GetString(id, resourceCulture);
            }
        }

        public static bool HasPhraseForId(string id)
        {
            if (isInitializedForDefaultPhrases)
            {
                return false;
            }

            if (isInitialized == false)
            {
                throw new InvalidOperationException("Call Initialize before any other method.");
            }
            else
            {
                var phrase = resourceMan.GetString(id, resourceCulture);
                // A phrase that is null or empty counts as missing.
                return string.IsNullOrEmpty(phrase) ? false : true;
            }
        }
    }
}
