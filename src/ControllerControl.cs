/*
 * Keeps one process-wide component that links up to eight player slots to an InControl input
 * device and a ControllerActionSet with default keyboard or gamepad bindings. On Start it builds
 * the slots, waits one real-time second, fills slots with the devices InputManager already lists,
 * and then subscribes to attach and detach events so later devices are placed the same way.
 * SetPlayerController lets other code reassign a slot, and a detach marks its slot None and pauses
 * a BattleControl found in the scene. Both arrays share the slot index, and
 * createControllerActionSet reads controllers[playerNum], so a slot's device must be stored before
 * its set is built.
 */
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using UnityEngine;
using InControl;

public class ControllerControl : MonoBehaviour
{
    public enum ControllerType
    {
        None,
        Keyboard,
        Gamepad
    };

    /// <summary>
    /// Set by the first Awake; any later copy destroys its own GameObject.
    /// </summary>
    public static ControllerControl instance;
    /// <summary>
    /// Holds null for keyboard, None or unfilled slots, and a detached gamepad stays in its slot.
    /// </summary>
    public InputDevice[] controllers;
    public ControllerActionSet[] controllerActionSets;

    /// <summary>
    /// Stays false until the one-second wait and the device scan finish, so callers should check it
    /// before reading the arrays.
    /// </summary>
    public bool IsInitialized;

    private void Awake()
    {
        if (instance == null)
        {
            instance = this;
            DontDestroyOnLoad(gameObject);
        }
        else
        {
            Debug.LogWarning("A second " + GetType() + " was instantiated. It has been destroyed.");
            Destroy(gameObject);
        }
    }

    private void Start()
    {
        StartCoroutine(Initialize());
    }

    private void Update()
    {
        
    }

    private void OnEnable()
    {
    }

    private void OnDestroy()
    {
        // Unsubscribing stops the static InputManager events from calling methods on this
        // destroyed object.
        InputManager.OnDeviceAttached -= addController;
        InputManager.OnDeviceDetached -= detachController;
    }

    private IEnumerator Initialize()
    {
        if (!IsInitialized)
        {
            // The slot count is fixed at eight, so a ninth device finds no free slot and is
            // ignored.
            controllers = new InputDevice[8];
            controllerActionSets = new ControllerActionSet[8];

            for (int i = 0; i < controllers.Length; i++)
            {
                // Only slot 0 starts as keyboard; the other seven start as None with no bindings.
                controllerActionSets[i] = createControllerActionSet(
                    (i == 0 ? ControllerType.Keyboard : ControllerType.None), i);
            }

            // InControl doesn't recognize that gamepads are attached until after a short delay.
            // If we don't wait shortly, the gamepads won't register in the controllers array.
            yield return new WaitForSecondsRealtime(1);

            // cycle though all of the current InputDevices and assign them to open control spots
            ReadOnlyCollection<InputDevice> currentDevices = InputManager.Devices;

            for (int i = 0; i < currentDevices.Count; i++)
            {
                addController(currentDevices[i]);
            }

            // The handlers are added only after the arrays exist and the current devices have been
            // placed.
            InputManager.OnDeviceAttached += addController;
            InputManager.OnDeviceDetached += detachController;

            IsInitialized = true;
        }
        else
        {
            // A second run only warns and leaves the existing slots untouched.
            Debug.LogWarning(GetType() + " has already been initialized.");
        }

        yield return null;
    }

    /// <summary>
    /// A slot is rebuilt only when the type changes, or when a deviceIndex is given whose device
    /// differs from the slot's. For example, if slot 2 is Gamepad with device A and Devices[1] is
    /// B, calling (2, Gamepad, 1) rebinds slot 2 to B. The Gamepad case indexes
    /// InputManager.Devices with deviceIndex, so it needs a valid index.
    /// </summary>
    public void SetPlayerController(int playerNum, ControllerType controllerType, int deviceIndex = -1)
    {
        if (controllerActionSets[playerNum].ControllerType != controllerType ||
            (deviceIndex > -1 && controllers[playerNum] != InputManager.Devices[deviceIndex]))
        {
            switch (controllerType)
            {
                case ControllerType.None:
                    // remove controller here
                    controllers[playerNum] = null;
                    // The device is cleared first so the new set's Device is null.
                    controllerActionSets[playerNum] = createControllerActionSet(ControllerType.None, playerNum);
                    break;

                case ControllerType.Keyboard:
                    controllers[playerNum] = null;
                    controllerActionSets[playerNum] = createControllerActionSet(ControllerType.Keyboard, playerNum);
                    break;

                case ControllerType.Gamepad:
                    // The device must be stored before the set is built, because
                    // createControllerActionSet copies it from controllers.
                    controllers[playerNum] = InputManager.Devices[deviceIndex];
                    controllerActionSets[playerNum] = createControllerActionSet(ControllerType.Gamepad, playerNum);
                    break;

                default:
                    break;
            }
        }
    }

    // ------------------------------------------------------------
    // private methods  

    private void addController(InputDevice inputDevice)
    {
        // The first pass looks for the device in an existing slot, and the second runs only if it
        // is not found.
        bool deviceAlreadyAssigned = false;

        // check if deviice is already assigned to a controller (mostly useful for testing)
        for (int i = 0; i < controllers.Length; i++)
        {
            if (controllers[i] == inputDevice)
            {
                deviceAlreadyAssigned = true;
                // A returning device keeps its old set and bindings; only the type is flipped back
                // from None to Gamepad.
                controllerActionSets[i].ControllerType = ControllerType.Gamepad;
                break;
            }
        }

        // assing this controller to the first controller spot available
        if (!deviceAlreadyAssigned)
        {
            for (int i = 0; i < controllers.Length; i++)
            {
                // A keyboard slot holds no device and so also counts as free. With the start
                // layout, the first gamepad replaces slot 0's keyboard set.
                if (controllers[i] == null)
                {
                    controllers[i] = inputDevice;
                    controllerActionSets[i] = createControllerActionSet(ControllerType.Gamepad, i);
                    break;
                }
            }
        }
    }

    private void detachController(InputDevice inputDevice)
    {
        for (int i = 0; i < controllers.Length; i++)
        {
            if (controllers[i] == inputDevice)
            {
                // The device is left in controllers, so new devices will not take this slot, and
                // only the same InputDevice object can reclaim it through addController.
                controllerActionSets[i].ControllerType = ControllerType.None;
                break;
            }
        }

        // The lookup is by object name, so the pause happens only when a scene object named
        // BattleControl exists.
        GameObject battleControlGameObject = GameObject.Find("BattleControl");

        if (battleControlGameObject != null)
        {
            BattleControl battleControl = battleControlGameObject.GetComponent<BattleControl>();

            if (!battleControl.paused)
            {
                battleControl.TogglePause();
            }
        }
    }

    private ControllerActionSet createControllerActionSet(ControllerType controllerType, int playerNum)
    {
        ControllerActionSet controllerActionSet = new ControllerActionSet();
        // Device is copied from the slot, so it is null for keyboard and None slots.
        controllerActionSet.Device = controllers[playerNum];

        switch (controllerType)
        {
            case ControllerType.None:
                controllerActionSet.ControllerType = ControllerType.None;
                break;

            case ControllerType.Keyboard:
                controllerActionSet.ControllerType = ControllerType.Keyboard;
                // Both spin actions respond to a mouse button and to an arrow key, and Pause
                // responds to P and to Escape.
                controllerActionSet.Left.AddDefaultBinding(Key.A);
                controllerActionSet.Right.AddDefaultBinding(Key.D);
                controllerActionSet.Up.AddDefaultBinding(Key.W);
                controllerActionSet.Down.AddDefaultBinding(Key.S);
                controllerActionSet.SpinLeft.AddDefaultBinding(Mouse.LeftButton);
                controllerActionSet.SpinLeft.AddDefaultBinding(Key.LeftArrow);
                controllerActionSet.SpinRight.AddDefaultBinding(Mouse.RightButton);
                controllerActionSet.SpinRight.AddDefaultBinding(Key.RightArrow);
                controllerActionSet.Fire.AddDefaultBinding(Key.E);
                controllerActionSet.SlowMo.AddDefaultBinding(Key.Space);
                controllerActionSet.FreezeWeapons.AddDefaultBinding(Key.Shift);
                controllerActionSet.Pause.AddDefaultBinding(Key.P);
                controllerActionSet.Pause.AddDefaultBinding(Key.Escape);
                break;

            case ControllerType.Gamepad:
                controllerActionSet.ControllerType = ControllerType.Gamepad;
                controllerActionSet.Left.AddDefaultBinding(InputControlType.LeftStickLeft);
                controllerActionSet.Right.AddDefaultBinding(InputControlType.LeftStickRight);
                controllerActionSet.Up.AddDefaultBinding(InputControlType.LeftStickUp);
                controllerActionSet.Down.AddDefaultBinding(InputControlType.LeftStickDown);
                controllerActionSet.Left.AddDefaultBinding(InputControlType.DPadLeft);
                controllerActionSet.Right.AddDefaultBinding(InputControlType.DPadRight);
                controllerActionSet.Up.AddDefaultBinding(InputControlType.DPadUp);
                controllerActionSet.Down.AddDefaultBinding(InputControlType.DPadDown);
                // Action1 is bound to both Submit and Fire, and Action2 to both Cancel and
                // FreezeWeapons, so one press triggers both actions.
                controllerActionSet.Submit.AddDefaultBinding(InputControlType.Action1);
                controllerActionSet.Cancel.AddDefaultBinding(InputControlType.Action2);
                controllerActionSet.SpinLeft.AddDefaultBinding(InputControlType.LeftTrigger);
                controllerActionSet.SpinRight.AddDefaultBinding(InputControlType.RightTrigger);
                controllerActionSet.Fire.AddDefaultBinding(InputControlType.Action1);
                controllerActionSet.SlowMo.AddDefaultBinding(InputControlType.Action3);
                controllerActionSet.SlowMo.AddDefaultBinding(InputControlType.LeftBumper);
                controllerActionSet.FreezeWeapons.AddDefaultBinding(InputControlType.Action2);
                controllerActionSet.FreezeWeapons.AddDefaultBinding(InputControlType.RightBumper);
                controllerActionSet.Pause.AddDefaultBinding(InputControlType.Command);

                // Only gamepad sets get scroll bindings, taken from the right stick.
                controllerActionSet.ScrollLeft.AddDefaultBinding(InputControlType.RightStickLeft);
                controllerActionSet.ScrollRight.AddDefaultBinding(InputControlType.RightStickRight);
                controllerActionSet.ScrollUp.AddDefaultBinding(InputControlType.RightStickUp);
                controllerActionSet.ScrollDown.AddDefaultBinding(InputControlType.RightStickDown);
                break;
        }

        return controllerActionSet;
    }
}
