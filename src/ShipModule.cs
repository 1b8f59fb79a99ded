/*
 * Tracks one module's fuel, crew, switch state, and the module of another ship that it touches.
 * Trigger contacts set or clear that docking link; when the module's ship has the player's
 * control, they also call into the ship. The ship can then query IsDocking, GetDockingShip and
 * CanDock, and clear links through StopDocking or ResetAfterDocking.
 */
using UnityEngine;

namespace TALRARIO
{
    // A part of a ship, a child of its ShipController, with its own trigger collider for docking.
    [RequireComponent(typeof(Collider2D))]
    public class ShipModule : MonoBehaviour
    {
        public int fuel;
        public int crewCount;
        private bool switchedOn;
        // The module of another ship that this one touches.
        private ShipModule dockingModule;

        private ShipController Ship
        {
            // Looked up on each use by walking up from this object, so the module follows whatever
            // ship it is parented to.
            get { return GetComponentInParent<ShipController>(); }
        }

        public void SwitchOn()
        {
            this.switchedOn = true;
        }

        public bool IsSwitchedOn()
        {
            return this.switchedOn;
        }

        public bool IsDocking()
        {
            return this.dockingModule != null;
        }

        public ShipController GetDockingShip()
        {
            return this.dockingModule == null ? null : this.dockingModule.Ship;
        }

        // The two ships must move together: docking is refused while they pass each other faster.
        public bool CanDock()
        {
            // Precondition: a docking module is set; otherwise GetDockingShip returns null.
            Vector2 relativeVelocity = this.Ship.rigidbody2D.velocity - this.GetDockingShip().rigidbody2D.velocity;
            return relativeVelocity.magnitude < ShipController.SHIP_MAX_SPEED_TO_DETACH;
        }

        public void ResetAfterDocking()
        {
            this.dockingModule = null;
        }

        public void StopDocking()
        {
            if (this.dockingModule != null)
            {
                // Clears both ends of the link, unlike ResetAfterDocking, which clears only this
                // side.
                this.dockingModule.dockingModule = null;
                this.dockingModule = null;
            }
        }

        public void RemoveFuel()
        {
            this.fuel--;
        }

        public void RemoveCrewMember()
        {
            this.crewCount--;
        }

        void OnTriggerEnter2D(Collider2D other)
        {
            ShipModule module = other.GetComponent<ShipModule>();
            // A contact with a module of the same ship is ignored.
            if (module != null && module.Ship != this.Ship)
            {
                this.dockingModule = module;
                // The docking message shows on contact.
                if (this.Ship.HasPlayerControll())
                {
                    this.Ship.CanDock();
                }
            }
        }

        void OnTriggerExit2D(Collider2D other)
        {
            if (this.dockingModule != null && other.GetComponent<ShipModule>() == this.dockingModule)
            {
                this.dockingModule = null;
                if (this.Ship.HasPlayerControll())
                {
                    this.Ship.ToggleDockingMessage(false, false);
                }
            }
        }
    }
}
