/*
 * Holds the HUD's text fields and fade image. The setters format the ship name, crew, fuel and
 * oxygen. An info message can hide itself after a delay, which FixedUpdate checks every frame.
 * FadeOut runs a coroutine that raises the fade image's alpha and then calls back. Awake publishes
 * the component as the static instance for other scripts to reach.
 */
using System;
using System.Collections;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

namespace TALRARIO
{
    public class HudController : MonoBehaviour
    {
        public static HudController instance;
        public Text shipNameText;
        public Text shipCrewText;
        public Text shipFuelText;
        public Text shipOxygenText;
        public Text infoMessageText;
        // Full screen, transparent until FadeOut.
        public Image fadeImage;
        /// <summary>
        /// Infinity means no timed hide; ShowInfoMessage sets it to Time.time plus the given
        /// seconds.
        /// </summary>
        private float infoMessageHideTime = float.PositiveInfinity;

        void Awake()
        {
            instance = this;
        }

        void FixedUpdate()
        {
            // Checked every fixed frame, so a 2-second message shown at t 1.00 clears in the first
            // frame at or after 3.00.
            if (Time.time >= this.infoMessageHideTime)
            {
                this.HideInfoMessage();
            }
        }

        public void SetShipName(string shipName)
        {
            this.shipNameText.text = shipName;
        }

        public void SetShipCrew(int crewCount)
        {
            this.shipCrewText.text = "CREW " + crewCount;
        }

        public void SetShipFuel(int fuel)
        {
            this.shipFuelText.text = "FUEL " + fuel;
        }

        public void SetShipOxygen(float o2, float maxO2, float perMinute)
        {
            // For example, 50, 100 and -1.5 give "O2 50.00/100.0 -1.5/min"; the sectioned format
            // puts + before gains and writes zero as 0.0.
            this.shipOxygenText.text = string.Format("O2 {0:0.00}/{1:0.0} {2:+0.0;-0.0;0.0}/min", o2, maxO2, perMinute);
        }

        // Shown in white until HideInfoMessage.
        public void ShowInfoMessage(string message)
        {
            this.ShowInfoMessage(message, float.PositiveInfinity, Color.white);
        }

        public void ShowInfoMessage(string message, float seconds, Color color)
        {
            this.infoMessageText.text = message;
            this.infoMessageText.color = color;
            this.infoMessageHideTime = Time.time + seconds;
        }

        public void HideInfoMessage()
        {
            this.infoMessageText.text = string.Empty;
            this.infoMessageHideTime = float.PositiveInfinity;
        }

        public void FadeOut(Action done)
        {
            StartCoroutine(this.Fade(done));
        }

        private IEnumerator Fade(Action done)
        {
            Color color = this.fadeImage.color;
            while (color.a < 1f)
            {
                // Alpha rises by deltaTime each frame, so from 0 it reaches 1 after about 50
                // frames of 0.02 s. done runs in the frame that alpha reaches 1, or at once if the
                // alpha is already 1.
                color.a = Mathf.Min(1f, color.a + Time.deltaTime);
                this.fadeImage.color = color;
                yield return null;
            }
            done();
        }

        public void ExitToMenu()
        {
            SceneManager.LoadScene("Menu");
        }
    }
}
