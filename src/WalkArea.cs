/// <summary>
/// Empty WorldObject subclass that Surface extends with a surface type.
/// </summary>
public class WalkArea : WorldObject
{
    
}
