/*
 * Each time the object is enabled, puts a randomly chosen clip on the audio source and plays it.
 * In the editor, OnValidate fills an empty audioSource with one found on the same object.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using System.Linq;

public class RandomPlayAudioClipOnEnable : MonoBehaviour
{
    public AudioSource audioSource;
    
    /// <summary>
    /// clips to randomly be played on enable
    /// </summary>
    public AudioClip[] clips;
    
    void OnEnable ()
    {
        if (audioSource == null)
        {
            return;
        }
        
        audioSource.clip = GetRandomElement(clips);
        
        audioSource.Play();
    }
    
    void OnValidate ()
    {
        if (audioSource == null)
        {
            audioSource = GetComponent<AudioSource>();
        }
    }

    static T GetRandomElement<T>(IEnumerable<T> enumerable)
    {
        // A null or empty sequence yields default(T), which for clips is null.
        if (enumerable == null || enumerable.Count() == 0)
        {
            return default(T);
        }
        
        // The integer Random.Range excludes its upper bound, so three clips give index 0, 1 or 2.
        int rand = Random.Range(0,enumerable.Count());
        
        return enumerable.ElementAt(rand);
    }
}
