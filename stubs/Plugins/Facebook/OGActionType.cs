// Stand-in for the Facebook SDK's Open Graph action type (Facebook.Unity.OGActionType): only named as a type by the game.

namespace Facebook.Unity
{
    public sealed class OGActionType
    {
    }
}
