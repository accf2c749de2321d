// Stand-in for InControl (the gamepad input library): action sets whose actions read bound keys and device controls.
using System.Collections.Generic;
using UnityEngine;

namespace InControl
{
    public enum Key
    {
        A,
        D,
        E,
        P,
        S,
        W,
        Space,
        Shift,
        Escape,
        LeftArrow,
        RightArrow
    }

    public enum Mouse
    {
        LeftButton,
        RightButton
    }

    public abstract class PlayerActionSet
    {
        /// <summary>
        /// The device whose controls the InputControlType bindings read; null reads none.
        /// </summary>
        public InputDevice Device;

        protected PlayerAction CreatePlayerAction(string name)
        {
            return new PlayerAction(this);
        }

        protected PlayerOneAxisAction CreateOneAxisPlayerAction(PlayerAction negativeAction, PlayerAction positiveAction)
        {
            return new PlayerOneAxisAction(negativeAction, positiveAction);
        }

        protected PlayerTwoAxisAction CreateTwoAxisPlayerAction(PlayerAction negativeXAction, PlayerAction positiveXAction, PlayerAction negativeYAction, PlayerAction positiveYAction)
        {
            return new PlayerTwoAxisAction(negativeXAction, positiveXAction, negativeYAction, positiveYAction);
        }
    }

    /// <summary>
    /// Pressed while any binding is: a key or mouse button through UnityEngine.Input, or a control of the set's Device
    /// (IsPressed, or a Value above one half).
    /// </summary>
    public class PlayerAction
    {
        private PlayerActionSet owner;
        private List<KeyCode> keys = new List<KeyCode>();
        private List<InputControlType> controls = new List<InputControlType>();

        public PlayerAction(PlayerActionSet owner)
        {
            this.owner = owner;
        }

        public void AddDefaultBinding(Key key)
        {
            switch (key)
            {
                case Key.Shift:
                    keys.Add(KeyCode.LeftShift);
                    keys.Add(KeyCode.RightShift);
                    break;
                case Key.A: keys.Add(KeyCode.A); break;
                case Key.D: keys.Add(KeyCode.D); break;
                case Key.E: keys.Add(KeyCode.E); break;
                case Key.P: keys.Add(KeyCode.P); break;
                case Key.S: keys.Add(KeyCode.S); break;
                case Key.W: keys.Add(KeyCode.W); break;
                case Key.Space: keys.Add(KeyCode.Space); break;
                case Key.Escape: keys.Add(KeyCode.Escape); break;
                case Key.LeftArrow: keys.Add(KeyCode.LeftArrow); break;
                case Key.RightArrow: keys.Add(KeyCode.RightArrow); break;
            }
        }

        public void AddDefaultBinding(Mouse mouse)
        {
            keys.Add(mouse == Mouse.RightButton ? KeyCode.Mouse1 : KeyCode.Mouse0);
        }

        public void AddDefaultBinding(InputControlType control)
        {
            controls.Add(control);
        }

        private IEnumerable<InputControl> boundControls()
        {
            if (owner.Device != null)
            {
                foreach (InputControlType control in controls)
                {
                    yield return owner.Device.GetControl(control);
                }
            }
        }

        public float Value
        {
            get
            {
                float value = 0f;
                foreach (KeyCode key in keys)
                {
                    if (Input.GetKey(key))
                    {
                        value = 1f;
                    }
                }
                foreach (InputControl control in boundControls())
                {
                    value = System.Math.Max(value, System.Math.Max(System.Math.Abs(control.Value), control.IsPressed ? 1f : 0f));
                }
                return value;
            }
        }

        public bool IsPressed
        {
            get { return Value > 0.5f; }
        }

        public bool WasPressed
        {
            get
            {
                foreach (KeyCode key in keys)
                {
                    if (Input.GetKeyDown(key))
                    {
                        return true;
                    }
                }
                foreach (InputControl control in boundControls())
                {
                    if (control.WasPressed)
                    {
                        return true;
                    }
                }
                return false;
            }
        }
    }

    public class PlayerOneAxisAction
    {
        private PlayerAction negativeAction;
        private PlayerAction positiveAction;

        public PlayerOneAxisAction(PlayerAction negativeAction, PlayerAction positiveAction)
        {
            this.negativeAction = negativeAction;
            this.positiveAction = positiveAction;
        }

        public float Value
        {
            get { return positiveAction.Value - negativeAction.Value; }
        }

        public static implicit operator float(PlayerOneAxisAction action)
        {
            return action.Value;
        }
    }

    public class PlayerTwoAxisAction
    {
        private PlayerAction negativeXAction;
        private PlayerAction positiveXAction;
        private PlayerAction negativeYAction;
        private PlayerAction positiveYAction;

        public PlayerTwoAxisAction(PlayerAction negativeXAction, PlayerAction positiveXAction, PlayerAction negativeYAction, PlayerAction positiveYAction)
        {
            this.negativeXAction = negativeXAction;
            this.positiveXAction = positiveXAction;
            this.negativeYAction = negativeYAction;
            this.positiveYAction = positiveYAction;
        }

        public float X
        {
            get { return positiveXAction.Value - negativeXAction.Value; }
        }

        public float Y
        {
            get { return positiveYAction.Value - negativeYAction.Value; }
        }
    }
}
