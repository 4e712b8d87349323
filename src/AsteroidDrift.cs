/*
 * Moves one pooled asteroid on a straight drift whose time folds every two wave durations,
 * wrapping it sideways and spinning its child sprites. After CreateAsteroids fills the public
 * fields, Initialise builds the sprites and bounds and places the asteroid at once. Each fold of
 * the time changes the pass count, which shifts the colour offset. A DespawnOffscreen request
 * waits until the asteroid is off screen.
 */
using UnityEngine;

public class AsteroidDrift : MonoBehaviour
{
    public Vector2 uvOffset = new Vector2( 0.1f, 0f );
    public float enterTime;
    public Vector3 enterPos;
    public Vector3 drift;
    public float spin;
    float tOld;
    public int sprite;
    public float initialAngle;
    public bool flipped;
    Range screenBoundsX;
    Range screenBoundsY;
    bool onScreen;
    bool toDespawn;

    int pass;

    public void Initialise()
    {
        // Negative infinity keeps the first Update from counting a pass, since neither crossing
        // test can match it.
        tOld = float.NegativeInfinity;
        pass = 0;
        InitSprites();
        Update();
    }

    void InitSprites()
    {
        SpriteRenderer[] renderers = Game.instance.skin.SpawnAsteroidSprites( transform, sprite, initialAngle, flipped );
        SetColor();
        
        Bounds bounds = renderers[ 0 ].sprite.bounds;
        float size = bounds.size.magnitude;

        Vector2 BL = Camera.main.ViewportToWorldPoint( Vector2.zero );
        Vector2 TR = Camera.main.ViewportToWorldPoint( Vector2.one );
        screenBoundsX = new Range( BL.x, TR.x );
        // The vertical range is widened by the sprite's diagonal at both ends, so the asteroid
        // counts as on screen until it has fully left; until it enters, it waits parked at the top
        // of that range.
        screenBoundsY = new Range( BL.y - size, TR.y + size );
        transform.position = Vector3.up * screenBoundsY.max;

        onScreen = false;
        toDespawn = false;
    }

    public void SwapSprites( int kind )
    {
        Game.instance.skin.DespawnAsteroidSprites( transform );
        sprite = kind;
        Game.instance.skin.SpawnAsteroidSprites( transform, sprite, initialAngle, flipped );
        SetColor();
    }

    public void DespawnOffscreen()
    {
        toDespawn = true;
    }

    void Despawn()
    {
        Game.instance.skin.DespawnAsteroidSprites( transform );
        Pool.Instance.Despawn( this );
    }

    public void Update()
    {
        float normalisedTime = MobiusTime.time - enterTime;
        if ( normalisedTime > 0f )
        {
            // Only positive times are folded, into the range from minus to plus one wave duration;
            // with a 20 second wave, 25 becomes -15.
            normalisedTime = MobiusTime.Normalise( normalisedTime );
        }

        Vector3 pos = enterPos + ( drift * normalisedTime );

        if ( onScreen || screenBoundsY.Contains( pos.y ) )
        {
            // apply horizontal wrapping and reorient
            pos.x = screenBoundsX.Wrap( pos.x );

            onScreen = screenBoundsY.Contains( pos.y );
            transform.position = pos;

            float angle = initialAngle + ( spin * normalisedTime );
            for ( int i = 0; i < transform.childCount; i++ )
                transform.GetChild( i ).localRotation = Quaternion.Euler( 0, flipped ? 180 : 0, angle );
        }

        // despawn if we should and we're off screen
        if ( !onScreen && toDespawn )
        {
            Despawn();
            return;
        }
        
        // update colours if we cross the midpoint
        if ( MobiusTime.deltaTime > 0f && tOld > 0f && normalisedTime < 0f )
        {
            pass++;
            SetColor();
        }
        else if ( MobiusTime.deltaTime < 0f && tOld < 0f && normalisedTime > 0f )
        {
            pass--;
            SetColor();
        }

        tOld = normalisedTime;
    }

    void SetColor()
    {
        Vector2 offset = uvOffset;
        
        // add offset for colour
        float spriteTime = (
                MobiusTime.startTime
                + ( MobiusTime.waveDuration * 2f * pass )
                + enterTime
            ) % MobiusTime.colourPeriod;
        // Each pass adds two wave durations, the fold period, to the colour time: enterTime 5,
        // pass 1, wave 20, period 97 and start 0 give 45/97, about 0.46, added to the base x
        // offset.
        offset.x += spriteTime / MobiusTime.colourPeriod;
        
        Game.instance.skin.SetAsteroidColor( transform, offset );
    }
}
