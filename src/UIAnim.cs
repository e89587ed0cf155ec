using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Plays the heart UI's frames on its Image. dialogManager sets the time per frame from column 21
/// of the dialogue script.
/// </summary>
public class UIAnim : MonoBehaviour
{
    public Sprite[] frames;
    public float frameTime = 0.1f;

    private Image image;
    private int frame;
    private float timer;

    void Awake()
    {
        image = GetComponent<Image>();
    }

    void Update()
    {
        if (image == null || frames.Length == 0 || frameTime <= 0f) return;
        timer += Time.deltaTime;
        while (timer >= frameTime)
        {
            timer -= frameTime;
            frame = (frame + 1) % frames.Length;
        }
        image.sprite = frames[frame];
    }

    public void SetFrameTime(float time)
    {
        frameTime = time;
    }
}
