/*
 * Plays a vomiting sequence for a player as a coroutine on one hidden runner object that persists
 * across scene loads. The sequence plays rising retch sounds, then hides the bowl, makes a noise
 * and sprays particle blobs for a set time. Only the client whose local player is the eater pushes
 * that player backward, removes the bowl and applies self-damage. Other clients can damage their
 * own local player once if it is caught in the spray cone, and the host kills enemies in the cone
 * and later despawns the bowl. Blobs that hit geometry call back into the runner to lay puddles,
 * which a shared queue caps.
 */
using BepInEx.Logging;
using GameNetcodeStuff;
using System;
using System.Collections;
using System.Collections.Generic;
using Unity.Netcode;
using UnityEngine;

namespace TikkaMasala
{
    // Runs the vomit sequence on a GameObject that never gets despawned, so the regurgitation
    // still finishes after the bowl itself is gone.
    internal class VomitRunner : MonoBehaviour
    {
        /// <summary>
        /// Created lazily and shared; several sequences can run on it at the same time.
        /// </summary>
        private static VomitRunner instance;

        /// <summary>
        /// Each call starts an independent coroutine, so two calls close together overlap rather
        /// than queue.
        /// </summary>
        internal static void Begin(PlayerControllerB player, TikkaMasalaItem item)
        {
            // Unity's overloaded null check also treats a destroyed runner as null, so a lost host
            // object is rebuilt here.
            if (instance == null)
            {
                var host = new GameObject("TikkaMasalaRunner");
                host.hideFlags = HideFlags.HideAndDontSave;
                DontDestroyOnLoad(host);
                instance = host.AddComponent<VomitRunner>();
            }
            instance.StartCoroutine(instance.Sequence(player, item));
        }

        /// <summary>
        /// Checked before every step, so the sequence stops once the player dies, leaves player
        /// control or the round object is gone.
        /// </summary>
        private static bool Alive(PlayerControllerB p)
        {
            return p != null && StartOfRound.Instance != null && p.isPlayerControlled && !p.isPlayerDead;
        }

        private IEnumerator Sequence(PlayerControllerB player, TikkaMasalaItem item)
        {
            // The local player may be null when there is no network manager. isEater selects the
            // one client that acts on the eater's own controller.
            PlayerControllerB local = GameNetworkManager.Instance != null ? GameNetworkManager.Instance.localPlayerController : null;
            bool isEater = player == local;

            // ===== Retching: a few quick throat sounds =====
            int repeats = Mathf.Clamp(Plugin.VoreRepeats.Value, 0, 20);
            float interval = Mathf.Max(0.05f, Plugin.VoreInterval.Value);
            // Each retch is pitched 0.06 higher than the one before: with 5 repeats the pitches
            // are 1.00, 1.06, 1.12, 1.18 and 1.24.
            for (int i = 0; i < repeats; i++)
            {
                if (!Alive(player)) yield break;
                // every repeat a fraction higher, so it sounds distinct and like it rises to a peak
                PlayOn(player, Plugin.VoreClip, 1.0f + 0.06f * i);
                yield return new WaitForSeconds(interval);
            }
            yield return new WaitForSeconds(0.2f);
            // A return here skips everything below, including the host's bowl despawn.
            if (!Alive(player)) yield break;

            // ===== The vomit: bowl hides, whoosh, and the power bursts =====
            if (item != null) item.HideBowl();
            PlayOn(player, Plugin.VomitClip, 1.0f);

            // Alerts nearby listeners within 30 units. Any failure is swallowed so the spray still
            // runs.
            try { RoundManager.Instance.PlayAudibleNoise(player.transform.position, 30f, 0.9f); } catch (Exception) { }

            if (isEater)
            {
                // Push first, then remove the bowl, then apply damage; each step catches its own
                // errors.
                Launch(player);
                ConsumeItem(player, item);
                if (Plugin.SelfDamage.Value > 0)
                {
                    try { player.DamagePlayer(Plugin.SelfDamage.Value); }
                    catch (Exception e) { Plugin.Log.LogError(e); }
                }
            }

            // Read once. Enemy kills and the final despawn happen only where this is true.
            bool isHost = NetworkManager.Singleton != null && NetworkManager.Singleton.IsServer;
            bool localHit = false;
            // Lives across frames, so each enemy is killed at most once per sequence even while it
            // stays in the cone.
            var killed = new HashSet<EnemyAI>();

            float duration = Mathf.Max(0.1f, Plugin.SprayDuration.Value);
            float elapsed = 0f;
            // Fractional blob counter carried between frames. At 60 fps and fade 1, 70 × 0.0167 ≈
            // 1.17 gives one blob with 0.17 carried over. The rate falls linearly from 70 to 28
            // blobs per second, for example 49 at the halfway point.
            float toEmit = 0f;

            while (elapsed < duration)
            {
                if (!Alive(player)) break;

                // Re-read every frame so the spray follows where the player is looking.
                var cam = player.gameplayCamera != null ? player.gameplayCamera.transform : player.transform;
                Vector3 dir = cam.forward;
                // The origin sits 0.35 ahead of and 0.12 below the camera.
                Vector3 origin = cam.position + dir * 0.35f - cam.up * 0.12f; // from the mouth

                float fade = 1f - 0.6f * (elapsed / duration); // emission thins out towards the end
                toEmit += 70f * fade * Time.deltaTime;
                while (toEmit >= 1f)
                {
                    toEmit -= 1f;
                    VomitBlob.Spawn(origin, dir, cam);
                }

                // the splash hits enemies in its path; players only if watching from OUTSIDE
                // (the eater does not get hurt and never "dies" to their own vomit)
                if (!localHit && !isEater && Alive(local) && Plugin.PlayerDamage.Value > 0)
                {
                    // Without a camera the head point is 1.6 above the feet. A hit on either the
                    // head or the chest point counts, and localHit limits the damage to one hit
                    // per sequence.
                    Vector3 head = local.gameplayCamera != null ? local.gameplayCamera.transform.position : local.transform.position + Vector3.up * 1.6f;
                    Vector3 chest = local.transform.position + Vector3.up * 0.9f;
                    if (InCone(origin, dir, head) || InCone(origin, dir, chest))
                    {
                        localHit = true;
                        try { local.DamagePlayer(Plugin.PlayerDamage.Value); }
                        catch (Exception e) { Plugin.Log.LogError(e); }
                    }
                }

                // kills happen on the host; the results are replicated to everyone
                if (isHost && Plugin.KillEnemies.Value)
                    KillEnemiesInCone(origin, dir, killed);

                // Advanced after the frame's work, so the first frame emits at full rate.
                elapsed += Time.deltaTime;
                yield return null;
            }

            // clean up the bowl once the splash has carried away (host despawns for everyone)
            if (isHost)
            {
                // Reached both when the timer runs out and when the loop breaks because the player
                // died, so the bowl is still cleaned up in that case.
                yield return new WaitForSeconds(1.5f);
                try
                {
                    if (item != null && item.NetworkObject != null && item.NetworkObject.IsSpawned)
                        item.NetworkObject.Despawn();
                }
                catch (Exception) { }
            }
        }

        /// <summary>
        /// Pushes opposite the view direction with an added upward part. Looking level along +Z
        /// with LaunchUpward 0.5 gives (0, 0.5, -1), normalized to about (0, 0.447, -0.894), then
        /// scaled by LaunchForce.
        /// </summary>
        private static void Launch(PlayerControllerB player)
        {
            try
            {
                var cam = player.gameplayCamera != null ? player.gameplayCamera.transform : player.transform;
                Vector3 dir = (-cam.forward + Vector3.up * Plugin.LaunchUpward.Value).normalized;
                player.externalForceAutoFade += dir * Plugin.LaunchForce.Value;
                if (HUDManager.Instance != null) HUDManager.Instance.ShakeCamera(ScreenShakeType.VeryStrong);
            }
            catch (Exception e) { Plugin.Log.LogError("Launch failed: " + e); }
        }

        /// <summary>
        /// A held bowl is despawned directly. Otherwise its inventory slot is looked up and
        /// destroyed. A null bowl does nothing.
        /// </summary>
        private static void ConsumeItem(PlayerControllerB player, TikkaMasalaItem item)
        {
            try
            {
                if (item == null) return;
                if (player.currentlyHeldObjectServer == item)
                {
                    player.DespawnHeldObject();
                    return;
                }
                // If the bowl is in no slot, nothing is removed.
                int slot = Array.IndexOf(player.ItemSlots, item);
                if (slot >= 0) player.DestroyItemInSlotAndSync(slot);
            }
            catch (Exception e) { Plugin.Log.LogError("Could not remove eaten bowl: " + e); }
        }

        // ===== cone hit test =====
        private static bool InCone(Vector3 origin, Vector3 dir, Vector3 target)
        {
            // Beyond Range nothing is hit. Past 1.2 m the target must lie within ConeAngle degrees
            // of the aim. Closer in, it is rejected only if it sits more than 0.2 m behind the
            // origin along the aim, since dir is unit length and to is not normalized. A target 1
            // m straight to the side gives a dot of 0 and passes.
            Vector3 to = target - origin;
            float d = to.magnitude;
            if (d > Plugin.Range.Value) return false;
            if (d > 1.2f && Vector3.Angle(dir, to) > Plugin.ConeAngle.Value) return false;
            if (d <= 1.2f && Vector3.Dot(dir, to) < -0.2f) return false;
            // nothing in the way (walls)
            return !Physics.Linecast(origin, target, StartOfRound.Instance.collidersAndRoomMaskAndDefault, QueryTriggerInteraction.Ignore);
        }

        /// <summary>
        /// Iterates over a copy, so the loop is unaffected if killing changes the enemy list.
        /// </summary>
        private static void KillEnemiesInCone(Vector3 origin, Vector3 dir, HashSet<EnemyAI> killed)
        {
            try
            {
                if (RoundManager.Instance == null || RoundManager.Instance.SpawnedEnemies == null) return;
                // aim a bit up at the body so high-set hits still count
                foreach (EnemyAI enemy in RoundManager.Instance.SpawnedEnemies.ToArray())
                {
                    if (enemy == null || enemy.isEnemyDead || killed.Contains(enemy)) continue;
                    // An enemy counts if either a point 0.6 above its pivot or its eye transform
                    // passes the cone test.
                    if (!InCone(origin, dir, enemy.transform.position + Vector3.up * 0.6f)
                        && !(enemy.eye != null && InCone(origin, dir, enemy.eye.position)))
                        continue;
                    killed.Add(enemy);
                    Kill(enemy);
                }
            }
            catch (Exception e) { Plugin.Log.LogError("Enemy check failed: " + e); }
        }

        private static void Kill(EnemyAI enemy)
        {
            // Enemies with no type, or with a type marked as unable to die, take a separate path
            // and are then force-despawned.
            bool immortalType = enemy.enemyType == null || !enemy.enemyType.canDie;
            try
            {
                // standard vanilla path handles death, effects and despawn
                if (immortalType) enemy.KillEnemy(true);
                else
                {
                    enemy.KillEnemyServerRpc(false);
                    // Also called directly when the server RPC has not yet marked the enemy dead.
                    if (enemy != null && !enemy.isEnemyDead) enemy.KillEnemyClientRpc(false);
                }
            }
            catch (Exception e) { Plugin.Log.LogError("Kill failed for " + enemy.name + ": " + e); }

            // belt and braces for "immortal" enemies: make sure it is really gone from everyone's view
            try
            {
                // Runs only for the undying types, and only while the network object is still
                // spawned.
                if (immortalType && enemy != null && enemy.NetworkObject != null && enemy.NetworkObject.IsSpawned)
                    enemy.NetworkObject.Despawn();
            }
            catch (Exception e) { Plugin.Log.LogError("Despawn failed: " + e); }
        }

        /// <summary>
        /// Uses a throwaway 3D source parented at head height, so the sound moves with the player
        /// and fades linearly between 3 and 35 units. Its lifetime allows for pitch: a 2 s clip at
        /// pitch 1.24 lasts 1.61 s, plus 0.5 s, so the source is destroyed after about 2.11 s.
        /// </summary>
        private static void PlayOn(PlayerControllerB player, AudioClip clip, float pitch)
        {
            if (clip == null || player == null) return;
            var host = new GameObject("TikkaMasalaSfx");
            host.transform.SetParent(player.transform, false);
            host.transform.localPosition = new Vector3(0f, 1.6f, 0f);
            var source = host.AddComponent<AudioSource>();
            source.clip = clip;
            source.volume = Mathf.Clamp01(Plugin.Volume.Value);
            source.pitch = pitch;
            source.spatialBlend = 1f;
            source.dopplerLevel = 0f;
            source.rolloffMode = AudioRolloffMode.Linear;
            source.minDistance = 3f;
            source.maxDistance = 35f;
            if (player.movementAudio != null) source.outputAudioMixerGroup = player.movementAudio.outputAudioMixerGroup;
            source.Play();
            Destroy(host, clip.length / Mathf.Max(0.1f, pitch) + 0.5f);
        }

        // ===== splatter puddles =====
        private static readonly Queue<GameObject> splats = new Queue<GameObject>();

        /// <summary>
        /// The sphere is flattened to 0.012 thick, with a radius of 0.25–0.7 and the X axis
        /// stretched by 0.6–1.3. It is rotated so its up axis matches the surface normal, spun
        /// randomly, and lifted 0.008 off the surface so it does not flicker against it. 80% use
        /// the sauce material.
        /// </summary>
        internal static void AddSplat(Vector3 point, Vector3 normal)
        {
            // a squashed disc instead of a flat quad so it reads as a puddle from any angle
            GameObject go = GameObject.CreatePrimitive(PrimitiveType.Sphere);
            Collider c = go.GetComponent<Collider>();
            // Removing the collider keeps puddles out of raycasts, including later blobs' landing
            // tests.
            if (c != null) DestroyImmediate(c);
            go.name = "TikkaMasalaSplat";
            float radius = UnityEngine.Random.Range(0.25f, 0.7f);
            go.transform.position = point + normal * 0.008f;
            go.transform.rotation = Quaternion.FromToRotation(Vector3.up, normal) * Quaternion.Euler(0f, UnityEngine.Random.Range(0f, 360f), 0f);
            go.transform.localScale = new Vector3(radius * UnityEngine.Random.Range(0.6f, 1.3f), 0.012f, radius);
            var r = go.GetComponent<MeshRenderer>();
            r.sharedMaterial = UnityEngine.Random.value < 0.8f ? Mats.Sauce : Mats.Chunk;
            r.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off;
            // put it in the ship's local space so it stays with the ship while it is being hauled around
            try
            {
                var sor = StartOfRound.Instance;
                // Keeps its world position when reparented, so only the parent link changes.
                if (sor != null && sor.shipInnerRoomBounds != null && sor.shipInnerRoomBounds.bounds.Contains(point))
                    go.transform.SetParent(sor.elevatorTransform, true);
            }
            catch (Exception) { }
            // Each puddle expires on its own timer, at least 1 s. The oldest are evicted once the
            // count passes MaxSplats, which is floored at 1. Entries already destroyed by their
            // timer test as null and are skipped.
            splats.Enqueue(go);
            Destroy(go, Mathf.Max(1f, Plugin.SplatLifetime.Value));
            int max = Mathf.Max(1, Plugin.MaxSplats.Value);
            while (splats.Count > max)
            {
                GameObject old = splats.Dequeue();
                if (old != null) Destroy(old);
            }
        }
    }

    // A single chunk / droplet of vomit. Flies, falls, leaves a little puddle where it lands.
    internal class VomitBlob : MonoBehaviour
    {
        /// <summary>
        /// World-space speed in units per second, changed each frame by gravity.
        /// </summary>
        private Vector3 velocity;
        /// <summary>
        /// Seconds before a blob that never lands is removed.
        /// </summary>
        private float life = 5f;
        /// <summary>
        /// Layer mask for the landing raycast.
        /// </summary>
        private int mask;

        /// <summary>
        /// One in five blobs is a small cube chunk (0.05–0.09); the rest are sauce spheres
        /// (0.07–0.2). The vertical spread of −0.16 to 0.22 leans slightly upward, and the speed is
        /// 7–14 units per second. Without a round object the mask falls back to layer 0.
        /// </summary>
        internal static void Spawn(Vector3 mouth, Vector3 dir, Transform cam)
        {
            bool chunk = UnityEngine.Random.value < 0.2f;
            var primitive = chunk ? PrimitiveType.Cube : PrimitiveType.Sphere;
            GameObject go = GameObject.CreatePrimitive(primitive);
            // no physics on the particles themselves (ground collision is handled by the raycast)
            Collider col = go.GetComponent<Collider>();
            if (col != null) DestroyImmediate(col);
            go.name = "TikkaMasalaBlob";
            go.transform.position = mouth + cam.right * UnityEngine.Random.Range(-0.05f, 0.05f) + cam.up * UnityEngine.Random.Range(-0.05f, 0.05f);
            go.transform.rotation = UnityEngine.Random.rotation;
            float s = chunk ? UnityEngine.Random.Range(0.05f, 0.09f) : UnityEngine.Random.Range(0.07f, 0.2f);
            go.transform.localScale = Vector3.one * s;
            var r = go.GetComponent<MeshRenderer>();
            r.sharedMaterial = chunk ? Mats.Chunk : Mats.Sauce;
            r.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off;
            var blob = go.AddComponent<VomitBlob>();
            Vector3 spread = cam.right * UnityEngine.Random.Range(-0.22f, 0.22f) + cam.up * UnityEngine.Random.Range(-0.16f, 0.22f);
            blob.velocity = (dir + spread).normalized * UnityEngine.Random.Range(7f, 14f);
            blob.mask = StartOfRound.Instance != null ? StartOfRound.Instance.collidersAndRoomMaskAndDefault : (1 << 0);
        }

        /// <summary>
        /// Steps the blob by simple per-frame motion with gravity of 16. It casts along this
        /// frame's movement plus 0.06 of margin, so fast blobs cannot pass through thin surfaces.
        /// On a hit it lays a puddle and destroys itself even if the puddle throws.
        /// </summary>
        private void Update()
        {
            float dt = Time.deltaTime;
            velocity += Vector3.down * 16f * dt; // gravity
            Vector3 move = velocity * dt;
            float dist = move.magnitude;
            if (dist > 0 && Physics.Raycast(transform.position, move / dist, out RaycastHit hit, dist + 0.06f, mask, QueryTriggerInteraction.Ignore))
            {
                try { VomitRunner.AddSplat(hit.point, hit.normal); } catch (Exception) { }
                Destroy(gameObject);
                return;
            }
            transform.position += move;
            life -= dt;
            if (life <= 0f) Destroy(gameObject);
        }
    }
}
