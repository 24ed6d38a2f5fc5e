/// <summary>
/// A follower that places itself (and the trackers chained after it).
/// </summary>
public interface ITracker
{
    void Reposition();
}
