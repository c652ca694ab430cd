/*
 * View holder for one transaction row; CollectViews fetches the row's TransactionReferenceScript
 * from the root so the adapter can fill it.
 */
using Com.TheFallenGames.OSA.Core;

public class TransactionHolder : BaseItemViewsHolder
{
    public TransactionReferenceScript references;
    
    public override void CollectViews()
    {
        base.CollectViews();
        
        references = root.GetComponent<TransactionReferenceScript>();
    }
}
