/*
 * Base for ship movement executors. It owns the ShipPath, tracks whether a move and a path are
 * active, and looks up the ShipInfo on the same object when first asked. BeginMovement and Tick do
 * nothing here; subclasses override them.
 */
using UnityEngine;

public class MovementAgent : EventReceiverBehaviour, IBattleCommandExecutor
{
	public ShipPath Path;
	public Vector3 TargetLocation { get; set; }
		
	public bool IsMoving
	{
		get { return isMoving; }
	}
	
	public bool HasPath
	{
		get { return hasPath; }
		set
		{
			hasPath = value;
			if (!hasPath)
			{
				nextCP = 0;
			}
		}
	}

	protected virtual void Awake()
	{
		Path = new ShipPath();
	}
	
	protected void OnDestroy()
	{
		if (Manager<PubSub>.Exists)
		{
			Manager<PubSub>.Instance.Unsubscribe(this);
		}
	}

	public virtual void BeginMovement()
	{
	}
	
	#region IBattleCommandExecutor
	public bool Complete { get; set; }
	
	private ShipInfo ship;
	public ShipInfo Ship
	{
		get
		{
			if (ship == null)
			{
				ship = GetComponent<ShipInfo>();
			}

			return ship;
		}
		// The setter ignores the value; Ship always comes from this object's ShipInfo.
		set{}	
	}
	
	public void Cancel()
	{
		isMoving = false;
		Path.Clear();
		HasPath = false;
	}

	public virtual void Tick()
	{
		
	}
	#endregion
	
	protected bool isMoving;
	protected int nextCP;
	protected bool hasPath;
	private bool pathChanged;
}
