using UnityEngine;

public class ScreenshotCamera : MonoBehaviour
{
    void Update()
    {
        if (Input.GetKeyDown(KeyCode.F9))
        {
            // Screenshots are saved under the user's Pictures folder.
            string folderPath = System.Environment.GetFolderPath(System.Environment.SpecialFolder.MyPictures) + "/Phenomenon";
            if (!System.IO.Directory.Exists(folderPath))
            {
                System.IO.Directory.CreateDirectory(folderPath);
            }
            // Names the file by counting the files already there, so deleting or adding files can
            // lead to an existing name being reused.
            ScreenCapture.CaptureScreenshot(folderPath + $"/screenshot{System.IO.Directory.GetFiles(folderPath).Length + 1}.png", 1);
        }
    }
}
