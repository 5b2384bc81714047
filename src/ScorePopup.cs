/*
 * Animates a score popup with curves for scale and height while blending it towards the Score
 * object, and adds its worth to the score once. StartPopup must run first to set the worth and
 * reset the time. Update then advances the animation by unscaled delta time multiplied by
 * timeScale.
 */
using UnityEngine;

public class ScorePopup : MonoBehaviour
{
    public float timeScale = 1f;
	public float heightScale = 5f;
	public AnimationCurve scaleCurve;
	public AnimationCurve heightCurve;
	public AnimationCurve moveTowardsScoreCurve;

	[HideInInspector]
	public Vector3 startPos;
	[HideInInspector]
	public Vector3 startScale;
	[HideInInspector]
	public float currentTime;

    private bool hasAwardedPoints;

    /// <summary>
    /// The popup ends after the time of the last scaleCurve key; with no keys it ends on the first
    /// update with a positive time.
    /// </summary>
    public float GetEndTimeScale()
    {
        if (scaleCurve.keys.Length > 0)
        {
            return scaleCurve.keys[scaleCurve.keys.Length - 1].time;
        }

        return 0f;
    }

    private int worth;

    public void StartPopup(Vector3 pos, int _worth)
	{
        worth = _worth;
        currentTime = 0f;
        hasAwardedPoints = false;
        startPos = base.transform.position = pos;
		startScale = Vector3.one;
        UpdatePosition(0f);
	}

    /// <summary>
    /// The flag keeps the award to a single time, although death, reaching the score or the curve
    /// ending can each trigger it.
    /// </summary>
    private void Award()
    {
        if (!hasAwardedPoints)
        {
            // Goes through the score setter, so best-score tracking runs.
            Score.Instance.score += worth;
            hasAwardedPoints = true;
        }
    }
    private void Update()
    {
        UpdatePosition(Game.unscaledDeltaTime);
    }
	private void UpdatePosition(float dt)
	{
        // If the player dies, the pending points are awarded at once and the popup is removed.
        if (Game.Instance.HasPlayerDied)
        {
            Award();
            Utils.DestroyObject(gameObject, true);
            return;
        }

        currentTime += dt * timeScale;
		base.transform.localScale = this.startScale * this.scaleCurve.Evaluate(this.currentTime);
		Vector3 position = this.startPos + Vector3.up * this.heightScale * this.heightCurve.Evaluate(this.currentTime);
		float t = this.moveTowardsScoreCurve.Evaluate(this.currentTime);
		position = Vector3.Lerp(position, Score.Instance.transform.position, t);
		base.transform.position = position;

        if (t >= 1f)
        {
            Award();
        }

        if (this.currentTime > this.GetEndTimeScale())
		{
            Award();
            Utils.DestroyObject(base.gameObject, true);
		}
	}
}
