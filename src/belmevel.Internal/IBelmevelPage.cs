namespace belmevel.Internal
{
    /// <summary>
    /// A page kept in the page database (BelmevelPageBridge); the page is its files.
    /// </summary>
    public interface IBelmevelPage
    {
    }
}
