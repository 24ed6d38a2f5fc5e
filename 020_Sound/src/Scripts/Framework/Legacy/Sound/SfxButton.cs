/*
 * Five SfxPlay subclasses, each playing its clip on one EventSystem pointer event: click, press,
 * enter, exit and release. Each forces its type to SoundType.SFX_UI before calling the inherited
 * Play, so the clip goes straight to DirectPlay instead of the delayed path. Any other type chosen
 * in the Inspector is overwritten on the first event.
 */
using UnityEngine.EventSystems;

namespace Seltevel
{
    [DescriptionAttribute("Button Event에 따라 사운드가 발생한다")]
    public class SfxButtonClick : SfxPlay, IPointerClickHandler
    {
        public void OnPointerClick(PointerEventData eventData)
        {
            // The assignment stays on the component, so later Play calls from elsewhere also use
            // SFX_UI.
            if (type != SoundType.SFX_UI)
                type = SoundType.SFX_UI;
            Play();
        }
    }

    [DescriptionAttribute("Button Event에 따라 사운드가 발생한다")]
    public class SfxButtonDown : SfxPlay, IPointerDownHandler
    {
        public void OnPointerDown(PointerEventData eventData)
        {
            if (type != SoundType.SFX_UI)
                type = SoundType.SFX_UI;
            Play();
        }
    }


    [DescriptionAttribute("Button Event에 따라 사운드가 발생한다")]
    public class SfxButtonHover : SfxPlay, IPointerEnterHandler
    {
        public void OnPointerEnter(PointerEventData eventData)
        {
            if(type != SoundType.SFX_UI)
                type = SoundType.SFX_UI;
            Play();
        }
    }
    
    [DescriptionAttribute("Button Event에 따라 사운드가 발생한다")]
    public class SfxButtonHoverExit : SfxPlay, IPointerExitHandler
    {
        public void OnPointerExit(PointerEventData eventData)
        {
            if (type != SoundType.SFX_UI)
                type = SoundType.SFX_UI;
            Play();
        }
    }


    [DescriptionAttribute("Button Event에 따라 사운드가 발생한다")]
    public class SfxButtonUp : SfxPlay, IPointerUpHandler
    {
        public void OnPointerUp(PointerEventData eventData)
        {
            if (type != SoundType.SFX_UI)
                type = SoundType.SFX_UI;
            Play();
        }
    }
}
