using Com.TheFallenGames.OSA.Core;

public class LeaderboardListItemHolder : BaseItemViewsHolder
{
    public LeaderboardItemLocator references;

    // Retrieving the references to all views using the helper provided by BaseItemViewsHolder 
    public override void CollectViews()
    {
        base.CollectViews();

        references = root.GetComponent<LeaderboardItemLocator>();
    }
}
