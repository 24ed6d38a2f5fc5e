using UnityEngine.UI;

namespace Seltevel
{
    /// <summary>
    /// A text's outline drawn round it, in the effect's colour (a Shadow repeated about the graphic).
    /// </summary>
    public class RoundOutline : Shadow
    {
    }
}
