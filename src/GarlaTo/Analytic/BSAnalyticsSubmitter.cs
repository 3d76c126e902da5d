/*
 * Keeps one enabled instance that listens to static game events while enabled and sends them to
 * Unity Analytics with CustomEvent. Each event is also logged as colored rich text in eventList,
 * which holds the ten newest entries. Update polls the local non-AI player's weapon each frame and
 * turns switches, ammo drops and finished reloads into per-weapon counters. It also counts key
 * presses toward APM and accumulates played and AFK time by game state. OnStartGameRule resets the
 * timers and starts a timed coroutine for FPS and APM averages. OnEndGameRule sends the post-game
 * and per-weapon events, clears per-game data and stops coroutines.
 */
using UnityEngine;
using UnityEngine.Analytics;
using System;
using System.Collections.Generic;
using System.Collections;
using GarlaTo;
using GarlaTo.Common;
using GarlaTo.GameRule;
using static GarlaTo.GameRule.OfficialRule.RuleTeamFreeForAll;

namespace GarlaTo.Analytic
{
    public class BSAnalyticsSubmitter : MonoBehaviour
    {
        /// <summary>
        /// Set in OnEnable and cleared in OnDisable only while it still refers to this component,
        /// so the most recently enabled instance wins.
        /// </summary>
        private static BSAnalyticsSubmitter instance;

        public static BSAnalyticsSubmitter Instance
        {
            get { return BSAnalyticsSubmitter.instance; }
            private set { BSAnalyticsSubmitter.instance = value; }
        }

        #region Events Label

        /// <summary>
        /// Member names become the CustomEvent event names through ToString, so renaming one
        /// changes the name recorded by Analytics.
        /// </summary>
        public enum AnalyticsEvent
        {
            CharacterCreated,
            TakeDownEvent,
            PostGameEvent,
            WeaponEvent,
            ItemEvent,
            PreGameEvent
        }

        /// <summary>
        /// These labels only appear in the eventList text. The CustomEvent dictionaries use their
        /// own literal keys, which currently match, so editing one side does not change the other.
        /// </summary>
        public static class TakeDownEventLabel
        {
            public static readonly string friendlyFire = "Friendly Fire?";
            public static readonly string weapon = "Weapon";
            public static readonly string downPosition = "Down Position";
            public static readonly string takeDownType = "Take Down Type";
            public static readonly string isReloading = "Reloading?";
        }

        /// <summary>
        /// Sent to Analytics as its int value, so reordering members changes what earlier recorded
        /// numbers mean.
        /// </summary>
        public enum TakeDownType
        {
            Player2Player,
            Player2AI,
            AI2Player,
            Self
        }

        public static class ClassSelectionLabel
        {
            public static readonly string selectedClass = "Class";
        }

        public static class WeaponUsageLabel
        {
            public static readonly string weaponName = "Weapon Name";
            public static readonly string weaponUsed = "Weapon Used";
            public static readonly string weaponFire = "Weapon Fired";
            public static readonly string deploymentPosition = "Deployment Position";
        }

        public static class PostGameStatLabel
        {
            public static readonly string activeTime = "Active Time";
            public static readonly string roundTime = "Round Time";
            public static readonly string playedTime = "Played Time";
        }

        #endregion

        /// <summary>
        /// Averages are running halves, not true means: each new sample is averaged with the
        /// previous average. A value of zero is treated as "no sample yet".
        /// </summary>
        public float FPSAvg;
        public float FPSPeak;
        public float APMAvg;
        public float APMPeak;

        /// <summary>
        /// Number of frames with a key-down during the current 60-tick window. The coroutine folds
        /// it into APMAvg and APMPeak, then zeroes it.
        /// </summary>
        public float APM;
        public float AFKTime;
        public float PlayedTime;         /* StartReady to intermission */

        public int HumanCount;
        public int AILevel;
        public int MaxPlayer;

        /// <summary>
        /// Display strings mirroring weaponUsage, rebuilt after every counter change and reset to
        /// empty at game end.
        /// </summary>
        public string[] WeaponUsageList = new string[0];

        /// <summary>
        /// Newest entry first, trimmed to ten by DumpToEvent.
        /// </summary>
        public List<string> eventList = new List<string>();

        /// <summary>
        /// Per-weapon counters. ToString orders them used, shots, reloads; for example, new
        /// WeaponUsage(2, 1, 5) prints "Used 2, Shoot 5, Reload 1".
        /// </summary>
        public class WeaponUsage
        {
            public int used;
            public int reloaded;
            public int shotCount;

            public WeaponUsage(int used, int reloaded, int shotCount)
            {
                this.used = used;
                this.reloaded = reloaded;
                this.shotCount = shotCount;
            }

            public override string ToString()
            {
                return string.Format("Used {0}, Shoot {1}, Reload {2}", used, shotCount, reloaded);
            }
        }

        /// <summary>
        /// Coroutine ticks since APM was last rolled into the averages.
        /// </summary>
        private int secondCounter = 0;
        private float lastActiveTime;

        private Dictionary<GarlaToTag, WeaponUsage> weaponUsage = new Dictionary<GarlaToTag, WeaponUsage>();
        /// <summary>
        /// Holds only the result of the most recent CustomEvent call, which is logged in debug
        /// mode.
        /// </summary>
        private AnalyticsResult result;
        /// <summary>
        /// Starts at INTERMISSION, so the first frame of any other state counts as a change in
        /// Update.
        /// </summary>
        private GameState lastGameState = GameState.INTERMISSION;

        /// <summary>
        /// Reallocates the array only when the key count changed, then rewrites every entry in the
        /// dictionary's enumeration order.
        /// </summary>
        private void UpdateWeaponUsageList()
        {
            GarlaToTag[] keys = new GarlaToTag[weaponUsage.Keys.Count];
            weaponUsage.Keys.CopyTo(keys, 0);
            if (keys.Length != WeaponUsageList.Length)
            {
                WeaponUsageList = new string[keys.Length];
            }

            for (int i = 0; i < WeaponUsageList.Length; i++)
            {
                WeaponUsageList[i] = keys[i].ToString() + ": " + weaponUsage[keys[i]].ToString();
            }
        }

        /// <summary>
        /// The first sighting of a tag creates its entry with 1 in this counter; later calls
        /// increment it. ReloadWeapon and FireWeapon follow the same pattern for their own
        /// counters.
        /// </summary>
        private void UseWeapon(GarlaToTag weaponTag)
        {
            if (!weaponUsage.ContainsKey(weaponTag))
            {
                weaponUsage.Add(weaponTag, new WeaponUsage(1, 0, 0));
            }
            else
            {
                weaponUsage[weaponTag].used++;
            }

            UpdateWeaponUsageList();
        }

        private void ReloadWeapon(GarlaToTag weaponTag)
        {
            if (!weaponUsage.ContainsKey(weaponTag))
            {
                weaponUsage.Add(weaponTag, new WeaponUsage(0, 1, 0));
            }
            else
            {
                weaponUsage[weaponTag].reloaded++;
            }

            UpdateWeaponUsageList();
        }

        private void FireWeapon(GarlaToTag weaponTag)
        {
            if (!weaponUsage.ContainsKey(weaponTag))
            {
                weaponUsage.Add(weaponTag, new WeaponUsage(0, 0, 1));
            }
            else
            {
                weaponUsage[weaponTag].shotCount++;
            }

            UpdateWeaponUsageList();
        }

        private void DumpToEvent(string eventMessage)
        {
            this.DumpToEvent(eventMessage, GUI.color);
        }

        /// <summary>
        /// Inserting at index 0 and trimming from the end keeps the ten newest entries; an eleventh
        /// insert drops the oldest.
        /// </summary>
        private void DumpToEvent(string eventMessage, Color color)
        {
            eventList.Insert(0, Utils.RichTextColorWrapper(eventMessage, color));
            while (eventList.Count > 10)
            {
                eventList.RemoveAt(eventList.Count - 1);
            }
        }

        /// <summary>
        /// Every handler added here is removed in OnDisable. Keeping that pairing stops the static
        /// events from calling a disabled or destroyed component.
        /// </summary>
        private void OnEnable()
        {
            Instance = this;

            /* Add Event Listener */
            WaterBalloon.onTakeDownEvent += OnTakeDownEvent;
            WaterBalloon.onHitEvent += OnHitEvent;
            BasicCharacterBase.onCharCreated += OnCharacterCreated;
            GameRuleBase.onStartGameRule += OnStartGameRule;
            GameRuleBase.onEndGameRule += OnEndGameRule;
            Item.onItemDeployment += OnItemDeployment;
        }

        /// <summary>
        /// Tags are chosen by exact runtime type, so subclasses of these item types fall back to
        /// Other. The handler runs only on the server and only for an item that exists.
        /// </summary>
        private void OnItemDeployment(Item item, Vector3 position)
        {
            if (Network.isServer && item)
            {
                GarlaToTag itemTag = GarlaToTag.Other;
                System.Type type = item.GetType();

                if (type == typeof(PoleItem)) { itemTag = GarlaToTag.Pole; }
                if (type == typeof(TurretItem)) { itemTag = GarlaToTag.Turret; }
                if (type == typeof(DiskItem)) { itemTag = GarlaToTag.DiskDryer; }
                if (type == typeof(ShieldItem)) { itemTag = GarlaToTag.DigitalShield; }

                this.DumpToEvent(
                    Utils.StringConCat(new object[] {
                        AnalyticsEvent.ItemEvent.ToString(), "\n\t",
                        WeaponUsageLabel.weaponName, ": ", itemTag.ToString(), "\n\t",
                        WeaponUsageLabel.deploymentPosition, ": ", position }),
                    Color.white);

                result = Analytics.CustomEvent(AnalyticsEvent.ItemEvent.ToString(),
                    new Dictionary<string, object>{
                    {"Item", itemTag},
                    {"Position", position} });

                if (GameConsole.DebugMode)
                {
                    Debug.Log(AnalyticsEvent.ItemEvent.ToString() + result.ToString());
                }
            }
        }

        /// <summary>
        /// Runs on clients and server alike. Timers are zeroed, but the FPS and APM averages and
        /// peaks carry over from earlier games. MaxPlayer keeps its previous value unless the rule
        /// parameter is a TFFAParam or a subclass of it.
        /// </summary>
        private void OnStartGameRule(GameRuleBase gameRule)
        {
            if (Application.isEditor)
            {
                Debug.LogWarning("Analytic started...");
            }

            PlayedTime = 0;
            AFKTime = 0;

            HumanCount = 1;

            AILevel = (int)GameSettings.Instance.gameplaySettings.aiLevelGlobal;

            if (typeof(TFFAParam).IsAssignableFrom(gameRule.RuleParameter.GetType()))
            {
                TFFAParam tffaParam = (TFFAParam)gameRule.RuleParameter;
                MaxPlayer = tffaParam.maxPlayers;
            }

            this.DumpToEvent(
                Utils.StringConCat(new object[] {
                    AnalyticsEvent.PreGameEvent.ToString(), "\n\t",
                    "AI Level Global", ": ", AILevel, "\n\t",
                    "Max Player", ": ", MaxPlayer }),
                Color.magenta);

            result = Analytics.CustomEvent(AnalyticsEvent.PreGameEvent.ToString(),
                    new Dictionary<string, object>{
                    {"AI Level Global", AILevel},
                    {"Max Player", MaxPlayer} });

            if (GameConsole.DebugMode)
            {
                Debug.Log(AnalyticsEvent.PreGameEvent.ToString() + result.ToString());
            }

            /* start corotune */
            StartCoroutine(CounterCoroutine(1.0f));
        }

        /// <summary>
        /// Active time is PlayedTime minus AFKTime; for example, 300 s played with 45 s AFK gives
        /// 255. One WeaponEvent is sent per weapon tag before the counters are cleared.
        /// StopAllCoroutines ends the counter coroutine started in OnStartGameRule.
        /// </summary>
        private void OnEndGameRule()
        {
            if (Application.isEditor)
            {
                Debug.LogWarning("Analytic ended...");
            }

            this.DumpToEvent(
                Utils.StringConCat(new object[] {
                    AnalyticsEvent.PostGameEvent.ToString(), "\n\t",
                    PostGameStatLabel.playedTime, ": ", PlayedTime, "\n\t",
                    PostGameStatLabel.activeTime, ": ", PlayedTime - AFKTime }),
                Color.cyan);

            result = Analytics.CustomEvent(AnalyticsEvent.PostGameEvent.ToString(),
                new Dictionary<string, object>{
                    { "Played Time", PlayedTime },
                    { "AFK Time", AFKTime },
                    { "Active Time", PlayedTime - AFKTime },
                    { "FPS Avg", FPSAvg },
                    { "FPS Peak", FPSPeak} });

            if (GameConsole.DebugMode)
            {
                Debug.Log(AnalyticsEvent.PostGameEvent.ToString() + result.ToString());
            }

            /* weapon usage analytic */
            GarlaToTag[] keys = new GarlaToTag[weaponUsage.Keys.Count];
            weaponUsage.Keys.CopyTo(keys, 0);
            for (int i = 0; i < keys.Length; i++)
            {
                GarlaToTag weaponName = keys[i];
                WeaponUsage usage = weaponUsage[weaponName];
                result = Analytics.CustomEvent(AnalyticsEvent.WeaponEvent.ToString(),
                    new Dictionary<string, object>{
                    {"Weapon Name", weaponName},
                    {"Used", usage.used},
                    {"Fire", usage.shotCount},
                    {"Reloaded", usage.reloaded} });

                if (GameConsole.DebugMode)
                {
                    Debug.Log(AnalyticsEvent.WeaponEvent.ToString() + result.ToString());
                }
            }
            weaponUsage.Clear();
            WeaponUsageList = new string[0];

            eventList.Clear();
            StopAllCoroutines();
        }

        private void OnHitEvent(BasicCharacterBase source, BasicCharacterBase dest, float wetValue, Vector3 hitPosition)
        {
            if (!Network.isServer)
            {
                return;
            }
        }

        /// <summary>
        /// Server only, and both characters must exist. AI-against-AI take-downs are dropped before
        /// classification. Player2Player is the default and later checks override it, so a human
        /// downing themself ends as Self. An AI downing itself is not recorded, because both sides
        /// are AI.
        /// </summary>
        private void OnTakeDownEvent(BasicCharacterBase source, BasicCharacterBase dest, GarlaToTag weapon)
        {
            if (!Network.isServer)
            {
                return;
            }

            if (source && dest)
            {
                if (!(source.controlledByAI && dest.controlledByAI))
                {
                    TakeDownType takeDownType = TakeDownType.Player2Player;
                    if (source.controlledByAI && !dest.controlledByAI)
                    {
                        takeDownType = TakeDownType.AI2Player;
                    }
                    if (!source.controlledByAI && dest.controlledByAI)
                    {
                        takeDownType = TakeDownType.Player2AI;
                    }
                    if (source == dest)
                    {
                        takeDownType = TakeDownType.Self;
                    }

                    // A victim without a weapon reports false for the reloading field.
                    this.DumpToEvent(
                        Utils.StringConCat(new object[] {
                            AnalyticsEvent.TakeDownEvent.ToString(), "\n\t",
                            TakeDownEventLabel.friendlyFire, ": ", source.IsSameTeam(dest), "\n\t",
                            TakeDownEventLabel.weapon, ": ", weapon.ToString(), "\n\t",
                            TakeDownEventLabel.downPosition, ": ", dest.transform.position, "\n\t",
                            TakeDownEventLabel.takeDownType, ": ", takeDownType, "\n\t",
                            TakeDownEventLabel.isReloading, ": ", (dest.getWeapon() ? dest.getWeapon().isReloading() : false) }),
                        Color.red);

                    result = Analytics.CustomEvent(AnalyticsEvent.TakeDownEvent.ToString(),
                        new Dictionary<string, object>{
                            {"Friendly Fire?", source.IsSameTeam(dest)},
                            {"Weapon", (int)weapon},
                            {"Down Position", dest.transform.position},
                            {"Take Down Type", (int)takeDownType},
                            {"Reloading?", dest.getWeapon() ? dest.getWeapon().isReloading() : false}
                        });

                    if (GameConsole.DebugMode)
                    {
                        Debug.Log(AnalyticsEvent.TakeDownEvent.ToString() + result.ToString());
                    }
                }
            }
        }

        /// <summary>
        /// Records class selection only for a non-AI BSStandardCharacter, or a subclass of it,
        /// whose network view is owned by this machine's player. There is no server check, so each
        /// machine reports its own character.
        /// </summary>
        private void OnCharacterCreated(BasicCharacterBase character)
        {
            if (character && typeof(BSStandardCharacter).IsAssignableFrom(character.GetType()))
            {
                BSStandardCharacter norrivelCharacter = (BSStandardCharacter)character;
                if (norrivelCharacter.NetworkViewComponent && norrivelCharacter.NetworkViewComponent.owner == Network.player)
                {
                    if (!norrivelCharacter.controlledByAI)
                    {
                        /* Is a playable character */
                        this.DumpToEvent(
                            Utils.StringConCat(new object[] {
                                AnalyticsEvent.CharacterCreated.ToString(), "\n", "\t",
                                ClassSelectionLabel.selectedClass, " ", norrivelCharacter.characterTag.ToString() }),
                            Color.green);

                        result = Analytics.CustomEvent(AnalyticsEvent.CharacterCreated.ToString(),
                            new Dictionary<string, object>{
                            {"Class", (int)norrivelCharacter.characterTag}
                        });

                        if (GameConsole.DebugMode)
                        {
                            Debug.Log(AnalyticsEvent.CharacterCreated.ToString() + result.ToString());
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Previous-frame snapshot of the local player's weapon. Update compares it against the
        /// current weapon to derive use, fire and reload counts.
        /// </summary>
        private GarlaToTag lastWeapTag;
        private bool isReloading = false;
        private int lastAmmo;

        #region Update Session Length

        /// <summary>
        /// Looked up again whenever it is null or destroyed. The lookup also resets lastWeapTag to
        /// Other, so the first weapon seen afterwards counts as a use.
        /// </summary>
        private NetPlayerViewer serverViewer;

        /// <summary>
        /// Does all polling only while connected as server or client. The timers and AFK tracking
        /// also need a game rule to be playing.
        /// </summary>
        private void Update()
        {
            /* process app playing time */
            if (Network.isServer || Network.isClient)
            {
                /* process weapon usage & hit */
                if (!serverViewer)
                {
                    lastWeapTag = GarlaToTag.Other;
                    serverViewer = NetPlayerViewer.GetViewer(Network.player, (item) => { return !item.isAI; });
                }

                if (serverViewer)
                {
                    BasicCharacterBase serverChar = serverViewer.PlayerMainClass;
                    if (serverChar)  /* player character alive*/
                    {
                        Weapon serverCharWeapon = serverChar.getWeapon();
                        if (serverCharWeapon)   /* 1. may use nothing. 2. may be currently reload */
                        {
                            /* process reload */
                            if (serverCharWeapon.isReloading() != isReloading)
                            {
                                // A reload is counted only when the flag turns from true to false,
                                // that is, when a reload ends.
                                isReloading = serverCharWeapon.isReloading();
                                if (!serverCharWeapon.isReloading())
                                {
                                    ReloadWeapon(serverCharWeapon.weaponTag);
                                }
                            }

                            // Ammo is compared only when the weapon tag stays the same, so a
                            // switch is never counted as a shot. Any drop counts as one shot per
                            // frame; for example, 10 to 7 in one frame adds 1. Ammo rising from a
                            // reload adds nothing.
                            if (lastWeapTag != serverCharWeapon.weaponTag)
                            {
                                lastWeapTag = serverCharWeapon.weaponTag;
                                UseWeapon(lastWeapTag);
                            }
                            else
                            {
                                if (lastAmmo > serverCharWeapon.getAmmoCount())
                                {
                                    FireWeapon(lastWeapTag);
                                }
                            }
                            lastAmmo = serverCharWeapon.getAmmoCount();
                        }
                        else     /* no weapon */
                        {
                            // lastWeapTag is left unchanged, so re-equipping the same weapon is
                            // not a new use. Because lastAmmo is zero, the first frame back also
                            // cannot register a shot.
                            isReloading = false;
                            lastAmmo = 0;
                        }

                        /* process APM */
                        if (!Cursor.visible)
                        {
                            // Counts at most one action per frame, only while the cursor is hidden
                            // and the character's wetness is below 1.
                            if (Input.anyKeyDown && serverChar.getWet01() < 1.0f)
                            {
                                APM++;
                            }
                        }
                    }
                }

                /* note, current script only run in mutliplayer mode */
                if (GameRuleBase.CurrentPlayingGameRule)
                {
                    // PlayedTime grows every frame a rule is playing, but the INTERMISSION case
                    // below zeroes it each frame.
                    PlayedTime += Time.deltaTime;
                    if (GameRuleBase.CurrentPlayingGameRule.CurrentGameState != lastGameState)
                    {
                        lastGameState = GameRuleBase.CurrentPlayingGameRule.CurrentGameState;
                        // This dump runs on the transition frame, before the switch below zeroes
                        // the timers, so it shows the finished round's values.
                        if (lastGameState == GameState.INTERMISSION)
                        {
                            /* this is reaching intermission, need to generate analytic analytic dump (only dump)*/
                            this.DumpToEvent(
                                Utils.StringConCat(new object[] {
                                    AnalyticsEvent.PostGameEvent.ToString(), "\n\t",
                                    PostGameStatLabel.playedTime, ": ", PlayedTime, "\n\t",
                                    PostGameStatLabel.activeTime, ": ", PlayedTime - AFKTime }),
                                Color.cyan);
                        }
                    }
                    switch (lastGameState)
                    {
                        case GameState.INTERMISSION:
                            AFKTime = 0.0f;
                            PlayedTime = 0.0f;
                            break;
                        case GameState.IN_ROUND:
                            // Any key, scroll or mouse motion refreshes lastActiveTime. After 5 s
                            // without input, each frame's deltaTime adds to AFKTime, so 8 s idle
                            // adds about 3 s. States other than IN_ROUND and INTERMISSION leave
                            // both timers as they are.
                            if (Input.anyKey || Input.mouseScrollDelta.magnitude > 0 || Input.GetAxis("Mouse X") != 0 || Input.GetAxis("Mouse Y") != 0)
                            {
                                lastActiveTime = Time.timeSinceLevelLoad;
                            }
                            else if (Time.timeSinceLevelLoad - lastActiveTime > 5.0f)
                            {
                                AFKTime += Time.deltaTime;
                            }
                            break;
                    }

                }
            }
            else
            {
                // Keeping this current while offline stops the idle gap before joining from
                // counting as AFK.
                lastActiveTime = Time.timeSinceLevelLoad;
            }
        }

        /// <summary>
        /// Loops until stopped, sampling once per delay. OnStartGameRule passes 1 s.
        /// </summary>
        private IEnumerator CounterCoroutine(float delay)
        {
            while (true)
            {
                /* FPS */
                if (Network.isServer)
                {
                    if (FPSAvg == 0)
                    {
                        FPSAvg = GameConsole.LastFPS;
                    }
                    else
                    {
                        // Example: an average of 60 and a new sample of 30 give 45.
                        FPSAvg = (FPSAvg + GameConsole.LastFPS) / 2.0f;
                    }

                    if (GameConsole.LastFPS > FPSPeak)
                    {
                        FPSPeak = GameConsole.LastFPS;
                    }
                }

                secondCounter++;

                // Integer division reaches 1 on the 60th tick, so with a 1 s delay APM holds
                // roughly a minute of key presses when it is rolled in.
                if (secondCounter / 60 >= 1)
                {

                    if (APMPeak < APM)
                    {
                        APMPeak = APM;
                    }

                    if (APMAvg == 0)
                    {
                        APMAvg = APM;
                    }
                    else
                    {
                        APMAvg = (APMAvg + APM) / 2.0f;
                    }
                    secondCounter = 0;
                    APM = 0;
                }

                yield return new WaitForSeconds(delay);
            }
        }

        #endregion

        /// <summary>
        /// Clears Instance only if no other instance has taken it since this one was enabled.
        /// </summary>
        private void OnDisable()
        {
            /* Remove Instance */
            if (Instance == this)
            {
                Instance = null;
            }

            /* Remove Event Listener */
            WaterBalloon.onTakeDownEvent -= OnTakeDownEvent;
            WaterBalloon.onHitEvent -= OnHitEvent;
            BasicCharacterBase.onCharCreated -= OnCharacterCreated;
            GameRuleBase.onStartGameRule -= OnStartGameRule;
            GameRuleBase.onEndGameRule -= OnEndGameRule;
            Item.onItemDeployment -= OnItemDeployment;
        }
    }
}
