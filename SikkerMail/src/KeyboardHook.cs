using System;
using System.Collections.Generic;
using System.Windows.Forms;

namespace SikkerMail
{
    /// <summary>
    /// Raises KeyPressed when one of the registered key combinations is pressed in a window of this
    /// process. It watches the key-down messages through an Application message filter instead of
    /// a system-wide hot key, so it works under Mono as well; each instance keeps its own
    /// combinations. A matching key press is consumed and does not reach the window.
    /// </summary>
    public sealed class KeyboardHook : IMessageFilter
    {
        private const int WM_KEYDOWN = 0x0100;
        private const int WM_SYSKEYDOWN = 0x0104;

        private List<Keys> hotKeys = new List<Keys>();

        public event EventHandler<KeyPressedEventArgs> KeyPressed;

        public KeyboardHook()
        {
            Application.AddMessageFilter(this);
        }

        /// <summary>
        /// Modifiers are Keys.Control, Keys.Shift and Keys.Alt combined, e.g.
        /// RegisterHotKey(Keys.Control | Keys.Alt, Keys.L).
        /// </summary>
        public void RegisterHotKey(Keys modifiers, Keys key)
        {
            hotKeys.Add((modifiers & Keys.Modifiers) | (key & Keys.KeyCode));
        }

        public bool PreFilterMessage(ref Message m)
        {
            if (m.Msg == WM_KEYDOWN || m.Msg == WM_SYSKEYDOWN)
            {
                Keys pressed = ((Keys)(int)m.WParam & Keys.KeyCode) | Control.ModifierKeys;
                if (hotKeys.Contains(pressed))
                {
                    KeyPressed?.Invoke(this, new KeyPressedEventArgs());
                    return true;
                }
            }
            return false;
        }
    }

    /// <summary>
    /// Carries no data; the handlers only need to know that the combination was pressed.
    /// </summary>
    public class KeyPressedEventArgs : EventArgs
    {
    }
}
