using System;
using System.IO;
using UnityEngine;

namespace AnimationTools
{
    /// <summary>
    /// Saves one PNG per frame from startFrame onward and quits after stopFrame.
    /// </summary>
    public class CaptureTool : MonoBehaviour
    {
        public int startFrame;
        public String folder = string.Empty;
        public string outputPrefix = "Capture";
        public int frameRate = 24;
        public int stopFrame = 1000;
        public Vector2 targetRes = new Vector2(1920, 1080);

        [Range(1, 4)]
        public int multiplier = 1;

        private void Start()
        {
            // make sure the animation is updated at the expected frame rate
            Time.captureFramerate = frameRate;
            // also set the application target frame rate
            Application.targetFrameRate = frameRate;
            // Caps deltaTime at one capture frame. At 24 fps that is about 0.0417 s.
            Time.maximumDeltaTime = 1f / frameRate;

            // make sure the target folder exists
            Directory.CreateDirectory(folder);

            // Applied once in Start, so changing the multiplier later has no effect.
            targetRes *= multiplier;

            Update();
        }

        private void Update()
        {
            if (startFrame <= Time.frameCount)
            {
                // Frames are zero-padded to five digits, for example "Capture 00042.png".
                string filename = string.Format("{0} {1:D05}.png", outputPrefix, Time.frameCount);
                filename = Path.Combine(folder, filename);

                // determine the upscale factor, at least 1x
                int factor = Mathf.RoundToInt(Mathf.Clamp(targetRes.x / Screen.width, 1, float.PositiveInfinity));

                Application.CaptureScreenshot(filename, factor);

                if (Time.frameCount >= stopFrame)
                {
                    Application.Quit();
                }
            }
        }
    }
}
