using UnityEngine;
using InControl;


public class CursorUIControl : MonoBehaviour
{
    public static CursorUIControl instance;

    public RectTransform[] gamepadCursors;

    private bool isInitialized;


	// Use this for initialization
	void Awake()
    {
        if( instance == null )
        {
            // The first instance persists across scene loads; later copies are destroyed so only
            // one cursor set exists.
            instance = this;
            DontDestroyOnLoad( this.gameObject );
        }
        else
        {
            Debug.LogWarning( "A second " + this.GetType() + " was instantiated. It has been destroyed." );
            Destroy( this.gameObject );
        }
	}

    // Called in Start() so that instance is guaranteed to be non-null.
    private void Initialize()
    {
        if( !isInitialized )
        {
            // Collect the cursors for UI selection by gamepad.
            Transform cursors = transform.Find( "Canvas/GamepadCursors" );
            gamepadCursors = new RectTransform[ 4 ];
            for( int i = 0; i < gamepadCursors.Length; i++ )
            {
                gamepadCursors[ i ] = cursors.GetChild( i ).GetComponent<RectTransform>();
            }

            isInitialized = true;
        }
        else
        {
            Debug.LogWarning( GetType() + " has already been initialized." );
        }
    }

    // Use this for initialization
    void Start()
    {
        Initialize();
    }
	
    // Update is called once per frame.
	void Update()
    {
	}
}
