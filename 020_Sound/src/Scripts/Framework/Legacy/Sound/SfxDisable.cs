/*
 * Plays the inherited SfxPlay clip each time this component is disabled.
 */
namespace Seltevel
{
    [DescriptionAttribute("Disable될때마다 사운드 이펙트가 발생한다")]
    public class SfxDisable : SfxPlay
    {
        void OnDisable()
        {
            Play();
        }
    }
}
