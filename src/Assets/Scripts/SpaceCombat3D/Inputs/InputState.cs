using UnityEngine;

/// <summary>
/// States sit beside the InputManager that switches between them; RequireComponent lets the
/// GetComponent call in Awake find it.
/// </summary>
[RequireComponent(typeof(InputManager))]
public class InputState :  EventReceiverBehaviour
{
    // component references
    protected InputManager inputManager;


    // initialisation

    protected virtual void Awake()
    {
        inputManager = GetComponent<InputManager>();
    }

    // current battle state interface methods

    /// <summary>
    /// called when we transition to this state.
    /// </summary>
    public virtual void EnterState()
    {
    }

    public virtual void ProcessCommand(InputCommandData command)
    {
    }

    public virtual void PresentUI()
    {
    }

    /// <summary>
    /// called when we leave this state
    /// </summary>
    public virtual void ExitState()
    {
    }
}
