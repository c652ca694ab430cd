// The start: builders of the scenes after loading.
public static partial class Scenes
{
    public static void CombatScene() { }
    public static void CreatorScene() { }
    public static void VfxPreviewScene() { }
}
