/*
 * Drives the game scripts from text commands. The constructor builds a HUD, a message panel,
 * input, a player and two ships with two modules each, then puts the player into the first ship.
 * Each line goes to Run, which does one of three things: it sets Input axes and pressed buttons
 * for the coming frames, it sends trigger and collision messages straight to ship objects, or it
 * calls a ship method and prints the result. The step command advances time by running Engine
 * frames one at a time, stopping early once a scene is loaded. It then prints the HUD texts, the
 * panel and each ship's state.
 */
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using TALRARIO;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

namespace Example;

// Does the engine's part: builds the scene in code, stands in for the keyboard and the physics
// contacts, runs frames and prints what the screen shows.
public class Scene
{
    /// <summary>
    /// Printed for an unknown command and for a missing or unreadable argument.
    /// </summary>
    public const string COMMANDS = "commands: move X Y | turn R | action | step N | touch | part | board | "
        + "hit planet|asteroid|replicant | hit ship I | o2 on|off | food N | fuel N | crew N | burn N";

    private readonly TextWriter output;
    public readonly HudController hud;
    public readonly Text panelText;
    public readonly PlayerController player;
    public readonly ShipController hope;
    public readonly ShipController second;
    // The ship that the player is in, else the one last left.
    public ShipController ship;

    /// <summary>
    /// Order matters because AddComponent runs Awake at once, so each static instance is set as its
    /// object is made, and the HUD texts exist before any script can use them. The panel registers
    /// itself in Awake before panelName is assigned, so it is stored under the enum's default
    /// value, MESSAGE, which is the same key.
    /// </summary>
    public Scene(TextWriter output)
    {
        this.output = output;
        // Clears objects, time, input and the loaded scene from the static engine state, so each
        // Scene starts at time 0.
        Engine.Reset();
        new GameObject("GameManager").AddComponent<GameManager>();
        this.hud = new GameObject("HUD").AddComponent<HudController>();
        this.hud.shipNameText = NewText();
        this.hud.shipCrewText = NewText();
        this.hud.shipFuelText = NewText();
        this.hud.shipOxygenText = NewText();
        this.hud.infoMessageText = NewText();
        this.hud.fadeImage = new GameObject("Fade").AddComponent<Image>();
        // Alpha 0: the screen starts clear, and HudController.Fade raises the alpha from this
        // value.
        this.hud.fadeImage.color = new Color(0f, 0f, 0f, 0f);
        InfoPanel panel = new GameObject("MessagePanel").AddComponent<InfoPanel>();
        panel.panelName = InfoPanel.PanelName.MESSAGE;
        panel.text = this.panelText = NewText();
        new GameObject("PlayerInput").AddComponent<PlayerInput>();
        this.player = new GameObject("Player").AddComponent<PlayerController>();
        // The template is inactive, so Engine sends it no messages; copies made from it are named
        // Explosion(Clone), the name that Step counts.
        GameObject explosion = new GameObject("Explosion");
        explosion.SetActive(false);
        // Hope has two crew in its first module; the unnamed second ship sits 2 right and 0.1 up,
        // turned 4 degrees, with one crew in each module.
        this.hope = this.NewShip("A.G. Hope", new Vector3(0f, 0f), 0f, 2, explosion);
        this.second = this.NewShip(string.Empty, new Vector3(2f, 0.1f), 4f, 1, explosion);
        this.ship = this.hope;
        this.player.EnterShip(this.hope);
    }

    /// <summary>
    /// The ship the player is not in, or did not last leave; null once that ship is destroyed,
    /// because a destroyed Object compares equal to null, which is why the two-ship commands check
    /// it.
    /// </summary>
    private ShipController Other
    {
        get { return this.ship == this.hope ? this.second : this.hope; }
    }

    private static Text NewText()
    {
        return new GameObject("Text").AddComponent<Text>();
    }

    // As a ship generator would: the ship first, then its modules through AddModuleForInit.
    private ShipController NewShip(string shipName, Vector3 position, float angle, int firstModuleCrew, GameObject explosion)
    {
        GameObject go = new GameObject("Ship");
        go.transform.position = position;
        go.transform.rotation = Quaternion.Euler(new Vector3(0f, 0f, angle));
        // Volume starts at 0 rather than the component's default of 1; Step prints it for each
        // ship.
        go.AddComponent<AudioSource>().volume = 0f;
        ShipController ship = go.AddComponent<ShipController>();
        ship.shipName = shipName;
        ship.explosionPrefab = explosion;
        // Modules sit half a unit either side of the centre on the ship's local x, so on the
        // second ship their world positions follow its 4-degree turn.
        this.AddModule(ship, -0.5f, firstModuleCrew);
        this.AddModule(ship, 0.5f, 1);
        // Set after the modules are added, from the ship's own maximums: oxygen full, food at
        // half.
        ship.o2 = ship.maxO2;
        ship.food = ship.maxFood / 2f;
        return ship;
    }

    /// <summary>
    /// The module is parented and placed before AddModuleForInit, so the ship receives it already
    /// at local x with one fuel and the given crew. ShipModule requires a Collider2D, so
    /// AddComponent adds one first; Contact passes that collider.
    /// </summary>
    public void AddModule(ShipController ship, float x, int crewCount)
    {
        ShipModule module = new GameObject("Module").AddComponent<ShipModule>();
        module.transform.SetParent(ship.transform);
        module.transform.localPosition = new Vector3(x, 0f);
        module.transform.localRotation = Quaternion.identity;
        module.crewCount = crewCount;
        module.fuel = 1;
        ship.AddModuleForInit(module);
    }

    // Returns false once a scene is loaded: the program ends.
    public bool Run(string line)
    {
        // Empty entries are dropped, so a blank line gives no words; words[0] then throws
        // IndexOutOfRangeException, which the catch turns into the command list.
        string[] words = line.Split(' ', StringSplitOptions.RemoveEmptyEntries);
        try
        {
            // hit and o2 take their second word into the case label: hit ship 3 matches "hit ship"
            // and reads the impulse 3 from words[2]. A bare hit throws on words[1] and prints the
            // list.
            switch (words[0] == "hit" || words[0] == "o2" ? words[0] + " " + words[1] : words[0])
            {
                case "move":
                    // Axes persist because Engine clears only the pressed buttons after each
                    // frame, so a move holds until another move sets it back to 0.
                    Input.axes["Horizontal"] = Number(words[1]);
                    Input.axes["Vertical"] = Number(words[2]);
                    break;
                case "turn":
                    Input.axes["Rotation"] = Number(words[1]);
                    break;
                case "action":
                    // A press lasts one frame: it is seen during the next frame's FixedUpdate and
                    // then cleared. Two presses before one step count as one, because pressed is a
                    // set.
                    Input.pressed.Add("Action");
                    break;
                case "step":
                    // Step's result becomes Run's, so Program's loop ends once a scene is loaded.
                    return this.Step(int.Parse(words[1]));
                // When a when-guard fails the case does not match, so touch, part, board and hit
                // ship fall through to default and print the list.
                case "touch" when this.Other != null:
                case "part" when this.Other != null:
                    this.Contact(words[0] == "touch" ? "OnTriggerEnter2D" : "OnTriggerExit2D");
                    break;
                // Boarding needs the player outside any ship (no parent) and the other ship
                // present; this.ship changes first so later commands act on the boarded ship.
                case "board" when this.player.transform.parent == null && this.Other != null:
                    this.ship = this.Other;
                    this.player.EnterShip(this.ship);
                    break;
                case "hit planet":
                    this.Hit<PlanetController>("Planet");
                    break;
                case "hit asteroid":
                    this.Hit<AsteroidController>("Asteroid");
                    break;
                case "hit replicant":
                    this.Hit<ReplicantShipController>("Replicant");
                    break;
                // Each ship receives the collision naming the other ship as the body, with the
                // same impulse, so OnCollisionEnter2D runs once on each side.
                case "hit ship" when this.Other != null:
                    this.Hit(this.Other.gameObject, this.ship, Number(words[2]));
                    this.Hit(this.ship.gameObject, this.Other, Number(words[2]));
                    break;
                case "o2 on":
                    this.ship.StartO2Supply();
                    break;
                case "o2 off":
                    this.ship.StopO2Supply();
                    break;
                case "food":
                    this.ship.RefillFood(Number(words[1]));
                    this.output.WriteLine("food " + this.ship.food);
                    break;
                case "crew":
                    // AddCrewMember's result picks the line: the new CrewCount, or crew refused.
                    this.output.WriteLine(this.ship.AddCrewMember(int.Parse(words[1])) ? "crew " + this.ship.CrewCount : "crew refused");
                    break;
                case "fuel":
                    this.ship.RefillFuel(int.Parse(words[1]));
                    this.output.WriteLine("fuel " + this.ship.Fuel);
                    break;
                case "burn":
                    this.ship.RemoveFuel(int.Parse(words[1]));
                    this.output.WriteLine("fuel " + this.ship.Fuel);
                    break;
                default:
                    this.output.WriteLine(COMMANDS);
                    break;
            }
        }
        catch (Exception e) when (e is FormatException or IndexOutOfRangeException)
        {
            // Only these two exception types land here; any other exception from the scripts
            // leaves Run, and Main does not catch it.
            this.output.WriteLine(COMMANDS);
        }
        return true;
    }

    /// <summary>
    /// Parsed with the invariant culture so a dot is the decimal mark on any machine; text that is
    /// not a number throws FormatException, which Run catches.
    /// </summary>
    private static float Number(string word)
    {
        return float.Parse(word, CultureInfo.InvariantCulture);
    }

    // The facing modules of the two ships, the nearest pair, touch or part: both get the message.
    private void Contact(string message)
    {
        // Pairs one module of Hope with one of the second ship (four pairs with two modules each),
        // orders them by x-y distance and keeps the closest. It uses hope and second rather than
        // this.ship, so it works whichever ship the player is in.
        var facing = (from a in this.hope.GetComponentsInChildren<ShipModule>()
                      from b in this.second.GetComponentsInChildren<ShipModule>()
                      let d = a.transform.position - b.transform.position
                      orderby new Vector2(d.x, d.y).magnitude
                      select new { a, b }).First();
        // Each side receives the other's collider, the argument that OnTriggerEnter2D and
        // OnTriggerExit2D take; ShipModule then looks up the ShipModule on that collider's object.
        facing.a.gameObject.SendMessage(message, facing.b.GetComponent<Collider2D>());
        facing.b.gameObject.SendMessage(message, facing.a.GetComponent<Collider2D>());
    }

    // A new body of that kind strikes the player's ship.
    private void Hit<T>(string name) where T : MonoBehaviour
    {
        // Each hit makes a new object named after its kind, carrying a T, and strikes with impulse
        // 0.
        this.Hit(new GameObject(name).AddComponent<T>().gameObject, this.ship, 0f);
    }

    /// <summary>
    /// The single contact is placed at the target's centre. SendMessage reaches the components on
    /// the ship's own object, not its modules.
    /// </summary>
    private void Hit(GameObject body, ShipController target, float impulse)
    {
        Vector3 point = target.transform.position;
        ContactPoint2D contact = new ContactPoint2D { point = new Vector2(point.x, point.y), normalImpulse = impulse };
        target.gameObject.SendMessage("OnCollisionEnter2D", new Collision2D { gameObject = body, contacts = new[] { contact } });
    }

    private bool Step(int frames)
    {
        // Frames run one at a time, so a scene loaded mid-step stops the loop: step 100 with a
        // load in frame 30 runs 30 frames. The state is printed even when no frame runs.
        for (int frame = 0; frame < frames && SceneManager.loadedScene == null; frame++)
        {
            Engine.Run(1);
        }
        // Time moves 0.02 s per frame, so step 50 adds 1.00; explosions counts objects named
        // Explosion(Clone) that are still in the scene.
        this.output.WriteLine("t {0:0.00} | {1} | {2} | {3} | {4} | fade {5:0.00} | explosions {6}", Time.time,
            this.hud.shipNameText.text, this.hud.shipCrewText.text, this.hud.shipFuelText.text, this.hud.shipOxygenText.text,
            this.hud.fadeImage.color.a, Engine.objects.Count(go => go.name == "Explosion(Clone)"));
        this.Show("info", this.hud.infoMessageText);
        this.Show("panel", this.panelText);
        // A ship destroyed during these frames equals null and is skipped, so only surviving ships
        // get a line.
        foreach (ShipController ship in new[] { this.hope, this.second }.Where(ship => ship != null))
        {
            AudioSource sound = ship.GetComponent<AudioSource>();
            // The angle is eulerAngles.z, in 0 to 360. modules counts the ShipModules in the
            // ship's hierarchy (none for an inactive ship), and on is added while switchedOn is
            // true.
            this.output.WriteLine("{0}: at ({1:0.00}, {2:0.00}) {3:0.0}° velocity ({4:0.00}, {5:0.00}) spin {6:0.0} "
                + "sound {7:0.00}/{8:0.00} scale {9:0.00} modules {10}{11}", ship.shipName, ship.transform.position.x,
                ship.transform.position.y, ship.transform.rotation.eulerAngles.z, ship.rigidbody2D.velocity.x,
                ship.rigidbody2D.velocity.y, ship.rigidbody2D.angularVelocity, sound.volume, sound.pitch,
                ship.transform.localScale.x, ship.GetComponentsInChildren<ShipModule>().Length, ship.switchedOn ? " on" : "");
        }
        if (SceneManager.loadedScene != null)
        {
            this.output.WriteLine("scene " + SceneManager.loadedScene + " loaded");
        }
        return SceneManager.loadedScene == null;
    }

    /// <summary>
    /// Prints only a non-empty text, with its colour as RGBA and line breaks shown as " / ", so
    /// each message stays on one output line.
    /// </summary>
    private void Show(string place, Text text)
    {
        if (text.text != string.Empty)
        {
            this.output.WriteLine("{0} {1}: {2}", place, text.color, text.text.Replace("\n", " / "));
        }
    }
}
