// Stand-in for the game's RoR2 namespace: the body catalog, language and skin types that the plugin
// and its start use. The game's own Awake and language files are not rebuilt.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using UnityEngine;

namespace RoR2 {
    public enum BodyIndex {}

    public static class BodyCatalog {
        private static GameObject[] bodyPrefabs = Array.Empty<GameObject>();

        public static ResourceAvailability availability = new ResourceAvailability();

        public static SkinDef[][] skins = Array.Empty<SkinDef[]>();

        // The game's content load: takes each body's skins from its model, then tells the waiting callbacks.
        public static void SetBodyPrefabs(GameObject[] newBodyPrefabs) {
            bodyPrefabs = newBodyPrefabs;
            skins = bodyPrefabs.Select(body => body.GetComponent<ModelLocator>()?.modelTransform?.gameObject
                .GetComponent<ModelSkinController>()?.skins ?? Array.Empty<SkinDef>()).ToArray();
            availability.MakeAvailable();
        }

        public static GameObject FindBodyPrefab(string bodyName) => bodyPrefabs.FirstOrDefault(body => body.name == bodyName);

        public static BodyIndex FindBodyIndex(GameObject bodyPrefab) => (BodyIndex) Array.IndexOf(bodyPrefabs, bodyPrefab);
    }

    public class ResourceAvailability {
        private bool available;
        private Action onAvailable;

        public void CallWhenAvailable(Action callback) {
            if(available) {
                callback();
            }
            else {
                onAvailable += callback;
            }
        }

        public void MakeAvailable() {
            available = true;
            var callbacks = onAvailable;
            onAvailable = null;
            callbacks?.Invoke();
        }
    }

    public class Language {
        private readonly Dictionary<string, string> strings = new Dictionary<string, string>();

        // Not inlined, so that a detour reaches every caller.
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void LoadStrings() => strings.Clear();

        public void SetStringByToken(string token, string localizedString) => strings[token] = localizedString;

        public string GetLocalizedStringByToken(string token) => strings.TryGetValue(token, out var value) ? value : token;
    }

    public class SkinDef : ScriptableObject {
        public Sprite icon;
        public string nameToken;
        public GameObject rootObject;
        public SkinDef[] baseSkins;
        public UnlockableDef unlockableDef;
        public GameObjectActivation[] gameObjectActivations;
        public CharacterModel.RendererInfo[] rendererInfos;
        public MeshReplacement[] meshReplacements;
        public MinionSkinReplacement[] minionSkinReplacements;
        public ProjectileGhostReplacement[] projectileGhostReplacements;

        /// <summary>
        /// Empty in this stub, while the game's SkinDef.Awake does work of its own on a newly
        /// created instance.
        /// </summary>
        private void Awake() {}

        public struct GameObjectActivation {}

        public struct MeshReplacement {
            public Mesh mesh;
            public Renderer renderer;
        }

        public struct MinionSkinReplacement {}

        public struct ProjectileGhostReplacement {}
    }

    public class UnlockableDef : ScriptableObject {}

    public class ModelLocator : MonoBehaviour {
        public Transform modelTransform;
    }

    public class ModelSkinController : MonoBehaviour {
        public SkinDef[] skins;
    }

    public class CharacterModel : MonoBehaviour {
        public RendererInfo[] baseRendererInfos;

        public struct RendererInfo {
            public Material defaultMaterial;
            public UnityEngine.Rendering.ShadowCastingMode defaultShadowCastingMode;
            public bool ignoreOverlays;
            public Renderer renderer;
        }
    }
}
