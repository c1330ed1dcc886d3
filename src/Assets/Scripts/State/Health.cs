using FullSerializer;
using UnityEngine;

/// <summary>
/// Hit points of a ship or of one of its systems (weapon, missile bay, countermeasures, drone bay, repair bay,
/// ram boosters). Repairs counts the points restored.
/// </summary>
[fsObject(MemberSerialization = fsMemberSerialization.OptIn)]
public class Health : MonoBehaviour {
	[fsProperty]
	public float MaxHealth = 100f;
	[fsProperty]
	public float CurrentHealth;
	[fsProperty]
	public float Repairs;

	public bool IsAlive {
		get { return CurrentHealth > 0f; }
	}

	/// <summary>
	/// Current part of the maximum, 0 to 1.
	/// </summary>
	public float HealthPC {
		get {
			if (MaxHealth <= 0f) {
				return 0f;
			}
			return Mathf.Clamp01(CurrentHealth / MaxHealth);
		}
	}

	void Awake() {
		CurrentHealth = MaxHealth;
	}

	public void ReduceHealth(float amount) {
		if (amount <= 0f) {
			return;
		}
		CurrentHealth = Mathf.Max(0f, CurrentHealth - amount);
	}

	public void IncreaseHealth(float amount) {
		if (amount <= 0f) {
			return;
		}
		float before = CurrentHealth;
		CurrentHealth = Mathf.Min(MaxHealth, CurrentHealth + amount);
		Repairs += CurrentHealth - before;
	}
}
