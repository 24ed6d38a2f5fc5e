using IconCapture;
using Seltevel.NetPack;
using MineZa.Legacy;
using MineZa.Legacy.Utility;
using UnityEngine;

public class SelectAccountItem : MonoBehaviour
{
    // Start is called before the first frame update
    void Start()
    {
    }

    // Update is called once per frame
    void Update()
    {
    }
}

// The namespaces this file names in its usings, which no other part declares.
namespace IconCapture { }
namespace MineZa.Legacy.Utility { }
