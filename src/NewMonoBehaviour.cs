using System.IO;
using UnityEngine;
using UnityEngine.UI;

public class NewMonoBehaviour : MonoBehaviour
{
    [SerializeField] private Button TestButton;

    // Start is called before the first frame
    void Start()
    {

    }

    /// <summary>
    /// Loads the bundled PDF from StreamingAssets and hands its bytes to PrintPDFPlugin.Print.
    /// </summary>
    public void OpenPDF()
    {
        using FileStream openPath = File.OpenRead(Path.Combine(Application.streamingAssetsPath, "HPS_v10.pdf"));
        using MemoryStream pdfStream = new MemoryStream();
        openPath.CopyTo(pdfStream);

        // The bytes come from the MemoryStream after the whole file has been copied into it:
        // exactly the file's bytes, without the stream's unused capacity.
        byte[] pdfBytes = pdfStream.ToArray();

       PrintPDFPlugin.Print(pdfBytes);
    }

    // Update is called once per frame
    void Update()
    {

    }
}
