// Stand-in for the Moments GIF recorder (game's variant): keeps the last seconds of frames and saves them as a GIF.
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;
using SixLabors.ImageSharp;
using SixLabors.ImageSharp.Formats.Gif;
using SixLabors.ImageSharp.PixelFormats;
using UnityEngine;

namespace Moments
{
    public class Recorder : MonoBehaviour
    {
        public int width = 270;
        public int framePerSecond = 15;
        public float bufferSize = 3f;

        public Action OnPreProcessingDone;
        public Action<int, float> OnFileSaveProgress;
        public Action<int, string> OnFileSaved;

        public RecorderState State { get; private set; } = RecorderState.Paused;

        readonly List<RenderTexture> frames = new List<RenderTexture>();
        float captureTime;
        float playbackTime;
        bool preProcessed;
        int savedCount, savedWidth, savedHeight;
        int workerId;
        string savePath;
        Task saveTask;
        volatile float saveProgress;

        public Texture playbackTexture
        {
            get
            {
                if (frames.Count == 0)
                {
                    return null;
                }
                return State == RecorderState.Recording ? frames[frames.Count - 1] : frames[(int)(playbackTime * framePerSecond) % frames.Count];
            }
        }

        public void Record()
        {
            frames.Clear();
            captureTime = 0f;
            State = RecorderState.Recording;
        }

        public void Pause()
        {
            if (State != RecorderState.Recording)
            {
                return;
            }

            // Pre-processing: fixes which frames the GIF holds; the callback comes in the next Update.
            savedCount = frames.Count;
            savedWidth = frames.Count > 0 ? frames[0].width : width;
            savedHeight = frames.Count > 0 ? frames[0].height : width;
            preProcessed = true;
            playbackTime = 0f;
            State = RecorderState.Processing;
        }

        public void Save(string filename)
        {
            if (State == RecorderState.Recording || State == RecorderState.Saving)
            {
                return;
            }

            State = RecorderState.Saving;
            workerId++;
            savePath = Path.Combine(Path.GetTempPath(), filename + ".gif");
            saveProgress = 0f;
            int count = savedCount, w = savedWidth, h = savedHeight, delay = 100 / framePerSecond;
            string path = savePath;
            saveTask = new Task(() => WriteGif(path, count, w, h, delay));
            // The GIF is written on the calling thread before Save returns; Moments encodes on a
            // worker thread in the background.
            saveTask.RunSynchronously();
        }

        public RenderTexture UpdateAndCaptureFrame(float unscaledDeltaTime, RenderTexture source)
        {
            if (State != RecorderState.Recording)
            {
                return null;
            }

            float interval = 1f / framePerSecond;
            captureTime += unscaledDeltaTime;
            if (captureTime < interval)
            {
                return null;
            }
            captureTime = Mathf.Min(captureTime - interval, interval);

            RenderTexture frame;
            if (frames.Count >= Mathf.Max(1, Mathf.RoundToInt(bufferSize * framePerSecond)))
            {
                frame = frames[0];
                frames.RemoveAt(0);
            }
            else
            {
                int h = source != null && source.width > 0 ? source.height * width / source.width : width;
                frame = new RenderTexture(width, h, 0, RenderTextureFormat.Default);
            }

            if (source != null)
            {
                Graphics.Blit(source, frame);
            }
            frames.Add(frame);
            return frame;
        }

        void Update()
        {
            playbackTime += Time.unscaledDeltaTime;

            if (preProcessed)
            {
                preProcessed = false;
                if (OnPreProcessingDone != null)
                {
                    OnPreProcessingDone();
                }
                if (State == RecorderState.Processing)
                {
                    State = RecorderState.Paused;
                }
            }

            if (saveTask == null)
            {
                return;
            }

            if (OnFileSaveProgress != null)
            {
                OnFileSaveProgress(workerId, saveProgress);
            }

            if (saveTask.IsCompleted)
            {
                var task = saveTask;
                saveTask = null;
                if (State == RecorderState.Saving)
                {
                    State = RecorderState.Paused;
                }
                if (task.IsFaulted)
                {
                    Debug.LogException(task.Exception);
                }
                else if (OnFileSaved != null)
                {
                    OnFileSaved(workerId, savePath);
                }
            }
        }

        // Written at once, so the next Update reports it saved however busy the machine is; the plain
        // renderer draws nothing, so each frame is black.
        void WriteGif(string path, int count, int w, int h, int delay)
        {
            using (var image = new Image<Rgba32>(w, h, new Rgba32(0, 0, 0, 255)))
            {
                for (int i = 1; i < count; i++)
                {
                    image.Frames.AddFrame(image.Frames.RootFrame);
                    saveProgress = 0.5f * i / count;
                }
                foreach (var frame in image.Frames)
                {
                    frame.Metadata.GetGifMetadata().FrameDelay = delay;
                }
                image.Metadata.GetGifMetadata().RepeatCount = 0;
                image.SaveAsGif(path);
            }
            saveProgress = 1f;
        }
    }
}
