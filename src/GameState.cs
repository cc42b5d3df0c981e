using UnityEngine;

/// <summary>
/// Sets the game state of the game, which will control the game logic and updates
/// </summary>
internal class GameState : MonoBehaviour
{
    [SerializeField] private GameStates currentState;
    [SerializeField] private GameStates prevGameState;
    public static GameState Instance { get; set; }
    private void Awake()
    {
        if (Instance == null)
        {
            Instance = this;
        }
    }

    /// <summary>
    /// Retrieve current state of the game
    /// </summary>
    public GameStates GetState()
    {
        return currentState;
    }

    /// <summary>
    /// Sets the state of the game
    /// </summary>
    /// <param name="state"> The state to be set to</param>
    public void SetState(GameStates state)
    {
        prevGameState = currentState;
        currentState = state;
    }
    public void SetPreviousState()
    {
        currentState = prevGameState;
    }
}
