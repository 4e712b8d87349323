/*
 * Measures the average frame rate over each wave and sends it as an "fps" analytics event. Update
 * counts frames. On each new wave or on game over, Report divides the frames by the seconds since
 * the last report, then restarts both counts.
 */
using UnityEngine;
using UnityEngine.Analytics;
using System.Collections.Generic;

public class FPSLogger : MonoBehaviour
{
    private float time;
    private int frames;

    private void Start()
    {
        MobiusTime.AddNewWaveHandler(OnNewWave);
        Game.instance.AddGameOverHandler(OnGameOver);
        time = Time.time;
    }

    private void Update()
    {
        frames++;
    }

    private void Report(int wave)
    {
        // time holds the start timestamp until here and is then reused as the elapsed span; for
        // example, 300 frames over 10 s gives 30 fps.
        time = Time.time - time;

        const string eventName = "fps";
        float fps = frames / time;

        Debug.Log("[FPSCounter] wave " + wave + " fps = " + fps);
        Dictionary<string, object> data = new Dictionary<string, object>();
        data.Add("wave", wave);
        data.Add("fps", fps);
        
        Analytics.CustomEvent(eventName, data);

        time = Time.time;
        frames = 0;
    }

    public void OnNewWave(int wave)
    {
        // The wave number passed in has started, so the figures belong to the previous wave.
        Report(wave-1);
    }

    public void OnGameOver()
    {
        Report(MobiusTime.wave);
    }
}
