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
            // Names the file by counting the files already there, then skips names still in use
            // (after a deletion), so no earlier screenshot is overwritten.
            int number = System.IO.Directory.GetFiles(folderPath).Length + 1;
            while (System.IO.File.Exists(folderPath + $"/screenshot{number}.png"))
            {
                number++;
            }
            ScreenCapture.CaptureScreenshot(folderPath + $"/screenshot{number}.png", 1);
        }
    }
}
