/*
 * Spawns falling minerals for a round from pooled prefabs, always in pairs. Restart rolls which
 * wave is magical, picks sorted random entry times within the first wave and spawns the starting
 * set. Afterwards OnNewWave, registered as a wave handler, adds at most one more mineral per wave.
 * Each mineral id yields a normal copy and a copy mirrored in x that enters one wave later, and
 * both are kept in spawnedMinerals so OnSkinChanged can swap their sprites. With logging on,
 * Restart opens a tab-separated log file and CreateMineral appends one row per id.
 */
using System.Collections.Generic;
using UnityEngine;
using System.IO;
using System;

public class CreateMinerals : MonoBehaviour {
    #region References
    /// <summary>
    /// Counts mineral ids made this round, not objects: each id adds two entries to
    /// spawnedMinerals.
    /// </summary>
    private int nMinerals;
    private List<MineralDrift> spawnedMinerals = new List<MineralDrift>();
    public MineralDrift mineralPrefab;
    #endregion

    #region Settings
    public int startingMinerals = 10;
    public float baseYSpeed = 1.25f;
    public float xSpeedNoise = 1.0f;
    public float ySpeedNoise = 1.0f;

    public int magicalWave = 10;
    public MineralDrift.Magic magicType = MineralDrift.Magic.SlowTime;
    #endregion

    #region Logging
    public bool logging;

    // The text output stream where logs are written into.
    private StreamWriter log;
    /// <summary>
    /// Lives under the user's personal folder; Restart creates the directory if it is missing.
    /// </summary>
    private string logPath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Personal), "Documents/Logs");

    /// <summary>
    /// Argument 0 is the directory and argument 1 the current time, so each Restart writes a new
    /// file named by the second it began.
    /// </summary>
    public string logNameFormat = "{0}/minerals-{1:yyyy-MM-dd-HH-mm-ss}.txt";
    #endregion

    #region Unity Functions
    protected void Awake() {
        SkinManager.OnSkinChanged += OnSkinChanged;
    }
    #endregion

    public void Restart() {
        MobiusTime.AddNewWaveHandler(OnNewWave);
        #region Setup log
        if (logging) {
            // Create directory if it doesn't exist already
            if (!Directory.Exists(logPath)) {
                Directory.CreateDirectory(logPath);
            }
            
            // The path where logs are written to
            string path = string.Format(logNameFormat, logPath, System.DateTime.Now);

            // The previous round's log is closed first, so its rows are written out.
            this.log?.Close();
            this.log = new StreamWriter(path);

            // Begin with a header naming each column of the log data.
            this.log.WriteLine("index\tentryTime\tx\tvx\tvy");
            this.log.Flush();
        }
        #endregion

        // Random.value spans 0 to 1 inclusive, so the magical wave is 5 to 15, replacing any value
        // set on the component.
        magicalWave = 5 + Mathf.RoundToInt(UnityEngine.Random.value * 10);

        this.nMinerals = this.startingMinerals;
        List<float> entryTimes = new List<float>();
        for (int i = 0; i < this.nMinerals; i++) {
            // Staggering their appearance over time
            float entryTime = UnityEngine.Random.value * MobiusTime.waveDuration;
            entryTimes.Add(entryTime);
        }
        // Sorted so that ids ascend with entry time and log rows come in the order the minerals
        // enter.
        entryTimes.Sort();

        this.spawnedMinerals.Clear();
        for (int i = 0; i < this.nMinerals; i++) {
            // Staggering their appearance over time
            CreateMineral(i, entryTimes[i], false);
        }
    }

    private void OnDestroy() {
        SkinManager.OnSkinChanged -= OnSkinChanged;
        if (logging) {
            // log exists only if Restart ran with logging on, so it can be null here.
            this.log?.Close();
        }
    }

    #region Minerals
    private void CreateMineral(int id, float enterTime, bool magical) {
        // A viewport y of 1 is the top edge, so each mineral starts at a random x along the top of
        // the screen.
        Vector3 entryP = new Vector3(UnityEngine.Random.value, 1f, 0f);
        entryP = Camera.main.ViewportToWorldPoint(entryP);
        entryP.z = 0f;

        float driftX = Mathf.Lerp(-this.xSpeedNoise, this.xSpeedNoise, UnityEngine.Random.value);
        // With baseYSpeed 1.25 and ySpeedNoise 1, the fall speed lies between 0.25 and 2.25; it is
        // negated below so minerals move down.
        float driftY = Mathf.Lerp(this.baseYSpeed - this.ySpeedNoise, this.baseYSpeed + this.ySpeedNoise, UnityEngine.Random.value);

        if (logging) {
            this.log.WriteLine(string.Format("{0}\t{1}\t{2}\t{3}\t{4}", id, enterTime, entryP.x, driftX, driftY));
        }

        #region First copy
        MineralDrift mineral = Pool.Instance.Spawn(this.mineralPrefab);
        this.spawnedMinerals.Add(mineral);

        mineral.name = "Mineral " + id;
        mineral.transform.SetParent(this.transform);
        mineral.transform.localPosition = Vector3.zero;
        mineral.transform.localRotation = Quaternion.identity;
        mineral.drift = new Vector3(driftX, -driftY, 0.0f);
        mineral.enterTime = enterTime;
        mineral.enterPos = entryP;
        mineral.magic = magical ? magicType : MineralDrift.Magic.None;

        mineral.Initialise();
        #endregion

        #region Flipped copy
        MineralDrift flippedMineral = Pool.Instance.Spawn(this.mineralPrefab);
        this.spawnedMinerals.Add(flippedMineral);

        flippedMineral.name = "Mineral " + id + "f";
        flippedMineral.transform.SetParent(this.transform);
        flippedMineral.transform.localPosition = Vector3.zero;
        flippedMineral.transform.localRotation = Quaternion.identity;
        flippedMineral.drift = new Vector3(-driftX, -driftY, 0.0f);
        flippedMineral.enterTime = enterTime + MobiusTime.waveDuration;
        // Mirrors the world entry point about x = 0; this copy also drifts with negated x and
        // enters a full waveDuration after the first.
        entryP.x = -entryP.x;
        flippedMineral.enterPos = entryP;
        flippedMineral.magic = magical ? magicType : MineralDrift.Magic.None;

        flippedMineral.Initialise();
        #endregion
    }

    public void OnNewWave(int wave) {
        if (Game.instance.GameState != GameState.InGame) {
            return;
        }

        // Allows one new id per wave until the count reaches startingMinerals plus the wave: with
        // 10 starting, wave 3 adds one only while fewer than 13 ids exist.
        if (this.nMinerals < this.startingMinerals + wave) {
            // Enters at a random time inside the given wave, e.g. wave 3 gives a time between 3
            // and 4 wave durations.
            float entryTime = (wave + UnityEngine.Random.value) * MobiusTime.waveDuration;
            CreateMineral(this.nMinerals, entryTime, wave == this.magicalWave);
            this.nMinerals++;
        }
    }

    private void OnSkinChanged(Skin skin) {
        for (int i = 0; i < this.spawnedMinerals.Count; i++) {
            var mineral = this.spawnedMinerals[i];
            mineral.SwapSprites();
        }
    }
    #endregion
}
