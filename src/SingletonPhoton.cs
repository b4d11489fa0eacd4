using UnityEngine;
using System;
using System.Reflection;

/// <summary>
/// A approach to a more-standard singleton pattern in Unity, for Photon components.
///
/// * It is a component, so it can be initialized in the Unity editor, and it can also be easily put
/// in any scene (see prefab management below).
/// * It implements lazy instantiation (i.e. will be only created when Instance is first touched).
/// * It implements an optional prefab prescription, so it will be put into some prefab without any additional editing.
/// * Once the application is quitting, Instance returns null instead of creating a new object.
/// 
/// Usage is as follows:
///
/// 	public class MyClass : GameEngineSingletonPhoton<MyClass> { ... }
///
/// 	MyClass.Instance
///
/// If you wish to create a prefab prescription, use the Prefab attribute:
///  
/// 	[Prefab("path/to/prefab")]
/// 	public class MyClass : GameEngineSingletonPhoton<MyClass> { ... }
///
/// If you wish to control the destruction of the singleton on scene load you can use attribute
///  
///		[SceneLoadShouldDestroyInstance]
/// 	public class MyClass : GameEngineSingletonPhoton<MyClass> { ... }
/// </summary>
/// <typeparam name="T">Concreate class type inherits this singleton</typeparam>
public abstract class GameEngineSingletonPhoton<T> : Photon.MonoBehaviour where T : Photon.MonoBehaviour {
    private static T _instance;

    private static bool quitting = false;


    protected GameEngineSingletonPhoton() {}

    public static bool IsAwake {
        get { return _instance != null; }
    }

    private void OnApplicationQuit() {
        quitting = true;
    }

    /// <summary>
    /// Initializes the <code>Singleton</code> instance, this method is usefull
    /// when we want to control exactly when instance will be intialized
    /// </summary>
	public static void Initialize() {
        T instance = Instance;
    }

    public void DummyWarning() {}

    /// <summary>
    /// Indicates if any <code>Singleton</code> instance was created 
    /// </summary>
    /// <returns><code>True</code> if instance exists, <code>False</code> otherwise</returns>
	public static bool Instantiated() {
        return _instance != null;
    }

    /// <summary>
    /// Loads the <code>Singleton</code> instance if exists, otherwise initializes a new instance.
    /// If there's a prefab defined through the <code>Prefab</code> attribute the instance will be the one defined in prefab.
    /// </summary>
    /// <code>
	/// PrefabAttribute.Name
	/// </code>
	/// <returns>The <code>Singleton</code> object instance</returns>
    public static T Instance {
        get {
            Type type = typeof(T);

            // Creates the instance once and caches it; later reads return the cached value without
            // searching again.
            if (_instance == null) {
                if (quitting) {
                    Debug.LogWarning("GameEngineSingletonPhoton: requested Instance while terminating " + type);
                    return null; // Singleton is terminating this can happen
                }

                // First we try to find singleton of self class in the scene
                _instance = (T) FindObjectOfType(type);

                if (_instance == null) {
                    String typeName = type.ToString();
                    GameObject go = GameObject.Find(typeName);
                    if (go == null) {
                        go = GameObject.Find(typeName + "(Clone)");
                    }
                    if (go == null) {
                        var hasPrefab = IsPrefabAttributeDefined(type);
                        if (hasPrefab) {
                            // If there's a Prefab attribute, instantiate Singleton from the the prefab
                            String prefabName = GetPrefabAttributeName(type);
                            // A missing prefab is logged and leads to a new empty GameObject; a
                            // prefab that loads but lacks T gets T added.
                            try {
                                if (prefabName != String.Empty) {
                                    go = (GameObject) Instantiate(Resources.Load(prefabName, typeof(GameObject)), Vector3.zero, Quaternion.identity);   
                                } else {
                                    go = (GameObject) Instantiate(Resources.Load(typeName, typeof(GameObject)), Vector3.zero, Quaternion.identity);
                                }
                            } catch (Exception e) {
                                Debug.LogError("GameEngineSingletonPhoton: prefab of " + type + " not instantiated: " + e.Message);
                            }
                        }
                        if (go == null) {
                            go = new GameObject();
                            go.name = typeName;
                        }
                    }

                    _instance = go.GetComponent<T>();
                    if (_instance == null) {
                        _instance = go.AddComponent<T>();
                    }
                } else {
                    // Sanity check: more than one instance in the scene is an error
                    int numSingletons = FindObjectsOfType(type).Length;
                    if (numSingletons > 1) {
                        Debug.LogError("GameEngineSingletonPhoton: there are " + numSingletons + " of " + type.Name);
                        throw new Exception("GameEngineSingletonPhoton:Too many (" + numSingletons + ") prefab singletons of type: " + type.Name);
                    }
                }

                // Keeps the GameObject across scene loads unless the type has
                // SceneLoadShouldDestroyInstance.
                if (!IsSceneLoadShouldDestroyInstanceAttributeDefined(type)) {
                	// Make sure singleton is kept between scene loads
                	DontDestroyOnLoad(_instance.gameObject);
                }
            }
            
            return _instance;
        }
    }

    /// Check whether the SceneLoadShouldDestroyInstance attribute is attached to the type
    /// @param type - type to check if the attribute is attached to
    private static bool IsSceneLoadShouldDestroyInstanceAttributeDefined(Type type) {
    	return Attribute.IsDefined(type, typeof(SceneLoadShouldDestroyInstance));
    }
    
    private static bool IsPrefabAttributeDefined(Type type) {
    	return Attribute.IsDefined(type, typeof(PrefabAttribute));
    }
    
    private static String GetPrefabAttributeName(Type type) {
    	PrefabAttribute atrib = (PrefabAttribute) Attribute.GetCustomAttribute (
    			type, typeof(PrefabAttribute));
    	
    	return atrib != null ? atrib.Name : String.Empty;
    }
}
