using UnityEngine;

/// <summary>
/// Merge streak effect. Its sprites take Color once the game has set it; the clip's last event
/// calls AnimationEnd.
/// </summary>
public class MergeAnimation : MonoBehaviour
{
    public bool IsSix;
    public Color Color = Color.white;

    void Start()
    {
        foreach (SpriteRenderer spriteRenderer in GetComponentsInChildren<SpriteRenderer>())
        {
            spriteRenderer.color = Color;
        }
    }

    public void AnimationEnd()
    {
        Destroy(gameObject);
    }
}
