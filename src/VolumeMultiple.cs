/*
 * Combines several volume factors on one AudioSource. Each registrant gets a new int key, and the
 * result is defaultVolume times every registered factor. The result is applied instantly or faded
 * by a coroutine. VolumeMultiplier components register in Awake and unregister in OnDestroy.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.Events;

public class VolumeMultiple : MonoBehaviour 
{
	/// <summary>
	/// Factors keyed by registration index. Keys are never reused, because lastVolumeIndexer only
	/// grows.
	/// </summary>
	readonly Dictionary<int, float> volumeSetters = new();
	[SerializeField] float updateSpeed = 25;
	[SerializeField, Range(0, 1)] float defaultVolume = 1;

	private int lastVolumeIndexer = 0;
	public float UpdateSpeed { get { return updateSpeed; } set { updateSpeed = value;  } }

	AudioSource _source; 
	private AudioSource source{
		get {
			// The AudioSource is cached lazily; a destroyed one tests false and is fetched again.
			if(!_source)
				_source = GetComponent<AudioSource>();
			return _source;
		}
	}

	public event Action<int> OnModifierAdded;
	public event Action<int> OnModifierRemoved;

	public int RegisterVolumeSetterInstant(float volume){ 
		int newIndex = lastVolumeIndexer++;
		SetRegsiterIndexer(newIndex, volume);
		OnModifierAdded?.Invoke(newIndex);
		UpdateVolume(true);
		return newIndex;
	}
	public int RegisterVolumeSetter(float volume){
		int newIndex = lastVolumeIndexer++;
		SetRegsiterIndexer(newIndex, volume);
		OnModifierAdded?.Invoke(newIndex);
		UpdateVolume(false);
		return newIndex;
	}


	/// <summary>
	/// Unlike SetVolume, this adds unknown keys and raises no event or volume update. The register
	/// methods call UpdateVolume afterwards.
	/// </summary>
	public void SetRegsiterIndexer(int index, float volume){
		volumeSetters[index] = volume;
	}

	public void UnregisterVolumeSetter(int index){
		volumeSetters.Remove(index);
		OnModifierRemoved?.Invoke(index);
		UpdateVolume(false);
	}

	public void SetVolume(int index, float volume){
		// Unknown or already-removed indexes are ignored.
		if(!volumeSetters.ContainsKey(index)){
			return;
		}
		volumeSetters[index] = volume;
		UpdateVolume(false);
	}

	public IEnumerable<int> GetIndexes(params int[] except){
		List<int> exceptt = except.ToList();
		foreach(var keypair in volumeSetters){
			bool yayka = false;
			// Each excepted value skips at most one key, because it leaves the list once matched.
			for(int i = exceptt.Count - 1; i >= 0; i--){
				if(keypair.Key == exceptt[i]){
					exceptt.RemoveAt(i);
					yayka = true;
					break;
				}
			}
			if(yayka) continue;
			yield return keypair.Key;
		}
	}

	void UpdateVolume(bool forceInstant){
		// For example, a default of 1 with factors 0.5 and 0.8 gives 0.4. With no factors, the
		// result is defaultVolume.
		float finalVolume = this.defaultVolume;
		foreach(var value in volumeSetters.Values){
			finalVolume *= value; 
		}
		// Only one fade runs at a time; a new target, even an instant or an unchanged one, replaces
		// the old.
		if(updateVolumeRoutine != null) StopCoroutine(updateVolumeRoutine);
		if(source.volume == finalVolume) return;
		if(forceInstant || updateSpeed == 0){
			source.volume = finalVolume;
			return;
		}
		// Coroutines cannot start on an inactive object, so the volume then stays as it is until
		// the next update.
		if(gameObject.activeInHierarchy){
			updateVolumeRoutine = UpdateVolumeRoutine(finalVolume);
			StartCoroutine(updateVolumeRoutine);
		}
	}
	IEnumerator updateVolumeRoutine;
	IEnumerator UpdateVolumeRoutine(float final){
		while(source != null && source.volume != final){
			// The volume moves at most updateSpeed per second; at 25, a change of 1 takes about
			// 0.04 s.
			source.volume = Mathf.MoveTowards(source.volume, final, Time.deltaTime * updateSpeed);
			yield return null;
		}
		updateVolumeRoutine = null;
	}
}

public class VolumeMultiplier : MonoBehaviour {
	/// <summary>
	/// Factor registered in Awake. The default of 0 multiplies the combined volume to silence.
	/// </summary>
	[SerializeField] float volume = 0;
	int index;
	VolumeMultiple multiple;
	public float Volume {
		get{
			return volume;
		}
		set{
			volume = value;
			multiple.SetVolume(index, volume);
		}
	}
	public int Index{
		get {
			return index;
		}
	}
	void Awake(){
		// Needs a VolumeMultiple on the same GameObject; registration fades rather than jumping.
		multiple = GetComponent<VolumeMultiple>();
		index = multiple.RegisterVolumeSetter(volume);
	}
	void OnDestroy(){
		multiple.UnregisterVolumeSetter(index);
	}
}
