/*
 * Runs the plugin on bodies that each lack one link on the path from body to model to its
 * components, and looks for the matching warning in what Run logged.
 */
using UnityEngine;
using Xunit;

namespace Tests {
    // Each missing part logs the warning that the plugin writes, and nothing is thrown out of the callback.
    public class SkinErrorTests {
        [Fact]
        public void NoBody() {
            Assert.Contains("\"RobPaladinBody\" doesn't exist", Game.Run(new GameObject("CommandoBody")));
        }

        [Fact]
        public void BodyWithoutModelLocator() {
            Assert.Contains("doesn't have \"ModelLocator\" component", Game.Run(new GameObject("RobPaladinBody")));
        }

        [Fact]
        public void ModelLocatorWithoutModel() {
            // A ModelLocator with no model is reported as a missing ModelSkinController, not as a
            // missing model.
            Assert.Contains("doesn't have \"ModelSkinController\" component", Game.Run(Game.Body(null)));
        }

        [Fact]
        public void ModelWithoutModelSkinController() {
            Assert.Contains("doesn't have \"ModelSkinController\" component", Game.Run(Game.Body(new GameObject("mdlRobPaladin"))));
        }

        [Fact]
        public void ModelWithoutCharacterModel() {
            Assert.Contains("doesn't have \"CharacterModel\" component", Game.Run(Game.Body(Game.Model(false))));
        }

        [Fact]
        public void RenderersWithoutMeshSword() {
            // With only meshPaladin there is no meshSword renderer, and the warning names the
            // Renderer Infos field.
            Assert.Contains("Field causing issue: Renderer Infos", Game.Run(Game.Body(Game.Model(true, "meshPaladin"))));
        }
    }
}
