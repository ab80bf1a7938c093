using Torrobex.Game;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Game state for dungeon mode.
/// - Uses PlayerData.dungeonProgress instead of the normal level progress.
/// - Builds the map from the DungeonConfig chunk prefabs.
/// </summary>
public class GSDungeon : GameState {
    private const string UI_NAME = "UIDungeon";
    private static GSDungeon instance;
    public static GSDungeon Instance { get { return instance; } }

    [SerializeField]
    private RectTransform mapContent;
    [SerializeField]
    private RectTransform mapMarker;
    [SerializeField]
    private ScrollRect mapScroll;
    [SerializeField]
    private CanvasGroup mapCanvasGroup;
    [SerializeField]
    private AudioClip sfxWin;

    private List<MapChunk> chunks = new List<MapChunk>();
    private Canvas uiMap;
    private int levelCurrent;
    private LevelProgress progress;

    public override void Awake() {
        base.Awake();
        // Only the first instance registers; a later duplicate leaves the static reference
        // untouched, and OnDestroy clears it only for the registered one.
        if (null == instance) {
            instance = this;
        }
    }

    public void OnDestroy() {
        // Every instance subscribes in Start; only the registered one clears the static reference.
        EventMgr.OnEvent -= OnEvent;
        if (instance == this) {
            instance = null;
        }
    }

    private IEnumerator Start() {
        // The dungeon flag is set before the map is built so later code sees dungeon mode active.
        PlayerData.dungeonShowPopup = false;

        // use DUNGEON progress instead of normal progress
        this.progress = PlayerData.dungeonProgress;

        PlayerData.IsDungeonActive = true;

        EventMgr.OnEvent += OnEvent;

        this.uiMap = UIMgr.Open(UI_NAME);

        PopulateChunks();
        RefreshLevels();

        yield return null;
        // The extra frame before and after the marker move lets layout settle so node transforms
        // have their final positions, and lets the clear screen open only after the move has
        // finished.
        yield return StartCoroutine("MoveMarkerIfNeededCR");
        yield return null;
        CheckCompleted();
    }

    /// <summary>
    /// Populates the map content with the dungeon chunk prefabs.
    /// </summary>
    private void PopulateChunks() {
        // if map content or config is missing, exit
        if (null == this.mapContent) {
            return;
        }

        DungeonConfig config = DungeonConfig.Instance;
        if (null == config) {
            return;
        }

        // iterate all dungeon prefabs
        foreach (var item in config.mapChunkPrefabs) {
            // skip null prefabs
            if (null == item) {
                continue;
            }

            // create prefab instance
            GameObject go = Object.Instantiate(item);

            // skip if instantiation failed
            if (null == go) {
                continue;
            }

            // attach prefab as map chunk child of mapContent
            MapChunk chunk = MapUtil.AddMapChunk(this.mapContent, go);
            if (null == chunk) {
                continue;
            }

            // mark chunk as dungeon chunk
            chunk.IsDungeon = true;

            // store chunk reference
            this.chunks.Add(chunk);
        }
    }

    public void RefreshLevels() {
        int levelStart = 0;
        // Chunks are numbered in list order: each chunk's first level is the sum of the NodeCount
        // of the chunks before it, e.g. chunks with 5 and 7 nodes start at 0 and 5.
        for (int i = 0; i < chunks.Count; ++i) {
            MapChunk chunk = chunks[i];
            if (null == chunk) {
                continue;
            }

            MapChunk.InitParam param = new MapChunk.InitParam();
            param.levelStart = levelStart;
            param.levelProgress = this.progress;
            param.levelTotalCount = DungeonConfig.Instance.LevelCount;
            chunk.Init(param);
            chunk.RefreshButtons();

            levelStart += chunk.NodeCount;
        }
    }

    public void SetLevelCurrent(int level) {
        Transform tf = MapUtil.GetLevelTransform(level, this.chunks);
        if (null == tf) {
            return;
        }

        // The marker is re-parented under the node's parent and drawn last, so it appears on top
        // of that chunk's buttons and uses the node's local coordinates.
        mapMarker.SetParent(tf.parent);
        mapMarker.SetAsLastSibling();
        mapMarker.localScale = Vector3.one;
        mapMarker.localPosition = tf.localPosition;
        mapMarker.gameObject.SetActive(true);

        this.levelCurrent = level;
        // Writing the level into the dungeon progress means tapping a different level also changes
        // the saved current level, not only the marker.
        this.progress.Current = level;
    }

    private void OnEvent(int id, object payload) {
        switch (id) {
            case EventType.MapButtonClick:
                OnMapButtonClick((MapButtonClickArgs)payload);
                break;
        }
    }

    private void OnMapButtonClick(MapButtonClickArgs args) {
        if (null == args) {
            return;
        }

        int level = args.level;
        // A second tap on the level already marked opens level selection; a tap on any other level
        // only moves the marker.
        if (this.levelCurrent == level) {
            UIMgr.Open("UILevelSelect");
        } else {
            SetLevelCurrent(level);
        }
    }

    /// <summary>
    /// Moves the marker to the next level after a win, using dungeon progress.
    /// </summary>
    private IEnumerator MoveMarkerIfNeededCR() {
        // default logic: marker moves after winning
        int level = progress.Current;

        // After a win the stored progress already points one level ahead, so the marker starts on
        // the level just won and animates forward from there.
        if (PlayerData.levelAdvanced) {
            level -= 1;
        }

        // set current marker position
        SetLevelCurrent(level);

        // if marker is not assigned, exit
        if (null == this.mapMarker) {
            yield break;
        }

        // if level did not advance, no movement
        if (!PlayerData.levelAdvanced) {
            yield break;
        }

        // reset flag
        PlayerData.levelAdvanced = false;

        // compute destination
        int levelTo = this.progress.Current + 1;
        int levelFrom = levelTo - 1;

        Transform nodeFrom = MapUtil.GetLevelTransform(levelFrom, this.chunks);
        Transform nodeTo = MapUtil.GetLevelTransform(levelTo, this.chunks);

        // exit if node not found
        if (null == nodeFrom || null == nodeTo) {
            yield break;
        }

        // show marker
        this.mapMarker.gameObject.SetActive(true);

        // place marker at the start node
        MapUtil.MoveMarkerToLevel(this.mapMarker, nodeFrom);

        Vector3 posStart = nodeFrom.position;
        Vector3 posEnd = nodeTo.position;

        // movement duration
        float total = GlobalConfig.Instance.moveMarkerDuration;
        float curr = 0;

        // disable UI while moving
        SetUIMapInteractable(false);

        yield return null;

        // move marker
        while (curr <= total) {
            curr += Time.deltaTime;
            // t can slightly exceed 1 on the last frame; the later snap to nodeTo fixes the final
            // position.
            float t = curr / total;
            mapMarker.position = Vector3.Lerp(posStart, posEnd, t);
            yield return null;
        }

        // snap to goal
        MapUtil.MoveMarkerToLevel(this.mapMarker, nodeTo);
        yield return null;

        // update level progress
        SetLevelCurrent(levelTo);

        // enable UI again
        SetUIMapInteractable(true);

        // auto-open select level modal
        UIMgr.Open("UILevelSelect");

        // save changes
        PlayerData.Save();
    }

    private void CheckCompleted() {
        // Only trigger if dungeon completed
        if (!PlayerData.dungeonCompleted || PlayerData.dungeonClaimed != 0) {
            return;
        }

        // Make sure config exists
        DungeonConfig cfg = DungeonConfig.Instance;
        if (cfg == null) return;

        // Open the clear UI (NOT dungeon map)
        UIMgr.Open("UIDungeonClear");

        // save player data
        PlayerData.Save();
    }

    private void SetUIMapInteractable(bool interactable) {
        if (null == uiMap) {
            return;
        }
        CanvasGroup cg = this.uiMap.GetComponent<CanvasGroup>();
        if (null != cg) {
            cg.interactable = interactable;
        }
    }
}
