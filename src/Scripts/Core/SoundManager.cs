/*
 * Holds the game's audio clips, maps each SoundType to one of them, and plays it either at the
 * world origin or positioned relative to the local player with distance falloff. Both paths return
 * silently when the stored sound setting is off.
 */
using UnityEngine;
using UnityEngine.UI;

public class SoundManager : MonoBehaviour {
  
  // Sounds
  public AudioClip buttonClick;
  public AudioClip chomp1;
  public AudioClip eatSwallow;
  public AudioClip gulp1;
  public AudioClip gulp_big;
  public AudioClip click_soft;  
  public AudioClip beep_simple;  
  public AudioClip explosion;  
  public AudioClip take_off;  
  public AudioClip match_over;
  
  void Awake() {
    SESSION.soundManager = this;
  }
  
	void Start () {
	
	}
	
	void Update () {
	
	}
	
  public void simpleButtonClick() {
    playGlobalSound( SoundType.buttonClick );
  }
  
  public void playGlobalSound(SoundType type) {
    if (SESSION.sm.IsSoundOff()) {
      return;
    }
    
    AudioClip ac = typeToClip(type);
    AudioSource.PlayClipAtPoint(ac, Vector3.zero);
  }
  
  /// <summary>
  /// A type with no matching branch yields null.
  /// </summary>
  AudioClip typeToClip(SoundType type) {
    AudioClip ac = null;
    if(type ==  SoundType.buttonClick) {
      ac = buttonClick;
    } else if (type == SoundType.eatingChomp1) { 
      ac = chomp1;
    } else if (type == SoundType.eatingSwallow) { 
      ac = eatSwallow;
    } else if (type == SoundType.gulp1) { 
      ac = gulp1;
    } else if (type == SoundType.gulp_big) { 
      ac = gulp_big;
    } else if (type == SoundType.click_soft) { 
      ac = click_soft;
    } else if (type == SoundType.beep_simple) { 
      ac = beep_simple;
    } else if (type == SoundType.explosion) { 
      ac = explosion;
    } else if (type == SoundType.take_off) { 
      ac = take_off;
    } else if (type == SoundType.match_over) { 
      ac = match_over;
    }
    
    return ac;
  }
  
  /// <summary>
  /// Volume is 1 / (dist + 1) × factor × volumeMultiplier; the factor is 0.1 for beeps, 0.5 for
  /// explosions and 1 otherwise. Example: an explosion 4 units away gives 0.2 × 0.5 = 0.1 and
  /// plays, while a beep 1 unit away gives exactly 0.05, fails the &gt; 0.05 test and stays silent.
  /// </summary>
  public void playLocalSound(SoundType type, Vector3 pos, float volumeMultiplier = 1) { // volume 0..1
    if (SESSION.sm.IsSoundOff()) {
      return;
    }
    
    float hearableDistance = 11f; // max hearable distance
    float distanceFactor = 1f; // multiplire
    AudioClip ac = typeToClip( type );
    
    // distance factor
    if (type == SoundType.beep_simple) {
      distanceFactor = 0.1f;
    } else if (type == SoundType.explosion) {
      distanceFactor = 0.5f;
    }
    
    Player player = SESSION.gameManager.player;
    // Without a local player there is no listener position, so nothing plays.
    if (player == null) {
      return;
    }
    Vector3 v = pos - player.gameObject.transform.position;
    float dist = v.magnitude;
    if (dist > hearableDistance) {
      return;
    }
    
    if (ac != null) {
      float volume = (1 / (dist + 1)) * distanceFactor * volumeMultiplier;
      if (volume > 0.05f && volume <= 1) {
        // Played 3 units from the main camera in the source's direction, so the clip carries
        // direction while the computed volume carries distance.
        AudioSource.PlayClipAtPoint(ac, Camera.main.transform.position + v.normalized * 3f, volume );
      }
    } 
  }
  
}
