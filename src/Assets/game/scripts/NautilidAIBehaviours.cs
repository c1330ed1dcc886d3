using UnityEngine;
using CalriVik.BehaviourTree;
using CalriVik.Alchemy;
using VOSMT_3D;


/// <summary>
/// An AIBehaviours subclass with an empty constructor and no members of its own.
/// </summary>
public class NautilidAIBehaviours : AIBehaviours
{
	public NautilidAIBehaviours()
	{
	}
}
