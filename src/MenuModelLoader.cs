/*
 * Loads character models from asset bundles for menus and hands each caller a prepared instance,
 * starting at most one bundle load at a time. Load3DModel records a request and queues its class
 * ID. Update starts the next queued load only when no stored handle is still running. It then
 * completes every request whose handle is done, building the instance through SetupPrefab, or
 * passes null to the callback when the asset is missing or the calling object is gone or inactive.
 * Unload3DModel removes a class ID from the shared handle table, which drops its queued load and
 * discards its pending requests without calling back.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

using Core;

public class MenuModelLoader : Singleton<MenuModelLoader> {
	/// <summary>
	/// StripGameComponents compares against these with exact types, so subclasses of the listed
	/// types are still removed.
	/// </summary>
	public static readonly List<Type> IMPORTANT_COMPONENT_TYPES = new List<Type> { typeof(BattleChar), typeof(ActionStateHandler), typeof(AlwaysFaceCamera), typeof(AlwaysMatchCameraRotation), typeof(Billboard), typeof(Spine.Unity.SkeletonAnimation) };
    /// <summary>
    /// SetupPrefab skips RepositionOverRoot for these class IDs.
    /// </summary>
    public static readonly int[] DONT_REPOSITION_CLASSIDS = {125, 157, 212};

    /// <summary>
    /// One pending request. It sits in m_CallbackList until its class's handle finishes or the
    /// class is unloaded.
    /// </summary>
    private class ModelCallback{
        public GSCharacter character;
        public Transform parent;
        public Vector3 localPosition = Vector3.zero;
        public Quaternion localRotation = Quaternion.identity;
        public float baseScale;
        public Camera characterCamera;
        public GameObject callingGameObject;
        public Action<GameObject> completeCallback;
        public bool stripGameScripts = true;
    }

    /// <summary>
    /// A key means the class is wanted. A null value means it is queued but its load has not
    /// started yet.
    /// </summary>
    private Dictionary<int, BundleAssetHandleAsync<GameObject>> m_Handles = new Dictionary<int, BundleAssetHandleAsync<GameObject>>();
    /// <summary>
    /// Gets one entry per request, so a class requested twice is enqueued twice.
    /// </summary>
    private Queue<int> m_Queue = new Queue<int>();
    /// <summary>
    /// Null entries are finished requests whose slots are reused by later requests.
    /// </summary>
    private List<ModelCallback> m_CallbackList = new List<ModelCallback>();

    private void LoadModelInternal(int classID, Transform parent, Vector3 localPosition, Quaternion localRotation, float baseScale, Camera characterCamera, GameObject callingGameObject,
        Action<GameObject> completeCallback = null, bool stripGameScripts = true) {
        // An unknown class ID is logged and returns before anything is queued or recorded.
        GSCharacter character = GSCharacter.ByClassID(classID);
        if (character == null) {
            Debug.LogWarning("MenuModelLoader.LoadModelInternal() Invalid class ID " + classID);
            return;
        }
        Debug.Log("MenuModelLoader.Load3DModel() character: " + character.classID + " caller: " + (callingGameObject != null ? callingGameObject.name : "null") + " anchor: " + (parent != null ? parent.name : "null"));

        // The null placeholder marks the class as wanted; Update swaps in the real handle when it
        // starts the load.
        if (!m_Handles.ContainsKey(classID)) {
            m_Handles.Add(classID, null);
        }

        m_Queue.Enqueue(classID);
        ModelCallback modelCallback = new ModelCallback();
        modelCallback.character = character;
        modelCallback.parent = parent;
        modelCallback.localPosition = localPosition;
        modelCallback.localRotation = localRotation;
        modelCallback.baseScale = baseScale;
        modelCallback.characterCamera = characterCamera;
        modelCallback.callingGameObject = callingGameObject;
        modelCallback.completeCallback = completeCallback;
        modelCallback.stripGameScripts = stripGameScripts;
        
        // Fills the first cleared slot before appending, so the list grows only with the number of
        // requests pending at once.
        bool stored = false;
        for (int i = 0; i < m_CallbackList.Count; ++i) {
            if (m_CallbackList[i] == null) {
                stored = true;
                m_CallbackList[i] = modelCallback;
                break;
            }
        }
        if (!stored) {
            m_CallbackList.Add(modelCallback);
        }
    }

    private void Update() {
        // Any started handle that is not yet done blocks new loads for this frame.
        bool assetBundleBusy = false;
        foreach (int classID in m_Handles.Keys) {
            BundleAssetHandleAsync<GameObject> handleToCheck = m_Handles[classID];
            
            if (handleToCheck != null && !handleToCheck.IsDone()) {
                assetBundleBusy = true;
                break;
            }
        }

        if (!assetBundleBusy) {
            // Dequeues until it finds a class ID still present in m_Handles and starts that one
            // load. IDs removed by an unload are discarded along the way.
            while (m_Queue.Count > 0) {
                int classID = m_Queue.Dequeue();
                if (m_Handles.ContainsKey(classID)) {
                    m_Handles[classID] = DMBundleUtil.LoadAssetAsyncSlow<GameObject>(GSCharacter.ByClassID(classID).resourceName);
                    break;
                }
            }
        }

        // The count is read once, so requests appended by a complete callback during this pass are
        // first visited next frame.
        for (int i = m_CallbackList.Count, j = 0; j < i; ++j) {
            ModelCallback callback = m_CallbackList[j];
            if (callback == null) {
                continue;
            }

            BundleAssetHandleAsync<GameObject> handle = null;
            // The class was unloaded after this request was made, so the request is dropped
            // without invoking its callback.
            if (!m_Handles.TryGetValue(callback.character.classID, out handle)) {
                m_CallbackList[j] = null;
                continue;
            }

            // A null handle means the load has not started, and the request waits for a later
            // frame.
            if (handle != null && handle.IsDone()) {
                // The slot is freed before any callback runs, so a new request made from inside
                // the callback can reuse it.
                m_CallbackList[j] = null;
                if (handle.GetAsset() == null) {
                    Debug.LogError("MenuModelLoader.Load3DModel() Can't load prefab " + callback.character.resourceName);

                    if(callback.completeCallback != null)
                    	callback.completeCallback(null);
                } else if (callback.callingGameObject == null || !callback.callingGameObject.activeInHierarchy) {
                    // Covers a caller destroyed or deactivated while loading; no instance is
                    // created.
                    Debug.LogWarning("parent is not active, ignoring 3d model loading");
                    
                    if(callback.completeCallback != null)
                    	callback.completeCallback(null);
                } else
                {
                    Debug.Log("MenuModelLoader.Update() Completing callback: " + callback.character.classID + " caller: " + (callback.callingGameObject != null ? callback.callingGameObject.name : "null") + " anchor: " + (callback.parent != null ? callback.parent.name : "null"));
                    GameObject instance = SetupPrefab(handle.GetAsset(), callback.character.classID, callback.parent, callback.localPosition, callback.localRotation, callback.baseScale, callback.characterCamera, callback.callingGameObject, callback.stripGameScripts);

                    if(callback.completeCallback != null)
                    	callback.completeCallback(instance);
                }
            }
        }
    }

    /// <summary>
    /// Unloads the bundle handle if its load had started. Removing the key makes Update skip the
    /// class's queued entries and drop its pending requests.
    /// </summary>
    private void Unload3DModelInternal(int classID) {
        BundleAssetHandleAsync<GameObject> handle = null;
        if (!m_Handles.TryGetValue(classID, out handle)) {
            return;
        }

        Debug.Log("MenuModelLoader.Unload3DModelInternal() Class ID: " + classID);

        if (handle != null) {
            handle.Unload();
        }
		
        m_Handles.Remove(classID);
    }

    /// <summary>
    /// Does nothing when no loader instance exists.
    /// </summary>
    public static void Unload3DModel(int classID) {
        if (Singleton<MenuModelLoader>.Instance != null) {
            Singleton<MenuModelLoader>.Instance.Unload3DModelInternal(classID);
        }
    }

	public static void Load3DModel(int classID, Transform parent, Vector3 localPosition, Quaternion localRotation, float baseScale, Camera characterCamera, 
    	GameObject callingGameObject, Action<GameObject> completeCallback = null, bool stripGameScripts = true) {
        
        // Unlike Unload3DModel, this uses the instance without checking it for null.
        Singleton<MenuModelLoader>.Instance.LoadModelInternal(classID, parent, localPosition, localRotation, baseScale, characterCamera, callingGameObject, completeCallback, stripGameScripts);
    }

    /// <summary>
    /// Returns the new proxy object, not the prefab instance. The proxy takes the requested local
    /// pose under parent, and the instance sits at the proxy's origin. Returns null when prefab is
    /// null.
    /// </summary>
    public static GameObject SetupPrefab(GameObject prefab, int classID, Transform parent, Vector3 localPosition, Quaternion localRotation, float baseScale, Camera characterCamera, GameObject callingGameObject, bool stripGameScripts = true) {
        if (prefab == null) return null;

        GameObject characterProxy = new GameObject();
        characterProxy.transform.SetParent(parent);
        characterProxy.transform.localPosition = localPosition;
        characterProxy.transform.localRotation = localRotation;

        var instance = MonoBehaviour.Instantiate(prefab) as GameObject;
        instance.transform.SetParent(characterProxy.transform);
        instance.transform.localPosition = Vector3.zero;
        instance.transform.localRotation = Quaternion.identity;

        // Without a BattleChar, no repositioning, camera assignment or size scaling takes place.
        var thisBC = instance.GetComponent<BattleChar>();

        // Setup whatever scale is needed for the 3D model and center it if needed
        if (thisBC != null && !Array.Exists(DONT_REPOSITION_CLASSIDS, (x) => x == classID)) {
            thisBC.RepositionOverRoot();
        }
        if (thisBC != null) {
            thisBC.characterCamera = characterCamera;
        }

        if (thisBC != null) {
            var sizeRating = thisBC.GetSizeRating();
            // Sizes are pulled toward the pivot by the scaler. For illustration, with a pivot of 2
            // and a scaler of 0.5, a size rating of 4 gives a rating scale of 3, so the proxy gets
            // 3 / 4 = 0.75 times baseScale.
            var ratingScale = BattleChar.SIZE_RATING_PIVOT + (sizeRating - BattleChar.SIZE_RATING_PIVOT) * BattleChar.SIZE_RATING_SCALER;
            var scale = ratingScale / sizeRating * baseScale;
            // Resets the proxy to unit scale before FXUtil.Scale applies the computed factor.
            characterProxy.transform.localScale = Vector3.one;
            FXUtil.Scale(characterProxy, scale);
        }

        characterProxy.name = "MenuModel_" + prefab.name + "_" + classID;
        SetupCamera(characterProxy, characterCamera);
        // Stripping removes every script and renderer not on the keep lists. Otherwise only a
        // child named "ShadowSnap" is destroyed.
        if (stripGameScripts) {
            StripGameComponents(characterProxy);
        } else {
            var shadowSnap = Util.FindInTransformChildren(characterProxy.transform, "ShadowSnap");
            if (shadowSnap != null) {
                MonoBehaviour.Destroy(shadowSnap.gameObject);
            }
        }

        // Enable object after setup to avoid animation errors.
        if (parent != null) {
            parent.gameObject.SetActive(true);
        }
        return characterProxy;
    }
    /// <summary>
    /// Points the active AlwaysFaceCamera, AlwaysMatchCameraRotation and Billboard components under
    /// modelObj at the given camera.
    /// </summary>
    public static void SetupCamera(GameObject modelObj, Camera camera) {
        var alwaysLook = modelObj.GetComponentsInChildren<AlwaysFaceCamera>();
        foreach (var lookAt in alwaysLook) {
            lookAt.m_Camera = camera;
        }
        var alwaysMatch = modelObj.GetComponentsInChildren<AlwaysMatchCameraRotation>();
        foreach (var match in alwaysMatch) {
            match.m_Camera = camera;
        }
        var billboards = modelObj.GetComponentsInChildren<Billboard>();
        foreach (var billboard in billboards) {
            billboard.m_Camera = camera;
        }
    }

    /// <summary>
    /// Destroys scripts and renderers a menu display does not need; Unity's Destroy takes effect at
    /// the end of the frame.
    /// </summary>
    public static void StripGameComponents(GameObject modelObj) {
        var comps = modelObj.GetComponentsInChildren<MonoBehaviour>();
        foreach (var comp in comps) {
			// Null entries are skipped before the type test.
			if (comp == null) { continue; }
            if (!IMPORTANT_COMPONENT_TYPES.Contains(comp.GetType())) {
                MonoBehaviour.Destroy(comp);
            }
        }
        var renderers = modelObj.GetComponentsInChildren<Renderer>();
        foreach (var renderer in renderers) {
            // Keeps renderers whose exact type is SkinnedMeshRenderer, and any renderer sharing
            // its object with a ParticleSystem or SkeletonAnimation.
            if (renderer.GetType() != typeof(SkinnedMeshRenderer) 
                && renderer.GetComponent<ParticleSystem>() == null 
                    && renderer.GetComponent<Spine.Unity.SkeletonAnimation>() == null) {
                MonoBehaviour.Destroy(renderer);
            }
        }
    }

    /// <summary>
    /// Takes the height as the tallest skinned or plain mesh renderer top above the root, divided
    /// by the root's local y scale. It then sets a uniform local scale of scale, shrunk when that
    /// height exceeds maxHeight.
    /// </summary>
    public static void ClampHeight(GameObject modelObj, float scale, float maxHeight = 5.0f) {
        float height = 0.0f;
        var renderers = modelObj.GetComponentsInChildren<Renderer>();

        foreach (var renderer in renderers) {
            if ((renderer.GetType() == typeof(SkinnedMeshRenderer))
                || (renderer.GetType() == typeof(MeshRenderer))) {
                // World bounds are used, so the height is measured relative to the root's world y.
                float thisHeight = renderer.bounds.max.y - modelObj.transform.position.y;
                thisHeight /= modelObj.transform.localScale.y;
                if (thisHeight > height) {
                    height = thisHeight;
                }
            }
        }

        float clampScale = 1f;
        // For example, a height of 8 with maxHeight 5 gives clampScale 0.625. With no matching
        // renderers the height stays 0 and clampScale stays 1.
        if (height > maxHeight) {
            clampScale = Mathf.Clamp(maxHeight / height, 0f, 1f);
        }
        Debug.LogWarning(">>> test renderer height: " + modelObj.name + " h: " + height + "  clampScale : " + clampScale + " maxh : " + maxHeight);
        // Replaces any existing local scale instead of multiplying it.
        modelObj.transform.localScale = clampScale * scale * Vector3.one;
    }
}
