// Stand-in for Unity's serialized-field handling: defaults, the wiring a scene file holds, Resources (JSON data) and Instantiate's copy. Not Unity's code.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using Newtonsoft.Json.Linq;

namespace UnityEngine {
	/// <summary>
	/// Imitates Unity's serialized data without scene or asset files. CoreSerial picks the fields
	/// Unity would serialize and fills null strings, arrays, lists and serializable classes with
	/// empty values. Resources.Load reads a JSON file under the application's Resources folder into
	/// a prefab GameObject or a ScriptableObject through CoreData. SceneWiring then fills each
	/// component's null object references, and CoreCloner makes Instantiate's deep copy,
	/// re-pointing references inside the copied hierarchy to the copies.
	/// </summary>
	internal static class CoreSerial {
		const BindingFlags Own = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
		static readonly Dictionary<Type, FieldInfo[]> serialCache = new Dictionary<Type, FieldInfo[]>(), allCache = new Dictionary<Type, FieldInfo[]>();
		static readonly Dictionary<string, Type> typeCache = new Dictionary<string, Type>();
		static readonly HashSet<Type> coreBases = new HashSet<Type> { typeof(Object), typeof(Component), typeof(Behaviour), typeof(MonoBehaviour), typeof(ScriptableObject), typeof(Transform), typeof(RectTransform), typeof(GameObject) };
		internal static readonly Assembly stubs = typeof(Object).Assembly;

		// Fields as Unity serializes them: public or [SerializeField], not static, readonly, [NonSerialized], const or delegates.
		internal static FieldInfo[] Fields(Type type) {
			lock (serialCache) {
				if (serialCache.TryGetValue(type, out FieldInfo[] r)) return r;
				var list = new List<FieldInfo>();
				for (Type t = type; t != null && !coreBases.Contains(t); t = t.BaseType)
					foreach (FieldInfo f in t.GetFields(Own))
						if (!f.IsInitOnly && !f.IsLiteral && !f.IsNotSerialized && !typeof(Delegate).IsAssignableFrom(f.FieldType)
							&& (f.IsPublic || f.IsDefined(typeof(SerializeField), true))) list.Add(f);
				return serialCache[type] = list.ToArray();
			}
		}
		// Fields Instantiate copies: the serialized ones, and every field the stand-ins declare (their state lives in private fields).
		internal static FieldInfo[] CopyFields(Type type) {
			lock (allCache) {
				if (allCache.TryGetValue(type, out FieldInfo[] r)) return r;
				var list = new List<FieldInfo>(Fields(type));
				for (Type t = type; t != null && !coreBases.Contains(t); t = t.BaseType)
					if (t.Assembly == stubs) foreach (FieldInfo f in t.GetFields(Own)) if (!f.IsLiteral && !list.Contains(f)) list.Add(f);
				return allCache[type] = list.ToArray();
			}
		}
		internal static bool IsSerializableClass(Type t) {
			return t.IsClass && !t.IsAbstract && !typeof(Object).IsAssignableFrom(t) && t != typeof(string) && !typeof(Delegate).IsAssignableFrom(t)
				&& t.IsDefined(typeof(SerializableAttribute), false) && !(t.Namespace ?? "").StartsWith("System") && !t.IsGenericType;
		}
		internal static bool IsList(Type t) { return t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>); }
		internal static object New(Type t) {
			try { return Activator.CreateInstance(t, true); }
			catch (Exception) { return System.Runtime.CompilerServices.RuntimeHelpers.GetUninitializedObject(t); }
		}

		internal static void Defaults(object o) { Defaults(o, 0); }
		static void Defaults(object o, int depth) {
			foreach (FieldInfo f in Fields(o.GetType())) {
				Type t = f.FieldType;
				object v = f.GetValue(o);
				if (v == null) {
					if (t.IsArray) v = Array.CreateInstance(t.GetElementType(), 0);
					else if (IsList(t)) v = Activator.CreateInstance(t);
					else if (t == typeof(string)) v = "";
					else if (IsSerializableClass(t) && depth < 7) v = New(t);
					if (v != null) f.SetValue(o, v);
				}
				if (v != null && depth < 7 && IsSerializableClass(v.GetType())) Defaults(v, depth + 1);
			}
		}

		internal static Type FindType(string name) {
			lock (typeCache) {
				if (typeCache.TryGetValue(name, out Type found) && found != null) return found;
				for (int pass = 0; pass < 2 && found == null; pass++) {
					if (pass == 1) {
						Assembly entry = Assembly.GetEntryAssembly();
						if (entry != null) foreach (AssemblyName an in entry.GetReferencedAssemblies()) try { Assembly.Load(an); } catch (Exception) { }
					}
					foreach (Assembly a in AppDomain.CurrentDomain.GetAssemblies()) {
						if (a.IsDynamic) continue;
						Type[] types;
						try { types = a.GetTypes(); } catch (ReflectionTypeLoadException e) { types = e.Types.Where(x => x != null).ToArray(); }
						foreach (Type t in types)
							if ((t.FullName == name || t.Name == name) && (found == null || typeof(Object).IsAssignableFrom(t) && !typeof(Object).IsAssignableFrom(found))) found = t;
					}
				}
				typeCache[name] = found;
				return found;
			}
		}
		// A concrete type to create for a field of this (possibly abstract) type.
		static readonly Dictionary<Type, Type> concreteCache = new Dictionary<Type, Type>();
		internal static Type Concrete(Type t) {
			if (!t.IsAbstract && !t.IsInterface) return t;
			lock (concreteCache) {
				if (!concreteCache.TryGetValue(t, out Type c)) concreteCache[t] = c = FindConcrete(t);
				return c;
			}
		}
		static Type FindConcrete(Type t) {
			foreach (Type c in (t.Assembly == stubs ? new[] { stubs } : new[] { t.Assembly, stubs }).SelectMany(a => a.GetTypes()))
				if (!c.IsAbstract && t.IsAssignableFrom(c) && c.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null) != null) return c;
			return null;
		}
		internal static bool IsArt(Type t) { return typeof(Object).IsAssignableFrom(t) && !typeof(Component).IsAssignableFrom(t) && t != typeof(GameObject) && !typeof(ScriptableObject).IsAssignableFrom(t); }
	}

	/// <summary>The wiring a scene file would hold: fills the null serialized references of every component under a root.</summary>
	public static class SceneWiring {
		const int MaxDepth = 3;

		/// <summary>Wires every component under root. Scene loads do this for each root their builder makes.</summary>
		public static void Wire(GameObject root) {
			List<GameObject> scope = root.template ? All(root) : CoreLife.live;
			WireTree(root, scope, 0);
		}
		static List<GameObject> All(GameObject root) { var l = new List<GameObject> { root }; foreach (Transform c in root.tr.children) l.AddRange(All(c.go)); return l; }
		static void WireTree(GameObject go, List<GameObject> scope, int depth) {
			Transform[] kids = go.tr.children.ToArray();
			foreach (Component c in go.comps.ToArray()) WireFields(c, go, scope, depth);
			foreach (Transform k in kids) WireTree(k.go, scope, depth);
		}
		static readonly System.Runtime.CompilerServices.ConditionalWeakTable<object, HashSet<string>> leftNone = new System.Runtime.CompilerServices.ConditionalWeakTable<object, HashSet<string>>();

		/// <summary>Marks references that stay None, as a scene file leaves them (a data file says so with an explicit null).</summary>
		public static void LeaveNone(object component, params string[] fields) {
			leftNone.GetOrCreateValue(component).UnionWith(fields);
		}

		internal static void WireFields(object target, GameObject owner, List<GameObject> scope, int depth) {
			HashSet<string> leave;
			leftNone.TryGetValue(target, out leave);
			foreach (FieldInfo f in CoreSerial.Fields(target.GetType())) {
				if (!typeof(Object).IsAssignableFrom(f.FieldType) || f.IsDefined(typeof(HideInInspector), true)) continue;
				if (leave != null && leave.Contains(f.Name)) continue;
				if (!Object.IsNull((Object)f.GetValue(target))) continue;
				Object v = Resolve(f.Name, f.FieldType, owner, scope, depth);
				if (v != null) f.SetValue(target, v);
			}
		}
		/// <summary>
		/// Unlike Unity, where an unassigned reference stays None, a null GameObject or component
		/// field is matched by field name, case ignored, against the owner's hierarchy and then the
		/// scene's placed objects. When nothing matches, a child named after the field is made with
		/// a concrete component, up to MaxDepth levels deep. A ScriptableObject field loads a
		/// resource by field or type name or gets a new object, and other asset types get a new
		/// instance.
		/// </summary>
		static Object Resolve(string name, Type type, GameObject owner, List<GameObject> scope, int depth) {
			if (type == typeof(GameObject) || typeof(Component).IsAssignableFrom(type)) {
				bool isGo = type == typeof(GameObject);
				// The owner's own objects first; elsewhere only the objects the scene placed: a child the wiring made belongs to its owner.
				List<GameObject> near = owner != null ? All(owner) : new List<GameObject>();
				foreach (GameObject g in near.Concat(scope.Where(x => !x.wiredChild)).ToArray())
					if (!g.destroyed && string.Equals(g.name, name, StringComparison.OrdinalIgnoreCase) && (isGo || g.GetComponent(type) != null))
						return isGo ? g : (Object)g.GetComponent(type);
				if (depth >= MaxDepth) return null;
				Type concrete = isGo ? null : CoreSerial.Concrete(type);
				if (!isGo && concrete == null) return null;
				GameObject child;
				if (owner != null && owner.template == false) { child = new GameObject(name); child.tr.SetParent(owner.tr, false); }
				else { CoreLife.templateDepth++; try { child = new GameObject(name); if (owner != null) child.tr.SetParent(owner.tr, false); } finally { CoreLife.templateDepth--; } }
				child.wiredChild = true;
				if (concrete != null) child.AddComponent(concrete);
				scope.Add(child);
				WireTree(child, scope, depth + 1);
				return isGo ? child : (Object)child.GetComponent(type);
			}
			if (typeof(ScriptableObject).IsAssignableFrom(type)) {
				Object asset = Resources.Load(name, type) ?? Resources.Load(type.Name, type);
				if (asset != null) return asset;
				Type concrete = CoreSerial.Concrete(type);
				if (concrete == null) return null;
				ScriptableObject so = ScriptableObject.Create(concrete);
				so.name = name;
				WireFields(so, null, new List<GameObject>(), depth + 1);
				CoreLife.Call(so, "Awake");
				CoreLife.Call(so, "OnEnable");
				return so;
			}
			Type art = CoreSerial.Concrete(type);
			if (art == null || art.GetConstructor(Type.EmptyTypes) == null) return null;
			var o = (Object)Activator.CreateInstance(art);
			o.name = name;
			return o;
		}
	}

	public static class Resources {
		static readonly Dictionary<string, Object> cache = new Dictionary<string, Object>();
		static string Dir { get { return Path.Combine(AppContext.BaseDirectory, "Resources"); } }
		internal static void Clear() { lock (cache) cache.Clear(); }

		public static Object Load(string path) { return Load(path, typeof(Object)); }
		public static T Load<T>(string path) where T : Object { return (T)Load(path, typeof(T)); }
		/// <summary>
		/// Reads Resources/&lt;path&gt;.json beside the application instead of built assets. A
		/// result is cached per path until it is destroyed, and a file that fails to load logs an
		/// error and gives null.
		/// </summary>
		public static Object Load(string path, Type systemTypeInstance) {
			Object o = Get(path);
			if (o == null) return null;
			if (systemTypeInstance.IsInstanceOfType(o)) return o;
			if (o is GameObject g && typeof(Component).IsAssignableFrom(systemTypeInstance)) return g.GetComponent(systemTypeInstance);
			return null;
		}
		public static Object[] LoadAll(string path) { return LoadAll(path, typeof(Object)); }
		public static T[] LoadAll<T>(string path) where T : Object { return LoadAll(path, typeof(T)).Cast<T>().ToArray(); }
		public static Object[] LoadAll(string path, Type systemTypeInstance) {
			string dir = Path.Combine(Dir, path ?? "");
			if (File.Exists(dir + ".json")) { Object one = Load(path, systemTypeInstance); return one != null ? new[] { one } : new Object[0]; }
			if (!Directory.Exists(dir)) return new Object[0];
			return Directory.GetFiles(dir, "*.json", SearchOption.AllDirectories).OrderBy(f => f, StringComparer.Ordinal)
				.Select(f => Load(Path.GetRelativePath(Dir, f).Replace('\\', '/').Replace(".json", ""), systemTypeInstance)).Where(o => o != null).ToArray();
		}
		/// <summary>
		/// Finishes at once and unloads nothing, and UnloadAsset below does nothing; in Unity both
		/// free asset memory.
		/// </summary>
		public static AsyncOperation UnloadUnusedAssets() { var op = new AsyncOperation(); op.Finish(); return op; }
		public static void UnloadAsset(Object assetToUnload) { }

		static Object Get(string path) {
			lock (cache) {
				if (cache.TryGetValue(path, out Object o) && !Object.IsNull(o)) return o;
			}
			string file = Path.Combine(Dir, path + ".json");
			if (!File.Exists(file)) return null;
			try { return Read(path, JObject.Parse(File.ReadAllText(file))); }
			catch (Exception e) {
				Debug.LogError("Resources/" + path + ".json: " + e.Message);
				lock (cache) cache.Remove(path);
				return null;
			}
		}
		static Object Read(string path, JObject j) {
			string name = Path.GetFileName(path);
			if (j["type"] is JValue tv && tv.Type == JTokenType.String) {
				Type t = CoreSerial.FindType((string)tv);
				if (t == null || !typeof(ScriptableObject).IsAssignableFrom(t)) throw new InvalidDataException("Resources/" + path + ": unknown asset type " + tv);
				ScriptableObject so = ScriptableObject.Create(t);
				so.name = name;
				lock (cache) cache[path] = so;
				CoreData.Fill(so, j, null);
				SceneWiring.WireFields(so, null, new List<GameObject>(), 1);
				CoreLife.Call(so, "Awake");
				CoreLife.Call(so, "OnEnable");
				return so;
			}
			CoreLife.templateDepth++;
			try {
				var go = new GameObject(name);
				lock (cache) cache[path] = go;
				var fills = new List<KeyValuePair<object, JObject>>();
				CoreData.Build(go, j, fills);
				foreach (var p in fills) CoreData.Fill(p.Key, p.Value, go);
				SceneWiring.Wire(go);
				return go;
			} finally { CoreLife.templateDepth--; }
		}
	}

	// Reads the JSON data files of Resources (a prefab's components and fields, or an asset's type and fields) into objects.
	internal static class CoreData {
		internal static void Build(GameObject go, JObject j, List<KeyValuePair<object, JObject>> fills) {
			foreach (JProperty p in j.Properties()) {
				switch (p.Name) {
					case "name": continue;
					case "active": go.SetActive((bool)p.Value); continue;
					case "tag": go.tag = (string)p.Value; continue;
					case "layer": go.layer = (int)p.Value; continue;
					case "children":
						foreach (JObject cj in p.Value.Children<JObject>()) {
							var child = new GameObject((string)cj["name"] ?? "GameObject");
							child.tr.SetParent(go.tr, false);
							Build(child, cj, fills);
						}
						continue;
				}
				Type t = CoreSerial.FindType(p.Name);
				if (t == null || !typeof(Component).IsAssignableFrom(t)) throw new InvalidDataException("Unknown component type " + p.Name + " on " + go.name);
				Component c = go.GetComponent(t) is Component have && (typeof(Transform).IsAssignableFrom(t) || have.GetType() == t) ? have : go.AddComponent(t);
				if (p.Value is JObject fj) fills.Add(new KeyValuePair<object, JObject>(c, fj));
			}
		}

		internal static void Fill(object target, JObject j, GameObject scopeRoot) {
			Type type = target.GetType();
			foreach (JProperty p in j.Properties()) {
				if (p.Name == "type" && target is ScriptableObject) continue;
				FieldInfo f = CoreSerial.CopyFields(type).FirstOrDefault(x => x.Name == p.Name);
				if (f != null) {
					if (p.Value.Type == JTokenType.Null) SceneWiring.LeaveNone(target, f.Name);
					f.SetValue(target, Value(p.Value, f.FieldType, scopeRoot));
					continue;
				}
				PropertyInfo pi = type.GetProperty(p.Name, BindingFlags.Instance | BindingFlags.Public);
				if (pi != null && pi.CanWrite) { pi.SetValue(target, Value(p.Value, pi.PropertyType, scopeRoot)); continue; }
				// An unknown key throws here, whereas Unity's deserializer skips data that no
				// field matches.
				throw new InvalidDataException("No field " + p.Name + " on " + type.Name);
			}
		}

		internal static object Value(JToken tok, Type t, GameObject scopeRoot) {
			if (tok == null || tok.Type == JTokenType.Null) return t.IsValueType ? Activator.CreateInstance(t) : null;
			if (typeof(Object).IsAssignableFrom(t)) {
				if (typeof(ScriptableObject).IsAssignableFrom(t)) {
					if (tok.Type == JTokenType.String) return Need(Resources.Load((string)tok, t), (string)tok, t);
					JObject oj = (JObject)tok;
					Type st = oj["type"] != null ? CoreSerial.FindType((string)oj["type"]) : CoreSerial.Concrete(t);
					ScriptableObject so = ScriptableObject.Create(st);
					so.name = (string)oj["name"] ?? "";
					Fill(so, oj, scopeRoot);
					CoreLife.Call(so, "Awake");
					CoreLife.Call(so, "OnEnable");
					return so;
				}
				string name = (string)tok;
				if (t == typeof(GameObject) || typeof(Component).IsAssignableFrom(t)) {
					GameObject g = scopeRoot != null ? Named(scopeRoot, name) : null;
					Object res = g != null && (t == typeof(GameObject) || g.GetComponent(t) != null) ? g : Resources.Load(name, typeof(GameObject));
					if (res is GameObject rg && t != typeof(GameObject)) res = rg.GetComponent(t);
					return Need(res, name, t);
				}
				Object art = (Object)Activator.CreateInstance(CoreSerial.Concrete(t));
				art.name = name;
				return art;
			}
			if (t.IsEnum) return tok.Type == JTokenType.String ? Enum.Parse(t, (string)tok, true) : Enum.ToObject(t, (long)tok);
			if (t.IsArray) {
				Type et = t.GetElementType();
				JToken[] items = tok.Children().ToArray();
				Array a = Array.CreateInstance(et, items.Length);
				for (int i = 0; i < items.Length; i++) a.SetValue(Value(items[i], et, scopeRoot), i);
				return a;
			}
			if (CoreSerial.IsList(t)) {
				var l = (IList)Activator.CreateInstance(t);
				foreach (JToken item in tok.Children()) l.Add(Value(item, t.GetGenericArguments()[0], scopeRoot));
				return l;
			}
			if (tok is JObject jo && (CoreSerial.IsSerializableClass(t) || t.IsValueType && !t.IsPrimitive)) {
				object o = CoreSerial.New(t);
				if (t.IsClass) CoreSerial.Defaults(o);
				foreach (JProperty p in jo.Properties()) {
					FieldInfo f = t.GetField(p.Name, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
					if (f == null) throw new InvalidDataException("No field " + p.Name + " on " + t.Name);
					f.SetValue(o, Value(p.Value, f.FieldType, scopeRoot));
				}
				return o;
			}
			return tok.ToObject(t);
		}
		static Object Need(Object o, string name, Type t) {
			if (o == null) throw new InvalidDataException("Resources: no " + t.Name + " named " + name);
			return o;
		}
		static GameObject Named(GameObject root, string name) {
			if (root.name == name) return root;
			foreach (Transform c in root.tr.children) { GameObject g = Named(c.go, name); if (g != null) return g; }
			return null;
		}
	}

	// Instantiate: deep copy of a hierarchy, references inside it re-pointed to the copies.
	internal static class CoreCloner {
		internal static Object Clone(Object original, Transform parent, bool worldStays, Vector3? pos, Quaternion? rot) {
			if (Object.IsNull(original)) throw new ArgumentException("The Object you want to instantiate is null.");
			if (!(original is GameObject) && !(original is Component)) {
				var assetMap = new Dictionary<object, object>(ReferenceEqualityComparer.Instance);
				Object assetCopy = (Object)CoreSerial.New(original.GetType());
				assetMap[original] = assetCopy;
				foreach (FieldInfo f in CoreSerial.CopyFields(original.GetType())) f.SetValue(assetCopy, Copy(f.GetValue(original), assetMap, 0));
				assetCopy.name = original.name + "(Clone)";
				if (assetCopy is ScriptableObject so) { CoreLife.assets.Add(so); CoreLife.Call(so, "Awake"); CoreLife.Call(so, "OnEnable"); }
				return assetCopy;
			}
			GameObject src = original as GameObject ?? ((Component)original).gameObject;
			var map = new Dictionary<object, object>(ReferenceEqualityComparer.Instance);
			int savedTemplate = CoreLife.templateDepth;
			CoreLife.templateDepth = 0;
			CoreLife.deferDepth++;
			GameObject copy;
			try {
				copy = Tree(src, map);
				copy.name = src.name + "(Clone)";
				foreach (var p in map.ToArray())
					if (p.Key is Component c && !(c is Transform))
						foreach (FieldInfo f in CoreSerial.CopyFields(c.GetType())) f.SetValue(p.Value, Copy(f.GetValue(c), map, 0));
				if (parent != null) copy.tr.SetParent(parent, worldStays);
				if (pos.HasValue) { copy.tr.position = pos.Value; copy.tr.rotation = rot.Value; }
			} finally { CoreLife.deferDepth--; CoreLife.templateDepth = savedTemplate; }
			CoreLife.Activate(copy);
			return (Object)map[original];
		}

		static GameObject Tree(GameObject src, Dictionary<object, object> map) {
			var go = new GameObject(src.name) { tag = src.tag, layer = src.layer };
			go.self = src.self;
			map[src] = go;
			foreach (Component c in src.comps) {
				if (c.destroyed) continue;
				Component n = c is Transform ? go.tr : go.AddRaw(c.GetType());
				if (c is Behaviour b) ((Behaviour)n).on = b.on;
				map[c] = n;
			}
			Transform st = src.tr, dt = go.tr;
			dt.localPosition = st.localPosition; dt.localRotation = st.localRotation; dt.localScale = st.localScale;
			if (st is RectTransform sr && dt is RectTransform dr) { dr.anchorMin = sr.anchorMin; dr.anchorMax = sr.anchorMax; dr.sizeDelta = sr.sizeDelta; dr.pivot = sr.pivot; }
			foreach (Transform ch in st.children) {
				GameObject cc = Tree(ch.go, map);
				cc.tr.par = dt;
				dt.children.Add(cc.tr);
			}
			return go;
		}

		static object Copy(object v, Dictionary<object, object> map, int depth) {
			if (v == null) return null;
			if (v is Object) return map.TryGetValue(v, out object m) ? m : v;
			Type t = v.GetType();
			if (t.IsValueType || v is string || depth > 8) return v;
			if (v is Array a) {
				Array n = Array.CreateInstance(t.GetElementType(), a.Length);
				for (int i = 0; i < a.Length; i++) n.SetValue(Copy(a.GetValue(i), map, depth + 1), i);
				return n;
			}
			if (CoreSerial.IsList(t)) {
				var n = (IList)Activator.CreateInstance(t);
				foreach (object e in (IList)v) n.Add(Copy(e, map, depth + 1));
				return n;
			}
			if (CoreSerial.IsSerializableClass(t)) {
				if (map.TryGetValue(v, out object seen)) return seen;
				object n = CoreSerial.New(t);
				map[v] = n;
				for (Type bt = t; bt != null && bt != typeof(object); bt = bt.BaseType)
					foreach (FieldInfo f in bt.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
						if (!f.IsNotSerialized) f.SetValue(n, Copy(f.GetValue(v), map, depth + 1));
				return n;
			}
			return v;
		}
	}
}
