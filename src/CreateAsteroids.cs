/*
 * Builds the asteroid field for a round: Restart sizes the count to the screen, draws sorted entry
 * times within one wave, and spawns each asteroid with a mirrored twin that enters a wave later.
 * Spawned asteroids sit in a list in twin pairs at even and odd indices. Skin changes use these
 * pairs to give both twins one new sprite, and from startDeletingOnWave on, each new wave sends
 * one random pair off to despawn. Optional logging writes one tab-separated row per asteroid to a
 * timestamped file.
 */
using UnityEngine;
using System.IO;
using System;

public class CreateAsteroids : MonoBehaviour
{
    public float nAsteroidsBase = 7.2f;
    int nAsteroids;
    public float buffer = 1f;
    public float baseYSpeed = 5f;
    public float xSpeedNoise = 1.5f;
    public float ySpeedNoise = 1.5f;
    public float spinNoise = 5f;
    public int startDeletingOnWave = 1;

    public AsteroidDrift asteroidPrefab;

    public bool logging;
    StreamWriter log;
    string logPath = Path.Combine( Environment.GetFolderPath( Environment.SpecialFolder.MyDocuments ), "Documents/Logs" );
    public string logNameFormat = "{0}/asteroids-{1:yyyy-MM-dd-HH-mm-ss}.txt";

    System.Collections.Generic.List<AsteroidDrift> spawnedAsteroids = new System.Collections.Generic.List<AsteroidDrift>();

    protected void Awake()
    {
        SkinManager.OnSkinChanged += OnSkinChanged;
    }

    protected void OnDestroy()
    {
        SkinManager.OnSkinChanged -= OnSkinChanged;
    }

    public void Restart()
    {
        // Count scales with the visible half-width: orthographicSize 5 and aspect 0.5625 give 7.2
        // × 5 × 0.5625 = 20.25, rounded to 20.
        nAsteroids = Mathf.RoundToInt( nAsteroidsBase * Camera.main.orthographicSize * Camera.main.aspect );

        if ( logging )
        {
            if ( !Directory.Exists( logPath ) )
                Directory.CreateDirectory( logPath );

            string path = string.Format( logNameFormat, logPath, DateTime.Now );
            log = new StreamWriter( path );
            // set up header row
            log.WriteLine( "index\tkind\tentryTime\tx\tvx\tvy" );
        }

        // generates list of random preset timings
        var presetTimings = new System.Collections.Generic.List<float>();
        for ( int i = 0; i < nAsteroids; i++ )
        {
            // triangular distribution
            float timing = ( UnityEngine.Random.value + UnityEngine.Random.value ) / 2f;
            // apply buffer & scale
            timing = buffer + ( timing * ( MobiusTime.waveDuration - ( 2f * buffer ) ) );
            presetTimings.Add( timing );
        }
        // sort so they come in order
        presetTimings.Sort();
        // generate actual asteroids
        spawnedAsteroids.Clear();
        for ( int i = 0; i < nAsteroids; i++ )
            CreateAsteroid( i, presetTimings[ i ] );

        // Register for New Wave Callback
        MobiusTime.AddNewWaveHandler( OnNewWave );

        if ( logging )
            log.Close();
    }

    void CreateAsteroid( int id, float enterTime )
    {
        // find random enter position
        Vector3 pos = new Vector3( UnityEngine.Random.value, 1f, 0f );
        // Viewport y of 1 is the top edge, at a random x across the width.
        pos = Camera.main.ViewportToWorldPoint( pos );
        pos.z = 0;

        float xSpeed = Mathf.Lerp( -xSpeedNoise, xSpeedNoise, UnityEngine.Random.value );
        float ySpeed = Mathf.Lerp( baseYSpeed - ySpeedNoise, baseYSpeed + ySpeedNoise, UnityEngine.Random.value );
        float spin = Mathf.Lerp( -spinNoise, spinNoise, UnityEngine.Random.value );

        float angle = Mathf.Lerp( 0, 360, UnityEngine.Random.value );

        // find random sprite
        int sprite = (int)( Mathf.Floor( UnityEngine.Random.value * Game.instance.skin.CurrentSkin.asteroids.Length ) );

        if ( logging )
            log.WriteLine( $"{id}\t{sprite}\t{enterTime}\t{pos.x}\t{xSpeed}\t{ySpeed}" );

        // create main-component instance
        var a = Pool.Instance.Spawn<AsteroidDrift>( asteroidPrefab );
        spawnedAsteroids.Add( a );
        a.gameObject.name = "Asteroid " + id;
        a.transform.SetParent( transform );
        a.transform.localPosition = Vector3.zero;
        a.transform.localRotation = Quaternion.identity;
        a.initialAngle = angle;
        a.spin = spin;
        a.flipped = false;
        // Drift points down the screen; AsteroidDrift places the asteroid at enterPos plus drift
        // times its folded time.
        a.drift = new Vector3( xSpeed, -ySpeed, 0 );
        a.enterTime = enterTime;
        a.enterPos = pos;
        a.sprite = sprite;
        a.Initialise();

        // create flipped instance
        var b = Pool.Instance.Spawn<AsteroidDrift>( asteroidPrefab );
        spawnedAsteroids.Add( b );
        b.gameObject.name = "Asteroid " + id + "f";
        b.transform.SetParent( transform );
        b.transform.localPosition = Vector3.zero;
        b.transform.localRotation = Quaternion.identity;
        b.initialAngle = angle;
        b.spin = spin;
        b.flipped = true;
        b.drift = new Vector3( -xSpeed, -ySpeed, 0 );
        // The twin mirrors x position and horizontal drift and enters one wave later, so its path
        // is the mirror image, one wave behind.
        b.enterTime = enterTime + MobiusTime.waveDuration;
        pos.x = -pos.x;
        b.enterPos = pos;
        b.sprite = sprite;
        b.Initialise();
    }

    void OnSkinChanged( Skin skin )
    {
        int sprite = 0;
        for ( int i = 0; i < spawnedAsteroids.Count; i++ )
        {
            // find random sprite, one for each pair of twins
            if ( i % 2 == 0 )
                sprite = (int)( Mathf.Floor( UnityEngine.Random.value * Game.instance.skin.CurrentSkin.asteroids.Length ) );

            AsteroidDrift a = spawnedAsteroids[ i ];
            a.SwapSprites( sprite );
        }
    }

    void OnNewWave( int wave )
    {
        // A negative startDeletingOnWave turns thinning off.
        if ( startDeletingOnWave >= 0 && wave >= startDeletingOnWave )
        {
            int nPairs = spawnedAsteroids.Count / 2;
            if ( nPairs > 0 )
            {
                // Random.Range with int arguments excludes the upper bound, so index lies in 0 to
                // nPairs - 1.
                int index = Mathf.FloorToInt( UnityEngine.Random.Range( 0, nPairs ) );
                spawnedAsteroids[ 2 * index ].DespawnOffscreen();
                spawnedAsteroids[ 2 * index + 1 ].DespawnOffscreen();
                // Removing both entries keeps later pairs on even and odd indices; the asteroids
                // themselves leave once off screen.
                spawnedAsteroids.RemoveRange( 2 * index, 2 );
            }
        }
    }
}
