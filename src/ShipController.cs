/*
 * Runs a 2D ship built from child ShipModule components. FixedUpdate reads PlayerInput to steer
 * with a capped velocity and spin, handles the action button to dock or leave, sends stats to the
 * HUD and drains oxygen while the ship is switched on. Capacities for oxygen, food, fuel and crew
 * grow with the module count. Docking moves the other ship's modules under this transform and adds
 * its goods, so it raises every limit. hasInputControll, set by GainControl and cleared by
 * ReleaseControl, gates steering, docking and the player-facing messages. Collisions start
 * TakeDamage coroutines, which cost a crew member or, with no crew left, run DestroyShip.
 */
using System.Collections;
using System.Collections.Generic;
using System;
using UnityEngine;

namespace TALRARIO
{
    [RequireComponent(typeof(Rigidbody2D))]
    [RequireComponent(typeof(Collider2D))]
    public class ShipController : MonoBehaviour
    {

        private PlayerInput playerInput;
        /// <summary>
        /// A ship-to-ship contact only hurts when its normal impulse is above this value, as
        /// checked in OnCollisionEnter2D.
        /// </summary>
        public float SHIP_CONTACT_TOLERANCE = 8f;
        public float maxForwardSpeed = 5f;
        public float acceleration = 1f;
        public float maxRotationSpeed = 60f;
        public float rotationAcceleration = 2f;
        /// <summary>
        /// Filled from the children in Awake and grown by Dock and AddModuleForInit. Every max
        /// value below is derived from its count.
        /// </summary>
        private List<ShipModule> modules = new List<ShipModule>();
        public float invulnerabiltyTime = 1.5f;
        public Rigidbody2D rigidbody2D;
        public float maxO2
        {
            // Scales linearly with modules, for example 4 modules give 6 units of oxygen.
            get { return this.modules.Count * 1.5f; }
        }
        public float maxFood
        {
            get { return this.modules.Count * 20f; }
        }
        public int maxFuel
        {
            get { return this.modules.Count * 2; }
        }
        public int maxCrewCount
        {
            get { return this.modules.Count * 2; }
        }
        public int Fuel { get { return this.fuel; } }
        public int CrewCount { get { return this.crewCount; } }
        public float O2 { get { return this.o2; } }
        public bool IsInRefillMode { get { return this.refillMode; } }

        public GameObject explosionPrefab;
        /// <summary>
        /// Public so another ship can read these goods in TakeShipGoods when the two merge.
        /// </summary>
        public int fuel;
        public float o2;
        public float food;
        private float currentForwardSpeed;
        private bool hasInputControll;
        /// <summary>
        /// Starts at 0. TakeDamage ignores crew loss for invulnerabiltyTime seconds after the last
        /// hit that counted.
        /// </summary>
        private float lastDamageTime;
        private readonly string[] SHIP_NAMES = new[]{ "Retribution", "The Colossus", "Crusher", "The Promise", "The Paladin", "B.S. Revolution",
            "STS Harmony", "B.C. Ravager", "B.C. Thunderstorm", "STS Invictus", "Thunderbird", "Andromeda", "Albatross", "Leviathan", "The Jellyfish",
            "SSE Gladiator", "C.S. Priestess", "USS Cyclopse", "B.C. Nostradamus", "SSE Falcon", "Tortoise", "Silent Watcher", "Liberator", "Torment",
            "Close Encounter", "ISS Dispatcher", "STS Endeavor", "USS Dark Phoenix", "C.S. Sandra", "HWSS Ares" };

        /// <summary>
        /// An empty name is the sentinel that makes Start pick a random entry from SHIP_NAMES.
        /// </summary>
        public string shipName = string.Empty;

        /// <summary>
        /// Oxygen only drains while this is true. Dock also requires it on the partner ship.
        /// </summary>
        public bool switchedOn;
        public int crewCount;
        /// <summary>
        /// When true, ComputeO2DepletionPerSecond subtracts a per-module refill rate.
        /// </summary>
        private bool refillMode;
        /// <summary>
        /// While true, every physics step pushes name, crew, fuel and oxygen to the HUD.
        /// </summary>
        private bool isHudFocus;
        private AudioSource source;

        void Awake()
        {
            this.rigidbody2D = GetComponent<Rigidbody2D>();
            // Modules are gathered here, so the max values are already valid by the time Start and
            // FixedUpdate run.
            this.modules.AddRange(GetComponentsInChildren<ShipModule>());
            this.source = GetComponent<AudioSource>();
        }

        void Start()
        {
            this.playerInput = PlayerInput.instance;
            if (this.shipName == string.Empty)
            {
                this.shipName = SHIP_NAMES[UnityEngine.Random.Range(0, SHIP_NAMES.Length)];
            }
        }

        protected bool IsMoveInput
        {
            // True whenever the move vector is non-zero within float tolerance.
            get { return !Mathf.Approximately(playerInput.MoveInput.sqrMagnitude, 0f); }
        }

        /// <summary>
        /// Above this speed the action button neither leaves the ship nor does anything else unless
        /// a dock is possible.
        /// </summary>
        public const float SHIP_MAX_SPEED_TO_DETACH = 2f;

        void FixedUpdate()
        {
            if (this.hasInputControll)
            {
                if (playerInput.ActionInput)
                {
                    // CanDock also sets the HUD docking message, so this check refreshes the
                    // message on every press.
                    if (IsDocking() && this.CanDock()) // try dock
                    {
                        bool success = this.Dock();
                        if (!success)
                        {
                            // A dock refused because the partner is missing or powered off drops
                            // the player out of the ship. This matches the E.V.A. warning CanDock
                            // shows.
                            PlayerController.instance.LeaveShip(this);
                        }
                    }
                    else if (!this.IsDocking()) // leave ship
                    {
                        if (this.rigidbody2D.velocity.magnitude < SHIP_MAX_SPEED_TO_DETACH)
                        {
                            PlayerController.instance.LeaveShip(this);
                        }
                    }
                }
                // Steering runs on every controlled physics step, whether or not the action button
                // was pressed.
                MoveShip();
            }

            if (isHudFocus)
            {
                HudController hud = HudController.instance;
                hud.SetShipName(this.shipName);
                hud.SetShipCrew(this.crewCount);
                hud.SetShipFuel(this.fuel);
                // The rate is sent per minute with its sign flipped, so a loss shows as negative.
                // For example, 6 crew without refill drain 0.2 per second, which is sent as -12.
                hud.SetShipOxygen(this.o2, maxO2, - ComputeO2DepletionPerSecond() * 60f);
            }

            if (this.switchedOn)
            {
                this.o2 -= this.ComputeO2DepletionPerSecond() * Time.fixedDeltaTime;
                if (this.o2 < 0)
                {
                    this.o2 = 0;
                    // Once o2 is clamped to zero, crew keep draining it below zero. As a result
                    // one crew member dies on each physics step until crewCount reaches 0, and the
                    // message repeats on each of those steps.
                    KillCrewMember();
                    if (hasInputControll)
                    {
                        InfoPanel.GetInstance(InfoPanel.PanelName.MESSAGE).SetColor(Color.red);
                        InfoPanel.GetInstance(InfoPanel.PanelName.MESSAGE).ShowMessage("O2 SHORTAGE\nAll " + shipName + " crew deceased", 2000f);
                    }
                }
            }
        }

        void MoveShip()
        {
            // Acceleration is added once per physics step and is not scaled by time. With
            // acceleration 1 and maxForwardSpeed 5, full input reaches the cap in five steps.
            Vector2 moveInput = this.playerInput.MoveInput;
            //not allow faster diagonal input speed
            if (moveInput.sqrMagnitude > 1)
                moveInput.Normalize();

            this.rigidbody2D.velocity += moveInput * acceleration;
            if (this.rigidbody2D.velocity.magnitude > this.maxForwardSpeed)
            {
                // The velocity is rescaled to exactly maxForwardSpeed and keeps its direction.
                this.rigidbody2D.velocity = this.rigidbody2D.velocity.normalized * this.maxForwardSpeed;
            }

            // Both sound values follow speed as a fraction of the cap. Volume runs from 0 to 0.7,
            // and pitch from 1 to 3.5 (1 + 1/0.4).
            this.source.volume = Mathf.Clamp(this.rigidbody2D.velocity.magnitude / this.maxForwardSpeed, 0f, 1f) * 0.7f;
            this.source.pitch = 1f + Mathf.Clamp(this.rigidbody2D.velocity.magnitude / this.maxForwardSpeed, 0f, 1f) / 0.4f;

            //ship rotation
            this.rigidbody2D.angularVelocity -= this.playerInput.Rotation * this.rotationAcceleration;

            // Rotation input is subtracted, so a positive Rotation gives negative angular
            // velocity, which Unity treats as clockwise.
            if (Math.Abs(this.rigidbody2D.angularVelocity) > maxRotationSpeed)
            {
                // Dividing by the absolute value leaves only the sign (±1), so the spin is capped
                // in either direction.
                this.rigidbody2D.angularVelocity = this.rigidbody2D.angularVelocity / Mathf.Abs(this.rigidbody2D.angularVelocity) * this.maxRotationSpeed;
            }
        }

        /// <summary>
        /// Returns the live list itself, so any change by a caller changes the ship's modules.
        /// </summary>
        internal List<ShipModule> GetModules()
        {
            return modules;
        }
        /// <summary>
        /// Powering on also gives the ship HUD focus and powers every module.
        /// </summary>
        public void SwitchOn()
        {
            this.switchedOn = true;
            this.isHudFocus = true;
            foreach (ShipModule module in modules)
            {
                module.SwitchOn();
            }
        }
        /// <summary>
        /// True only while some module is docking and every module's partner is either absent or
        /// switched on. A ship that is not docking gives false.
        /// </summary>
        public bool AreDockingShipsSwitchedOn()
        {
            if (IsDocking())
            {
                bool allShipsSwitchedOn = true;
                foreach (ShipModule module in modules)
                {
                    allShipsSwitchedOn = allShipsSwitchedOn && (module.GetDockingShip() == null || module.GetDockingShip().switchedOn);
                }
                return allShipsSwitchedOn;
            }
            return false;
        }
        /// <summary>
        /// True as soon as any one module reports it is docking.
        /// </summary>
        public bool IsDocking()
        {
            foreach (ShipModule module in modules)
            {
                if (module.IsDocking())
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Returns false and hides the message only when a docking module refuses. Otherwise it
        /// returns true and picks the message from the combined power state of this ship, its
        /// partners and every module.
        /// </summary>
        public bool CanDock()
        {
            bool allShipsSwitchedOn = switchedOn && AreDockingShipsSwitchedOn();
            
            foreach (ShipModule module in modules)
            {
                if (module.IsDocking() && !module.CanDock())
                {
                    ToggleDockingMessage(false, false);
                    return false;
                }
                allShipsSwitchedOn = allShipsSwitchedOn && module.IsSwitchedOn();
            }

            ToggleDockingMessage(true, allShipsSwitchedOn);
            return true;
        }

        public void ToggleDockingMessage(bool enabled, bool allSwitchedOn)
        {
            if (enabled)
            {
                if (allSwitchedOn)
                {
                    HudController.instance.ShowInfoMessage("DOCKING MODE ON");
                }
                else
                {
                    HudController.instance.ShowInfoMessage("WARNING: SHIP POWERED OFF\nE.V.A. REQUIRED");
                }
            }
            else
            {
                HudController.instance.HideInfoMessage();
            }
        }

        /// <summary>
        /// When several modules are docking, the partner found last in the loop is the one merged.
        /// A missing or powered-off partner returns false before anything changes.
        /// </summary>
        public bool Dock()
        {
            //gather all docking modules and pick the last one
            ShipController dockingShip = null;
            foreach (ShipModule module in modules)
            {
                if (module.IsDocking())
                {
                    dockingShip = module.GetDockingShip();
                }
            }

            //check validity of docking ship and if crew is switched on
            if (dockingShip == null || !dockingShip.switchedOn)
            {
                return false;
            }

            HudController.instance.ShowInfoMessage("DOCKING SUCCESSFUL", 0.5f, Color.white);

            //unlink modules from current ship
            foreach (ShipModule module in modules)
            {
                // Current modules are reset before the merge so none keeps its old docking link.
                module.ResetAfterDocking();
            }

            //take modules of docked ship
            ShipModule[] dockingShipModules = dockingShip.GetComponentsInChildren<ShipModule>();

            // The offset is the fractional part of the first module's local position. For example,
            // (3.25, -1) rounds to (3, -1), which leaves an offset of (0.25, 0).
            Vector3 lastPosition = modules[0].transform.localPosition;
            Vector3 offset = lastPosition - new Vector3(Mathf.RoundToInt(lastPosition.x), Mathf.RoundToInt(lastPosition.y), 0);

            //2nd ship is bigger then primary. Then take its name
            // exception is player's starting spaceship
            if (dockingShipModules.Length >= this.modules.Count
                && (dockingShipModules.Length > this.modules.Count
                    || dockingShip.shipName == "A.G. Hope"
                   )
                )
            {
                // The other ship's name is taken when it has strictly more modules, or the same
                // count and the name "A.G. Hope". With 3 modules against 3 of another name, this
                // ship keeps its name.
                this.shipName = dockingShip.shipName;
            }

            GameObject go = dockingShip.gameObject;
            
            // The partner's controller, collider and rigidbody are removed and its object hidden.
            // Its modules are reparented below. TakeShipGoods still reads this component, since
            // Unity applies Destroy later in the frame.
            UnityEngine.Object.Destroy(dockingShip);
            UnityEngine.Object.Destroy(go.GetComponent<CompositeCollider2D>());
            UnityEngine.Object.Destroy(go.GetComponent<Rigidbody2D>());
            go.SetActive(false);

            foreach (ShipModule module in dockingShipModules)
            {
                module.transform.SetParent(this.transform);
                //round module positions, since they cannot be on fractions
                Vector3 localModulePosition = module.transform.localPosition - offset;
                // SetParent keeps world position, so the local position is snapped to this ship's
                // grid. For example, with offset (0.25, 0), a module at (0.9, 4.1) becomes (0.65,
                // 4.1), rounds to (1, 4), and ends at (1.25, 4).
                module.transform.localPosition = new Vector3(Mathf.RoundToInt(localModulePosition.x), Mathf.RoundToInt(localModulePosition.y), 0f) + offset;
                // Incoming modules are reset like this ship's own, so they carry no link from the
                // old ship.
                module.ResetAfterDocking();
                this.modules.Add(module);
            }

            //take ship parts and resources of second ship
            this.TakeShipGoods(dockingShip);

            //round all angles to 90 degree multiple
            foreach (ShipModule module in modules)
            {
                // Each angle is snapped to the nearest multiple of 90. For example, 88 becomes 90
                // and 179 becomes 180.
                Vector3 rotation = module.transform.localRotation.eulerAngles;
                rotation = new Vector3(0,0, Mathf.RoundToInt(rotation.z / 90f) * 90);
                module.transform.localRotation = Quaternion.Euler(rotation);
            }

            // The merged module layout changed, so the rigidbody is moved back to the middle of
            // all modules.
            RecalculateCenter();

            return true;
        }
        /**
         * Take all goods of dockingship.
         */
        public void TakeShipGoods(ShipController dockingShip)
        {
            // Goods are summed directly with no clamp to the new max values.
            this.fuel += dockingShip.fuel;
            this.o2 += dockingShip.o2;
            this.food += dockingShip.food;
            this.crewCount += dockingShip.crewCount;
            if (dockingShip.fuel != 0)
            {
                GameManager.instance.OnShipFuelChange();
            }
        }
        /**
         * used only in initialisation
         */
        public void AddModuleForInit(ShipModule shipModule)
        {
            // Adds the module's fuel and crew to the ship's totals, but not oxygen or food.
            this.modules.Add(shipModule);
            this.fuel += shipModule.fuel;
            this.crewCount += shipModule.crewCount;
            if (shipModule.fuel != 0)
            {
                GameManager.instance.OnShipFuelChange();
            }
        }
        public void RefillFood(float newFood)
        {
            // Clamped to capacity, so a refill past maxFood is cut off.
            this.food = Mathf.Min(maxFood, this.food + newFood);
        }
        public void RefillFuel(int newFuel)
        {
            // Clamped to capacity like food, but it always notifies GameManager of the fuel
            // change.
            this.fuel = Mathf.Min(maxFuel, this.fuel + newFuel);
            GameManager.instance.OnShipFuelChange();
        }
        public void SetRefillEnabled(bool enabled)
        {
            this.refillMode = enabled;
        }

        public bool AddCrewMember(int count)
        {
            // All or nothing. For example, 4 modules allow 8 crew, so adding 2 to 7 is rejected
            // and nothing changes.
            if (this.crewCount + count <= maxCrewCount)
            {
                this.crewCount += count;
                return true;
            }
            return false;
        }

        public void RecalculateCenter()
        {
            Vector3 center = Vector3.zero;
            //find  center
            foreach (ShipModule module in this.modules)
            {
                center += module.transform.localPosition;
            }
            // An empty module list would divide by zero here. With modules at (0,0) and (2,0) the
            // center is (1,0): the ship moves by (1,0) turned as the ship is and the modules become
            // (-1,0) and (1,0), so nothing moves in the world.
            center /= this.modules.Count;
            //put rigidbody to that center
            this.transform.position += this.transform.rotation * center;
            //global position of center changed so tell all modules to subtract
            foreach (ShipModule module in this.modules)
            {
                module.transform.localPosition -= center;
            }
            if (this.hasInputControll)
            {
                //global position of center changed so tell player to subtract
                PlayerController.instance.transform.localPosition -= center;
                // The controlling player is shifted like the modules, so it keeps its world spot
                // after the ship moves.
                PlayerController.instance.anchoredPosition -= center;
            }
        }
        public void StartO2Supply()
        {
            this.refillMode = true;
        }
        public void StopO2Supply()
        {
            this.refillMode = false;
        }
        public void RemoveFuel(int fuelGoal)
        {
            // The ship total drops at once. The loop below then takes units from the modules one
            // call at a time.
            this.fuel -= fuelGoal;
            int removed = 0;
            // Modules with fuel are swept again and again, at most maxFuel passes. The method
            // returns as soon as fuelGoal module.RemoveFuel calls have been made.
            for (int i = 0; i < maxFuel; i++)
            {
                foreach (ShipModule module in modules)
                {
                    if(module.fuel > 0)
                    {
                        removed++;
                        module.RemoveFuel();
                        if(removed >= fuelGoal)
                        {
                            return;
                        }
                    }
                }
            }
        }
        public void KillCrewMember()
        {
            if (this.crewCount > 0)
            {
                // The ship loses one crew member, and so does the first module that still has
                // crew.
                this.crewCount = Mathf.Max(0, this.crewCount - 1);
                foreach (ShipModule module in modules)
                {
                    if (module.crewCount > 0)
                    {
                        module.RemoveCrewMember();
                        break;
                    }
                }
            }
        }
        public void ReleaseControl()
        {
            this.isHudFocus = false;
            hasInputControll = false;
            // Losing control stops the ship dead and clears any docking message.
            this.rigidbody2D.velocity = Vector2.zero;
            ToggleDockingMessage(false, false);
        }
        public void GainControl()
        {
            // SwitchOn also powers every module and sets HUD focus, so gaining control always
            // turns the ship on.
            GameManager.instance.OnShipFuelChange();
            this.hasInputControll = true;
            this.isHudFocus = true;
            this.SwitchOn();
        }
        public bool HasPlayerControll()
        {
            return hasInputControll;
        }
        public float ComputeO2DepletionPerSecond()
        {
            // Each crew member uses 1/30 per second, and refill adds 0.2 per module. For example,
            // 6 crew and 5 modules in refill give 0.2 - 1.0 = -0.8, so oxygen rises.
            float depletion = this.crewCount / 30f - (refillMode ? this.modules.Count * 0.2f : 0);
            // In refill mode the rate is forced to 0 once o2 reaches maxO2, so oxygen stops
            // climbing.
            return o2 >= maxO2 && refillMode ? 0f : depletion;
        }

        public void OnCollisionEnter2D(Collision2D collision)
        {
            // damage on planet contact
            if (collision.gameObject.GetComponent<PlanetController>() != null)
            {
                // Every contact point starts its own TakeDamage. The invulnerability window keeps
                // a multi-point hit to one crew loss, but each point still spawns an explosion.
                foreach (var contact in collision.contacts)
                {
                    StartCoroutine(this.TakeDamage(new Vector3(contact.point.x, contact.point.y)));
                }
            }
            else if (collision.gameObject.GetComponent<ReplicantShipController>() != null || collision.gameObject.GetComponent<AsteroidController>() != null)
            {
                // Replicant ships and asteroids are removed on impact and then damage this ship.
                Destroy(collision.gameObject);
                foreach (var contact in collision.contacts)
                {
                    StartCoroutine(this.TakeDamage(new Vector3(contact.point.x, contact.point.y)));
                }
            }
            else if (collision.gameObject.GetComponent<ShipController>() != null)
            {
                foreach (ContactPoint2D contact in collision.contacts)
                {
                    if (contact.normalImpulse > SHIP_CONTACT_TOLERANCE)
                    {
                        Vector3 position = new Vector3(contact.point.x, contact.point.y);
                        StartCoroutine(this.TakeDamage(position));
                        // Both ships take damage at the same point, and only for contacts above
                        // the impulse tolerance.
                        StartCoroutine(collision.gameObject.GetComponent<ShipController>().TakeDamage(position));
                    }
                }
            }
        }
        public IEnumerator TakeDamage(Vector3 position)
        {
            //course of one damage
            if (this.lastDamageTime + this.invulnerabiltyTime < Time.time)
            {
                this.lastDamageTime = Time.time;
                if (this.crewCount == 0)
                {
                    if (this.hasInputControll)
                    {
                        HudController.instance.ShowInfoMessage("GAME OVER\nShip damage: No crew left", 4, Color.red);
                    }

                    // A ship hit with no crew left is destroyed. It is game over only when the
                    // player controls it.
                    StartCoroutine(DestroyShip(this.hasInputControll));
                    
                }
                else
                {
                    if (this.hasInputControll)
                    {
                        HudController.instance.ShowInfoMessage("SHIP DAMAGE\n" + shipName + " lost a crew member", 3f, Color.red);
                    }
                    this.KillCrewMember();
                }
            }

            GameObject explosion = UnityEngine.Object.Instantiate(explosionPrefab, position, Quaternion.identity);
            yield return new WaitForSeconds(1); //let explosion play
            UnityEngine.Object.Destroy(explosion);
        }

        public IEnumerator DestroyShip(bool gameover)
        {
            if (this.hasInputControll)
            {
                // Input is released first so the player cannot steer a ship that is exploding.
                this.playerInput.ReleaseControl();
            }

            float totalTime = 2f;
            // Explosions are spread over about 2 seconds. For example, with 4 modules each wait is
            // a random 0.3 to 0.5 seconds.
            float timePerModule = totalTime / this.modules.Count;

            List<GameObject> explosions = new List<GameObject>();

            foreach (var module in modules)
            {
                // Docking stops on each module before its explosion so no partner stays linked.
                module.StopDocking();
                explosions.Add(UnityEngine.Object.Instantiate(explosionPrefab, module.transform.position, Quaternion.identity));

                //wait for some time for next explosion
                yield return new WaitForSeconds(UnityEngine.Random.Range(timePerModule * 0.6f, timePerModule * 1f));
            }

            foreach (var explosion in explosions)
            {
                UnityEngine.Object.Destroy(explosion);
            }

            if (gameover)
            {
                float time = 0;

                // The ship shrinks 1% per frame for 2 seconds. At 60 frames per second that is
                // about 120 frames, so it ends near 30% of its size.
                while (time < 2f)
                {
                    time += Time.deltaTime;
                    this.transform.localScale *= 0.99f;
                    yield return new WaitForEndOfFrame();
                }

                // The game-over path fades out and returns to the menu. It keeps the ship object
                // instead of destroying it.
                HudController.instance.FadeOut(HudController.instance.ExitToMenu);
            }
            else
            {
                // A ship the player does not control is removed along with its modules.
                UnityEngine.Object.Destroy(this.gameObject);
            }
        }
    }
}
