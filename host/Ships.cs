// The prefabs that ShipFactory instantiates: ships and their ghosts, NPC ships, weapons with their effects, missiles,
// and the battle's props, built from data/ships.json. An entry names the components of its object with their inspector
// values, applied as Unity applies serialized fields; the builder adds what every ship carries: a placeholder hull
// (mesh, renderer and a collider on the Pickable layer, sized by the entry), the collision zone (a trigger on the
// CollisionZone layer), a kinematic Rigidbody, explosions and, with shields, the force field.
using System;
using System.Collections;
using System.IO;
using System.Linq;
using System.Reflection;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using UnityEngine;

public static partial class Scenes {
	static JObject shipData;
	static JObject ShipData(string section) {
		if (shipData == null) shipData = JObject.Parse(File.ReadAllText("data/ships.json"));
		return (JObject)shipData[section];
	}

	// the ship factory of a scene, with a prototype for each ship, NPC ship, weapon and missile type
	public static ShipFactory ShipFactoryObject() {
		ShipFactory factory = Make<ShipFactory>("ShipFactory");
		factory.weapons = ShipData("weapons").Properties().Select(p => new ShipWeaponPrototypeInfo {
			name = p.Name, weaponType = Parse<WeaponType>(p.Name), prefab = Engine.Prefab(() => Weapon(p.Name, (JObject)p.Value)) }).ToArray();
		factory.weaponArcMaterials = factory.weapons.Select(w => new WeaponArcMaterialInfo {
			weaponType = w.weaponType, lineMaterial = Material(w.name + "ArcLine"), arcMaterial = Material(w.name + "Arc") }).ToArray();
		factory.missiles = ShipData("missiles").Properties().Select(p => Populate(new MissilePrototypeInfo {
			name = p.Name, missileType = Parse<MissileType>(p.Name), prefab = Engine.Prefab(() => Missile(p.Name, (JObject)p.Value)) }, p.Value["prototype"])).ToArray();
		GameObject drone = null;
		factory.prototype = ShipData("ships").Properties().OrderBy(p => p.Name != "Drone").Select(p => {
			ShipType type = Parse<ShipType>(p.Name);
			GameObject prefab = Engine.Prefab(() => Ship(p.Name, (JObject)p.Value, type, drone));
			if (type == ShipType.Drone) drone = prefab;
			return Populate(new ShipPrototypeInfo { name = p.Name, shipType = type, prefab = prefab, icon = Placeholder(p.Name + "Icon", 64, 64),
				ghostPrefab = Engine.Prefab(() => Ghost(p.Name, (JObject)p.Value)) }, p.Value["prototype"]);
		}).ToArray();
		factory.npcPrototype = ShipData("npcShips").Properties().Select(p => Populate(new NPCShipPrototypeInfo {
			shipType = Parse<NPCShipType>(p.Name), prefab = Engine.Prefab(() => Ship(p.Name, (JObject)p.Value, null, null)) }, p.Value["prototype"])).ToArray();
		factory.loadoutPrototype = factory.prototype.Where(p => p.team == 0 && p.shipType < ShipType.Drone).Select(p => new ShipLoadoutPrototypeInfo {
			shipType = p.shipType, Prefab = Engine.Prefab(() => Model(p.name, ShipData("ships")[p.name])) }).ToArray();
		factory.DroneSquadronPrefab = factory.prototype.First(p => p.shipType == ShipType.DroneSquadron).prefab;
		Ordnance(factory);
		factory.WeaponArcLineMaterial = Material("WeaponArcLine");
		factory.WeaponArcMaterial = Material("WeaponArc");
		factory.WeaponLineOfFireMaterial = Material("WeaponLineOfFire");
		return factory;
	}

	static T Parse<T>(string name) { return (T)Enum.Parse(typeof(T), name); }
	static Material Material(string name) { return new Material(Shader.Find(name)); }
	static T Populate<T>(T target, JToken values) {
		if (values != null) JsonConvert.PopulateObject(values.ToString(), target);
		return target;
	}

	// the components that an entry names (a member named after a component type), each with its inspector values
	static void Components(GameObject go, JObject entry, Func<Type, bool> which = null) {
		foreach (JProperty p in entry.Properties()) {
			Type type = typeof(ShipInfo).Assembly.GetType(p.Name);
			if (type == null || !type.IsSubclassOf(typeof(Component)) || which != null && !which(type)) continue;
			Serialized(Populate(go.GetComponent(type) ?? go.AddComponent(type), p.Value));
		}
	}

	// as the editor saves them, serialized fields are never null: empty strings, arrays and lists, serializable classes
	// made; and missing art (textures, materials, styles) is a blank placeholder (sounds are left out: silence)
	static T Serialized<T>(T component) {
		for (Type t = component.GetType(); t != typeof(MonoBehaviour) && t != typeof(Component); t = t.BaseType)
			foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)) {
				if (f.GetValue(component) != null || !f.IsPublic && !f.IsDefined(typeof(SerializeField), true)) continue;
				Type ft = f.FieldType;
				object art = Art(ft, f.Name);
				if (art != null) f.SetValue(component, art);
				else if (ft == typeof(string)) f.SetValue(component, "");
				else if (ft.IsArray) f.SetValue(component, Array.CreateInstance(ft.GetElementType(), 0));
				else if (typeof(IList).IsAssignableFrom(ft) || ft.IsClass && !ft.IsSubclassOf(typeof(UnityEngine.Object)) && ft.IsDefined(typeof(SerializableAttribute), false))
					f.SetValue(component, Activator.CreateInstance(ft));
			}
		return component;
	}

	static object Art(Type t, string name) {
		return t == typeof(GUIStyle) ? new GUIStyle() : t == typeof(GUISkin) ? new GUISkin() : t == typeof(Material) ? Material(name)
			: t == typeof(Texture2D) || t == typeof(Texture) ? Placeholder(name, 64, 64) : (object)null;
	}

	static GameObject Part(string name, Transform parent, Vector3 at, float yaw = 0, int layer = 0) {
		GameObject go = new GameObject(name) { layer = layer };
		go.transform.SetParent(parent, false);
		go.transform.localPosition = at;
		go.transform.localRotation = Quaternion.Euler(0, yaw, 0);
		return go;
	}

	static Vector3 Size(JToken entry) {
		return entry["size"] == null ? Vector3.zero : entry["size"].ToObject<Vector3>();
	}
	static JObject Sized(float x, float y, float z) {
		return new JObject { ["size"] = JObject.FromObject(new { x, y, z }) };
	}

	// a placeholder mesh: a box of the entry's size with a renderer and, to be picked or hit, a collider
	static MeshFilter Mesh(GameObject go, string name, Vector3 size, bool collider = true) {
		Vector3 h = size * 0.5f;
		MeshFilter mesh = go.AddComponent<MeshFilter>();
		mesh.sharedMesh = new Mesh { name = name, vertices = Enumerable.Range(0, 8).Select(i =>
			new Vector3((i & 1) != 0 ? h.x : -h.x, (i & 2) != 0 ? h.y : -h.y, (i & 4) != 0 ? h.z : -h.z)).ToArray() };
		go.AddComponent<MeshRenderer>().sharedMaterial = Material(name);
		if (collider) go.AddComponent<MeshCollider>();
		return mesh;
	}

	static GameObject Model(string name, JToken entry, bool collider = true) {
		GameObject model = new GameObject(name) { layer = LayerMask.NameToLayer("Pickable") };
		Mesh(model, name, Size(entry), collider);
		return model;
	}

	static GameObject Ship(string name, JObject entry, ShipType? type, GameObject drone) {
		GameObject go = new GameObject(name);
		ShipInfo info = go.AddComponent<ShipInfo>();
		Components(go, entry);
		if (type != null) info.ShipType = type.Value;
		go.AddComponent<Rigidbody>().isKinematic = true;
		if (info.IsProxy) return go;
		MeshFilter hull = Mesh(Part("Hull", go.transform, Vector3.zero, 0, LayerMask.NameToLayer("Pickable")), name, Size(entry));
		GameObject zone = Part("CollisionZones", go.transform, Vector3.zero, 0, LayerMask.NameToLayer("CollisionZone"));
		BoxCollider trigger = zone.AddComponent<BoxCollider>();
		trigger.size = Size(entry);
		trigger.isTrigger = true;
		go.AddComponent<CollisionAgent>();
		Explosions explosions = Serialized(go.AddComponent<Explosions>());
		explosions.mesh = hull;
		if (entry["Shields"] != null) go.AddComponent<Forcefield>().forceField = Part("ForceField", go.transform, Vector3.zero);
		// on the battlefield: its marker, its height line and its tooltip (the shields, or else the damage modifiers)
		Serialized(go.AddComponent<ShipPositionMarker>());
		Serialized(go.AddComponent<ShipHeightVisualiser>());
		BattlefieldTooltip tooltip = go.AddComponent<BattlefieldTooltip>();
		tooltip.showDamageModifiers = !(tooltip.showShields = entry["Shields"] != null);
		foreach (JObject part in (JArray)entry["parts"] ?? new JArray()) {
			GameObject p = Part((string)part["name"], go.transform, part["at"]?.ToObject<Vector3>() ?? Vector3.zero, (float?)part["yaw"] ?? 0);
			Components(p, part);
		}
		Effects(go, info, hull, Size(entry));
		Disruptor disruptor = go.GetComponent<Disruptor>();
		if (disruptor != null) disruptor.disruptEffect = Effect("DisruptorEffect", typeof(EffectSettings), typeof(DisruptorEffect));
		info.DroneLaunchPoint = go.transform.Cast<Transform>().Where(t => t.name.StartsWith("DroneBay")).ToArray();
		if (info.MaxSquadrons > 0) info.DronePrefab = drone;
		return go;
	}

	// what a ship shows (data/ships.json "effects"): a Nautilid its tentacles and, when dormant, its dormant skin; any other ship
	// its engine (a trail and a flare) and smoke from a damaged hull; a missile bay its opening doors
	static void Effects(GameObject go, ShipInfo info, MeshFilter hull, Vector3 size) {
		JObject effects = ShipData("effects");
		if (info.Faction == ShipInfo.SHIPFACTION_NAUTILID) {
			go.AddComponent<TentacleAnimation>().tentacleAnimation = go.AddComponent<Animation>();
			DormancyController dormancy = Serialized(go.AddComponent<DormancyController>());
			dormancy.MeshRenderer = hull.GetComponent<MeshRenderer>();
			dormancy.Flare = hull.gameObject.AddComponent<LensFlare>();
		} else {
			GameObject engine = Part("Engine", go.transform, new Vector3(0, 0, -size.z / 2));
			engine.AddComponent<LineRenderer>().sharedMaterial = Material("EngineTrail");
			engine.AddComponent<Trail>();
			engine.AddComponent<LensFlare>();
			Components(go, effects, t => t == typeof(EngineFlareController));
			go.GetComponent<EngineFlareController>().sizeCurve = new AnimationCurve(new Keyframe(0, 1), new Keyframe(1, 0.2f));
			if (!info.IsChild) {
				Components(go, effects, t => t == typeof(SmokeController));
				SmokeController smoke = go.GetComponent<SmokeController>();
				smoke.smokePrefabs = new[] { Particles("Smoke") };
				smoke.meshFilter = hull;
			}
		}
		Transform bay = go.transform.Find("MissileBay");
		if (bay != null) {
			bay.gameObject.AddComponent<Animation>();
			bay.gameObject.AddComponent<AudioSource>();
			Components(bay.gameObject, effects, t => t == typeof(MissileBayAnimation));
		}
	}

	// the ship's destination marker: its outline where the planned path ends
	static GameObject Ghost(string name, JObject entry) {
		GameObject ghost = Model(name + "Ghost", entry);
		Serialized(ghost.AddComponent<ShipGhost>());
		return ghost;
	}

	// a weapon and its effect: a beam (line renderer, source and hit flashes) or a projectile
	static GameObject Weapon(string name, JObject entry) {
		GameObject weapon = Model(name, Sized(1, 1, 2), false);
		Components(weapon, entry, t => t == typeof(WeaponInfo));
		GameObject effect = new GameObject(name + "Effect");
		Components(effect, entry, t => t != typeof(WeaponInfo));
		BeamController beam = effect.GetComponent<BeamController>();
		if (beam != null) {
			beam.settings = Part("Beam", effect.transform, Vector3.zero).AddComponent<EffectSettings>();
			beam.settings.gameObject.AddComponent<LineRenderer>().sharedMaterial = Material(name + "Beam");
			beam.sourceQuad = Part("SourceFlash", effect.transform, Vector3.zero).transform;
			beam.hitQuad = Part("HitFlash", effect.transform, Vector3.zero).transform;
		}
		weapon.GetComponent<WeaponInfo>().weaponEffectPrefab = effect;
		return weapon;
	}

	static GameObject Missile(string name, JObject entry) {
		GameObject missile = Model(name, Sized(0.5f, 0.5f, 2), false);
		missile.layer = LayerMask.NameToLayer("Missile");
		missile.AddComponent<BoxCollider>().isTrigger = true;
		missile.AddComponent<Lifetime>();
		Components(missile, entry);
		missile.GetComponent<Missile>().detonationExplosion = Engine.Prefab(() => Make<Detonator>(name + "Explosion").gameObject);
		Part("Trail", missile.transform, Vector3.zero).AddComponent<LineRenderer>().gameObject.AddComponent<Trail>();
		return missile;
	}

	// what ships launch besides missiles (data/ships.json "ordnance"): countermeasures (a kinematic body whose range sphere
	// detects missiles, its discharge a Lightning) and their marker, Nautilid mines, repairbots, the mist's projectile
	static void Ordnance(ShipFactory factory) {
		factory.CountermeasurePrefab = Ordnance("Countermeasures", go => {
			Countermeasures cm = go.GetComponent<Countermeasures>();
			go.layer = LayerMask.NameToLayer("Countermeasures");
			cm.trailParticles = Part("Trail", go.transform, Vector3.zero).AddComponent<ParticleSystem>();
			cm.explosion = Blast(go);
			cm.countermeasureMesh = go.GetComponent<MeshRenderer>();
			cm.rangeVisualiser = Part("Range", go.transform, Vector3.zero);
			(cm.rangeCollider = go.AddComponent<SphereCollider>()).isTrigger = true;
			cm.destructionEffect = Effect("Discharge", typeof(Lightning), typeof(LineRenderer));
			Serialized(go.AddComponent<ShipHeightVisualiser>());
		});
		factory.CountermeasureMarkerPrefab = Ordnance("CountermeasureMarker", null);
		factory.MinePrefab = Ordnance("Mine", go => { Blast(go); go.AddComponent<SphereCollider>().isTrigger = true; });
		factory.RepairbotPrefab = Ordnance("Repairbot", go => go.GetComponent<Repairbot>().particles = go.AddComponent<ParticleSystem>());
		factory.MistPrefab = Ordnance("MistProjectile", null);
	}

	static GameObject Ordnance(string name, Action<GameObject> wire) {
		return Engine.Prefab(() => {
			JObject entry = (JObject)ShipData("ordnance")[name];
			GameObject go = Model(name, entry, false);
			go.AddComponent<Lifetime>();
			go.AddComponent<Rigidbody>().isKinematic = true;
			Components(go, entry);
			wire?.Invoke(go);
			return go;
		});
	}

	// an explosion (Explosions with its Detonator) and a short-lived effect built of the given components
	static Explosions Blast(GameObject go) {
		Explosions blast = Serialized(go.AddComponent<Explosions>());
		blast.deathExplosion = Part("Explosion", go.transform, Vector3.zero).AddComponent<Detonator>();
		blast.deathExplosion.destroyTime = 0;
		return blast;
	}
	static GameObject Effect(string name, params Type[] components) {
		return Engine.Prefab(() => {
			GameObject go = new GameObject(name, components);
			LineRenderer line = go.GetComponent<LineRenderer>();
			if (line != null) line.SetVertexCount(2);
			if (go.GetComponent<Lightning>() != null) go.GetComponent<Lightning>().lines = new[] { line };
			go.AddComponent<Lifetime>();
			foreach (Component c in go.GetComponents<MonoBehaviour>()) Serialized(c);
			return go;
		});
	}

	// the scenery that scenarios place by name
	static GameObject[] Props() {
		return ShipData("props").Properties().Select(p => Engine.Prefab(() => {
			GameObject prop = Model(p.Name, p.Value);
			prop.AddComponent<Props>();
			Components(prop, (JObject)p.Value);
			return prop;
		})).ToArray();
	}
}
