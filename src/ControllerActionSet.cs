/*
 * Defines an InControl action set for one controller. The constructor only creates named actions:
 * movement, menu submit and cancel, spin, fire, slow motion, freezing weapons, pause and
 * scrolling. It also combines the directional buttons into the two-axis Move and Scroll actions
 * and the one-axis Spin action. No bindings are added here, so every action stays inactive until
 * bindings are attached elsewhere.
 */
using UnityEngine; 
using InControl; 

public class ControllerActionSet : PlayerActionSet 
{
    /// <summary>
    /// Not assigned by the constructor, so it keeps its default value until set by whoever owns
    /// this set.
    /// </summary>
    public ControllerControl.ControllerType ControllerType;
    public PlayerAction Left;
    public PlayerAction Right;
    public PlayerAction Up;
    public PlayerAction Down;
    public PlayerTwoAxisAction Move;
    public PlayerAction Submit;
    public PlayerAction Cancel;
    public PlayerAction SpinLeft;
    public PlayerAction SpinRight;
    public PlayerOneAxisAction Spin;
    public PlayerAction Fire;
    public PlayerAction SlowMo;
    public PlayerAction FreezeWeapons;
    public PlayerAction Pause;
    public PlayerAction ScrollLeft;
    public PlayerAction ScrollRight;
    public PlayerAction ScrollUp;
    public PlayerAction ScrollDown;
    public PlayerTwoAxisAction Scroll;

    public ControllerActionSet() 
    {
        Left = CreatePlayerAction( "Left" );
        Right = CreatePlayerAction( "Right" );
        Up = CreatePlayerAction( "Up" );
        Down = CreatePlayerAction( "Down" );
        // The arguments run negative X, positive X, negative Y, positive Y, so Left gives -X and
        // Down gives -Y.
        Move = CreateTwoAxisPlayerAction( Left, Right, Down, Up );
        
        Submit = CreatePlayerAction( "Submit" );
        Cancel = CreatePlayerAction( "Cancel" );

        SpinLeft = CreatePlayerAction( "SpinLeft" );
        SpinRight = CreatePlayerAction( "SpinRight" );
        // SpinLeft drives the negative end of the axis and SpinRight the positive end.
        Spin = CreateOneAxisPlayerAction( SpinLeft, SpinRight );
        Fire = CreatePlayerAction( "Fire" );
        SlowMo = CreatePlayerAction( "SlowMo" );
        FreezeWeapons = CreatePlayerAction( "FreezeWeapons" );
        Pause = CreatePlayerAction( "Pause" );

        ScrollLeft = CreatePlayerAction( "ScrollLeft" );
        ScrollRight = CreatePlayerAction( "ScrollRight" );
        ScrollUp = CreatePlayerAction( "ScrollUp" );
        ScrollDown = CreatePlayerAction( "ScrollDown" );
        // Uses the same axis order as Move: left and down are negative, right and up are positive.
        Scroll = CreateTwoAxisPlayerAction( ScrollLeft, ScrollRight, ScrollDown, ScrollUp );
    }
}
