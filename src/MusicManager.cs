using UnityEngine;

public class MusicManager : MonoBehaviour{
	public GameObject[] songs;
	AudioSource[] music;
	public static float[] audioVolume;
	
	public static GameObject audioManager;
	
	public float audioSmoothSpeed = 4f;
	
	//to swap between songs change a music volume by percentage [0, 1]
	public static void setSongVolume(int songID, float vol) {
		for (int i = 0; i < audioVolume.Length; i++) {
			audioVolume[i] = 0f;
		}
		
		audioVolume[songID] = vol;
	}
	
	void Start () {
		// Only one manager survives scene loads. Later copies destroy themselves and skip Update,
		// which still runs until the destroy lands.
		if (audioManager) {
			this.enabled = false;
			Destroy(this.gameObject);
			return;
		}
		
		DontDestroyOnLoad(this.gameObject);
		audioManager = this.gameObject;
		
		music = new AudioSource[songs.Length];
		audioVolume = new float[songs.Length];
		
		//collect all of the music controls from the game objects specified
		for (int i = 0; i < songs.Length; i++) {
			music[i] = songs[i].GetComponent<AudioSource>();
			audioVolume[i] = 0f;
		}
		
		audioVolume[0] = 1f;
	}
	
	void Update () {
		//for each song, play the music, fade music in, fade music out, and pause when distracted [unused]
		for (int i =0; i < songs.Length; i++) {
			// Pausing once the volume is nearly silent keeps the song's position for a later
			// fade-in.
			if (music[i].volume <= 0.005f && audioVolume[i] == 0.0f) {
				if (music[i].isPlaying) {
					music[i].Pause();
				}
				
				continue;
			}
			
			// Playback starts for any target above silence.
			if (music[i].volume <= 0.005f && audioVolume[i] > 0.0f) {
				if (!music[i].isPlaying) {
					music[i].Play();
				}
			}
			
			// Moves a fraction of the gap each frame. At speed 4 and 60 fps that is about 6.7% per
			// frame.
			music[i].volume = Mathf.Lerp(music[i].volume, audioVolume[i], Time.deltaTime * audioSmoothSpeed);
		}
	}
}
