/*
 * Instantiates configured prefabs: Awake spawns OnAwakeSpawnables and Start spawns
 * OnStartSpawnables. Each entry can optionally be parented under a scene object found by name.
 * Both arrays are set to null after use, so the component holds no prefab references once spawning
 * is done.
 */
using System;
using UnityEngine;

namespace Zenvoro.Content
{
    public class PrefabLoadBehaviour : MonoBehaviour
    {
        public PrefabLoadMap[] OnAwakeSpawnables;
        public PrefabLoadMap[] OnStartSpawnables;

        private void Awake()
        {
            SpawnCollection(OnAwakeSpawnables);
            OnAwakeSpawnables = null;
        }

        private void Start()
        {
            SpawnCollection(OnStartSpawnables);
            OnStartSpawnables = null;
        }

        private void SpawnCollection(PrefabLoadMap[] toSpawn)
        {
            // A null or empty array spawns nothing, and null entries or entries without a prefab
            // are skipped in Spawn.
            if (toSpawn == null) { return; }
            if (toSpawn.Length == 0) { return; }

            for (int i = 0; i < toSpawn.Length; i++)
            {
                Spawn(toSpawn[i]);
            }
        }

        private GameObject Spawn(PrefabLoadMap toSpawn)
        {
            if (toSpawn == null) { return null; }
            if (toSpawn.Prefab == null) { return null; }            

            Transform spawnParent;
            // GameObject.Find only sees active objects; an empty name or no match leaves the copy
            // at the scene root.
            if (!String.IsNullOrEmpty(toSpawn.SceneParentName))
            {
                var parentNamed = GameObject.Find(toSpawn.SceneParentName);
                if (parentNamed != null)
                {
                    spawnParent = parentNamed.transform;
                }
                else
                {
                    spawnParent = null;                    
                }
            }
            else
            {
                spawnParent = null;
            }

            var toInstantiate = Instantiate(toSpawn.Prefab);
            // Replaces the name Instantiate gives the copy, which ends in "(Clone)".
            toInstantiate.name = toSpawn.Prefab.name;
            // Setting parent this way keeps the copy's world position, so the prefab's position is
            // not reapplied relative to the parent.
            toInstantiate.transform.parent = spawnParent;

            return toInstantiate;
        }

        [Serializable]
        public class PrefabLoadMap
        {
            public GameObject Prefab;
            public String SceneParentName;
        }
    }
}
