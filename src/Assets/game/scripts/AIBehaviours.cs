namespace CalriVik.BehaviourTree
{
	/// <summary>
	/// Base of a faction's set of AI behaviours in the behaviour-tree library (NautilidAIBehaviours derives from it).
	/// </summary>
	public abstract class AIBehaviours
	{
		protected AIBehaviours()
		{
		}
	}
}
