/*
 * Bolt effect. Fire attaches a laser sprite to the bolt, places the bolt at the centre of the
 * launcher's child mesh (or at the launcher's position if it has none) and aims it at the target.
 * Update then moves the bolt forward 20 units per second and destroys it when its life runs out.
 */
using UnityEngine;

public class LaserBolt : MonoBehaviour
{
	private GameObject _laserSprite;
	private Vector3 _position;

    public Texture2D laserSpriteTexture;

	private SpriteFactory _spriteFactory;
	
	void Awake()
	{
		_spriteFactory = GameObject.Find("SpriteFactory").GetComponent<SpriteFactory>();
		if (_spriteFactory == null)
		{
			Debug.LogError("Unable to get the sprite factory");	
		}
	}
	
	void Update()
	{
		transform.Translate(new Vector3(0, 0, (20 * Time.deltaTime)), Space.Self);

		_remainingLife -= Time.deltaTime;

        if (_remainingLife < 0)
        {
            DestroyObject(gameObject);
        }
	}
	
	public void Fire(GameObject launcher, Vector3 target, bool hit)
	{
        Vector3 from = launcher.transform.position;
        MeshRenderer mr = launcher.GetComponentInChildren<MeshRenderer>();
        if (mr != null)
            from = mr.bounds.center;

        _laserSprite = _spriteFactory.CreateSprite(laserSpriteTexture, 0.2f, 0.4f);
        _laserSprite.transform.parent = gameObject.transform;
        _laserSprite.transform.localPosition = Vector3.zero;
        _laserSprite.transform.localRotation = Quaternion.identity;


        gameObject.transform.position = from;
        gameObject.transform.LookAt(target);

        if (hit)
        {
            // On a hit, the life is the travel time at 20 units/s, so the bolt vanishes at the
            // target; for example, 40 units gives 2 s. A miss flies for 2 s.
            _remainingLife = (target - from).magnitude / 20;
        }
        else
        {
            _remainingLife = 2;
        }
    }

    private float _remainingLife;
}
