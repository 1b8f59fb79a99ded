/*
 * A registry of named text panels. Each panel adds itself to a static map under its panelName in
 * Awake, and GetInstance looks it up. ShowMessage sets a text that FixedUpdate clears once its
 * time is up.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace TALRARIO
{
    public class InfoPanel : MonoBehaviour
    {
        public enum PanelName { MESSAGE }

        private static readonly Dictionary<PanelName, InfoPanel> panels = new Dictionary<PanelName, InfoPanel>();
        public PanelName panelName;
        public Text text;
        /// <summary>
        /// Starts at 0, so any text is cleared in the first fixed frame until ShowMessage sets a
        /// later time.
        /// </summary>
        private float hideTime;

        void Awake()
        {
            panels[this.panelName] = this;
        }

        void FixedUpdate()
        {
            if (Time.time >= this.hideTime)
            {
                this.text.text = string.Empty;
            }
        }

        public static InfoPanel GetInstance(PanelName panelName)
        {
            // Throws KeyNotFoundException if no panel with that name has woken.
            return panels[panelName];
        }

        public void SetColor(Color color)
        {
            this.text.color = color;
        }

        // The duration is in milliseconds.
        public void ShowMessage(string message, float duration)
        {
            this.text.text = message;
            this.hideTime = Time.time + duration / 1000f;
        }
    }
}
