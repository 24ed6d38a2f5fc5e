/*
 * Stress sample for the image download path: every 0.1 seconds it clones a RawImage prefab into a
 * container, downloads a random file from the list into it and places it at random. A successful
 * load destroys the clone five seconds later; a failed one leaves it showing the error image.
 */
using System.Collections;
using System.IO;
using UnityEngine;
using UnityEngine.UI;
using AlvoVel;
using System.Linq;

public class SImageDownloadManagerTester : SMonoBehaviour
{
    const string TAG = "SImageDownloadManagerTester";

    public string[] files;
    public RectTransform container;
    public RawImage prefab;
    public bool save;

    void Awake()
    {
        // The prefab is hidden, so each clone starts inactive and Download only stores its path.
        prefab.gameObject.SetActive(false);
    }

    [Button]
    void GetFiles()
    {
        // Fills the file list with bare file names from a local folder, for use from the Inspector
        // button.
        files = System.IO.Directory.GetFiles("C:\\inetpub\\wwwroot\\images").ToArray().Select(x => Path.GetFileName(x)).ToArray();
    }

    IEnumerator Start()
    {
        while (true)
        {
            yield return Waits.Wait(0.1f);
            var go = GameObject.Instantiate(prefab.gameObject, container);

            var fileName = files.ToRandom();
            var web = "http://192.168.0.16/images/" + fileName;
            // Entries that already start with http are used as full urls.
            if (fileName.StartsWith("http"))
                web = fileName;

            SImageDownloadBehaviour.Download(go, web, save, callback: downloader =>
            {
                if (downloader)
                {
                    GameObject.Destroy(downloader.gameObject, 5f);
                }
            });
            // Activating after Download lets OnEnable find the path and start the request.
            go.SetActive(true);
            go.transform.localPosition = (new Vector3(1440, 2560) * 0.5f).RandomFromMinus();
        }
    }
}
