/*
 * Holds the single player instance and moves it between ships. Entering parents the player to the
 * ship, keeps its local position and gives the ship control; leaving takes control back first,
 * then unparents.
 */
using UnityEngine;

namespace TALRARIO
{
    public class PlayerController : MonoBehaviour
    {
        public static PlayerController instance;
        // The player's place in the ship that it is in.
        public Vector3 anchoredPosition;

        void Awake()
        {
            instance = this;
        }

        public void EnterShip(ShipController ship)
        {
            this.transform.SetParent(ship.transform);
            this.anchoredPosition = this.transform.localPosition;
            ship.GainControl();
        }

        public void LeaveShip(ShipController ship)
        {
            ship.ReleaseControl();
            this.transform.SetParent(null);
        }
    }
}
