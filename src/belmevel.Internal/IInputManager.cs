namespace belmevel.Internal
{
    /// <summary>
    /// Marks the component that sets up input for the current viewer.
    /// </summary>
    public interface IInputManager
    {
    }
}
