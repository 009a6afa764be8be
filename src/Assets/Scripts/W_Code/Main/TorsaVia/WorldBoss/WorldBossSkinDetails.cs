/*
 * Drives keyboard and gamepad input for an open skin-details panel. Each frame it first closes the
 * panel if the supplied liveness check fails. Otherwise it handles exit, scrolls the body, moves a
 * highlight across the action buttons and presses the highlighted one. Initialize must run before
 * the first Update, because Highlight and Update both index the button array it stores.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

namespace TorsaVia.WorldBoss
{
    // Escape and B both go to `back`; actions use A.
    public sealed class WorldBossSkinDetailsLifetime : MonoBehaviour
    {
        Func<bool> live; Action close; Action back; ScrollRect scroll; Button[] buttons; int selected;
        public void Initialize(Func<bool> check, Action closed, Action returned, ScrollRect body, Button[] actions)
        { live = check; close = closed; back = returned; scroll = body; buttons = actions; Highlight(); }
        /// <summary>
        /// Tints the selected button lighter and every other button darker, so each button needs an
        /// Image component.
        /// </summary>
        void Highlight()
        {
            for (int i = 0; i < buttons.Length; i++)
                buttons[i].GetComponent<Image>().color = i == selected ? new Color(.28f,.30f,.32f) : new Color(.18f,.20f,.22f);
        }
        void Update()
        {
            // Liveness is checked before any input, so a panel that is no longer live closes
            // instead of going back.
            if (live != null && !live()) { if (close != null) close(); return; }
            MyJoystickController input = InputManager.GetInstance() != null ? InputManager.GetInstance().myJoystickController : null;
            bool exit = Input.GetKeyDown(KeyCode.Escape) || (input != null && input.bBtn.IsClick());
            if (exit) { if (back != null) back(); return; }
            if (input == null) return;
            // Each arrow press moves the scroll by 15% of its range, clamped to 0..1; from 0.9, up
            // gives 1.0.
            if (input.arrowUpBtn.IsClick()) scroll.verticalNormalizedPosition = Mathf.Clamp01(scroll.verticalNormalizedPosition + .15f);
            else if (input.arrowDownBtn.IsClick()) scroll.verticalNormalizedPosition = Mathf.Clamp01(scroll.verticalNormalizedPosition - .15f);
            else if (input.arrowLeftBtn.IsClick()) { selected = (selected + buttons.Length - 1) % buttons.Length; Highlight(); }
            else if (input.arrowRightBtn.IsClick()) { selected = (selected + 1) % buttons.Length; Highlight(); }
            else if (input.aBtn.IsClick() && buttons[selected].interactable) buttons[selected].onClick.Invoke();
        }
    }
}
