// The example host: plays BONELAB's and MelonLoader's part. It loads the mod as the loader does, builds the
// player's rig, then runs the game's frames on commands read from standard input, a line each.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using BoneLib.BoneMenu;
using Il2CppSLZ.Marrow;
using LabFusion.Entities;
using LabFusion.Network;
using MelonLoader;
using UnityEngine;
using UnityEngine.SceneManagement;
using Object = UnityEngine.Object;

/// <summary>
/// Each instance is one game session: it owns the mod instance, a map from command names to
/// objects, and the rig transforms that player and aim move.
/// </summary>
public sealed class Host
{
    private readonly MelonMod _mod;
    /// <summary>
    /// Command names map to objects here: the rig, its parts and every box. A name keeps its entry
    /// after a scene load destroys its object, so lookups compare the object with null, which a
    /// destroyed object equals.
    /// </summary>
    private readonly Dictionary<string, GameObject> _objects = new();
    private readonly Transform _rig, _head, _left, _right;
    /// <summary>
    /// Passed as the build index and increased after each load, so the first scene, "Start", gets 0
    /// and the next load gets 1.
    /// </summary>
    private int _sceneIndex;

    public static void Main()
    {
        var host = new Host();
        string? line;
        while ((line = Console.ReadLine()) != null && host.Run(line)) { }
        // line is null only when input ran out, so a session that ends without quit still gets
        // OnApplicationQuit. After an explicit quit this is skipped, so quit never runs twice.
        if (line == null) host.Run("quit");
    }

    // Starts the game: the loader finds the mod through its assembly's MelonInfo, then the player's rig is placed.
    public Host()
    {
        // A game started afresh in the same process (the tests) keeps no rig or menu of an earlier one; LoadScene clears its objects.
        if (BoneLib.Player.RigManager != null) Object.Destroy(BoneLib.Player.RigManager.gameObject);
        // Page.Root is static and outlives the host, so without clearing it a second game in the
        // same process would list each menu element twice.
        Page.Root.Elements.Clear();
        Assembly.Load("LabFusion");
        var info = Assembly.Load("PhysicsRemover").GetCustomAttribute<MelonInfoAttribute>()!;
        Console.WriteLine($"Loading {info.Name} v{info.Version} by {info.Author}");
        _mod = (MelonMod)Activator.CreateInstance(info.SystemType)!;
        // Both init calls run before the new rig exists. The old rig's components were destroyed
        // above and so compare equal to null, which means the mod sees no rig at this point.
        _mod.OnInitializeMelon();
        _mod.OnLateInitializeMelon();

        var rig = new GameObject("RigManager");
        // LoadScene destroys only roots that are not marked as kept, so the rig and its parts
        // persist across scenes.
        Object.DontDestroyOnLoad(rig);
        _rig = rig.transform;
        _objects[rig.name] = rig;
        BoneLib.Player.RigManager = rig.AddComponent<RigManager>();
        // Placed relative to the rig: with the rig at the origin the head is at (0, 1.6, 0), the
        // left hand at (-0.3, 1.2, 0) and the right hand at (0.3, 1.2, 0).
        _head = RigPart("Head", 0, 1.6f);
        BoneLib.Player.Head = _head;
        BoneLib.Player.LeftHand = (_left = RigPart("LeftHand", -0.3f, 1.2f)).gameObject.AddComponent<Hand>();
        BoneLib.Player.RightHand = (_right = RigPart("RightHand", 0.3f, 1.2f)).gameObject.AddComponent<Hand>();
        BoneLib.Player.LeftController = new BaseController();
        BoneLib.Player.RightController = new BaseController();
        // Loaded last so that the mod's first OnSceneWasLoaded sees the complete rig and both
        // controllers.
        LoadScene("Start");
    }

    private Transform RigPart(string name, float x, float y)
    {
        var part = new GameObject(name).transform;
        part.SetParent(_rig);
        part.position = _rig.position + new Vector3(x, y, 0);
        _objects[name] = part.gameObject;
        return part;
    }

    private void LoadScene(string name)
    {
        // Each unkept root is destroyed with its children before the mod is told of the new scene,
        // so the mod never meets objects from the previous scene.
        foreach (var root in SceneManager.GetActiveScene().GetRootGameObjects()) Object.Destroy(root);
        _mod.OnSceneWasLoaded(_sceneIndex++, name);
        Console.WriteLine($"Scene '{name}' loaded");
    }

    /// <summary>
    /// One game frame: the update sees the input set by the current command, and then that input is
    /// cleared, so a key or button counts as pressed in exactly one frame.
    /// </summary>
    private void Frame()
    {
        _mod.OnUpdate();
        Input.KeysDown.Clear();
        foreach (var c in new[] { BoneLib.Player.LeftController!, BoneLib.Player.RightController! })
            c.PrimaryDown = c.SecondaryDown = c.ThumbStickDown = false;
    }

    // Runs one command; false once the game quits.
    public bool Run(string line)
    {
        // Runs of spaces collapse into one separator. Blank lines and lines starting with # are
        // skipped.
        string[] a = line.Split(' ', StringSplitOptions.RemoveEmptyEntries);
        if (a.Length == 0 || a[0].StartsWith('#')) return true;
        try
        {
            return Execute(a, line);
        }
        catch (Exception ex) when (ex is FormatException or IndexOutOfRangeException or ArgumentException or KeyNotFoundException)
        {
            // Only malformed commands land here, such as a bad number, a missing word, an unknown
            // key or an unknown name. The session goes on, and any other exception leaves Run.
            Console.WriteLine($"Cannot read '{line}': {ex.Message}");
            return true;
        }
    }

    private bool Execute(string[] a, string line)
    {
        // The invariant culture makes "0.5" parse the same under every locale. A missing word
        // throws IndexOutOfRangeException, which Run reports.
        float F(int i) => float.Parse(a[i], CultureInfo.InvariantCulture);
        Vector3 V(int i) => new(F(i), F(i + 1), F(i + 2));
        switch (a[0])
        {
            // Format is box NAME x y z sx sy sz, then optional rb, host and "under PARENT" in any
            // order. For example, "box crate 0 1 2 1 1 1 rb" places crate at (0, 1, 2) with a unit
            // box collider and a Rigidbody.
            case "box":
                int under = Array.IndexOf(a, "under");
                var parent = under > 0 ? Get(a[under + 1]).transform : null;
                var go = new GameObject(a[1]);
                // The position is set before parenting, so the given numbers are the world
                // position the object keeps.
                go.transform.position = V(2);
                go.AddComponent<BoxCollider>().size = V(5);
                if (a.Contains("rb")) go.AddComponent<Rigidbody>();
                if (a.Contains("host")) go.AddComponent<InteractableHost>();
                go.transform.SetParent(parent);
                _objects[a[1]] = go;
                Console.WriteLine($"{a[1]} placed at {go.transform.position}");
                break;
            case "push":
                var rb = Get(a[1]).GetComponent<Rigidbody>() ?? throw new ArgumentException($"{a[1]} has no Rigidbody");
                rb.velocity = V(2);
                break;
            case "player":
                _rig.position = V(1);
                Console.WriteLine($"Player at {_rig.position}");
                break;
            case "aim":
                // Format is aim PART x y z dx dy dz. For example, "aim right 0 1 0 0 0 1" puts the
                // right hand at (0, 1, 0), facing +z.
                var part = a[1] switch { "right" => _right, "left" => _left, "head" => _head, _ => throw new ArgumentException("aim right|left|head") };
                part.position = V(2);
                part.forward = V(5);
                break;
            case "key":
                // Case is ignored, so "key p" and "key P" press the same key. The key is down only
                // during the frame run right after.
                Input.KeysDown.Add(Enum.Parse<KeyCode>(a[1], true));
                Frame();
                break;
            case "button":
                // Any name that does not start with Left picks the right controller, and the
                // switch below rejects names that are not buttons.
                var side = a[1].StartsWith("Left") ? BoneLib.Player.LeftController! : BoneLib.Player.RightController!;
                switch (a[1])
                {
                    case "RightPrimary" or "LeftPrimary": side.PrimaryDown = true; break;
                    case "RightSecondary" or "LeftSecondary": side.SecondaryDown = true; break;
                    case "LeftStickClick" or "RightStickClick": side.ThumbStickDown = true; break;
                    default: throw new ArgumentException("no VR button " + a[1]);
                }
                Frame();
                break;
            case "frame":
                Frame();
                break;
            case "menu":
                PrintPage(Page.Root, "");
                break;
            case "click":
                // The rest of the raw line is the name, so names with spaces work. It must match
                // ElementName exactly.
                string name = line.Substring(line.IndexOf(' ') + 1).Trim();
                // The search goes depth-first through linked pages, so when names repeat, the
                // first match wins.
                var element = Elements(Page.Root).FirstOrDefault(e => e.ElementName == name) ?? throw new ArgumentException($"no menu element '{name}'");
                element.OnElementSelected();
                if (element is BoolElement b) Console.WriteLine($"{name}: {b.Value}");
                break;
            case "show":
                Show(a[1]);
                break;
            case "laser":
                // Only active objects are found, so an inactive laser root reads as none.
                var laser = GameObject.Find("PhysicsRemover_LaserRoot");
                var beam = laser?.GetComponent<LineRenderer>();
                if (laser == null || beam == null) { Console.WriteLine("Laser: none"); break; }
                var dot = laser.transform.Find("PhysicsRemover_TargetDot");
                Console.WriteLine($"Laser: beam {(beam.enabled ? "shown" : "hidden")} {beam.startColor} from {beam.GetPosition(0)} to {beam.GetPosition(1)}; " +
                    $"dot {(dot != null && dot.gameObject.activeSelf ? "shown at " + dot.position : "hidden")}");
                break;
            case "scene":
                LoadScene(a[1]);
                break;
            case "server":
                NetworkInfo.HasServer = a[1] == "on";
                Console.WriteLine("Server " + (NetworkInfo.HasServer ? "running" : "stopped"));
                break;
            // Format is netprop NAME ID. It gives the object a MarrowEntity, wraps it in a
            // NetworkProp for a new entity and registers that entity under ID, replacing any
            // entity already there.
            case "netprop":
                var entity = new NetworkEntity();
                new NetworkProp(entity, Get(a[1]).AddComponent<MarrowEntity>());
                NetworkEntityManager.IDManager.RegisteredEntities.IDEntityLookup[ushort.Parse(a[2])] = entity;
                break;
            case "receive":
                if (!MessageRelay.Receive(line.Substring(line.IndexOf(' ') + 1))) Console.WriteLine("Not a relayed message");
                break;
            case "quit":
                _mod.OnApplicationQuit();
                // Prints the laser after quitting, so the output shows what OnApplicationQuit left
                // of it.
                Execute(new[] { "laser" }, "laser");
                Console.WriteLine("Quit");
                return false;
            default:
                Console.WriteLine($"Unknown command '{a[0]}'");
                break;
        }
        return true;
    }

    /// <summary>
    /// A name whose object was destroyed, for example by a scene load, fails the same way as an
    /// unknown name.
    /// </summary>
    private GameObject Get(string name) => _objects.TryGetValue(name, out var go) && go != null ? go : throw new ArgumentException($"no object named '{name}'");

    private void Show(string name)
    {
        // Unlike Get, this reports unknown and destroyed names instead of throwing.
        if (!_objects.TryGetValue(name, out var go)) { Console.WriteLine($"No object named '{name}'"); return; }
        if (go == null) { Console.WriteLine($"{name}: gone"); return; }
        Console.WriteLine($"{name}: at {go.transform.position} rotation {go.transform.rotation}");
        foreach (var rb in go.GetComponentsInChildren<Rigidbody>(true))
            Console.WriteLine($"  {rb.name} Rigidbody: kinematic={rb.isKinematic} gravity={rb.useGravity} constraints={rb.constraints} " +
                $"velocity={rb.velocity} angular={rb.angularVelocity} collisions={rb.detectCollisions}");
    }

    /// <summary>
    /// Flattens the menu depth-first: each page link comes first, followed by everything its page
    /// holds.
    /// </summary>
    private static IEnumerable<Element> Elements(Page page) =>
        page.Elements.SelectMany(e => e is PageLinkElement link ? Elements(link.LinkedPage).Prepend(e) : new[] { e });

    private static void PrintPage(Page page, string indent)
    {
        Console.WriteLine($"{indent}[{page.Name}]");
        foreach (var e in page.Elements)
        {
            // A link prints as its page's header, nested two spaces deeper, rather than as an
            // element.
            if (e is PageLinkElement link) PrintPage(link.LinkedPage, indent + "  ");
            else Console.WriteLine($"{indent}  {e.ElementName}{(e is BoolElement b ? ": " + b.Value : "")}");
        }
    }
}
