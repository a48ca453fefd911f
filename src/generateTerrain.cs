/*
 * Builds a block terrain from a grid of random height curves, then merges the spawned blocks and
 * scattered props into a few static chunk meshes. Awake either makes new curves and saves them
 * through terrainCurves, or loads the saved set, then starts generateTerrainOnCurves as a
 * coroutine. That coroutine spawns one prefab per grid cell, hands them to combineChunkMeshes in
 * batches, and yields a frame after each batch so the progress label can update. The static
 * hasGeneratedLevel flag turns true only at the end, and levelLoadScript waits on it before
 * attaching the camera to the player.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Xml.Serialization;

/// <summary>
/// Holds the terrain's curve list and writes it to, or reads it from, an XML file named after the
/// loaded level under the persistent data path.
/// </summary>
public class terrainCurves {
	/// <summary>
	/// Serialized as a Curves element with one curve child per AnimationCurve.
	/// </summary>
	[XmlArray("Curves"), XmlArrayItem("curve")]
	public List<AnimationCurve> animCurvesDepth = new List<AnimationCurve>();
	
	/// <summary>
	/// XmlSerializer needs this public parameterless constructor to create instances when loading.
	/// </summary>
	public  terrainCurves () {
		
	}
	
	/// <summary>
	/// Overwrites the file for the current level, then sets the PlayerPrefs key
	/// &lt;level&gt;_generated to 1, which Awake reads to load instead of regenerate.
	/// </summary>
	public void Save() {
		string path = Path.Combine(Application.persistentDataPath, Application.loadedLevelName);
			
		XmlSerializer serializer = new XmlSerializer(typeof(terrainCurves));	
		using (FileStream stream = new FileStream(path, FileMode.Create)) {
			serializer.Serialize(stream, this);
			
			stream.Close();
		
			PlayerPrefs.SetInt(Application.loadedLevelName + "_generated", 1);
		}
	}
	
	/// <summary>
	/// Returns a new instance read from the file Save wrote; it does not fill this one, so callers
	/// must assign the result.
	/// </summary>
	public terrainCurves Load() {
		string path = Path.Combine(Application.persistentDataPath, Application.loadedLevelName);
		XmlSerializer serializer = new XmlSerializer(typeof(terrainCurves));
		
		using (FileStream stream = new FileStream(path, FileMode.Open)) {
			terrainCurves cur = serializer.Deserialize(stream) as terrainCurves;
		
			stream.Close();
			return cur;
		}
	}
}

public class generateTerrain : MonoBehaviour {
	Material lastMat;
	public bool alwaysRandom = false;
	public bool doEdgeUnblock = false;
	public bool overrideDayNightCycle = false;
	
	public GameObject UIGeneratorData;
	public GameObject UILoadInfo;
	UILabel generatorLabel;
		
	/// <summary>
	/// Static so other scripts can poll it; Awake resets it and only the end of the coroutine sets
	/// it true.
	/// </summary>
	public static bool hasGeneratedLevel = false;
	public static float timeWhenGenerated;
	public terrainCurves depthCurves = new terrainCurves();
	
	/// <summary>
	/// The random grid has levelCurvesDepth curves of levelCurvesWidth+1 keys each.
	/// </summary>
	public int levelCurvesDepth = 10;
	public int levelCurvesWidth = 8;
	public int levelDepth = 64;
	public float levelWidth = 64f;
	
	public float maxLevelHeight = 5f;
	public float minLevelHeight = -5f;
	
	/// <summary>
	/// Indexed by height: lower indices are placed on higher ground, and the last one on the
	/// lowest.
	/// </summary>
	public List<GameObject> heightPrefabSpawn = new List<GameObject>();
	
	/// <summary>
	/// Child transforms taken off spawned blocks, waiting to be parented under the next chunk
	/// newTerrainChunk builds.
	/// </summary>
	List<Transform> childrenFromBlocks= new List<Transform>();
	
	public int terrainChunkSize = 16;
	public int objectsChunkSize = 8;
	List<MeshFilter> mfs = new List<MeshFilter>();
		
	string levelGenStr = "Generating Curves";
	
	public static generateTerrain terrainScript = null;
		
	/// <summary>
	/// Works in two passes: levelCurvesDepth random curves across the width, then one curve per
	/// unit of levelWidth sampled through them. With defaults, 10 curves of 9 keys give 64 curves
	/// of 10 keys each.
	/// </summary>
	void generateRandomCurves (List<AnimationCurve> addToList) {
		List<AnimationCurve> depthInitCurve = new List<AnimationCurve>();
		
		if (generatorLabel) {
			generatorLabel.text = levelGenStr;
		}
				
		for (int i = 0; i < levelCurvesDepth; i++) {
			AnimationCurve animIndivCurves = new AnimationCurve();
			
			for (int j = 0; j <= levelCurvesWidth; j++) {
				float newRndHeight = Random.Range(minLevelHeight, maxLevelHeight);
				// Zero tangents flatten each key, so the terrain peaks and dips exactly at the
				// random heights.
				animIndivCurves.AddKey(new Keyframe(j, newRndHeight, 0f, 0f));
			}
			
			levelGenStr = "Generating Depth Curves: " + i.ToString() + "/" + levelCurvesDepth.ToString();
			if (generatorLabel) {
				generatorLabel.text = levelGenStr;
			}
						
			depthInitCurve.Add(animIndivCurves);
		}
		
		for (float i = 0; i < levelWidth; i++) {
			AnimationCurve curveIndivCurve = new AnimationCurve();
			
			for (int j = 0; j < levelCurvesDepth; j++) {
				// Maps column i onto keys 0..levelCurvesWidth; with defaults, i = 32 gives 32/64 *
				// 8 = 4.
				float locOnCurve = depthInitCurve[j].Evaluate(i/levelWidth * levelCurvesWidth);
								
				curveIndivCurve.AddKey(new Keyframe(j, locOnCurve, 0f, 0f));
			}
			
			levelGenStr = "Generating Width Curves: " + i.ToString() + "/" + ((int)levelWidth).ToString();
			if (generatorLabel) {
				generatorLabel.text = levelGenStr;
			}
			
			
			addToList.Add(curveIndivCurve);
		}
	}
		
	/// <summary>
	/// Uses one curve per column, so the curve list needs at least levelWidth entries. It lays
	/// blocks out column by column, then batches the props from randomObjectBlockPlacement the same
	/// way.
	/// </summary>
	IEnumerator generateTerrainOnCurves () {
		// Works on a copy, so removing curves below leaves the saved list intact.
		List<AnimationCurve> tempCurves = new List<AnimationCurve>(depthCurves.animCurvesDepth);
		float terrainHeight = Mathf.Abs(minLevelHeight - maxLevelHeight);
		
		GameObject tempLevel = new GameObject("TempLevel");
		
		int chunkID = 1;
		// Chunk total for the label: 64*64 / (16*16) = 16 with defaults.
		int maxChunk = (int)levelWidth*levelDepth/(terrainChunkSize*terrainChunkSize);
					
		for (int i = 0; i < levelWidth; i++) {
			for (float j = 0; j < levelDepth; j++) {
				// Samples the current column's curve over keys 0..levelCurvesDepth-1; with
				// defaults, j = 32 gives 32/64 * 9 = 4.5.
				float newPosY = tempCurves[0].Evaluate(j/levelDepth *(levelCurvesDepth-1f));
						
				// Normalizes height to 0..1 and flips it into a prefab index. With heights -5..5
				// and 4 prefabs: y = 5 gives 0, clamped to 0.1, so index 0; y = 0 gives index 2; y
				// = -5 gives 4, clamped to 3, the last prefab.
				float prefabLoc = (newPosY + Mathf.Abs(minLevelHeight))/terrainHeight;
				prefabLoc = Mathf.Clamp((1f-prefabLoc)*heightPrefabSpawn.Count, 0.1f, heightPrefabSpawn.Count - 1f);
				
				// On the outer ring, a cell that would get the last prefab drops to the one before
				// it.
				if (doEdgeUnblock) {
					if (i == 0 || i == levelWidth-1 || j == 0 || j == levelDepth - 1) {
						if (Mathf.FloorToInt(prefabLoc) == heightPrefabSpawn.Count-1) {
							prefabLoc = prefabLoc - 1;
						}
					}
				}
							
				// Each block gets a random multiple of 90 degrees about Y on top of a fixed -90
				// degree X rotation.
				GameObject Obj = (GameObject) Instantiate(heightPrefabSpawn[Mathf.FloorToInt(prefabLoc)], new Vector3(i, newPosY, j), Quaternion.Euler(-90, (Mathf.Floor(Random.Range(0f, 4f)) * 90), 0));
				// The combined chunk gets one material, taken from the last block spawned into it.
				lastMat = Obj.renderer.sharedMaterial;
				mfs.Add(Obj.GetComponent<MeshFilter>());
				
				// Children are detached so they survive destroying tempLevel. newTerrainChunk
				// re-parents them under the chunk built next. Each detach shifts the rest down, so the
				// first child is taken every time.
				int totalObjChildCount = Obj.transform.childCount;
				for (int c = 0; c < totalObjChildCount; c++) {
					Transform child = Obj.transform.GetChild(0);
					childrenFromBlocks.Add(child);
					child.parent = null;
					child.gameObject.isStatic = true;
				}
				
				Obj.transform.parent = tempLevel.transform;
				
				// A chunk closes after terrainChunkSize squared blocks, 256 with defaults, even
				// across column ends.
				if (mfs.Count == terrainChunkSize * terrainChunkSize) {
					combineChunkMeshes(terrainChunkSize, "Terrain", mfs, lastMat, true);
					
					levelGenStr = "Generating Terrain Chunk " + chunkID.ToString() + "/" + maxChunk.ToString();
					if (generatorLabel) {
						generatorLabel.text = levelGenStr;
					}
					
					chunkID++;
					
					// Yields a frame so the label can draw; the blocks are destroyed only after
					// combineChunkMeshes has read their meshes and transforms.
					yield return 0;
					
					Destroy(tempLevel);
					tempLevel = new GameObject("TempLevel");
				}			
			}
			
			// The next column uses the next curve.
			tempCurves.RemoveAt(0);
		}
		
		// Combines leftover blocks that did not fill a whole chunk.
		if (mfs.Count > 0) {
			combineChunkMeshes(terrainChunkSize, "Terrain", mfs, lastMat, true);
		}
		
		Destroy(tempLevel);
		
		
		yield return 0;
		
		
		int randomBlocksCount = randomObjectBlockPlacement.randomObjects.Count;
		
		int maxObjectChunk = randomBlocksCount/(objectsChunkSize * objectsChunkSize);
					
		List<MeshFilter> newObjectChunk = new List<MeshFilter>();
			
		chunkID = 0;
		GameObject tempObject = new GameObject("TempObjects");
		// At the lowest quality level, prop chunks get no MeshCollider.
		bool physicsQuality = true;
		if (QualitySettings.GetQualityLevel() == 0) {
			physicsQuality = false;
		}
		
		for (int i = 0; i < randomBlocksCount; i++) {
			GameObject obj = randomObjectBlockPlacement.randomObjects[i];
			
			// Entries destroyed since they were queued are skipped.
			if (!obj) {
				continue;
			}
			
			lastMat = obj.renderer.sharedMaterial;
			
			newObjectChunk.Add(obj.GetComponent<MeshFilter>());
			
			obj.transform.parent = tempObject.transform;
			
			// Prop chunks hold objectsChunkSize squared meshes, 64 with defaults.
			if (newObjectChunk.Count == objectsChunkSize * objectsChunkSize) {
				combineChunkMeshes(objectsChunkSize, "Object", newObjectChunk, lastMat, physicsQuality);
				
				levelGenStr = "Generating Object Chunk " + chunkID.ToString() + "/" + maxObjectChunk.ToString();
				if (generatorLabel) {
					generatorLabel.text = levelGenStr;
				}
				
				chunkID++;
				yield return 0;
				
				Destroy(tempObject);
				tempObject = new GameObject("TempObjects");
			}
		}
		
		// Cleared so the next level starts with an empty queue.
		randomObjectBlockPlacement.randomObjects.Clear();
		
		if (newObjectChunk.Count > 0) {
			combineChunkMeshes(objectsChunkSize, "Object", newObjectChunk, lastMat, physicsQuality);
		}
		
		Destroy(tempObject);
		
		levelGenStr = "Terrain Generated!";
		
		// The finish message, the slide-out tween and hiding the load panel happen only when a
		// progress label was found.
		if (generatorLabel) {
			generatorLabel.text = levelGenStr;
			yield return new WaitForSeconds(1f);
			
			if (UILoadInfo) {
				UILoadInfo.GetComponent<TweenPosition>().enabled = true;
			}
			yield return new WaitForSeconds(1f);
			UISettings.SetActiveRecursively(UILoadInfo, false);
		}
		
		// Removes the prop container, whose props were moved out and destroyed above.
		Destroy(GameObject.Find("Foliage"));		
		// Destroy takes effect at the end of the frame, so the two lines below still run.
		Destroy(this.gameObject);
		
		hasGeneratedLevel = true;
		timeWhenGenerated = Time.timeSinceLevelLoad;
	}
	
	/// <summary>
	/// Moves every filter out of combMesh, which leaves the caller's list empty for the next batch,
	/// and packs their meshes with world matrices into an array sized for a full chunk. A partial
	/// batch leaves trailing entries with no mesh. The container named chunkName is found or
	/// created and then reused.
	/// </summary>
	void combineChunkMeshes (int chunkSize, string chunkName, List<MeshFilter> combMesh, Material mat, bool physics) {
		int meshChunkSize = chunkSize * chunkSize;
		CombineInstance[] combInst = new CombineInstance[meshChunkSize];
		
		List<MeshFilter> newCombMesh = new List<MeshFilter>(combMesh);
		combMesh.Clear();
		combMesh.Capacity = 0;
		
		GameObject container = GameObject.Find(chunkName);
		if (!container) {
			container = new GameObject(chunkName);
		}
		
		int count = newCombMesh.Count;
		for (int i = 0; i < count; i++) {	
			// Takes the head each time and removes it, so the original order is kept.
			MeshFilter mf = newCombMesh[0];
						
			combInst[i].mesh = mf.sharedMesh;
			// World matrices place each piece, since the chunk object is created at the origin.
			combInst[i].transform = mf.transform.localToWorldMatrix;
			
			newCombMesh.RemoveAt(0);
		}	
		
		newTerrainChunk(combInst, container, chunkName+"Chunk", mat, physics);
	}
	
	/// <summary>
	/// Skips entries with no mesh and merges the rest into one mesh on a new static object in layer
	/// 9, with an optional MeshCollider sharing that mesh, then sets shadows by quality level. A
	/// zero-length array returns before anything is created.
	/// </summary>
	void newTerrainChunk(CombineInstance[] newMesh, GameObject container, string chunkName, Material mat, bool physics) {
		if (newMesh.Length == 0) {
			return;
		}
				
		int validMeshes = 0;
		for (int i = 0; i < newMesh.Length; i++) {
			if (newMesh[i].mesh != null) {
				validMeshes += 1;
			}
		}
		
		GameObject newMeshGo = new GameObject(chunkName);
		newMeshGo.layer = 9;
		newMeshGo.isStatic = true;
				
		CombineInstance[] combInst = new CombineInstance[validMeshes];
		int iter = 0;
		for (int i = 0; i < newMesh.Length; i++) {
			if (newMesh[i].mesh == null) {
				continue;
			}
			
			combInst[iter].mesh = newMesh[i].mesh;
			combInst[iter].transform = newMesh[i].transform;
			iter++;
		}
		
		newMeshGo.AddComponent<MeshRenderer>();
		MeshFilter mf = newMeshGo.AddComponent<MeshFilter>();
		MeshCollider mc = null;
		if (physics) {
			mc = newMeshGo.AddComponent<MeshCollider>();
		}
		
		newMeshGo.renderer.sharedMaterial = mat;
		
		mf.mesh = new Mesh();
		// true merges all pieces into a single submesh, which matches the single material.
		mf.mesh.CombineMeshes(combInst,true);
		
		if (physics) {
			mc.sharedMesh = mf.mesh;
		}
		
		// Block children collected since the last chunk now move with this chunk; the list is
		// cleared so none is parented twice.
		foreach (Transform child in childrenFromBlocks) {
			child.parent = newMeshGo.transform;
		}
		childrenFromBlocks.Clear();
		
		newMeshGo.transform.parent = container.transform;
		
		// Quality 0: no shadows; quality 1: terrain only receives and props only cast; above 1:
		// both.
		if (QualitySettings.GetQualityLevel() == 0) {
			newMeshGo.renderer.castShadows = false;
			newMeshGo.renderer.receiveShadows = false;
		}
		
		if (QualitySettings.GetQualityLevel() == 1) {
			if (chunkName.Contains("Terrain")) {
				newMeshGo.renderer.castShadows = false;
				newMeshGo.renderer.receiveShadows = true;
			} else {
				newMeshGo.renderer.castShadows = true;
				newMeshGo.renderer.receiveShadows = false;
			}
		}
		
		if (QualitySettings.GetQualityLevel() > 1) {
			newMeshGo.renderer.castShadows = true;
			newMeshGo.renderer.receiveShadows = true;
		}
	}
	
	/// <summary>
	/// Sets the day/night statics first, so indoor levels turn the sun off and stop fog updates
	/// before generation starts.
	/// </summary>
	void Awake() {
		dayNightCycle.overrideSunForIndoor = overrideDayNightCycle;
		dayNightCycle.updateFog = !overrideDayNightCycle;
		
		if (dayNightCycle.dayNightScript) {
			dayNightCycle.dayNightScript.sunLight.gameObject.SetActive(!overrideDayNightCycle);
		}
		
		if (UIGeneratorData) {
			generatorLabel = UIGeneratorData.GetComponent<UILabel>();
		}
		
		// Cleared here so anything waiting for a finished level waits for this one.
		hasGeneratedLevel = false;
		
		terrainScript = this.gameObject.GetComponent<generateTerrain>();
		
		// GetInt returns 0 for a key never set, so a level with no save, or one whose PlayerPrefs
		// the menu wiped, gets new curves.
		if (PlayerPrefs.GetInt(Application.loadedLevelName + "_generated") == 0 || alwaysRandom) {
			generateRandomCurves(depthCurves.animCurvesDepth);
			depthCurves.Save();
		} else {
			depthCurves = depthCurves.Load();
			// A loaded file with no curves falls back to random ones, and these are not saved.
			if (depthCurves.animCurvesDepth.Count == 0) {
				generateRandomCurves(depthCurves.animCurvesDepth);
			}
		}
		
		StartCoroutine(generateTerrainOnCurves( ));
	}
}
