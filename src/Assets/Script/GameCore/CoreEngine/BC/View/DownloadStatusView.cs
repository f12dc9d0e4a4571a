/*
 * Shows a download's state on inspector-assigned UI parts: one status line that the download and
 * extract phases share, a progress bar with its percent, a speed readout and an error line.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Studio.BC
{
    public class DownloadStatusView : MonoBehaviour
    {
        public Slider ProgressSlider;
        public Text ProgressText;
        public Text StatusText;
        public Text SpeedText;
        public Text ErrorText;

        public void SetDownloadStatus(string status)
        {
            StatusText.text = status;
        }

        public void SetExtractStatus(string status)
        {
            StatusText.text = status;
        }

        public void SetDownloadProgress(float progress)
        {
            progress = Mathf.Clamp01(progress);
            ProgressSlider.value = progress;
            // The value is clamped first, so 0.456 puts the slider at 0.456 and shows "46%", and
            // anything above 1 shows "100%".
            ProgressText.text = Mathf.RoundToInt(progress * 100) + "%";
        }

        public void SetSpeedDownload(float bytesPerSecond)
        {
            // Bytes per second are shown as KB with one decimal, so 2048 gives "2.0 KB/s".
            SpeedText.text = (bytesPerSecond / 1024f).ToString("0.0") + " KB/s";
        }

        public void SetErrorStatus(string error, bool isRetry = false)
        {
            ErrorText.text = error;
            if (isRetry)
            {
                // A retry also resets the bar and the percent to zero.
                SetDownloadProgress(0);
            }
        }
    }
}
