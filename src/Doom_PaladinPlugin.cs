/*
 * Adds a skin to the body named "RobPaladinBody" when running as a BepInEx plugin. Start loads an
 * embedded asset bundle, gives two of its materials the game's HGStandard shader, hooks
 * Language.LoadStrings to register the skin's display name, and defers skin creation until
 * BodyCatalog is available. Skin creation builds a SkinDef from bundle assets, appends it to the
 * model's ModelSkinController and writes the grown array back into BodyCatalog.skins. The static
 * assetBundle is the shared state that the shader swap and the skin build both read, so it is
 * loaded first.
 */
using BepInEx;
using BepInEx.Logging;
using MonoMod.RuntimeDetour.HookGen;
using RoR2;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using UnityEngine;
using UnityEngine.AddressableAssets;
using Object = UnityEngine.Object;

#pragma warning disable CA2007 // Consider calling ConfigureAwait on the awaited task

namespace Doom_Paladin
{
    [BepInPlugin("com.SydeLin.Doom_Paladin", "Doom_Paladin", "1.0.0")]
    public class Doom_PaladinPlugin : BaseUnityPlugin {

        /// <summary>
        /// Assigned once in Start and read by the shader swap and the skin build; it stays null
        /// until Start has run.
        /// </summary>
        private static AssetBundle assetBundle;
        
        internal static Doom_PaladinPlugin Instance { get; private set; }
        /// <summary>
        /// The null-conditional means this yields null until Start has set Instance.
        /// </summary>
        internal static ManualLogSource InstanceLogger => Instance?.Logger;

        private void Start() {
            // Start is a MonoBehaviour method that is automatically called by Unity at the start of the game.
            // Set the Instance field a.s.a.p. so that other game objects may reference this MonoBehaviour directly
            Instance = this;

            // The manifest resource name is the assembly's default namespace followed by the
            // embedded file name, and the using block disposes the stream once the bundle has been
            // read from it.
            using(var assetStream = Assembly.GetExecutingAssembly().GetManifestResourceStream(
                    "Doom_Paladin.sydelindoom_paladin")) {
                assetBundle = AssetBundle.LoadFromStream(assetStream);
            }

            // Run method on body catalog init
            BodyCatalog.availability.CallWhenAvailable(BodyCatalogInit);

            // You need to add a language token so the UI can display the skin name properly
            HookEndpointManager.Add(typeof(Language).GetMethod("LoadStrings"),
                new Action<Action<Language>, Language>(LanguageLoadStrings));

            // The assets we used to give our character skins were made with ShaderLab/StubbedShader
            // We need to use the HGStandard to properly render them. Because of this, we cache each material.
            ReplaceShaders();
        }

        #region shaders

        // Materials that should have RoR's shader will be in this list
        private static readonly List<Material> materialsWithRoRShader = new List<Material>();

        // ReSharper disable once IdentifierTypo
        private static void ReplaceShaders() {
            // Load all the materials which should use RoR's shader instead of the default ones.
            LoadMaterialsWithReplacedShader("RoR2/Base/Shaders/HGStandard.shader",
                // Doom MAT
                "Assets/Skins/Modded/Paladin/ProviDoom/PallyDoombodyMat.mat",
                "Assets/Skins/Modded/Paladin/ProviDoom/PallyDoomSwordmat.mat");
        }

        // ReSharper disable once IdentifierTypo
        private static void LoadMaterialsWithReplacedShader(string shaderPath, params string[] materialPaths) {
            // Use the vanilla shader, by grabbing it from Addressables.
            var replacementShader =
                Addressables.LoadAssetAsync<Shader>(shaderPath).WaitForCompletion();

            // Each path is loaded from the bundle and its shader is swapped in place, so any later
            // user of that same material sees HGStandard.
            foreach(var path in materialPaths) {
                var material = assetBundle.LoadAsset<Material>(path);
                material.shader = replacementShader;
                // The skin's renderer infos later load these two same paths again from the same
                // bundle.
                materialsWithRoRShader.Add(material);
            }
        }

        #endregion

        /// <summary>
        /// Calls orig first so the game's own strings are loaded before the extra token is added on
        /// top of them.
        /// </summary>
        private static void LanguageLoadStrings(Action<Language> orig, Language self) {
            orig(self);

            // The token must match skin.nameToken set in AddRobPaladinBodyPallyDoomSkin, or the UI
            // cannot resolve the skin's name.
            self.SetStringByToken("SYDELIN_SKIN_PALLYDOOM_NAME", "Slayer");
        }

        // Prevents SkinDef from calling its method
        private static void Nothing(Action<SkinDef> orig, SkinDef self) {}

        /// <summary>
        /// Runs once the body catalog is available. It wraps skin creation in a temporary hook on
        /// the non-public SkinDef.Awake, so ScriptableObject.CreateInstance does not run Awake on
        /// the new, still empty SkinDef.
        /// </summary>
        private static void BodyCatalogInit() {
            // Instead of adding component dependencies to some skin ModelSkinController, we add the skin manually.
            MethodInfo skinAwake = typeof(SkinDef).GetMethod("Awake", BindingFlags.Instance | BindingFlags.NonPublic);
            // Nothing never invokes orig, so Awake's body is skipped for as long as the hook is
            // installed.
            HookEndpointManager.Add(skinAwake, new Action<Action<SkinDef>, SkinDef>(Nothing));
            AddRobPaladinBodyPallyDoomSkin();
            // Removing the hook right after creation, using an equal delegate to the same static
            // method, limits the skip to this one SkinDef.
            HookEndpointManager.Remove(skinAwake, new Action<Action<SkinDef>, SkinDef>(Nothing));
        }

        /// <summary>
        /// Checks the body prefab, ModelLocator, ModelSkinController and CharacterModel in that
        /// order. A missing piece logs a warning and returns before anything is changed.
        /// </summary>
        private static void AddRobPaladinBodyPallyDoomSkin() {
            var bodyName = "RobPaladinBody";
            var skinName = "PallyDoom";

            try {
                var bodyGameObject = BodyCatalog.FindBodyPrefab(bodyName);

                if(!bodyGameObject) {
                    InstanceLogger.LogWarning($"Failed to add \"{skinName}\" skin because \"{bodyName}\" doesn't exist");
                    return;
                }

                var modelLocator = bodyGameObject.GetComponent<ModelLocator>();

                if(!modelLocator) {
                    InstanceLogger.LogWarning($"Failed to add \"{skinName}\" skin to \"{bodyName}\" because it doesn't have \"{nameof(ModelLocator)}\" component");
                    return;
                }

                // Unity's overloaded boolean test treats destroyed objects as null too, so each
                // step falls through to null instead of touching a dead object.
                var modelTransform = modelLocator.modelTransform ? modelLocator.modelTransform.gameObject : null;
                var modelSkinController = modelTransform ? modelTransform.GetComponent<ModelSkinController>() : null;

                if(!modelSkinController) {
                    InstanceLogger.LogWarning($"Failed to add \"{skinName}\" skin to \"{bodyName}\" because it doesn't have \"{nameof(ModelSkinController)}\" component");
                    return;
                }

                var characterModel = modelTransform.GetComponent<CharacterModel>();

                if(!characterModel) {
                    InstanceLogger.LogWarning($"Failed to add \"{skinName}\" skin to \"{bodyName}\" because it doesn't have \"{nameof(CharacterModel)}\" component");
                    return;
                }

                // ReSharper disable once JoinDeclarationAndInitializer
                Renderer[] renderers = characterModel.baseRendererInfos.Select(info => info.renderer).ToArray();

                var skin = ScriptableObject.CreateInstance<SkinDef>();

                // Each field assignment is wrapped so a failure is rethrown as a FieldException
                // carrying the field's label, which the outer catch then logs.
                try {
                    skin.icon = assetBundle.LoadAsset<Sprite>(@"Assets\SkinMods\Doom_Paladin\Icons\PallyDoomIcon.png");
                }
                catch(Exception ex) {
                    throw new FieldException(@"Icon", ex);
                }

                skin.name = skinName;
                skin.nameToken = "SYDELIN_SKIN_PALLYDOOM_NAME";
                skin.rootObject = modelTransform;

                try {
                    skin.baseSkins = Array.Empty<SkinDef>();
                }
                catch(Exception ex) {
                    throw new FieldException(@"Base Skins", ex);
                }

                try {
                    skin.unlockableDef = null;
                }
                catch(Exception ex) {
                    throw new FieldException(@"Unlockable Name", ex);
                }

                try {
                    skin.gameObjectActivations = Array.Empty<SkinDef.GameObjectActivation>();
                }
                catch(Exception ex) {
                    throw new FieldException(@"Game Object Activations", ex);
                }

                try {
                    // Both entries pick their renderer by name from the model's base renderers.
                    // First throws if no renderer has that name, and that error is reported under
                    // "Renderer Infos".
                    skin.rendererInfos = new[] {
                        new CharacterModel.RendererInfo {
                            defaultMaterial =
                                assetBundle.LoadAsset<Material>(@"Assets/Skins/Modded/Paladin/ProviDoom/PallyDoombodyMat.mat"),
                            defaultShadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.On,
                            ignoreOverlays = false,
                            renderer = renderers.First(r => r.name == "meshPaladin")
                        },
                        new CharacterModel.RendererInfo {
                            defaultMaterial =
                                assetBundle.LoadAsset<Material>(@"Assets/Skins/Modded/Paladin/ProviDoom/PallyDoomSwordmat.mat"),
                            defaultShadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.On,
                            ignoreOverlays = false,
                            renderer = renderers.First(r => r.name == "meshSword")
                        },
                    };
                }
                catch(Exception ex) {
                    throw new FieldException(@"Renderer Infos", ex);
                }

                try {
                    // The renderers are looked up by the same names as in the renderer infos, so
                    // the mesh and the material for each renderer line up.
                    skin.meshReplacements = new[] {
                        new SkinDef.MeshReplacement {
                            mesh = assetBundle.LoadAsset<Mesh>(@"Assets\SkinMods\Doom_Paladin\Meshes\Slayer_mesh.mesh"),
                            renderer = renderers.First(r => r.name == "meshPaladin")
                        },
                        new SkinDef.MeshReplacement {
                            mesh = assetBundle.LoadAsset<Mesh>(@"Assets\SkinMods\Doom_Paladin\Meshes\Slayer_Sword.mesh"),
                            renderer = renderers.First(r => r.name == "meshSword")
                        },
                    };
                }
                catch(Exception ex) {
                    throw new FieldException(@"Mesh Replacements", ex);
                }

                try {
                    skin.minionSkinReplacements = Array.Empty<SkinDef.MinionSkinReplacement>();
                }
                catch(Exception ex) {
                    throw new FieldException(@"Minion Skin Replacements", ex);
                }

                try {
                    skin.projectileGhostReplacements = Array.Empty<SkinDef.ProjectileGhostReplacement>();
                }
                catch(Exception ex) {
                    throw new FieldException(@"Projectile Ghost Replacements", ex);
                }

                // Array.Resize allocates a new array that is one element longer and copies the old
                // entries into it. With 3 existing skins, for example, the length becomes 4 and
                // the new skin goes in at index 3.
                Array.Resize(ref modelSkinController.skins, modelSkinController.skins.Length + 1);
                modelSkinController.skins[modelSkinController.skins.Length - 1] = skin;

                // Because the controller's field now refers to a new array, the catalog entry for
                // this body is pointed at that same array. FindBodyIndex's result is cast to int
                // to use it as an index.
                BodyCatalog.skins[(int) BodyCatalog.FindBodyIndex(bodyGameObject)] = modelSkinController.skins;
            }
            catch(FieldException ex) {
                InstanceLogger.LogWarning($"Failed to add \"{skinName}\" skin to \"{bodyName}\"");
                InstanceLogger.LogWarning($"Field causing issue: {ex.Message}");
                // The inner exception is the original failure, while the outer one only carries
                // the field label.
                InstanceLogger.LogError(ex.InnerException);
            }
            catch(Exception ex) {
                InstanceLogger.LogWarning($"Failed to add \"{skinName}\" skin to \"{bodyName}\"");
                InstanceLogger.LogError(ex);
            }
        }

        /// <summary>
        /// Used purely as a tag. Its Message holds the name of the SkinDef field whose assignment
        /// threw.
        /// </summary>
        private class FieldException : Exception {
            public FieldException(string message, Exception innerException) : base(message, innerException) {}
        }

        /// <summary>
        /// Does the same wrapping as the inline try blocks: the action's exception is rethrown as a
        /// FieldException with the given label, and a null action does nothing.
        /// </summary>
        private static void TryCatchThrow(string message, Action action) {
            try {
                action?.Invoke();
            }
            catch(Exception ex) {
                throw new FieldException(message, ex);
            }
        }
    }
}
