/*
 * On Start, creates a ParticleControl, BattleControl or TrailControl object only where that type's
 * static instance is still null, then destroys its own GameObject, so it acts as a one-shot
 * bootstrapper.
 */
using UnityEngine;

public class ControlLoader : MonoBehaviour
{

    void Start()
    {
        if( ParticleControl.instance == null )
        {
            new GameObject( "ParticleControl", typeof(ParticleControl) );
        }
        
        if( BattleControl.instance == null )
        {
            new GameObject( "BattleControl", typeof(BattleControl) );
        }

        if( TrailControl.instance == null )
        {
            new GameObject( "TrailControl", typeof(TrailControl) );
        }

        Destroy( this.gameObject );
    }
}
