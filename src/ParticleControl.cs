/*
 * A persistent singleton that spawns effect prefabs found by name under Resources/Effects. The
 * name cache is created in Initialize, so Initialize must run before any spawn. Each name is
 * loaded once and cached, including a failed load stored as null, and every spawn of that name
 * then logs an error and returns null. Spawned objects are children of this object, which survives
 * scene loads, and each prefab scale axis is multiplied by the matching sizeMult axis.
 */
using System.Collections.Generic;
using UnityEngine;

public class ParticleControl : MonoBehaviour {
	public static ParticleControl instance;

	bool initialized = false;
	Dictionary<string, GameObject> particleDictionary;

	void Awake() {
		if(instance == null) {
			instance = this;
			DontDestroyOnLoad(gameObject);
		}
		else {
			// A second instance destroys its own GameObject and leaves the first instance in
			// place.
			Debug.LogWarning("A second " + GetType() + " was instantiated. It has been destroyed.");
			Destroy(gameObject);
		}
	}

	void Start() {
	}

	void OnDestroy() {
	}

	public static bool IsInitialized() {
		return instance != null && instance.initialized;
	}

	public void Initialize() {
		if(!initialized) {
			particleDictionary = new Dictionary<string, GameObject>();

			initialized = true;
		}
		else Debug.LogWarning(GetType() + " has already been initialized.");
	}

	public GameObject SpawnParticle(string particleName, Vector3 pos, Quaternion rot, Vector3 sizeMult) {
		GameObject particlePrefab;
		GameObject particleObject = null;
		if(!particleDictionary.TryGetValue(particleName, out particlePrefab)) {
			particlePrefab = (GameObject)Resources.Load("Effects/" + particleName);
			particleDictionary.Add(particleName, particlePrefab);
		}

		if(particlePrefab != null) {
			particleObject = Instantiate(particlePrefab, pos, rot, transform);
			Vector3 particleScale = particleObject.transform.localScale;
			particleScale.x *= sizeMult.x;
			particleScale.y *= sizeMult.y;
			particleScale.z *= sizeMult.z;
			particleObject.transform.localScale = particleScale;
		}
		else {
			Debug.LogError("Particle not found: " + particleName);
		}

		return particleObject;
	}

	/// <summary>
	/// Same as the rotation overload, except the effect's forward axis is turned to face dir, using
	/// world up.
	/// </summary>
	public GameObject SpawnParticle(string particleName, Vector3 pos, Vector3 dir, Vector3 sizeMult) {
		GameObject particlePrefab;
		GameObject particleObject = null;
		if(!particleDictionary.TryGetValue(particleName, out particlePrefab)) {
			particlePrefab = (GameObject)Resources.Load("Effects/" + particleName);
			particleDictionary.Add(particleName, particlePrefab);
		}

		if(particlePrefab != null) {
			particleObject = Instantiate(particlePrefab, pos, Quaternion.identity, transform);
			particleObject.transform.LookAt(pos + dir, Vector3.up);
			Vector3 particleScale = particleObject.transform.localScale;
			particleScale.x *= sizeMult.x;
			particleScale.y *= sizeMult.y;
			particleScale.z *= sizeMult.z;
			particleObject.transform.localScale = particleScale;
		}
		else {
			Debug.LogError("Particle not found: " + particleName);
		}

		return particleObject;
	}
}
