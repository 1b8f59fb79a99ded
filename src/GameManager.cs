using UnityEngine;

namespace TALRARIO
{
    public class GameManager : MonoBehaviour
    {
        public static GameManager instance;

        void Awake()
        {
            instance = this;
        }

        // The HUD shows the fuel of the ship that the player is in; on E.V.A. there is none.
        public void OnShipFuelChange()
        {
            ShipController ship = PlayerController.instance.GetComponentInParent<ShipController>();
            if (ship != null)
            {
                HudController.instance.SetShipFuel(ship.Fuel);
            }
        }
    }
}
