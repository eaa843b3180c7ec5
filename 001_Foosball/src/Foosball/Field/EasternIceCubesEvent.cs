/*
 * Runs a field event that drops ice spikes onto the pitch: big spikes, built once at dummy points,
 * go through a per-shard state machine, while small spikes are spawned as loose prefab copies.
 * Initialize reads the config, builds the big shards and draws whether the first event is big.
 * Each StartEvent launches the pending kind and draws the next one, and GetTimeToWait returns a
 * delay for that next kind. UpdateEvent must run every frame to move each active big shard through
 * shaking, falling, crashing into the ground and the ice spreading, each phase timed by per-shard
 * timers. All per-shard data sits in parallel lists that share one index.
 */
using System.Collections.Generic;
using JalbeVio;
using UnityEngine;
using JalbeVio.Sound;
using static MelvoNia.Constants.Game;
using JalbeVio.Pause;
using JalbeVio.Physics;
using Foosball.Field.FieldEvent;
using MelvoNia.Constants.Event;

namespace Foosball.Field
{
    public class EasternIceCubesEvent : FieldEventBase
    {
        /// <summary>
        /// Delay ranges in seconds returned by GetTimeToWait; Initialize replaces them with config
        /// values when the FieldEvents config exists.
        /// </summary>
        float m_MinPopTimeBigShard = 25f;
        float m_MaxPopTimeBigShard = 35f;
        float m_MinPopTimeSmallShard = 45f;
        float m_MaxPopTimeSmallShard = 55f;
        /// <summary>
        /// Probability in 0..1 that the next event drops a big shard; a draw of Random.Range(0,1)
        /// at or below it picks big.
        /// </summary>
        float m_BigIceShardChance = 0.25f;
        /// <summary>
        /// Kind of the next event, not the running one: set in Initialize and redrawn at the end of
        /// each StartEvent.
        /// </summary>
        bool m_BigShard;
        /// <summary>
        /// Counts big shards that actually started falling; StartEvent stops drawing big events
        /// once it reaches 2.
        /// </summary>
        int m_FallenShardCount;
        GameObject m_SmallIceShardPrefab;
        GameObject m_IceShardPrefab;
        /// <summary>
        /// Parallel lists: entry i of every per-shard list below belongs to the same big shard,
        /// since InstantiateBigIceShard appends to all of them together.
        /// </summary>
        List<GameObject> m_IceShards = new System.Collections.Generic.List<GameObject>();
        List<GameObject> m_IceShardSpikes = new List<GameObject>();
        List<GameObject> m_IceShardShadows = new List<GameObject>();
        List<Material> m_IceShardIceCracks = new List<Material>();
        List<Material> m_IceShardIceGels = new List<Material>();
        Transform m_IceShardRoot;
        Vector3 m_ShadowScaleBig = new Vector3(2.5f, 2.5f, 2.5f);
        /// <summary>
        /// Local x of the spike child, read from the prefab for each built shard; Falling keeps the
        /// spike on this x when driving it into the ground.
        /// </summary>
        float m_IceSpikePosX;
        List<Vector3> m_IceSpikeStartPos = new List<Vector3>();
        List<Vector3> m_IceSpikeLastPos = new List<Vector3>();
        List<Vector3> m_IceSpikeNextPos = new List<Vector3>();
        List<Vector3> m_IceSpikeLastRot = new List<Vector3>();
        List<Vector3> m_IceSpikeNextRot = new List<Vector3>();
        List<EState> m_IceShardsState = new List<EState>();
        /// <summary>
        /// m_Timers measures time spent in the current state and is reset at each transition;
        /// m_SecondTimers drives the 0.1 s jitter cycle while shaking and the crack fade while
        /// crashing.
        /// </summary>
        List<float> m_Timers = new List<float>();
        List<float> m_SecondTimers = new List<float>();
        List<float> m_FallingTime = new List<float>();
        /// <summary>
        /// Phase durations in seconds; falling time is per shard instead, predicted from the drop
        /// height.
        /// </summary>
        float m_ShakingTime = 3;
        float m_CrashingTime = 0.1f;
        float m_CracklingTime = 4f;
        float m_ShadowMoveTime = 0.1f;
        List<Vector3> m_ShadowLastPos = new List<Vector3>();
        List<Vector3> m_ShadowNextPos = new List<Vector3>();

        /// <summary>
        /// Shards start at None and end at RestingStill; UpdateEvent only acts on the four states
        /// in between, so finished and unused shards stay as they are.
        /// </summary>
        enum EState
        {
            None,
            Shaking,
            Falling,
            Crashing,
            Crackling,
            RestingStill,
            Count
        }

        public EasternIceCubesEvent()
            : base()
        {
        }

        public override void Initialize(DataTable dataTable, Field field)
        {
            base.Initialize(dataTable, field);

            // Without this config the field defaults above are kept.
            ConfigFile config = m_ConfigManager.GetConfigFile(EConfigFile.FieldEvents) as ConfigFile;
            if (config != null)
            {
                m_MinPopTimeSmallShard  = config.GetPropertyAsFloat("MinPopTimeSmallShard");
                m_MaxPopTimeSmallShard  = config.GetPropertyAsFloat("MaxPopTimeSmallShard");
                m_MinPopTimeBigShard    = config.GetPropertyAsFloat("MinPopTimeBigShard");
                m_MaxPopTimeBigShard    = config.GetPropertyAsFloat("MaxPopTimeBigShard");
                m_BigIceShardChance     = config.GetPropertyAsFloat("BigShardChance");
            }
            // Shards must exist before any StartEvent, since StartBigShard only picks among
            // already built shards.
            BigIceShardInitialization();
            SmallIceShardInitialization();

            // Example: with chance 0.25, a draw of 0.2 makes the first event big and 0.6 makes it
            // small.
            if (Random.Range(0f, 1f) <= m_BigIceShardChance)
            {
                m_BigShard = true;
            }
            else
            {
                m_BigShard = false;
            }
        }

        public override void StartEvent()
        {
            // Launches the kind drawn earlier, so the delay GetTimeToWait gave before this call
            // matched it.
            if (m_BigShard)
                StartBigShard();
            else
                StartSmallShard();

            // Two big shards are built, so after both have fallen only small events are drawn;
            // StartBigShard would find no free shard anyway.
            if (m_FallenShardCount < 2)
            {
                if (Random.Range(0f, 1f) <= m_BigIceShardChance)
                {
                    m_BigShard = true;
                }
                else
                {
                    m_BigShard = false;
                }
            }
            else
            {
                m_BigShard = false;
            }
        }

        public override void StartEvent(int team)
        {
            StartEvent();
        }

        /// <summary>
        /// Reads m_BigShard after StartEvent has redrawn it, so the delay belongs to the coming
        /// event: with defaults 25–35 s before a big one, 45–55 s before a small one.
        /// </summary>
        public override float GetTimeToWait()
        {
            if (m_BigShard)
                return Random.Range(m_MinPopTimeBigShard, m_MaxPopTimeBigShard);

            return Random.Range(m_MinPopTimeSmallShard, m_MaxPopTimeSmallShard);
        }

        public override void UpdateEvent()
        {
            base.UpdateEvent();
            // Every frame visits all shards, so several big shards can be in different phases at
            // once.
            for (int i=0; i<m_IceShardsState.Count; i++)
            {
                switch (m_IceShardsState[i])
                {
                    case EState.Shaking:
                        Shaking(i);
                        break;
                    case EState.Falling:
                        Falling(i);
                        break;
                    case EState.Crashing:
                        Crashing(i);
                        break;
                    case EState.Crackling:
                        Crackling(i);
                        break;
                }
            }
        }

        public override void KillEvent()
        {
            base.KillEvent();
        }

        /// <summary>
        /// Jitters spike and shadow together: every 0.1 s a new random offset of up to 0.15 on x
        /// and z is chosen and both objects lerp toward it, giving a shaking look for 3 s.
        /// </summary>
        void Shaking(int shardId)
        {
            m_Timers[shardId] += Time.deltaTime;
            m_SecondTimers[shardId] += Time.deltaTime;

            // Vector3.Lerp clamps t, so once the 0.1 s cycle is over the objects hold the target
            // until the new one is chosen.
            float tMove = m_SecondTimers[shardId] * (1/m_ShadowMoveTime);
            m_IceShardShadows[shardId].transform.localPosition = Vector3.Lerp(m_ShadowLastPos[shardId], m_ShadowNextPos[shardId], tMove);
            m_IceShardSpikes[shardId].transform.localPosition = Vector3.Lerp(m_IceSpikeLastPos[shardId], m_IceSpikeNextPos[shardId], tMove);
            
            if (m_SecondTimers[shardId] >= m_ShadowMoveTime)
            {
                m_SecondTimers[shardId] = 0;
                Vector3 randomDir = Vector3.zero;
                randomDir.x += Random.Range(-0.15f, 0.15f);
                randomDir.z += Random.Range(-0.15f, 0.15f);

                // The reached target becomes the new start, so each cycle begins where the last
                // one ended without jumps.
                m_ShadowLastPos[shardId] = m_ShadowNextPos[shardId];
                m_IceSpikeLastPos[shardId] = m_IceSpikeNextPos[shardId];
                
                // The shadow offset is built from a fixed height of 0.01 instead of its start
                // position, keeping it just above the ground.
                m_ShadowNextPos[shardId] = Vector3.up*0.01f + randomDir;
                m_IceSpikeNextPos[shardId] = m_IceSpikeStartPos[shardId] + randomDir;
            }
            
            if (m_Timers[shardId] >= m_ShakingTime)
            {
                m_Timers[shardId] = 0;
                // Snaps both objects back to rest so the drop starts from the spike's original
                // spot.
                m_IceShardShadows[shardId].transform.localPosition = Vector3.up*0.01f;
                m_IceShardSpikes[shardId].transform.localPosition = m_IceSpikeStartPos[shardId];
                // Handing the spike to the physics engine makes gravity do the drop; Falling only
                // animates the shadow in step with it.
                m_IceShardSpikes[shardId].rigidbody.isKinematic = false;
                m_IceShardSpikes[shardId].rigidbody.useGravity = true;

                m_IceShardsState[shardId] = EState.Falling;
            }
        }

        void Falling(int shardId)
        {
            m_Timers[shardId] += Time.deltaTime;

            // Example: with a predicted fall of 1.2 s, after 0.6 s t is 0.5, so the shadow is at
            // scale 1.75 and alpha 0.325, shrinking and darkening as the spike nears.
            float tMove = m_Timers[shardId] * (1/m_FallingTime[shardId]);
            m_IceShardShadows[shardId].transform.localScale = Vector3.Lerp(m_ShadowScaleBig, Vector3.one, tMove);
            float alpha = Mathf.Lerp(0.25f, 0.4f, tMove);
            m_IceShardShadows[shardId].renderer.material.SetColor("_Color", new Color(0.14f, 0.14f, 0.14f, alpha));
            if (m_Timers[shardId] >= m_FallingTime[shardId])
            {
                m_Timers[shardId] = 0;
                // Kinematic again so the scripted crash motion below is not fought by physics.
                m_IceShardSpikes[shardId].rigidbody.isKinematic = true;
                m_IceShardSpikes[shardId].layer = 20;
                // The collision script is attached only for the short Crashing phase and removed
                // when it ends.
                m_IceShardSpikes[shardId].AddComponent<FieldEventCollisionScript>();
                m_IceShardsState[shardId] = EState.Crashing;
                m_IceSpikeLastPos[shardId] = m_IceShardSpikes[shardId].transform.localPosition;
                // Target sinks the spike to local y -1 at its original local x and z 0.
                m_IceSpikeNextPos[shardId] = new Vector3(m_IceSpikePosX, -1, 0);
                // These yaw windows match the first two cases picked in InstantiateBigIceShard;
                // those spikes tilt to 260–265 degrees on x, the others to 275–280.
                if ((m_IceSpikeLastRot[shardId].y >= 125 &&
                     m_IceSpikeLastRot[shardId].y <= 145)
                    ||
                    (m_IceSpikeLastRot[shardId].y >= 215 &&
                     m_IceSpikeLastRot[shardId].y <= 235))
                {
                    m_IceSpikeNextRot[shardId] = new Vector3(Random.Range(260f, 265f), m_IceSpikeLastRot[shardId].y, 0);
                }
                else
                {
                    m_IceSpikeNextRot[shardId] = new Vector3(Random.Range(275f, 280f), m_IceSpikeLastRot[shardId].y, 0);
                }

                // The sound is placed at the spike only when the manager returned an element.
                AudioElement sound = m_SoundManager.Play("IceSpike_Impact", SoundConfig.EAudioGroup.AmbientFX, PauseManager.ELayer.Game);
                if (sound)
                {
                    sound.GameObject.transform.position = m_IceShardSpikes[shardId].transform.position;
                }
                Singleton<NotifierManager>.Instance.SendEvent(EEvent.Camera_Shaking, null);
                
            }
        }

        /// <summary>
        /// In 0.1 s the spike is pushed into the ground and tilted, while the crack material's
        /// cutoff drops from 1 to 0.05.
        /// </summary>
        void Crashing(int shardId)
        {
            m_Timers[shardId] += Time.deltaTime;
            m_SecondTimers[shardId] += Time.deltaTime;

            float tMove = m_Timers[shardId] * (1/m_CrashingTime);
            float tAlpha = m_SecondTimers[shardId] * (1/m_CrashingTime);
            m_IceShardSpikes[shardId].transform.localPosition = Vector3.Lerp(m_IceSpikeLastPos[shardId], m_IceSpikeNextPos[shardId], tMove);
            m_IceShardSpikes[shardId].transform.localRotation = Quaternion.Euler(Vector3.Lerp(m_IceSpikeLastRot[shardId], m_IceSpikeNextRot[shardId], tMove));
            m_IceShardIceCracks[shardId].SetFloat("_Cutoff", Mathf.Lerp(1, 0.05f, tAlpha));

            if (m_Timers[shardId] >= m_CrashingTime)
            {
                m_Timers[shardId] = 0;
                m_IceShardsState[shardId] = EState.Crackling;
                MonoBehaviour.Destroy(m_IceShardSpikes[shardId].GetComponent<FieldEventCollisionScript>());

                // Random.Range with ints excludes the maximum, so this plays Freeze_1 or Freeze_2.
                string randomSound = "Freeze_" + Random.Range(1, 3);
                AudioElement sound = m_SoundManager.Play(randomSound, SoundConfig.EAudioGroup.AmbientFX, PauseManager.ELayer.Game);
                if (sound)
                {
                    sound.GameObject.transform.position = m_IceShardSpikes[shardId].transform.position;
                }
            }
        }

        /// <summary>
        /// Over 4 s the gel material's cutoff drops from 1 to 0.1; after that the shard rests and
        /// UpdateEvent no longer touches it.
        /// </summary>
        void Crackling(int shardId)
        {
            m_Timers[shardId] += Time.deltaTime;

            float tAlpha = m_Timers[shardId] * (1/m_CracklingTime);
            m_IceShardIceGels[shardId].SetFloat("_Cutoff", Mathf.Lerp(1, 0.1f, tAlpha));

            if (m_Timers[shardId] >= m_CracklingTime)
            {
                m_Timers[shardId] = 0;
                m_IceShardsState[shardId] = EState.RestingStill;
            }
        }
        #region Initialization
        /// <summary>
        /// Splits the dummy's children by world x sign: one with x above 0 is side 2, any other is
        /// side 1, and if several fall on a side the last one wins.
        /// </summary>
        void BigIceShardInitialization()
        {
            m_IceShardPrefab = (GameObject)m_AssetManager.LoadPrefab("Prefabs/Gameplay/Field/Foosball/FieldEvent/EasternIceCubes_IceSpike");
            Transform dummy = Finder.FindTransform(m_Field.transform, "IceShardDummy");

            if (!dummy.IsValid("IceShardDummy does not exist !"))
                return;

            int childIndex;

            Transform dummySide1 = null;
            Transform dummySide2 = null;

            Transform currentDummy = null;
            for (childIndex = 0; childIndex < dummy.childCount; childIndex++)
            {
                currentDummy = dummy.GetChild(childIndex);
                if (currentDummy.position.x > 0)
                {
                    dummySide2 = currentDummy;
                }
                else
                {
                    dummySide1 = currentDummy;
                }
            }

            // World positions of each side's children are the candidate drop points.
            List<Vector3> dummysPosSide1 = new List<Vector3>();
            List<Vector3> dummysPosSide2 = new List<Vector3>();

            for (childIndex = 0; childIndex < dummySide1.childCount; childIndex++)
            {
                currentDummy = dummySide1.GetChild(childIndex);
                dummysPosSide1.Add(currentDummy.position);
            }

            for (childIndex = 0; childIndex < dummySide2.childCount; childIndex++)
            {
                currentDummy = dummySide2.GetChild(childIndex);
                dummysPosSide2.Add(currentDummy.position);
            }

            // A new root at the field origin holds the shards; small shards are parented here too.
            GameObject go = new GameObject();
            m_IceShardRoot = go.transform;
            m_IceShardRoot.parent = m_Field.transform;
            m_IceShardRoot.name = "IceShardRoot";
            m_IceShardRoot.localPosition = Vector3.zero;
            
            // The second shard is placed relative to the first one, so the first must be created
            // before it.
            GameObject firstShard = InstantiateBigIceShard(dummysPosSide1, 0, null);
            InstantiateBigIceShard(dummysPosSide2, 1, firstShard);
        }

        /// <summary>
        /// Creates one big shard, places it on a dummy point and appends its parts, materials,
        /// positions, timers and falling time to every per-shard list; returns the instance so the
        /// next shard can be placed near it.
        /// </summary>
        GameObject InstantiateBigIceShard(List<Vector3> dummys, int i, GameObject firstShard)
        {
            int actualDummyId = 0;

            GameObject go = null;
            GameObject spikes = null;
            GameObject shadow = null;
            GameObject iceCrackObject = null;
            GameObject iceGelObject = null;
            Material iceCrack = null;
            Material iceGel = null;
            go = (GameObject)Object.Instantiate(m_IceShardPrefab);

            if (go.IsValid())
            {
                go.name = "BigIceShard_" + i;
                go.transform.parent = m_IceShardRoot;

                m_IceShards.Add(go);

                if (firstShard)
                {
                    bool sameArea = false;
                    // Tries random points without putting them back until one lies within 12 units
                    // of the first shard; the tried points are removed from the caller's list, and
                    // if none is close enough the shard stays on the last one tried.
                    while(dummys.Count > 0 && !sameArea)
                    {
                        actualDummyId = Random.Range(0, dummys.Count);
                        go.transform.position = dummys[actualDummyId];
                        
                        if ((dummys[actualDummyId] - firstShard.transform.position).magnitude < 12f)
                        {
                            sameArea = true;
                        }
                        dummys.RemoveAt(actualDummyId);
                    }
                }
                else
                {
                    actualDummyId = Random.Range(0, dummys.Count);
                    go.transform.position = dummys[actualDummyId];
                }

                spikes = go.transform.FindChild("IceSpike_Opaque").gameObject;

                m_IceSpikePosX = spikes.transform.localPosition.x;
                // Lifts the spike to a random local height of 7.5–10, which sets how long it
                // falls.
                spikes.transform.localPosition = new Vector3(m_IceSpikePosX, Random.Range(7.5f, 10f), 0);
                float randomRotY = 45;
                // Integer Random.Range gives 0–3, choosing a yaw of 135, 225, 315 or 45 degrees
                // give or take 10.
                switch (Random.Range(0, 4))
                {
                    case 0:
                        randomRotY = Random.Range(125f, 145f);
                        break;
                    case 1:
                        randomRotY = Random.Range(215f, 235f);
                        break;
                    case 2:
                        randomRotY = Random.Range(305f, 325f);
                        break;
                    case 3:
                        randomRotY = Random.Range(35f, 55f);
                        break;
                }
                spikes.transform.localRotation = Quaternion.Euler(new Vector3(270, randomRotY, 0));
                // Start and target rotation are equal here; Falling replaces the target just
                // before Crashing.
                m_IceSpikeLastRot.Add(spikes.transform.localRotation.eulerAngles);
                m_IceSpikeNextRot.Add(spikes.transform.localRotation.eulerAngles);
                m_IceSpikeStartPos.Add(spikes.transform.localPosition);
                m_IceSpikeLastPos.Add(spikes.transform.localPosition);
                Vector3 randomDir = Vector3.zero;
                randomDir.x += Random.Range(-0.15f, 0.15f);
                randomDir.z += Random.Range(-0.15f, 0.15f);
                // The first shake target is already offset so Shaking moves on its first cycle.
                m_IceSpikeNextPos.Add(spikes.transform.localPosition + randomDir);
                
                m_IceShardSpikes.Add(spikes);

                // Falling time is the Length of the prediction for this start position with zero
                // velocity, multiplied by the fixed time step, so Falling's shadow animation ends
                // in step with the drop.
                m_FallingTime.Add(PhysicPrediction.PredictPhysic(spikes.transform.position, Vector3.zero, PhysicPrediction.YUnderZero).Length * Time.fixedDeltaTime);

                shadow = go.transform.FindChild("IceSpike_Shadow").gameObject;
                shadow.transform.localScale = m_ShadowScaleBig;
                // A material copy lets Falling change this shard's shadow colour without affecting
                // other renderers.
                shadow.renderer.material = (Material)Object.Instantiate(shadow.renderer.material);
                m_ShadowLastPos.Add(shadow.transform.localPosition);
                m_ShadowNextPos.Add(shadow.transform.localPosition + randomDir);

                // Lower render queues draw first, so the shadow (3003) is drawn under the crack
                // (3004), which is drawn under the gel (3005).
                shadow.renderer.material.renderQueue = 3003;
                
                m_IceShardShadows.Add(shadow);

                iceGelObject = go.transform.FindChild("IceSpike_IceGel").gameObject;
                iceGel = (Material)Object.Instantiate(iceGelObject.renderer.material);
                // Cutoff 1 is the starting value that Crackling lowers toward 0.1.
                iceGel.SetFloat("_Cutoff", 1);
                iceGel.name = "IceSpikeGel_" + i;
                iceGel.renderQueue = 3005;
                iceGelObject.renderer.material = iceGel;
                

                m_IceShardIceGels.Add(iceGel);

                iceCrackObject = go.transform.FindChild("IceSpike_IceCrack").gameObject;
                iceCrack = (Material)Object.Instantiate(iceCrackObject.renderer.material);
                // Cutoff 1 is the starting value that Crashing lowers toward 0.05.
                iceCrack.SetFloat("_Cutoff", 1);
                iceCrack.name = "IceSpikeCrack_" + i;
                iceCrack.renderQueue = 3004;
                iceCrackObject.renderer.material = iceCrack;
                

                m_IceShardIceCracks.Add(iceCrack);
                // State None marks the shard as free for StartBigShard.
                m_IceShardsState.Add(EState.None);
                m_Timers.Add(0f);
                m_SecondTimers.Add(0f);
            }

            return go;
        }

        void StartBigShard()
        {
            // Starts at a random shard and probes forward, wrapping to 0, for the first one still
            // in None. Example: two shards, start at 1 already used, next index 2 wraps to 0 and 0
            // is checked; if it is used too the probe is back at 1 and stops.
            int actShard = Random.Range(0, m_IceShardsState.Count);
            int chosenShard = actShard;
            bool found = false;

            bool everySpikeAreUsed = false;
            while (!found && !everySpikeAreUsed)
            {
                if (m_IceShardsState[chosenShard] == EState.None)
                {
                    m_FallenShardCount++;
                    found = true;
                    m_IceShardsState[chosenShard] = EState.Shaking;
                }
                else
                {
                    chosenShard++;
                    if (chosenShard == m_IceShardsState.Count)
                        chosenShard = 0;
                    if (chosenShard == actShard)
                    {
                        everySpikeAreUsed = true;
                    }
                }
            }
        }

        void SmallIceShardInitialization()
        {
            m_SmallIceShardPrefab = (GameObject)m_AssetManager.LoadPrefab("Prefabs/Gameplay/Field/Foosball/FieldEvent/EasternIceCubes_MiniIceSpike");
        }

        /// <summary>
        /// Small shards are fire-and-forget: none is stored, so UpdateEvent never animates them.
        /// </summary>
        void StartSmallShard()
        {
            int amount = 1;

            GameObject go = null;
            for(int i=0; i<amount; i++)
            {
                go = (GameObject) Object.Instantiate(m_SmallIceShardPrefab);
                // Spawn area is 90% of the field width on x and 75% of its depth on z, at a height
                // of 6–11.
                float x = Random.Range(m_FieldLimitX.x *0.9f, m_FieldLimitX.y *0.9f);
                float y = Random.Range(6f, 11f);
                float z = Random.Range(m_FieldLimitZ.x *0.75f, m_FieldLimitZ.y *0.75f);
                go.transform.position = new Vector3(x, y, z);
                // Setting the parent after the position keeps the world position just chosen.
                go.transform.parent = m_IceShardRoot;
            }
        }
        #endregion
    }
}
