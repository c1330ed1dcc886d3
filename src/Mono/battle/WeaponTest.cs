/*
 * A test harness for the flagship's weapons. After one frame it sets auto-fire and publishes
 * OnStartSimulation. It then ticks the active weapons every 0.1 s and refills the target's life
 * each time. It can also circle the target around the flagship, and buttons toggle each weapon.
 */
using UnityEngine;
using System.Collections;

public class WeaponTest : MonoBehaviour 
{
    public ShipInfo flagship;
    public ShipInfo targetShip;
    
    public bool circle;
    float rads;
    IEnumerator Start()
	{
        yield return new WaitForEndOfFrame();
        flagship.ChangeWeaponsMode(WeaponMode.AutoFire, null);
        Manager<PubSub>.Instance.Publish(GameEvent.OnStartSimulation, null);

        InvokeRepeating("Tick", 0.1f, 0.1f);
	}

	void Tick()
    {
        foreach (var w in flagship.Weapons)
        {
            if (w.gameObject.activeSelf)
                w.Tick();
        }
        targetShip.SetLifePoints(targetShip.MaxLifePoints);
    }
    void Update()
    {
        if(circle)
        {
            var v = flagship.transform.position;
            v.x += Mathf.Cos(rads) * 20.0f;
            v.z += Mathf.Sin(rads) * 20.0f;
            // The target moves on a radius of 20 at PI/8 radians per second, one full circle every
            // 16 seconds.
            rads += (Time.deltaTime * Mathf.PI) / 8.0f;
            targetShip.transform.position = v;
        }
    }
    void OnGUI()
    {
        for (int i = 0; i < flagship.Weapons.Count; i++)
        {
            if (GUI.Button(new Rect(10, 10 + (i * 30), 200, 20), "Weapon " + i + " : " + flagship.Weapons[i].gameObject.activeSelf))
            {
                flagship.Weapons[i].gameObject.SetActive(!flagship.Weapons[i].gameObject.activeSelf);
            }
        }

    }

}
