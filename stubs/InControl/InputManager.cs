// Stand-in for InControl (the gamepad input library): attached devices and their controls.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using UnityEngine;

namespace InControl
{
    /// <summary>
    /// Starts with no device attached; a test or the player attaches devices with AttachDevice.
    /// </summary>
    public static class InputManager
    {
        private static List<InputDevice> devices = new List<InputDevice>();

        public static event Action<InputDevice> OnDeviceAttached;
        public static event Action<InputDevice> OnDeviceDetached;

        public static ReadOnlyCollection<InputDevice> Devices
        {
            get { return devices.AsReadOnly(); }
        }

        public static void AttachDevice(InputDevice inputDevice)
        {
            devices.Add(inputDevice);
            if (OnDeviceAttached != null)
            {
                OnDeviceAttached(inputDevice);
            }
        }

        public static void DetachDevice(InputDevice inputDevice)
        {
            devices.Remove(inputDevice);
            if (OnDeviceDetached != null)
            {
                OnDeviceDetached(inputDevice);
            }
        }
    }

    public class InputDevice
    {
        private Dictionary<InputControlType, InputControl> controls = new Dictionary<InputControlType, InputControl>();

        public string Name;

        public InputDevice(string name)
        {
            Name = name;
        }

        public InputControl GetControl(InputControlType controlType)
        {
            InputControl control;
            if (!controls.TryGetValue(controlType, out control))
            {
                control = new InputControl();
                controls[controlType] = control;
            }
            return control;
        }
    }

    /// <summary>
    /// Holds the state a test sets; WasPressed is worked out from IsPressed across frames.
    /// </summary>
    public class InputControl
    {
        public float Value;
        public bool IsPressed;

        private int frame = -1;
        private bool thisState;
        private bool lastState;

        /// <summary>
        /// Pressed in this frame and not in the last. The control keeps the state it read in its last frame.
        /// </summary>
        public bool WasPressed
        {
            get
            {
                if (frame != Time.frameCount)
                {
                    lastState = thisState;
                    thisState = IsPressed;
                    frame = Time.frameCount;
                }
                return thisState && !lastState;
            }
        }
    }

    public enum InputControlType
    {
        LeftStickUp,
        LeftStickDown,
        LeftStickLeft,
        LeftStickRight,
        RightStickUp,
        RightStickDown,
        RightStickLeft,
        RightStickRight,
        DPadUp,
        DPadDown,
        DPadLeft,
        DPadRight,
        LeftTrigger,
        RightTrigger,
        LeftBumper,
        RightBumper,
        Action1,
        Action2,
        Action3,
        Command
    }
}
