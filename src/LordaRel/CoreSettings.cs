/*
 * Stores project settings as a Unity asset: the current build profile, app version and ID, and
 * default shared variables.
 */
using UnityEngine;

namespace LordaRel
{
    public class CoreSettings : ScriptableObject
    {
        public BuildProfile currentBuildProfile;
        /// <summary>
        /// Hidden from the Inspector, but still serialized because the field stays public.
        /// </summary>
        [HideInInspector]
        public string appVersion;
        [HideInInspector]
        public string appID;
        public BuildProfile.DefaultLocalVariable[] defaultSharedVariables;
    }
}
