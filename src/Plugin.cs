/*
 * A BepInEx plugin that shows a cigarette prop on the local character, animates it every
 * LateUpdate, and mirrors it onto other players through Photon. Update handles the F7, F8 and F9
 * hotkeys. LateUpdate ticks the local cigarette first and then the multiplayer sync. The sync
 * publishes the local state as one int custom property, polls the other players' properties every
 * 0.1 s, and builds or drops per-actor props on each remote character's right hand. The same
 * right-hand lookup serves the F9 diagnostic and remote prop placement.
 */
using System.Collections.Generic;
using BepInEx;
using BepInEx.Configuration;
using BepInEx.Logging;
using ExitGames.Client.Photon;
using Photon.Pun;
using Photon.Realtime;
using UnityEngine;
using UnityEngine.InputSystem;

internal static class SmokingModRightHandCheck
{
    /// <summary>
    /// Logs the right hand's path and world pose only on the frame F9 goes down. When no hand is
    /// found, Find has already logged the reason, so this returns silently.
    /// </summary>
    internal static void Tick(ManualLogSource logger)
    {
        // Comparing with true also covers a null Keyboard.current, so the method does nothing when
        // no keyboard is present.
        if (Keyboard.current?.f9Key.wasPressedThisFrame != true)
            return;
        Transform hand = Find(logger, "F9", out string source);
        if (hand == null)
            return;
        logger.LogInfo("F9: " + hand.name + " via " + source + " | path=" + FullPath(hand) + " | world position=" + hand.position.ToString("F4") + " | world quaternion=" + hand.rotation.ToString("F5") + " | world Euler degrees=" + hand.eulerAngles.ToString("F2"));
    }

    /// <summary>
    /// Resolves the hand on Character.localCharacter, using key only to label the warning shown
    /// when no local character exists yet.
    /// </summary>
    internal static Transform Find(ManualLogSource logger, string key, out string source)
    {
        source = "SkinnedMeshRenderer.bones";
        Character local = Character.localCharacter;
        if (local == null)
        {
            logger?.LogWarning(key + ": Local character is unavailable. Enter a playable scene and press " + key + " again.");
            return null;
        }

        return Find(local.transform, logger, key, out source);
    }

    /// <summary>
    /// Tries the renderers' bone lists first and then every transform, including inactive ones. The
    /// out parameter reports which search matched. A bone must also lie under root, because a bones
    /// array can reference transforms outside this hierarchy. Returns null when both searches fail,
    /// and warns only if a logger is given.
    /// </summary>
    internal static Transform Find(Transform root, ManualLogSource logger, string key, out string source)
    {
        source = "SkinnedMeshRenderer.bones";
        SkinnedMeshRenderer[] renderers = root.GetComponentsInChildren<SkinnedMeshRenderer>(true);
        Transform hand = null;
        foreach (SkinnedMeshRenderer renderer in renderers)
        {
            foreach (Transform bone in renderer.bones)
                if (IsRightHand(bone) && bone.IsChildOf(root))
                {
                    hand = bone;
                    break;
                }
            // The inner break only leaves the bone loop, so this stops the scan of further
            // renderers once the first match is taken.
            if (hand != null)
                break;
        }

        if (hand == null)
        {
            source = "Transform hierarchy";
            Transform[] transforms = root.GetComponentsInChildren<Transform>(true);
            foreach (Transform node in transforms)
                if (IsRightHand(node))
                {
                    hand = node;
                    break;
                }

            if (hand == null)
            {
                logger?.LogWarning(key + ": Hand_R under Arm_R/Elbow_R not found on " + FullPath(root) + ". Checked " + renderers.Length + " skinned renderers and " + transforms.Length + " transforms.");
                return null;
            }
        }
        return hand;
    }

    /// <summary>
    /// Only the exact chain Arm_R &gt; Elbow_R &gt; Hand_R matches, so a Hand_R under any other
    /// parent is ignored.
    /// </summary>
    private static bool IsRightHand(Transform bone) => bone != null && bone.name == "Hand_R" && bone.parent != null && bone.parent.name == "Elbow_R" && bone.parent.parent != null && bone.parent.parent.name == "Arm_R";

    /// <summary>
    /// Walks from the leaf up to the scene root and uses the stack to reverse the order. For
    /// example, Hand_R under Elbow_R, Arm_R and Player gives "Player/Arm_R/Elbow_R/Hand_R".
    /// </summary>
    private static string FullPath(Transform node)
    {
        Stack<string> names = new Stack<string>();
        for (Transform current = node; current != null; current = current.parent)
            names.Push(current.name);
        return string.Join("/", names.ToArray());
    }
}

namespace SmokingMod
{
    [BepInPlugin("MelvoVia.SmokingMod", "SmokingMod", "0.2.0")]
    public sealed class Plugin : BaseUnityPlugin
    {
        private readonly TestCigarette cigarette = new TestCigarette();
        private SmokingMultiplayer multiplayer;
        private ConfigEntry<float> mouthX;
        private ConfigEntry<float> mouthY;
        private ConfigEntry<float> mouthZ;
        private ConfigEntry<float> travelSeconds;

        private void Awake()
        {
            cigarette.BindSmoke(Config);
            multiplayer = new SmokingMultiplayer(Config, Logger);
            mouthX = Config.Bind("Smoking", "MouthOffsetX", 0.0f, "Offset along Head local X.");
            mouthY = Config.Bind("Smoking", "MouthOffsetY", 0.0f, "Offset along Head local Y.");
            mouthZ = Config.Bind("Smoking", "MouthOffsetZ", 0.0f, "Offset along Head local Z.");
            travelSeconds = Config.Bind("Smoking", "TravelSeconds", 0.45f, "Seconds for one full trip.");
        }

        private void LateUpdate()
        {
            // The values are read from the config entries every frame instead of being cached.
            Vector3 mouthOffset = new Vector3(mouthX.Value, mouthY.Value, mouthZ.Value);
            cigarette.UpdateSmoking(mouthOffset, travelSeconds.Value, Logger);
            cigarette.UpdateSmoke(Logger);
            // Remote props receive this client's offset and travel time, so they animate with
            // local settings rather than the sender's.
            multiplayer.Tick(cigarette, mouthOffset, travelSeconds.Value);
        }

        private void OnDestroy()
        {
            // Disposed before the local prop, so a nonzero published state is cleared while still
            // in the room.
            multiplayer?.Dispose();
            cigarette.Dispose();
        }

        private void Update()
        {
            SmokingModRightHandCheck.Tick(Logger);
            if (Keyboard.current?.f7Key.wasPressedThisFrame == true)
            {
                Logger.LogInfo("F7: Key press detected.");
                cigarette.Toggle(Logger);
            }
            if (Keyboard.current?.f8Key.wasPressedThisFrame == true)
                cigarette.ToggleSmoking(Character.localCharacter, Logger);
        }
    }

    /// <summary>
    /// Keeps one remote cigarette per other actor in the current Photon room, driven by each
    /// player's published state.
    /// </summary>
    internal sealed class SmokingMultiplayer : System.IDisposable
    {
        /// <summary>
        /// The value is 0 when hidden, otherwise (ViewID &lt;&lt; 1) | towardMouth.
        /// </summary>
        private const string StateKey = "MelvoVia.SmokingMod.state.v1";
        private readonly ConfigFile config;
        private readonly ManualLogSource logger;
        /// <summary>
        /// Keyed by actor number. The two collections below are scratch space, reused on every
        /// refresh.
        /// </summary>
        private readonly Dictionary<int, RemoteProp> props = new Dictionary<int, RemoteProp>();
        private readonly HashSet<int> visibleActors = new HashSet<int>();
        private readonly List<int> expiredActors = new List<int>();
        private Room room;
        /// <summary>
        /// Null means nothing has been published in the current room yet, which forces the first
        /// Publish to send.
        /// </summary>
        private int? sentState;
        private float nextPoll;

        internal SmokingMultiplayer(ConfigFile config, ManualLogSource logger) { this.config = config; this.logger = logger; }

        internal void Tick(TestCigarette local, Vector3 mouthOffset, float travelSeconds)
        {
            Room currentRoom = PhotonNetwork.InRoom ? PhotonNetwork.CurrentRoom : null;
            // Joining, leaving or switching rooms drops all remote props and resets the publish
            // state and poll timer.
            if (room != currentRoom)
            {
                ClearProps();
                room = currentRoom;
                sentState = null;
                nextPoll = 0f;
            }
            if (room == null)
                return;

            // Unscaled time keeps polling at 0.1 s even when the time scale changes.
            if (Time.unscaledTime >= nextPoll)
            {
                nextPoll = Time.unscaledTime + 0.1f;
                Publish(local);
                RefreshProps();
            }

            // Props animate every frame between polls. One whose character was destroyed is
            // skipped until the next refresh removes it.
            foreach (RemoteProp prop in props.Values)
                if (prop.Character != null)
                {
                    prop.Cigarette.UpdateSmoking(mouthOffset, travelSeconds, logger);
                    prop.Cigarette.UpdateSmoke(logger);
                }
        }

        /// <summary>
        /// Example: ViewID 1001 moving toward the mouth gives (1001 &lt;&lt; 1) | 1 = 2003, and
        /// hidden gives 0. The state is sent only when it changes. If SetCustomProperties returns
        /// false, sentState stays unchanged and the next poll retries.
        /// </summary>
        private void Publish(TestCigarette local)
        {
            Character character = Character.localCharacter;
            PhotonView view = character == null ? null : character.photonView;
            Photon.Realtime.Player player = PhotonNetwork.LocalPlayer;
            int state = 0;
            // A ViewID is published only for a visible cigarette on a character view the local
            // player owns.
            if (local.IsVisible && view != null && view.ViewID > 0 && view.Owner == player)
                state = (view.ViewID << 1) | (local.IsTowardMouth ? 1 : 0);
            if (state != sentState && player.SetCustomProperties(new Hashtable { [StateKey] = state }))
                sentState = state;
        }

        private void RefreshProps()
        {
            visibleActors.Clear();
            foreach (Photon.Realtime.Player remote in PhotonNetwork.PlayerListOthers)
            {
                if (remote.IsInactive || !remote.CustomProperties.TryGetValue(StateKey, out object value) || !(value is int state))
                    continue;
                // Values 0 and 1 carry no ViewID, so they mean hidden.
                if (state < 2)
                    continue;

                PhotonView view = PhotonView.Find(state >> 1);
                // Rejects views owned by someone else, views without a Character, and inactive
                // characters. The prop is then dropped below as expired.
                if (view == null || view.OwnerActorNr != remote.ActorNumber || !view.TryGetComponent(out Character character) || !character.gameObject.activeInHierarchy)
                    continue;

                int actor = remote.ActorNumber;
                // The prop is rebuilt when it is missing, when the character object changed, or
                // when the cigarette is no longer visible.
                if (!props.TryGetValue(actor, out RemoteProp prop) || prop.Character != character || !prop.Cigarette.IsVisible)
                {
                    RemoveProp(actor);
                    // A null logger and empty key keep this per-poll lookup from logging warnings.
                    Transform hand = SmokingModRightHandCheck.Find(character.transform, null, "", out _);
                    if (hand == null)
                        continue;
                    TestCigarette cigarette = new TestCigarette();
                    // On failure the new cigarette is disposed and the actor stays unlisted, so
                    // the next poll tries again.
                    if (!cigarette.ShowRemote(hand, logger))
                    {
                        cigarette.Dispose();
                        continue;
                    }
                    cigarette.BindSmoke(config);
                    prop = new RemoteProp(character, cigarette);
                    props.Add(actor, prop);
                }
                visibleActors.Add(actor);
                // The low bit carries the sender's direction, and a mismatch flips the local copy
                // to match.
                if (prop.Cigarette.IsTowardMouth != ((state & 1) != 0))
                    prop.Cigarette.ToggleSmoking(character, logger);
            }

            // Actors are collected first because removing from the dictionary while enumerating
            // its keys throws.
            expiredActors.Clear();
            foreach (int actor in props.Keys)
                if (!visibleActors.Contains(actor))
                    expiredActors.Add(actor);
            foreach (int actor in expiredActors)
                RemoveProp(actor);
        }

        private void RemoveProp(int actor)
        {
            if (props.Remove(actor, out RemoteProp prop))
                prop.Cigarette.Dispose();
        }

        private void ClearProps()
        {
            foreach (RemoteProp prop in props.Values)
                prop.Cigarette.Dispose();
            props.Clear();
        }

        public void Dispose()
        {
            // Publishes 0 so other clients remove this player's prop, but only if a nonzero state
            // was sent.
            if (PhotonNetwork.InRoom && sentState.GetValueOrDefault() != 0)
                PhotonNetwork.LocalPlayer.SetCustomProperties(new Hashtable { [StateKey] = 0 });
            ClearProps();
        }

        private sealed class RemoteProp
        {
            internal RemoteProp(Character character, TestCigarette cigarette) { Character = character; Cigarette = cigarette; }
            internal Character Character { get; }
            internal TestCigarette Cigarette { get; }
        }
    }
}
