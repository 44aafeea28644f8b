namespace GameCore
{
    /// <summary>
    /// Something that plays over time, such as SpriteAnimator.
    /// </summary>
    public interface ITimeline
    {
    }
}
