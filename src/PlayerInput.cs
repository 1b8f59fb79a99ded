/*
 * Reads the move axes, rotation and Action press from Input for the player. After ReleaseControl
 * it returns zeros and false from then on, because nothing sets hasControl back to true.
 */
using UnityEngine;

namespace TALRARIO
{
    public class PlayerInput : MonoBehaviour
    {
        public static PlayerInput instance;
        private bool hasControl = true;

        public Vector2 MoveInput
        {
            get { return this.hasControl ? new Vector2(Input.GetAxis("Horizontal"), Input.GetAxis("Vertical")) : Vector2.zero; }
        }

        public float Rotation
        {
            get { return this.hasControl ? Input.GetAxis("Rotation") : 0f; }
        }

        public bool ActionInput
        {
            get { return this.hasControl && Input.GetButtonDown("Action"); }
        }

        void Awake()
        {
            instance = this;
        }

        // The ship is lost: from now on nothing reads as pressed.
        public void ReleaseControl()
        {
            this.hasControl = false;
        }
    }
}
