// The start: the host's part that the game and BepInEx play around the plug-in, on the stand-ins in
// stubs/. It makes the URP shaders and the main camera available, a Photon room with the local player
// and one other, a character for each, loads the plug-in as BepInEx would and runs frames driven by
// lines on standard input.
using System;
using BepInEx;
using ExitGames.Client.Photon;
using Photon.Pun;
using Photon.Realtime;
using UnityEngine;
using UnityEngine.InputSystem;

namespace SmokingMod.Example;

public sealed class Host
{
    // The player property that each copy of the plug-in publishes its state under.
    public const string StateKey = "MelvoVia.SmokingMod.state.v1";
    private const int FramesPerSecond = 60;
    private GameObject? pluginObject;

    public Host(string configPath)
    {
        Paths.ConfigPath = configPath;
        foreach (string shader in new[] { "Universal Render Pipeline/Unlit", "Universal Render Pipeline/Lit", "Universal Render Pipeline/Particles/Unlit" })
            if (Shader.Find(shader) == null)
                new Shader(shader);
        GameObject camera = new GameObject("Main Camera");
        camera.transform.localPosition = new Vector3(0f, 1.6f, -2f);
        Camera.main = camera.AddComponent<Camera>();
        Keyboard.current = Keyboard;
        PhotonNetwork.LocalPlayer = LocalPlayer;
        PhotonNetwork.CurrentRoom = new Room(LocalPlayer, OtherPlayer);
        LocalCharacter = MakeCharacter("Local", LocalPlayer, 1001, 0f);
        OtherCharacter = MakeCharacter("Other", OtherPlayer, 2001, 1.5f);
        Character.localCharacter = LocalCharacter;
    }

    public Keyboard Keyboard { get; } = new Keyboard();
    public Player LocalPlayer { get; } = new Player(1);
    public Player OtherPlayer { get; } = new Player(2);
    public Character LocalCharacter { get; }
    public Character OtherCharacter { get; }
    public GameObject? LocalCigarette => ShownCigarette(LocalCharacter);
    public GameObject? OtherCigarette => ShownCigarette(OtherCharacter);
    public object? PublishedState => LocalPlayer.CustomProperties.TryGetValue(StateKey, out object? state) ? state : null;

    public static void Main()
    {
        Host host = new Host(Paths.ConfigPath);
        host.Load();
        for (string? line; (line = Console.ReadLine()) != null;)
        {
            if (!host.Run(line))
                Console.WriteLine("Unknown line: " + line);
            Console.WriteLine(host.Status());
        }
        host.Unload();
        Console.WriteLine("Unloaded; published state " + (host.PublishedState ?? "none"));
    }

    // As BepInEx loads a plug-in: a GameObject of its own, whose AddComponent runs the constructor
    // and Awake.
    public void Load()
    {
        pluginObject = new GameObject("SmokingMod");
        pluginObject.AddComponent<Plugin>();
    }

    public void Unload() => UnityEngine.Object.Destroy(pluginObject);

    // F7, F8 and F9 press their key for one frame; the peer lines publish what the other player's
    // copy of the plug-in would. Either is followed by one second of frames.
    public bool Run(string line)
    {
        int otherState = OtherCharacter.photonView!.ViewID << 1;
        KeyControl? key = line switch { "F7" => Keyboard.f7Key, "F8" => Keyboard.f8Key, "F9" => Keyboard.f9Key, _ => null };
        int? peerState = line switch { "peer hand" => otherState, "peer mouth" => otherState | 1, "peer off" => 0, _ => null };
        if (key == null && peerState == null)
            return false;
        if (key != null)
            key.wasPressedThisFrame = true;
        if (peerState != null)
            OtherPlayer.SetCustomProperties(new Hashtable { [StateKey] = peerState.Value });
        RunSecond();
        return true;
    }

    public void RunSecond()
    {
        for (int frame = 0; frame < FramesPerSecond; ++frame)
        {
            Time.deltaTime = 1f / FramesPerSecond;
            Time.unscaledTime += Time.deltaTime;
            pluginObject!.SendMessage("Update");
            pluginObject.SendMessage("LateUpdate");
            Keyboard.f7Key.wasPressedThisFrame = Keyboard.f8Key.wasPressedThisFrame = Keyboard.f9Key.wasPressedThisFrame = false;
        }
    }

    public string Status()
    {
        GameObject? local = LocalCigarette;
        return "Status: local cigarette " + (local == null ? "hidden" : "shown at " + local.transform.position.ToString("F3"))
            + " | mouth at " + Mouth(LocalCharacter).ToString("F3") + " | published state " + (PublishedState ?? "none")
            + " | other hand: " + (OtherCigarette == null ? "no cigarette" : "cigarette");
    }

    public static Vector3 Mouth(Character character) => character.transform.Find("Torso/Head/Face/Mouth Card")!.position;

    // The plug-in parents its prop to Hand_R under this name; a hidden one counts as none.
    private static GameObject? ShownCigarette(Character character)
    {
        Transform? prop = character.transform.Find("Torso/Arm_R/Elbow_R/Hand_R/SmokingMod_Cigarette");
        return prop != null && prop.gameObject.activeInHierarchy ? prop.gameObject : null;
    }

    // The names the plug-in looks up, at 1/16 scale under Torso as a game's rig may have it, so that
    // its world-unit offsets are cigarette-sized. Facing +Z, the head above the torso, the right arm
    // out to the side.
    private static Character MakeCharacter(string name, Player owner, int viewId, float x)
    {
        GameObject root = new GameObject(name);
        root.transform.localPosition = new Vector3(x, 0f, 0f);
        Transform torso = Bone("Torso", root.transform, new Vector3(0f, 1.1f, 0f));
        torso.localScale = new Vector3(0.0625f, 0.0625f, 0.0625f);
        Transform head = Bone("Head", torso, new Vector3(0f, 7f, 0f));
        Bone("Mouth Card", Bone("Face", head, new Vector3(0f, 0.5f, 1.6f)), new Vector3(0f, -0.5f, 0.1f));
        Bone("HeadMesh", head, new Vector3(0f, 1f, 0f)).gameObject.AddComponent<MeshRenderer>().localBounds = new Bounds(default, new Vector3(3.4f, 4f, 3.4f));
        Transform arm = Bone("Arm_R", torso, new Vector3(2.5f, 5f, 0f));
        Transform elbow = Bone("Elbow_R", arm, new Vector3(4.5f, -1f, 0f));
        Transform hand = Bone("Hand_R", elbow, new Vector3(4f, -1f, 0f));
        root.AddComponent<SkinnedMeshRenderer>().bones = [torso, head, arm, elbow, hand];
        PhotonView view = root.AddComponent<PhotonView>();
        view.ViewID = viewId;
        view.Owner = owner;
        return root.AddComponent<Character>();
    }

    private static Transform Bone(string name, Transform parent, Vector3 localPosition)
    {
        Transform bone = new GameObject(name).transform;
        bone.SetParent(parent, false);
        bone.localPosition = localPosition;
        return bone;
    }
}
