/*
 * Runs the Tikka Masala bowl through a fake round on the eater's own machine. Each test loads
 * settings, starts a round, and buys or eats a bowl. It then advances time with Host.Run or
 * Engine.Step and checks the model, sounds, health, held items and puddles. Host.Run returns the
 * sounds played during its span in order, so tests can compare their pitches and clip names.
 */
using System.Linq;
using GameNetcodeStuff;
using TikkaMasala.Example;
using UnityEngine;
using Xunit;

namespace TikkaMasala.Tests
{
    // Jobs 3 to 6, on the eater's own machine.
    public class EaterTests : Round
    {
        [Fact]
        public void Delivered_bowl_builds_its_model_and_borrows_sounds()
        {
            Load();
            PlayerControllerB player = Host.StartRound();
            var items = StartOfRound.Instance.allItemsList.itemsList;
            var shovel = ScriptableObject.CreateInstance<Item>();
            shovel.twoHanded = true;
            shovel.grabSFX = shovel.dropSFX = AudioClip.Create("ShovelGrab", 10, 1, 44100, false);
            var key = ScriptableObject.CreateInstance<Item>();
            key.grabSFX = AudioClip.Create("KeyGrab", 10, 1, 44100, false);
            items.InsertRange(0, new[] { shovel, key });

            TikkaMasalaItem bowl = Host.BuyInto(player);
            Engine.Step();

            Transform model = bowl.mainObjectRenderer.transform.parent;
            Assert.Equal("Model", model.name);
            // The model has eleven mesh parts and no colliders, and three of those parts use the
            // herb material.
            Assert.Equal(11, model.GetComponentsInChildren<MeshRenderer>().Length);
            Assert.Empty(model.GetComponentsInChildren<Collider>());
            Assert.Equal(0.24f, bowl.mainObjectRenderer.transform.localScale.x);
            Assert.Same(Mats.Bowl, bowl.mainObjectRenderer.sharedMaterial);
            Assert.Equal(3, model.GetComponentsInChildren<MeshRenderer>().Count(r => r.sharedMaterial == Mats.Herb));
            // A two-handed shovel and a key now fill indexes 0 and 1, so index 2 is the list's
            // original first item; the bowl must share that item's grab sound, not theirs.
            Assert.Same(items[2].grabSFX, bowl.itemProperties.grabSFX);
        }

        [Fact]
        public void Without_the_HDRP_shader_a_scene_material_is_copied()
        {
            Load();
            var donor = GameObject.CreatePrimitive(PrimitiveType.Cube).GetComponent<MeshRenderer>();
            donor.sharedMaterial = new Material(Shader.Find("Standard"));
            // Removing HDRP/Lit from the fake shader registry makes the sauce material take its
            // shader from the donor cube's Standard material, while keeping its own green of 0.33.
            Shader.known.Remove("HDRP/Lit");

            Assert.Equal("Standard", Mats.Sauce.shader.name);
            Assert.Equal(0.33f, Mats.Sauce.GetColor("_Color").g);
        }

        [Fact]
        public void Eating_runs_once_and_only_for_a_holder()
        {
            Load();
            PlayerControllerB player = Host.StartRound();
            TikkaMasalaItem unheld = Host.BuyInto(player);
            // Clearing playerHeldBy leaves the bowl unheld, so activating it must start nothing
            // for a full second.
            unheld.playerHeldBy = null;
            Engine.Step();
            unheld.ItemActivate(true);
            Assert.Empty(Host.Run(1f));

            TikkaMasalaItem bowl = Eat(player);
            bowl.ItemActivate(true);
            var sounds = Host.Run(5f);
            // A meal is three vore sounds whose pitch rises by 0.06 each time (1, 1.06, 1.12),
            // then one vomit sound back at pitch 1.
            Assert.Equal(new[] { 1f, 1.06f, 1.12f, 1f }, sounds.Select(s => s.pitch));
            Assert.Equal(new[] { "TikkaVore", "TikkaVore", "TikkaVore", "TikkaVomit" }, sounds.Select(s => s.clip.name));
        }

        [Fact]
        public void Retching_stops_when_the_eater_dies()
        {
            Load();
            PlayerControllerB player = Host.StartRound();
            TikkaMasalaItem bowl = Eat(player);
            Host.Run(0.5f);
            player.DamagePlayer(100);

            // The later run records only two sounds instead of a meal's four, and the bowl stays
            // visible and held with no puddles, since the vomit never comes.
            Assert.Equal(2, Host.Run(5f).Count);
            Assert.True(bowl.mainObjectRenderer.enabled);
            Assert.Same(bowl, player.currentlyHeldObjectServer);
            Assert.Empty(Host.Puddles());
        }

        [Fact]
        public void Vomit_throws_the_eater_back_and_takes_the_bowl_from_his_hand()
        {
            Load("[Vomit]\nSelfDamage = 30\n");
            PlayerControllerB player = Host.StartRound();
            player.transform.rotation = Quaternion.Euler(0f, 90f, 0f);
            TikkaMasalaItem bowl = Eat(player);
            Host.Run(5f);

            // Yaw 90 faces the player along +x, so the push is backward and upward: (-1, 0.35, 0)
            // normalized, about (-0.944, 0.330, 0), times 80.
            Vector3 push = player.externalForceAutoFade, expected = new Vector3(-1f, 0.35f, 0f).normalized * 80f;
            Assert.True((push - expected).magnitude < 1e-3f, push.ToString());
            Assert.Equal(70, player.health);
            Assert.Null(player.currentlyHeldObjectServer);
            // Unity's overloaded == reports a destroyed object as null, which Assert.Null would
            // miss because the reference itself remains.
            Assert.True(bowl == null);
            Assert.Equal(new[] { ScreenShakeType.VeryStrong }, HUDManager.Instance.shakes);
            Assert.Single(RoundManager.Instance.noisesHeard);
        }

        [Fact]
        public void A_pocketed_bowl_is_taken_from_its_slot()
        {
            Load();
            PlayerControllerB player = Host.StartRound();
            TikkaMasalaItem bowl = Eat(player);
            // Clearing the held object and selecting slot 1 leaves the bowl only in slot 0, so the
            // vomit must find and empty that slot.
            player.currentlyHeldObjectServer = null;
            player.currentItemSlot = 1;
            Host.Run(5f);

            Assert.Null(player.ItemSlots[0]);
            Assert.True(bowl == null);
        }

        [Fact]
        public void Blobs_leave_puddles_on_the_floor_up_to_MaxSplats()
        {
            Load("[Vomit]\nMaxSplats = 3\n");
            Eat(Host.StartRound());
            Host.Run(5f);

            var puddles = Host.Puddles();
            Assert.Equal(3, puddles.Length);
            Assert.All(puddles, p => Assert.Equal(0.008f, p.transform.position.y, 4));
        }

        [Fact]
        public void The_oldest_puddles_go_first_and_those_in_the_ship_are_parented_to_it()
        {
            Load("[Vomit]\nMaxSplats = 2\n");
            Host.StartRound();
            // Three splats at z = 1, 2 and 9 overflow MaxSplats = 2, so the z = 1 splat, added
            // first, is the one removed.
            foreach (float z in new[] { 1f, 2f, 9f }) VomitRunner.AddSplat(new Vector3(0f, 0f, z), Vector3.up);
            Engine.Step();

            var puddles = Host.Puddles().OrderBy(p => p.transform.position.z).ToArray();
            Assert.Equal(new[] { 2f, 9f }, puddles.Select(p => p.transform.position.z));
            // The z = 2 puddle is parented to elevatorTransform, while the one at z = 9 stays
            // unparented.
            Assert.Same(StartOfRound.Instance.elevatorTransform, puddles[0].transform.parent);
            Assert.Null(puddles[1].transform.parent);
        }
    }
}
