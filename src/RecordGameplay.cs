/*
 * Records gameplay with a Moments Recorder, saves it as a file and drives a progress bar, a
 * playback image and a share step. Update starts recording once Game.Instance reports that the
 * player has started stepping, which happens once per ResetRecorder. It pauses when the game says
 * recording should stop, and performs the share once the file is saved, the upload canvas is fully
 * up and the bar has reached 1. Save and Upload may be called early, because flags defer them
 * until recording stops or saving finishes. Recorder callbacks assigned in Start report save
 * progress and completion.
 */
using System;
using Moments;
using UnityEngine;
using UnityEngine.UI;

[AddComponentMenu("")]
[RequireComponent(typeof(Recorder))]
public class RecordGameplay : MonoBehaviour
{
    private Recorder m_Recorder;
    
    private float m_Progress;
    
    private string m_LastFile;
    private bool m_IsSaving;
    private bool m_hasSaved = false;
    bool m_uploadWhenReady = false;
    bool m_IsUploading;
	bool m_hasAttemptedUpload = false;
	public bool HasAttemptedUpload { get { return m_hasAttemptedUpload; } }

	/// <summary>
	/// Saving requires the recorder's Processing state; Save pauses a running recording before
	/// checking for it.
	/// </summary>
	public bool CanSave { get { return !m_IsSaving && m_Recorder.State == RecorderState.Processing; } }
	public bool IsRecording { get { return m_Recorder != null && m_Recorder.State == RecorderState.Recording; } }

	public bool CanUpload { get { return m_hasSaved && !m_IsUploading; } }
	public bool HasSaved { get { return m_hasSaved; } }

    public RawImage playbackImage;

    bool didUpload = false;

    string m_TweetText;

    /// <summary>
    /// Set by Upload while still recording, so that Update saves as soon as it pauses the recorder.
    /// </summary>
    [NonSerialized]
    public bool m_saveWhenRecordingHasStopped = false;

    public RectTransform convertProgressBar;

    private void Start()
    {
        m_Recorder = GetComponent<Recorder>();
        m_Recorder.OnPreProcessingDone = OnProcessingDone;
        m_Recorder.OnFileSaveProgress  = OnFileSaveProgress;
        m_Recorder.OnFileSaved         = OnFileSaved;
    }

    bool m_hasStartedRecording;
    public void ResetRecorder()
    {
        m_hasStartedRecording = false;
    }

    private void OnProcessingDone()
    {
        m_Recorder.Pause();
    }

    private void OnFileSaveProgress(int id, float percent)
    {
        // Progress and completion reports are ignored unless this component started the save.
        if (m_IsSaving)
        {
            m_Progress = percent;
        }
    }

    private void OnFileSaved(int id, string filepath)
    {
        if (m_IsSaving)
        {
            m_LastFile = filepath;
            m_IsSaving = false;
            m_hasSaved = true;
            m_Progress = 1f;
        }
    }

    public void Save()
    {
        if (m_Recorder.State == RecorderState.Recording)
        {
            m_Recorder.Pause();
        }

        // Only one save per recording: m_hasSaved stays true until Update begins a new recording.
        if (!m_hasSaved && !m_IsSaving && m_Recorder.State == RecorderState.Processing)
        {
            var toUse = Strings.TweetTextLowScore;

            // Share text tiers are checked in order: new best, then score above 50, then above 15,
            // else low. A score of 20 that is not a new best picks the okay text.
            if (Score.Instance.isNewBest)
            {
                toUse = Strings.TweetTextBestScore;
            }
            else if (Score.effectiveScore > 50)
            {
                toUse = Strings.TweetTextHighScore;
            }
            else if (Score.effectiveScore > 15)
            {
                toUse = Strings.TweetTextOkayScore;
            }

			m_TweetText = toUse.Formated(Score.effectiveScore);
            m_TweetText += "  http://game.example/dl/";

            m_Recorder.Save("tmp");

            // m_IsSaving is set only if the recorder reports Saving after the request; otherwise
            // nothing is marked in progress.
            if (m_Recorder.State == RecorderState.Saving)
            {
                m_IsSaving = true;
                m_Progress = 0f;
            }
        }
    }

    public bool UploadiOS()
    {
        return false;
    }

    public string GenerateFileName()
    {
        // Counts the ticks left until a fixed future UTC instant, so names from later calls carry
        // smaller numbers.
        DateTime utcTime = new DateTime(2050, 1, 1, 1, 1, 1, 1, DateTimeKind.Utc);

        return "Gifs/" + (utcTime.Ticks - DateTime.UtcNow.Ticks) + ".gif";
    }

    public void Upload()
    {
        // While recording, both save and upload are deferred: Update saves when recording stops
        // and uploads once saving is done.
        if (IsRecording)
        {
            m_saveWhenRecordingHasStopped = true;
            m_uploadWhenReady = true;
        }
        else
        {
            Save();

            if (!m_IsUploading)
            {
                m_uploadWhenReady = true;
            }
        }
    }

    public void DontUpload()
    {
        m_uploadWhenReady = false;
    }

    private void Update()
    {
        // Starts a fresh recording once per ResetRecorder cycle, but not while a previous save is
        // still writing; every per-recording flag is cleared first.
        if (!m_hasStartedRecording &&
			Game.Instance.HasPlayerStartedStepping &&
			m_Recorder.State != RecorderState.Saving)
        {
            didUpload = false;
			m_hasAttemptedUpload = false;
			m_hasSaved = false;
			m_IsSaving = false;
            m_uploadWhenReady = false;
            m_LastFile = string.Empty;

            m_hasStartedRecording = true;
            m_Recorder.Record();            
            m_LastFile = string.Empty;
            m_Progress = 0;

            m_saveWhenRecordingHasStopped = false;
        }

        // cp stays zero when there is no progress bar; the upload check below requires cp.x to
        // reach 1.
        var cp = Vector2.zero * m_Progress;

        if(convertProgressBar != null)
        {
            cp = convertProgressBar.anchorMin;

            // The bar drops straight to a lower progress value but eases up toward a higher one,
            // keeping 85% of the gap per 1/60 s regardless of frame rate. With progress 1 and the
            // bar at 0.5, one 60 fps frame gives 0.575. Above 0.995 it snaps to 1 so the upload
            // check can pass.
            if (m_Progress < cp.x)
            {
                cp.x = m_Progress;
            }
            else
            {
                cp.x = (Mathf.Lerp(m_Progress, cp.x, Mathf.Pow(0.85f, Time.unscaledDeltaTime * 60f)));

                if (cp.x > .995f)
                {
                    cp.x = 1f;
                }
            }

            convertProgressBar.anchorMin = cp;
        }

        if (playbackImage != null)
        {
            if (playbackImage.isActiveAndEnabled)
            {
                playbackImage.texture = m_Recorder.playbackTexture;
                // Fades the image from gray to white as the bar moves from 0.9 to 1.
                playbackImage.color = Color.Lerp(Color.gray, Color.white, Mathf.InverseLerp(0.9f, 1f, cp.x));
            }
        }

        if (IsRecording && Game.Instance.ShouldStopRecording)
        {
            m_Recorder.Pause();

            // A save deferred by Upload runs right after the recorder is paused.
            if (m_saveWhenRecordingHasStopped)
            {
                m_saveWhenRecordingHasStopped = false;
                Save();
            }
        }

        // Fires once, because m_uploadWhenReady is cleared. It sends the analytics event, and
        // since UploadiOS returns false, the share is marked done and uploading ends in the same
        // frame.
        if (m_uploadWhenReady && CanUpload && Game.Instance.mainButtons.isUploadCanvasFullyUp && cp.x >= 1)
        {
            m_uploadWhenReady = false;
            m_IsUploading = true;
            m_hasAttemptedUpload = true;

            var dict = new System.Collections.Generic.Dictionary<string, object>();
            dict.Add("points", Score.effectiveScore);
            dict.Add("distance", Inventory.Instance.DistanceReached.Value);

            UnityEngine.Analytics.Analytics.CustomEvent("gifShare", dict);

            if (!UploadiOS())
            {
                didUpload = true;
                m_IsUploading = false;
            }
        }
    }
}
