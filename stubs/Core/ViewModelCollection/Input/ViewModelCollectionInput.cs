// Stand-in for the game's TaleWorlds.Core (ViewModelCollection.Input), not the game's code: just what ArmsDealer calls.
namespace TaleWorlds.Core.ViewModelCollection.Input
{
    /// <summary>
    /// ArmsDealer's config menu imports this namespace but uses nothing from it; a namespace only exists
    /// with a public type in it, so this empty one keeps it.
    /// </summary>
    public static class ViewModelCollectionInput
    {
    }
}
