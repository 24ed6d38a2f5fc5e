// Stand-in for UnityEngine.Video: a video clip asset (no video is decoded).
namespace UnityEngine.Video
{
    public class VideoClip : Object
    {
    }
}
